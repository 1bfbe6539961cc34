/*
 * Tests UpdateDA.CheckUpdate against a local HTTP server that serves a version.txt written by each
 * test. The class fixture starts the server once for all tests in the class and kills it on
 * dispose. Each test overwrites the shared version.txt, answers the dialogs through
 * Dialogos.Responder, and checks the texts shown and the stored version.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using NotaDeEntrega.DA.DA;
using Xunit;

namespace NotaDeEntrega.DA.Tests
{
    /// <summary>
    /// El stand-in del sitio de actualizaciones (python3 -m http.server) sobre una carpeta propia del test.
    /// </summary>
    public class SitioActualizacion : IDisposable
    {
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private Process python;

        public SitioActualizacion()
        {
            Directory.CreateDirectory(Carpeta);
            python = Process.Start(new ProcessStartInfo("python3", "-m http.server 18765 --bind 127.0.0.1 --directory " + Carpeta) { UseShellExecute = false });
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until port 18765 accepts a
            // connection. If it never does, the constructor still returns normally after the last
            // attempt.
            for (int intento = 0; intento < 100; intento++)
            {
                try
                {
                    // The connection is closed at once; it only proves the server is listening.
                    using (new TcpClient("127.0.0.1", 18765)) { return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            python.Kill();
        }
    }

    public class UpdateDATests : IClassFixture<SitioActualizacion>
    {
        private SitioActualizacion sitio;

        public UpdateDATests(SitioActualizacion sitio)
        {
            this.sitio = sitio;
        }

        private static string VersionGuardada()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["VersionEnsamblado"].Value;
        }

        [Fact]
        public void CheckUpdate_con_la_misma_version_dice_que_no_hay()
        {
            // The trailing newline is part of the case: the test still expects it to count as
            // version 1.0.0.0.
            File.WriteAllText(Path.Combine(sitio.Carpeta, "version.txt"), "1.0.0.0\n");

            Assert.Equal(new[] { "No hay actualizaciones disponibles" },
                Dialogos.Responder(DialogResult.OK, () => new UpdateDA("").CheckUpdate()));
        }

        [Fact]
        public void CheckUpdate_con_version_nueva_la_ofrece_y_con_No_no_cambia_nada()
        {
            File.WriteAllText(Path.Combine(sitio.Carpeta, "version.txt"), "1.1.0.0");

            Assert.Collection(Dialogos.Responder(DialogResult.No, () => new UpdateDA("").CheckUpdate()),
                texto => Assert.Contains("¿Actualizar a la versión 1.1.0.0?", texto));
            // Answering No must leave VersionEnsamblado in the config unchanged.
            Assert.Equal("1.0.0.0", VersionGuardada());
        }
    }
}
