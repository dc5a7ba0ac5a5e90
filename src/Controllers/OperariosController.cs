/*
 * Serves the operator screen. One action returns the page, one renders the list of operators from
 * the operarios table, and three JSON actions insert, rename and delete a row keyed on codigo.
 * Every action first checks the ss_UsuarioCodigo session entry and does no database work without
 * it. The database actions share the controller's conexion helper: they call conectar, build MySQL
 * commands on its con property, and call cerrar, which the write actions do in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    public class OperariosController : Controller
    {
        /// <summary>
        /// The write actions call conectar on this helper before executing commands on its con
        /// property, and call cerrar in finally whether or not the command succeeded.
        /// </summary>
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();
        Clases.Clase_ValidaSesion Sesion = new Clases.Clase_ValidaSesion();
        #region Administrador Operarios
        public ActionResult administrador_de_operarios()
        {
            // This guard repeats in each action. With no logged-in user it abandons and clears the
            // session, drops the forms ticket, and overwrites the session cookie with an empty
            // one. It then returns -1 as JSON so a script caller can detect the lapse.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Usuarios";
            return View();
        }
        public ActionResult partialListadoOperarios()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            List<OperariosModels> oModelo = new List<OperariosModels>();
            DataTable tabla = new DataTable();
            String query = "select codigo,nombre FROM operarios";
            conexion.conectar();
            MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
            conexion.cerrar();
            // The connection is closed before Fill, but DbDataAdapter.Fill opens a closed
            // connection itself and closes it again, so the query still runs.
            ad.Fill(tabla);
            // Columns are read by position, matching the select list: index 0 is codigo and index
            // 1 is nombre. An empty table gives an empty list view.
            foreach (DataRow dr in tabla.Rows)
            {
                oModelo.Add
                (new OperariosModels()
                {
                    codigo = dr[0].ToString(),
                    nombre = dr[1].ToString(),
                });
            }
            return View(oModelo.ToList());
        }
        /// <summary>
        /// Replies "1" when a new operator is inserted and "0" when a row with the trimmed codigo
        /// already exists, in which case the name is left unchanged. Replies "-1" without a
        /// session, or the exception text on failure, for example when a null argument makes Trim
        /// throw.
        /// </summary>
        public ActionResult IngresarOperario(string codigo,string nombre)
        {
            String resultado = "0";
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                // Without AllowGet a JsonResult throws on a GET request, so the write actions
                // answer only POST callers.
                return Json("-1");
            }
            try
            {
                conexion.conectar();
                DataTable tabla = new DataTable();
                String query = "select codigo,nombre FROM operarios WHERE codigo=@codigo";
                MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
                ad.SelectCommand.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@codigo", codigo.Trim()));
                ad.Fill(tabla);
                // Example: codigo " A7 " is trimmed to "A7" for both the lookup and the insert, so
                // a stored "A7" makes the count 1 and the insert is skipped.
                if (tabla.Rows.Count == 0)
                {
                    query = "INSERT operarios ";
                    query += "SET ";
                    query += "codigo=@codigo,";
                    query += "nombre=@nombre";
                    // If the insert still collides with a unique key, this clause turns the
                    // collision into a name update instead of an error. That can happen when
                    // another request inserted the same codigo after the lookup.
                    query += " ON DUPLICATE KEY UPDATE ";
                    query += "nombre=@nombre";
                    MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                    command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@codigo", codigo.Trim()));
                    command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@nombre", nombre.Trim()));
                    command4.ExecuteNonQuery();
                    resultado = "1";
                }
            }
            catch (Exception ex)
            {
                resultado = ex.Message;
               
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(resultado);
        }
        /// <summary>
        /// Renames the operator whose codigo matches. Replies an empty string on success, the
        /// exception text on failure, and -1 without a session. The affected-row count is not
        /// checked, so an unknown codigo also gives an empty string.
        /// </summary>
        public ActionResult EditarOperario(string codigo, string nombre)
        {
            String mensaje = "";
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            try
            {
                string query = "";
                conexion.conectar();
                query = "UPDATE operarios ";
                query += "SET ";
                query += "nombre=@nombre ";
                query += " WHERE codigo=@codigo";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@codigo", codigo.Trim()));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@nombre", nombre.Trim()));
                command4.ExecuteNonQuery();
               
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(mensaje);
        }
        /// <summary>
        /// Deletes the row matching the trimmed codigo, with the same replies as EditarOperario,
        /// including an empty string when no row matched.
        /// </summary>
        public ActionResult EliminarOperario(string codigo)
        {
            String mensaje = "";
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            try
            {
                string query = "";
                conexion.conectar();
                query = "DELETE from operarios ";
                query += "WHERE ";
                query += "codigo=@codigo";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@codigo", codigo.Trim()));
                command4.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(mensaje);
        }
        #endregion
    }
}
