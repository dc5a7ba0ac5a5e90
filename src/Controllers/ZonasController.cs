/*
 * Handles the comunas table behind the zone screens: JSON lookups of communes by region and of
 * regions, a listing partial, and insert, update and delete actions keyed by codigo. Actions that
 * query share the conexion field, opening it with conectar and closing it with cerrar. The lookups
 * and listing do not check the session. The writes only reply -1 when ss_UsuarioCodigo is missing,
 * without ending the session as Ingreso_Zonas does. Most failures come back as the exception
 * message in JSON rather than as an HTTP error.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Data;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;
using NormeRia.Models;
using NormeRia.Clases;
using System.Net.Mail;
using System.Data.OleDb;
using ClosedXML.Excel;
using iTextSharp.text;
using System.Web.Configuration;
using iTextSharp.text.pdf;

namespace NormeRia.Controllers
{
    public class ZonasController : Controller
    {
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();
        //CARGAR COMUNAS DE CHILE 


        public JsonResult BuscarComunas(string region)
        {
            List<ZonasModels> listome = new List<ZonasModels>();

            DataTable dtme = new DataTable();

            try
            {

                string sql = "";
                // TRIM in the query strips padding from names before they reach the client.
                sql = "SELECT TRIM(nombre) FROM comunas WHERE region=@region";

                conexion.conectar();
                MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
                adaptadorme.SelectCommand.Parameters.AddWithValue("@region", region);
                conexion.cerrar();
                adaptadorme.Fill(dtme);


                foreach (DataRow a in dtme.Rows)
                {

                    listome.Add(new ZonasModels
                    {
                        nombre = a[0].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {

                string exception = ex.Message.ToString();
                // On error the client receives a JSON string instead of an array, so callers must
                // tell the two apart.
                return Json(exception, JsonRequestBehavior.AllowGet);
            }

            return Json(listome, JsonRequestBehavior.AllowGet);
        }
        public JsonResult BuscarZonas()
        {
            // The list starts with a "Seleccione" placeholder, so a successful reply is never
            // empty even when the table has no rows.
            List<ZonasModels> listome = new List<ZonasModels>{
                 new ZonasModels
                    {
                        nombre = "Seleccione",
                        tipozona = "Seleccione",
                    }
            };

            DataTable dtme = new DataTable();

            try
            {

                string sql = "";
                // Returns one row per region, carrying the smallest commune name by the column's
                // ordering; e.g. a region holding Alfa and Beta gives ("Alfa", region).
                sql = "SELECT MIN(nombre), region FROM comunas GROUP BY region";

                conexion.conectar();
                MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);
                conexion.cerrar();
                adaptadorme.Fill(dtme);


                foreach (DataRow a in dtme.Rows)
                {

                    // The region value goes into tipozona, which is the model field used for it
                    // here and in the listing.
                    listome.Add(new ZonasModels
                    {
                        nombre = a[0].ToString(),

                        tipozona = a[1].ToString()
                    });
                }
            }
            catch (Exception ex)
            {

                string exception = ex.Message.ToString();
                return Json(exception, JsonRequestBehavior.AllowGet);
            }

            return Json(listome, JsonRequestBehavior.AllowGet);
        }

        public ActionResult EliminarZona(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                // Unlike Ingreso_Zonas, a missing session only returns -1 and leaves the session
                // untouched.
                return Json(-1);
            }
            try
            {
                string codigo = form_["codigo"];

                conexion.conectar();

                string sql = "DELETE FROM comunas WHERE codigo =@codigo";

                MySqlCommand cmd = new MySqlCommand(sql, conexion.con);

                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo));

                // ExecuteScalar runs the DELETE and its result is discarded; deleting a codigo
                // that does not exist still replies 1.
                cmd.ExecuteScalar();

                return Json(1);
            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
            finally
            {
                // finally runs after the return value is computed, so the connection is closed
                // whether the reply is 1 or an error message.
                conexion.cerrar();
            }

        }
        public ActionResult Ingreso_Zonas()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }


            return View();

        }

        //LOGICA NEGOCIO
        public ActionResult partialListadoZonaMaestro()
        {
            // Lists all communes ordered by name for the master partial; on failure it replies
            // with the JSON string "-1".
            string error = "0";
            string message = "";

            try
            {
                List<ZonasModels> listme = new List<ZonasModels>();

                conexion.conectar();
                DataTable dtme = new DataTable();

                string sql = "";
                sql = "SELECT";
                sql += " nombre,";
                sql += " region,";
                sql += " codigo";

                sql += " FROM comunas";

                sql += " order by nombre";

                MySqlDataAdapter adaptadorme = new MySqlDataAdapter(sql, conexion.con);

                adaptadorme.Fill(dtme);


                conexion.cerrar();

                foreach (DataRow row in dtme.Rows)
                {
                    // row["region"] is mapped into tipozona, matching BuscarZonas.
                    listme.Add(new ZonasModels
                    {
                        nombre = row["nombre"].ToString(),
                        codigo = row["codigo"].ToString(),
                       tipozona = row["region"].ToString(),
                    });
                }

                return View(listme);

            }
            catch (Exception e)
            {
                message = e.Message;
                error = "-1";
                return Json(error, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult EditarZonas(string nombre, string region, string codigo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int codigo_retorno = 0;
            DataTable dtme = new DataTable();

            try
            {
                conexion.conectar();

                // Matching is by codigo; if no row has it, nothing changes and the reply is still
                // 1.
                string query = "UPDATE comunas SET ";
                query += "nombre=@nombre, region=@region WHERE codigo=@codigo";

                MySqlCommand cmdme = new MySqlCommand(query, conexion.con);

                cmdme.Parameters.Add(new MySqlParameter("@codigo", codigo));
                cmdme.Parameters.Add(new MySqlParameter("@nombre", nombre));
                cmdme.Parameters.Add(new MySqlParameter("@region", region));

                cmdme.ExecuteScalar();

                conexion.cerrar();
                
                //ACCESO CORRECTO
                codigo_retorno = 1;

                return Json(codigo_retorno);

            }
            catch (Exception e)
            {
                // Closing in the catch as well as after the update means the connection is closed
                // on both paths when the command throws.
                conexion.cerrar();

                return Json(e.Message);
            }
        }


        /// <summary>
        /// Inserts a commune from nombre and region and replies 1, or the exception message,
        /// closing the connection on both paths.
        /// </summary>
        public ActionResult GuardarZonas(string nombre, string region)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int codigo_retorno = 0;
            DataTable dtme = new DataTable();

            try
            {
                conexion.conectar();

                string query = "INSERT comunas SET ";
                query += "nombre=@nombre, region=@region ";

                MySqlCommand cmdme = new MySqlCommand(query, conexion.con);

                cmdme.Parameters.Add(new MySqlParameter("@nombre", nombre));
                cmdme.Parameters.Add(new MySqlParameter("@region", region));

                cmdme.ExecuteScalar();

                conexion.cerrar();

                //ACCESO CORRECTO
                codigo_retorno = 1;

                return Json(codigo_retorno);

            }
            catch (Exception e)
            {
                conexion.cerrar();

                return Json(e.Message);
            }
        }
    }
}
