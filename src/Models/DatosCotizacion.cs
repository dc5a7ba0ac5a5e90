/*
 * Plain data carriers for quotes and sale documents, with no behaviour of their own: a row of a
 * quote list, a quote header with its customer, delivery address and totals, and a document header
 * with customer details, amounts and seller.
 */
using System.Web;

namespace NormeRia.Models
{
    /// <summary>
    /// One row of a quote list; total is int, so it holds whole amounts only, and fecha is text, so
    /// its format is fixed by whatever fills it.
    /// </summary>
    public class CotizacionesModels
    {
        public string registro { get; set; }
        public string numero { get; set; }
        public string fecha { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// Amounts are double but porc_iva is text, so the tax rate arrives as posted (for example
    /// "19") and any calculation with it needs a conversion first.
    /// </summary>
    public class DatosEncabezadoModels
    {
        public string telefono { get; set; }
        public string nombre { get; set; }
        public double subtotal { get; set; }
        public double descuento { get; set; }
        public double afecto { get; set; }
        public double exento { get; set; }
        public string porc_iva { get; set; }
        public double iva { get; set; }
        public double total { get; set; }
        public string observacion { get; set; }
        public string direccionenvio { get; set; }
        public string condominioenvio { get; set; }
        public string comunaenvio { get; set; }
    }

    /// <summary>
    /// Every amount here is a string, so numbers must be parsed before any arithmetic is done with
    /// them.
    /// </summary>
    public class DatosDocumentoModels
    {
        public string fecha { get; set; }
        public string nombretipodocumento { get; set; }
        public string numero_doc { get; set; }
        public string nombre_cliente { get; set; }
        public string telefonoscliente { get; set; }
        public string direccioncliente { get; set; }
        public string ciudadcliente { get; set; }
        public string comunacliente { get; set; }
        public string emailcliente { get; set; }
        public string observacion { get; set; }
        public string subtotal { get; set; }
        public string descuento { get; set; }
        public string afecto { get; set; }
        public string exento { get; set; }
        public string iva { get; set; }
        public string mnttotalIva { get; set; }
        public string total { get; set; }
        public string girocliente { get; set; }
        public string vendedor { get; set; }
        public string emailusuario { get; set; }
        public string ila { get; set; }
    }
}
