// Stand-in de SQL Server: habla la parte de TDS 7.4 que usa System.Data.SqlClient
// (PRELOGIN sin cifrado, LOGIN7, SQL batch, RPC y transacciones) y pasa el SQL a SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace NotaDeEntrega.Stubs.SqlServer
{
    public class ServidorSql
    {
        private static readonly byte[] colacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private TcpListener listener;
        private string connectionString = null;
        private Dictionary<string, string> procedimientos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private long transacciones = 0;

        /// <summary>
        /// Crea la base desde el script si el archivo no existe; los procedimientos se leen del script siempre.
        /// </summary>
        public ServidorSql(int puerto, string archivoBase, string script)
        {
            bool nueva = !File.Exists(archivoBase);
            connectionString = "Data Source=" + archivoBase;
            using (SqliteConnection cnn = new SqliteConnection(connectionString))
            {
                cnn.Open();
                foreach (string lote in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Match procedimiento = Regex.Match(lote, @"CREATE\s+PROCEDURE\s+(\w+).*?\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (procedimiento.Success)
                    {
                        procedimientos[procedimiento.Groups[1].Value] = procedimiento.Groups[2].Value;
                    }
                    else if (nueva && lote.Trim() != "")
                    {
                        Ejecutar(cnn, Regex.Replace(lote, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase));
                    }
                }
            }
            // Listens only on the loopback address, so remote clients cannot connect, whereas a
            // SQL Server instance accepts connections on the addresses it is configured for.
            listener = new TcpListener(IPAddress.Loopback, puerto);
        }

        public int Puerto
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Iniciar()
        {
            listener.Start();
            Thread aceptar = new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            });
            aceptar.IsBackground = true;
            aceptar.Start();
        }

        private void Atender(TcpClient cliente)
        {
            long transaccion = 0;
            try
            {
                using (cliente)
                using (NetworkStream red = cliente.GetStream())
                using (SqliteConnection cnn = new SqliteConnection(connectionString))
                {
                    cnn.Open();
                    byte tipo;
                    byte[] datos;
                    while ((datos = LeerMensaje(red, out tipo)) != null)
                    {
                        MemoryStream respuesta = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(respuesta);
                        int p = tipo == 0x12 || tipo == 0x10 ? 0 : BitConverter.ToInt32(datos, 0);
                        switch (tipo)
                        {
                            case 0x12: // PRELOGIN: version y cifrado no soportado
                                w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                                break;
                            case 0x10: // LOGIN7: se acepta cualquier usuario
                                // The reply holds only a collation change and a LOGINACK, and the
                                // packet size and database the client asks for are ignored; SQL
                                // Server also sends database and packet-size changes.
                                EnvChange(w, 7, colacion, new byte[0]);
                                byte[] nombre = Encoding.Unicode.GetBytes("SqlServerStandIn");
                                w.Write((byte)0xAD);
                                w.Write((ushort)(1 + 4 + 1 + nombre.Length + 4));
                                w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(nombre.Length / 2) });
                                w.Write(nombre);
                                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                                Done(w, 0xFD, 0, 0);
                                break;
                            case 0x01: // SQL batch
                                Ejecutar(cnn, w, Encoding.Unicode.GetString(datos, p, datos.Length - p), new List<KeyValuePair<string, object>>(), 0xFD);
                                break;
                            case 0x03: // RPC
                                LlamarProcedimiento(cnn, w, datos, p);
                                break;
                            case 0x0E: // transacciones: 5 begin, 7 commit, 8 rollback
                                ushort pedido = BitConverter.ToUInt16(datos, p);
                                byte[] descriptor = BitConverter.GetBytes(transaccion);
                                try
                                {
                                    // Any transaction request other than 5 or 7 is run as
                                    // ROLLBACK. SQL Server treats further request kinds, such as
                                    // save points, in their own way.
                                    Ejecutar(cnn, pedido == 5 ? "BEGIN" : pedido == 7 ? "COMMIT" : "ROLLBACK");
                                    if (pedido == 5)
                                    {
                                        transaccion = Interlocked.Increment(ref transacciones);
                                        EnvChange(w, 8, BitConverter.GetBytes(transaccion), new byte[0]);
                                    }
                                    else
                                    {
                                        EnvChange(w, (byte)(pedido == 7 ? 9 : 10), new byte[0], descriptor);
                                    }
                                    Done(w, 0xFD, 0, 0);
                                }
                                catch (Exception ex)
                                {
                                    Error(w, ex.Message, 0xFD);
                                }
                                break;
                            default:
                                Error(w, "Pedido TDS no soportado: " + tipo, 0xFD);
                                break;
                        }
                        Enviar(red, respuesta.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // el cliente cerro la conexion o mando algo que este stand-in no entiende
            }
        }

        private void LlamarProcedimiento(SqliteConnection cnn, BinaryWriter w, byte[] datos, int p)
        {
            ushort largo = BitConverter.ToUInt16(datos, p);
            string procedimiento = null;
            if (largo == 0xFFFF)
            {
                // Of the procedures a client can name by number, only 10 is recognised, as
                // sp_executesql. Any other number becomes "?" and fails as an unknown procedure,
                // though SQL Server runs them.
                procedimiento = BitConverter.ToUInt16(datos, p + 2) == 10 ? "sp_executesql" : "?";
                p += 4;
            }
            else
            {
                procedimiento = Encoding.Unicode.GetString(datos, p + 2, largo * 2);
                p += 2 + largo * 2;
            }
            p += 2;
            List<KeyValuePair<string, object>> parametros = new List<KeyValuePair<string, object>>();
            while (p < datos.Length)
            {
                string nombre = Encoding.Unicode.GetString(datos, p + 1, datos[p] * 2);
                p += 1 + datos[p] * 2 + 1;
                // Only NVARCHAR parameters with a fixed length are accepted. MAX lengths and every
                // other type end the call with an error, unlike SQL Server, which takes all
                // parameter types.
                if (datos[p] != 0xE7 || BitConverter.ToUInt16(datos, p + 1) == 0xFFFF)
                {
                    Error(w, "Tipo de parametro no soportado en " + nombre, 0xFE);
                    return;
                }
                p += 1 + 2 + 5;
                ushort bytes = BitConverter.ToUInt16(datos, p);
                object valor = bytes == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(datos, p + 2, bytes);
                p += 2 + (bytes == 0xFFFF ? 0 : bytes);
                parametros.Add(new KeyValuePair<string, object>(nombre, valor));
            }
            string sql;
            if (procedimiento == "sp_executesql")
            {
                // The second sp_executesql argument, the parameter declarations, is dropped
                // unread, while SQL Server checks the values against it.
                sql = (string)parametros[0].Value;
                parametros.RemoveRange(0, Math.Min(2, parametros.Count));
            }
            else if (!procedimientos.TryGetValue(procedimiento, out sql))
            {
                Error(w, "Could not find stored procedure '" + procedimiento + "'.", 0xFE);
                return;
            }
            Ejecutar(cnn, w, sql, parametros, 0xFE);
        }

        private void Ejecutar(SqliteConnection cnn, BinaryWriter w, string sql, List<KeyValuePair<string, object>> parametros, byte fin)
        {
            try
            {
                using (SqliteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (KeyValuePair<string, object> parametro in parametros)
                    {
                        cmd.Parameters.AddWithValue(parametro.Key, parametro.Value);
                    }
                    using (SqliteDataReader dr = cmd.ExecuteReader())
                    {
                        long filas = dr.RecordsAffected;
                        if (dr.FieldCount > 0)
                        {
                            filas = 0;
                            w.Write((byte)0x81);
                            w.Write((ushort)dr.FieldCount);
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                w.Write(0u);
                                w.Write((ushort)1);
                                // Columns are described only as a 4-byte INTN when SQLite reports
                                // an integer, or as NVARCHAR(4000) otherwise, and every column is
                                // marked nullable. SQL Server gives each column its real type and
                                // nullability.
                                if (dr.GetFieldType(i) == typeof(long))
                                {
                                    w.Write(new byte[] { 0x26, 4 });
                                }
                                else
                                {
                                    w.Write((byte)0xE7);
                                    w.Write((ushort)8000);
                                    w.Write(colacion);
                                }
                                w.Write((byte)dr.GetName(i).Length);
                                w.Write(Encoding.Unicode.GetBytes(dr.GetName(i)));
                            }
                            while (dr.Read())
                            {
                                filas++;
                                w.Write((byte)0xD1);
                                for (int i = 0; i < dr.FieldCount; i++)
                                {
                                    bool entero = dr.GetFieldType(i) == typeof(long);
                                    if (dr.IsDBNull(i))
                                    {
                                        w.Write(entero ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
                                    }
                                    else if (entero)
                                    {
                                        w.Write((byte)4);
                                        w.Write(Convert.ToInt32(dr.GetValue(i)));
                                    }
                                    else
                                    {
                                        byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(dr.GetValue(i), CultureInfo.InvariantCulture));
                                        w.Write((ushort)texto.Length);
                                        w.Write(texto);
                                    }
                                }
                            }
                        }
                        Done(w, fin, 0x10, filas);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(w, ex.Message, fin);
            }
        }

        private void Ejecutar(SqliteConnection cnn, string sql)
        {
            using (SqliteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static void Done(BinaryWriter w, byte token, ushort estado, long filas)
        {
            w.Write(token);
            w.Write(estado);
            w.Write((ushort)0);
            w.Write(filas);
        }

        private static void EnvChange(BinaryWriter w, byte tipo, byte[] nuevo, byte[] viejo)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + nuevo.Length + viejo.Length));
            w.Write(tipo);
            w.Write((byte)nuevo.Length);
            w.Write(nuevo);
            w.Write((byte)viejo.Length);
            w.Write(viejo);
        }

        /// <summary>
        /// Token ERROR (severidad 16, para que SqlClient lance SqlException) y el DONE que cierra el pedido.
        /// </summary>
        private static void Error(BinaryWriter w, string mensaje, byte fin)
        {
            byte[] texto = Encoding.Unicode.GetBytes(mensaje);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + texto.Length + 1 + 1 + 4));
            // Every error goes out as number 50000, state 1 and severity 16, with empty server and
            // procedure names. SQL Server reports each error's own number, severity and origin.
            w.Write(50000);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)mensaje.Length);
            w.Write(texto);
            w.Write(new byte[] { 0, 0 });
            w.Write(0);
            Done(w, fin, 0x02, 0);
        }

        /// <summary>
        /// Une los paquetes de un mensaje hasta el de estado EOM; null cuando el cliente cierra.
        /// </summary>
        private static byte[] LeerMensaje(Stream red, out byte tipo)
        {
            MemoryStream mensaje = new MemoryStream();
            byte[] cabecera = new byte[8];
            tipo = 0;
            do
            {
                if (!Leer(red, cabecera))
                {
                    return null;
                }
                tipo = cabecera[0];
                byte[] datos = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                if (!Leer(red, datos))
                {
                    return null;
                }
                mensaje.Write(datos, 0, datos.Length);
            } while ((cabecera[1] & 0x01) == 0);
            return mensaje.ToArray();
        }

        private static bool Leer(Stream red, byte[] buffer)
        {
            for (int leidos = 0, n; leidos < buffer.Length; leidos += n)
            {
                if ((n = red.Read(buffer, leidos, buffer.Length - leidos)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Respuesta en paquetes de tipo 4 de hasta 4096 bytes, el tamano inicial de SqlClient.
        /// </summary>
        private static void Enviar(Stream red, byte[] datos)
        {
            int enviados = 0;
            byte numero = 1;
            do
            {
                int largo = Math.Min(4088, datos.Length - enviados);
                bool ultimo = enviados + largo == datos.Length;
                red.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((largo + 8) >> 8), (byte)(largo + 8), 0, 0, numero++, 0 }, 0, 8);
                red.Write(datos, enviados, largo);
                enviados += largo;
            } while (enviados < datos.Length);
        }
    }
}
