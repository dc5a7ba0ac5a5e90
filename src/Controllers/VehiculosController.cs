/*
 * Handles vehicles stored in the vehiculos table, where rows are identified by the registro
 * column. It provides a name search, the entry page, a rendered list, and JSON actions to update,
 * insert and delete rows. Only Ingreso_Vehiculo checks the ss_UsuarioCodigo session; the other
 * actions run without it. The actions work through the controller's conexion helper, connecting
 * with conectar and closing with cerrar.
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
    public class VehiculosController : Controller
    {
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();
        /// <summary>
        /// An empty string lists all vehicles. Any other value is matched as a substring of nombre
        /// through LIKE '%value%'; the patente column is not part of the filter. A null argument is
        /// not equal to "", so it takes the LIKE branch and becomes '%%', which matches every
        /// non-null nombre.
        /// </summary>
        public JsonResult BuscarPatentes(string nombre_patente)
        {
            List<VehiculoModels> ObjRespuesta = new List<VehiculoModels>();
            
            String textoBusqueda = "";
            DataTable dt = new DataTable();
            try
            {
                String query = "";
                if (nombre_patente == "")
                {
                    query = "SELECT nombre, patente FROM vehiculos";

                    conexion.conectar();
                    MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
                    conexion.cerrar();
                    // Fill opens the closed connection on its own and closes it again, so closing
                    // before Fill still lets the query run.
                    ad.Fill(dt);
                }
                else
                {
                    query = "SELECT nombre, patente FROM vehiculos WHERE nombre LIKE @nombre";

                    conexion.conectar();
                    MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
                    ad.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_patente + "%");
                    conexion.cerrar();
                    ad.Fill(dt);

                }

                foreach (DataRow dr in dt.Rows) 
                {
                    // Builds the display label. For nombre "Camion" and patente "AB123" the label
                    // is "PATENTE: AB123, vehículo: Camion", and patente is also kept on its own.
                    textoBusqueda = "PATENTE: " + dr[1].ToString() + ", vehículo: " + dr[0].ToString();
                    ObjRespuesta.Add(new VehiculoModels() 
                    {
                        nombre = textoBusqueda,
                        patente = dr[1].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception text stays in a local variable. The reply is whatever list was
                // built so far, usually an empty array, so callers cannot tell a failure from no
                // match.
                String salida = ex.Message.ToString();
            }
            return Json(ObjRespuesta, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Ingreso_Vehiculo()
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
        ///--------------------------------------------------INGRESO VEHICULO
        public ActionResult partialListadoVehiculos()
        {
            // The list is rendered ordered by nombre, with columns read by name. If the query
            // throws, this action returns JSON "-1" instead of the view.
            string resultado = "0";
            string mensaje = "";

            try
            {
                List<VehiculoModels> oModelo = new List<VehiculoModels>();
                conexion.conectar();
                DataTable tabla = new DataTable();
                String query = "";
                query = "SELECT";
                query += " nombre,";
                query += " patente,";
                query += " registro";
                query += " FROM vehiculos";
                query += " order by nombre";
                MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
                ad.Fill(tabla);
                conexion.cerrar();
                foreach (DataRow dr in tabla.Rows)
                {
                    oModelo.Add
                    (new VehiculoModels()
                    {
                        nombre = dr["nombre"].ToString(),
                        patente = dr["patente"].ToString(),
                        registro = dr["registro"].ToString()
                    });
                }
              
                return View(oModelo.ToList());
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                resultado = "-1";
                return Json(resultado, JsonRequestBehavior.AllowGet);
            }
        }

           /// <summary>
           /// Updates nombre and patente of the row whose registro matches. The ExecuteScalar
           /// result is ignored, so the reply is 1 whenever the statement runs, even if no row
           /// matched, or the exception message if it throws.
           /// </summary>
           public ActionResult EditarVehiculos(String nombre,String patente,String registro)
            {
            int exito = 0;
            try
            {
                conexion.conectar();
                String query = "UPDATE vehiculos SET ";
                query += "nombre=@nombre, patente=@patente WHERE registro=@registro";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@nombre", nombre));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@patente", patente));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@registro", registro));
                command4.ExecuteScalar();
                conexion.cerrar();
                exito = 1;
                return Json(exito);
            }
            catch (Exception ex)
            {
               
                conexion.cerrar();
                return Json(ex.Message);
            }
        }

        /// <summary>
        /// Inserts a vehicle from nombre and patente only; registro is not set by this statement.
        /// Replies 1 on success or the exception text on failure.
        /// </summary>
        public ActionResult GuardarVehiculos(String nombre, String patente)
        {
            int exito = 0;
            try
            {
                conexion.conectar();
                String query = "INSERT vehiculos SET ";
                query += "nombre=@nombre,";
                query += "patente=@patente";
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@nombre", nombre));
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@patente", patente));
                command4.ExecuteScalar();
                conexion.cerrar();
                exito = 1;
                return Json(exito);
            }
            catch (Exception ex)
            {
            
                conexion.cerrar();
              
                return Json(ex.Message);
            }
        }

        /// <summary>
        /// Reads registro from the posted form. If the field is absent the parameter is null, and
        /// registro = NULL matches no row in SQL, so nothing is deleted and 1 is still returned.
        /// </summary>
        public ActionResult EliminarVehiculo(FormCollection form_)
        {
            try
            {
                var id = form_["registro"];
                String query = "DELETE FROM vehiculos WHERE registro =@registro";
                conexion.conectar();
                MySql.Data.MySqlClient.MySqlCommand command4 = new MySql.Data.MySqlClient.MySqlCommand(query, conexion.con);
                command4.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@registro", id));
                command4.ExecuteScalar();
                conexion.cerrar();
                return Json(1);
            }
            catch (Exception ex)
            {

                return Json(ex.Message);
            }

        }
    }
}
