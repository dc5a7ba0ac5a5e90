/*
 * Holds plain data for vendors with four double commission rates, product presentations with a
 * double rendimiento, and units by name.
 */
using System.Web;

namespace NormeRia.Models
{
    public class VendedoresModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        /// <summary>
        /// Four separate commission fields, each a double defaulting to 0.
        /// </summary>
        public double comision1 { get; set; }
        public double comision2 { get; set; }
        public double comision3 { get; set; }
        public double comision4 { get; set; }
    }

    /// <summary>
    /// A presentation is a code and name with a numeric rendimiento.
    /// </summary>
    public class PresentacionesModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public double rendimiento { get; set; }
    }

    public class UnidadesModels
    {
        public string nombre { get; set; }
    }
}
