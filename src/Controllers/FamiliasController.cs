/*
 * Lists the codigo and nombre of each familias row as FamiliasModels, returned as JSON to GET
 * callers; the query text is fixed and takes no input.
 */
using NormeRia.Clases;
using NormeRia.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using MySql.Data.MySqlClient;
using MySql.Data;

namespace NormeRia.Controllers
{
    public class FamiliasController : Controller
    {
        Clase_Conexion conexion = new Clase_Conexion();
        public JsonResult GetFamilia()
        {
            List<FamiliasModels> lista_familias = new List<FamiliasModels>();
            DataTable dt_familias = new DataTable();
            try
            {
                String consulta = "";
                consulta = "SELECT codigo,nombre FROM familias";
                conexion.conectar();
                MySqlDataAdapter adapter_familias = new MySqlDataAdapter(consulta, conexion.con);
                // The adapter is built before cerrar and filled after it; a data adapter opens a
                // closed connection for Fill and closes it when done.
                conexion.cerrar();
                adapter_familias.Fill(dt_familias);
                foreach (DataRow ff in dt_familias.Rows)
                {
                    lista_familias.Add(new FamiliasModels
                    {
                        codigo = ff[0].ToString(),
                        nombre = ff[1].ToString()
                    });
                }

            }
            catch (Exception ex)
            {
                // On any exception the list built so far, empty if Fill failed, is still returned
                // as JSON.
                String t = ex.Message.ToString();
            }
            return Json(lista_familias, JsonRequestBehavior.AllowGet);
        }
    }

}
