// Ejemplo de NotaDeEntrega.DA: hace la parte del cliente de notas de entrega.
using System;
using System.Configuration;
using System.Data;
using NotaDeEntrega.DA.DA;
using NotaDeEntrega.DA.Entities;

namespace NotaDeEntrega.Ejemplo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Exactly five arguments are needed; with any other count the usage line goes to
            // standard error and the process exits with code 2 before any database work.
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Uso: mono NotaDeEntrega.Ejemplo.exe <nombre> <razon social> <CUIT> <domicilio> <cliente>");
                Environment.Exit(2);
            }
            // The application configuration must define a connection string named NotaDeEntrega;
            // if it is missing, the indexer returns null and reading ConnectionString throws.
            string connectionString = ConfigurationManager.ConnectionStrings["NotaDeEntrega"].ConnectionString;
            TransportistasDA transportistasDA = new TransportistasDA(connectionString);
            PlantillaDA plantillaDA = new PlantillaDA(connectionString);

            transportistasDA.Save(args[0], args[1], args[2], args[3]);
            Console.WriteLine("Transportistas:");
            foreach (DataRow fila in transportistasDA.LoadTransportistas().Dttransportistas.Rows)
            {
                Console.WriteLine(string.Join(" | ", fila.ItemArray));
            }

            // Only a few fields are filled, by the argument order the tests check. args[4] goes to
            // the client id, the cliente column and the client name, and args[2] to the carrier
            // CUIT. args[0], args[1] and args[3] go to the carrier name, business name and
            // address, and the rest are empty strings.
            plantillaDA.InsertPlantilla(args[4], "", args[4], "", "", "", "", args[2], "", "", "", "", "",
                args[4], "", "", "", "", "", "", "", "", args[0], args[1], args[3], "");
            Console.WriteLine("Plantillas:");
            foreach (Plantilla plantilla in plantillaDA.getAllPlantillas())
            {
                Console.WriteLine(plantilla.IdCliente + " | " + plantilla.NombreTransportista + " | " + plantilla.RazonSocialTransportista
                    + " | " + plantilla.CUITtransportista1 + " | " + plantilla.DomicilioTransportista);
            }

            new UpdateDA(connectionString).CheckUpdate();
        }
    }
}
