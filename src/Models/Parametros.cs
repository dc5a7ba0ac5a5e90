using System.Web;

namespace NormeRia.Models
{
    public class OpcionesModels
    {
        public string nombre { get; set; }
        public string usuario { get; set; }
    }

    public class ParametrosModels
    {
        public string iva { get; set; }
        public string tramo1 { get; set; }
        public string tramo2 { get; set; }
        public string topedescuento { get; set; }
        public string valort1 { get; set; }
        public string valort2 { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string smtp { get; set; }
        public string puerto { get; set; }
        public string emailrespuesta { get; set; }
        public string compraminima { get; set; }
        public string tituloNotificacion { get; set; }
        public string colorNotificacion { get; set; }
        public string diasmorosos1 { get; set; }
        public string diasmorosos2 { get; set; }
        public string diasmorosos3 { get; set; }
        public string bandainfo { get; set; }
        public string pesotope { get; set; }
    }
}
