using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NotaDeEntrega.Stubs.SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NotaDeEntrega.DA.Tests
{
    /// <summary>
    /// El stand-in de SQL Server, iniciado una vez en este proceso sobre una base nueva.
    /// </summary>
    public static class Servidor
    {
        /// <summary>
        /// Set on the first use of Servidor. Port 0 lets the system pick a free port, which Puerto
        /// then reports.
        /// </summary>
        public static readonly string ConnectionString = Iniciar();

        public static string Ruta(string relativa)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..", relativa);
        }

        private static string Iniciar()
        {
            ServidorSql servidor = new ServidorSql(0, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"), Ruta("src/NotaDeEntrega.sql"));
            servidor.Iniciar();
            return "Data Source=127.0.0.1," + servidor.Puerto + ";User ID=sa;Password=sa";
        }
    }

    public static class Dialogos
    {
        /// <summary>
        /// Ejecuta la accion contestando cada MessageBox con la respuesta dada; devuelve sus textos.
        /// </summary>
        public static List<string> Responder(DialogResult respuesta, Action accion)
        {
            List<string> textos = new List<string>();
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                // A Windows Forms timer ticks only while a message loop runs, here a MessageBox's
                // modal loop. Each tick reads the newest form's private msgbox_text field, and
                // setting DialogResult closes that form.
                timer.Tick += (sender, e) =>
                {
                    Form dialogo = Application.OpenForms[Application.OpenForms.Count - 1];
                    textos.Add((string)dialogo.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialogo));
                    dialogo.DialogResult = respuesta;
                };
                timer.Start();
                accion();
            }
            return textos;
        }
    }
}
