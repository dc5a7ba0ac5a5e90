/*
 * Goods reception data: a reception header with provider details and totals held as text, a list
 * row of receptions with the purchase order they relate to, and a stock ledger row with entries,
 * exits and balance.
 */
using System.Web;

namespace NormeRia.Models
{
    public class RecepcionModels
    {
        /// <summary>
        /// numero_doc is int but every amount is a string, so totals must be parsed before any
        /// arithmetic.
        /// </summary>
        public int numero_doc { get; set; }
        public string nombre_proveedor { get; set; }
        public string rut { get; set; }
        public string giro_prov { get; set; }
        public string direccion_prov { get; set; }
        public string telefono_prov { get; set; }
        public string region_prov { get; set; }
        public string comuna_prov { get; set; }
        public string email_prov { get; set; }
        public string observacion { get; set; }
        public string subtotal { get; set; }
        public string afecto { get; set; }
        public string exento { get; set; }
        public string porc_iva { get; set; }
        public string iva { get; set; }
        public string total { get; set; }
        public string ordendecompra { get; set; }
    }

    /// <summary>
    /// List row: odecompra names the related purchase order, anulado and registro are text, and
    /// only total is numeric.
    /// </summary>
    public class RecepcionesMaestroModels
    {
        public string numero { get; set; }
        public string fecha { get; set; }
        public string rut { get; set; }
        public string nombre { get; set; }
        public string tipodoc { get; set; }
        public string numerodoc { get; set; }
        public double total { get; set; }
        public string odecompra { get; set; }
        public string anulado { get; set; }
        public string registro { get; set; }
    }

    /// <summary>
    /// Ledger row: tipomov and tipodoc describe the movement, and entradas, salidas and saldo are
    /// doubles alongside cantidad.
    /// </summary>
    public class LibroDModels
    {
        public string fecha { get; set; }
        public string tipomov { get; set; }
        public string tipodoc { get; set; }
        public string nrodoc { get; set; }
        public string nombre { get; set; }
        public double cantidad { get; set; }
        public double entradas { get; set; }
        public double salidas { get; set; }
        public double saldo { get; set; }
    }
}
