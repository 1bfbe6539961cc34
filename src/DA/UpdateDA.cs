/*
 * Checks a web location for a newer client installer and, if the user agrees, starts the installer
 * download and records the new version in the executable's appSettings. CheckUpdate compares the
 * VersionEnsamblado setting with the text of version.txt fetched from the UrlActualizacion base
 * address. It then calls Save to persist the downloaded version and exits the application.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;

namespace NotaDeEntrega.DA.DA
{
    public class UpdateDA
    {
        /// <summary>
        /// Connection a la Base
        /// </summary>
        private string connectionString = "";

        /// <summary>
        /// Dar Connection a la Base de Datos
        /// </summary>
        public UpdateDA(string connection)
        {
            connectionString = connection;
        }


        /// <summary>
        /// Guardar en el App.config
        /// </summary>
        /// <param name="Clave"></param>
        /// <param name="Valor"></param>
        private void Save(string Clave, string Valor)
        {

            // Opens the running executable's own .config file. Clave must already exist in
            // appSettings, since the code assigns to that entry's Value rather than adding a new
            // entry.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;

            settings[Clave].Value = Valor;
            // Modified writes back only what changed, and RefreshSection drops the cached section
            // so later AppSettings reads return the new value instead of the one loaded at
            // startup.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);


        }

        /// <summary>
        /// Controlar si existe una version nueva
        /// </summary>
        public void CheckUpdate()
        {

             try
            {
                //Compruebo la version actual de Sofware
                String versionEnsamblado = ConfigurationManager.AppSettings["VersionEnsamblado"].ToString();
                // This is the base address for both version.txt and the installer; the ?? falls
                // back to a built-in address when the setting is absent.
                string urlActualizacion = ConfigurationManager.AppSettings["UrlActualizacion"] ?? "https://updates.example/sistemas/NotasDeEntrega/cliente/";

                //Compruebo la version de la página
                WebClient client = new WebClient();

                // DownloadString blocks the calling thread until the file arrives. A network or
                // HTTP error throws and ends in the catch, which only shows the message.
                string versionString = client.DownloadString(urlActualizacion + "version.txt");

                // This is a substring test, not equality or ordering. The local version counts as
                // current whenever its text appears anywhere in the download, so "2.1" matches a
                // file containing "2.1\r\n".
                if (!versionString.Contains(versionEnsamblado))
                {
                    DialogResult dr = MessageBox.Show("Nueva versión disponible" + "\n\n" + "\n" + "¿Actualizar a la versión " + versionString + "?", "Actualización Dispomible", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    if (dr == System.Windows.Forms.DialogResult.Yes)
                    {
                        //Abro la descarga del instalador
                        System.Diagnostics.Process.Start(urlActualizacion + "setupNotaDeEntregaCliente.exe");
                        // The downloaded text, including any trailing line break, becomes the
                        // stored version, so the next check against the same file finds a match.
                        Save("VersionEnsamblado", versionString);
                        //Cerrar el Programa
                        Application.Exit();                       
                    }
                    
                }
                else
                {
                    MessageBox.Show("No hay actualizaciones disponibles", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                } 
            
            }
                catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }





    }
}
