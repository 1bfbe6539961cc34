/*
 * Stores, lists and deletes template rows in the Plantillas table of SQL Server, each call opening
 * its own connection from the string passed to the constructor. InsertPlantilla sends every field
 * to the SP_INSERTAR_PLANTILLA stored procedure inside a local transaction. getAllPlantillas reads
 * the whole table and maps each row through loadPlantilla, and DeletePlantilla removes rows by
 * IDCliente. Errors are shown in a MessageBox and not rethrown, so callers only see a null list or
 * a call that returns normally. The only state kept between calls is the connection string.
 */
using System;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Windows.Forms;
using NotaDeEntrega.DA.Entities;
using System.Collections.Generic;

namespace NotaDeEntrega.DA.DA
{
    public class PlantillaDA
    {
        /// <summary>
        /// Set once by the constructor and read by every method; nothing here checks it, so a bad
        /// value only surfaces as an error box on the first database call.
        /// </summary>
        private string connectionString = null;

        public PlantillaDA(string connection)
        {
            connectionString = connection;
        }

        public void InsertPlantilla(string idCliente,
            string despacho, string cliente, string documentoDeTransporte, string CUITimportadorExportador,
            string compradorVendedor, string pesoBrutoBultos, string CUITransportista, string medioDeTransporte,
            string cantidadDeBultos, string nroDeGuia, string matriculaMedioTransporte, string inscriptoEnIVA,
            string nombreCliente, string cuitCliente, string condicionIVACliente, string nombreClienteDomicilio,
            string CUITClienteDomicilio, string condicionIVADomicilio, string domicilio, string localidad,
            string CP, string nombreTransportista, string RazonSocialTransportista, 
            string domicilioTransportista, string id_empresa)
        {            
            // Disposing the connection at the end of this block also rolls back any transaction
            // still pending on it, so an exception escaping the inner catch does not leave the
            // transaction open on the server.
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();
                SqlTransaction transaction;

                // Start a local transaction.

                transaction = cnn.BeginTransaction("Transaccion");

                // Must assign both transaction object and connection
                // to Command object for a pending local transaction
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;
                        // Without this assignment, ExecuteNonQuery throws
                        // InvalidOperationException, because the connection already has a pending
                        // local transaction that the command is not enlisted in.
                        cmd.Transaction = transaction;
                        // Allows 90 seconds instead of the 30-second default before a timeout
                        // exception sends control to the rollback path.
                        cmd.CommandTimeout = 90;
                        // With StoredProcedure, SqlClient calls the procedure named in CommandText
                        // and binds parameters by name. The order of the Add calls below therefore
                        // does not matter, but each name must match one the procedure declares.
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // This pattern repeats for every field: string.IsNullOrEmpty maps both
                        // null and "" to DBNull.Value, so despacho = "" stores SQL NULL. A single
                        // space " " is not empty and is sent as a one-character string.
                        if (string.IsNullOrEmpty(idCliente))
                        { cmd.Parameters.AddWithValue("@idCliente", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@idCliente", idCliente); }

                        if (string.IsNullOrEmpty(despacho))
                        { cmd.Parameters.AddWithValue("@despacho", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@despacho", despacho); }

                        if (string.IsNullOrEmpty(cliente))
                        { cmd.Parameters.AddWithValue("@cliente", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@cliente", cliente); }

                        if (string.IsNullOrEmpty(documentoDeTransporte))
                        { cmd.Parameters.AddWithValue("@documentoDeTransporte", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@documentoDeTransporte", documentoDeTransporte); }

                        if (string.IsNullOrEmpty(CUITimportadorExportador))
                        { cmd.Parameters.AddWithValue("@CUITimportadorExportador", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@CUITimportadorExportador", CUITimportadorExportador); }

                        if (string.IsNullOrEmpty(compradorVendedor))
                        { cmd.Parameters.AddWithValue("@compradorVendedor", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@compradorVendedor", compradorVendedor); }

                        if (string.IsNullOrEmpty(pesoBrutoBultos))
                        { cmd.Parameters.AddWithValue("@pesoBrutoBultos", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@pesoBrutoBultos", pesoBrutoBultos); }

                        if (string.IsNullOrEmpty(CUITransportista))
                        { cmd.Parameters.AddWithValue("@CUITransportista", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@CUITransportista", CUITransportista); }

                        if (string.IsNullOrEmpty(medioDeTransporte))
                        { cmd.Parameters.AddWithValue("@mediodetransporte", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@mediodetransporte", medioDeTransporte); }

                        if (string.IsNullOrEmpty(cantidadDeBultos))
                        { cmd.Parameters.AddWithValue("@cantidaddebultos", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@cantidaddebultos", cantidadDeBultos); }

                        if (string.IsNullOrEmpty(nroDeGuia))
                        { cmd.Parameters.AddWithValue("@nroDeGuia", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@nroDeGuia", nroDeGuia); }

                        if (string.IsNullOrEmpty(matriculaMedioTransporte))
                        { cmd.Parameters.AddWithValue("@matriculaMedioTransporte", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@matriculaMedioTransporte", matriculaMedioTransporte); }

                        if (string.IsNullOrEmpty(inscriptoEnIVA))
                        { cmd.Parameters.AddWithValue("@inscriptoenIVA", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@inscriptoenIVA", inscriptoEnIVA); }

                        if (string.IsNullOrEmpty(nombreCliente))
                        { cmd.Parameters.AddWithValue("@nombreCliente", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@nombreCliente", nombreCliente); }

                        if (string.IsNullOrEmpty(cuitCliente))
                        { cmd.Parameters.AddWithValue("@cuitCliente", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@cuitCliente", cuitCliente); }

                        if (string.IsNullOrEmpty(condicionIVACliente))
                        { cmd.Parameters.AddWithValue("@condicionIVACliente", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@condicionIVACliente", condicionIVACliente); }

                        if (string.IsNullOrEmpty(nombreClienteDomicilio))
                        { cmd.Parameters.AddWithValue("@nombreClienteDomicilio", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@nombreClienteDomicilio", nombreClienteDomicilio); }

                        if (string.IsNullOrEmpty(CUITClienteDomicilio))
                        { cmd.Parameters.AddWithValue("@cuitclienteDomicilio", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@cuitclienteDomicilio", CUITClienteDomicilio); }

                        if (string.IsNullOrEmpty(condicionIVADomicilio))
                        { cmd.Parameters.AddWithValue("@condicionIVADomicilio", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@condicionIVADomicilio", condicionIVADomicilio); }

                        if (string.IsNullOrEmpty(domicilio))
                        { cmd.Parameters.AddWithValue("@domicilio", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@domicilio", domicilio); }

                        if (string.IsNullOrEmpty(localidad))
                        { cmd.Parameters.AddWithValue("@localidad", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@localidad", localidad); }

                        if (string.IsNullOrEmpty(CP))
                        { cmd.Parameters.AddWithValue("@CP", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@CP", CP); }

                        if (string.IsNullOrEmpty(nombreTransportista))
                        { cmd.Parameters.AddWithValue("@nombreTransportista", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@nombreTransportista", nombreTransportista); }

                        if (string.IsNullOrEmpty(RazonSocialTransportista))
                        { cmd.Parameters.AddWithValue("@RazonSocialTransportista", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@RazonSocialTransportista", RazonSocialTransportista); }

                        if (string.IsNullOrEmpty(domicilioTransportista))
                        { cmd.Parameters.AddWithValue("@domicilioTransportista", DBNull.Value); }
                        else { cmd.Parameters.AddWithValue("@domicilioTransportista", domicilioTransportista); }                       
                    
                    // Setting CommandText after the parameters is fine; it only has to be set
                    // before ExecuteNonQuery runs.
                    cmd.CommandText = "SP_INSERTAR_PLANTILLA";
                    cmd.ExecuteNonQuery();
                    // Reached only if the procedure finished without throwing. An exception from
                    // either ExecuteNonQuery or Commit goes to the catch below.
                    transaction.Commit();
                    }
                    
                }           
                catch (Exception ex) 
                {
                    // The failure is reported to the user and swallowed, so the caller receives no
                    // signal and continues as if the insert had run.
                    MessageBox.Show("Ha ocurrido un error al insertar los registros en la base. Se hara un Rollback." + ex.Message.ToString());
                    try
                    {
                        // Rollback can fail too, for example when Commit had already completed or
                        // the connection dropped, so it has its own try. That error is shown in
                        // two boxes, the exception type first and then its message.
                        transaction.Rollback();
                    }

                    catch (Exception exRoll)
                    {
                        MessageBox.Show("Rollback error " + exRoll.GetType());
                        MessageBox.Show(exRoll.Message.ToString());
                    }
                }
              
            }

        }

        /// <summary>
        /// Returns every Plantillas row as a Plantilla, in whatever order the server yields them
        /// since there is no ORDER BY. An empty table gives an empty list, while any error gives
        /// null after a message box, so callers have to test for null before iterating.
        /// </summary>
        public List<Plantilla> getAllPlantillas()
        {
            SqlDataReader dr = null;
            List<Plantilla> plantillaList = new List<Plantilla>();
            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cnn.Open();
                        cmd.Connection = cnn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Because of SELECT *, loadPlantilla looks columns up by name. Extra
                        // columns are ignored, but a missing or renamed column throws
                        // IndexOutOfRangeException, which the catch turns into a null result.
                        cmd.CommandText = "SELECT * FROM Plantillas";
                        dr = cmd.ExecuteReader();
                        // Each Read advances to the next row; loadPlantilla is called only while
                        // Read returned true, so it always sees a valid current row.
                        while (dr.Read())
                        {
                            plantillaList.Add(loadPlantilla(dr));
                        }
                        // Returning from inside the using blocks still disposes the command and
                        // closes the connection before the list reaches the caller.
                        return plantillaList;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pueden cargar las plantillas. "+ ex.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Copies the named columns of the reader's current row into a new Plantilla, converting
        /// each value to text with ToString. A column holding NULL is skipped, so that property
        /// keeps whatever default Plantilla gives it. Numeric or date columns, if any, are
        /// formatted with the current thread culture. The caller must already have positioned the
        /// reader with Read.
        /// </summary>
        private Plantilla loadPlantilla(System.Data.IDataReader dr)
        {
                Plantilla plantilla = new Plantilla();
                // Convert.IsDBNull is needed because a NULL column comes back as DBNull.Value, not
                // as a C# null; calling ToString on it would yield an empty string.
                if (!Convert.IsDBNull(dr["IDCliente"]))
                {
                    plantilla.IdCliente = dr["IDCliente"].ToString();
                }
                if(!Convert.IsDBNull(dr["despacho"])){
                    plantilla.Despacho = dr["despacho"].ToString();
                }
                if (!Convert.IsDBNull(dr["documentoDeTransporte"]))
                {
                    plantilla.DocumentoDeTransporte = dr["documentoDeTransporte"].ToString();
                }
                if (!Convert.IsDBNull(dr["CUITimportadorExportador"]))
                {
                    plantilla.CuitImportadorExportador1 = dr["CUITimportadorExportador"].ToString();
                }
                if (!Convert.IsDBNull(dr["compradorVendedor"]))
                {
                    plantilla.CompradorVendedor = dr["compradorVendedor"].ToString();
                }
                if (!Convert.IsDBNull(dr["pesoBrutoBultos"]))
                {
                    plantilla.PesoBrutoBultos = dr["pesoBrutoBultos"].ToString();
                }
                if (!Convert.IsDBNull(dr["CUITransportista"]))
                {
                    plantilla.CUITtransportista1 = dr["CUITransportista"].ToString();
                }
                if (!Convert.IsDBNull(dr["medioDeTransporte"]))
                {
                    plantilla.MedioDeTransporte = dr["medioDeTransporte"].ToString();
                }
                if (!Convert.IsDBNull(dr["cantidadDeBultos"]))
                {
                    plantilla.CantidadDeBultos = dr["cantidadDeBultos"].ToString();
                }
                if (!Convert.IsDBNull(dr["nroDeGuia"]))
                {
                    plantilla.NroDeGuia = dr["nroDeGuia"].ToString();
                }
                if (!Convert.IsDBNull(dr["matriculaMedioTransporte"]))
                {
                    plantilla.MatriculaMedioDeTransporte = dr["matriculaMedioTransporte"].ToString();
                }
                if (!Convert.IsDBNull(dr["inscriptoEnIVA"]))
                {
                    plantilla.InscriptoEnIVA = dr["inscriptoEnIVA"].ToString();
                }
                if (!Convert.IsDBNull(dr["nombreCliente"]))
                {
                    plantilla.NombreCliente = dr["nombreCliente"].ToString();
                }
                if (!Convert.IsDBNull(dr["cuitCliente"]))
                {
                    plantilla.CuitCliente = dr["cuitCliente"].ToString();
                }
                if (!Convert.IsDBNull(dr["condicionIVACliente"]))
                {
                    plantilla.CondicionIVAcliente = dr["condicionIVACliente"].ToString();
                }
                if (!Convert.IsDBNull(dr["nombreClienteDomicilio"]))
                {
                    plantilla.NombreClienteDomicilio = dr["nombreClienteDomicilio"].ToString();
                }
                if (!Convert.IsDBNull(dr["CUITClienteDomicilio"]))
                {
                    plantilla.CUITclienteDomicilio1 = dr["CUITClienteDomicilio"].ToString();
                }
                if (!Convert.IsDBNull(dr["condicionIVADomicilio"]))
                {
                    plantilla.CondicionIVAdomicilio = dr["condicionIVADomicilio"].ToString();
                }
                if (!Convert.IsDBNull(dr["domicilio"]))
                {
                    plantilla.Domicilio = dr["domicilio"].ToString();
                }
                if (!Convert.IsDBNull(dr["localidad"]))
                {
                    plantilla.Localidad = dr["localidad"].ToString();
                }
                if (!Convert.IsDBNull(dr["CP"]))
                {
                    plantilla.Cp = dr["CP"].ToString();
                }
                if (!Convert.IsDBNull(dr["nombreTransportista"]))
                {
                    plantilla.NombreTransportista = dr["nombreTransportista"].ToString();
                }
                if (!Convert.IsDBNull(dr["RazonSocialTransportista"]))
                {
                    plantilla.RazonSocialTransportista = dr["RazonSocialTransportista"].ToString();
                }
                if (!Convert.IsDBNull(dr["domicilioTransportista"]))
                {
                    plantilla.DomicilioTransportista = dr["domicilioTransportista"].ToString();
                }
                return plantilla;
        }
        
        /// <summary>
        /// Deletes every Plantillas row whose IDCliente equals codigo, which can be zero, one or
        /// several rows. The statement is parameterized, so codigo is never spliced into the SQL
        /// text.
        /// </summary>
        public void DeletePlantilla(string codigo)
        {
            try
            {
               using (SqlConnection cnn = new SqlConnection(connectionString))
               {
                   using (SqlCommand cmd = new SqlCommand())
                   {
                        cnn.Open();
                        cmd.Connection = cnn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@IDCliente", codigo);
                        cmd.CommandText = "DELETE FROM Plantillas WHERE IDCliente=@IDCliente";
                        cmd.ExecuteNonQuery();
                        // Shown whenever the DELETE runs without error, including when no row
                        // matched, because the affected-row count that ExecuteNonQuery returns is
                        // discarded.
                        MessageBox.Show("Plantilla Eliminada.");
                    }
                }
                      
            }
            catch (Exception ex)
            {
                // Errors are swallowed after this message, so the caller cannot tell a failed
                // delete from a successful one.
                MessageBox.Show("No se puede eliminar esta plantilla." + ex.Message.ToString());
            }
        }
    }
}
