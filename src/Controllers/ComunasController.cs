/*
 * Lists the communes of one region as id and nombre pairs, filtering communes by region_id with
 * the idregion value bound as a parameter. On success the reply is a JSON array; on an exception
 * it is the exception message as a JSON string, so callers must tell the two shapes apart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using MySql.Data.MySqlClient;
using NormeRia.Models;
using NormeRia.Clases;





namespace NormeRia.Controllers
{
    public class ComunasController : Controller
    {
        private Clase_Conexion conexion = new Clase_Conexion();

        public JsonResult GetComunas(String idregion)
        {
            List<ComunasModels> ovjProdList = new List<ComunasModels>();
           
            DataTable tabla = new DataTable();

            try
            {
                String sql = "";
               
                    sql = "SELECT id,nombre FROM communes WHERE region_id=@idregion";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    adapter.SelectCommand.Parameters.AddWithValue("@idregion", idregion);
                    // cerrar runs before Fill, but the adapter opens a closed connection for the
                    // duration of Fill, so the rows are still read.
                    conexion.cerrar();
                    adapter.Fill(tabla);
                

                foreach (DataRow row in tabla.Rows)
                {
                    ovjProdList.Add(new ComunasModels
                    {
                        id = row[0].ToString(),
                        nombre = row[1].ToString()

                    });
                }

            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
                return Json(error, JsonRequestBehavior.AllowGet);
            }
            return Json(ovjProdList, JsonRequestBehavior.AllowGet);
        }



    }
}
