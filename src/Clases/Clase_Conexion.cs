/*
 * Builds MySQL connection strings from application settings and opens one of two connections.
 * conectar fills the shared connection fields and opens con against one database, and
 * conectar_norvidex does the same for conem against a second server. cerrar and cerrar_norvidex
 * close whichever connection the matching open call last created. Callers must open before they
 * close, because the close methods use the field directly.
 */
using System.Web;
using System.Configuration;
using MySql.Data.MySqlClient;


namespace NormeRia.Clases
{
    public class Clase_Conexion
    {
        //OCULTOS
        public string constring = "";
        /// <summary>
        /// Each open call overwrites these parts, so after a call they describe the most recent
        /// connection.
        /// </summary>
        public string conserver = "";
        public string conport = "";
        public string condatabase = "";
        public string conuser = "";
        public string conpassword = "";
        public string constringdte = "";

        public MySqlConnection con; public MySqlConnection conem;

        //PRODUCCION

        public void conectar()
        {
            // Server and port fall back to built-in values when the setting is absent; user and
            // password have no fallback and stay null if missing.
            conserver = ConfigurationManager.AppSettings["servidor_bd"] ?? "normeria-db.example";
            conpassword = ConfigurationManager.AppSettings["clave_bd"];
            conuser = ConfigurationManager.AppSettings["usuario_bd"];
            conport = ConfigurationManager.AppSettings["puerto_bd"] ?? "3306";
            condatabase = "normeria_prueba3";

            constringdte = "Driver={MySQL ODBC 3.51 Driver};Port=" + conport + ";Server=" + conserver + ";Database=" + condatabase + ";Uid=" + conuser + ";Pwd=" + conpassword;
            // Allow User Variables=True lets SQL text use @-prefixed session variables without
            // Connector/NET treating them as undefined parameters.
            constring = "server=" + conserver + ";user id=" + conuser + ";password=" + conpassword + ";port=" + conport + ";database=" + condatabase + ";Allow User Variables=True;";

            //ocultos
            con = new MySqlConnection(constring);
            con.Open();

        }

        /// <summary>
        /// Throws NullReferenceException if conectar has never run, since con is still null.
        /// </summary>
        public void cerrar()
        {
            con.Close();
        }

        public void conectar_norvidex()
        {
            //CONEXION LOCAL
            conserver = "localhost";
            conport = "3306";
            conuser = "root";
            conpassword = ConfigurationManager.AppSettings["clave_bd_norvidex"];

            //CONEXION PUBLICA
            conserver = ConfigurationManager.AppSettings["servidor_bd_norvidex"] ?? "remote-db.example";
            // These assignments replace the local values set just above, so the public server
            // settings, with their fallbacks, are the ones the connection uses.
            conport = ConfigurationManager.AppSettings["puerto_bd_norvidex"] ?? "49001";
            condatabase = "gestion_remota";
            conuser = ConfigurationManager.AppSettings["usuario_bd_norvidex"];
            conpassword = ConfigurationManager.AppSettings["clave_bd_norvidex"];

            constringdte = "Driver={MySQL ODBC 3.51 Driver};Port=" + conport + ";Server=" + conserver + ";Database=" + condatabase + ";Uid=" + conuser + ";Pwd=" + conpassword;
            constring = "server=" + conserver + ";user id=" + conuser + ";password=" + conpassword + ";port=" + conport + ";database=" + condatabase + ";Allow User Variables=True;";

            //ocultos
            conem = new MySqlConnection(constring);
            conem.Open();



        }

        public void cerrar_norvidex()
        {
            conem.Close();
        }

    }
}
