/*
 * Holds plain data for quotations: ProcedimientosModels is a reference, section and name triple,
 * and ProductosCotizacionModels is one product line of a quote. Most fields are strings, including
 * dimensions and weight. Prices, stock, discount, percentage and quantity are doubles, while valor
 * and item are ints.
 */
using System.Web;

namespace NormeRia.Models
{
    public class ProcedimientosModels
    {
        public string referencia { get; set; }
        public string seccion { get; set; }
        public string nombre { get; set; }
    }

    public class ProductosCotizacionModels
    {
        public string id_indice { get; set; }
        public string codigo { get; set; }
        public string rut { get; set; }
        public string comprobante { get; set; }
        public string tipodoc { get; set; }
        public string detalle { get; set; }
        public string fecha { get; set; }
        public string unidad { get; set; }
        public string nombrecorto { get; set; }
        public string observaciones { get; set; }
        /// <summary>
        /// pesokg, ancho, largo, piezas, medidas and divisorprecio are stored as strings, so any
        /// arithmetic on them needs parsing first.
        /// </summary>
        public string pesokg { get; set; }
        public string marca { get; set; }
        public string tipo { get; set; }
        public double precio { get; set; }
        public double precioneto { get; set; }
        public double stock { get; set; }
        public string codila { get; set; }
        public double pctila { get; set; }
        public double descuento1 { get; set; }
        public double cantidad { get; set; }
        /// <summary>
        /// valor is an int while precio and cantidad are doubles, so a line value computed from
        /// them has to be rounded or truncated to fit.
        /// </summary>
        public int valor { get; set; }
        public int item { get; set; }
        public string rutafoto { get; set; }
        public string ancho { get; set; }
        public string largo { get; set; }
        public string piezas { get; set; }
        public string medidas { get; set; }
        public string divisorprecio { get; set; }
        public string codantiguo { get; set; }
        public string admitecmbnom { get; set; }
        public string obsdet { get; set; }
        public string existefoto { get; set; }
        

    }
}
