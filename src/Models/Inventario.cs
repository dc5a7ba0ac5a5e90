/*
 * Data shapes for inventory work: a stock item line, a movement header and its detail lines, a
 * cart line used while a movement is built, and a stock balance row with its limits and values.
 * None has behaviour, and most amounts are double.
 */
using System.Web;

namespace NormeRia.Models
{
    public class InventariosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public string unidad { get; set; }
        public double cantidad { get; set; }
        public double valor { get; set; }
        public string observacion { get; set; }
        public string referencia { get; set; }
    }

    /// <summary>
    /// Movement header: tipodoc and numerodoc name the related document, while anulado is kept as
    /// text and registro is a string key.
    /// </summary>
    public class InventarioMaestroModels
    {
        public string fecha { get; set; }
        public string numero { get; set; }
        public string obs { get; set; }
        public double total { get; set; }
        public string rut { get; set; }
        public string nombre { get; set; }
        public string tipodoc { get; set; }
        public string numerodoc { get; set; }
        public string anulado { get; set; }
        public string registro { get; set; }
    }

    public class InventarioDetalleModels
    {
        public string codigo { get; set; }
        public double cantidad { get; set; }
        public string unidad { get; set; }
        public string detalle { get; set; }
        public double precio { get; set; }
        public double descuento { get; set; }
        public double valor { get; set; }
    }

    /// <summary>
    /// Cart line: cantidad and precio are double but valor is int, so a line value keeps whole
    /// units only; obsdet carries a note for the line.
    /// </summary>
    public class CarritoInventarioModels
    {
        public string codigo { get; set; }
        public double cantidad { get; set; }
        public double precio { get; set; }
        public string unidad { get; set; }
        public int valor { get; set; }
        public string detalle { get; set; }
        public string obsdet { get; set; }
    }

    /// <summary>
    /// Balance row per product code: stock beside stockmin and stockmax, with ponderado and saldov
    /// also held as doubles.
    /// </summary>
    public class SaldosModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public string unidad { get; set; }
        public double stock { get; set; }
        public double stockmin { get; set; }
        public double stockmax { get; set; }
        public double ponderado { get; set; }
        public double saldov { get; set; }
    }
}
