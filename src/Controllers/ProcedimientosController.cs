/*
 * Stores uploaded files for procedimientos as blobs in MySQL and serves them back, and also
 * converts a Word template to HTML for display. Guardar_Procedimientos saves one row per uploaded
 * file and partialListadoProcedimientos lists the rows; other actions edit one column at a time or
 * delete a row by referencia. Download takes two steps: IntermedioGetArchivo loads one row into
 * the session and returns a URL, then GetArchivo, GetFoto or VideoStream send the bytes held in
 * the session. Those three therefore serve the last row loaded in that session. GetWord drives
 * Word through COM to save the template as HTML in the Upload folder.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Data;
using NormeRia.Models;
using NormeRia.Clases;
using MySql.Data.MySqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace NormeRia.Controllers
{
    public class ProcedimientosController : Controller
    {
        Clase_Conexion conexion = new Clase_Conexion();
        
        /// <summary>
        /// Converts Upload/PLANTILLA.docx into an HTML file named after the current tick count and
        /// puts its text into ViewBag. Image paths are rewritten so that the browser finds them
        /// under Upload.
        /// </summary>
        [HttpPost]
        public ActionResult GetWord()
        {
            Object formatoHtml = 8;
            var myDate = DateTime.Now;
            var myTicks = myDate.Ticks;
            // The tick count gives each conversion its own file name, e.g. 638000000000000000.htm,
            // so repeated calls do not overwrite earlier output unless they fall on the same tick.
            var nombreGenerico = myTicks.ToString();

            Object savePath = Server.MapPath("~/Upload/") + nombreGenerico + ".htm";

            var savePath2 = Server.MapPath("~/Upload/") + nombreGenerico + "_files";
            Object wordPath = Server.MapPath("~/Upload/") + "PLANTILLA.docx";

            if (!Directory.Exists(Server.MapPath("~/Upload/")))
            {
                Directory.CreateDirectory(Server.MapPath("~/Upload/"));
            }

            Application oWord;
            Document oDoc;

            // Creates the COM object for that class id and casts it to the Word Application
            // interface.
            Type loadApp = Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));

            oWord = (Application)Activator.CreateInstance(loadApp);


            Microsoft.Office.Interop.Word.Documents folder = oWord.Documents;
            Object oMissing = System.Reflection.Missing.Value;

            // Every optional argument is passed as Missing.Value so that Word uses its own
            // default.
            folder.Open(ref wordPath,
                    ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing);

            oWord.Visible = false;

            oDoc = oWord.ActiveDocument;


            // formatoHtml supplies the save format; the regex below then works on the HTML text
            // that this save writes.
            oDoc.SaveAs(ref savePath, ref formatoHtml, ref oMissing, ref oMissing,
            ref oMissing, ref oMissing, ref oMissing, ref oMissing,
            ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
            ref oMissing, ref oMissing, ref oMissing);

            oDoc.Close(ref oMissing, ref oMissing, ref oMissing);
            // The document is closed and the Word instance created above is quit before the saved
            // file is read back.
            oWord.Quit(ref oMissing, ref oMissing, ref oMissing);

            var myText = System.IO.File.ReadAllText(savePath.ToString());

            // Captures the src of each v:imagedata tag and puts Upload/ in front of it, because
            // the saved file refers to its images relative to itself. For example,
            // src="123_files/image001.png" becomes "Upload/123_files/image001.png".
            Regex regEx = new Regex("<v:imagedata.+?src=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase);
            foreach (Match myMatch in regEx.Matches(myText))
            {
                myText = Regex.Replace(myText, myMatch.Groups[1].Value, "Upload/" + myMatch.Groups[1].Value);
            }

            ViewBag.WordHtml = myText;

            return View();
        }

        /// <summary>
        /// Loads one procedimiento by referencia into the session and answers with JSON holding its
        /// format and a GetArchivo URL that carries formato and nombre. If no row matches, the
        /// session gets a null blob and empty strings, and the URL is still built.
        /// </summary>
        public ActionResult IntermedioGetArchivo(int referencia) {
            String consulta = "SELECT formato,contenido,nombrearchivo FROM procedimientos WHERE referencia=@referencia";
            string formato = "";
            string nombre_archivo = "";
            byte[] blob = null;
            conexion.conectar();

            try
            {
            using (MySqlCommand comando = new MySqlCommand(consulta, conexion.con))
            {
                comando.Parameters.Add(new MySqlParameter("@referencia", referencia));
                using(MySqlDataReader mysqlreader = comando.ExecuteReader())
                {
                    if (mysqlreader.Read())
                    {
                        // contenido is read as a byte array; formato holds the extension with its
                        // leading dot, as Guardar_Procedimientos stores it.
                        blob = (byte[])mysqlreader["contenido"];
                        formato = mysqlreader["formato"].ToString();
                        nombre_archivo = mysqlreader["nombrearchivo"].ToString();
                    }
                }
            }
            }
            finally
            {
                conexion.cerrar();
            }



            // These three session keys are the only link to GetArchivo, GetFoto and VideoStream,
            // so this call must come before them. A later call replaces what those actions send.
            Session["ss_contenido"] = blob;
            Session["ss_formato"] = formato;
            Session["ss_nombrearchivo"] = nombre_archivo;

            return Json(new
            {
                tipo = 1,
                formato = formato,
                urlstream = Url.Action("GetArchivo", "Procedimientos", new { formato = formato, nombre = nombre_archivo })
            }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult VistaVideo()
        {
            return View();
        }
        public ActionResult VistaFoto()
        {
            return View();
        }

        /// <summary>
        /// Sends the session blob as a download under the stored file name, whatever its type.
        /// </summary>
        public ActionResult GetFoto() {
            var blob = Session["ss_contenido"] as byte[];
            var nombrearchivo = Session["ss_nombrearchivo"].ToString();

            return File(blob, "application/octet-stream", nombrearchivo);
        }


        /// <summary>
        /// Writes the session bytes straight to the response with an attachment header, and returns
        /// EmptyResult so that MVC adds nothing after them.
        /// </summary>
        [HttpGet]
        public EmptyResult VideoStream()
        {
            var blob = Session["ss_contenido"] as byte[];
            var formato = Session["ss_formato"].ToString();
            var nombre = Session["ss_nombrearchivo"].ToString();

            HttpContext.Response.AddHeader("Content-Disposition", "attachment; filename="+ nombre);
            HttpContext.Response.BinaryWrite(blob);

            return new EmptyResult();
        }
        /// <summary>
        /// Picks the content type from the extension passed in the URL. PDF, PNG, JPEG and MP4 are
        /// sent without a file name so the browser can show them inline; Word files and any other
        /// extension are sent as downloads under nombre. The match is case-sensitive, so ".PDF"
        /// falls through to application/octet-stream with a download name.
        /// </summary>
        public ActionResult GetArchivo(string formato,string nombre)
        {
            try
            {

                var blob = Session["ss_contenido"] as byte[];
                string myContentType = "application/octet-stream";
                if (formato == ".pdf")
                {
                    myContentType = "application/pdf";
                    return File(blob, myContentType);
                }
                if (formato == ".docx" || formato == ".doc")
                {
                    myContentType = "application/vnd.ms-word";

                    return File(blob, myContentType, nombre);
                }
                if (formato == ".png")
                {
                    myContentType = "image/png";
                    return File(blob, myContentType);
                }
                if (formato == ".jpeg" || formato == ".jpg")
                {
                    myContentType = "image/jpeg";
                    return File(blob, myContentType);
                }
                if (formato == ".mp4")
                {
                    myContentType = "video/mp4";
                    return File(blob, myContentType);
                }
                return File(blob, myContentType, nombre);

            }
            catch (Exception ex)
            {
                var exMessage = ex.Message;
                return Json(new { tipo = "-1", mensaje = exMessage }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Updates one column, named by campo, in the row with the given referencia. Doubling each
        /// backtick keeps the name inside one quoted identifier, e.g. a`b becomes `a``b`. The value
        /// and key go as parameters, and a null valor is stored as an empty string.
        /// </summary>
        [HttpPost]
        public ActionResult ActualizaProcedimiento(string referencia, string valor, string campo)
        {
            try
            {
                string consulta = "UPDATE procedimientos set ";
                consulta += "`" + campo.Replace("`", "``") + "` = @valor";
                consulta += " WHERE referencia=@referencia";
                conexion.conectar();
                MySqlCommand comando = new MySqlCommand(consulta, conexion.con);
                comando.Parameters.Add(new MySqlParameter("@valor", valor == null ? "" : valor));
                comando.Parameters.Add(new MySqlParameter("@referencia", referencia));
                comando.ExecuteScalar();
                conexion.cerrar();

                return Json(new { tipo = "1" });


            }
            catch (Exception ex)
            {
                // The connection is closed here as well, because the success path closes it only
                // after the statement has run.
                if (conexion.con != null)
                {
                    conexion.cerrar();
                }
                String mensaje = ex.Message.ToString();
                return Json(new { tipo = "-1", mensaje = mensaje });
            }


        }
        /// <summary>
        /// Deletes by referencia and reports tipo 1 even when no row matched.
        /// </summary>
        [HttpPost]
        public ActionResult EliminarProcedimientos(string referencia)
        {
            try
            {
                conexion.conectar();
                var sql = "DELETE FROM procedimientos WHERE referencia=@referencia";
                MySqlCommand cmd = new MySqlCommand(sql,conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@referencia",referencia));
                cmd.ExecuteNonQuery();
                conexion.cerrar();
                return Json(new { tipo = "1" });
            }
            catch (Exception ex)
            {
                String mensaje = ex.Message.ToString();
                return Json(new { tipo = "-1", mensaje = mensaje });

            }
        }

        /// <summary>
        /// Stores every non-empty uploaded file as its own row, all sharing the given seccion and
        /// nombre. Rows are inserted one by one without a transaction, so if a later file fails,
        /// the rows inserted before it stay.
        /// </summary>
        [HttpPost]
        public ActionResult Guardar_Procedimientos(string seccion, string nombre) {
            try
            {


                conexion.conectar();
                for (int i = 0; i < Request.Files.Count; i++)
                {

                    var archivo = Request.Files[i];

                    if (archivo.ContentLength > 0)
                    {
                        // GetFileName drops any client path, e.g. C:\docs\a.pdf gives a.pdf.
                        // GetExtension keeps the dot and gives .pdf, which is the form GetArchivo
                        // compares against.
                        var fileName = Path.GetFileName(archivo.FileName);
                        var fileExt  = Path.GetExtension(archivo.FileName);


                        using (var binaryReader = new BinaryReader(archivo.InputStream))
                        {
                            // The whole file is read into memory at its declared length and sent
                            // as the blob parameter.
                            var file = binaryReader.ReadBytes(archivo.ContentLength);

                            string sql = "insert procedimientos";
                            sql += " SET seccion =@seccion";
                            sql += " ,nombre =@nombre";
                            sql += " ,nombrearchivo =@nombrearchivo";
                            sql += " ,contenido =@contenido";
                            sql += " ,formato =@formato";

                            MySqlCommand miquery = new MySqlCommand(sql, conexion.con);
                            miquery.Parameters.Add(new MySqlParameter("@seccion", seccion));
                            miquery.Parameters.Add(new MySqlParameter("@nombre", nombre));
                            miquery.Parameters.Add(new MySqlParameter("@nombrearchivo", fileName));
                            miquery.Parameters.Add(new MySqlParameter("@contenido", file));
                            miquery.Parameters.Add(new MySqlParameter("@formato", fileExt));
                            miquery.ExecuteNonQuery();
                        }

                    }

                }

                conexion.cerrar();

                return Json(new { tipo = "1" });


            }
            catch(Exception ex)
            {
                conexion.cerrar();
                String mensaje = ex.Message.ToString();
                return Json(new { tipo = "-1", mensaje = mensaje });
            }


        }
        /// <summary>
        /// Lists seccion, nombre and referencia for every procedimiento, without the blobs, as the
        /// model of the view; on failure it returns the JSON string "-1" instead.
        /// </summary>
        public ActionResult partialListadoProcedimientos()
        {
            string mensaje = "";
            string tipo = "";
            try
            {
                List<ProcedimientosModels> lista = new List<ProcedimientosModels>();

                conexion.conectar();
                DataTable dt = new DataTable();
                string sql = "";
                sql = "SELECT";
                sql += " seccion,";
                sql += " nombre,";
                sql += " referencia";
                sql += " FROM procedimientos";
                
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conexion.con);
                da.Fill(dt);
                conexion.cerrar();

                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new ProcedimientosModels()
                    {
                        seccion = row[0].ToString(), 
                        nombre = row[1].ToString(), 
                        referencia = row[2].ToString() 
                    });
                }


                return View(lista);

            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                tipo = "-1";
                return Json(tipo, JsonRequestBehavior.AllowGet);
            }

        }
    }
}
