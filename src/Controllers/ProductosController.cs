/*
 * Serves the product catalogue of an ASP.NET MVC site backed by MySQL. It covers presentations and
 * their per-product yield (rendimiento), insumos, units, product create/update/delete, price lists
 * as partial views, and price-list downloads as Excel workbooks and PDF files. Each action builds
 * parameterised SQL and runs it on the shared conexion field, calling conectar before database
 * work and cerrar after it. Most writing actions first require Session["ss_UsuarioCodigo"],
 * answering -1 or redirecting to Home/Login when it is missing. Saving presentation yields depends
 * on call order: Cargar_Presentaciones_Producto stores the product code in
 * Session["codigoproducto"], and Guardar_Presentaciones_Prod later reads it. The general price
 * list, its Excel and its PDF treat an offer as active when oferta=1 and venceoferta is not in the
 * past; tipooferta 1 makes preciooferta a percentage off precio, and any other type makes
 * preciooferta the price itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using NormeRia.Models;
using MySql.Data.MySqlClient;
using ClosedXML.Excel;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace NormeRia.Controllers
{
    public class ProductosController : Controller
    {
        /// <summary>
        /// One Clase_Conexion per controller instance. MVC builds a new controller for each
        /// request, so this object is shared only by the calls made within one request, such as
        /// EliminarInsumo calling VerificaDatosRelacionInsumo and then deleting.
        /// </summary>
        Clases.Clase_Conexion conexion = new Clases.Clase_Conexion();

        /// <summary>
        /// Removes the link between one product and one presentation. The affected row count is
        /// never read, so a pair that was never linked still answers "0".
        /// </summary>
        public ActionResult Eliminar_Presentacion_Prod(string codprod, string codpres)
        {
            // Without a login the answer is the number -1, while the other two outcomes are the
            // strings "0" and "1", so the client has to compare by type as well as value.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            try
            {
                string SQL = "DELETE FROM presentacioneshasproductos WHERE presentacionescodigo =@prescodigo AND productoscodigo =@prodcodigo";
                conexion.conectar();
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                // Parameters are matched by name, so adding @prodcodigo before @prescodigo does
                // not need to follow their order in the SQL text.
                cmd.Parameters.AddWithValue("@prodcodigo", codprod);
                cmd.Parameters.AddWithValue("@prescodigo", codpres);
                cmd.ExecuteNonQuery();
                return Json("0", JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception e)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
            finally
            {
                // The finally block runs on both the success and the error path, after the Json
                // result has been built, so the connection is released either way.
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Renders the presentation rows the client posted back. No database access happens here.
        /// </summary>
        public ActionResult partialPresentacionProducto(List<PresentacionesModels> listapresent)
        {
            // A null list (nothing posted or nothing bound) is swapped for an empty one, so the
            // view always receives a model it can iterate.
            if (listapresent == null)
            {
                listapresent = new List<PresentacionesModels>();
            }            
            return View(listapresent);
        }

        /// <summary>
        /// Saves yields for the product chosen earlier. Entries in listapresent update rendimiento
        /// on links that already exist, and entries in nuevaspresent insert new links. Answers -1
        /// without a login, "1" if no product is in the session or any statement throws, and "0"
        /// once every statement has run.
        /// </summary>
        public ActionResult Guardar_Presentaciones_Prod(List<PresentacionesModels> listapresent, List<PresentacionesModels> nuevaspresent)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            // Only Cargar_Presentaciones_Producto sets Session["codigoproducto"], so a save sent
            // before any product was loaded answers "1" without touching the database.
            if (Session["codigoproducto"] == null)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
            //Variables
            string codprod = Session["codigoproducto"].ToString();
            // Both statements are built once and reused on every loop pass with fresh parameters;
            // the INSERT uses MySQL's INSERT ... SET form instead of a column list and VALUES.
            string sqlinsert = "INSERT INTO presentacioneshasproductos SET presentacionescodigo =@prescodigo, ";
            sqlinsert += "productoscodigo =@prodcodigo, rendimiento =@rendimiento";
            string sqlupdate = "UPDATE presentacioneshasproductos SET rendimiento =@rendimiento ";
            sqlupdate += "WHERE productoscodigo =@prodcodigo AND presentacionescodigo =@prescodigo";
            try
            {
                // Updates run before inserts. No transaction wraps the two loops, so if one
                // statement throws partway, the rows already written stay in place and the client
                // still receives "1".
                conexion.conectar();
                //===============Updates Producto
                if (listapresent != null)
                {
                    foreach (PresentacionesModels p in listapresent)
                    {
                        // A new command for each item. An item whose codigo has no existing link
                        // for this product matches no row and raises no error.
                        MySqlCommand cmd = new MySqlCommand(sqlupdate, conexion.con);
                        cmd.Parameters.AddWithValue("@rendimiento", p.rendimiento);
                        cmd.Parameters.AddWithValue("@prodcodigo", codprod);
                        cmd.Parameters.AddWithValue("@prescodigo", p.codigo);
                        cmd.ExecuteNonQuery();
                    }
                }
                // Either list may be null when the client sends nothing for it. Both null simply
                // answers "0" after connecting and closing.
                if (nuevaspresent != null)
                {
                    //===============Inserts Producto
                    foreach (PresentacionesModels p in nuevaspresent)
                    {
                        // The product code comes from the session, not from the item, so every new
                        // link attaches to the product last loaded by
                        // Cargar_Presentaciones_Producto.
                        MySqlCommand cmd = new MySqlCommand(sqlinsert, conexion.con);
                        cmd.Parameters.AddWithValue("@prescodigo", p.codigo);
                        cmd.Parameters.AddWithValue("@prodcodigo", codprod);
                        cmd.Parameters.AddWithValue("@rendimiento", p.rendimiento);
                        cmd.ExecuteNonQuery();
                    }
                }
                return Json("0", JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception e)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Returns, in one JSON object, the presentations already linked to a product plus the
        /// whole presentation catalogue. It also remembers the product in Session["codigoproducto"]
        /// for Guardar_Presentaciones_Prod. No login check is made, and any exception answers the
        /// string "1" instead of the object.
        /// </summary>
        public ActionResult Cargar_Presentaciones_Producto(string codigo)
        {
            //Session
            Session["codigoproducto"] = codigo;
            //Variables
            List<PresentacionesModels> presentaciones = new List<PresentacionesModels>();
            List<PresentacionesModels> presentacionesdisponibles = new List<PresentacionesModels>();
            // IFNULL turns a missing rendimiento into 0.0, so reader.GetDouble(2) below always
            // gets a number rather than a database NULL.
            string sqlprescargadas = "SELECT p.codigo, p.nombre, IFNULL(prs.rendimiento, 0.0) FROM presentacioneshasproductos prs ";
            sqlprescargadas += "INNER JOIN presentaciones p ON prs.presentacionescodigo = p.codigo ";
            sqlprescargadas += "WHERE productoscodigo =@codigoproducto";
            string sqlpresdisponibles = "SELECT codigo, nombre FROM presentaciones";
            try
            {
                //****************************************************************
                //PRESENTACIONES PRODUCTO
                //Ejecuta la query
                conexion.conectar();
                MySqlCommand cmd = new MySqlCommand(sqlprescargadas, conexion.con);
                cmd.Parameters.AddWithValue("@codigoproducto", codigo);
                MySqlDataReader reader = cmd.ExecuteReader();
                //Captura Rendimiento "0.01"
                int alertarendimiento = 0;
                // HasRows only guards the loop; with no linked presentations, the Presentaciones
                // list goes back empty and Alerta stays 0.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        //Captura si el rendimiento del producto es "0.01"
                        if (reader.GetDouble(2) == 0.01)
                        {
                            // Alerta becomes 1 when at least one link has a yield exactly equal to
                            // the double 0.01. A stored 0.0, a NULL turned into 0.0, or any other
                            // value leaves it at 0.
                            alertarendimiento = 1;
                        }
                        //Muestra la lista de Producto
                        presentaciones.Add(new PresentacionesModels
                        {
                            codigo = reader[0].ToString(),
                            nombre = reader.GetString(1),
                            rendimiento = reader.GetDouble(2)
                        });
                    }
                }
                // A MySQL connection allows one open data reader at a time, and reader is not
                // closed explicitly, so the cerrar/conectar pair sits between the first and second
                // query.
                conexion.cerrar();
                //*****************************************************************
                //TODAS LAS PRESENTACIONES
                //*****************************************************************
                //Ejecuta la query
                conexion.conectar();
                // The catalogue query has no filter, so presentations already linked to the
                // product are listed here too.
                MySqlCommand cmd2 = new MySqlCommand(sqlpresdisponibles, conexion.con);
                MySqlDataReader reader2 = cmd2.ExecuteReader();
                if (reader2.HasRows)
                {
                    while (reader2.Read())
                    {
                        presentacionesdisponibles.Add(new PresentacionesModels
                        {
                            codigo = reader2[0].ToString(),
                            nombre = reader2.GetString(1)
                        });
                    }
                }
                conexion.cerrar();
                // The object carries Presentaciones (codigo, nombre, rendimiento),
                // Presentacionesdisponibles (codigo, nombre only) and Alerta as the int 0 or 1.
                return Json(new { Presentaciones = presentaciones, Presentacionesdisponibles = presentacionesdisponibles, Alerta = alertarendimiento }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception e)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
        }


        /* PRESENTACION DEL PRODUCTO*/
        public ActionResult Ingreso_Presentaciones()
        {
            // With no logged-in user, the session is abandoned and emptied, the
            // forms-authentication ticket is removed, and an empty ASP.NET_SessionId cookie
            // overwrites the browser's one before redirecting to Home/Login. The same block guards
            // the other full-page actions below.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }           
            return View();
        }

        /// <summary>
        /// Lists every presentation for a partial view. If the query or the row mapping throws, the
        /// exception message is returned as JSON in place of the view.
        /// </summary>
        public ActionResult partialListadoPresentaciones()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            List<PresentacionesModels> lista = new List<PresentacionesModels>();
            DataTable dt = new DataTable();
            int proceso = 0;
            string error = "";
            try
            {
                string SQL = "select ";
                SQL += "presentaciones.codigo,";
                SQL += "presentaciones.nombre ";
                SQL += "FROM presentaciones ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                // A data adapter opens a closed connection by itself for Fill and closes it again
                // afterwards, so calling cerrar before Fill still lets the query run. Many actions
                // below use the same order.
                conexion.cerrar();
                da.Fill(dt);
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new PresentacionesModels
                    {
                        codigo = row[0].ToString(),
                        nombre = row[1].ToString()
                    });
                }
                // proceso turns 1 only after every row has been mapped, so a failure on any row
                // sends the error text instead of a partial list.
                proceso = 1;
            }
            catch (Exception ex)
            {
                proceso = -1;
                error = ex.Message.ToString();
            }

            if (proceso == 1)
            {
                return View(lista);
            }
            else
            {
                return Json(error, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Inserts a presentation with the posted nombre and answers 1 when the statement runs, -1
        /// when it throws or no user is logged in.
        /// </summary>
        public ActionResult GuardarPresentacion(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                string nombre = form_["nombre"];

                conexion.conectar();
                string SQL = "";
                SQL = SQL + "INSERT presentaciones SET nombre = @nombre";
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@nombre", nombre);
                // ExecuteScalar runs the INSERT just as ExecuteNonQuery would. An INSERT returns
                // no result set, so the value it returns is null and is ignored.
                cmd.ExecuteScalar();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception)
            {
                proceso = -1;
                return Json(proceso);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Renames the presentation whose codigo is posted. A codigo matching no row still answers
        /// 1, because the affected count is not read.
        /// </summary>
        public ActionResult ModificarPresentacion(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string nombre = form_["nombre"];

                conexion.conectar();
                string SQL = "UPDATE presentaciones SET nombre = @nombre WHERE codigo = @codigo";                
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@nombre", nombre);
                cmd.Parameters.AddWithValue("@codigo", codigo);
                cmd.ExecuteScalar();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception)
            {
                proceso = -1;
                return Json(proceso);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Deletes a presentation by codigo. ifexiste is set to 2, so the delete branch is the one
        /// taken. The 2 and -1 codes follow the same scheme as EliminarInsumo, where a usage check
        /// feeds ifexiste. Exceptions come back as their message text, not as a number.
        /// </summary>
        public ActionResult EliminarPresentacion(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            try
            {
                string codigo = form_["codigo"];
                int ifexiste = 2;
                if (ifexiste == 1) //INUTILIZADO(validar foreignkey)
                {
                    proceso = 2;
                }
                else if (ifexiste == -1)
                {
                    proceso = -1;
                }
                else //ELIMINAR
                {
                    // Only the presentaciones row is removed here; EliminarProducto is the action
                    // that clears rows in presentacioneshasproductos, and it does so per product.
                    conexion.conectar();
                    string SQL = "DELETE FROM presentaciones WHERE codigo =@codigo";
                    MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                    cmd.Parameters.AddWithValue("@codigo", codigo);
                    cmd.ExecuteScalar();
                    proceso = 1;
                    conexion.cerrar();
                }
                
                // proceso is 1 after the delete; a codigo that matched nothing gives 1 as well.
                return Json(proceso);

            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
        }

        //PRECIOS
        public ActionResult Lista_de_PreciosRestaurant()
        {
            // Only the login check and the view; no price data is loaded by this action.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Page action for the general price list. It runs the same login check as the restaurant
        /// one and loads no data.
        /// </summary>
        public ActionResult Lista_de_Precios()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Page action for the seller price list. It has the same guard and also loads no data.
        /// </summary>
        public ActionResult Lista_de_Precios_Vendedor()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Lists codigo, name, unit, list price and cost for one insumo. insumo must parse as an
        /// int; any other text, or null, leaves the table empty, and an empty list is rendered.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadePreciosVendedor(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                // These POST-only partial actions clear the session the same way but answer -1 as
                // JSON instead of redirecting.
                return Json(-1);
            }
            List<ProductosModels> lista = new List<ProductosModels>();
            string SQL = "";
            int n;
            DataTable dt = new DataTable();
            if (int.TryParse(insumo, out n))
            {
                SQL += " SELECT productos.codigo,";
                SQL += " productos.nombre,";
                SQL += " productos.unidad, ";
                SQL += " productos.precio,";
                SQL += " productos.costo ";
                SQL += " from productos ";
                // "0" adds no WHERE clause at all, so every product is listed, including those
                // marked agotado or with precio 0. Any other number keeps only available, priced
                // products of that insumo.
                if (insumo != "0")
                {
                    SQL += " where productos.insumo=@insumo AND agotado=0 AND precio<>0";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                // @insumo is added even when the "0" branch left no placeholder in the SQL; the
                // query text then does not use it.
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                da.Fill(dt);
                conexion.cerrar();
            }

            foreach (DataRow row in dt.Rows)
            {
                lista.Add(new ProductosModels
                {
                    codigo = row[0].ToString(),
                    nombre = row[1].ToString(),
                    unidad = row[2].ToString(),
                    precio = Convert.ToDouble(row[3]),
                    costo = Convert.ToDouble(row[4])
                });
            }
            return View(lista);
        }

        /// <summary>
        /// Same shape as the seller list, but the model's precio is filled from preciorestaurant
        /// and only lista=1 products appear.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadePreciosRestaurant(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            List<ProductosModels> lista = new List<ProductosModels>();
            string SQL = "";
            int n;
            DataTable dt = new DataTable();
            if (int.TryParse(insumo, out n))
            {
                SQL += " SELECT productos.codigo,";
                SQL += " productos.nombre,";
                SQL += " productos.unidad, ";
                SQL += " productos.preciorestaurant,";
                SQL += " productos.costo ";
                SQL += " from productos ";
                if (insumo != "0")
                {
                    SQL += " where productos.insumo=@insumo AND agotado=0 AND precio<>0 AND lista=1";
                }
                else
                {
                    // Here "0" still filters: every insumo's lista=1 products that are available
                    // and have a non-zero precio, not preciorestaurant.
                    SQL += " where agotado=0 AND precio<>0 AND lista=1";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                da.Fill(dt);                
                conexion.cerrar();
            }

            foreach (DataRow row in dt.Rows)
            {
                lista.Add(new ProductosModels
                {
                    codigo = row[0].ToString(),
                    nombre = row[1].ToString(),
                    unidad = row[2].ToString(),
                    precio = Convert.ToDouble(row[3]),
                    costo = Convert.ToDouble(row[4])
                });
            }
            return View(lista);
        }

        /// <summary>
        /// General price list. The CASE replaces precio with the offer price while an offer is
        /// active, that is, oferta=1 and venceoferta not earlier than NOW().
        /// </summary>
        [HttpPost]
        public ActionResult partialListadePrecios(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            List<ProductosModels> lista = new List<ProductosModels>();
            string SQL = "";
            int n;
            DataTable dt = new DataTable();
            if (int.TryParse(insumo, out n))
            {
                SQL += " SELECT productos.codigo,";
                SQL += " productos.nombre,";
                SQL += " productos.unidad, ";
                SQL += " CASE ";
                // tipooferta 1 treats preciooferta as a percentage: precio minus that share,
                // rounded half up by FLOOR(x + 0.5). Example: precio 9990 and preciooferta 15 give
                // 9990 - 1498.5 = 8491.5, then FLOOR(8492.0) = 8492. Any other tipooferta uses
                // preciooferta itself as the price.
                SQL += " WHEN productos.oferta=1 AND productos.venceoferta >= NOW() THEN IF(productos.tipooferta=1, FLOOR(productos.precio - productos.precio * productos.preciooferta / 100 + 0.5), productos.preciooferta) ";
                SQL += " ELSE productos.precio ";  
                SQL += " END ";
                SQL += " AS precio,";
                SQL += " productos.costo ";
                SQL += " from productos ";
                // As in the seller list, "0" adds no WHERE clause, so the lista=0, agotado and
                // precio filters do not apply then either.
                if (insumo != "0")
                {
                    SQL += " where productos.insumo=@insumo AND agotado=0 AND precio<>0 and lista=0";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                da.Fill(dt);
                conexion.cerrar();
            }

            foreach (DataRow row in dt.Rows)
            {
                lista.Add(new ProductosModels
                {
                    codigo = row[0].ToString(),
                    nombre = row[1].ToString(),
                    unidad = row[2].ToString(),
                    precio = Convert.ToDouble(row[3]),
                    costo = Convert.ToDouble(row[4])
                });
            }
            return View(lista);
        }
        

        /// <summary>
        /// Writes preciorestaurant and costo for one product. The posted strings are passed as
        /// parameters and left to MySQL to convert, so a value the column rejects makes the update
        /// throw and the action answer -1.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarPrecioRestaurant(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string precio = form_["precio"];
                string costo = form_["costo"];
                conexion.conectar();
                // costo is shared with GuardarPrecio: saving from either list overwrites the same
                // productos.costo column.
                string SQL = "UPDATE productos SET preciorestaurant = @precio, costo = @costo WHERE codigo = @codigo";
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@precio", precio);
                cmd.Parameters.AddWithValue("@costo", costo);
                cmd.Parameters.AddWithValue("@codigo", codigo);
                cmd.ExecuteScalar();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception)
            {
                proceso = -1;
                return Json(proceso);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Writes the list price (precio) and costo for one product. Apart from the column it
        /// updates, it works like GuardarPrecioRestaurant.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarPrecio(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string precio = form_["precio"];
                string costo = form_["costo"];
                conexion.conectar();
                string SQL = "UPDATE productos SET precio = @precio, costo = @costo WHERE codigo = @codigo";
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@precio", precio);
                cmd.Parameters.AddWithValue("@costo", costo);
                cmd.Parameters.AddWithValue("@codigo", codigo);
                cmd.ExecuteScalar();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception)
            {
                proceso = -1;
                return Json(proceso);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        //PRODUCTOS
        public ActionResult Ingreso_Productos()
        {
            // Page action for the product screen, guarded like the other pages.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Lists full product rows with their insumo name. insumo "0" or empty lists every product;
        /// any other value keeps only that insumo.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadoProductos(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            List<ProductosModels> lista = new List<ProductosModels>();
            DataTable dt = new DataTable();
            int proceso = 0;
            string error = "";
            try
            {
                string SQL = "";                
                if (insumo == "0" || insumo == "")
                {
                    SQL = "select ";
                    SQL += "productos.codigo,";
                    SQL += "productos.nombre,";
                    SQL += "productos.unidad,";
                    SQL += "productos.precio,";
                    SQL += "productos.insumo,";
                    SQL += "insumos.nombre AS nombreinsumo,";
                    SQL += "productos.presentacion, ";
                    SQL += "productos.lista,";
                    SQL += "productos.preciorestaurant,";
                    SQL += "productos.familia,";
                    SQL += "productos.pesogrs,";
                    SQL += "productos.observaciones,";
                    SQL += "productos.preciorestaurant,";
                    SQL += "productos.indcabezaesquelon";
                    // LEFT JOIN keeps products whose insumo has no match in insumos; their
                    // nombreinsumo is a database NULL, and ToString turns it into an empty string.
                    SQL += " FROM productos LEFT JOIN insumos ON insumos.codigo=productos.insumo";
                }
                else
                {
                    SQL = "select ";
                    SQL += "productos.codigo,";
                    SQL += "productos.nombre,";
                    SQL += "productos.unidad,";
                    SQL += "productos.precio,";
                    SQL += "productos.insumo,";
                    SQL += "insumos.nombre AS nombreinsumo,";
                    SQL += "productos.presentacion,";
                    SQL += "productos.lista,";
                    SQL += "productos.preciorestaurant,";
                    SQL += "productos.familia,";
                    SQL += "productos.pesogrs,";
                    SQL += "productos.observaciones,";
                    SQL += "productos.preciorestaurant,";
                    SQL += "productos.indcabezaesquelon";
                    SQL += " FROM productos LEFT JOIN insumos ON insumos.codigo=productos.insumo where productos.insumo=@insumo";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                // Fill later opens and closes the connection itself, which is why cerrar can come
                // first.
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                conexion.cerrar();
                da.Fill(dt);
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new ProductosModels
                    {
                        codigo = row[0].ToString(),
                        nombre = row[1].ToString(),
                        unidad = row[2].ToString(),
                        precio = Convert.ToDouble(row[3]),
                        insumo = row[4].ToString(),
                        nombreinsumo = row[5].ToString(),
                        presentacion = Convert.ToInt16(row[6]).ToString(),
                        lista = row[7].ToString(),
                        familia = row["familia"].ToString(),
                        pesogrs = row["pesogrs"].ToString(),
                        observaciones = row["observaciones"].ToString(),
                        preciorestaurant = Convert.ToDouble(row["preciorestaurant"]),
                        indcabezaesquelon = Convert.ToInt16(row["indcabezaesquelon"])
                    });
                }
                proceso = 1;
            }
            catch (Exception e)
            {
                proceso = -1;
                error = e.Message.ToString();
            }

            if (proceso == 1)
            {
                return View(lista);
            }
            else
            {
                return Json(error);
            }
        }

        /// <summary>
        /// Inserts a new product from the posted form. The answer is an object {proceso, mensaje}:
        /// proceso "1" after the insert, or "-1" with the exception text in mensaje when anything
        /// throws.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarProducto(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            //Variable que en conjunto con la tupla, son retornadas a el susseccfull cuando se agrego con exito
            string resultadoexitoso = "0";
            // mensaje is overwritten only in the catch, so callers judge the outcome by proceso.
            string resultadoerror = "NO SE AGREGO, PORQUE YA EXISTE";

            try
            {         
                conexion.conectar();                
                string codigo = form_["codigo"];
                string nombre = form_["nombre"];
                string unidad = form_["unidad"];
                string insumo = form_["insumo"];
                string presentacion = form_["presentacion"];      
                string lista = form_["restaurant"];
                // Dots are removed so a restaurant price typed with thousand separators is stored
                // whole, for example "12.500" becomes "12500". If the field is missing, Replace is
                // called on null and throws, which lands in the catch.
                string precio_restaurant = form_["precio_restaurant"].Replace(".", "");
                string familia = form_["familia"];
                string nombre_familia = form_["nombre_familia"];
                // The list price comes from the precioventa field and is passed on as typed;
                // ModificarProducto, by contrast, turns a decimal comma into a dot.
                string precio = form_["precioventa"];
                string ninsumo = form_["nombre_insumo"];
                string pesogrs = form_["pesogrs"];
                string indcabezaesquelon = form_["indcabezaesquelon"];
                string observacion = form_["observaciones"];
                string SQL = "INSERT productos ";
                SQL += "SET codigo = @codigo";
                SQL += ",nombre = @nombre";
                SQL += ",familia = @familia";
                SQL += ",nfamilia = @nfamilia";
                SQL += ",unidad = @unidad";
                SQL += ",insumo = @insumo";
                SQL += ",precio = @precio";
                SQL += ",ninsumo = @ninsumo";
                SQL += ",pesogrs = @pesogrs";
                SQL += ",observaciones = @observaciones";
                SQL += ",presentacion =@presentacion";
                SQL += ",indcabezaesquelon =@indcabezaesquelon";
                SQL += ",ultmodificacion =@ultmodificacion";
                SQL += ",lista =@lista";
                SQL += ",preciorestaurant =@preciorestaurant";

                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                // Parameters are bound by name, so the Add calls need not follow the order of the
                // SET list; @preciorestaurant comes before @lista here while the SQL has them the
                // other way round.
                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo));
                cmd.Parameters.Add(new MySqlParameter("@nombre", nombre));
                cmd.Parameters.Add(new MySqlParameter("@familia", familia));
                cmd.Parameters.Add(new MySqlParameter("@nfamilia", nombre_familia));
                cmd.Parameters.Add(new MySqlParameter("@unidad", unidad));
                cmd.Parameters.Add(new MySqlParameter("@insumo", insumo));
                cmd.Parameters.Add(new MySqlParameter("@precio", precio));
                cmd.Parameters.Add(new MySqlParameter("@ninsumo", ninsumo));
                cmd.Parameters.Add(new MySqlParameter("@pesogrs", pesogrs));
                cmd.Parameters.Add(new MySqlParameter("@observaciones", observacion));
                cmd.Parameters.Add(new MySqlParameter("@presentacion", presentacion));
                cmd.Parameters.Add(new MySqlParameter("@indcabezaesquelon", indcabezaesquelon));
                // ultmodificacion takes the web server's local clock at the moment of insert.
                cmd.Parameters.Add(new MySqlParameter("@ultmodificacion", DateTime.Now));
                cmd.Parameters.Add(new MySqlParameter("@preciorestaurant", precio_restaurant));
                cmd.Parameters.Add(new MySqlParameter("@lista", lista));

                cmd.ExecuteNonQuery();
                resultadoexitoso = "1";
                // Success returns proceso "1" together with whatever mensaje holds at that point.
                return Json(new {proceso= resultadoexitoso, mensaje= resultadoerror });
            }
            catch (Exception e)
            {
                resultadoerror = e.Message;
                resultadoexitoso = "-1";
                return Json(new { proceso = resultadoexitoso, mensaje = resultadoerror });
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Overwrites every editable column of the product whose codigo is posted. codigo is set to
        /// itself, so the row keeps its key. Answers 1 or -1, and a codigo with no matching row
        /// still gives 1.
        /// </summary>
        [HttpPost]
        public ActionResult ModificarProducto(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string nombre = form_["nombre"];
                string unidad = form_["unidad"];
                string insumo = form_["insumo"];
                string precio = form_["precioventa"];
                string lista = form_["restaurant"];
                string presentacion = form_["presentacion"];
                // Dots are removed as in GuardarProducto, so "12.500" is stored as "12500".
                string precio_restaurant = form_["precio_restaurant"].Replace(".","");
                string familia = form_["familia"];
                string nombre_familia = form_["nombre_familia"];
                // A decimal comma becomes a dot, for example "1234,5" is sent as "1234.5"; this is
                // the value bound to @precio below.
                string precioventa = form_["precioventa"].Replace(",",".");
                string ninsumo = form_["nombre_insumo"];
                string pesogrs = form_["pesogrs"];
                string indcabezaesquelon = form_["indcabezaesquelon"];
                string observacion = form_["observaciones"];
                conexion.conectar();
                string SQL = "UPDATE productos ";
                SQL += "SET codigo = @codigo";
                SQL += ",nombre = @nombre";
                SQL += ",familia = @familia";
                SQL += ",nfamilia = @nfamilia";
                SQL += ",unidad = @unidad";
                SQL += ",insumo = @insumo";
                SQL += ",precio = @precio";
                SQL += ",ninsumo = @ninsumo";
                SQL += ",pesogrs = @pesogrs";
                SQL += ",observaciones = @observaciones";
                SQL += ",presentacion =@presentacion";
                SQL += ",indcabezaesquelon =@indcabezaesquelon";
                SQL += ",ultmodificacion =@ultmodificacion";
                SQL += ",preciorestaurant =@preciorestaurant";
                SQL += ",lista =@lista";
                // The same @codigo feeds both the SET and the WHERE, so the product cannot be
                // given a new code through this action.
                SQL += " WHERE codigo = @codigo";

                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo));
                cmd.Parameters.Add(new MySqlParameter("@nombre", nombre));
                cmd.Parameters.Add(new MySqlParameter("@familia", familia));
                cmd.Parameters.Add(new MySqlParameter("@nfamilia", nombre_familia));
                cmd.Parameters.Add(new MySqlParameter("@unidad", unidad));
                cmd.Parameters.Add(new MySqlParameter("@insumo", insumo));
                cmd.Parameters.Add(new MySqlParameter("@precio", precioventa));
                cmd.Parameters.Add(new MySqlParameter("@ninsumo", ninsumo));
                cmd.Parameters.Add(new MySqlParameter("@pesogrs", pesogrs));
                cmd.Parameters.Add(new MySqlParameter("@observaciones", observacion));
                cmd.Parameters.Add(new MySqlParameter("@presentacion", presentacion));
                cmd.Parameters.Add(new MySqlParameter("@indcabezaesquelon", indcabezaesquelon));
                cmd.Parameters.Add(new MySqlParameter("@ultmodificacion", DateTime.Now));
                cmd.Parameters.Add(new MySqlParameter("@preciorestaurant", precio_restaurant));
                cmd.Parameters.Add(new MySqlParameter("@lista", lista));

                // ultmodificacion is refreshed on every save, even when no other field changed.
                cmd.ExecuteNonQuery();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception e)
            {
                proceso = -1;
                return Json(proceso);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Deletes a product together with its presentation links and answers 1, or the exception
        /// text on failure.
        /// </summary>
        [HttpPost]
        public ActionResult EliminarProducto(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            try
            {
                string codigo = form_["codigo"];                
                // ifexiste is set to 2, so the delete branch runs; 2 and -1 keep the same meaning
                // they have in EliminarInsumo.
                int ifexiste = 2;
                if (ifexiste == 1) //INUTILIZADO(validar foreignkey)
                {
                    proceso = 2;
                }
                else if (ifexiste == -1)//ERROR
                {
                    proceso = -1;
                }
                else //ELIMINAR
                {
                    // Links go first so no row in presentacioneshasproductos is left naming the
                    // deleted product. The two deletes run as separate statements with no
                    // transaction, so if the second throws, the links are already gone and the
                    // client gets the exception text.
                    conexion.conectar();
                    //BORRA PRESENTACIONES
                    string SQL = "DELETE FROM presentacioneshasproductos WHERE productoscodigo =@codigo";
                    MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                    cmd.Parameters.AddWithValue("@codigo", codigo);
                    cmd.ExecuteScalar();
                    proceso = 1;
                    conexion.cerrar();
                    //BORRA PRODUCTOS
                    conexion.conectar();
                    SQL = "DELETE FROM productos WHERE codigo =@codigo";
                    MySqlCommand cmd2 = new MySqlCommand(SQL, conexion.con);
                    cmd2.Parameters.AddWithValue("@codigo", codigo);
                    cmd2.ExecuteScalar();
                    proceso = 1;
                    conexion.cerrar();
                }                
                return Json(proceso);
            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
        }
        /// <summary>
        /// Reports whether any pedidosd line with tipomov 'P' uses this presentation code: 1 if one
        /// exists, 0 if none, -1 if the query throws.
        /// </summary>
        public int VerificaDatosRelacionPresentacion(string codigo)
        {
            int proceso = 0;
            int conteo = 0;
            DataTable dt = new DataTable();
            try
            {
                //Pregunta si tiene datos relacionados con otras tablas (ya que se necesita para saber si se eliminará o no)
                string SQL = "SELECT registro FROM pedidosd WHERE presentacion = @codigo AND tipomov='P' LIMIT 1 ";
                // LIMIT 1 caps the read at one row because only existence matters, so conteo is 0
                // or 1.
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                conexion.cerrar();
                da.Fill(dt);
                conteo = dt.Rows.Count;
                if (conteo > 0)
                {
                    proceso = 1;
                }
            }
            catch (Exception)
            {
                proceso = -1;
            }
            return proceso;
        }

        /// <summary>
        /// Same check as above, matching pedidosd.codigo against a product code instead of the
        /// presentacion column.
        /// </summary>
        public int VerificaDatosRelacionProducto(string codigo)
        {
            int proceso = 0;
            int conteo = 0;
            DataTable dt = new DataTable();
            try
            {
                //Pregunta si tiene datos relacionados a Pedidos
                string SQL = "SELECT registro FROM pedidosd WHERE (codigo = @codigo AND tipomov='P') LIMIT 1 ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                conexion.cerrar();
                da.Fill(dt);
                conteo = dt.Rows.Count;
                if (conteo > 0)
                {
                    proceso = 1;
                }
            }
            catch (Exception)
            {
                proceso = -1;
            }
            return proceso;
        }

        /// <summary>
        /// Answers 2 when a product with the posted codigo exists and 1 when it does not. No login
        /// check is made.
        /// </summary>
        public ActionResult codigo_existe_producto(FormCollection form_) {
            string codigo = form_["codigo"];
            bool existe = false;
            int ok= 2;
            existe = VerificaExistenciaCodigoProducto(codigo);
            if (existe) {
                ok = 2;
            }
            else {
                // VerificaExistenciaCodigoProducto returns false when its query throws, so a
                // database error also answers 1.
                ok = 1;
            }
            return Json(ok);
        }

        /// <summary>
        /// Returns true only when the SELECT finds at least one productos row with that codigo; an
        /// empty result and any exception both give false.
        /// </summary>
        public bool VerificaExistenciaCodigoProducto(string codigo)
        {
            bool reply = false;
            int conteo = 0;
            DataTable dt = new DataTable();
            try
            {
                string SQL = "SELECT codigo FROM productos " +
                    " WHERE (codigo= @codigo) ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                conexion.cerrar();
                da.Fill(dt);
                conteo = dt.Rows.Count;
                if (conteo > 0)
                {
                    reply = true;
                }
            }
            catch (Exception)
            {
                reply = false;
            }
            return reply;
        }

        #region INSUMO

        /// <summary>
        /// Supplies insumos for a search box. An empty nombre_insumo returns every insumo; other
        /// text matches names containing it, for example "sal" becomes the pattern "%sal%". A % or
        /// _ typed by the user acts as a LIKE wildcard.
        /// </summary>
        public JsonResult GetInsumo(string nombre_insumo)
        {
            List<InsumosModels> lista = new List<InsumosModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                // Only the empty string takes this branch. A null nombre_insumo goes to the LIKE
                // branch, where "%" + null + "%" is "%%" and matches every non-null name.
                if (nombre_insumo == "")
                {
                    SQL = "SELECT codigo,nombre FROM insumos";
                    conexion.conectar();
                    MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                    conexion.cerrar();
                    da.Fill(dt);
                }
                else
                {
                    SQL = "SELECT codigo,nombre FROM insumos WHERE nombre LIKE @nombre";
                    conexion.conectar();
                    MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                    da.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_insumo + "%");
                    conexion.cerrar();
                    da.Fill(dt);
                }
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new InsumosModels
                    {
                        codigo = row[0].ToString(),
                        nombre = row[1].ToString()
                    });
                }
            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            // Exceptions are caught and only stored in a local, so on any error the caller gets
            // whatever rows were mapped, usually an empty list.
            return Json(lista, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Every insumo without filtering. On error the list goes back empty, as in GetInsumo.
        /// </summary>
        public JsonResult GetInsumoProd()
        {
            List<InsumosModels> lista = new List<InsumosModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT codigo,nombre FROM insumos";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                conexion.cerrar();
                da.Fill(dt);
                
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new InsumosModels
                    {
                        codigo = row[0].ToString(),
                        nombre = row[1].ToString()
                    });
                }
            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            return Json(lista, JsonRequestBehavior.AllowGet);
        }




        /// <summary>
        /// Inserts an insumo by name. Answers 1, -1 without a login, or the exception message as a
        /// JSON string.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarInsumo(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                conexion.conectar();
                string nombre = form_["nombre"];
                string SQL = "INSERT INTO insumos (nombre) VALUES(@nombre)";
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@nombre", nombre);
                cmd.ExecuteScalar();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Renames an insumo by codigo and answers as GuardarInsumo does. A codigo with no row
        /// still gives 1.
        /// </summary>
        [HttpPost]
        public ActionResult ModificarInsumo(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            DataTable dt = new DataTable();
            try
            {
                conexion.conectar();
                string nombre = form_["nombre"];
                string codigo = form_["codigo"];
                string SQL = "UPDATE insumos SET nombre = @nombre WHERE codigo = @codigo";
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@nombre", nombre);
                cmd.Parameters.AddWithValue("@codigo", codigo);
                cmd.ExecuteScalar();
                proceso = 1;
                return Json(proceso);
            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Deletes an insumo only when no product refers to it. A check result of 1 becomes proceso
        /// 2 and nothing is deleted, -1 becomes -1, and only 0 leads to the DELETE and proceso 1.
        /// </summary>
        [HttpPost]
        public ActionResult EliminarInsumo(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int proceso = 0;
            try
            {
                string codigo = form_["codigo"];
                // The check closes the connection in its own finally, so the delete branch below
                // opens it again before running its command.
                int ifexiste = VerificaDatosRelacionInsumo(codigo);
                if (ifexiste == 1) //INUTILIZADO
                {
                    proceso = 2;
                }
                else if (ifexiste == -1)//ERROR
                {
                    proceso = -1;
                }
                else //ELIMINAR
                {
                    string SQL = "DELETE FROM insumos WHERE codigo =@codigo";
                    conexion.conectar();
                    MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                    cmd.Parameters.AddWithValue("@codigo", codigo);
                    cmd.ExecuteScalar();
                    conexion.cerrar();
                    proceso = 1;
                }
                return Json(proceso);

            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
        }

        /// <summary>
        /// Returns 1 when at least one product has this insumo, 0 when none do, and -1 when the
        /// query throws. Unlike the pedidosd checks, it keeps the connection open through Fill and
        /// closes it in finally. Without a LIMIT, every matching product code is read just to count
        /// them.
        /// </summary>
        public int VerificaDatosRelacionInsumo(string codigo)
        {
            int proceso = 0;
            int conteo = 0;
            DataTable dt = new DataTable();
            try
            {
                string SQL = "SELECT codigo FROM productos WHERE (insumo = @codigo) ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                da.Fill(dt);
                conteo = dt.Rows.Count;
                if (conteo > 0)
                {
                    proceso = 1;
                }

            }
            catch (Exception)
            {
                proceso = -1;
            }
            finally
            {
                conexion.cerrar();
            }
            return proceso;
        }
        #endregion


        #region UNIDADES
        /// <summary>
        /// Returns every unit name from unidades; on error the list goes back empty.
        /// </summary>
        public JsonResult GetUnidades()
        {
            List<UnidadesModels> lista = new List<UnidadesModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT nombre FROM unidades";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                conexion.cerrar();
                da.Fill(dt);
                
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new UnidadesModels
                    {
                        nombre = row[0].ToString()
                    });
                }
            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            return Json(lista, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region PRESENTACION
        /// <summary>
        /// Presentations linked to one product, read with a data reader. If an exception occurs
        /// during the loop, the rows gathered so far are returned, and the connection is only
        /// closed on the success path.
        /// </summary>
        public JsonResult GetPresentacionesCodPres(string codigoproducto)
        {
            List<PresentacionesModels> lista = new List<PresentacionesModels>();
            DataTable dt = new DataTable();
            string SQL = "";
            try
            {
                conexion.conectar();
                SQL = "";
                SQL += "SELECT pr.codigo, pr.nombre FROM presentacioneshasproductos prs ";
                SQL += "INNER JOIN presentaciones pr ";
                SQL += "ON prs.presentacionescodigo = pr.codigo ";
                SQL += "WHERE productoscodigo =@codigoproducto";
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.AddWithValue("@codigoproducto", codigoproducto);
                MySqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        lista.Add(new PresentacionesModels
                        {
                            codigo = reader[0].ToString(),
                            nombre = reader.GetString(1)
                        });
                    }
                }
                conexion.cerrar();
            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            // Sent with AllowGet, so a plain GET from the browser receives the list.
            return Json(lista, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Only presentaciones with normeria=1, unlike partialListadoPresentaciones and
        /// Cargar_Presentaciones_Producto, which list them all.
        /// </summary>
        public JsonResult GetPresentaciones()
        {
            List<PresentacionesModels> lista = new List<PresentacionesModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT codigo,nombre FROM presentaciones WHERE normeria=1";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                conexion.cerrar();
                da.Fill(dt);
                
                foreach (DataRow row in dt.Rows)
                {
                    lista.Add(new PresentacionesModels
                    {
                        codigo = row[0].ToString(),
                        nombre = row[1].ToString()
                    });
                }
            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            return Json(lista, JsonRequestBehavior.AllowGet);
        }

        //EXCELES precios

        public ActionResult Excel_PreciosRestaurant()
        {

            // Builds the restaurant price-list workbook as a file under ~/Upload/Excel, reads it
            // back into memory, deletes it, and sends the bytes as a download.
            string rutaservidor = Server.MapPath("~/Upload/Excel/");
            string mensajeerror = "";

            try
            {
                int tamaño_letra = 10; //cuerpo excel

                if (rutaservidor.Contains("~"))
                {
                    rutaservidor = Server.MapPath(rutaservidor);
                }
                DateTime hoy = DateTime.Now;
                string fechahoy = hoy.ToString("dd-MM-yyyy");

                // The file name carries the day in dd-MM-yyyy form, and the same name is sent to
                // the browser as the download name.
                string nombrearchivo = "Lista de Precios-" + fechahoy + ".xlsx";
                string destino = rutaservidor + nombrearchivo;

                ClosedXML.Excel.XLWorkbook workbook;
                workbook = new XLWorkbook();
                // The single sheet is named "Libro"; everything below writes to it by row and
                // column number, starting at 1.
                IXLWorksheet worksheet = workbook.Worksheets.Add("Libro");

                worksheet.Cell(1, 2).Value = "LISTA DE PRECIOS RESTAURANT - " + fechahoy;
                worksheet.Cell(1, 2).Style.Font.FontSize = 14;
                worksheet.Cell(1, 2).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                worksheet.Cell(1, 2).Style.Font.Bold = true;
                // The title goes in B1, right-aligned, while D1:J1 is merged into one cell on the
                // same row.
                worksheet.Range("D1:J1").Row(1).Merge();

                //LOGO
                string rutalogoservidor = "~/images/ZenreRex.png";
                if (rutalogoservidor.Contains("~"))
                {
                    rutalogoservidor = Server.MapPath(rutalogoservidor);
                }
                // The logo is anchored at A1 and drawn at 65 by 65 pixels; rows 1 and 2 are then
                // set to 45 points high.
                var logoA1 = worksheet.AddPicture(rutalogoservidor).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                //dimenciones
                var rowUsed = worksheet.Rows("1");
                rowUsed.Height = 45;
                rowUsed = worksheet.Rows("2");
                rowUsed.Height = 45;

                // contador starts on the header row (3) and is incremented before each write, so
                // the first product lands on row 4. numerocampos 6 makes the j < 6 loops cover
                // columns 1 to 5, the five headers.
                int contador = 3; //inicio en primer
                int numerocampos = 6; //campos del excel.

                worksheet.Style.Font.SetFontName("Arial"); //tipo de letra general


                //CUERPO DEL EXCEL-------------------------------------------------------------------------
                //===fila 3
                //EncabezadoExcel
                worksheet.Cell(3, 1).Value = "Codigo";
                worksheet.Cell(3, 2).Value = "Nombre";
                worksheet.Cell(3, 3).Value = "Und";
                worksheet.Cell(3, 4).Value = "Precio";
                worksheet.Cell(3, 5).Value = "Costo";

                // Header cells get a 10-point font, wrapping and an orange fill; the next loop
                // adds centring, bold, black text and a thin outline.
                for (int j = 1; j < numerocampos; j++)
                {
                    worksheet.Cell(3, j).Style.Font.FontSize = tamaño_letra;
                    worksheet.Cell(3, j).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, j).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                }
                rowUsed = worksheet.Rows("3");
                rowUsed.Height = 33;
                for (int j = 1; j < numerocampos; j++)
                {
                    worksheet.Cell(3, j).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                    worksheet.Cell(3, j).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Center);
                    worksheet.Cell(3, j).Style.Font.Bold = true;
                    worksheet.Cell(3, j).Style.Font.FontColor = XLColor.Black;
                    worksheet.Cell(3, j).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                }

                //cuerpo del excel
                //Extrae la informacion de la base y la escribe
                DataTable dt2 = new DataTable();
                string consulta;


                consulta = "";

                consulta += " SELECT";
                consulta += " productos.codigo,";
                consulta += " productos.nombre,";
                consulta += " productos.unidad,";
                consulta += " productos.preciorestaurant,";
                consulta += " productos.costo";
                // Only lista=1 products that are available and have a non-zero precio, sorted by
                // codigo. The price column printed is preciorestaurant.
                consulta += " from productos WHERE productos.precio<>0 and productos.agotado=0 AND lista=1";
                consulta += " order by codigo";


                conexion.conectar();
                using (MySqlCommand command = new MySqlCommand(consulta, conexion.con))
                {
                    command.CommandType = CommandType.Text;

                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                    {
                        // Only the reader is used; the adapter wraps the same command but fills
                        // nothing.
                        using (MySqlDataReader dr = command.ExecuteReader())
                        {
                            //SE ASIGNAN LOS VALORES --------------------------------------------------------------- 
                            while (dr.Read())
                            {

                                // Every value, prices included, is written as the text that
                                // ToString returns.
                                string codigo = dr["codigo"].ToString();
                                string nombre = dr["nombre"].ToString();
                                string unidad = dr["unidad"].ToString();
                                string precio = dr["preciorestaurant"].ToString();
                                string costo = dr["costo"].ToString();
                                contador = contador + 1;

                                worksheet.Cell(contador, 1).Value = codigo;
                                worksheet.Cell(contador, 2).Value = nombre;
                                worksheet.Cell(contador, 3).Value = unidad;
                                worksheet.Cell(contador, 4).Value = precio;
                                worksheet.Cell(contador, 5).Value = costo;

                                // Columns 4 and 5 (price and cost) get the #,##0 pattern and right
                                // alignment.
                                for (int j = 4; j < 6; j++)
                                {
                                    worksheet.Cell(contador, j).Style.NumberFormat.Format = "#,##0";//centena de Miles
                                    worksheet.Cell(contador, j).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                                }
                            }
                        }
                    }
                    conexion.cerrar();
                }

                //dimenciones 
                worksheet.Columns().AdjustToContents();
                // AdjustToContents runs first, and the fixed widths set next override it for
                // columns A to E.
                worksheet.Columns("A").Width = 15.29;
                worksheet.Columns("B").Width = 60.29;
                worksheet.Columns("B").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                worksheet.Columns("C").Width = 15.29;
                worksheet.Columns("C").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                worksheet.Columns("D").Width = 15.29;
                worksheet.Columns("D").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                worksheet.Columns("E").Width = 15.29;
                worksheet.Columns("E").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;


                // The workbook is saved to disk, read back into memory and deleted before the
                // response, so the file does not remain in the folder.
                workbook.SaveAs(destino);

                byte[] fileBytes = System.IO.File.ReadAllBytes(destino);
                System.IO.File.Delete(destino);
                return File(fileBytes, "application/octet-stream", nombrearchivo);



            }
            catch (Exception e)
            {
                // On any failure the message is written to a file named wow_error in the same
                // folder, and null is returned; MVC turns a null action result into an empty
                // response.
                mensajeerror = e.Message;
                System.IO.File.WriteAllText(rutaservidor + "wow_error", mensajeerror);
                return null;
            }
        }


        //excel precios sin ordenador
        public ActionResult Excel_Precios()
        {

            // Same layout and flow as Excel_PreciosRestaurant, for lista=0 products, with active
            // offers applied to the price column.
            string rutaservidor = Server.MapPath("~/Upload/Excel/");
            string mensajeerror = "";

            try
            {
                int tamaño_letra = 10; //cuerpo excel

                if (rutaservidor.Contains("~"))
                {
                    rutaservidor = Server.MapPath(rutaservidor);
                }
                DateTime hoy = DateTime.Now;
                string fechahoy = hoy.ToString("dd-MM-yyyy");

                string nombrearchivo = "Lista de Precios-" + fechahoy + ".xlsx";
                string destino = rutaservidor + nombrearchivo;

                ClosedXML.Excel.XLWorkbook workbook;
                workbook = new XLWorkbook();
                IXLWorksheet worksheet = workbook.Worksheets.Add("Libro");

                worksheet.Cell(1, 2).Value = "LISTA DE PRECIOS - " + fechahoy;
                worksheet.Cell(1, 2).Style.Font.FontSize = 14;
                worksheet.Cell(1, 2).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                worksheet.Cell(1, 2).Style.Font.Bold = true;
                worksheet.Range("D1:J1").Row(1).Merge();

                //LOGO
                string rutalogoservidor = "~/images/ZenreRex.png";
                if (rutalogoservidor.Contains("~"))
                {
                    rutalogoservidor = Server.MapPath(rutalogoservidor);
                }
                var logoA1 = worksheet.AddPicture(rutalogoservidor).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                //dimenciones
                var rowUsed = worksheet.Rows("1");
                rowUsed.Height = 45;
                rowUsed = worksheet.Rows("2");
                rowUsed.Height = 45;

                int contador = 3; //inicio en primer
                int numerocampos = 6; //campos del excel.

                worksheet.Style.Font.SetFontName("Arial"); //tipo de letra general


                //CUERPO DEL EXCEL-------------------------------------------------------------------------
                //===fila 3
                //EncabezadoExcel
                worksheet.Cell(3, 1).Value = "Codigo";
                worksheet.Cell(3, 2).Value = "Nombre";
                worksheet.Cell(3, 3).Value = "Und";
                worksheet.Cell(3, 4).Value = "Precio";
                worksheet.Cell(3, 5).Value = "Costo";

                for (int j = 1; j < numerocampos; j++)
                {
                    worksheet.Cell(3, j).Style.Font.FontSize = tamaño_letra;
                    worksheet.Cell(3, j).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, j).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                }
                rowUsed = worksheet.Rows("3");
                rowUsed.Height = 33;
                for (int j = 1; j < numerocampos; j++)
                {
                    worksheet.Cell(3, j).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                    worksheet.Cell(3, j).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Center);
                    worksheet.Cell(3, j).Style.Font.Bold = true;
                    worksheet.Cell(3, j).Style.Font.FontColor = XLColor.Black;
                    worksheet.Cell(3, j).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                }

                //cuerpo del excel
                //Extrae la informacion de la base y la escribe
                DataTable dt2 = new DataTable();
                string consulta;


                consulta = "";

                consulta += " SELECT";
                consulta += " productos.codigo,";
                consulta += " productos.nombre,";
                consulta += " productos.unidad,";
                consulta += " CASE ";
                // For an active fixed offer (tipooferta other than 1), SQL already returns
                // preciooferta as precio. For a percentage offer it returns the plain precio, and
                // the loop below applies the discount.
                consulta += " WHEN productos.oferta=1 AND productos.venceoferta >= NOW() AND productos.tipooferta<>1 THEN productos.preciooferta ";
                consulta += " ELSE productos.precio ";
                consulta += " END ";
                consulta += " AS precio,";
                // tipooferta is reported as 0 when the offer is off or expired, so the loop can
                // branch on this column alone.
                consulta += " IF(productos.oferta=1 AND productos.venceoferta >= NOW(), productos.tipooferta, 0) AS tipooferta,";
                consulta += " productos.preciooferta,";
                consulta += " productos.costo";
                consulta += " from productos WHERE productos.precio<>0 and productos.agotado=0 and lista=0";
                consulta += " order by codigo";


                int _tipooferta = 0;
                double _precio = 0, _preciooferta = 0, _precioactual = 0;

                conexion.conectar();
                using (MySqlCommand command = new MySqlCommand(consulta, conexion.con))
                {
                    command.CommandType = CommandType.Text;

                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                    {
                        using (MySqlDataReader dr = command.ExecuteReader())
                        {
                            //SE ASIGNAN LOS VALORES --------------------------------------------------------------- 
                            while (dr.Read())
                            {
                                _tipooferta = Convert.ToInt16(dr["tipooferta"]);
                                _precio = Convert.ToDouble(dr["precio"]);
                                _preciooferta = Convert.ToDouble(dr["preciooferta"]);

                                if (_tipooferta == 1)
                                {
                                    // Percentage offer: 12990 with preciooferta 10 gives 12990 -
                                    // 1299 = 11691. 9990 with 15 gives 8491.5, which AwayFromZero
                                    // rounds to 8492, matching the FLOOR(x + 0.5) used in
                                    // partialListadePrecios for positive prices.
                                    _precioactual = _precio - _precio * _preciooferta / 100;
                                    _precioactual = Math.Round(_precioactual, 0, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    _precioactual = _precio;
                                }

                                string codigo = dr["codigo"].ToString();
                                string nombre = dr["nombre"].ToString();
                                string unidad = dr["unidad"].ToString();
                                // Unlike the restaurant workbook, the price is kept as a double,
                                // so column 4 holds a number and the #,##0 pattern shows it as a
                                // whole value with thousands grouping.
                                double precio = _precioactual;
                                string costo = dr["costo"].ToString();
                                contador = contador + 1;

                                worksheet.Cell(contador, 1).Value = codigo;
                                worksheet.Cell(contador, 2).Value = nombre;
                                worksheet.Cell(contador, 3).Value = unidad;
                                worksheet.Cell(contador, 4).Value = precio;
                                worksheet.Cell(contador, 5).Value = costo;

                                for (int j = 4; j < 6; j++)
                                {
                                    worksheet.Cell(contador, j).Style.NumberFormat.Format = "#,##0";//centena de Miles
                                    worksheet.Cell(contador, j).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                                }
                            }
                        }
                    }
                    conexion.cerrar();
                }

                //dimenciones 
                worksheet.Columns().AdjustToContents();
                worksheet.Columns("A").Width = 15.29;
                worksheet.Columns("B").Width = 60.29;
                worksheet.Columns("B").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                worksheet.Columns("C").Width = 15.29;
                worksheet.Columns("C").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                worksheet.Columns("D").Width = 15.29;
                worksheet.Columns("D").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                worksheet.Columns("E").Width = 15.29;
                worksheet.Columns("E").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;


                workbook.SaveAs(destino);

                byte[] fileBytes = System.IO.File.ReadAllBytes(destino);
                System.IO.File.Delete(destino);
                return File(fileBytes, "application/octet-stream", nombrearchivo);



            }
            catch (Exception e)
            {
                mensajeerror = e.Message;
                System.IO.File.WriteAllText(rutaservidor + "wow_error", mensajeerror);
                return null;
            }
        }
        #endregion

        #region NORVIDEX

        /// <summary>
        /// Looks up nombre and unidad for a codigo in existencias through the second connection,
        /// conectar_norvidex and conem. proceso is "1" when a row is found, "0" when none is, and
        /// "-1" with the exception text on error.
        /// </summary>
        public JsonResult Leer_Producto_Norvidex(string codigo)
        {
            string _nombre = "";
            string _unidad = "";
            string _proceso = "0";
            string _mensaje = "NO EXISTE CODIGO";
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT nombre,unidad FROM existencias where codigo=@codigo";
                conexion.conectar_norvidex();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.conem);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                da.Fill(dt);

                // When several rows match, each pass overwrites the values, so the last row read
                // is the one returned.
                foreach (DataRow row in dt.Rows)
                {
                    _nombre = row[0].ToString();
                    _unidad = row[1].ToString();
                    _proceso = "1";
                }
            }
            catch (Exception e)
            {
                _proceso = "-1";
                _mensaje =e.Message.ToString();
            }
            finally
            {
                conexion.cerrar_norvidex();
            }
            // mensaje keeps its preset text when a row was found, so callers rely on proceso to
            // tell the outcomes apart.
            return Json(new { proceso= _proceso, mensaje = _mensaje , nombre= _nombre, unidad= _unidad });
        }

        #endregion

        #region CREAR PDF

        public FileResult PDFListadePreciosRestaurant(string ordenamiento)
        {

            // Builds the restaurant price list (lista=1) as a PDF in memory and returns it as
            // Precios.pdf.
            using (MemoryStream ms = new MemoryStream())
            {
                // Pages are 400 by 1520 points with 18-point side margins and 25-point top and
                // bottom margins; a longer list flows onto more pages of the same size.
                int ancho = 400;
                int alto = 1520; //lienzo
                int margeniz = 18;
                int margender = 18;
                int margensup = 25; //25            
                int margeninf = 25;

                iTextSharp.text.Rectangle pagesize = new iTextSharp.text.Rectangle(ancho, alto);
                iTextSharp.text.Document doc = new iTextSharp.text.Document(pagesize, margeniz, margender, margensup, margeninf);


                //se obtiene el footer y encabezado desde la bd para ser pegado en la pagina
                byte[] img = null;
                byte[] img2 = null;
                // The first parametros row supplies two binary images. footerprecios goes to
                // HeaderFooterPrecios, which draws it at the bottom of each page, and the banner
                // in this method comes from an image file under ~/Upload.
                conexion.conectar();
                string SQL = "SELECT encabezadoprecios, footerprecios FROM parametros LIMIT 1";
                using (MySqlCommand cmd = new MySqlCommand(SQL, conexion.con))
                {
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read; if parametros is empty, img and img2 stay
                        // null.
                        if (reader.Read())
                        {
                            img = (byte[])reader["encabezadoprecios"];
                            img2 = (byte[])reader["footerprecios"];
                        }
                    }
                }
                conexion.cerrar();

                // The page event is attached before doc.Open, so it is already in place when the
                // first page ends.
                PdfWriter writer = PdfWriter.GetInstance(doc, ms);
                writer.PageEvent = new HeaderFooterPrecios(img2);
                doc.Open();

                //ENCABEZADO(LOGO IZQ)                
                PdfPTable tblHeader = new PdfPTable(1);
                tblHeader.WidthPercentage = 100;
                tblHeader.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;//alineamiento horizontal
                tblHeader.SpacingBefore = 20f;   //Space before table
                tblHeader.SpacingAfter = 0f;    //Space after table
                PdfPCell cellHeader = new PdfPCell();
                cellHeader.Border = 0;
                // ScaleAbsolute sets the drawn size to 400 by 10 points regardless of the
                // picture's own proportions.
                iTextSharp.text.Image pic = iTextSharp.text.Image.GetInstance(Server.MapPath("~/Upload/logo_obtarix.png"));//imagen 
                pic.ScaleAbsolute(400f, 10f);
                pic.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
                cellHeader.AddElement(pic);
                tblHeader.AddCell(cellHeader);
                doc.Add(tblHeader);

                // Four columns with relative widths 20, 50, 20 and 10. Across the 364 points
                // between the margins (400 - 2 × 18), that is about 72.8, 182, 72.8 and 36.4
                // points.
                tblHeader = new PdfPTable(4);// tabla encabezado
                //actual forma de las columnas
                float[] anchos = new float[] { 20f, 50f, 20f, 10f };
                tblHeader.SetWidths(anchos);//medidas de las columnas

                tblHeader.WidthPercentage = 100; //ancho de tabla en la hoja
                tblHeader.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT; //alienamiento de que tanto ocupa un objeto de alas columnas
                tblHeader.SpacingBefore = 20f;   //Space before table
                tblHeader.SpacingAfter = 30f;    //Space after table

                cellHeader = new PdfPCell();

                cellHeader = new PdfPCell();
                cellHeader.AddElement(new Chunk("PRODUCTO", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                cellHeader.BackgroundColor = BaseColor.White;
                tblHeader.AddCell(cellHeader);

                cellHeader = new PdfPCell();
                cellHeader.AddElement(new Chunk("DETALLE", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                cellHeader.BackgroundColor = BaseColor.White;
                tblHeader.AddCell(cellHeader);

                cellHeader = new PdfPCell();
                cellHeader.AddElement(new Chunk("PRECIO", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                cellHeader.BackgroundColor = BaseColor.White;
                tblHeader.AddCell(cellHeader);

                cellHeader = new PdfPCell();
                cellHeader.AddElement(new Chunk("UN", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                cellHeader.BackgroundColor = BaseColor.White;
                tblHeader.AddCell(cellHeader);

                // 8-point font for the type and name cells; price and unit use a 10-point font
                // built per row.
                iTextSharp.text.Font NormalFont = FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black);
                //obtener los datos de la bd
                DataTable dt1 = new DataTable();
                string consulta;
                consulta = "";
                consulta = "SELECT insumos.tipo,productos.nombre,";
                consulta += "productos.preciorestaurant,";
                consulta += "productos.unidad,";
                consulta += "productos.preciooferta,";
                consulta += "productos.lista";
                // The comma join keeps only products whose insumo exists in insumos. The filter
                // tests precio<>0, but the printed value is preciorestaurant, so a product with a
                // list price and preciorestaurant 0 prints as Agotado.
                consulta += " FROM productos,insumos where productos.precio<>0 and productos.agotado=0 AND productos.insumo=insumos.codigo AND lista=1";
                // "1" sorts by tipo then name (the first two SELECT columns), while "2" and "3"
                // sort by restaurant price up and down. Any other value adds no ORDER BY.
                if (ordenamiento == "1")
                {
                    consulta += " order by 1,2";
                }
                else if (ordenamiento == "2")
                {
                    consulta += " order by preciorestaurant ASC";
                }
                else if (ordenamiento == "3")
                {
                    consulta += " order by preciorestaurant DESC";
                }

                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(consulta, conexion.con);
                conexion.cerrar();
                da.Fill(dt1);

                double _pm = 0;
                BaseColor _color = null;//blanco;
                foreach (DataRow row in dt1.Rows)
                {
                    // insumos.tipo "1" prints as PESCADOS with one background colour; any other
                    // value prints as MARISCOS with another.
                    iTextSharp.text.Chunk ct1 = new iTextSharp.text.Chunk(row[0].ToString() == "1" ? "PESCADOS" : "MARISCOS", NormalFont);//const,fuente
                    // Convert.ToInt32 rounds to the nearest integer with ties to even: 1234.5
                    // becomes 1234 and 1235.5 becomes 1236.
                    _pm = Convert.ToInt32(row["preciorestaurant"]);
                    cellHeader = new PdfPCell();
                    cellHeader.AddElement(ct1);
                    if (row[0].ToString() == "1")
                    {
                        cellHeader.BackgroundColor = new BaseColor(255, 156, 1);//naranjo
                    }
                    else
                    {
                        cellHeader.BackgroundColor = new BaseColor(51, 240, 155);//verdeclaro
                    }
                    tblHeader.AddCell(cellHeader);

                    ct1 = new iTextSharp.text.Chunk(row[1].ToString(), NormalFont);
                    cellHeader = new PdfPCell();
                    // _color stays null in this method, so the name, price and unit cells keep
                    // their default background.
                    cellHeader.BackgroundColor = _color;
                    cellHeader.AddElement(ct1);
                    tblHeader.AddCell(cellHeader);

                    iTextSharp.text.Paragraph p = new iTextSharp.text.Paragraph();
                    p.Clear();
                    p.Font = new Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.NORMAL));
                    p.Alignment = Element.ALIGN_RIGHT;
                    if (_pm == 0)
                    {
                        p.Add(new Chunk("Agotado", p.Font));
                    }
                    else
                    {
                        // N0 prints no decimals and uses the current culture's group separator,
                        // for example 12500 as 12,500 or 12.500.
                        p.Add(new Chunk(_pm.ToString("N0"), p.Font));
                    }
                    cellHeader = new PdfPCell();
                    cellHeader.BackgroundColor = _color;
                    cellHeader.AddElement(p);
                    tblHeader.AddCell(cellHeader);

                    p = new iTextSharp.text.Paragraph();
                    p.Font = new Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.NORMAL));
                    // row[3] is productos.unidad, printed as stored.
                    p.Add(new Chunk(row[3].ToString(), p.Font));
                    cellHeader = new PdfPCell();
                    cellHeader.BackgroundColor = _color;
                    cellHeader.AddElement(p);
                    tblHeader.AddCell(cellHeader);
                }
                // The whole product table is added at once; iText splits it across pages when it
                // exceeds the page height.
                doc.Add(tblHeader); //se agrega al dorso

                //FOOTER -----------------------------================================================-----------

                NormalFont = FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.BOLD, BaseColor.Black);



                // Footer block: a 75/25 two-column table with the notice text on the left and an
                // image on the right, added after the product table.
                tblHeader = new PdfPTable(2);
                tblHeader.WidthPercentage = 100; //ancho de tabla en la hoja
                float[] anchosfooter = new float[] { 75f, 25f };
                tblHeader.SetWidths(anchosfooter);//medidas de las columnas
                tblHeader.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                tblHeader.SpacingBefore = 20f;   //Space before table
                tblHeader.SpacingAfter = 0f;    //Space after table
                cellHeader = new PdfPCell();
                NormalFont = FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));

                iTextSharp.text.Font _letranegritas = FontFactory.GetFont("Helvetica-Bold", 9, new iTextSharp.text.BaseColor(16, 28, 68)); //azul
                iTextSharp.text.Font _letranormal = FontFactory.GetFont("Helvetica", 9, new iTextSharp.text.BaseColor(1, 6, 26));
                iTextSharp.text.Phrase phrase = new iTextSharp.text.Phrase();
                // Leading is 13.5 points, 1.5 times the 9-point font.
                phrase.Leading = 1.5f * 9;//espacio entre lineas parrafo con un nivel de parrafo en 0
                phrase.Add(new iTextSharp.text.Chunk("IMPORTANTE: ", _letranegritas));
                phrase.Add(new iTextSharp.text.Chunk("Respecto a cada producto se deberá especificar el corte deseado. Señalando: Con piel, Sin piel, Tronco, Medallones. También agregar si desea incluir subproductos.", _letranormal));
                cellHeader.BackgroundColor = BaseColor.White;
                cellHeader.Border = 0;
                cellHeader.AddElement(phrase);
                tblHeader.AddCell(cellHeader);

                cellHeader = new PdfPCell();
                cellHeader.Border = 0;
                pic = iTextSharp.text.Image.GetInstance(Server.MapPath("~/Upload/circulo_fresco.png"));//imagen
                pic.ScaleAbsolute(70f, 10f);
                pic.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
                cellHeader.AddElement(pic);
                cellHeader.Border = iTextSharp.text.Rectangle.BOX;
                cellHeader.BackgroundColor = BaseColor.White;
                cellHeader.Border = 0;
                tblHeader.AddCell(cellHeader);
                doc.Add(tblHeader); //se agrega al dorso


                // Close completes the PDF into ms. MemoryStream.ToArray still returns the bytes
                // after the stream is closed, so it can be read after doc.Close.
                doc.Close();
                return File(ms.ToArray(), "application/pdf", "Precios.pdf");
            }

        }

        /// <summary>
        /// Page event that paints each page's background and places the image bytes given to the
        /// constructor near the bottom edge.
        /// </summary>
        public class HeaderFooterPrecios : PdfPageEventHelper
        {

            /// <summary>
            /// Holds image bytes, not a file path; OnEndPage hands them to Image.GetInstance on
            /// every page.
            /// </summary>
            private byte[] PathImageMW;

            public HeaderFooterPrecios(byte[] marcaImagen)
            {
                PathImageMW = marcaImagen;
            }

            /// <summary>
            /// Runs once per page as that page is finished, after its normal content has been laid
            /// out.
            /// </summary>
            public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document document)
            {
                base.OnStartPage(writer, document);

                // DirectContentUnder draws beneath the page's regular content, so this full-page
                // rectangle with corner radius 1 becomes a solid background behind the tables.
                PdfContentByte cbBackGround = writer.DirectContentUnder;
                cbBackGround.RoundRectangle(0, 0, document.PageSize.Width, document.PageSize.Height, 1);
                cbBackGround.SetColorFill(new iTextSharp.text.BaseColor(16, 28, 68));// azul//redondeado
                cbBackGround.Fill();


                PdfContentByte cb = writer.DirectContentUnder;
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(PathImageMW);  //img   


                //marca de agua
                float anchopagina = writer.PageSize.Top / 2 - img.Width / 2;
                float altopagina = writer.PageSize.Right / 2 - img.Height / 2;
                // ScaleAbsolute sets the drawn size to 410 by 80 points whatever the image's own
                // size, 10 points wider than the 400-point page.
                img.ScaleAbsolute(410f, 80f);
                // With an 18-point left margin, x = 18 - 18 = 0. GetBottom(25) gives 25, so y = 25
                // - 35 = -10. The image therefore starts at the left edge and 10 points below the
                // bottom edge, and only its upper 70 points show.
                img.SetAbsolutePosition(document.LeftMargin - 18, writer.PageSize.GetBottom(document.BottomMargin) - 35); // Posicion

                PdfGState gState = new PdfGState();

                cb.SetGState(gState);
                // Added after the fill on the same under-layer, so the image sits on top of the
                // background but still below the page's tables.
                cb.AddImage(img);

            }
        }


        //medida hoja

        public FileResult PDFListadePrecios(string ordenamiento)
        {
            // General price list (lista=0) with active offers marked. It uses the same page
            // geometry and page event as the restaurant PDF, but its banner comes from the
            // database.
            using (MemoryStream ms = new MemoryStream())
            {
                int ancho = 400;
                int alto = 1520; //lienzo
                int margeniz = 18;
                int margender = 18;
                int margensup = 25; //25            
                int margeninf = 25;

                iTextSharp.text.Rectangle pagesize = new iTextSharp.text.Rectangle(ancho, alto);
                iTextSharp.text.Document doc = new iTextSharp.text.Document(pagesize, margeniz, margender, margensup, margeninf);


                //se obtiene el footer y encabezado desde la bd para ser pegado en la pagina
                byte[] img = null;
                byte[] img2 = null;
                conexion.conectar();
                string SQL = "SELECT encabezadoprecios, footerprecios FROM parametros LIMIT 1";
                using (MySqlCommand cmd = new MySqlCommand(SQL, conexion.con))
                {
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            img = (byte[])reader["encabezadoprecios"];
                            img2 = (byte[])reader["footerprecios"];
                        }
                    }
                }
                conexion.cerrar();

                PdfWriter writer = PdfWriter.GetInstance(doc, ms);
                writer.PageEvent = new HeaderFooterPrecios(img2);
                doc.Open();

                {
                    //ENCABEZADO(LOGO IZQ)                
                    PdfPTable tblHeader = new PdfPTable(1);
                    tblHeader.WidthPercentage = 100;
                    tblHeader.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;//alineamiento horizontal
                    tblHeader.SpacingBefore = 20f;   //Space before table
                    tblHeader.SpacingAfter = 0f;    //Space after table
                    PdfPCell cellHeader = new PdfPCell();
                    cellHeader.Border = 0;
                    // The banner here is decoded from the encabezadoprecios bytes read above and
                    // scaled to 400 by 10 points.
                    iTextSharp.text.Image pic = iTextSharp.text.Image.GetInstance(img);//imagen 
                    pic.ScaleAbsolute(400f, 10f);
                    pic.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
                    cellHeader.AddElement(pic);
                    tblHeader.AddCell(cellHeader);
                    doc.Add(tblHeader);

                    tblHeader = new PdfPTable(4);// tabla encabezado
                                                 //actual forma de las columnas
                    float[] anchos = new float[] { 20f, 50f, 20f, 10f };
                    tblHeader.SetWidths(anchos);//medidas de las columnas

                    tblHeader.WidthPercentage = 100; //ancho de tabla en la hoja
                    tblHeader.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT; //alienamiento de que tanto ocupa un objeto de alas columnas
                    // Only 4 points of space before this table; no SpacingAfter is set, unlike the
                    // restaurant version.
                    tblHeader.SpacingBefore = 4f;   //Space before table

                    cellHeader = new PdfPCell();

                    cellHeader = new PdfPCell();
                    cellHeader.AddElement(new Chunk("PRODUCTO", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                    cellHeader.BackgroundColor = BaseColor.White;
                    tblHeader.AddCell(cellHeader);

                    cellHeader = new PdfPCell();
                    cellHeader.AddElement(new Chunk("DETALLE", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                    cellHeader.BackgroundColor = BaseColor.White;
                    tblHeader.AddCell(cellHeader);

                    cellHeader = new PdfPCell();
                    cellHeader.AddElement(new Chunk("PRECIO", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                    cellHeader.BackgroundColor = BaseColor.White;
                    tblHeader.AddCell(cellHeader);

                    cellHeader = new PdfPCell();
                    cellHeader.AddElement(new Chunk("UN", FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, new BaseColor(16, 28, 68))));
                    cellHeader.BackgroundColor = BaseColor.White;
                    tblHeader.AddCell(cellHeader);

                    iTextSharp.text.Font NormalFont = FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black);
                    //obtener los datos de la bd
                    DataTable dt1 = new DataTable();
                    string consulta;
                    consulta = "";
                    // insumos.tipo is selected first so that ordenamiento "1" ("order by 1,2")
                    // sorts by type and then by name.
                    consulta = "SELECT insumos.tipo,productos.nombre,";
                    consulta += "CASE ";
                    consulta += "WHEN productos.oferta=1 AND productos.venceoferta >= NOW() AND productos.tipooferta<>1 THEN productos.preciooferta ";
                    consulta += "ELSE productos.precio ";
                    consulta += "END ";
                    consulta += "AS precio,";
                    consulta += "productos.unidad,";
                    // ofertavigente is 1 while any offer is active, whatever its type; sort
                    // options 4 and 5 use it to put offers first.
                    consulta += "CASE ";
                    consulta += "WHEN productos.oferta=1 AND productos.venceoferta >= NOW() THEN 1 ";
                    consulta += "ELSE 0 ";
                    consulta += "END ";
                    consulta += "AS ofertavigente,";
                    consulta += "productos.preciooferta,";
                    consulta += "productos.lista,";
                    consulta += "productos.tipooferta,";
                    consulta += "productos.codigo,";
                    consulta += "productos.oferta,";
                    consulta += "productos.precio as precionormal,";
                    consulta += "productos.preciooferta";
                    // Same join and filters as the restaurant PDF, but for lista=0, so products
                    // without a matching insumo are left out.
                    consulta += " FROM productos,insumos where productos.precio<>0 and productos.agotado=0 AND productos.insumo=insumos.codigo and lista=0";
                    // "1" sorts by type then name; "2" and "3" by the SQL precio column up and
                    // down; "4" and "5" put active offers first, then sort by price up or down.
                    // Any other value leaves the order to the database.
                    if (ordenamiento == "1")
                    {
                        consulta += " order by 1,2";
                    }
                    else if (ordenamiento == "2")
                    {
                        consulta += " order by precio ASC";
                    }
                    else if (ordenamiento == "3")
                    {
                        consulta += " order by precio DESC";
                    }
                    else if (ordenamiento == "4")
                    {
                        consulta += " order by ofertavigente DESC,precio ASC";
                    }
                    else if (ordenamiento == "5")
                    {
                        consulta += " order by ofertavigente DESC,precio DESC";
                    }

                    conexion.conectar();
                    MySqlDataAdapter da = new MySqlDataAdapter(consulta, conexion.con);
                    conexion.cerrar();
                    da.Fill(dt1);

                    // These locals are reassigned on every row before use, so no value carries
                    // over from one product to the next.
                    double _pm = 0, _preciooferta = 0, _precioactual = 0,_precioantiguo=0;
                    int _tipooferta = 0;
                    string _notificaoferta="";
                    double _ofer = 0;
                    BaseColor _color = null;//blanco;
                    foreach (DataRow row in dt1.Rows)
                    {
                        iTextSharp.text.Chunk ct1 = new iTextSharp.text.Chunk(row[0].ToString() == "1" ? "PESCADOS" : "MARISCOS", NormalFont);//const,fuente
                        // For an active percentage offer this SQL precio is still the plain price,
                        // because the CASE returns preciooferta only for tipooferta other than 1.
                        _pm = Convert.ToDouble(row["precio"]);
                        _tipooferta = Convert.ToInt32(row["tipooferta"]);
                        _preciooferta = Convert.ToDouble(row["preciooferta"]);
                        _precioantiguo = Convert.ToDouble(row["precionormal"]);
                        _ofer= Convert.ToDouble(row["oferta"]);
                        string _codigo= row["codigo"].ToString();

                        // Active percentage offer: precio 10000 with preciooferta 20 gives 10000 -
                        // 10000 × 20 / 100 = 8000. Here _pm and _precioantiguo both hold
                        // productos.precio, so the result matches the Excel and partial-list
                        // formulas.
                        if (row["ofertavigente"].ToString() == "1" & _tipooferta == 1)
                        {
                            _pm = Math.Round(_precioantiguo - _pm * _preciooferta / 100, 0, MidpointRounding.AwayFromZero);
                            _notificaoferta = " (Oferta)";
                            _color = BaseColor.Yellow;
                        }
                        else
                        {
                            // Active fixed offer: _pm already holds preciooferta from SQL, so only
                            // the label and the yellow fill change.
                            if (row["ofertavigente"].ToString() == "1")
                            {
                                _notificaoferta = " (Oferta)";
                                _color = BaseColor.Yellow;
                            }
                            else
                            {
                                // No active offer: no suffix and a white fill for the name, price
                                // and unit cells.
                                _notificaoferta = "";
                                _color = BaseColor.White;
                            }
                        }

                        cellHeader = new PdfPCell();
                        cellHeader.AddElement(ct1);
                        // The type cell is white for tipo "1" and RGB 220, 220, 220 otherwise,
                        // independent of the offer colour.
                        if (row[0].ToString() == "1")
                        {
                            cellHeader.BackgroundColor = BaseColor.White;
                        }
                        else
                        {
                            cellHeader.BackgroundColor = new BaseColor(220, 220, 220);
                        }
                        tblHeader.AddCell(cellHeader);

                        // The " (Oferta)" suffix is appended to the product name only while an
                        // offer is active.
                        ct1 = new iTextSharp.text.Chunk(row[1].ToString()+ _notificaoferta, NormalFont);
                        cellHeader = new PdfPCell();
                        cellHeader.BackgroundColor = _color;
                        cellHeader.AddElement(ct1);
                        tblHeader.AddCell(cellHeader);

                        iTextSharp.text.Paragraph p = new iTextSharp.text.Paragraph();
                        p.Clear();
                        p.Font = new Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.NORMAL));
                        p.Alignment = Element.ALIGN_RIGHT;
                        // "Agotado" appears only when the computed price is 0, for example a fixed
                        // offer with preciooferta 0 or a percentage offer of 100.
                        if (_pm == 0)
                        {
                            p.Add(new Chunk("Agotado", p.Font));
                        }
                        else
                        {
                            p.Add(new Chunk(_pm.ToString("N0"), p.Font));
                        }
                        cellHeader = new PdfPCell();
                        cellHeader.BackgroundColor = _color;
                        cellHeader.AddElement(p);
                        tblHeader.AddCell(cellHeader);

                        // Unit cell, coloured like the name and price cells of the same row.
                        p = new iTextSharp.text.Paragraph();
                        p.Font = new Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.NORMAL));
                        p.Add(new Chunk(row[3].ToString(), p.Font));
                        cellHeader = new PdfPCell();
                        cellHeader.BackgroundColor = _color;
                        cellHeader.AddElement(p);
                        tblHeader.AddCell(cellHeader);
                    }
                    // All rows go in one table, which iText splits across pages of the 400 by 1520
                    // size as needed.
                    doc.Add(tblHeader); //se agrega al dorso

                    //FOOTER -----------------------------================================================-----------

                    NormalFont = FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.BOLD, BaseColor.Black);

                    iTextSharp.text.Font _letranegritas = FontFactory.GetFont("Helvetica-Bold", 9, new iTextSharp.text.BaseColor(16, 28, 68)); //azul
                    iTextSharp.text.Font _letranormal = FontFactory.GetFont("Helvetica", 9, new iTextSharp.text.BaseColor(1, 6, 26));
                    iTextSharp.text.Phrase frase = new iTextSharp.text.Phrase();
                    frase.Leading = 1.5f * 9;//espacio entre lineas parrafo con un nivel de parrafo en 0
                    frase.Add(new iTextSharp.text.Chunk("IMPORTANTE: ", _letranegritas));
                    frase.Add(new iTextSharp.text.Chunk("Respecto a cada producto se deberá especificar el corte deseado. Señalando: Con piel, Sin piel, Tronco, Medallones. También agregar si desea incluir subproductos.", _letranormal));

                    // Same footer table as the restaurant PDF (notice text and image in a 75/25
                    // split), with 10 points of space before it instead of 20.
                    tblHeader = new PdfPTable(2);
                    tblHeader.WidthPercentage = 100; //ancho de tabla en la hoja
                    float[] anchosfooter = new float[] { 75f, 25f };
                    tblHeader.SetWidths(anchosfooter);//medidas de las columnas
                    tblHeader.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                    tblHeader.SpacingBefore = 10f;   //Space before table
                    tblHeader.SpacingAfter = 0f;    //Space after table
                    cellHeader = new PdfPCell();
                    cellHeader.BackgroundColor = BaseColor.White;
                    cellHeader.Border = 0;
                    cellHeader.AddElement(frase);
                    tblHeader.AddCell(cellHeader);

                    cellHeader = new PdfPCell();
                    cellHeader.Border = 0;
                    pic = iTextSharp.text.Image.GetInstance(Server.MapPath("~/Upload/circulo_fresco.png"));//imagen
                    pic.ScaleAbsolute(70f, 10f);
                    pic.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
                    cellHeader.AddElement(pic);
                    cellHeader.Border = iTextSharp.text.Rectangle.BOX;
                    cellHeader.BackgroundColor = BaseColor.White;
                    cellHeader.Border = 0;
                    tblHeader.AddCell(cellHeader);
                    doc.Add(tblHeader); //se agrega al dorso


                    // Close has to come before ms.ToArray, since the PDF is only complete once the
                    // document is closed.
                    doc.Close();
                    return File(ms.ToArray(), "application/pdf", "Precios.pdf");
                }
            }
        }
        #endregion

    }
}
