using System.Web;
using System.Configuration;
using MySql.Data.MySqlClient;


namespace NormeRia.Clases
{
    public class Clase_Conexion
    {
        //OCULTOS
        public string constring = "";
        public string conserver = "";
        public string conport = "";
        public string condatabase = "";
        public string conuser = "";
        public string conpassword = "";
        public string constringdte = "Driver={MySQL ODBC 3.51 Driver};Port=3306;Server=203.0.113.10;Database=equipos_db;Uid=<db-user>;Pwd=<db-password>";

        public MySqlConnection con; public MySqlConnection conem;

        //PRODUCCION

        public void conectar()
        {
            conserver = ConfigurationManager.AppSettings["servidor_bd"] ?? "normeria-db.example";
            conpassword = "<db-password>";
            conuser = "admin";
            conport = ConfigurationManager.AppSettings["puerto_bd"] ?? "3306";
            condatabase = "normeria_prueba3";

            constringdte = "Driver={MySQL ODBC 3.51 Driver};Port=" + conport + ";Server=" + conserver + ";Database=" + condatabase + ";Uid=" + conuser + ";Pwd=" + conpassword;
            constring = "server=" + conserver + ";user id=" + conuser + ";password=" + conpassword + ";port=" + conport + ";database=" + condatabase + ";Allow User Variables=True;SslMode=0;";

            //ocultos
            con = new MySqlConnection(constring);
            con.Open();

        }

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
            conpassword = "<db-password>";

            //CONEXION PUBLICA
            conserver = ConfigurationManager.AppSettings["servidor_bd_norvidex"] ?? "remote-db.example";
            conport = ConfigurationManager.AppSettings["puerto_bd_norvidex"] ?? "49001";
            condatabase = "gestion_remota";
            conuser = "<db-user>";
            conpassword = "<db-password>";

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
