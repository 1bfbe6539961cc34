using System.Data;
using System.Linq;
using System.Windows.Forms;
using NotaDeEntrega.DA.DA;
using NotaDeEntrega.DA.Entities;
using Xunit;

namespace NotaDeEntrega.DA.Tests
{
    public class TransportistasDATests
    {
        private TransportistasDA transportistasDA = new TransportistasDA(Servidor.ConnectionString);
        /// <summary>
        /// Nothing listens on port 1, and Connect Timeout=2 makes each failed open end quickly.
        /// </summary>
        private TransportistasDA sinServidor = new TransportistasDA("Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=2");

        private DataRow[] Filas(string cuit)
        {
            // Reloads the whole table on every call and filters it in memory; the CUIT is pasted
            // inside single quotes, which works because the test CUITs contain none.
            return transportistasDA.LoadTransportistas().Dttransportistas.Select("cuit = '" + cuit + "'");
        }

        private string Guardar(string cuit)
        {
            transportistasDA.Save("Juan", "Juan SRL", cuit, "Ruta 9");
            // Single() throws if the CUIT already has a row, so each CUIT may be saved only once
            // in the shared database.
            return Filas(cuit).Single()["ID"].ToString();
        }

        [Fact]
        public void Save_y_LoadTransportistas_listan_el_guardado()
        {
            transportistasDA.Save("Ana", "Ana SA", "27-1", "Calle 1");

            DataRow fila = Filas("27-1").Single();
            Assert.Equal(new object[] { "Ana", "Ana SA", "27-1", "Calle 1" },
                new[] { fila["nombre"], fila["razon_social"], fila["cuit"], fila["domicilio"] });
        }

        [Fact]
        public void LoadTransportistasByID_carga_uno()
        {
            string id = Guardar("27-2");

            Transportistas transportista = transportistasDA.LoadTransportistasByID(id);
            Assert.Equal(new[] { "Juan", "Juan SRL", "27-2", "Ruta 9" },
                new[] { transportista.Nombre, transportista.RazonSocial, transportista.Cuit, transportista.Domicilio });
        }

        [Fact]
        public void LoadTransportistasByID_de_un_ID_desconocido_deja_los_campos_vacios()
        {
            // The test relies on no carrier having ID 99999.
            Transportistas transportista = transportistasDA.LoadTransportistasByID("99999");

            Assert.Equal(new[] { "", "", "", "" },
                new[] { transportista.Nombre, transportista.RazonSocial, transportista.Cuit, transportista.Domicilio });
        }

        [Fact]
        public void Update_cambia_el_transportista()
        {
            string id = Guardar("27-3");

            // The CUIT changes too, from 27-3 to 27-4, so the row is read back by ID rather than
            // through Filas.
            transportistasDA.Update(id, "Pedro", "Pedro SA", "27-4", "Calle 2");

            Transportistas transportista = transportistasDA.LoadTransportistasByID(id);
            Assert.Equal(new[] { "Pedro", "Pedro SA", "27-4", "Calle 2" },
                new[] { transportista.Nombre, transportista.RazonSocial, transportista.Cuit, transportista.Domicilio });
        }

        [Fact]
        public void Delete_quita_solo_ese_transportista()
        {
            string id = Guardar("27-5");
            Guardar("27-6");

            transportistasDA.Delete(id);

            Assert.Empty(Filas("27-5"));
            Assert.Single(Filas("27-6"));
        }

        [Fact]
        public void LoadTransportistas_sin_servidor_devuelve_null()
        {
            Transportistas transportistas = new Transportistas();
            // Only the null result is checked here, not the dialog texts that Responder returns.
            Dialogos.Responder(DialogResult.OK, () => transportistas = sinServidor.LoadTransportistas());
            Assert.Null(transportistas);
        }

        [Fact]
        public void Save_Update_y_Delete_sin_servidor_avisan_el_error()
        {
            // One action makes all three calls, so the dialogs must come in call order: save, then
            // modify, then delete.
            Assert.Collection(Dialogos.Responder(DialogResult.OK, () =>
                {
                    sinServidor.Save("Ana", "Ana SA", "27-7", "Calle 1");
                    sinServidor.Update("1", "Ana", "Ana SA", "27-7", "Calle 1");
                    sinServidor.Delete("1");
                }),
                texto => Assert.StartsWith("No se puede guardar el transportista.", texto),
                texto => Assert.StartsWith("No se puede modificar el transportista.", texto),
                texto => Assert.StartsWith("No se puede eliminar el transportista.", texto));
        }
    }
}
