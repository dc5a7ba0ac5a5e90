/*
 * Handles sign-in, sign-out and user administration against the usuarios table, and loads the
 * signed-in user's permissions. Validar_Login calls Isvalid, which looks the user up by email or
 * codigo plus clave and writes the profile into Session; Login and Index then read
 * Session["ss_UsuarioCodigo"] to choose between the login page and the main page. The three
 * user-editing actions share one guard: with no session they tear it down and return -1, and
 * without the "Usuarios/administrador_de_usuarios" option they return -1. Otherwise they return an
 * empty string on success or the exception message.
 */
using NormeRia.Clases;
using NormeRia.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MySql.Data;
using MySql.Data.MySqlClient;

namespace NormeRia.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One Clase_Conexion per controller instance; every action that touches MySQL goes through
        /// its conectar, con and cerrar.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();
        /// <summary>
        /// Skips the login form when both the code and name session keys are set, which Isvalid
        /// does only for a matched user whose chofer column is not "1".
        /// </summary>
        public ActionResult Login()
        {
            if (Session["ss_UsuarioCodigo"] != null && Session["ss_UsuarioNombre"] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            else
            {
                return View();
            }
        }
        /// <summary>
        /// Ends the sign-in on every front: abandons and empties the session, removes the
        /// forms-authentication ticket, and replaces the ASP.NET_SessionId cookie with an empty
        /// value so the browser stops sending the old session id.
        /// </summary>
        public ActionResult Logout()
        {
            Session.Abandon();
            Session.Clear();
            FormsAuthentication.SignOut();

            Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));

            return RedirectToAction("Login");
        }

        [HttpPost]
        public ActionResult Validar_Login(String usuario, String clave)
        {
            // Only result 1 signs in; the forms cookie is not persistent (false), and the user
            // name is passed to Index as route value s.
            if (Isvalid(usuario, clave) == 1)
            {
                FormsAuthentication.SetAuthCookie(usuario, false);
                return RedirectToAction("Index", "Home", new { s = usuario });
            }
            else
            {
                // Isvalid runs a second time here; only a result of 3 (a chofer account) gives the
                // not-authorized message, while 0 (no match) and -1 (query error) both give the
                // wrong-credentials message.
                if (Isvalid(usuario, clave) == 3)
                {
                    ViewData["MensajeErrorAcceso"] = "Error: No esta autorizado para ingresar..";
                }
                else
                {
                    ViewData["MensajeErrorAcceso"] = "Error: Nombre usuario o contraseña es incorrecta";
                }
                // Drops whatever the failed attempt left in Session so Login and Index treat the
                // user as signed out.
                Session.Clear();
                return View("Login");
            }

        }
        /// <summary>
        /// Returns 1 when a row matches, 0 when none does, -1 when the query throws, and 3 whenever
        /// the matched row's chofer column is "1", which overrides the other codes. For example, a
        /// row with chofer "1" first sets 1 in the loop, takes the else branch that nulls the
        /// session keys, then ends as 3.
        /// </summary>
        public int Isvalid(String usuario, String passw)
        {
            int validar = 0;
            String ss_UsuarioCodigo = "", ss_UsuarioNombre = "", ss_UsuarioEmail = "", ss_UsuarioEmailPassword = "", ss_UsuarioEmailSmpt = "", ss_UsuarioEmailPuerto = "", ss_UsuarioVendedor = "", sschofer = "";
            int filas;

            DataTable dt_usuarios = new DataTable();

            try
            {
                // The same value is tried as email and as codigo, each paired with clave; LIMIT 1
                // means at most one row, so the loop below runs zero or one times.
                String consulta = "SELECT codigo,nombre,email,password,smtp,puerto,vendedor, chofer FROM usuarios WHERE (email=@usuario AND clave=@passw) or (codigo=@usuario AND clave=@passw) LIMIT 1";
                conexion.conectar();
                MySqlDataAdapter adapter_usuario = new MySqlDataAdapter(consulta, conexion.con);

                // Both values are bound as parameters of up to 100 characters rather than placed
                // in the SQL text.
                adapter_usuario.SelectCommand.Parameters.Add("@usuario", MySqlDbType.VarString, 100).Value = usuario;
                adapter_usuario.SelectCommand.Parameters.Add("@passw", MySqlDbType.VarString, 100).Value = passw;
                conexion.cerrar();
                adapter_usuario.Fill(dt_usuarios);

                filas = 0;
                foreach (DataRow rows_usuario in dt_usuarios.Rows)
                {
                    filas++;
                    ss_UsuarioCodigo = rows_usuario[0].ToString();
                    ss_UsuarioNombre = rows_usuario[1].ToString();
                    ss_UsuarioEmail = rows_usuario[2].ToString();
                    ss_UsuarioEmailPassword = rows_usuario[3].ToString();
                    ss_UsuarioEmailSmpt = rows_usuario[4].ToString();
                    ss_UsuarioEmailPuerto = rows_usuario[5].ToString();
                    ss_UsuarioVendedor = rows_usuario[6].ToString();
                    sschofer = rows_usuario[7].ToString();
                    validar = 1;
                }
                // Only a non-chofer match fills the session; the profile, including the stored
                // password, SMTP host, port and vendedor, stays there for later requests.
                if (filas > 0 && !sschofer.Equals("1"))
                {
                    Session["ss_UsuarioCodigo"] = ss_UsuarioCodigo;
                    Session["ss_UsuarioNombre"] = ss_UsuarioNombre;
                    Session["ss_UsuarioEmail"] = ss_UsuarioEmail;
                    Session["ss_UsuarioEmailPassword"] = ss_UsuarioEmailPassword;
                    Session["ss_UsuarioEmailSmpt"] = ss_UsuarioEmailSmpt;
                    Session["ss_UsuarioEmailPuerto"] = ss_UsuarioEmailPuerto;
                    Session["ss_UsuarioVendedor"] = ss_UsuarioVendedor;
                }
                else
                {
                    // Nulling both keys makes Login and Index treat the request as signed out, for
                    // a chofer account as well as for no match.
                    Session["ss_UsuarioCodigo"] = null;
                    Session["ss_UsuarioNombre"] = null;
                }
            }
            catch (Exception err)
            {
                String tes = err.Message;
                validar = -1;
            }
            // Because this runs after try/catch, 3 wins over both 1 and -1 once sschofer has been
            // read as "1".
            if (sschofer.Equals("1"))
            {
                validar = 3;
            }
            return validar;
        }

        [HttpPost]
        public ActionResult EliminarUsuario(String referencia)
        {
            String ErrorMysqlQuery = "";
            // A missing session means the caller is not signed in; the session and forms ticket
            // are torn down as in Logout, and -1 goes back as JSON.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.DenyGet);
            }
            // Signed-in users still need the "Usuarios/administrador_de_usuarios" option; when
            // TieneOpcion returns false the action returns -1 without touching the table.
            if (!new Clase_ValidaSesion().TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1, JsonRequestBehavior.DenyGet);
            }

            try
            {

                conexion.conectar();

                // Deletes every row whose referencia equals the posted value; a value that matches
                // nothing deletes nothing and still returns an empty string.
                String consulta = "DELETE FROM usuarios WHERE referencia=@referencia";
                MySqlCommand elimina = new MySqlCommand(consulta, conexion.con);
                elimina.Parameters.Add(new MySqlParameter("@referencia", referencia));
                elimina.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                ErrorMysqlQuery = ex.Message;
            }
            finally
            {
                // finally runs cerrar on both success and failure.
                conexion.cerrar();
            }
            // An empty string means success; any other string is the MySQL error text, which the
            // client can tell apart from the numeric -1 of the guards.
            return Json(ErrorMysqlQuery);
        }


        [HttpPost]
        public ActionResult IngresarUsuario(String codigo, String nombre, String email, String passw, String UsuarioEmailPassword, String UsuarioEmailSmtp, String UsuarioEmailPuerto)
        {
            String ErrorMysqlQuery = "";
            // Same session and permission guard as EliminarUsuario.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.DenyGet);
            }
            if (!new Clase_ValidaSesion().TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1, JsonRequestBehavior.DenyGet);
            }
            try
            {
                String consulta = "";
                conexion.conectar();

                // The insert runs inside an explicit transaction on the same connection, so the
                // catch block can roll it back.
                String start = "start transaction";
                MySqlCommand StartCmd = new MySqlCommand(start, conexion.con);
                StartCmd.ExecuteScalar();

                //ingreso un usuario nuevo
                consulta = "INSERT usuarios ";
                consulta += "SET codigo = @codigo,";
                consulta += "nombre=@nombre,";
                consulta += "email=@email,";
                consulta += "clave=@passw,";
                consulta += "password=@password,";
                consulta += "smtp=@UsuarioEmailSmtp,";
                consulta += "puerto=@UsuarioEmailPuerto,";
                // opciones takes the column's default here; EditarUsuario later sets it from
                // acceso.
                consulta += "opciones=DEFAULT";

                MySqlCommand cmdusuario = new MySqlCommand(consulta, conexion.con);
                // codigo, nombre, email and passw are trimmed directly, so a null one throws
                // inside try and ends in rollback with the exception message; the three mail
                // settings fall back to an empty string instead.
                cmdusuario.Parameters.Add(new MySqlParameter("@codigo", codigo.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@nombre", nombre.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@email", email.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@passw", passw.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@password", (UsuarioEmailPassword ?? "").Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@UsuarioEmailSmtp", (UsuarioEmailSmtp ?? "").Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@UsuarioEmailPuerto", (UsuarioEmailPuerto ?? "").Trim()));
                cmdusuario.ExecuteNonQuery();

                String commit = "commit";
                MySqlCommand CommitCmd = new MySqlCommand(commit, conexion.con);
                CommitCmd.ExecuteScalar();

            }
            catch (Exception ex)
            {
                // The rollback goes over the same connection and undoes the insert when the error
                // came after start transaction.
                String rollback = "rollback";
                MySqlCommand rollcmd = new MySqlCommand(rollback, conexion.con);
                rollcmd.ExecuteScalar();

                ErrorMysqlQuery = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(ErrorMysqlQuery);
        }

        [HttpPost]
        public ActionResult EditarUsuario(String codigo, String nombre, String email, String clave, String UsuarioEmailPassword, String UsuarioEmailSmtp, String UsuarioEmailPuerto, string acceso, int referencia)
        {
            string ErrorMysqlQuery = "";
            // Same guard as the other user-editing actions.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.DenyGet);
            }
            if (!new Clase_ValidaSesion().TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1, JsonRequestBehavior.DenyGet);
            }

            try
            {

                String consulta = "";
                conexion.conectar();

                String start = "start transaction";
                MySqlCommand StartCmd = new MySqlCommand(start, conexion.con);
                StartCmd.ExecuteScalar();

                // Rewrites every listed column of the row identified by referencia, codigo
                // included, so a user's code can be changed here.
                consulta = "UPDATE usuarios ";
                consulta += "SET codigo = @codigo,";
                consulta += "nombre=@nombre,";
                consulta += "email=@email,";
                consulta += "clave=@clave,";
                consulta += "password=@password,";
                consulta += "smtp=@UsuarioEmailSmtp,";
                consulta += "puerto=@UsuarioEmailPuerto,";
                consulta += "opciones=@opciones";
                consulta += " WHERE referencia=@referencia";

                MySqlCommand cmdusuario = new MySqlCommand(consulta, conexion.con);
                cmdusuario.Parameters.Add(new MySqlParameter("@codigo", codigo.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@nombre", nombre.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@email", email.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@clave", clave.Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@password", (UsuarioEmailPassword ?? "").Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@UsuarioEmailSmtp", (UsuarioEmailSmtp ?? "").Trim()));
                cmdusuario.Parameters.Add(new MySqlParameter("@UsuarioEmailPuerto", (UsuarioEmailPuerto ?? "").Trim()));
                // acceso is stored into opciones as given, with no Trim or null fallback.
                cmdusuario.Parameters.Add(new MySqlParameter("@opciones", acceso));
                cmdusuario.Parameters.Add(new MySqlParameter("@referencia", referencia));
                cmdusuario.ExecuteNonQuery();

                String commit = "commit";
                MySqlCommand CommitCmd = new MySqlCommand(commit, conexion.con);
                CommitCmd.ExecuteScalar();

            }
            catch (Exception ex)
            {
                String rollback = "rollback";
                MySqlCommand rollcmd = new MySqlCommand(rollback, conexion.con);
                rollcmd.ExecuteScalar();

                // After the rollback the row keeps its previous values and the caller receives the
                // error text.
                ErrorMysqlQuery = ex.Message;

            }
            finally
            {
                conexion.cerrar();
            }

            return Json(ErrorMysqlQuery);
        }

        public ActionResult RecuperarPassword()
        {
            return View();
        }
        public ActionResult Index()
        {
            // Without a signed-in code the main page is never built; the user is sent to Login.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return RedirectToAction("Login");
            }
            List<OpcionesModels> lista_opciones = new List<OpcionesModels>();
            DataTable dt_opciones = new DataTable();
            String ErrorMysqlQuery = "";
            String ss_UsuarioCodigo = "";
            ss_UsuarioCodigo = Session["ss_UsuarioCodigo"].ToString().Trim();

            //llena de opciones desde mysql
            try
            {
                conexion.conectar();
                String consulta = "";
                // Each permisos row for the user becomes one OpcionesModels entry carrying the
                // option name and the user code.
                consulta = "select opcion FROM permisos WHERE usuario=@usuario";
                MySqlDataAdapter adapter_opciones = new MySqlDataAdapter(consulta, conexion.con);
                adapter_opciones.SelectCommand.Parameters.AddWithValue("@usuario", ss_UsuarioCodigo);
                conexion.cerrar();
                adapter_opciones.Fill(dt_opciones);
                foreach (DataRow ff in dt_opciones.Rows)
                {
                    lista_opciones.Add(new OpcionesModels
                    {
                        nombre = ff[0].ToString(),
                        usuario = ss_UsuarioCodigo
                    });
                }
                // Session["ss_opciones"] is replaced only after all rows are read; if the query
                // fails, the previous list, or none, stays in the session and the page is still
                // rendered.
                Session["ss_opciones"] = lista_opciones;
            }
            catch (Exception ex)
            {
                ErrorMysqlQuery = ex.Message;
            }

            ViewBag.Title = "NormeRia";
            return View();
        }

        /// <summary>
        /// About and Contact only set a ViewBag message and render their views.
        /// </summary>
        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
