/*
 * Handles the product catalogue of an ASP.NET MVC application backed by MySQL: it creates, updates
 * and deletes products, presentations and insumos, links presentations to a product with a
 * rendimiento value, and produces price lists as partial views, Excel downloads and PDF files.
 * Every action goes through the single conexion field, calling conectar before using conexion.con
 * and cerrar afterwards. Write actions first check Session["ss_UsuarioCodigo"] and answer -1 when
 * it is missing, while page actions end the session and redirect to Usuario/Login. Presentation
 * editing depends on call order: Cargar_Presentaciones_Producto stores the product code in
 * Session["codigoproducto"], and Guardar_Presentaciones_Prod later reads it. The PDF price lists
 * paint their page background and footer image through the nested HeaderFooterPrecios page event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MySql.Data.MySqlClient;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Linq;
using ClosedXML.Excel;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    /// <summary>
    /// MVC controller whose actions answer with views, JSON status values or files. Status values
    /// are not uniform: the presentation-link actions send the strings "0" and "1", most other
    /// writes send the integers 1 and -1, and some deletes send the exception message text instead
    /// of a number.
    /// </summary>
    public class ProductosControllerANterior : Controller
    {
        /// <summary>
        /// One connection helper per controller instance, shared by all actions and by the Verifica
        /// helpers they call. A helper called mid-action opens and closes it itself, so the calling
        /// action must call conectar again before its own commands.
        /// </summary>
        private NormeRia.Clases.Clase_Conexion conexion = new NormeRia.Clases.Clase_Conexion();

        /// <summary>
        /// Deletes one product-presentation link matched on both codes. Returns -1 with no
        /// logged-in user, "0" once the DELETE has run (also when no row matched, because the
        /// affected-row count is not read) and "1" on any exception.
        /// </summary>
        public ActionResult Eliminar_Presentacion_Prod(string codprod, string codpres)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            try
            {
                string SQL = "DELETE FROM presentacioneshasproductos WHERE presentacionescodigo =@prescodigo AND productoscodigo =@prodcodigo";
                conexion.conectar();
                MySqlCommand SQLcmd = new MySqlCommand(SQL, conexion.con);
                // Parameters are matched by name, so adding @prodcodigo before @prescodigo does
                // not have to follow their order in the SQL text.
                SQLcmd.Parameters.AddWithValue("@prodcodigo", codprod);
                SQLcmd.Parameters.AddWithValue("@prescodigo", codpres);
                SQLcmd.ExecuteNonQuery();
                return Json("0", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
            finally
            {
                // Runs on both the success and the exception path, so the connection is closed
                // whichever JSON value is returned.
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Renders the presentation grid for a product. A null list is replaced by one placeholder
        /// row with codigo "0", nombre "SIN PRESENTACIONES" and rendimiento 0, so the view receives
        /// a list in both branches.
        /// </summary>
        public ActionResult partialPresentacionProducto(List<PresentacionesModels> listapresent)
        {
            if (listapresent != null)
            {
                return View(listapresent);
            }
            else
            {
                List<PresentacionesModels> presentaciones = new List<PresentacionesModels>();
                presentaciones.Add(new PresentacionesModels
                {
                    codigo = "0",
                    nombre = "SIN PRESENTACIONES",
                    rendimiento = 0
                });
                return View(presentaciones);
            }
        }

        /// <summary>
        /// Saves rendimiento values for the product whose code Cargar_Presentaciones_Producto left
        /// in Session["codigoproducto"]. listapresent holds links that already exist and are
        /// updated in place; nuevaspresent holds new links that are inserted. Either list may be
        /// null and is then skipped. Returns -1 without a logged-in user, "1" when no product code
        /// is in session or a statement fails, and "0" after both loops finish.
        /// </summary>
        public ActionResult Guardar_Presentaciones_Prod(List<PresentacionesModels> listapresent, List<PresentacionesModels> nuevaspresent)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            if (Session["codigoproducto"] == null)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
            // Taken from session instead of the request, so every update and insert of this call
            // targets the product last loaded by Cargar_Presentaciones_Producto.
            string codpro = Session["codigoproducto"].ToString();
            string SQL = "INSERT INTO presentacioneshasproductos SET presentacionescodigo =@prescodigo, ";
            SQL += "productoscodigo =@prodcodigo, rendimiento =@rendimiento";
            // The UPDATE matches on both codes, so an item whose link does not exist yet changes
            // nothing and raises no error; such items have to arrive in nuevaspresent to be
            // stored.
            string SQL_Update = "UPDATE presentacioneshasproductos SET rendimiento =@rendimiento ";
            SQL_Update += "WHERE productoscodigo =@prodcodigo AND presentacionescodigo =@prescodigo";

            try
            {
                conexion.conectar();
                if (listapresent != null)
                {
                    // Each item runs as its own statement on the open connection; if one statement
                    // throws, rows already written stay written and the caller receives "1".
                    foreach (var item in listapresent)
                    {
                        MySqlCommand cmd = new MySqlCommand(SQL_Update, conexion.con);
                        cmd.Parameters.AddWithValue("@rendimiento", item.rendimiento);
                        cmd.Parameters.AddWithValue("@prodcodigo", codpro);
                        cmd.Parameters.AddWithValue("@prescodigo", item.codigo);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (nuevaspresent != null)
                {
                    foreach (var item in nuevaspresent)
                    {
                        // A new command is built per item so each insert carries only its own
                        // three parameters.
                        MySqlCommand SQLcmd = new MySqlCommand(SQL, conexion.con);
                        SQLcmd.Parameters.AddWithValue("@prescodigo", item.codigo);
                        SQLcmd.Parameters.AddWithValue("@prodcodigo", codpro);
                        SQLcmd.Parameters.AddWithValue("@rendimiento", item.rendimiento);
                        SQLcmd.ExecuteNonQuery();
                    }
                }
                // "0" is a string here, matching Eliminar_Presentacion_Prod, so callers compare
                // against text rather than a number.
                return Json("0", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json("1", JsonRequestBehavior.AllowGet);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Loads the data for the presentation editor of one product and remembers the product in
        /// session. The JSON carries option1, the presentations already linked to the product with
        /// their rendimiento, and option2, the full presentation catalogue with codigo and nombre
        /// only. Any exception returns "1" instead of that object.
        /// </summary>
        public ActionResult Cargar_Presentaciones_Producto(string codigo)
        {
            // Stored before any query runs, so the session already points at this product even if
            // the queries below fail.
            Session["codigoproducto"] = codigo;
            List<PresentacionesModels> lista = new List<PresentacionesModels>();
            List<PresentacionesModels> ListarPresentaciones = new List<PresentacionesModels>();
            string SQL = "SELECT p.codigo, p.nombre, prs.rendimiento FROM presentacioneshasproductos prs ";
            SQL += "INNER JOIN presentaciones p ON prs.presentacionescodigo = p.codigo ";
            SQL += "WHERE productoscodigo =@codigoproducto";
            string SQLPresentaciones = "SELECT codigo, nombre FROM presentaciones";

            try
            {
                conexion.conectar();
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@codigoproducto", codigo);
                MySqlDataReader dr = comando.ExecuteReader();
                // GetString and GetDouble read typed columns; a NULL nombre or rendimiento makes
                // them throw, which ends in the catch and returns "1".
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        lista.Add(new PresentacionesModels
                        {
                            codigo = dr[0].ToString(),
                            nombre = dr.GetString(1),
                            rendimiento = dr.GetDouble(2)
                        });
                    }
                }
                // The first reader dr is still open here; a MySQL connection serves one open
                // reader at a time, so the connection is closed and opened again before the second
                // query runs.
                conexion.cerrar();
                conexion.conectar();
                MySqlCommand cmd = new MySqlCommand(SQLPresentaciones, conexion.con);
                MySqlDataReader dr1 = cmd.ExecuteReader();
                if (dr1.HasRows)
                {
                    while (dr1.Read())
                    {
                        // Catalogue rows set no rendimiento, so that property keeps its default
                        // value in option2.
                        ListarPresentaciones.Add(new PresentacionesModels
                        {
                            codigo = dr1[0].ToString(),
                            nombre = dr1.GetString(1)
                        });
                    }
                }
                conexion.cerrar();
                return Json(new { option1 = lista, option2 = ListarPresentaciones }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // The connection is closed on the success path just before the return; this catch
                // path does not call cerrar.
                return Json("1", JsonRequestBehavior.AllowGet);
            }
        }

        //Presentaciones
        public ActionResult Ingreso_Presentaciones()
        {
            // Without a logged-in user the session is abandoned and cleared, the
            // forms-authentication ticket is removed and the ASP.NET_SessionId cookie is
            // overwritten with an empty value, so the next request starts a new session; the
            // browser is then sent to Usuario/Login.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }
            return View();
        }
        /// <summary>
        /// Partial view listing each presentation's codigo and nombre. On a query error it answers
        /// with the exception message as JSON instead, so the client receives either HTML or a JSON
        /// string and has to tell them apart.
        /// </summary>
        public ActionResult partialListadoPresentaciones()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }

            List<PresentacionesModels> datos = new List<PresentacionesModels>();
            DataTable dtbl = new DataTable();
            int ok = 0;
            string msg = "";
            try
            {
                string SQL = "select ";
                SQL += "presentaciones.codigo,";
                SQL += "presentaciones.nombre ";
                SQL += "FROM presentaciones ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                // Closing before Fill still works: a data adapter opens a closed connection for
                // the duration of Fill and closes it again afterwards.
                conexion.cerrar();
                da.Fill(dtbl);
                foreach (DataRow dr in dtbl.Rows)
                {
                    datos.Add(new PresentacionesModels
                    {
                        codigo = dr[0].ToString(),
                        nombre = dr[1].ToString()
                    });
                }
                // ok stays 0 only if an exception escapes before this assignment without reaching
                // the catch, which cannot happen here; the two real outcomes are 1 and -1.
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
                msg = ex.Message.ToString();
            }

            if (ok == 1)
            {
                return View(datos);
            }
            else
            {
                return Json(msg);
            }
        }
        /// <summary>
        /// Inserts a presentation with only its nombre from the form. Returns 1 on success, -1 on
        /// exception or with no logged-in user.
        /// </summary>
        public ActionResult GuardarPresentacion(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                string nombre = form_["nombre"];
                conexion.conectar();
                string SQL = "";
                // MySQL accepts INSERT ... SET column = value as an alternative to a VALUES list;
                // INTO is optional in MySQL.
                SQL = SQL + "INSERT presentaciones SET nombre = @nombre";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@nombre", nombre);
                // ExecuteScalar is used only to run the statement; its return value is ignored.
                comando.ExecuteScalar();
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(ok);
        }

        /// <summary>
        /// Renames a presentation chosen by form codigo. Returns 1 once the UPDATE has run,
        /// including when no row matched, -1 on exception or without a session.
        /// </summary>
        public ActionResult ModificarPresentacion(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string nombre = form_["nombre"];
                conexion.conectar();
                string SQL = "UPDATE presentaciones SET nombre = @nombre WHERE codigo = @codigo";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@nombre", nombre);
                comando.Parameters.AddWithValue("@codigo", codigo);
                comando.ExecuteScalar();
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(ok);
        }
        /// <summary>
        /// Deletes a presentation by form codigo. Answers 1 after the DELETE, -1 without a session,
        /// or the exception message text when the delete throws, so the caller may receive a number
        /// or a string.
        /// </summary>
        public ActionResult EliminarPresentacion(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            try
            {
                string codigo = form_["codigo"];
                int ifexiste = 2;
                if (ifexiste == 1)
                {
                    //ya existen datos relacionados con este, no se puede eliminar
                    ok = 2;
                }
                else if (ifexiste == -1)
                {
                    //  error en la consulta
                    ok = -1;
                }
                else
                {
                    // Opening and closing both sit inside this branch, so the connection is only
                    // touched when a delete is actually issued.
                    conexion.conectar();
                    string SQL = "DELETE FROM presentaciones WHERE codigo =@codigo";
                    MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                    comando.Parameters.AddWithValue("@codigo", codigo);
                    comando.ExecuteScalar();
                    ok = 1;
                    conexion.cerrar();
                }
                return Json(ok);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
        }

        // Precios
        public ActionResult Lista_de_PreciosRestaurant()
        {
            // Page for the restaurant price list; an anonymous request is signed out and
            // redirected to Usuario/Login like the other page actions.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }
            return View();
        }

        public ActionResult Lista_de_Precios()
        {
            // Page for the regular price list, behind the same session check and redirect.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }
            return View();
        }

        public ActionResult Lista_de_Precios_Vendedor()
        {
            // Page for the vendor price list, behind the same session check and redirect.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }
            return View();
        }

        /// <summary>
        /// POST-only partial view with codigo, nombre, unidad, precio and costo for the vendor
        /// list. A non-numeric insumo skips the query entirely, leaving dtbl empty so the view gets
        /// an empty list. The parsed number in ins is not used further; the original string is what
        /// gets compared and bound.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadePreciosVendedor(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                // For partial views a JSON -1 replaces the redirect, since the response goes into
                // an existing page and not to the browser address bar.
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            List<ProductosModels> datos = new List<ProductosModels>();
            string SQL = "";
            Int32 ins;
            DataTable dtbl = new DataTable();
            if (Int32.TryParse(insumo, out ins))
            {
                SQL += " SELECT productos.codigo,";
                SQL += " productos.nombre,";
                SQL += " productos.unidad, ";
                SQL += " productos.precio,";
                SQL += " productos.costo ";
                SQL += " from productos ";
                // "0" adds no WHERE at all, so every product is listed, including sold-out and
                // zero-price rows; any other number keeps only that insumo with agotado=0 and
                // precio<>0.
                if (insumo != "0")
                {
                    SQL += " where productos.insumo=@insumo AND agotado=0 AND precio<>0";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                // The parameter is added in both cases; when the SQL has no @insumo placeholder it
                // is simply not referenced.
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                da.Fill(dtbl);
                conexion.cerrar();
            }
            foreach (DataRow dr in dtbl.Rows)
            {
                datos.Add(new ProductosModels
                {
                    codigo = dr[0].ToString(),
                    nombre = dr[1].ToString(),
                    unidad = dr[2].ToString(),
                    precio = Convert.ToDouble(dr[3]),
                    costo = Convert.ToDouble(dr[4])
                });
            }
            return View(datos);
        }

        /// <summary>
        /// POST-only partial view of the restaurant list: products with agotado=0, precio&lt;&gt;0
        /// and lista=1, optionally narrowed to one insumo. A non-numeric insumo returns an empty
        /// list, as in the vendor list.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadePreciosRestaurant(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            List<ProductosModels> datos = new List<ProductosModels>();
            string SQL = "";
            Int32 ins;
            DataTable dtbl = new DataTable();
            if (Int32.TryParse(insumo, out ins))
            {
                SQL += " SELECT productos.codigo,";
                SQL += " productos.nombre,";
                SQL += " productos.unidad, ";
                // preciorestaurant is read in the fourth position and stored in the model's precio
                // property, so the view shows the restaurant price under precio.
                SQL += " productos.preciorestaurant,";
                SQL += " productos.costo ";
                SQL += " from productos ";
                if (insumo != "0")
                {
                    // The zero-price check here is on precio while the value shown is
                    // preciorestaurant, so a row with precio nonzero and preciorestaurant 0 is
                    // still listed.
                    SQL += " where productos.insumo=@insumo AND agotado=0 AND precio<>0 AND lista=1";
                }
                else
                {
                    // Unlike the vendor list, "0" still applies the stock, price and lista
                    // filters; it only drops the insumo condition.
                    SQL += " where agotado=0 AND precio<>0 AND lista=1";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                da.Fill(dtbl);
                conexion.cerrar();
            }
            foreach (DataRow dr in dtbl.Rows)
            {
                datos.Add(new ProductosModels
                {
                    codigo = dr[0].ToString(),
                    nombre = dr[1].ToString(),
                    unidad = dr[2].ToString(),
                    precio = Convert.ToDouble(dr[3]),
                    costo = Convert.ToDouble(dr[4])
                });
            }
            return View(datos);
        }

        /// <summary>
        /// POST-only partial view of the regular price list, where an active offer replaces the
        /// list price before the row reaches the view. A non-numeric insumo returns an empty list.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadePrecios(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1);
            }
            List<ProductosModels> datos = new List<ProductosModels>();
            string SQL = "";
            Int32 ins;
            DataTable dtbl = new DataTable();
            if (Int32.TryParse(insumo, out ins))
            {
                SQL += " SELECT productos.codigo,";
                SQL += " productos.nombre,";
                SQL += " productos.unidad, ";
                SQL += " CASE ";
                // An offer counts while oferta=1 and venceoferta is not yet past. With
                // tipooferta=1 preciooferta is a percentage, and FLOOR(x + 0.5) rounds half up:
                // precio 12990 at 15 gives 12990 - 1948.5 = 11041.5, then 11042. Any other
                // tipooferta uses preciooferta directly as the price.
                SQL += " WHEN productos.oferta=1 AND productos.venceoferta >= NOW() THEN IF(productos.tipooferta=1, FLOOR(productos.precio - productos.precio * productos.preciooferta / 100 + 0.5), productos.preciooferta) ";
                SQL += " ELSE productos.precio ";
                SQL += " END ";
                SQL += " AS precio,";
                SQL += " productos.costo ";
                SQL += " from productos ";
                // With "0" there is no WHERE, so restaurant-list rows (lista=1) and sold-out rows
                // appear too; any other value limits to lista=0, in stock, nonzero price and that
                // insumo.
                if (insumo != "0")
                {
                    SQL += " where productos.insumo=@insumo AND agotado=0 AND precio<>0 and lista=0";
                }
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                da.Fill(dtbl);
                conexion.cerrar();
            }
            foreach (DataRow dr in dtbl.Rows)
            {
                datos.Add(new ProductosModels
                {
                    codigo = dr[0].ToString(),
                    nombre = dr[1].ToString(),
                    unidad = dr[2].ToString(),
                    precio = Convert.ToDouble(dr[3]),
                    costo = Convert.ToDouble(dr[4])
                });
            }
            return View(datos);
        }

        /// <summary>
        /// POST-only update of one product's restaurant price and costo from the form. Returns 1
        /// once the UPDATE has run, -1 on exception or without a session.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarPrecioRestaurant(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string precio = form_["precio"];
                string costo = form_["costo"];
                conexion.conectar();
                string SQL = "UPDATE productos SET preciorestaurant = @precio, costo = @costo WHERE codigo = @codigo";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                // Both values are bound as the raw form strings; no number parsing or separator
                // handling happens before MySQL receives them.
                comando.Parameters.AddWithValue("@precio", precio);
                comando.Parameters.AddWithValue("@costo", costo);
                comando.Parameters.AddWithValue("@codigo", codigo);
                comando.ExecuteScalar();
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(ok);
        }

        /// <summary>
        /// Same as GuardarPrecioRestaurant but writes the regular precio column together with
        /// costo.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarPrecio(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string precio = form_["precio"];
                string costo = form_["costo"];
                conexion.conectar();
                string SQL = "UPDATE productos SET precio = @precio, costo = @costo WHERE codigo = @codigo";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@precio", precio);
                comando.Parameters.AddWithValue("@costo", costo);
                comando.Parameters.AddWithValue("@codigo", codigo);
                comando.ExecuteScalar();
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(ok);
        }

        // Productos
        public ActionResult Ingreso_Productos()
        {
            // Product maintenance page, shown only to a logged-in user; otherwise the session is
            // ended and the browser goes to Usuario/Login.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }
            return View();
        }

        /// <summary>
        /// POST-only partial view of products joined to their insumo name. The LEFT JOIN keeps
        /// products whose insumo has no matching row, and their nombreinsumo comes through as an
        /// empty string. On any exception the exception message is returned as JSON instead of the
        /// view.
        /// </summary>
        [HttpPost]
        public ActionResult partialListadoProductos(string insumo)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Usuario");
            }

            List<ProductosModels> datos = new List<ProductosModels>();
            DataTable dtbl = new DataTable();
            int ok = 0;
            string msg = "";
            try
            {
                string SQL;
                // Both "0" and an empty string list all products; any other value filters on
                // productos.insumo.
                if (insumo == "0" || insumo == "")
                {
                    SQL = "select ";
                    SQL = SQL + "productos.codigo,";
                    SQL = SQL + "productos.nombre,";
                    SQL = SQL + "productos.unidad,";
                    SQL = SQL + "productos.precio,";
                    SQL = SQL + "productos.insumo,";
                    SQL = SQL + "insumos.nombre AS nombreinsumo,";
                    SQL = SQL + "productos.presentacion, ";
                    SQL = SQL + "productos.lista,";
                    SQL = SQL + "productos.preciorestaurant,";
                    SQL = SQL + "productos.familia,";
                    SQL = SQL + "productos.pesogrs,";
                    SQL = SQL + "productos.observaciones,";
                    SQL = SQL + "productos.preciorestaurant,";
                    SQL = SQL + "productos.indcabezaesquelon";
                    SQL = SQL + " FROM productos LEFT JOIN insumos ON insumos.codigo=productos.insumo";
                }
                else
                {
                    SQL = "select ";
                    SQL = SQL + "productos.codigo,";
                    SQL = SQL + "productos.nombre,";
                    SQL = SQL + "productos.unidad,";
                    SQL = SQL + "productos.precio,";
                    SQL = SQL + "productos.insumo,";
                    SQL = SQL + "insumos.nombre AS nombreinsumo,";
                    SQL = SQL + "productos.presentacion,";
                    SQL = SQL + "productos.lista,";
                    SQL = SQL + "productos.preciorestaurant,";
                    SQL = SQL + "productos.familia,";
                    SQL = SQL + "productos.pesogrs,";
                    SQL = SQL + "productos.observaciones,";
                    SQL = SQL + "productos.preciorestaurant,";
                    SQL = SQL + "productos.indcabezaesquelon";
                    SQL = SQL + " FROM productos LEFT JOIN insumos ON insumos.codigo=productos.insumo where productos.insumo=@insumo";
                }

                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@insumo", insumo);
                conexion.cerrar();
                // As in the other listings, Fill opens and closes the connection it was given by
                // itself, so calling cerrar first does not stop the query.
                da.Fill(dtbl);

                foreach (DataRow dr in dtbl.Rows)
                {
                    // The first eight fields are read by position and the rest by column name, so
                    // the order of the first eight SELECT columns must match these indexes.
                    datos.Add(new ProductosModels
                    {
                        codigo = dr[0].ToString(),
                        nombre = dr[1].ToString(),
                        unidad = dr[2].ToString(),
                        precio = Convert.ToDouble(dr[3]),
                        insumo = dr[4].ToString(),
                        nombreinsumo = dr[5].ToString(),
                        presentacion = Convert.ToInt16(dr[6]).ToString(),
                        lista = dr[7].ToString(),
                        familia = dr["familia"].ToString(),
                        pesogrs = dr["pesogrs"].ToString(),
                        observaciones = dr["observaciones"].ToString(),
                        preciorestaurant = Convert.ToDouble(dr["preciorestaurant"]),
                        indcabezaesquelon = Convert.ToInt16(dr["indcabezaesquelon"])
                    });
                }
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
                msg = ex.Message.ToString();
            }

            if (ok == 1)
            {
                return View(datos);
            }
            else
            {
                return Json(msg);
            }
        }

        /// <summary>
        /// POST-only insert of a new product from the form. Answers { proceso, mensaje }: proceso
        /// "1" on success, "-1" with the exception message on failure, and -1 alone without a
        /// session.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarProducto(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            string ok = "0";
            // mensaje keeps this default text on success as well, so callers should decide on
            // proceso, not on mensaje.
            string msg = "NO SE AGREGO, PORQUE YA EXISTE";
            try
            {
                // The connection is opened before the form fields are read, so a failure while
                // reading them still passes through finally and closes it.
                conexion.conectar();
                string codigo = form_["codigo"];
                string nombre = form_["nombre"];
                string unidad = form_["unidad"];
                string insumo = form_["insumo"];
                string presentacion = form_["presentacion"];
                string restaurant = form_["restaurant"];
                // Dots are stripped from precio_restaurant, so "12.500" is stored as "12500"; a
                // missing field makes Replace throw on null, which returns proceso "-1".
                string precio_restaurant = form_["precio_restaurant"].Replace(".", "");
                string familia = form_["familia"];
                string nombre_familia = form_["nombre_familia"];
                // The sale price comes from the precioventa field and is bound unchanged here,
                // without the comma handling ModificarProducto applies.
                string precio = form_["precioventa"];
                string nombre_insumo = form_["nombre_insumo"];
                string pesogrs = form_["pesogrs"];
                string indcabezaesquelon = form_["indcabezaesquelon"];
                string observaciones = form_["observaciones"];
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
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.Add(new MySqlParameter("@codigo", codigo));
                comando.Parameters.Add(new MySqlParameter("@nombre", nombre));
                comando.Parameters.Add(new MySqlParameter("@familia", familia));
                comando.Parameters.Add(new MySqlParameter("@nfamilia", nombre_familia));
                comando.Parameters.Add(new MySqlParameter("@unidad", unidad));
                comando.Parameters.Add(new MySqlParameter("@insumo", insumo));
                comando.Parameters.Add(new MySqlParameter("@precio", precio));
                comando.Parameters.Add(new MySqlParameter("@ninsumo", nombre_insumo));
                comando.Parameters.Add(new MySqlParameter("@pesogrs", pesogrs));
                comando.Parameters.Add(new MySqlParameter("@observaciones", observaciones));
                comando.Parameters.Add(new MySqlParameter("@presentacion", presentacion));
                comando.Parameters.Add(new MySqlParameter("@indcabezaesquelon", indcabezaesquelon));
                // ultmodificacion takes the web server's local clock, not the database's NOW().
                comando.Parameters.Add(new MySqlParameter("@ultmodificacion", DateTime.Now));
                comando.Parameters.Add(new MySqlParameter("@preciorestaurant", precio_restaurant));
                comando.Parameters.Add(new MySqlParameter("@lista", restaurant)); //guarda 0 o 1 segun check
                comando.ExecuteNonQuery();
                ok = "1";
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                ok = "-1";
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(new { proceso = ok, mensaje = msg });
        }

        /// <summary>
        /// POST-only update of every product column from the form, matched on codigo. Returns 1
        /// once the UPDATE has run, -1 on exception or without a session.
        /// </summary>
        [HttpPost]
        public ActionResult ModificarProducto(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                string codigo = form_["codigo"];
                string nombre = form_["nombre"];
                string unidad = form_["unidad"];
                string insumo = form_["insumo"];
                string precio = form_["precioventa"];
                string restaurant = form_["restaurant"];
                string presentacion = form_["presentacion"];
                // "12.500" becomes "12500"; a missing field throws on null and the action returns
                // -1.
                string precio_restaurant = form_["precio_restaurant"].Replace(".", "");
                string familia = form_["familia"];
                string nombre_familia = form_["nombre_familia"];
                // Commas become dots, so "1234,5" is sent as "1234.5"; this is the value bound to
                // @precio, while the precio variable above is not bound.
                string precioventa = form_["precioventa"].Replace(",", ".");
                string nombre_insumo = form_["nombre_insumo"];
                string pesogrs = form_["pesogrs"];
                string indcabezaesquelon = form_["indcabezaesquelon"];
                string observaciones = form_["observaciones"];
                conexion.conectar();
                string SQL = "UPDATE productos ";
                // codigo is set to the same value it is matched on, so this action can never
                // change a product's code.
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
                SQL += " WHERE codigo = @codigo";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.Add(new MySqlParameter("@codigo", codigo));
                comando.Parameters.Add(new MySqlParameter("@nombre", nombre));
                comando.Parameters.Add(new MySqlParameter("@familia", familia));
                comando.Parameters.Add(new MySqlParameter("@nfamilia", nombre_familia));
                comando.Parameters.Add(new MySqlParameter("@unidad", unidad));
                comando.Parameters.Add(new MySqlParameter("@insumo", insumo));
                comando.Parameters.Add(new MySqlParameter("@precio", precioventa));
                comando.Parameters.Add(new MySqlParameter("@ninsumo", nombre_insumo));
                comando.Parameters.Add(new MySqlParameter("@pesogrs", pesogrs));
                comando.Parameters.Add(new MySqlParameter("@observaciones", observaciones));
                comando.Parameters.Add(new MySqlParameter("@presentacion", presentacion));
                comando.Parameters.Add(new MySqlParameter("@indcabezaesquelon", indcabezaesquelon));
                comando.Parameters.Add(new MySqlParameter("@ultmodificacion", DateTime.Now));
                comando.Parameters.Add(new MySqlParameter("@preciorestaurant", precio_restaurant));
                comando.Parameters.Add(new MySqlParameter("@lista", restaurant));//guarda 0 o 1 según checkbox
                comando.ExecuteNonQuery();
                ok = 1;
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(ok);
        }
        /// <summary>
        /// POST-only delete of a product by form codigo. Answers 1 after the DELETE, -1 without a
        /// session, or the exception message text on failure.
        /// </summary>
        [HttpPost]
        public ActionResult EliminarProducto(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            try
            {
                string codigo = form_["codigo"];
                int ifexiste = 2;
                if (ifexiste == 1)
                {
                    //ya existen datos relacionados con este, no se puede eliminar
                    ok = 2;
                }
                else if (ifexiste == -1)
                {
                    //  error en la consulta
                    ok = -1;
                }
                else
                {
                    conexion.conectar();
                    string SQL = "DELETE FROM productos WHERE codigo =@codigo";
                    MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                    comando.Parameters.AddWithValue("@codigo", codigo);
                    comando.ExecuteScalar();
                    ok = 1;
                    conexion.cerrar();
                }
                return Json(ok);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
        }

        /// <summary>
        /// Reports whether a presentation appears in pedidosd rows of tipomov 'P': 1 when at least
        /// one exists, 0 when none, -1 when the query fails. LIMIT 1 keeps the fetched table to a
        /// single row, which is enough for a yes/no answer.
        /// </summary>
        public int VerificaDatosRelacionPresentacion(string codigo)
        {
            Int32 ok = 0;
            int cuantos = 0;
            DataTable dt = new DataTable();
            try
            {
                string SQL = "SELECT registro FROM pedidosd WHERE presentacion = @codigo AND tipomov='P' LIMIT 1 ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                conexion.cerrar();
                da.Fill(dt);
                cuantos = dt.Rows.Count;
                if (cuantos > 0)
                {
                    ok = 1;
                }
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            return ok;
        }
        /// <summary>
        /// Same check as VerificaDatosRelacionPresentacion but on pedidosd.codigo, answering 1 for
        /// a referenced product, 0 for none and -1 on error.
        /// </summary>
        public int VerificaDatosRelacionProducto(string codigo)
        {
            Int32 ok = 0;
            int cuantos = 0;
            DataTable dt = new DataTable();
            try
            {
                string SQL = "SELECT registro FROM pedidosd WHERE (codigo = @codigo AND tipomov='P') LIMIT 1 ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                conexion.cerrar();
                da.Fill(dt);
                cuantos = dt.Rows.Count;
                if (cuantos > 0)
                {
                    ok = 1;
                }
            }
            catch (Exception ex)
            {
                ok = -1;
            }
            return ok;
        }
        // VERIFICA EXISTENCIA
        public ActionResult codigo_existe_producto(FormCollection form_)
        {
            // Answers 2 when the code already exists in productos and 1 when it is free.
            // VerificaExistenciaCodigoProducto returns false on a query error, so a failed check
            // is reported as 1, the same as a free code.
            String codigo = form_["codigo"];
            bool existe = false;
            int ok = 2;
            existe = VerificaExistenciaCodigoProducto(codigo);
            if (existe == true)
            {
                ok = 2;
            }
            else
            {
                ok = 1;
            }
            return Json(ok);
        }

        /// <summary>
        /// True when any productos row has this codigo. Any exception yields false, which callers
        /// cannot tell apart from a code that does not exist.
        /// </summary>
        public bool VerificaExistenciaCodigoProducto(string codigo)
        {
            bool flag = false;
            int cuantos = 0;
            DataTable dt = new DataTable();
            try
            {
                string SQL = "SELECT codigo FROM productos  WHERE (codigo= @codigo) ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                conexion.cerrar();
                da.Fill(dt);
                cuantos = dt.Rows.Count;
                if (cuantos > 0)
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Returns insumos as JSON, with GET allowed. An empty string returns all of them; any
        /// other text filters by substring. Errors are swallowed and whatever was collected so far,
        /// usually an empty list, is returned.
        /// </summary>
        public JsonResult GetInsumo(string nombre_insumo)
        {
            List<InsumosModels> insumo = new List<InsumosModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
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
                    // A null nombre_insumo also lands here: C# concatenates null as empty text,
                    // giving "%%", which matches every non-null name. % and _ typed by the user
                    // keep their LIKE meaning because they are not escaped.
                    SQL = "SELECT codigo,nombre FROM insumos WHERE nombre LIKE @nombre";
                    conexion.conectar();
                    MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                    da.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_insumo + "%");
                    conexion.cerrar();
                    da.Fill(dt);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    insumo.Add(new InsumosModels
                    {
                        codigo = dr[0].ToString(),
                        nombre = dr[1].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message.ToString();
            }
            return Json(insumo, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns every insumo as codigo and nombre for GET requests; a query error yields an
        /// empty list.
        /// </summary>
        public JsonResult GetInsumoProd()
        {
            List<InsumosModels> insumo = new List<InsumosModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT codigo,nombre FROM insumos";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                conexion.cerrar();
                da.Fill(dt);
                foreach (DataRow dr in dt.Rows)
                {
                    insumo.Add(new InsumosModels
                    {
                        codigo = dr[0].ToString(),
                        nombre = dr[1].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message.ToString();
            }
            return Json(insumo, JsonRequestBehavior.AllowGet);
        }

        // Insumos

        [HttpPost]
        public ActionResult GuardarInsumo(FormCollection form_)
        {
            // POST-only insert of an insumo by nombre. Answers 1 on success, -1 without a session,
            // or the exception message text on failure; the returns inside try and catch still run
            // finally, so the connection is closed in both cases.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                conexion.conectar();
                string nombre = form_["nombre"];
                string SQL = "INSERT INTO insumos (nombre) VALUES(@nombre)";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@nombre", nombre);
                comando.ExecuteScalar();
                ok = 1;
                return Json(ok);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// POST-only rename of an insumo chosen by form codigo, with the same 1, -1 or message-text
        /// answers as GuardarInsumo.
        /// </summary>
        [HttpPost]
        public ActionResult ModificarInsumo(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            DataTable dt = new DataTable();
            try
            {
                conexion.conectar();
                string nombre = form_["nombre"];
                string codigo = form_["codigo"];
                string SQL = "UPDATE insumos SET nombre = @nombre WHERE codigo = @codigo";
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@nombre", nombre);
                comando.Parameters.AddWithValue("@codigo", codigo);
                comando.ExecuteScalar();
                ok = 1;
                return Json(ok);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// POST-only delete of an insumo that is refused while products still use it. Answers 2
        /// when products reference it, -1 when the check query failed or without a session, 1 after
        /// the delete, or the exception message if the delete throws.
        /// </summary>
        [HttpPost]
        public ActionResult EliminarInsumo(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int ok = 0;
            try
            {
                string codigo = form_["codigo"];
                // The check opens and closes conexion on its own, so it finishes before the delete
                // below opens the connection again.
                int ifexiste = VerificaDatosRelacionInsumo(codigo);

                if (ifexiste == 1)
                {
                    //ya existen datos relacionados con este, no se puede eliminar
                    ok = 2;
                }
                else if (ifexiste == -1)
                {
                    //  error en la consulta
                    ok = -1;
                }
                else
                {
                    string SQL = "DELETE FROM insumos WHERE codigo =@codigo";
                    conexion.conectar();
                    MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                    comando.Parameters.AddWithValue("@codigo", codigo);
                    comando.ExecuteScalar();
                    conexion.cerrar();

                    ok = 1;
                }
                return Json(ok);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
        }

        /// <summary>
        /// Returns 1 when at least one product has this insumo, 0 when none and -1 on a query
        /// error. Unlike the other checks, Fill runs on the connection while it is still open, and
        /// finally closes it after either return.
        /// </summary>
        public int VerificaDatosRelacionInsumo(string codigo)
        {
            Int32 ok = 0;
            int cuantos = 0;
            DataTable dt = new DataTable();
            try
            {
                string SQL = "SELECT codigo FROM productos WHERE (insumo = @codigo) ";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                da.Fill(dt);
                cuantos = dt.Rows.Count;
                if (cuantos > 0)
                {
                    ok = 1;
                }
                return ok;
            }
            catch (Exception ex)
            {
                ok = -1;
                return ok;
            }
            finally
            {
                conexion.cerrar();
            }
        }

        // Unidades
        public JsonResult GetUnidades()
        {
            // Returns the nombre of every row in unidades as JSON for GET requests; a query error
            // yields an empty list.
            List<UnidadesModels> unidad = new List<UnidadesModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT nombre FROM unidades";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                conexion.cerrar();
                da.Fill(dt);
                foreach (DataRow dr in dt.Rows)
                {
                    unidad.Add(new UnidadesModels
                    {
                        nombre = dr[0].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message.ToString();
            }
            return Json(unidad, JsonRequestBehavior.AllowGet);
        }
        // Presentaciones

        public JsonResult GetPresentacionesCodPres(string codigoproducto)
        {
            // Returns the codigo and nombre of the presentations linked to one product, without
            // rendimiento, as JSON for GET requests. A product with no links gives an empty list,
            // and so does a query error.
            List<PresentacionesModels> presentacion = new List<PresentacionesModels>();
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
                MySqlCommand comando = new MySqlCommand(SQL, conexion.con);
                comando.Parameters.AddWithValue("@codigoproducto", codigoproducto);
                MySqlDataReader dr = comando.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        presentacion.Add(new PresentacionesModels
                        {
                            codigo = dr[0].ToString(),
                            nombre = dr.GetString(1)
                        });
                    }
                }
                conexion.cerrar();
            }
            catch (Exception ex)
            {
                string msg = ex.Message.ToString();
            }
            return Json(presentacion, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetPresentaciones()
        {
            // Only presentations with normeria=1 are returned, unlike
            // partialListadoPresentaciones, which lists all of them.
            List<PresentacionesModels> presentacion = new List<PresentacionesModels>();
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT codigo,nombre FROM presentaciones WHERE normeria=1";
                conexion.conectar();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.con);
                conexion.cerrar();
                da.Fill(dt);
                foreach (DataRow dr in dt.Rows)
                {
                    presentacion.Add(new PresentacionesModels
                    {
                        codigo = dr[0].ToString(),
                        nombre = dr[1].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message.ToString();
            }
            return Json(presentacion, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Excel_PreciosRestaurant()
        {
            // Builds the restaurant price list as an .xlsx download. The workbook is saved under
            // Upload/Excel, read back into memory, the file deleted and its bytes returned. Row 1
            // holds the title and logo, row 3 the headers, and products start at row 4.
            String patchlocal = Server.MapPath("~/Upload/Excel/");
            string Error = "";
            try
            {
                Int32 t = 10;
                if (patchlocal.Contains("~"))
                    patchlocal = Server.MapPath(patchlocal);
                DateTime hoy = DateTime.Now;
                string fechahoy = hoy.ToString("dd-MM-yyyy");
                // The name carries the day only, for example "Lista de Precios-07-03-2025.xlsx",
                // so downloads made on the same day use the same path.
                string nombrelocal = "Lista de Precios-" + fechahoy + ".xlsx";
                string rutafisica = patchlocal + nombrelocal;
                XLWorkbook wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("Libro");
                ws.Cell(1, 2).Value = "LISTA DE PRECIOS RESTAURANT - " + fechahoy;
                ws.Cell(1, 2).Style.Font.FontSize = 14;
                ws.Cell(1, 2).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                ws.Cell(1, 2).Style.Font.Bold = true;
                ws.Range("D1:J1").Row(1).Merge();
                string pathimg = "~/images/ZenreRex.png";
                if (pathimg.Contains("~"))
                    pathimg = Server.MapPath(pathimg);
                // The logo is placed at A1 at 65 by 65 pixels, which the 45-point rows 1 and 2
                // leave room for.
                var ima = ws.AddPicture(pathimg).MoveTo(ws.Cell("A1")).WithSize(65, 65);
                ws.Rows("1").Height = 45;
                ws.Rows("2").Height = 45;
                // ini starts at the header row and is increased before each product is written, so
                // the first product lands on row 4; hasta 6 makes the header loops cover columns 1
                // to 5.
                int ini = 3;
                int hasta = 6;
                ws.Style.Font.SetFontName("Arial");
                ws.Cell(3, 1).Value = "Codigo";
                ws.Cell(3, 2).Value = "Nombre";
                ws.Cell(3, 3).Value = "Und";
                ws.Cell(3, 4).Value = "Precio";
                ws.Cell(3, 5).Value = "Costo";
                for (int h = 1; h < hasta; h++)
                {
                    ws.Cell(3, h).Style.Font.FontSize = t;
                    ws.Cell(3, h).Style.Alignment.WrapText = true;
                    ws.Cell(3, h).Style.Fill.BackgroundColor = XLColor.Orange;
                }
                ws.Rows("3").Height = 33;
                for (int h = 1; h < hasta; h++)
                {
                    ws.Cell(3, h).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    ws.Cell(3, h).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Center);
                    ws.Cell(3, h).Style.Font.Bold = true;
                    ws.Cell(3, h).Style.Font.FontColor = XLColor.Black;
                    ws.Cell(3, h).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                }
                DataTable dt;
                {
                    dt = new DataTable();
                    string SQL = "";
                    SQL += " SELECT";
                    SQL += " productos.codigo,";
                    SQL += " productos.nombre,";
                    SQL += " productos.unidad,";
                    SQL += " productos.preciorestaurant,";
                    SQL += " productos.costo";
                    // Only in-stock rows with a nonzero precio and lista=1 are exported, ordered
                    // by code, which matches the restaurant filter of
                    // partialListadePreciosRestaurant.
                    SQL += " from productos WHERE productos.precio<>0 and productos.agotado=0 AND lista=1";
                    SQL += " order by codigo";
                    conexion.conectar();
                    using (MySqlCommand cmd = new MySqlCommand(SQL, conexion.con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            using (MySqlDataReader rds = cmd.ExecuteReader())
                            {
                                while (rds.Read())
                                {
                                    string codigo = rds["codigo"].ToString();
                                    string nombre = rds["nombre"].ToString();
                                    string unidad = rds["unidad"].ToString();
                                    // Every value is read as text with ToString, so a NULL column
                                    // becomes an empty cell instead of an error.
                                    string precio = rds["preciorestaurant"].ToString();
                                    string costo = rds["costo"].ToString();
                                    ini = ini + 1;
                                    ws.Cell(ini, 1).Value = codigo;
                                    ws.Cell(ini, 2).Value = nombre;
                                    ws.Cell(ini, 3).Value = unidad;
                                    ws.Cell(ini, 4).Value = precio;
                                    ws.Cell(ini, 5).Value = costo;
                                    // Columns 4 and 5, price and cost, get a thousands-grouped
                                    // whole-number format and centred alignment for each data row.
                                    for (int h = 4; h < 6; h++)
                                    {
                                        ws.Cell(ini, h).Style.NumberFormat.Format = "#,##0";
                                        ws.Cell(ini, h).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                                    }
                                }
                            }
                        }
                        conexion.cerrar();
                    }
                }
                // AdjustToContents runs first, and the fixed widths that follow override it for
                // columns A to E.
                ws.Columns().AdjustToContents();
                ws.Columns("A").Width = 15.29;
                ws.Columns("B").Width = 60.29;
                ws.Columns("B").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Columns("C").Width = 15.29;
                ws.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Columns("D").Width = 15.29;
                ws.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Columns("E").Width = 15.29;
                ws.Columns("E").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                wb.SaveAs(rutafisica);
                byte[] fileBytes = System.IO.File.ReadAllBytes(rutafisica);
                System.IO.File.Delete(rutafisica);
                // Octet-stream with a file name makes the browser download the workbook rather
                // than display it.
                return File(fileBytes, System.Net.Mime.MediaTypeNames.Application.Octet, nombrelocal);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                // On failure the message is written to a file named wow_error in the same folder,
                // and the null result gives the client an empty response, since MVC turns a null
                // action result into an empty one.
                System.IO.File.WriteAllText(patchlocal + "wow_error", Error);
                return null;
            }
        }

        public ActionResult Excel_Precios()
        {
            // Builds the regular price list (lista=0) as an .xlsx download with the same layout
            // and temporary-file handling as Excel_PreciosRestaurant. Offer prices are resolved
            // partly in SQL and partly in C#.
            String patchlocal = Server.MapPath("~/Upload/Excel/");
            string Error = "";
            try
            {
                Int32 t = 10;
                if (patchlocal.Contains("~"))
                    patchlocal = Server.MapPath(patchlocal);
                DateTime hoy = DateTime.Now;
                string fechahoy = hoy.ToString("dd-MM-yyyy");
                string nombrelocal = "Lista de Precios-" + fechahoy + ".xlsx";
                string rutafisica = patchlocal + nombrelocal;
                XLWorkbook wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("Libro");
                ws.Cell(1, 2).Value = "LISTA DE PRECIOS - " + fechahoy;
                ws.Cell(1, 2).Style.Font.FontSize = 14;
                ws.Cell(1, 2).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                ws.Cell(1, 2).Style.Font.Bold = true;
                ws.Range("D1:J1").Row(1).Merge();
                string pathimg = "~/images/ZenreRex.png";
                if (pathimg.Contains("~"))
                    pathimg = Server.MapPath(pathimg);
                var ima = ws.AddPicture(pathimg).MoveTo(ws.Cell("A1")).WithSize(65, 65);
                ws.Rows("1").Height = 45;
                ws.Rows("2").Height = 45;
                int ini = 3;
                int hasta = 6;
                ws.Style.Font.SetFontName("Arial");
                ws.Cell(3, 1).Value = "Codigo";
                ws.Cell(3, 2).Value = "Nombre";
                ws.Cell(3, 3).Value = "Und";
                ws.Cell(3, 4).Value = "Precio";
                ws.Cell(3, 5).Value = "Costo";
                for (int h = 1; h < hasta; h++)
                {
                    ws.Cell(3, h).Style.Font.FontSize = t;
                    ws.Cell(3, h).Style.Alignment.WrapText = true;
                    ws.Cell(3, h).Style.Fill.BackgroundColor = XLColor.Orange;
                }
                ws.Rows("3").Height = 33;
                for (int h = 1; h < hasta; h++)
                {
                    ws.Cell(3, h).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    ws.Cell(3, h).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Center);
                    ws.Cell(3, h).Style.Font.Bold = true;
                    ws.Cell(3, h).Style.Font.FontColor = XLColor.Black;
                    ws.Cell(3, h).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                }
                DataTable dt;
                {
                    dt = new DataTable();
                    string SQL = "";
                    SQL += " SELECT";
                    SQL += " productos.codigo,";
                    SQL += " productos.nombre,";
                    SQL += " productos.unidad,";
                    SQL += " CASE ";
                    // Fixed-price offers (tipooferta other than 1) are applied in SQL by returning
                    // preciooferta as precio; percentage offers keep the list price here and are
                    // reduced in the loop below.
                    SQL += " WHEN productos.oferta=1 AND productos.venceoferta >= NOW() AND productos.tipooferta<>1 THEN productos.preciooferta ";
                    SQL += " ELSE productos.precio ";
                    SQL += " END ";
                    SQL += " AS precio,";
                    // tipooferta is reported only while the offer is active; otherwise it comes
                    // back as 0, so an expired percentage offer is not applied.
                    SQL += " IF(productos.oferta=1 AND productos.venceoferta >= NOW(), productos.tipooferta, 0) AS tipooferta,";
                    SQL += " productos.preciooferta,";
                    SQL += " productos.costo";
                    SQL += " from productos WHERE productos.precio<>0 and productos.agotado=0 and lista=0";
                    SQL += " order by codigo";
                    Int32 tipooferta = 0;
                    double precior = 0, preciodesc = 0, precion = 0;
                    conexion.conectar();
                    using (MySqlCommand cmd = new MySqlCommand(SQL, conexion.con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            using (MySqlDataReader rds = cmd.ExecuteReader())
                            {
                                while (rds.Read())
                                {
                                    tipooferta = Convert.ToInt16(rds["tipooferta"]);
                                    precior = Convert.ToDouble(rds["precio"]);
                                    preciodesc = Convert.ToDouble(rds["preciooferta"]);
                                    //Aca ver si el precio tiene oferta o no
                                    if (tipooferta == 1)
                                    {
                                        // Percentage reduction rounded half away from zero: precio
                                        // 12990 at 15 percent is 12990 - 1948.5 = 11041.5, rounded
                                        // to 11042, the same result the SQL FLOOR(x + 0.5) gives
                                        // in the PDF for positive prices.
                                        precion = precior - ((precior * preciodesc) / 100);
                                        precion = Math.Round(precion, 0, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        precion = precior;
                                    }

                                    string codigo = rds["codigo"].ToString();
                                    string nombre = rds["nombre"].ToString();
                                    string unidad = rds["unidad"].ToString();
                                    // The price goes into the cell as a number, while costo is
                                    // still written as text, as in the restaurant export.
                                    double precio = precion;
                                    string costo = rds["costo"].ToString();

                                    ini = ini + 1;
                                    ws.Cell(ini, 1).Value = codigo;
                                    ws.Cell(ini, 2).Value = nombre;
                                    ws.Cell(ini, 3).Value = unidad;
                                    ws.Cell(ini, 4).Value = precio;
                                    ws.Cell(ini, 5).Value = costo;

                                    for (int h = 4; h < 6; h++)
                                    {
                                        // The same two-column format as the restaurant export is
                                        // applied to each data row.
                                        ws.Cell(ini, h).Style.NumberFormat.Format = "#,##0";
                                        ws.Cell(ini, h).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                                    }
                                }
                            }
                        }
                        conexion.cerrar();
                    }
                }
                ws.Columns().AdjustToContents();
                ws.Columns("A").Width = 15.29;
                ws.Columns("B").Width = 60.29;
                ws.Columns("B").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Columns("C").Width = 15.29;
                ws.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Columns("D").Width = 15.29;
                ws.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Columns("E").Width = 15.29;
                ws.Columns("E").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                wb.SaveAs(rutafisica);

                byte[] fileBytes = System.IO.File.ReadAllBytes(rutafisica);
                System.IO.File.Delete(rutafisica);
                return File(fileBytes, System.Net.Mime.MediaTypeNames.Application.Octet, nombrelocal);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                System.IO.File.WriteAllText(patchlocal + "wow_error", Error);
                return null;
            }
        }

        public JsonResult Leer_Producto_Norvidex(string codigo)
        {
            // Looks up one code in the existencias table through the second connection pair
            // (conem). Returns proceso "1" with nombre and unidad when found, "0" when not found,
            // and "-1" with the exception message on error. The Json call does not allow GET, so
            // this has to be requested with POST.
            string nombre = "";
            string unidad = "";
            string ok = "0";
            // mensaje stays "NO EXISTE CODIGO" even when the code is found; only proceso tells the
            // outcomes apart.
            string msg = "NO EXISTE CODIGO";
            DataTable dt = new DataTable();
            try
            {
                string SQL = "";
                SQL = "SELECT nombre,unidad FROM existencias where codigo=@codigo";
                conexion.conectar_norvidex();
                MySqlDataAdapter da = new MySqlDataAdapter(SQL, conexion.conem);
                da.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                da.Fill(dt);
                // If several rows share the code, the last one read supplies nombre and unidad.
                foreach (DataRow dr in dt.Rows)
                {
                    nombre = dr[0].ToString();
                    unidad = dr[1].ToString();
                    ok = "1";
                }
                return Json(new { proceso = ok, mensaje = msg, nombre = nombre, unidad = unidad });
            }
            catch (Exception ex)
            {
                ok = "-1";
                msg = ex.Message.ToString();
                return Json(new { proceso = ok, mensaje = msg, nombre = nombre, unidad = unidad });
            }
            finally
            {
                // Closes the second connection in every case, including after the returns inside
                // try and catch.
                conexion.cerrar_norvidex();
            }
        }

        //Impresion de Listado De Precios Restaurant
        public FileResult PDFListadePreciosRestaurant(string ordenamiento)
        {
            // Builds the restaurant price list PDF in memory on a tall 400 by 1520 point page with
            // 18-point side margins and 25-point top and bottom margins. A title image, a
            // four-column table (type, name, restaurant price, unit) and a closing note are added,
            // and the footer blob from parametros is drawn on each page by HeaderFooterPrecios. No
            // try/catch surrounds the work, so any error propagates to MVC's error handling.
            using (MemoryStream stream = new System.IO.MemoryStream())
            {
                int anchoformato = 400;
                int largoformato = 1520;
                int izquierdo = 18;
                int derecho = 18;
                int superior = 25;
                int inferior = 25;
                Rectangle rec = new Rectangle(anchoformato, largoformato);
                Document docu = new Document(rec, izquierdo, derecho, superior, inferior);
                byte[] encabezado = null;
                byte[] footer = null;
                conexion.conectar();
                string SQL;
                // Reads the header and footer images stored in the first parametros row; if there
                // is no row, both stay null.
                SQL = "SELECT encabezadoprecios, footerprecios FROM parametros LIMIT 1";
                using (MySqlCommand SQLcmd = new MySqlCommand(SQL, conexion.con))
                {
                    using (MySqlDataReader DTr = SQLcmd.ExecuteReader())
                    {
                        if (DTr.Read())
                        {
                            // The casts expect BLOB values; a NULL column cannot be cast to byte[]
                            // and throws.
                            encabezado = (byte[])DTr["encabezadoprecios"];
                            footer = (byte[])DTr["footerprecios"];
                        }
                    }
                }
                conexion.cerrar();
                // The writer must be attached and the page event set before Open, so the event
                // already runs for the first page.
                PdfWriter writer = PdfWriter.GetInstance(docu, stream);
                writer.PageEvent = new HeaderFooterPrecios(footer);
                docu.Open();
                //Encabezado con Imagen
                PdfPTable tblencabezado = new PdfPTable(1);
                tblencabezado.WidthPercentage = 100;
                tblencabezado.HorizontalAlignment = Element.ALIGN_CENTER;
                tblencabezado.SpacingBefore = 20f;
                tblencabezado.SpacingAfter = 0f;
                PdfPCell celdaLogo = new PdfPCell();
                celdaLogo.Border = 0;
                Image LogoEncabezado = Image.GetInstance(Server.MapPath("~/Upload/logo_obtarix.png")); //Membrete Superior                    
                LogoEncabezado.ScaleAbsolute(400f, 10f);
                LogoEncabezado.Alignment = Element.ALIGN_CENTER;
                celdaLogo.AddElement(LogoEncabezado);
                tblencabezado.AddCell(celdaLogo);
                docu.Add(tblencabezado);

                //Creando la estructura para encabezado
                PdfPTable tblestructura = new PdfPTable(4);
                // Relative widths summing to 100: at WidthPercentage 100 of the 364 points between
                // margins (400 - 18 - 18), the columns are 72.8, 182, 72.8 and 36.4 points wide.
                float[] widths = new float[] { 20f, 50f, 20f, 10f };
                tblestructura.SetWidths(widths);
                tblestructura.WidthPercentage = 100;
                tblestructura.HorizontalAlignment = Element.ALIGN_LEFT;
                tblestructura.SpacingBefore = 20f;
                tblestructura.SpacingAfter = 30f;
                PdfPCell celda = new PdfPCell();
                celda = new PdfPCell();
                celda.AddElement(new Chunk("PRODUCTO", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                celda = new PdfPCell();
                celda.AddElement(new Chunk("DETALLE", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                celda = new PdfPCell();
                celda.AddElement(new Chunk("PRECIO", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                celda = new PdfPCell();
                celda.AddElement(new Chunk("UN", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                Font fuentepreciosn = FontFactory.GetFont("Arial", 8, Font.NORMAL, iTextSharp.text.BaseColor.Black);
                DataTable dt = new DataTable();
                string SQLPreciosn = "";
                SQLPreciosn = "SELECT insumos.tipo,productos.nombre,";
                SQLPreciosn += "productos.preciorestaurant,";
                SQLPreciosn += "productos.unidad,";
                SQLPreciosn += "productos.preciooferta,";
                SQLPreciosn += "productos.lista";
                // The comma join with productos.insumo=insumos.codigo drops products whose insumo
                // has no matching row, unlike the LEFT JOIN used in partialListadoProductos.
                SQLPreciosn += " FROM productos,insumos where productos.precio<>0 and productos.agotado=0 AND productos.insumo=insumos.codigo AND lista=1";
                // "1" sorts by insumos.tipo then name, "2" and "3" by restaurant price up or down;
                // any other value adds no ORDER BY, leaving row order to MySQL.
                if (ordenamiento == "1")
                {
                    SQLPreciosn += " order by 1,2";
                }
                else if (ordenamiento == "2")
                {
                    SQLPreciosn += " order by preciorestaurant ASC";
                }
                else if (ordenamiento == "3")
                {
                    SQLPreciosn += " order by preciorestaurant DESC";
                }
                conexion.conectar();
                MySqlDataAdapter cmdPreciosn = new MySqlDataAdapter(SQLPreciosn, conexion.con);
                conexion.cerrar();
                cmdPreciosn.Fill(dt);
                double precion = 0;
                BaseColor color = null;
                foreach (DataRow dr in dt.Rows)
                {
                    // Only a tipo of "1" prints PESCADOS; every other value, NULL included, prints
                    // MARISCOS.
                    Chunk Texto = new Chunk((dr[0].ToString() == "1" ? "PESCADOS" : "MARISCOS"), fuentepreciosn);
                    // Convert.ToInt32 rounds half to even before the value is stored in a double,
                    // so 12500.5 prints as 12500 and 12501.5 as 12502.
                    precion = Convert.ToInt32(dr["preciorestaurant"]);
                    celda = new PdfPCell();
                    celda.AddElement(Texto);

                    if (dr[0].ToString() == "1")
                    {
                        //PESCADOS
                        celda.BackgroundColor = new BaseColor(255, 156, 1);
                    }
                    else
                    {
                        celda.BackgroundColor = new BaseColor(51, 240, 155);
                    }
                    tblestructura.AddCell(celda);
                    Texto = new Chunk(dr[1].ToString(), fuentepreciosn);
                    celda = new PdfPCell();
                    // color is never assigned in this method, so the name, price and unit cells
                    // keep the default background; only the type cell is coloured.
                    celda.BackgroundColor = color;
                    celda.AddElement(Texto);
                    tblestructura.AddCell(celda);
                    Paragraph p = new Paragraph();

                    p.Clear();
                    p.Font = new Font(FontFactory.GetFont("Arial", 10, Font.NORMAL));
                    p.Alignment = Element.ALIGN_RIGHT;
                    // The SQL filters on precio, not preciorestaurant, so a product with a zero
                    // restaurant price reaches this point and prints "Agotado".
                    if (precion == 0)
                    {
                        p.Add(new Chunk("Agotado", p.Font));
                    }
                    else
                    {
                        // "N0" uses the current thread culture for grouping, so 12500 prints as
                        // "12,500" or "12.500" depending on the server's culture.
                        p.Add(new Chunk(precion.ToString("N0"), p.Font));
                    }
                    celda = new PdfPCell();
                    celda.BackgroundColor = color;
                    celda.AddElement(p);
                    tblestructura.AddCell(celda);

                    p = new Paragraph();
                    p.Font = new Font(FontFactory.GetFont("Arial", 10, Font.NORMAL));
                    p.Add(new Chunk(dr[3].ToString(), p.Font));
                    celda = new PdfPCell();
                    celda.BackgroundColor = color;
                    celda.AddElement(p);
                    tblestructura.AddCell(celda);
                }

                docu.Add(tblestructura);
                //Footer
                fuentepreciosn = FontFactory.GetFont("Arial", 6, Font.BOLD, iTextSharp.text.BaseColor.Black);
                // The header table variable is reused for the closing block: a note cell taking 75
                // percent of the width and an image cell taking 25 percent.
                tblencabezado = new PdfPTable(2);
                tblencabezado.WidthPercentage = 100;
                float[] widths2 = new float[] { 75f, 25f };
                tblencabezado.SetWidths(widths2);
                tblencabezado.HorizontalAlignment = Element.ALIGN_CENTER;
                tblencabezado.SpacingBefore = 20f;
                tblencabezado.SpacingAfter = 0f;
                celdaLogo = new PdfPCell();
                fuentepreciosn = FontFactory.GetFont("Arial", 6, Font.BOLD, new BaseColor(0, 0, 0));
                Font font = FontFactory.GetFont("Helvetica-Bold", 9, new BaseColor(16, 28, 68));
                Font font2 = FontFactory.GetFont("Helvetica", 9, new BaseColor(1, 6, 26));
                Phrase texto = new Phrase();
                // Line spacing is 1.5 times the 9-point font, 13.5 points.
                texto.Leading = 1.5f * 9;
                texto.Add(new Chunk("IMPORTANTE: ", font));
                texto.Add(new Chunk("Respecto a cada producto se deber\u00e1 especificar el corte deseado. Se\u00f1alando: Con piel, Sin piel, Tronco, Medallones. Tambi\u00e9n agregar si desea incluir subproductos.", font2));
                celdaLogo.BackgroundColor = BaseColor.White;
                celdaLogo.Border = 0;
                celdaLogo.AddElement(texto);
                tblencabezado.AddCell(celdaLogo);
                PdfPCell cel = new PdfPCell();
                cel.Border = 0;
                Image imgDolar = Image.GetInstance(Server.MapPath("~/Upload/circulo_fresco.png"));
                imgDolar.ScaleAbsolute(70f, 10f);
                imgDolar.Alignment = Element.ALIGN_RIGHT;
                cel.AddElement(imgDolar);
                cel.Border = Rectangle.BOX;
                cel.BackgroundColor = BaseColor.White;
                cel.Border = 0;
                tblencabezado.AddCell(cel);
                docu.Add(tblencabezado);
                // Close writes the end of the PDF into the stream; MemoryStream.ToArray still
                // works after the writer has closed the stream.
                docu.Close();
                return File(stream.ToArray(), "application/pdf", "Precios.pdf");
            }
        }

        //Impresion de Listado De Precios
        public FileResult PDFListadePrecios(string ordenamiento)
        {
            // Same PDF layout as PDFListadePreciosRestaurant for the regular list (lista=0), with
            // the header image taken from the encabezadoprecios blob, active offers highlighted in
            // yellow with "(Oferta)" after the name, and two extra sort orders.
            using (MemoryStream stream = new System.IO.MemoryStream())
            {
                int anchoformato = 400;
                int largoformato = 1520;
                int izquierdo = 18;
                int derecho = 18;
                int superior = 25;
                int inferior = 25;
                Rectangle rec = new Rectangle(anchoformato, largoformato);
                Document docu = new Document(rec, izquierdo, derecho, superior, inferior);
                byte[] encabezado = null;
                byte[] footer = null;
                conexion.conectar();
                string SQL;
                SQL = "SELECT encabezadoprecios, footerprecios FROM parametros LIMIT 1";
                using (MySqlCommand SQLcmd = new MySqlCommand(SQL, conexion.con))
                {
                    using (MySqlDataReader DTr = SQLcmd.ExecuteReader())
                    {
                        if (DTr.Read())
                        {
                            encabezado = (byte[])DTr["encabezadoprecios"];
                            footer = (byte[])DTr["footerprecios"];
                        }
                    }
                }
                conexion.cerrar();
                PdfWriter writer = PdfWriter.GetInstance(docu, stream);
                writer.PageEvent = new HeaderFooterPrecios(footer);
                docu.Open();
                //Encabezado con Imagen
                PdfPTable tblencabezado = new PdfPTable(1);
                tblencabezado.WidthPercentage = 100;
                tblencabezado.HorizontalAlignment = Element.ALIGN_CENTER;
                tblencabezado.SpacingBefore = 20f;
                tblencabezado.SpacingAfter = 0f;
                PdfPCell celdaLogo = new PdfPCell();
                celdaLogo.Border = 0;
                // The header image is built from the stored blob, so a missing parametros row or
                // NULL column makes this call fail.
                Image LogoEncabezado = Image.GetInstance(encabezado); //Membrete Superior                    
                LogoEncabezado.ScaleAbsolute(400f, 10f);
                LogoEncabezado.Alignment = Element.ALIGN_CENTER;
                celdaLogo.AddElement(LogoEncabezado);
                tblencabezado.AddCell(celdaLogo);
                docu.Add(tblencabezado);

                //Creando la estructura para encabezado
                PdfPTable tblestructura = new PdfPTable(4);
                float[] widths = new float[] { 20f, 50f, 20f, 10f };
                tblestructura.SetWidths(widths);
                tblestructura.WidthPercentage = 100;
                tblestructura.HorizontalAlignment = Element.ALIGN_LEFT;
                tblestructura.SpacingBefore = 4f;
                PdfPCell celda = new PdfPCell();
                celda = new PdfPCell();
                celda.AddElement(new Chunk("PRODUCTO", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                celda = new PdfPCell();
                celda.AddElement(new Chunk("DETALLE", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                celda = new PdfPCell();
                celda.AddElement(new Chunk("PRECIO", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                celda = new PdfPCell();
                celda.AddElement(new Chunk("UN", FontFactory.GetFont("Arial", 10, Font.BOLD, new BaseColor(16, 28, 68))));
                celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                tblestructura.AddCell(celda);
                Font fuenteprecios = FontFactory.GetFont("Arial", 8, Font.NORMAL, iTextSharp.text.BaseColor.Black);
                DataTable dt = new DataTable();
                string SQLPrecios = "";
                SQLPrecios = "SELECT insumos.tipo,productos.nombre,";
                SQLPrecios += "CASE ";
                // The same offer rule as partialListadePrecios: with tipooferta=1 and precio 12990
                // at 15 percent, FLOOR(11041.5 + 0.5) gives 11042; any other type prints
                // preciooferta as is.
                SQLPrecios += "WHEN productos.oferta=1 AND productos.venceoferta >= NOW() THEN IF(productos.tipooferta=1, FLOOR(productos.precio - productos.precio * productos.preciooferta / 100 + 0.5), productos.preciooferta) ";
                SQLPrecios += "ELSE productos.precio ";
                SQLPrecios += "END ";
                SQLPrecios += "AS precio,";
                SQLPrecios += "productos.unidad,";
                SQLPrecios += "CASE ";
                // 1 while an offer is active, 0 otherwise; it drives both the "4" and "5" sort
                // orders and the yellow highlighting below.
                SQLPrecios += "WHEN productos.oferta=1 AND productos.venceoferta >= NOW() THEN 1 ";
                SQLPrecios += "ELSE 0 ";
                SQLPrecios += "END ";
                SQLPrecios += "AS ofertavigente,";
                SQLPrecios += "productos.preciooferta,";
                SQLPrecios += "productos.lista";
                SQLPrecios += " FROM productos,insumos where productos.precio<>0 and productos.agotado=0 AND productos.insumo=insumos.codigo and lista=0";
                // "4" and "5" put active offers first and then sort by price ascending or
                // descending; a value outside 1 to 5 adds no ORDER BY.
                if (ordenamiento == "1")
                {
                    SQLPrecios += " order by 1,2";
                }
                else if (ordenamiento == "2")
                {
                    SQLPrecios += " order by precio ASC";
                }
                else if (ordenamiento == "3")
                {
                    SQLPrecios += " order by precio DESC";
                }
                else if (ordenamiento == "4")
                {
                    SQLPrecios += " order by ofertavigente DESC,precio ASC";
                }
                else if (ordenamiento == "5")
                {
                    SQLPrecios += " order by ofertavigente DESC,precio DESC";
                }
                conexion.conectar();
                MySqlDataAdapter cmdPrecios = new MySqlDataAdapter(SQLPrecios, conexion.con);
                conexion.cerrar();
                cmdPrecios.Fill(dt);
                double precio = 0;
                string oferta = "";
                BaseColor color = null;
                foreach (DataRow dr in dt.Rows)
                {
                    Chunk Texto = new Chunk((dr[0].ToString() == "1" ? "PESCADOS" : "MARISCOS"), fuenteprecios);
                    precio = Convert.ToInt32(dr["precio"]);

                    // The offer flag decides the suffix and background of the name, price and unit
                    // cells of this row; it is reset to white for rows without an offer.
                    if (dr["ofertavigente"].ToString() == "1")
                    {
                        oferta = " (Oferta)";
                        color = iTextSharp.text.BaseColor.Yellow;
                    }
                    else
                    {
                        oferta = "";
                        color = iTextSharp.text.BaseColor.White;
                    }

                    celda = new PdfPCell();
                    celda.AddElement(Texto);

                    // The type cell is white for PESCADOS and light grey for every other tipo,
                    // independent of the offer highlighting.
                    if (dr[0].ToString() == "1")
                    {
                        //PESCADOS
                        celda.BackgroundColor = iTextSharp.text.BaseColor.White;
                    }
                    else
                    {
                        celda.BackgroundColor = new BaseColor(220, 220, 220);
                    }
                    tblestructura.AddCell(celda);

                    Texto = new Chunk(dr[1].ToString() + oferta, fuenteprecios);
                    celda = new PdfPCell();
                    celda.BackgroundColor = color;
                    celda.AddElement(Texto);
                    tblestructura.AddCell(celda);
                    Paragraph p = new Paragraph();

                    p.Clear();
                    p.Font = new Font(FontFactory.GetFont("Arial", 10, Font.NORMAL));
                    p.Alignment = Element.ALIGN_RIGHT;
                    // precio can only be 0 here when an offer brings it there, since the SQL
                    // excludes rows whose list price is 0.
                    if (precio == 0)
                    {
                        p.Add(new Chunk("Agotado", p.Font));
                    }
                    else
                    {
                        p.Add(new Chunk(precio.ToString("N0"), p.Font));
                    }
                    celda = new PdfPCell();
                    celda.BackgroundColor = color;
                    celda.AddElement(p);
                    tblestructura.AddCell(celda);

                    p = new Paragraph();
                    p.Font = new Font(FontFactory.GetFont("Arial", 10, Font.NORMAL));
                    p.Add(new Chunk(dr[3].ToString(), p.Font));
                    celda = new PdfPCell();
                    celda.BackgroundColor = color;
                    celda.AddElement(p);
                    tblestructura.AddCell(celda);
                }

                docu.Add(tblestructura);
                //Footer
                fuenteprecios = FontFactory.GetFont("Arial", 6, Font.BOLD, iTextSharp.text.BaseColor.Black);
                tblencabezado = new PdfPTable(2);
                tblencabezado.WidthPercentage = 100;
                float[] widths2 = new float[] { 75f, 25f };
                tblencabezado.SetWidths(widths2);
                tblencabezado.HorizontalAlignment = Element.ALIGN_CENTER;
                tblencabezado.SpacingBefore = 10f;
                tblencabezado.SpacingAfter = 0f;
                celdaLogo = new PdfPCell();
                Font font = FontFactory.GetFont("Helvetica-Bold", 9, new BaseColor(16, 28, 68));
                Font font2 = FontFactory.GetFont("Helvetica", 9, new BaseColor(1, 6, 26));
                Phrase texto = new Phrase();
                texto.Leading = 1.5f * 9;
                texto.Add(new Chunk("IMPORTANTE: ", font));
                texto.Add(new Chunk("Respecto a cada producto se deber\u00e1 especificar el corte deseado. Se\u00f1alando: Con piel, Sin piel, Tronco, Medallones. Tambi\u00e9n agregar si desea incluir subproductos.", font2));
                celdaLogo.BackgroundColor = BaseColor.White;
                celdaLogo.Border = 0;
                celdaLogo.AddElement(texto);
                tblencabezado.AddCell(celdaLogo);
                PdfPCell cel = new PdfPCell();
                cel.Border = 0;
                Image imgDolar = Image.GetInstance(Server.MapPath("~/Upload/circulo_fresco.png"));
                imgDolar.ScaleAbsolute(70f, 10f);
                imgDolar.Alignment = Element.ALIGN_RIGHT;
                cel.AddElement(imgDolar);
                cel.Border = Rectangle.BOX;
                cel.BackgroundColor = BaseColor.White;
                cel.Border = 0;
                tblencabezado.AddCell(cel);
                docu.Add(tblencabezado);
                docu.Close();
                return File(stream.ToArray(), "application/pdf", "Precios.pdf");
            }
        }

        //Version para Precios
        public class HeaderFooterPrecios : PdfPageEventHelper
        {
            /// <summary>
            /// Image bytes drawn at the foot of every page, passed in by the PDF actions from
            /// parametros.footerprecios.
            /// </summary>
            byte[] PathImageMW;
            public HeaderFooterPrecios(byte[] marcaImagen)
            {
                PathImageMW = marcaImagen;
            }
            /// <summary>
            /// Runs as each page is finished. It fills the whole page with a dark rectangle on the
            /// under-content layer, so it sits behind the tables, then places the footer image on
            /// the same layer.
            /// </summary>
            public override void OnEndPage(PdfWriter writer, Document document)
            {
                base.OnStartPage(writer, document);
                // DirectContentUnder is drawn beneath the page's normal content, which is why the
                // full-page fill does not hide the tables and text.
                PdfContentByte pdfContentByte = writer.DirectContentUnder;
                pdfContentByte.RoundRectangle(0, 0, document.PageSize.Width, document.PageSize.Height, 1);
                pdfContentByte.SetColorFill(new BaseColor(16, 28, 68));
                pdfContentByte.Fill();
                PdfContentByte cb = writer.DirectContentUnder;
                // A null image array, as when parametros had no row, makes GetInstance throw while
                // the page is being closed.
                iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(PathImageMW);
                float x = (writer.PageSize.Top / 2) - (gif.Width / 2);
                float y = (writer.PageSize.Right / 2) - (gif.Height / 2);
                // The image is stretched to 410 by 80 points whatever its own size, a little wider
                // than the 400-point page.
                gif.ScaleAbsolute(410f, 80f);
                // With the 18 and 25 point margins the image's lower-left corner is at x = 18 - 18
                // = 0 and y = 25 - 35 = -10, so its bottom 10 points fall below the page edge.
                gif.SetAbsolutePosition(document.LeftMargin - 18f, writer.PageSize.GetBottom(document.BottomMargin) - 35f);
                PdfGState gState = new PdfGState();
                cb.SetGState(gState);
                cb.AddImage(gif);
            }
        }
    }
}
