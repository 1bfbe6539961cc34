/*
 * Reads and edits carrier records in the Transportistas_Remito table, each method opening and
 * disposing its own connection from the string passed to the constructor. LoadTransportistas
 * returns the whole table wrapped in a Transportistas object, while LoadTransportistasByID fills
 * that same type's single-row properties instead. Save, Update and Delete each change rows with
 * parameterized SQL. Failures are shown in a MessageBox and swallowed: the load methods then
 * return null and the write methods return normally.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using NotaDeEntrega.DA.Entities;

namespace NotaDeEntrega.DA.DA
{
    public class TransportistasDA
    {
        /// <summary>
        /// The only state the class keeps; it is set by the constructor and reused by every method.
        /// </summary>
        private string connectionString = null;

        public TransportistasDA(string connection)
        {
            connectionString = connection;
        }

        /// <summary>
        /// Returns every row and column of Transportistas_Remito as a DataTable in
        /// Transportistas.Dttransportistas. An empty table still yields a DataTable with its
        /// columns and zero rows; null comes back only after an error message.
        /// </summary>
        public Transportistas LoadTransportistas()
        {
            SqlDataAdapter dtAdapter;
            DataTable dataTable;
            Transportistas transportistas;

            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        cnn.Open();
                        command.Connection = cnn;
                        command.CommandText = "Select * from Transportistas_Remito";
                        command.ExecuteNonQuery();
                        dtAdapter = new SqlDataAdapter(command);
                        dataTable = new DataTable();
                        // Fill runs the command's SELECT and builds the columns from the result.
                        // The connection is already open here, so Fill leaves it open and the
                        // using block closes it.
                        dtAdapter.Fill(dataTable);

                        transportistas = new Transportistas();
                        transportistas.Dttransportistas = dataTable;
                        return transportistas;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pueden cargar los transportistas. " + ex.Message.ToString());
                return null;
            }
            finally
            {
               
            }
        }
        /// <summary>
        /// Inserts one carrier row from the four values. No ID is supplied, so its value comes from
        /// the table's own definition. Nothing here checks for an existing carrier with the same
        /// cuit.
        /// </summary>
        public void Save(string nombre,string razonSocial,  string cuit, string domicilio)
        {

            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        cnn.Open();
                        command.Connection = cnn;
                        command.Parameters.AddWithValue("@nombre", nombre);
                        command.Parameters.AddWithValue("@Razon_social", razonSocial);
                        command.Parameters.AddWithValue("@cuit", cuit);
                        command.Parameters.AddWithValue("@domicilio", domicilio);
                        command.CommandText = "insert into Transportistas_Remito(nombre,razon_social,cuit,domicilio) values (@nombre,@razon_social,@cuit,@domicilio)";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se puede guardar el transportista. " + ex.Message.ToString());
            }
        }

         /// <summary>
         /// Looks up one carrier by ID and copies nombre, Razon_social, CUIT and domicilio into a
         /// new Transportistas. If no row matches, that object is still returned with its
         /// properties at their defaults, so null means only that an error occurred. If several
         /// rows shared the ID, only the first one read is used.
         /// </summary>
         public Transportistas LoadTransportistasByID(string ID)
         {
             Transportistas transportistas = new Transportistas();
             SqlDataReader dr = null;
             try
             {
                 using (SqlConnection cnn = new SqlConnection(connectionString))
                 {
                     using (SqlCommand command = new SqlCommand())
                     {
                         cnn.Open();
                         command.Connection = cnn;
                         command.Parameters.AddWithValue("@ID", ID);
                         command.CommandText = "SELECT * FROM Transportistas_Remito WHERE ID=@ID";
                         dr  = command.ExecuteReader();

                         // A single Read is enough because at most one row is used; the if keeps
                         // an empty result from throwing when columns are read.
                         if (dr.Read())
                         {
                             if (!Convert.IsDBNull(dr["nombre"]))
                             {
                                 transportistas.Nombre = dr["nombre"].ToString();
                             }
                             if (!Convert.IsDBNull(dr["Razon_social"]))
                             {
                                 transportistas.RazonSocial = dr["Razon_social"].ToString();
                             }
                             if (!Convert.IsDBNull(dr["CUIT"]))
                             {
                                 transportistas.Cuit = dr["CUIT"].ToString();
                             }
                             if (!Convert.IsDBNull(dr["domicilio"]))
                             {
                                 transportistas.Domicilio = dr["domicilio"].ToString();
                             }
                            
                         }
                         return transportistas;
                     }
                 }
             }
             catch (Exception ex)
             {
                 MessageBox.Show(ex.ToString());
                 return null;
             }
             finally
             {
                 // Runs on both the success and the error path. dr is still null if the failure
                 // happened before ExecuteReader, and the check covers that case.
                 if (dr != null)
                 {
                     dr.Close();
                 }
             }
         }
        /// <summary>
        /// Overwrites all four columns of the row with the given ID, even ones that did not change.
        /// An ID that matches no row changes nothing and produces no message.
        /// </summary>
        public void Update(string ID,string nombre, string razonSocial,string cuit,string domicilio)
        {
            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        cnn.Open();
                        command.Connection = cnn;
                        command.Parameters.AddWithValue("@ID", ID);
                        command.Parameters.AddWithValue("@nombre", nombre);
                        command.Parameters.AddWithValue("@Razon_social", razonSocial);
                        command.Parameters.AddWithValue("@cuit", cuit);
                        command.Parameters.AddWithValue("@domicilio", domicilio);
                        command.CommandText = "UPDATE Transportistas_Remito SET nombre=@NOMBRE, razon_social=@RAZON_SOCIAL, cuit=@CUIT, domicilio=@DOMICILIO WHERE ID=@ID";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se puede modificar el transportista. " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Removes the carrier with the given ID. An ID that matches nothing is not treated as an
        /// error, and no message is shown on success.
        /// </summary>
        public void Delete( string ID)
        {
            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cnn.Open();
                        cmd.Connection = cnn;
                        cmd.Parameters.AddWithValue("@ID", ID);
                        cmd.CommandText = "DELETE FROM Transportistas_Remito WHERE ID=@ID";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se puede eliminar el transportista. " + ex.Message.ToString());
            }
            finally
            {
                                  
            }
        }     
    }
}
