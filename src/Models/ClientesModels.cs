/*
 * Holds one customer record as plain properties, mostly strings, with saldo and four morosity
 * amounts as doubles. The morosity amounts are split by day thresholds of 30, 60 and 90.
 */
using System.Web;

namespace NormeRia.Models
{
    public class ClientesModels
    {
        public string referencia { get; set; }
        public string rut { get; set; }
        public string dv { get; set; }
        public string nombre { get; set; }
        public string direccion { get; set; }
        public string comuna { get; set; }
        public string condominio { get; set; }
        public string telefono { get; set; }
        public string email { get; set; }
        public string categoria { get; set; }
        public string ultimopedido { get; set; }
        public string lista { get; set; }
        /// <summary>
        /// The balance and the four moroso amounts are doubles, so they hold fractional values and
        /// default to 0.
        /// </summary>
        public double saldo { get; set; }
        public double moroso_menor30 { get; set; }
        public double moroso_mayor30 { get; set; }
        public double moroso_mayor60 { get; set; }
        public double moroso_mayor90 { get; set; }
        public string fecha { get; set; }

        public string vendedor { get; set; }
        public string ciudad { get; set; }

    }
}
