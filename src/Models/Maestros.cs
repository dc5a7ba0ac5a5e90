/*
 * Small lookup records for banks, places, regions, communes, payment terms, product families and
 * document types, each an identifier paired with a display name, plus a driver record with contact
 * data.
 */
using System.Web;

namespace NormeRia.Models
{
    public class BancosModels
    {
        public string codigo { get; set; }
        public string alias { get; set; }
    }

    public class PlazasModels
    {
        public string codigo { get; set; }
        public string alias { get; set; }
    }

    /// <summary>
    /// Region and commune ids are strings even where the database keys are numeric, such as the
    /// 9601 rows the provider tests insert.
    /// </summary>
    public class RegionesModels
    {
        public string id { get; set; }
        public string nombre { get; set; }
    }

    public class ComunasModels
    {
        public string id { get; set; }
        public string nombre { get; set; }
    }

    public class CondicionesModels
    {
        public string referencia { get; set; }
        public string nombre { get; set; }
    }

    public class FamiliasModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
    }

    public class TipoDocsModels
    {
        public string codigo { get; set; }
        public string nombre { get; set; }
    }

    /// <summary>
    /// Keeps both rut and rutcompleto; the code that fills this record decides what each of them
    /// holds.
    /// </summary>
    public class ChoferesModels
    {
        public string nombre { get; set; }
        public string rut { get; set; }
        public string rutcompleto { get; set; }
        public string ciudad { get; set; }
        public string email { get; set; }
        public string direccion { get; set; }
        public string telefono { get; set; }
    }
}
