/*
 * Returns every row of the regions table as JSON id/name pairs. It accepts GET and has no session
 * check. On any failure the reply is the exception message as a single JSON string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    public class RegionesController : Controller
    {
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();
        public JsonResult GetRegiones()
        {
            List<RegionesModels> oModelo = new List<RegionesModels>();
            DataTable tabla = new DataTable();
            try
            {
                String query = "";
                query = "SELECT id,nombre FROM regions";

                conexion.conectar();
                MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conexion.con);
                conexion.cerrar();
                ad.Fill(tabla);

                foreach (DataRow fila in tabla.Rows)
                {
                    oModelo.Add(new RegionesModels
                    {
                        id = fila[0].ToString(),
                        nombre = fila[1].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                // Callers must handle two reply shapes: an array of objects on success and a plain
                // string on error. An empty table gives an empty array.
                String salida = ex.Message.ToString();
                return Json(salida, JsonRequestBehavior.AllowGet);
            }
            return Json(oModelo, JsonRequestBehavior.AllowGet);
        }
    }
}
