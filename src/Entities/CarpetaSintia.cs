/*
 * Holds one DataTable through DtCaratulaSintia, null until a caller assigns one.
 */
using System.Data;

namespace NotaDeEntrega.DA.Entities
{
    public class CarpetaSintia
    {
        private DataTable dtCaratulaSintia = null;
        public DataTable DtCaratulaSintia
        {
            get { return dtCaratulaSintia; }
            set { dtCaratulaSintia = value; }
        }
    }
}
