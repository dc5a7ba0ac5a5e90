/*
 * Helper routines for the web pages. One routine loads a logo image from the database, falling
 * back to a file on the site. Another reads company details into a string array with a fixed
 * order. The rest are pure string helpers: Spanish month names, two rut formats with and without
 * thousands dots, and extracting text between delimiters. Only the two database methods use the
 * shared connection helper, and each opens and closes it within a single call.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;

namespace NormeRia.Clases
{
    public class Funciones
    {
        /// <summary>
        /// Shared by obtieneLogo and ObtieneDatosEmpresa, which each connect and close around their
        /// own query.
        /// </summary>
        private Clase_Conexion conexion = new Clase_Conexion();
        public byte[] obtieneLogo()
        {
            string query = "SELECT logo FROM logos";
            string path = HttpContext.Current.Server.MapPath("~/images/ZenreRex.png");
            // The file is read before the query so its bytes are returned when the logos table has
            // no row.
            byte[] img = System.IO.File.ReadAllBytes(path);
            conexion.conectar();
            try
            {
            using (var cmd = new MySqlCommand(query, conexion.con))
            using (var reader = cmd.ExecuteReader())
            
            {
                if (reader.Read())
                {
                    // Only the first row's logo replaces the file bytes; any further rows are
                    // ignored.
                    img = (byte[])reader["logo"];
                }
            }
            }
            finally
            {
            // Runs even if the command or reader throws, so the connection is not left open.
            conexion.cerrar();
            }
            return img; 
        }

        public string[] ObtieneDatosEmpresa()
        {
            String rut = "";
            String nombre = "";
            String giro = "";
            String direccion = "";
            String ciudad = "";
            String comuna = "";
            String telefonos = "";
            String email = "";


            DataTable dtb = new DataTable();
            string sql = "SELECT e.rut,";
            sql += "e.Nombre,";
            sql += "e.Giro,";
            sql += "e.Direccion,";
            sql += "e.Ciudad,";
            sql += "e.Comuna,";
            sql += "e.Telefonos,";
            sql += "e.email ";
            sql += "FROM empresa e ";


            conexion.conectar_norvidex(); 
            MySqlDataAdapter adapterq = new MySqlDataAdapter(sql, conexion.conem);
            // Closing before Fill works because a data adapter opens a closed connection itself
            // for the fill and closes it again afterwards.
            conexion.cerrar_norvidex();
            adapterq.Fill(dtb);
            

            // Each row overwrites the previous values, so the last row wins; with no rows every
            // field stays an empty string.
            foreach (DataRow dr in dtb.Rows)
            {
                // Needs at least one hyphen in the stored value and keeps only the first two
                // hyphen-separated parts, e.g. "12-3-4" becomes "12-3".
                rut = dr[0].ToString().Split('-')[0] + "-" + dr[0].ToString().Split('-')[1];
                nombre = dr[1].ToString();
                giro = dr[2].ToString();
                direccion = dr[3].ToString();
                ciudad = dr[4].ToString();
                comuna = dr[5].ToString();
                telefonos = dr[6].ToString();
                email = dr[7].ToString();

            }

            // Callers index by this order, in which telefonos is at 5 and comuna at 6, unlike the
            // SELECT column order.
            string[] datos_empresa = new string[8];
            datos_empresa[0] = rut;
            datos_empresa[1] = nombre;
            datos_empresa[2] = giro;
            datos_empresa[3] = direccion;
            datos_empresa[4] = ciudad;
            datos_empresa[5] = telefonos;
            datos_empresa[6] = comuna;
            datos_empresa[7]= email;

            return datos_empresa;
        }

        public string MonthName(int month)
        {
            // GetMonthName accepts 1 to 13; for example, 3 gives "marzo" in lowercase.
            DateTimeFormatInfo dtfi = new CultureInfo("es-ES", false).DateTimeFormat;
            return dtfi.GetMonthName(month);
        }

        public string formatearRut(string rut)
        {
            int cont = 0;
            if (rut.Length == 0)
            {
                return "";
            }
            else
            {
                // Existing dots and hyphens are stripped first, so formatted and raw input give
                // the same result.
                rut = rut.Replace(".", "");
                rut = rut.Replace("-", "");
                string format;
                format = "-" + rut.Substring(rut.Length - 1);
                // The last character becomes the part after the hyphen, and the loop walks left
                // adding a dot after every third digit unless at the start; for example,
                // "123456785" gives "12.345.678-5".
                for (int i = rut.Length - 2; i >= 0; i--)
                {
                    format = rut.Substring(i, 1) + format;
                    cont++;
                    if (cont == 3 && i != 0)
                    {
                        format = "." + format;
                        cont = 0;
                    }
                }
                return format;
            }
        }

        public string FormatearRUTSinPunto(string rut)
        {
            int cont = 0;
            if (rut.Length == 0)
            {
                return "";
            }
            else
            {
                rut = rut.Replace(".", "");
                rut = rut.Replace("-", "");
                string format;
                // Same rebuilding without dots; for example, "12.345.678-5" gives "12345678-5".
                format = "-" + rut.Substring(rut.Length - 1);
                for (int i = rut.Length - 2; i >= 0; i--)
                {
                    format = rut.Substring(i, 1) + format;
                    cont++;
                }
                return format;
            }
        }

        public string StrExtract(string cSearchExpression, string cBeginDelim, string cEndDelim, int nFlags, int nOccur)
        {
            string cTexto, cInicio, cFin;
            int nStart, nFinish, nNesting, nI, nOcurrences;

            string result = "";
            int start = 0;
            int finish = 0;
            int delim = 0;

            cTexto = cSearchExpression;
            cInicio = cBeginDelim;
            cFin = cEndDelim;
            nNesting = 0;
            for (nI = 1; nI <= nOccur; nI++)
            {
                // The search always starts at delim, which stays 0, so each pass finds the first
                // begin delimiter and the first end delimiter after it.
                start = cTexto.IndexOf(cInicio, delim);
                finish = start < 0 ? -1 : cTexto.IndexOf(cFin, start + cInicio.Length);

                nNesting = finish;
            }
            if (start < 0)
            {
                return "";
            }
            // With nFlags 0 only the inner text is returned; otherwise the delimiters are
            // included. For example, "a[b]c" with "[" and "]" gives "b" or "[b]". A missing end
            // delimiter gives "".
            if (nFlags == 0)
            {
                if (finish > start)
                {
                    result = cTexto.Substring(start + cInicio.Length, finish - (start + cInicio.Length));
                }
            }
            else
            {
                if (finish > start)
                {
                    result = cTexto.Substring(start, (finish + cFin.Length) - start);
                }
            }
            return result;
        }
    }
}
