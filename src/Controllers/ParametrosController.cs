/*
 * Reads and writes the application parameters kept in the parametros table. MantenedorParametros
 * selects the first row and copies each column as a string into ViewData for the view.
 * GuardarParametros takes the posted model and either updates the table or inserts a row when the
 * table is empty. Both use the connection helper held in the controller field, opening it before
 * the query and closing it in a finally block. In both methods an error is sent back as JSON
 * carrying the exception message instead of the normal result.
 */
using System;
using System.Web;
using System.Web.Mvc;
using NormeRia.Models;
using NormeRia.Clases;
using System.Data;
using MySql.Data.MySqlClient;

namespace NormeRia.Controllers
{
    public class ParametrosController : Controller
    {
        /// <summary>
        /// Connection helper used through conectar, con and cerrar; MVC builds a new controller for
        /// each request, so each request works with its own instance.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();

        /// <summary>
        /// Builds the select, reads at most one row and hands every column to the view through
        /// ViewData, keyed by the column name. When the table is empty nothing is stored, so the
        /// view gets no entries for these keys.
        /// </summary>
        public ActionResult MantenedorParametros()
        {
            string consulta = "SELECT ";
            consulta += "iva,";
            consulta += "tramo1,";
            consulta += "tramo2,";
            consulta += "topedescuento,";
            consulta += "valort1,";
            consulta += "valort2,";
            consulta += "email,";
            consulta += "password,";
            consulta += "smtp,";
            consulta += "puerto,";
            consulta += "emailrespuesta,";
            consulta += "encabezadoprecios,";
            consulta += "footerprecios,";
            consulta += "compraminima,";
            consulta += "tituloNotificacion,";
            consulta += "colorNotificacion,";
            // The last five columns are appended in one piece; the ViewData keys set below must
            // match these column names exactly, since the reader is indexed by name.
            consulta += "diasmorosos1,diasmorosos2,diasmorosos3,bandainfo,pesotope FROM parametros;";
            try
            {
                conexion.conectar();
                using (MySqlCommand comando = new MySqlCommand(consulta, conexion.con))
                {
                    using (MySqlDataReader lector = comando.ExecuteReader())
                    {
                        // Only the first row is read, and any further rows are ignored. A NULL
                        // column becomes an empty string, because ToString on DBNull returns an
                        // empty string.
                        if (lector.Read())
                        {
                            ViewData["iva"] = lector["iva"].ToString();
                            ViewData["tramo1"] = lector["tramo1"].ToString();
                            ViewData["tramo2"] = lector["tramo2"].ToString();
                            ViewData["topedescuento"] = lector["topedescuento"].ToString();
                            ViewData["valort1"] = lector["valort1"].ToString();
                            ViewData["valort2"] = lector["valort2"].ToString();
                            ViewData["email"] = lector["email"].ToString();
                            ViewData["password"] = lector["password"].ToString();
                            ViewData["smtp"] = lector["smtp"].ToString();
                            ViewData["puerto"] = lector["puerto"].ToString();
                            ViewData["emailrespuesta"] = lector["emailrespuesta"].ToString();
                            // encabezadoprecios and footerprecios are read here but are not among
                            // the columns GuardarParametros writes.
                            ViewData["encabezadoprecios"] = lector["encabezadoprecios"].ToString();
                            ViewData["footerprecios"] = lector["footerprecios"].ToString();
                            ViewData["compraminima"] = lector["compraminima"].ToString();
                            ViewData["tituloNotificacion"] = lector["tituloNotificacion"].ToString();
                            ViewData["colorNotificacion"] = lector["colorNotificacion"].ToString();
                            ViewData["diasmorosos1"] = lector["diasmorosos1"].ToString();
                            ViewData["diasmorosos2"] = lector["diasmorosos2"].ToString();
                            ViewData["diasmorosos3"] = lector["diasmorosos3"].ToString();
                            ViewData["bandainfo"] = lector["bandainfo"].ToString();
                            ViewData["pesotope"] = lector["pesotope"].ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the action answers with the exception text as JSON instead of the
                // view; the finally block still closes the connection after this return value is
                // built.
                return Json(e.Message, JsonRequestBehavior.AllowGet);
            }
            finally
            {
                conexion.cerrar();
            }

            // View() receives no model, so the page relies on the ViewData entries filled above.
            return View();
        }

        /// <summary>
        /// Saves the posted parameters: it first checks whether parametros has any row, then runs
        /// UPDATE or INSERT so that the table holds these values. On success it returns an empty
        /// JSON string and on failure the exception message, so the caller can treat a non-empty
        /// reply as an error.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarParametros(ParametrosModels parametro)
        {
            string mensaje = "";
            try
            {
                // Only the row count matters here; the iva values themselves are not used.
                DataTable dtbTemp = new DataTable();
                conexion.conectar();
                string consulta = "SELECT ";
                consulta += "iva ";
                consulta += "FROM parametros";
                // The adapter fills the table on the connection already opened by conectar;
                // ADO.NET leaves a connection that it did not open itself still open after Fill,
                // so the command below can use it.
                MySqlDataAdapter dataAdapter = new MySqlDataAdapter(consulta, conexion.con);
                dataAdapter.Fill(dtbTemp);
                // Example: with one existing row the count is 1 and the UPDATE branch runs; with
                // an empty table the count is 0 and a single row is inserted.
                if (dtbTemp.Rows.Count > 0)
                {
                    // The statement has no WHERE clause, so it rewrites every row of the table
                    // with the same values.
                    consulta = "UPDATE ";
                    consulta += "parametros ";
                    consulta += "SET ";
                    consulta += "iva =@iva,";
                    consulta += "tramo1 =@tramo1,";
                    consulta += "tramo2 =@tramo2,";
                    consulta += "topedescuento =@topedescuento,";
                    consulta += "valort1 =@valort1,";
                    consulta += "valort2 =@valort2,";
                    consulta += "email =@email,";
                    consulta += "password =@password,";
                    consulta += "smtp =@smtp,";
                    consulta += "puerto =@puerto,";
                    consulta += "emailrespuesta =@emailrespuesta,";
                    consulta += "compraminima =@compraminima,";
                    consulta += "tituloNotificacion =@tituloNotificacion,";
                    consulta += "colorNotificacion =@colorNotificacion,";
                    consulta += "diasmorosos1 =@diasmorosos1,";
                    consulta += "diasmorosos2 =@diasmorosos2,";
                    consulta += "diasmorosos3 =@diasmorosos3,";
                    consulta += "pesotope =@pesotope,";
                    consulta += "bandainfo =@bandainfo";
                    // Values are sent as parameters, so their text is never part of the SQL; each
                    // parameter name must match an @ placeholder in the statement above.
                    MySqlCommand comando = new MySqlCommand(consulta, conexion.con);
                    comando.Parameters.Add(new MySqlParameter("@iva", parametro.iva));
                    comando.Parameters.Add(new MySqlParameter("@tramo1", parametro.tramo1));
                    comando.Parameters.Add(new MySqlParameter("@tramo2", parametro.tramo2));
                    comando.Parameters.Add(new MySqlParameter("@topedescuento", parametro.topedescuento));
                    comando.Parameters.Add(new MySqlParameter("@valort1", parametro.valort1));
                    comando.Parameters.Add(new MySqlParameter("@valort2", parametro.valort2));
                    comando.Parameters.Add(new MySqlParameter("@email", parametro.email));
                    comando.Parameters.Add(new MySqlParameter("@password", parametro.password));
                    comando.Parameters.Add(new MySqlParameter("@smtp", parametro.smtp));
                    comando.Parameters.Add(new MySqlParameter("@puerto", parametro.puerto));
                    comando.Parameters.Add(new MySqlParameter("@emailrespuesta", parametro.emailrespuesta));
                    comando.Parameters.Add(new MySqlParameter("@compraminima", parametro.compraminima));
                    // A null notification title or colour is sent as an empty string rather than
                    // as NULL.
                    comando.Parameters.Add(new MySqlParameter("@tituloNotificacion", parametro.tituloNotificacion == null ? "" : parametro.tituloNotificacion));
                    comando.Parameters.Add(new MySqlParameter("@colorNotificacion", parametro.colorNotificacion == null ? "" : parametro.colorNotificacion));
                    comando.Parameters.Add(new MySqlParameter("@diasmorosos1", parametro.diasmorosos1));
                    comando.Parameters.Add(new MySqlParameter("@diasmorosos2", parametro.diasmorosos2));
                    comando.Parameters.Add(new MySqlParameter("@diasmorosos3", parametro.diasmorosos3));
                    comando.Parameters.Add(new MySqlParameter("@bandainfo", parametro.bandainfo));
                    comando.Parameters.Add(new MySqlParameter("@pesotope", parametro.pesotope));
                    comando.ExecuteNonQuery();
                }
                else
                {
                    // MySQL accepts INSERT with a SET list, so this branch can reuse the same
                    // column=@value list as the UPDATE.
                    consulta = "INSERT ";
                    consulta += "parametros ";
                    consulta += "SET ";
                    consulta += "iva =@iva,";
                    consulta += "tramo1 =@tramo1,";
                    consulta += "tramo2 =@tramo2,";
                    consulta += "topedescuento =@topedescuento,";
                    consulta += "valort1 =@valort1,";
                    consulta += "valort2 =@valort2,";
                    consulta += "email =@email,";
                    consulta += "password =@password,";
                    consulta += "smtp =@smtp,";
                    consulta += "puerto =@puerto,";
                    consulta += "emailrespuesta =@emailrespuesta,";
                    consulta += "compraminima =@compraminima,";
                    consulta += "tituloNotificacion =@tituloNotificacion,";
                    consulta += "colorNotificacion =@colorNotificacion,";
                    consulta += "diasmorosos1 =@diasmorosos1,";
                    consulta += "diasmorosos2 =@diasmorosos2,";
                    consulta += "diasmorosos3 =@diasmorosos3,";
                    consulta += "pesotope =@pesotope,";
                    consulta += "bandainfo =@bandainfo";
                    MySqlCommand comando = new MySqlCommand(consulta, conexion.con);
                    comando.Parameters.Add(new MySqlParameter("@iva", parametro.iva));
                    comando.Parameters.Add(new MySqlParameter("@tramo1", parametro.tramo1));
                    comando.Parameters.Add(new MySqlParameter("@tramo2", parametro.tramo2));
                    comando.Parameters.Add(new MySqlParameter("@topedescuento", parametro.topedescuento));
                    comando.Parameters.Add(new MySqlParameter("@valort1", parametro.valort1));
                    comando.Parameters.Add(new MySqlParameter("@valort2", parametro.valort2));
                    comando.Parameters.Add(new MySqlParameter("@email", parametro.email));
                    comando.Parameters.Add(new MySqlParameter("@password", parametro.password));
                    comando.Parameters.Add(new MySqlParameter("@smtp", parametro.smtp));
                    comando.Parameters.Add(new MySqlParameter("@puerto", parametro.puerto));
                    comando.Parameters.Add(new MySqlParameter("@emailrespuesta", parametro.emailrespuesta));
                    comando.Parameters.Add(new MySqlParameter("@compraminima", parametro.compraminima));
                    comando.Parameters.Add(new MySqlParameter("@tituloNotificacion", parametro.tituloNotificacion));
                    comando.Parameters.Add(new MySqlParameter("@colorNotificacion", parametro.colorNotificacion));
                    comando.Parameters.Add(new MySqlParameter("@diasmorosos1", parametro.diasmorosos1));
                    comando.Parameters.Add(new MySqlParameter("@diasmorosos2", parametro.diasmorosos2));
                    comando.Parameters.Add(new MySqlParameter("@diasmorosos3", parametro.diasmorosos3));
                    comando.Parameters.Add(new MySqlParameter("@bandainfo", parametro.bandainfo));
                    comando.Parameters.Add(new MySqlParameter("@pesotope", parametro.pesotope));
                    comando.ExecuteNonQuery();
                }
                // mensaje is not assigned in the try block, so success is reported as an empty
                // string.
                return Json(mensaje);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
            finally
            {
                // Runs after either return above, so the connection is closed on success and on
                // failure.
                conexion.cerrar();
            }
        }
    }
}
