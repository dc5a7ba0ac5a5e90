using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeRia.Tests
{
    // A browser session against the running application: keeps the session cookie.
    public class Sesion
    {
        public static readonly string Base = Environment.GetEnvironmentVariable("NORMERIA_URL") ?? "http://127.0.0.1:8080";
        public readonly HttpClient Http;

        public Sesion()
        {
            Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = new Uri(Base), Timeout = TimeSpan.FromMinutes(5) };
        }

        public static Sesion Ingresar(string usuario = "admin", string clave = "admin")
        {
            var s = new Sesion();
            var pagina = s.Post("Home/Validar_Login", "usuario", usuario, "clave", clave);
            Assert.DoesNotContain("MensajeErrorAcceso", pagina);
            return s;
        }

        public HttpResponseMessage Pedir(HttpMethod metodo, string url, HttpContent cuerpo = null)
        {
            var r = Http.SendAsync(new HttpRequestMessage(metodo, url) { Content = cuerpo }).Result;
            Assert.True(r.IsSuccessStatusCode, url + ": " + (int)r.StatusCode + " " + r.Content.ReadAsStringAsync().Result);
            return r;
        }

        public string Get(string url) { return Pedir(HttpMethod.Get, url).Content.ReadAsStringAsync().Result; }

        public byte[] Bytes(string url) { return Pedir(HttpMethod.Get, url).Content.ReadAsByteArrayAsync().Result; }

        // Form post: name, value, name, value...
        public string Post(string url, params string[] campos)
        {
            var pares = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < campos.Length; i += 2) pares.Add(new KeyValuePair<string, string>(campos[i], campos[i + 1]));
            return Pedir(HttpMethod.Post, url, new FormUrlEncodedContent(pares)).Content.ReadAsStringAsync().Result;
        }

        // JSON post, for actions that bind objects and lists.
        public string PostJson(string url, string json)
        {
            return Pedir(HttpMethod.Post, url, new StringContent(json, Encoding.UTF8, "application/json")).Content.ReadAsStringAsync().Result;
        }
    }

    // Direct access to the application's MariaDB, to prepare rows and check what a job left.
    public static class Bd
    {
        public class Base { public string Cadena; }
        public static readonly Base Principal = new Base { Cadena = "server=127.0.0.1;user id=admin;password=<db-password>;database=normeria_prueba3;SslMode=0;Allow User Variables=True" };
        public static readonly Base Remota = new Base { Cadena = "server=127.0.0.1;user id=admin;password=<db-password>;database=gestion_remota;SslMode=0;Allow User Variables=True" };

        public static DataTable Tabla(string sql, params object[] valores) { return Tabla(Principal, sql, valores); }

        public static DataTable Tabla(Base conexion, string sql, params object[] valores)
        {
            using (var con = new MySqlConnection(conexion.Cadena))
            {
                con.Open();
                var cmd = new MySqlCommand(sql, con);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                var dt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        public static string Valor(string sql, params object[] valores)
        {
            var dt = Tabla(sql, valores);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        public static int Ejecutar(string sql, params object[] valores) { return Ejecutar(Principal, sql, valores); }

        // The connections open on the application's database (a job that leaks leaves them behind).
        public static int Conexiones() { return int.Parse(Valor("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE DB='normeria_prueba3'")); }

        public static int Ejecutar(Base conexion, string sql, params object[] valores)
        {
            using (var con = new MySqlConnection(conexion.Cadena))
            {
                con.Open();
                var cmd = new MySqlCommand(sql, con);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                return cmd.ExecuteNonQuery();
            }
        }
    }

    // Opens the files that exports send back.
    public static class Archivos
    {
        // The text of every page's content stream (standard fonts write their text literally).
        public static string TextoPdf(byte[] pdf)
        {
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            var lector = new iTextSharp.text.pdf.PdfReader(pdf);
            var texto = new StringBuilder();
            for (int p = 1; p <= lector.NumberOfPages; p++)
            {
                var contenido = Encoding.GetEncoding(1252).GetString(lector.GetPageContent(p));
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(contenido, @"\((.*?)(?<!\\)\)"))
                    texto.Append(m.Groups[1].Value);
                texto.Append('\n');
            }
            return texto.ToString();
        }

        // The mail server stand-in (stubs/mail/) keeps each message as a file in run/mail/ of the repository: NORMERIA_CORREO, else the
        // first run/mail above the tests' folder (xunit runs in the tests' folder, which test.sh builds to run/tests).
        public static string[] Correos()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "run", "mail"))) dir = dir.Parent;
            return Directory.GetFiles(Environment.GetEnvironmentVariable("NORMERIA_CORREO") ?? Path.Combine(dir == null ? "." : dir.FullName, "run", "mail"), "*.eml");
        }

        // The one message received for this address, or null.
        public static string Correo(string destinatario)
        {
            return Correos().Select(File.ReadAllText).SingleOrDefault(m => m.Contains("X-RcptTo: " + destinatario));
        }

        // Every cell's shown text of every sheet, one row a line, cells separated by '|'.
        public static string TextoExcel(byte[] xlsx)
        {
            using (var libro = new ClosedXML.Excel.XLWorkbook(new MemoryStream(xlsx)))
            {
                return string.Join("\n", libro.Worksheets.SelectMany(h => h.RowsUsed()).Select(f => string.Join("|", f.CellsUsed().Select(c => c.GetFormattedString()))));
            }
        }
    }
}
