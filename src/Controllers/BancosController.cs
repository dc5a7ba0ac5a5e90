/*
 * Serves the bank list read from the bancos table to three endpoints. Each action runs the same
 * SELECT of codigo and alias through the shared conexion object. It copies the rows into
 * BancosModels objects, then hands the list either to a partial view or to a JSON response. Each
 * action calls conectar before building the adapter and cerrar after Fill. Errors are caught
 * inside each action, so callers always get a list back, possibly empty.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using NormeRia.Clases;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    public class BancosController : Controller
    {
        /// <summary>
        /// One connection helper per controller instance, shared by all three actions; each action
        /// opens it, passes its con to the adapter and closes it after filling.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();

        // GET: Cheque al Dia
        public PartialViewResult Selector_Bancos_CheqDia(string fila, string codigo)
            {
            List<BancosModels> listModel = new List<BancosModels>();
            DataTable dt = new DataTable();

            try
                {
                // fila and codigo only pass through to the partial view; they don't filter the
                // query, so every bank row comes back whatever values are sent.
                ViewData["fila"] = fila;
                ViewData["codigo"] = codigo;

                string query = "";
                query = "SELECT codigo,alias FROM bancos";
                conexion.conectar();
                MySqlDataAdapter sda = new MySqlDataAdapter(query, conexion.con);
                sda.Fill(dt);
                conexion.cerrar();
                foreach (DataRow dr in dt.Rows)
                    {
                    // Columns are read by position, so codigo must stay first and alias second in
                    // the SELECT; a DBNull cell becomes an empty string through ToString.
                    listModel.Add(new BancosModels
                        { 
                        codigo = dr[0].ToString(),
                        alias = dr[1].ToString(),
                        });
                    }
                }
            catch (Exception e)
                {
                // Any failure in connecting, filling or mapping ends up here, and the view still
                // receives whatever rows were added before the failure, which may be none.
                string message = e.Message.ToString();
                }
            return PartialView(listModel);
            }

        // GET: Cheque Fecha
        public PartialViewResult Selector_Bancos_CheqFecha(string fila, string codigo)
            {
            List<BancosModels> listModel = new List<BancosModels>();
            DataTable dt = new DataTable();
            try
                {
                // Same contract as Selector_Bancos_CheqDia: both ViewData keys are echoed to the
                // partial view unchanged and the query returns every bank.
                ViewData["fila"] = fila;
                ViewData["codigo"] = codigo;

                string query = "";
                query = "SELECT codigo,alias FROM bancos";
                conexion.conectar();
                MySqlDataAdapter sda = new MySqlDataAdapter(query, conexion.con);
                sda.Fill(dt);
                conexion.cerrar();
                foreach (DataRow dr in dt.Rows)
                    {
                    listModel.Add(new BancosModels
                        {
                        codigo = dr[0].ToString(),
                        alias = dr[1].ToString(),
                        });
                    }
                }
            catch (Exception e)
                {
                string message = e.Message.ToString();
                }
            return PartialView(listModel);
            }

        // GET: Cheque al Dia --> Json
        public JsonResult GetBancos()
            {
            var Lista = new List<BancosModels>();

            DataTable dt = new DataTable();
            try
                {
                string query = "";
                query = "SELECT codigo,alias FROM bancos";
                conexion.conectar();
                MySqlDataAdapter sda = new MySqlDataAdapter(query, conexion.con);
                sda.Fill(dt);
                conexion.cerrar();

                foreach (DataRow dr in dt.Rows)
                    {
                    Lista.Add(new BancosModels
                        {
                        codigo = dr[0].ToString(),
                        alias = dr[1].ToString(),
                        });
                    }

                }
            catch (Exception e)
                {
                string message = e.Message.ToString();
                }

            // AllowGet lets a plain GET receive the array; after an error the client gets an empty
            // or partial array with a normal response, not an error status.
            return Json(Lista, JsonRequestBehavior.AllowGet);
            }
    }
}
