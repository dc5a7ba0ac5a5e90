/*
 * Per-user option entries and the settings record: tax rate, discount bands and limits, outgoing
 * mail server details, and notification and overdue-day settings.
 */
using System.Web;

namespace NormeRia.Models
{
    public class OpcionesModels
    {
        public string nombre { get; set; }
        public string usuario { get; set; }
    }

    /// <summary>
    /// Numeric settings are nullable, so a missing value stays null instead of turning into 0;
    /// email, smtp, puerto and password are the mail settings, and puerto is text.
    /// </summary>
    public class ParametrosModels
    {
        public double? iva { get; set; }
        public double? tramo1 { get; set; }
        public double? tramo2 { get; set; }
        public double? topedescuento { get; set; }
        public double? valort1 { get; set; }
        public double? valort2 { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string smtp { get; set; }
        public string puerto { get; set; }
        public string emailrespuesta { get; set; }
        public double? compraminima { get; set; }
        public string tituloNotificacion { get; set; }
        public string colorNotificacion { get; set; }
        public string diasmorosos1 { get; set; }
        public string diasmorosos2 { get; set; }
        public string diasmorosos3 { get; set; }
        public string bandainfo { get; set; }
        public double? pesotope { get; set; }
    }
}
