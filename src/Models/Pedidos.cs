/*
 * Groups the data shapes used around orders: order lines, the order header, products, supplies and
 * their totals, operators, users and access rights. Each class is only auto-properties with no
 * logic, so values are filled and read by other code. Money and quantity fields are double, except
 * integer fields such as valor, costo and costoenvio. Flags and codes such as ok, anulado, web,
 * estado and facturado are held as strings, not booleans.
 */
using System.Web;

namespace NormeRia.Models
{
    /// <summary>
    /// One line of an order: product code, quantity, presentation, price and value, plus per-line
    /// flags and notes.
    /// </summary>
    public class PedidosDetalleModels
    {
        public string id_indice { get; set; }
        public string fecha { get; set; }
        public string codigo { get; set; }
        public string detalle { get; set; }
        /// <summary>
        /// cantidad and cantidadreal are both doubles, so a line can carry a requested and a
        /// separate actual quantity, including fractions.
        /// </summary>
        public double cantidad { get; set; }
        public string presentacion { get; set; }
        /// <summary>
        /// presentacioncodigo is an int that defaults to 0 when unset, while presentacion and
        /// nombpresentacion keep the text forms.
        /// </summary>
        public int presentacioncodigo { get; set; }
        public string nombpresentacion { get; set; }
        public string cabeza { get; set; }
        public string esquelon { get; set; }
        public double cantidadreal { get; set; }
        public string unidad { get; set; }
        public double precio { get; set; }
        /// <summary>
        /// valor and costo are ints although precio is a double, so line totals lose any fractional
        /// part when stored here.
        /// </summary>
        public int valor { get; set; }
        public int costo { get; set; }
        public string obsdet { get; set; }
        public double preciolista { get; set; }
        public string ok { get; set; }
        public string anulado { get; set; }
        public string pesogrs { get; set; }
        public string referencia { get; set; }
        public string web { get; set; }
        public string vendedor { get; set; }
        public double descuento1 { get; set; }
    }

    /// <summary>
    /// A code and name pair for a supply item.
    /// </summary>
    public class InsumosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
    }

    /// <summary>
    /// Order header: customer, delivery address and time, vendor, operator, totals, document data
    /// and trip assignment.
    /// </summary>
    public class PedidosMaestroModels
    {
        public string telefono { get; set; }
        public string fecha { get; set; }
        public string estado { get; set; }
        public string nombreestado { get; set; }
        public string cliente { get; set; }
        public string direccion { get; set; }
        public string comuna { get; set; }
        public string condominio { get; set; }
        public string vendedor { get; set; }
        public string nombrevendedor { get; set; }
        public string cajas { get; set; }
        public string bolsas { get; set; }
        /// <summary>
        /// total, venta, costo, descuentos and propina are doubles, while costoenvio is an int, so
        /// the shipping cost holds only whole units.
        /// </summary>
        public double total { get; set; }
        public string fechaent { get; set; }
        public string horaent { get; set; }
        public string am { get; set; }
        public string pm { get; set; }
        public string factura { get; set; }
        public string obs { get; set; }
        public string operario { get; set; }
        public string nombreoperario { get; set; }
        public double venta { get; set; }
        public double costo { get; set; }
        public string avancereales { get; set; }
        public string pesototal { get; set; }
        public string entregaboleta { get; set; }
        /// <summary>
        /// ok, facturado and web are strings rather than bools, so code that tests them compares
        /// text values.
        /// </summary>
        public string ok { get; set; }
        public string facturado { get; set; }
        public string tipodoc { get; set; }
        public string numerodoc { get; set; }
        public string registro { get; set; }
        public string web { get; set; }
        public string lista { get; set; }
        public double descuentos { get; set; }
        public double propina { get; set; }
        public int costoenvio { get; set; }
        public string status { get; set; }
        public string patente { get; set; }
        /// <summary>
        /// patente, nroviaje and traspasochofer link the order to a vehicle and a trip, and are
        /// kept as strings.
        /// </summary>
        public string nroviaje { get; set; }
        public string traspasochofer { get; set; }
        public string entrega { get; set; }
        public string horaentrega { get; set; }
        public string empaqrestaurant { get; set; }
    }

    /// <summary>
    /// Product catalog entry with price, cost, stock, linked supply and restaurant price.
    /// </summary>
    public class ProductosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public string unidad { get; set; }
        public double precio { get; set; }
        public string familia { get; set; }
        public double costo { get; set; }
        public double stock { get; set; }
        public string insumo { get; set; }
        public string nombreinsumo { get; set; }
        public string presentacion { get; set; }
        public string referencia { get; set; }
        public string lista { get; set; }
        public double preciorestaurant { get; set; }
        public string pesogrs { get; set; }
        public string observaciones { get; set; }
        /// <summary>
        /// indcabezaesquelon is the only int flag in this class and defaults to 0 when not set.
        /// </summary>
        public int indcabezaesquelon { get; set; }
        
    }

    /// <summary>
    /// Summed supply quantity per code and unit; cantidad is a double so partial units add up.
    /// </summary>
    public class ResumenInsumosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public double cantidad { get; set; }
        public string unidad { get; set; }
    }

    /// <summary>
    /// A code and name pair for an operator.
    /// </summary>
    public class OperariosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
    }

    /// <summary>
    /// User record. opcionMostrar and opcionID carry a menu option next to the account and mail
    /// settings that GuardarChoferes also writes.
    /// </summary>
    public class UsuariosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public string opcionMostrar { get; set; }
        /// <summary>
        /// opcionID and referencia are ints, while codigo and vendedor are strings.
        /// </summary>
        public int opcionID { get; set; }
        public string clave { get; set; }
        public string email { get; set; }
        
        public string password { get; set; }
        public string smtp { get; set; }
        public string puerto { get; set; }
        public string vendedor { get; set; }
        public int referencia { get; set; }
    }
    /// <summary>
    /// One access right: a user, an option and the access value, all stored as strings.
    /// </summary>
    public class AccesosModels
    {
        public string usuario { get; set; }
        public string opcion { get; set; }
        public string acceso { get; set; }
        public string referencia { get; set; }
    }



}
