using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using NotaDeEntrega.DA.DA;
using NotaDeEntrega.DA.Entities;
using Xunit;

namespace NotaDeEntrega.DA.Tests
{
    public class PlantillaDATests
    {
        /// <summary>
        /// xUnit builds a new instance per test, but every instance reaches the same server; the
        /// first read of Servidor.ConnectionString starts it.
        /// </summary>
        private PlantillaDA plantillaDA = new PlantillaDA(Servidor.ConnectionString);

        /// <summary>
        /// Only idCliente and despacho vary. The third argument goes to the cliente column, which
        /// has no Plantilla property, and the last one, "1", is never checked.
        /// </summary>
        private void Insertar(string idCliente, string despacho)
        {
            plantillaDA.InsertPlantilla(idCliente, despacho, "Cliente SA", "DT-1", "20-111", "Comprador", "100",
                "30-222", "Camion", "5", "G-9", "AB123CD", "Si", "Cliente SA", "20-333", "RI", "Sucursal",
                "20-444", "RI", "Calle 1", "Rosario", "2000", "Juan", "Juan SRL", "Ruta 9", "1");
        }

        private static object Escalar(string sql, string idCliente)
        {
            using (SqlConnection cnn = new SqlConnection(Servidor.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, cnn))
            {
                cnn.Open();
                cmd.Parameters.AddWithValue("@id", idCliente);
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void InsertPlantilla_y_getAllPlantillas_devuelven_todos_los_campos()
        {
            Insertar("P1", "D-1");

            Plantilla plantilla = plantillaDA.getAllPlantillas().Single(p => p.IdCliente == "P1");
            Assert.Equal(new[] { "P1", "D-1", "DT-1", "20-111", "Comprador", "100", "30-222", "Camion", "5", "G-9",
                "AB123CD", "Si", "Cliente SA", "20-333", "RI", "Sucursal", "20-444", "RI", "Calle 1", "Rosario",
                "2000", "Juan", "Juan SRL", "Ruta 9" },
                new[] { plantilla.IdCliente, plantilla.Despacho, plantilla.DocumentoDeTransporte,
                plantilla.CuitImportadorExportador1, plantilla.CompradorVendedor, plantilla.PesoBrutoBultos,
                plantilla.CUITtransportista1, plantilla.MedioDeTransporte, plantilla.CantidadDeBultos,
                plantilla.NroDeGuia, plantilla.MatriculaMedioDeTransporte, plantilla.InscriptoEnIVA,
                plantilla.NombreCliente, plantilla.CuitCliente, plantilla.CondicionIVAcliente,
                plantilla.NombreClienteDomicilio, plantilla.CUITclienteDomicilio1, plantilla.CondicionIVAdomicilio,
                plantilla.Domicilio, plantilla.Localidad, plantilla.Cp, plantilla.NombreTransportista,
                plantilla.RazonSocialTransportista, plantilla.DomicilioTransportista });
            // The cliente column is read straight from the table, because Plantilla has no
            // property for it.
            Assert.Equal("Cliente SA", Escalar("SELECT cliente FROM Plantillas WHERE IDCliente=@id", "P1"));
        }

        [Fact]
        public void InsertPlantilla_guarda_un_campo_vacio_como_NULL()
        {
            Insertar("P2", "");

            // The row count of 1 shows the empty despacho was stored as NULL, while the next
            // assertion expects it back as "".
            Assert.Equal(1, Escalar("SELECT COUNT(*) FROM Plantillas WHERE IDCliente=@id AND despacho IS NULL", "P2"));
            Assert.Equal("", plantillaDA.getAllPlantillas().Single(p => p.IdCliente == "P2").Despacho);
        }

        [Fact]
        public void InsertPlantilla_que_falla_avisa_hace_rollback_y_no_guarda()
        {
            // Renaming the table makes the insert fail. The finally block renames it back so that
            // later tests, which share the database, still find Plantillas.
            Escalar("ALTER TABLE Plantillas RENAME TO PlantillasAparte", null);
            try
            {
                Assert.Collection(Dialogos.Responder(DialogResult.OK, () => Insertar("P3", "D-3")),
                    texto => Assert.StartsWith("Ha ocurrido un error al insertar los registros en la base. Se hara un Rollback.", texto));
            }
            finally
            {
                Escalar("ALTER TABLE PlantillasAparte RENAME TO Plantillas", null);
            }
            Assert.DoesNotContain(plantillaDA.getAllPlantillas(), p => p.IdCliente == "P3");
        }

        [Fact]
        public void DeletePlantilla_borra_las_del_cliente_y_avisa()
        {
            Insertar("P4", "D-4");
            Insertar("P4", "D-5");
            Insertar("P5", "D-6");

            // Both P4 rows must go with a single confirmation dialog, while the P5 row stays.
            Assert.Equal(new[] { "Plantilla Eliminada." }, Dialogos.Responder(DialogResult.OK, () => plantillaDA.DeletePlantilla("P4")));
            Assert.DoesNotContain(plantillaDA.getAllPlantillas(), p => p.IdCliente == "P4");
            Assert.Contains(plantillaDA.getAllPlantillas(), p => p.IdCliente == "P5");
        }

        [Fact]
        public void getAllPlantillas_sin_servidor_avisa_y_devuelve_null()
        {
            List<Plantilla> plantillas = new List<Plantilla>();
            // Nothing listens on port 1, and Connect Timeout=2 keeps the failed open short.
            // plantillas starts as a non-null list, so the null check proves that the call's
            // result was assigned.
            Assert.Collection(Dialogos.Responder(DialogResult.OK, () => plantillas = new PlantillaDA("Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=2").getAllPlantillas()),
                texto => Assert.StartsWith("No se pueden cargar las plantillas.", texto));
            Assert.Null(plantillas);
        }
    }
}
