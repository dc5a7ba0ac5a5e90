/*
 * A single bar of a bar chart: its ejeX label and its integer ejeY value.
 */
using System.Web;

namespace NormeRia.Models
{
    public class GraficoBarrasModels
    {
        public int ejeY { get; set; }
        public string ejeX { get; set; }
    }
}
