/*
 * Provider record as entered and listed: rut, name and address, region and commune both as ids and
 * as names, payment conditions, and three fixed contact slots of name, post and phone.
 */
using System.Web;

namespace NormeRia.Models
{
    public class ProveedoresModels
    {
        public string rut { get; set; }
        public string nombre { get; set; }
        public string telefono { get; set; }
        public string direccion { get; set; }
        /// <summary>
        /// idcomuna and idregion carry keys while comuna and region carry display names; the
        /// provider form posts ids, and the listings show names.
        /// </summary>
        public string idcomuna { get; set; }
        public string condiciondep { get; set; }
        public string condiciondee { get; set; }
        public string plazo { get; set; }
        public string idregion { get; set; }
        public string giro { get; set; }
        public string region { get; set; }
        public string comuna { get; set; }
        public string email { get; set; }
        public string contacto1 { get; set; }
        public string cargo1 { get; set; }
        public string telefonoc1 { get; set; }
        public string contacto2 { get; set; }
        public string cargo2 { get; set; }
        public string telefonoc2 { get; set; }
        public string contacto3 { get; set; }
        public string cargo3 { get; set; }
        public string telefonoc3 { get; set; }
    }
}
