/*
 * Serves the user-administration screen and its AJAX calls: listing, creating, editing and
 * deleting users, and granting, revoking and listing their page options in the permisos table.
 * Most actions first look for ss_UsuarioCodigo in the session and, when it is missing, end the
 * session and return JSON -1. The write actions then also require the caller to hold the
 * "Usuarios/administrador_de_usuarios" option through Clase_ValidaSesion.TieneOpcion. The
 * controller's queries go through the conexion field, which each action opens with conectar and
 * closes again. Most write actions reply with an empty string on success or the exception message
 * on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using MySql.Data.MySqlClient;
using System.Net.Mail;
using NormeRia.Models;
using NormeRia.Clases;
using ClosedXML.Excel;

namespace NormeRia.Controllers
{
    public class UsuariosController : Controller
    {


        /// <summary>
        /// Shared by every action of this instance; each action opens it with conectar before
        /// querying and closes it with cerrar.
        /// </summary>
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();
        Clases.Clase_ValidaSesion Sesion = new Clase_ValidaSesion();

        // GET: Usuarios
        public ActionResult administrador_de_usuarios()
        {
            // Without a logged-in user code the session is discarded, forms authentication is
            // signed out and the session cookie is overwritten with an empty value, so the client
            // gets -1 instead of the view.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                // AllowGet is needed because MVC otherwise refuses to return JSON to a GET
                // request.
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            ViewBag.Title = "Usuarios";
            return View();
        }

        /// <summary>
        /// Reads every user row into UsuariosModels for the list partial, mapping columns by their
        /// position in the SELECT.
        /// </summary>
        public ActionResult partialListadoUsuarios()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            List<UsuariosModels> listome = new List<UsuariosModels>();

            DataTable dtme = new DataTable();


            string sql = "select codigo,clave,nombre,opciones,email,password,smtp,puerto,vendedor,referencia FROM usuarios";

            conexion.conectar();
            MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
            // Closing before Fill does not stop the query: DbDataAdapter.Fill opens a closed
            // connection itself and closes it again afterwards.
            conexion.cerrar();
            adaptadorme.Fill(dtme);

            foreach (DataRow a in dtme.Rows)
            {

                // opciones and referencia go through int.Parse, so a NULL or non-numeric value in
                // either column throws FormatException and the action fails.
                listome.Add(new UsuariosModels
                {
                    codigo = a[0].ToString(),
                    clave = a[1].ToString(),
                    nombre = a[2].ToString(),
                    opcionID = int.Parse(a[3].ToString()),
                    email = a[4].ToString(),
                    password = a[5].ToString(),
                    smtp = a[6].ToString(),
                    puerto = a[7].ToString(),
                    vendedor = a[8].ToString(),
                    referencia = int.Parse(a[9].ToString())
                });


            }

            return View(listome);
        }

        /// <summary>
        /// Deletes the user whose codigo matches after trimming; no match deletes nothing and still
        /// returns an empty status.
        /// </summary>
        public ActionResult EliminarUsuario(string codigo)
        {
            string status = "";
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            // The session check runs first, so Session["ss_UsuarioCodigo"] is known non-null
            // before ToString; callers without the admin option also get -1 but keep their
            // session.
            if (!Sesion.TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1);
            }

            try
            {

                string query = "";

                conexion.conectar();

                query = "DELETE from usuarios ";
                query += "WHERE ";
                query += "codigo=@codigo";

                MySqlCommand cmd = new MySqlCommand(query, conexion.con);

                // A null codigo throws NullReferenceException on Trim, which the catch turns into
                // the returned message.
                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo.Trim()));

                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                // Returning ex.Message lets the page tell failure from success, which returns the
                // empty status.
                status = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(status);
        }


        public ActionResult CrearUsuario(string codigo, string nombre, string clave, string correo, string password, string smtp, string puerto, string vendedor)
        {
            string status = "";

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            if (!Sesion.TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1);
            }

            try
            {

                string query = "";

                conexion.conectar();

                // MySQL's INSERT ... SET form names each column explicitly, so the table's column
                // order does not matter.
                query = "INSERT usuarios ";
                query += "SET codigo = @codigo,";
                query += "nombre=@nombre,";
                query += "clave=@clave,";
                query += "email=@email,";
                query += "password=@password,";
                query += "smtp=@smtp,";
                query += "puerto=@puerto,";
                query += "vendedor=@vendedor ";

                MySqlCommand cmd = new MySqlCommand(query, conexion.con);

                // codigo, nombre, correo, clave and vendedor are trimmed without null checks, so a
                // missing one throws and is reported as the status message; password and smtp
                // default to "" instead.
                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@nombre", nombre.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@email", correo.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@clave", clave.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@password", (password ?? "").Trim()));
                cmd.Parameters.Add(new MySqlParameter("@smtp", (smtp ?? "").Trim()));
                // New users are stored with the port text "0".
                cmd.Parameters.Add(new MySqlParameter("@puerto", "0"));
                cmd.Parameters.Add(new MySqlParameter("@vendedor", vendedor.Trim()));

                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(status);
        }

        public ActionResult EditarUsuario(string codigo, string nombre, string clave, string correo, string password, string smtp, string puerto, string vendedor, int referencia)
        {
            string status = "";

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            if (!Sesion.TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1);
            }

            try
            {

                string query = "";

                conexion.conectar();

                query = "UPDATE usuarios ";
                query += "SET codigo = @codigo,";
                query += "nombre=@nombre,";
                query += "email=@email,";
                query += "clave=@clave,";
                query += "password=@password,";
                query += "smtp=@smtp,";
                query += "puerto=@puerto,";
                query += "vendedor=@vendedor ";
                // Rows are matched by referencia rather than codigo, so this update can change a
                // user's codigo; if no row has that referencia nothing changes and the status is
                // still empty.
                query += " WHERE referencia=@referencia";

                MySqlCommand cmd = new MySqlCommand(query, conexion.con);

                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@nombre", nombre.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@email", correo.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@clave", clave.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@password", (password ?? "").Trim()));
                cmd.Parameters.Add(new MySqlParameter("@smtp", (smtp ?? "").Trim()));
                // Unlike CrearUsuario, the port comes from the request, with null stored as "".
                cmd.Parameters.Add(new MySqlParameter("@puerto", (puerto ?? "").Trim()));
                cmd.Parameters.Add(new MySqlParameter("@vendedor", vendedor.Trim()));
                cmd.Parameters.Add(new MySqlParameter("@referencia", referencia));

                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(status);
        }

        public ActionResult partialAccesosUsuarios(string usuario)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            // Lists the permisos rows of the given user for the accesses partial; it needs only a
            // logged-in session.
            List<AccesosModels> listome = new List<AccesosModels>();

            DataTable dtme = new DataTable();

            string sql = "";

            sql += " select usuario,opcion,referencia";
            sql += " FROM permisos ";
            sql += " WHERE permisos.usuario=@usuario";

            conexion.conectar();
            MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
            // The parameter is added to the adapter's SelectCommand, which Fill runs after
            // reopening the connection.
            adaptadorme.SelectCommand.Parameters.AddWithValue("@usuario", usuario);
            conexion.cerrar();
            adaptadorme.Fill(dtme);

            foreach (DataRow a in dtme.Rows)
            {

                listome.Add(new AccesosModels
                {
                    usuario = a[0].ToString(),
                    opcion = a[1].ToString(),
                    referencia = a[2].ToString(),
                });


            }

            return View(listome);
        }

        public JsonResult GetOpciones(string usuario)
        {

            List<OpcionesModels> listome = new List<OpcionesModels>();

            DataTable dtme = new DataTable();

            // Returns option names as JSON for a selector. With a user code it returns only the
            // options not yet in that user's permisos, and with an empty string it returns every
            // option, in name order. Exceptions are swallowed, so a failed query returns an empty
            // list.
            try
            {
                string sql = "";
                if (usuario != "")
                {
                    // NOT IN against the subquery removes options the user already holds; e.g.
                    // options A, B, C with a grant for B returns A and C.
                    sql = "SELECT nombre FROM opciones WHERE nombre NOT IN (SELECT opcion FROM permisos WHERE usuario=@usuario) ORDER BY nombre";

                    conexion.conectar();
                    MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
                    adaptadorme.SelectCommand.Parameters.AddWithValue("@usuario", usuario);
                    conexion.cerrar();
                    adaptadorme.Fill(dtme);
                }
                else
                {
                    sql = "SELECT nombre FROM opciones ORDER BY nombre";

                    conexion.conectar();
                    MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
                    adaptadorme.SelectCommand.Parameters.AddWithValue("@usuario", "'" + usuario + "'");
                    conexion.cerrar();
                    adaptadorme.Fill(dtme);
                }


                foreach (DataRow a in dtme.Rows)
                {

                    listome.Add(new OpcionesModels
                    {
                        nombre = a[0].ToString(),

                    });


                }

            }
            catch (Exception ex)
            {

                string exception = ex.Message.ToString();
            }

            return Json(listome, JsonRequestBehavior.AllowGet);
        }


        public ActionResult AgregarOpcion(string usuario, string opcion)
        {

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            if (!Sesion.TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1);
            }

            string status = "";
            try
            {
                string query = "";

                conexion.conectar();

                // If the insert collides with a unique key, ON DUPLICATE KEY UPDATE sets acceso to
                // 1 on the existing row instead of raising an error, so repeating a grant does not
                // fail.
                query = "INSERT permisos set usuario=@usuario,opcion=@opcion on duplicate key update acceso=1";

                MySqlCommand cmd = new MySqlCommand(query, conexion.con);

                cmd.Parameters.Add(new MySqlParameter("@usuario", usuario));
                cmd.Parameters.Add(new MySqlParameter("@opcion", opcion));

                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(status);
        }

        public ActionResult EliminarOpcion(string referencia)
        {

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            if (!Sesion.TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1);
            }

            string status = "";

            try
            {
                string query = "";

                conexion.conectar();

                // Permissions are removed by their referencia, not by user and option.
                query = "DELETE FROM permisos WHERE referencia=@referencia";
                MySqlCommand cmd = new MySqlCommand(query, conexion.con);

                cmd.Parameters.Add(new MySqlParameter("@referencia", referencia));

                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                // The rollback runs on the same connection before the message is returned; if it
                // throws too, that exception leaves the action and only the finally block's close
                // still runs.
                string query2 = "rollback";
                MySqlCommand cmd2 = new MySqlCommand(query2, conexion.con);
                cmd2.ExecuteScalar();

                status = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }

            return Json(status);
        }

        public ActionResult Actualizar_Opciones(List<OpcionesModels> opciones)
        {

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            if (!Sesion.TieneOpcion(Session["ss_UsuarioCodigo"].ToString(), "Usuarios/administrador_de_usuarios"))
            {
                return Json(-1);
            }

            // Replaces the whole opciones table with the posted list inside one transaction. It
            // replies with code 1 and an empty message on success, or code -2 and the error text
            // on failure.
            int code = 0;
            string status = "";
            try
            {
                conexion.conectar();

                // All statements run on this one open connection, so start transaction, commit and
                // rollback apply to the delete and inserts sent between them.
                string query_ = "start transaction";

                MySqlCommand cmd_ = new MySqlCommand(query_, conexion.con);

                cmd_.ExecuteScalar();
                // Every existing option is deleted first: an empty list therefore commits an empty
                // table, while a null list throws in the foreach and reaches the rollback.
                string query_d = "delete from opciones";
                MySqlCommand cmd_d = new MySqlCommand(query_d, conexion.con);
                cmd_d.ExecuteScalar();

                foreach (OpcionesModels i in opciones)
                {


                    string opcion = i.nombre;

                    string queryme = "";

                    queryme += " INSERT opciones";
                    queryme += " SET";
                    queryme += " nombre=@nombre";


                    MySqlCommand cmdme = new MySqlCommand(queryme, conexion.con);

                    cmdme.Parameters.Add(new MySqlParameter("@nombre", opcion));

                    cmdme.ExecuteNonQuery();
                }

                // code is set before commit, but a failing commit still reaches the catch, which
                // overwrites it with -2.
                code = 1;

                string query = "commit";
                MySqlCommand cmd = new MySqlCommand(query, conexion.con);
                cmd.ExecuteScalar();


            }
            catch (Exception e)
            {

                string query2 = "rollback";
                MySqlCommand cmd2 = new MySqlCommand(query2, conexion.con);
                cmd2.ExecuteScalar();

                // Single quotes are stripped from the message, for example "Duplicate entry 'X'"
                // becomes "Duplicate entry X".
                status = e.Message.ToString().Replace("'", "");
                code = -2;
            }
            finally
            {
                conexion.cerrar();

            }

            return Json(new { code = code, message = status });
        }


        public ActionResult Validar_Acceso()
        {

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }

            int code = 0;
            string status = "";
            List<OpcionesModels> listome = new List<OpcionesModels>();
            // Lists the options granted to the logged-in user, keyed by the trimmed session user
            // code. It replies with code 1 and the list, or with code -2, the error text and an
            // empty list.
            string usuario = Session["ss_UsuarioCodigo"].ToString().Trim();
            DataTable dtme = new DataTable();

            try
            {


                conexion.conectar();

                string sql = "";
                sql = "select opcion FROM permisos WHERE usuario=@usuario";

                MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
                adaptadorme.SelectCommand.Parameters.AddWithValue("@usuario", usuario);
                conexion.cerrar();
                adaptadorme.Fill(dtme);


                foreach (DataRow a in dtme.Rows)
                {

                    listome.Add(new OpcionesModels
                    {
                        nombre = a[0].ToString(),

                    });


                }
                code = 1;

            }
            catch (Exception e)
            {

                status = e.Message;
                code = -2;
            }


            return Json(new { code = code, message = status,opciones=listome });
        }

        public ActionResult codigousuario_repetido_acceso(string codigo)
        {
            bool repetido = false;
            int respuesta = 2;

            // Replies 2 when the code is already taken and 1 when it is free; since
            // ExisteCodigoUsuario returns false on any error, a failed lookup also yields 1.
            repetido = ExisteCodigoUsuario(codigo);

            if (repetido == true)
            {
                respuesta = 2;
            }
            else
            {
                respuesta = 1;
            }

            return Json(respuesta);
        }

        public bool ExisteCodigoUsuario(string codigo)
        {
            bool existe = false;
            int Resultado = 0;

            DataTable dt = new DataTable();

            try
            {

                string Consulta = "SELECT codigo FROM usuarios  WHERE (codigo= @codigo) ";

                conexion.conectar();
                MySqlDataAdapter adaptador = new MySqlDataAdapter(Consulta, conexion.con);
                // The code is trimmed and upper-cased before comparing, so " a1 " is looked up as
                // "A1"; whether that matches lower-case stored codes depends on the column's
                // collation.
                adaptador.SelectCommand.Parameters.AddWithValue("@codigo", codigo.Trim().ToUpper());
                conexion.cerrar();

                adaptador.Fill(dt);
                Resultado = dt.Rows.Count;

                if (Resultado > 0)
                {
                    existe = true;
                }

            }
            catch (Exception)
            {

                // Any failure, including a null codigo throwing on Trim, is reported as not
                // existing.
                existe = false;


            }

            return existe;
        }
    }
}
