/*
 * Supplies the list of plazas, each a code and alias read from the plazas table, in three shapes:
 * two partial views and a JSON array. The partial views also pass the fila and codigo request
 * values through ViewData. All three run the same query and map columns by position into
 * PlazasModels. Errors are caught and dropped, so callers get whatever part of the list was built,
 * which may be empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Data;
using MySql.Data.MySqlClient;
using NormeRia.Models;
using NormeRia.Clases;


namespace NormeRia.Controllers
{
    public class PlazasController : Controller
    {
        Clase_Conexion conexion = new Clase_Conexion();

        /// <summary>
        /// fila and codigo are passed through unchanged for the partial view. They are stored
        /// before the query, so they are set even if the query fails.
        /// </summary>
        public PartialViewResult Selector_Plazas_CheqDia(string fila, string codigo)
        {
            List<PlazasModels> lista = new List<PlazasModels>();
            DataTable dt = new DataTable();
            try
            {
                ViewData["fila"] = fila;
                ViewData["codigo"] = codigo;

                String sql = "";
                sql = "SELECT codigo,alias FROM plazas";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conexion.con);
                da.Fill(dt);
                conexion.cerrar();
                // row[0] and row[1] follow the column order of the SELECT, so reordering the
                // columns there would swap codigo and alias.
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new PlazasModels()
                    {
                        codigo = row[0].ToString(),//codigo
                        alias = row[1].ToString(),//alias

                    });
                }
            }
            catch (Exception e)
            {
                // The message is captured but not returned; the partial view is still rendered
                // with the list as it stands.
                String mostrarerror = e.Message.ToString();
            }


            return PartialView(lista);
        }
        /// <summary>
        /// Same steps as Selector_Plazas_CheqDia, but renders its own partial view.
        /// </summary>
        public PartialViewResult Selector_Plazas_CheqFecha(string fila,string codigo)
        {
            List<PlazasModels> lista = new List<PlazasModels>();
            DataTable dt = new DataTable();
            try
            {
                ViewData["fila"] = fila;
                ViewData["codigo"] = codigo;

                String sql = "";
                sql = "SELECT codigo,alias FROM plazas";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conexion.con);
                da.Fill(dt);
                conexion.cerrar();
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new PlazasModels()
                    {
                        codigo = row[0].ToString(),//codigo
                        alias = row[1].ToString(),//alias

                    });
                }
            }
            catch (Exception e) {
                String mostrarerror = e.Message.ToString();
            }


            return PartialView(lista);
        }

        public JsonResult GetPlazas()
        {
            List<PlazasModels> plazas = new List<PlazasModels>();
            DataTable dt = new DataTable();
            try
            {
                String sql = "";
                sql = "SELECT codigo,alias FROM plazas";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conexion.con);
                da.Fill(dt);
                conexion.cerrar();
                foreach (DataRow row in dt.Rows)
                {
                    plazas.Add(new PlazasModels()
                    {
                        codigo = row[0].ToString(),//codigo
                        alias = row[1].ToString(),//alias

                    });
                }
            }
            catch (Exception e) {

                string mostrarerror = e.Message.ToString();
            }


            // AllowGet lets this be fetched by GET; if the query fails, the reply is an empty JSON
            // array.
            return Json(plazas, JsonRequestBehavior.AllowGet);
        }

        

    }
}
