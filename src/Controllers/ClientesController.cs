/*
 * Serves the customer screens: one action gates the entry view on a session value, and the others
 * list, search, create, edit, recategorize and delete rows of the clientes table or list payment
 * conditions. Most data actions borrow the shared conexion field, calling conectar before their
 * query and cerrar after. Replies are JSON, usually with a codigo field that is 1 on success and
 * negative on rejection or failure; the listing instead returns a view built from ClientesModels.
 * GuardarCliente calls ExisteCliente first, so a phone number already stored blocks the insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MySql.Data.MySqlClient;

using NormeRia.Models;
using NormeRia.Clases;
using ClosedXML.Excel;


namespace NormeRia.Controllers
{
    public class ClientesController : Controller
    {
        /// <summary>
        /// Connection wrapper shared by every action of this controller instance; the commands and
        /// adapters below run against its con property.
        /// </summary>
        private Clase_Conexion conexion = new Clase_Conexion();
        private Clase_ValidaSesion Sesion = new Clase_ValidaSesion();

        // GET: Clientes
        public ActionResult Ingreso_Clientes()
        {
            // A missing ss_UsuarioCodigo means no logged-in user. In that case the session is
            // dropped, forms authentication is signed out, the session cookie is overwritten with
            // an empty value, and the caller receives JSON codigo -1 instead of the view, so the
            // client script must handle that result.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { codigo = -1 }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return View();
            }
        }

        /// <summary>
        /// Returns every payment condition as referencia and nombre pairs. Any failure yields the
        /// JSON string "-1" instead of a list, and the finally block closes the connection on both
        /// paths.
        /// </summary>
        public ActionResult GetCondPagos()
        {
            try
            {
                List<CondicionesModels> lista_cond = new List<CondicionesModels>();

                String sql = "select referencia, nombre from condicionesp ";
                conexion.conectar();



                MySqlCommand command = new MySqlCommand(sql, conexion.con);
                MySqlDataReader fila = command.ExecuteReader();

                if (fila.HasRows)
                {
                    while (fila.Read())
                    {
                        // referencia goes through ToString, so a DBNull becomes an empty string,
                        // while GetString for nombre throws on NULL and sends the method to the
                        // "-1" reply.
                        lista_cond.Add(new CondicionesModels { referencia=fila[0].ToString(), nombre = fila.GetString(1) });
                    }
                }


                // A table with no rows gives an empty JSON array, not an error.
                return Json(lista_cond, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json("-1", JsonRequestBehavior.AllowGet);
            }
            finally
            {
                conexion.cerrar();
            }
        }
        /// <summary>
        /// Builds the customer grid. Rows are filled into a DataTable and projected onto
        /// ClientesModels for the view; an exception returns JSON codigo -2 with the message
        /// instead of the view.
        /// </summary>
        public ActionResult partialListadoClientes()
        {
            try
            {
              

                // Columns added by name alone are typed string, and Fill matches result columns to
                // them by name. As a result, the SELECT may list columns in a different order, and
                // Field<String> can read each one.
                DataTable mData = new DataTable();
                mData.Columns.Add("referencia");
                mData.Columns.Add("direccion");
                mData.Columns.Add("nombre");
                mData.Columns.Add("comuna");
                mData.Columns.Add("condominio");
                mData.Columns.Add("telefono");
                mData.Columns.Add("email");
                mData.Columns.Add("categoria");
                mData.Columns.Add("lista");

                String mSql = "";
               
                conexion.conectar();
                mSql += "SELECT clientes.referencia,clientes.nombre,clientes.direccion,clientes.comuna ";
                mSql += " ,clientes.condominio,clientes.telefono,clientes.email,clientes.categoria,clientes.lista ";
                mSql += " FROM clientes ";
                MySqlDataAdapter mAdapter = new MySqlDataAdapter(mSql, conexion.con);
                mAdapter.Fill(mData);
                conexion.cerrar();
                var modelList_clientes = mData.AsEnumerable().Select(m => new ClientesModels()
                {
                    referencia = m.Field<String>("referencia"),
                    nombre = m.Field<String>("nombre"),
                    direccion = m.Field<String>("direccion"),
                    comuna = m.Field<String>("comuna"),
                    condominio = m.Field<String>("condominio"),
                    telefono = m.Field<String>("telefono"),
                    email = m.Field<String>("email"),
                    categoria = m.Field<String>("categoria"),
                    lista = m.Field<String>("lista"),
                }).ToList();

                return View(modelList_clientes);
            }
            
            catch (Exception ex)
            {
                // Single quotes are stripped from the message before it is returned, so can't
                // becomes cant.
                string message = ex.Message.ToString().Replace("'", "");
                string codigo = "-2";
                return Json(new { codigo, message }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// Sets one customer's categoria from the posted referencia and categoria fields. The reply
        /// passes no JsonRequestBehavior, so MVC refuses to return it for a GET request. A
        /// referencia that matches no row changes nothing but still reports codigo 1.
        /// </summary>
        public ActionResult Cambiar_Categoria(FormCollection form_)
        {
            string codigo = "";
            string message = "";
            try
            {
                DataTable mData = new DataTable();
                string referencia = form_["referencia"];
                string categoria = form_["categoria"];

                String sql = "UPDATE clientes SET ";
                sql += "categoria= @categoria";
                sql += " WHERE referencia = @referencia";

                conexion.conectar();
                MySqlCommand command = new MySqlCommand(sql, conexion.con);
                command.Parameters.AddWithValue("@categoria", categoria);
                command.Parameters.AddWithValue("@referencia", referencia);
                // ExecuteScalar only runs the UPDATE here; its result is discarded and no
                // affected-row count is checked.
                command.ExecuteScalar();
                conexion.cerrar();

                codigo = "1";
            }

            catch (Exception ex)
            {
                message = ex.Message;
                codigo = "-2";
            }

            return Json(new { codigo, message });
        }

        /// <summary>
        /// Overwrites every editable column of the row whose referencia is posted, including
        /// condiciondepago, which GuardarCliente does not set. Success is codigo 1 whether or not a
        /// row matched; failures give -2 with the exception message.
        /// </summary>
        public ActionResult EditarCliente(FormCollection form_)
        {
            string codigo = "";
            string message = "";
            try
            {
                DataTable mData = new DataTable();
                string referencia = form_["referencia"];
                string nombre = form_["nombre"];
                string direccion = form_["direccion"];
                string comuna = form_["comuna"];
                string condominio = form_["condominio"];
                string telefono = form_["telefono"];
                string condiciondepago = form_["condiciondepago"];
                string email = form_["email"];
                string lista = form_["lista"];
                string sql = "";

                sql = "UPDATE clientes SET ";
                sql += "nombre = @nombre";
                sql += ",direccion = @direccion";
                sql += ",comuna = @comuna";
                sql += ",condominio = @condominio";
                sql += ",telefono = @telefono";
                sql += ",condiciondepago = @condiciondepago";
                sql += ",lista = @lista";
                sql += ",email = @email";
                sql += " WHERE referencia = @referencia";

                conexion.conectar();
                MySqlCommand command = new MySqlCommand(sql, conexion.con);
                command.Parameters.AddWithValue("@nombre", nombre);
                command.Parameters.AddWithValue("@direccion", direccion);
                command.Parameters.AddWithValue("@comuna", comuna);
                command.Parameters.AddWithValue("@condominio", condominio);
                command.Parameters.AddWithValue("@telefono", telefono);
                command.Parameters.AddWithValue("@condiciondepago", condiciondepago);
                command.Parameters.AddWithValue("@lista", lista);
                command.Parameters.AddWithValue("@email", email);
                command.Parameters.AddWithValue("@referencia", referencia);
                command.ExecuteScalar();
                conexion.cerrar();

                codigo = "1";
            }

            catch (Exception ex)
            {
                message = ex.Message;
                codigo = "-2";
            }

            return Json(new { codigo, message });
        }

        /// <summary>
        /// Inserts a new customer unless ExisteCliente already finds the posted telefono, in which
        /// case codigo -1 and an explanatory message are returned. An exception gives codigo -2
        /// with message left empty, because the exception text is kept only in a local.
        /// </summary>
        public ActionResult GuardarCliente(FormCollection form_)
        {
            string codigo = "";
            string message = "";
            try
            {
                DataTable tabla = new DataTable();
                string nombre = form_["nombre"];
                string direccion = form_["direccion"];
                string comuna = form_["comuna"];
                string condominio = form_["condominio"];
                string telefono = form_["telefono"];
                string email = form_["email"];
                string lista = form_["lista"];

                String sql = "";

                // The duplicate check keys on telefono alone. Because ExisteCliente returns false
                // when its own query fails, a lookup error lets the insert proceed.
                if (ExisteCliente(telefono) == true)
                {
                    codigo = "-1";
                    message = " ya existe un cliente con este telefono";
                }
                else
                {
                    // MySQL's INSERT ... SET form assigns columns by name. referencia is not set
                    // here, and anotacionescall always receives the fixed text '.'.
                    sql = "INSERT clientes SET ";
                    sql += "nombre = @nombre";
                    sql += ",direccion = @direccion";
                    sql += ",comuna = @comuna";
                    sql += ",condominio = @condominio";
                    sql += ",telefono = @telefono";
                    sql += ",lista = @lista";
                    sql += ",email = @email";
                    sql += ",anotacionescall  = '.'";
                    conexion.conectar();
                    MySqlCommand command = new MySqlCommand(sql, conexion.con);
                    command.Parameters.AddWithValue("@nombre", nombre);
                    command.Parameters.AddWithValue("@direccion", direccion);
                    command.Parameters.AddWithValue("@comuna", comuna);
                    command.Parameters.AddWithValue("@condominio", condominio);
                    command.Parameters.AddWithValue("@telefono", telefono);
                    command.Parameters.AddWithValue("@lista", lista);
                    command.Parameters.AddWithValue("@email", email);
                    command.ExecuteScalar();
                    conexion.cerrar();

                    codigo = "1";
                }
            }

            catch (Exception ex)
            {
                string error = ex.Message;
                codigo = "-2";
            }

            return Json(new { codigo, message });
        }

        /// <summary>
        /// Reports whether any customer row has this telefono: true for one or more matches, and
        /// false both for none and when the query throws.
        /// </summary>
        public bool ExisteCliente(String telefono)
        {
            bool existe = false;
            int totalrows = 0;
            DataTable mData = new DataTable();
            try
            {



                String sql = "SELECT nombre FROM clientes WHERE telefono = @telefono";
                conexion.conectar();
                MySqlDataAdapter mAdapter = new MySqlDataAdapter(sql, conexion.con);
                mAdapter.SelectCommand.Parameters.AddWithValue("@telefono", telefono);
                // The query can still run after cerrar, because a DbDataAdapter opens its
                // connection itself if it finds it closed and closes it again after Fill.
                conexion.cerrar();
                mAdapter.Fill(mData);
                totalrows = mData.Rows.Count;
                if (totalrows > 0)
                {
                    existe = true;
                }
            }
            catch (Exception ex)
            {
                existe = false;
            }
            return existe;
        }

        /// <summary>
        /// Deletes the row with the posted referencia and returns a bare number rather than the
        /// codigo object used by the other actions: 1 on success and -1 on an exception. A
        /// referencia with no row still gives 1.
        /// </summary>
        public ActionResult EliminarCliente(FormCollection form_)
        {
            int codigo = 0;
            try
            {
                String referencia = form_["referencia"];

                String sql = "DELETE FROM clientes WHERE referencia = @referencia";

                conexion.conectar();
                MySqlCommand comando = new MySqlCommand(sql,conexion.con);
                comando.Parameters.AddWithValue("@referencia", referencia);
                comando.ExecuteScalar();
                conexion.cerrar();

                codigo = 1;
            }

            catch(Exception ex)
            {
                codigo = -1;
            }

            return Json(codigo);
        }
        //Get lista de clientes
        public JsonResult GetCliente(string nombre_cliente)
        {
            // Customer search for pickers. An empty nombre_cliente lists every customer, while
            // anything else is wrapped as %text% so LIKE matches it anywhere in nombre; for
            // example, ana matches Mariana. A null name is not equal to "", so it takes the LIKE
            // branch with the pattern %%.
            List<ClientesModels> ovjProdList = new List<ClientesModels>();

            DataTable tabla = new DataTable();

            try
            {
                String sql = "";
                if (nombre_cliente == "")
                {
                    sql = "SELECT referencia,nombre,telefono FROM clientes";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    conexion.cerrar();
                    adapter.Fill(tabla);
                }
                else
                {
                    sql = "SELECT referencia,nombre,telefono FROM clientes WHERE nombre LIKE @nombre";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    adapter.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_cliente + "%");
                    conexion.cerrar();
                    adapter.Fill(tabla);
                }
                foreach (DataRow row in tabla.Rows)
                {
                    ovjProdList.Add(new ClientesModels
                    {
                        referencia = row[0].ToString(),
                        nombre = row[1].ToString(),
                        telefono = row[2].ToString()
                    });
                }

            }
            catch (Exception e)
            {
                // The exception is swallowed, and the reply is whatever the list holds at that
                // point, often empty.
                string error = e.Message.ToString();
            }
            return Json(ovjProdList, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Reads one customer by referencia into an 11-slot array: index 0 nombre, 1 direccion, 2
        /// lista, 3 comuna, 4 condominio. Indexes 5 to 10 stay null, and telefono is selected but
        /// not copied. With no matching row, the first five slots hold empty strings. It never
        /// calls conectar and relies on Fill to open a closed conexion.con.
        /// </summary>
        private String[] ObtieneDatosCliente(String referencia)
        {
            DataTable tabla = new DataTable();
            String nombre = "";
            String direccion = "";
            String lista = "";
            String comuna = "";
            String condominio = "";

            String sql = "SELECT";
            sql += " nombre,";
            sql += " direccion,";
            sql += " comuna,";
            sql += " condominio,";
            sql += " telefono,";
            sql += " lista";
            sql += " FROM clientes";
            sql += " WHERE referencia=@referencia LIMIT 1";
            MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@referencia", referencia);
            adapter.Fill(tabla);
            foreach (DataRow row in tabla.Rows)
            {
                nombre = row[0].ToString();
                direccion = row[1].ToString();
                comuna = row[2].ToString();
                // lista is column 5 of the SELECT but lands in array slot 2, so the array order
                // differs from the query order.
                lista = row[5].ToString();
                condominio = row[3].ToString();
            }
            string[] datos = new string[11];
            datos[0] = nombre;
            datos[1] = direccion;
            datos[2] = lista;
            datos[3] = comuna;
            datos[4] = condominio;
            return datos;
        }

        //Get lista de clientes
        public JsonResult BuscarClientes(String nombre_cliente)
        {
            // Uses the same search rules as GetCliente, but returns telefono, the address fields,
            // categoria and lista without referencia. An empty string lists all customers, and
            // errors return the list as it stood.
            List<ClientesModels> ovjProdList = new List<ClientesModels>();

            DataTable tabla = new DataTable();

            try
            {
                String sql = "";
                if (nombre_cliente == "")
                {
                    sql = "SELECT telefono,nombre,direccion,comuna,condominio,categoria,lista FROM clientes";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    conexion.cerrar();
                    adapter.Fill(tabla);
                }
                else
                {
                    sql = "SELECT telefono,nombre,direccion,comuna,condominio,categoria,lista FROM clientes WHERE nombre LIKE @nombre";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    adapter.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_cliente + "%");
                    conexion.cerrar();
                    adapter.Fill(tabla);
                }
                foreach (DataRow row in tabla.Rows)
                {
                    ovjProdList.Add(new ClientesModels
                    {
                        telefono = row[0].ToString(),
                        nombre = row[1].ToString(),
                        direccion = row[2].ToString(),
                        comuna = row[3].ToString(),
                        condominio = row[4].ToString(),
                        categoria = row[5].ToString(),
                        lista = row[6].ToString(),
                    });
                }

            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            return Json(ovjProdList, JsonRequestBehavior.AllowGet);
        }
    }
}
