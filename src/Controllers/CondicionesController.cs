/*
 * Serves two lookup lists as JSON: delivery conditions from condicionese and payment conditions
 * from condicionesp, each mapped to referencia and nombre pairs through a DataTable. Both methods
 * share the conexion field and follow the same steps. On an exception, each returns the exception
 * message as a JSON string instead of an array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;

using MySql.Data.MySqlClient;
using NormeRia.Clases;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    public class CondicionesController : Controller
    {
        private Clase_Conexion conexion = new Clase_Conexion();
        

        /*SERVICIOS CONDICIONES DE ENTREGA*/
        public JsonResult GetCondicionesEntrega()
        {
            List<CondicionesModels> ovjProdList = new List<CondicionesModels>();

            DataTable tabla = new DataTable();

            try
            {
                String sql = "";

                sql = "SELECT referencia,nombre FROM condicionese";
                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                // cerrar runs before Fill, but a DbDataAdapter opens a closed connection for the
                // duration of Fill, so the rows are still read.
                conexion.cerrar();
                adapter.Fill(tabla);


                foreach (DataRow row in tabla.Rows)
                {
                    ovjProdList.Add(new CondicionesModels
                    {
                       referencia = row[0].ToString(),
                       nombre = row[1].ToString(),
                      


                    });
                }

            }
            catch (Exception e)
            {
                // A string reply here, instead of an array, tells the caller the lookup failed.
                string error = e.Message.ToString();
                return Json(error, JsonRequestBehavior.AllowGet);
            }
            return Json(ovjProdList, JsonRequestBehavior.AllowGet);
        }

        /*SERVICIOS CONDICIONES DE PAGO*/
        public JsonResult GetCondicionesPago()
        {
            List<CondicionesModels> ovjProdList = new List<CondicionesModels>();

            DataTable tabla = new DataTable();

            try
            {
                String sql = "";

                // This reads the same table as GetCondPagos in ClientesController, but reports
                // errors as the message text rather than "-1".
                sql = "SELECT referencia,nombre FROM condicionesp";
                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                conexion.cerrar();
                adapter.Fill(tabla);


                foreach (DataRow row in tabla.Rows)
                {
                    ovjProdList.Add(new CondicionesModels
                    {
                        referencia = row[0].ToString(),
                        nombre = row[1].ToString(),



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
