/*
 * Serves the seller screen: a page action, a rendered list, and JSON actions to add, edit and
 * delete rows of the vendedores table. The referencia column is exposed to callers as codigo.
 * Every action begins with the same ss_UsuarioCodigo guard, which ends the session and replies -1
 * when no user is logged in. Database work goes through the conexion helper, and the write actions
 * call cerrar in a finally block.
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
    public class VendedoresController : Controller
    {
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();
        Clases.Clase_ValidaSesion Sesion = new Clases.Clase_ValidaSesion();

        #region Administrador Vendedores
        public ActionResult administrador_de_vendedores()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Vendedores";
            return View();
        }
        public ActionResult partialListadoVendedores()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            List<VendedoresModels> oModelo = new List<VendedoresModels>();
            DataTable tabla = new DataTable();
            // Aliasing referencia as codigo gives the model one name for it. The edit and delete
            // actions map codigo back to referencia in their WHERE clauses.
            String query = "select referencia as codigo,nombre,comision1 FROM vendedores";
            conexion.conectar();
            MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
            conexion.cerrar();
            ad.Fill(tabla);
            foreach (DataRow dr in tabla.Rows)
            {
                oModelo.Add
                (new VendedoresModels()
                {
                    codigo = dr[0].ToString(),
                    nombre = dr[1].ToString(),
                    comision1 = Convert.ToDouble(dr[2]),
                });
            }
            return View(oModelo.ToList());
        }
        /// <summary>
        /// Inserts a seller from nombre and comision1; referencia is not set by this statement.
        /// comision1 is sent as the raw string, untrimmed, and the database converts it. Replies
        /// "1" on success, "-1" without a session, or the exception text on failure.
        /// </summary>
        public ActionResult IngresarVendedor(string nombre, string comision1)
        {
            String resultado = "0";
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json("-1");
            }
            try
            {
                conexion.conectar();
                string query = "";
                query = "INSERT vendedores ";
                query += "SET ";
                query += "nombre=@nombre,";
                query += "comision1=@comision1";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@nombre", nombre.Trim()));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@comision1", comision1));
                command4.ExecuteNonQuery();
                resultado = "1";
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
        /// Updates nombre and comision1 for the row whose referencia equals the trimmed codigo.
        /// Replies an empty string on success, including when no row matched, the exception text on
        /// failure, and -1 without a session.
        /// </summary>
        public ActionResult EditarVendedor(string codigo, string nombre, string comision1)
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
                query = "UPDATE vendedores ";
                query += "SET ";
                query += "nombre=@nombre,";
                query += "comision1=@comision1";
                query += " WHERE referencia=@codigo";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@codigo", codigo.Trim()));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@nombre", nombre.Trim()));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@comision1", comision1));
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
        /// Unlike the other write actions, this one replies with an object. Success gives Respuesta
        /// "1" and an empty Mensaje. Failure gives Respuesta "-1" with the exception text in
        /// Mensaje. A missing session still gives a bare -1.
        /// </summary>
        public ActionResult EliminarVendedor(string codigo)
        {
            String mensaje = "";
            String resultado = "";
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
                query = "DELETE from vendedores ";
                query += "WHERE ";
                query += "referencia=@codigo";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@codigo", codigo.Trim()));
                command4.ExecuteNonQuery();
                mensaje = "1";
            }
            catch (Exception ex)
            {
                mensaje = "-1";
                resultado = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(new { Respuesta = mensaje, Mensaje = resultado });
        }
        #endregion
    }
}
