// Stand-in de SQL Server: arranca ServidorSql desde la linea de comandos.
using System;
using System.Threading;

namespace NotaDeEntrega.Stubs.SqlServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Uso: mono SqlServer.exe <puerto> <archivo.db> <NotaDeEntrega.sql>");
                Environment.Exit(2);
            }
            ServidorSql servidor = new ServidorSql(int.Parse(args[0]), args[1], args[2]);
            servidor.Iniciar();
            Console.WriteLine("SQL Server (stand-in) escuchando en 127.0.0.1," + servidor.Puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
