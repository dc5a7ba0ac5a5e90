/*
 * Returns the codigo and nombre of every row in documentos as a JSON array of TipoDocsModels,
 * served on GET requests; nothing from the request reaches the query.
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
    public class DocumentosController : Controller
    {
        Clase_Conexion conexion = new Clase_Conexion();
        public JsonResult GetTipoDocumentos()
        {
            List<TipoDocsModels> lista_tipo_docs = new List<TipoDocsModels>();
            DataTable dt_documentos = new DataTable();
            try
            {
                String consulta = "";
                consulta = "SELECT codigo,nombre FROM documentos";
                conexion.conectar();
                MySqlDataAdapter adapter_documentos = new MySqlDataAdapter(consulta, conexion.con);
                // Fill comes after cerrar; if that leaves the connection closed, the adapter opens
                // it for the fill and closes it again.
                conexion.cerrar();
                adapter_documentos.Fill(dt_documentos);
                foreach (DataRow fdocs in dt_documentos.Rows)
                {
                    lista_tipo_docs.Add(new TipoDocsModels
                    {
                        codigo = fdocs[0].ToString(),
                        nombre = fdocs[1].ToString()
                    });
                }

            }
            catch (Exception ex)
            {
                // Errors are caught and dropped, so a failing query yields an empty JSON array
                // instead of an error response.
                String t = ex.Message.ToString();
            }
            return Json(lista_tipo_docs, JsonRequestBehavior.AllowGet);
        }

    }

}
