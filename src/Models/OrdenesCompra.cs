/*
 * Purchase order data: a list row of an order with its provider and totals, a detail line with
 * quantity, price, discount and pending amount, and a printable header that joins company data,
 * provider data and totals. The classes carry data only; nothing here computes or checks the
 * amounts.
 */
using System.Web;

namespace NormeRia.Models
{
    /// <summary>
    /// Amounts are double and numero is an int; nombrecondiciondep and nombrecondiciondee hold
    /// names, where the provider record holds the matching condiciondep and condiciondee values.
    /// </summary>
    public class OrdenesModels
    {
        public int numero { get; set; }
        public string fecha { get; set; }
        public string rut { get; set; }
        public string nombre_proveedor { get; set; }
        public double total { get; set; }
        public string nombrecondiciondep { get; set; }
        public string nombrecondiciondee { get; set; }
        public double subtotal { get; set; }
        public double exento { get; set; }
        public double afecto { get; set; }
        public double iva { get; set; }
        public string observacion { get; set; }
        public string plazo { get; set; }
        public string obs_rechazada { get; set; }
        public string email_prov { get; set; }
    }

    /// <summary>
    /// ex is int while the other amounts are double, and numero is kept as text here although the
    /// order list row holds it as an int.
    /// </summary>
    public class OrdenesDModels
    {
        public string codigo { get; set; }
        public string item { get; set; }
        public string unidad { get; set; }
        public string detalle { get; set; }
        public string observacion { get; set; }
        public double cantidad { get; set; }
        public double precio { get; set; }
        public double desc1 { get; set; }
        public double valor { get; set; }
        public int ex { get; set; }
        public string referencia { get; set; }
        public string numero { get; set; }
        public double pendiente { get; set; }
    }

    /// <summary>
    /// Header for a printed order: its amounts are int, unlike the double amounts of the list row,
    /// so copying from one to the other needs a conversion that drops any fraction.
    /// </summary>
    public class EncabezadoOrdenesModels
    {
        public string rut_empresa { get; set; }
        public string nombre_empresa { get; set; }
        public string giro_empresa { get; set; }
        public string direccion_empresa { get; set; }
        public string ciudad_empresa { get; set; }
        public string telefonos_empresa { get; set; }
        public string comuna_empresa { get; set; }
        public string email_empresa { get; set; }
        public string fecha { get; set; }
        public string numero { get; set; }
        public string nombre_prov { get; set; }
        public string rut_prov { get; set; }
        public string direccion_prov { get; set; }
        public string region_prov { get; set; }
        public string telefono_prov { get; set; }
        public string nombrecondiciondep { get; set; }
        public string nombrecondiciondee { get; set; }
        public string plazo { get; set; }
        public string observacion { get; set; }
        public int subtotal { get; set; }
        public int afecto { get; set; }
        public int exento { get; set; }
        public int iva { get; set; }
        public int total { get; set; }
        public string autoriza { get; set; }
        public string comuna_prov { get; set; }
    }
}
