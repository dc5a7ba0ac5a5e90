/*
 * Holds plain data for delivery trips: the trip header, trip detail rows, zones, zone detail and
 * vehicles. ViajesdModel types its fields as int and Int16. The other classes keep the same kind
 * of data as strings, except Rutchofer and Prioridad in ViajesModels.
 */
using System;
using System.Web;

namespace NormeRia.Models
{
    /// <summary>
    /// Typed trip line: box and bag counts are Int16, so each count is limited to 32767.
    /// </summary>
    public class ViajesdModel
    {
        public int Nroviaje { get; set; }
        public int Pedido { get; set; }
        public Int16 Cajas { get; set; }
        public Int16 Bolsas { get; set; }
        /// <summary>
        /// Loaded and delivered counts sit beside the planned Cajas and Bolsas, one pair per stage.
        /// </summary>
        public Int16 Cajascargadas { get; set; }
        public Int16 Bolsascargadas { get; set; }
        public Int16 Cajasentregadas { get; set; }
        public Int16 Bolsasentregadas { get; set; }
        public int Referencia { get; set; }
        public int Asignado { get; set; }
        public int Traspasochofer { get; set; }
    }

    /// <summary>
    /// String form of a trip line with the customer's delivery address and a priority text.
    /// </summary>
    public class ViajesDModels
    {
        public string pedido { get; set; }
        public string cliente { get; set; }
        public string direccionenvio { get; set; }
        public string comunanenvio { get; set; }
        public string condominioenenvio { get; set; }

        public string nroviaje { get; set; }
        public string referencia { get; set; }

        public string prioridad { get; set; }
    }
    public class ZonasDModels
    {
        public string registro { get; set; }
        public string referencia { get; set; }
        public string ciudad { get; set; }
    }

    public class VehiculoModels
    {
        public string registro { get; set; }
        public string nombre { get; set; }
        public string patente { get; set; }
    }

    public class ZonasModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
        public string tipozona { get; set; }
    }

    /// <summary>
    /// Trip header with date, plate, driver and state. Rutchofer is an int, so it holds only the
    /// number part of a rut, without the check digit.
    /// </summary>
    public class ViajesModels
    {
        public string fecha { get; set; }
        public string patente { get; set; }
        public string chofer { get; set; }
        public string nroviaje { get; set; }
        public string nestado { get; set; }
        public string estado { get; set; }

        public int Rutchofer { get; set; }

        /// <summary>
        /// Prioridad is an int here, but a string in ViajesDModels.
        /// </summary>
        public int Prioridad { get; set; }


    }
}
