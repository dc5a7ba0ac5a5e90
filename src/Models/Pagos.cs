/*
 * Payment data: a payment row split by means of payment together with the document it touches, a
 * cart line of a document and the amount applied to it, and a cheque entered during a payment. The
 * records carry data only.
 */
using System.Web;

namespace NormeRia.Models
{
    /// <summary>
    /// Mixes receipt fields (comprobante, the means of payment, vuelto) with fields of one document
    /// (tipodoc, numerodoc, abono, pendiente), so a single object can describe a payment together
    /// with one document it touches.
    /// </summary>
    public class PagosDModels
    {
        public string comprobante { get; set; }
        public string fechapago { get; set; }
        public string cliente { get; set; }
        public string telefono { get; set; }
        public double total { get; set; }
        public double efectivo { get; set; }
        public double chequedia { get; set; }
        public double chequefecha { get; set; }
        public double tarjetacr { get; set; }
        public double tarjetadb { get; set; }
        public double vuelto { get; set; }
        public double transferencia { get; set; }
        public string vb { get; set; }
        public string pedido { get; set; }
        public string numerodoc { get; set; }
        public string fecha { get; set; }
        public double abono { get; set; }
        public string tipodoc { get; set; }
        public double pendiente { get; set; }
        public string registro { get; set; }
    }

    /// <summary>
    /// abono is int, so the amount applied to a document can only be whole units.
    /// </summary>
    public class PagosDCarritoModels
    {
        public string pedido { get; set; }
        public string tipodoc { get; set; }
        public string numerodoc { get; set; }
        public int abono { get; set; }
    }

    /// <summary>
    /// Every field is text, valor and fecha included, and the rut is split into rut_sin_dv and dv,
    /// so parsing and joining happen wherever cheques are processed.
    /// </summary>
    public class CarritoChequesModels
    {
        public string serie { get; set; }
        public string numero { get; set; }
        public string ctacte { get; set; }
        public string banco { get; set; }
        public string plaza { get; set; }
        public string fecha { get; set; }
        public string valor { get; set; }
        public string codversion { get; set; }
        public string rut_sin_dv { get; set; }
        public string dv { get; set; }
        public string nombre { get; set; }
        public string telefonogirado { get; set; }
        public string tipo { get; set; }
    }
}
