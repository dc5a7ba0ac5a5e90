/*
 * Serves supplier records from a MySQL "proveedores" table to MVC views and AJAX callers: listing
 * and searching by name, checking whether a tax number already exists, and inserting, updating and
 * deleting rows. Every database call goes through the single connection helper held in the
 * controller, with conectar opening it and cerrar closing it around each command or adapter.
 * Callers send the tax number as "number-check digit", and the methods split it so that only the
 * number part is used as the row key. The write actions and page actions first check
 * Session["ss_UsuarioCodigo"] and answer with a -1 code when it is missing.
 */
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using NormeRia.Clases;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    public class ProveedoresController : Controller
    {
        /// <summary>
        /// One connection helper per controller instance, shared by all actions; each action calls
        /// conectar before building its command and cerrar afterwards, and reads the open
        /// connection through its con member.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();

        /// <summary>
        /// Returns suppliers as JSON with rut formatted as "number-dv" and the name; an empty
        /// string lists all rows, and any other value matches names containing it. A null value
        /// takes the search branch with the pattern "%%", which matches every non-null name. Any
        /// exception is swallowed, and the list built so far, usually empty, is returned.
        /// </summary>
        public JsonResult GetProveedores(string nombre_proveedor)
        {
            List<ProveedoresModels> MiListaProveedor = new List<ProveedoresModels>();
            DataTable ListaProveedor = new DataTable();
            try
            {
                string sql = "";
                if (nombre_proveedor == "")
                {
                    // CHAR(11) limits the joined "number-dv" text to 11 characters.
                    sql = "SELECT CAST(CONCAT(rut, '-', dv) AS CHAR(11)) AS rut,nombre FROM proveedores";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    // Closing before Fill still works, because DbDataAdapter.Fill opens a closed
                    // connection itself and closes it again when it finishes.
                    conexion.cerrar();
                    adapter.Fill(ListaProveedor);
                }
                else
                {
                    sql = "SELECT CAST(CONCAT(rut, '-', dv) AS CHAR(11)) AS rut,nombre FROM proveedores WHERE nombre LIKE @nombre";
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                    // The wildcards wrap the search text, so "ferr" becomes "%ferr%" and matches
                    // any name containing it.
                    adapter.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_proveedor + "%");
                    conexion.cerrar();
                    adapter.Fill(ListaProveedor);
                }
                // Columns are read by position: 0 is the formatted rut and 1 is the name, in the
                // order of the SELECT.
                foreach (DataRow col in ListaProveedor.Rows)
                {
                    MiListaProveedor.Add(new ProveedoresModels
                    {
                        rut = col[0].ToString(),
                        nombre = col[1].ToString()
                    });
                }
            }
            catch (Exception exs)
            {
                var mensaje = exs.Message.ToString();
            }
            return Json(MiListaProveedor, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes the supplier whose number part matches. It returns cod_error -1 without a
        /// session, 1 when the command runs (even if no row matched, since the affected count is
        /// ignored), and -2 with the error text on failure.
        /// </summary>
        [HttpPost]
        public ActionResult EliminarProveedor(string rut)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { cod_error = -1 });
            }
            int cod_error = 0;
            string error_ = "";
            // rut must be non-null; this split runs before the try block, so a failure here is not
            // converted into cod_error -2. For "12345678-9" only "12345678" is kept.
            string[] ArrayRutDv = rut.Split('-');
            rut = ArrayRutDv[0];
            try
            {
                conexion.conectar();
                string sql = "";
                sql += " DELETE from proveedores";
                sql += " where rut=@rut";

                MySqlCommand myCommand = new MySqlCommand(sql, conexion.con);
                myCommand.Parameters.Add(new MySqlParameter("@rut", rut));
                myCommand.ExecuteNonQuery();
                cod_error = 1;
            }
            catch (Exception exs)
            {
                // Single quotes are stripped from the message before it is returned to the client.
                error_ = exs.Message.ToString().Replace("'", "");
                cod_error = -2;
            }
            finally
            {
                // Closing in finally releases the connection whether the delete succeeded or
                // threw.
                conexion.cerrar();
            }
            return Json(new { cod_error = cod_error, error_ = error_ });
        }

        /// <summary>
        /// Answers an AJAX duplicate check with 2 when the number part of form field "rut" already
        /// exists and 1 otherwise. Because ExisteRutProveedor returns false on any exception, a
        /// failed query also yields 1.
        /// </summary>
        public ActionResult rut_repetido_proveedor(FormCollection form_)
        {
            string rut = form_["rut"];
            bool existe = false;
            int res = 2;
            existe = ExisteRutProveedor(rut);
            if (existe)
            {
                res = 2;//existe el rut
            }
            else
            {
                res = 1; //no existe el rut
            }
            return Json(res);
        }

        /// <summary>
        /// True when at least one supplier row has the same number part as the given "number-dv"
        /// text; the check digit is not compared, so "12345678-9" and "12345678-K" count as the
        /// same supplier.
        /// </summary>
        public bool ExisteRutProveedor(string rut)
        {
            bool existe = false;
            int cantidad_regs = 0;
            string[] ArrayRutDv = rut.Split('-');
            rut = ArrayRutDv[0];

            DataTable agrup = new DataTable();
            try
            {
                string sql = "SELECT rut FROM proveedores WHERE (rut= @rut) ";

                conexion.conectar();
                MySqlDataAdapter MyData = new MySqlDataAdapter(sql, conexion.con);
                MyData.SelectCommand.Parameters.AddWithValue("@rut", rut);
                // The adapter opens and closes the connection during Fill, so closing here first
                // does not stop the query.
                conexion.cerrar();
                MyData.Fill(agrup);
                cantidad_regs = agrup.Rows.Count;
                if (cantidad_regs > 0)
                {
                    existe = true;
                }
            }
            catch (Exception)
            {
                // Any failure, including a database error, is reported as "not found".
                existe = false;
            }
            return existe;
        }

        //FUNCION GUARDAR PROVEEDOR
        public ActionResult GuardarProveedor(FormCollection form_)
        {
            // Without a session the response is codigo "-1" as a string, unlike the numeric codes
            // in EliminarProveedor.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { codigo = "-1" });
            }
            string cod_error = "";
            string error_ = "";
            try
            {
                DataTable agrup = new DataTable();
                string rut = form_["rut"];
                // The rut field must contain a hyphen: "76123456-K" gives rut1 "76123456" and dv1
                // "K", while a value with no hyphen makes index 1 throw inside the try, so the
                // response is codigo "-2".
                string rut1 = form_["rut"].Split('-')[0];
                string dv1 = form_["rut"].Split('-')[1];
                string nombre = form_["nombre"];
                string direccion = form_["direccion"];
                string comuna = form_["comuna"];
                string telefono = form_["telefono"];
                string email = form_["email"];
                string giro = form_["giro"];
                string condiciondep = form_["condiciondep"];
                string condiciondee = form_["condiciondee"];
                string region = form_["region"];
                string contacto1 = form_["contacto1"];
                // Form fields cargoN and telefonocN are mapped to columns cargocontactoN and
                // telefonocontactoN.
                string cargocontacto1 = form_["cargo1"];
                string telefonocontacto1 = form_["telefonoc1"];
                string contacto2 = form_["contacto2"];
                string cargocontacto2 = form_["cargo2"];
                string telefonocontacto2 = form_["telefonoc2"];
                string contacto3 = form_["contacto3"];
                string cargocontacto3 = form_["cargo3"];
                string telefonocontacto3 = form_["telefonoc3"];

                string sql = "";
                // Uses MySQL's INSERT ... SET form, so each column is named next to its parameter
                // and the order of the AddWithValue calls does not matter.
                sql = "INSERT proveedores SET rut = @rut" + ",dv = @dv" + ",nombre = @nombre" +
                    ",direccion = @direccion" + ",comuna = @comuna" + ",telefonos = @telefonos" + ",email = @email" +
                    ",giro = @giro" + ",condiciondep = @condiciondep" + ",condiciondee = @condiciondee" + ",region = @region" +
                    ",contacto1 = @contacto1" + ",cargocontacto1 = @cargocontacto1" + ",telefonocontacto1 = @telefonocontacto1" +
                    ",contacto2 = @contacto2" + ",cargocontacto2 = @cargocontacto2" + ",telefonocontacto2 = @telefonocontacto2" +
                    ",contacto3 = @contacto3" + ",cargocontacto3 = @cargocontacto3" + ",telefonocontacto3 = @telefonocontacto3";

                conexion.conectar();
                MySqlCommand myCommand = new MySqlCommand(sql, conexion.con);
                myCommand.Parameters.AddWithValue("@rut", rut1);
                myCommand.Parameters.AddWithValue("@dv", dv1);
                myCommand.Parameters.AddWithValue("@nombre", nombre);
                myCommand.Parameters.AddWithValue("@direccion", direccion);
                myCommand.Parameters.AddWithValue("@comuna", comuna);
                myCommand.Parameters.AddWithValue("@telefonos", telefono);
                myCommand.Parameters.AddWithValue("@email", email);
                myCommand.Parameters.AddWithValue("@giro", giro);
                myCommand.Parameters.AddWithValue("@condiciondep", condiciondep);
                myCommand.Parameters.AddWithValue("@condiciondee", condiciondee);
                myCommand.Parameters.AddWithValue("@region", region);
                myCommand.Parameters.AddWithValue("@contacto1", contacto1);
                myCommand.Parameters.AddWithValue("@cargocontacto1", cargocontacto1);
                myCommand.Parameters.AddWithValue("@telefonocontacto1", telefonocontacto1);
                myCommand.Parameters.AddWithValue("@contacto2", contacto2);
                myCommand.Parameters.AddWithValue("@cargocontacto2", cargocontacto2);
                myCommand.Parameters.AddWithValue("@telefonocontacto2", telefonocontacto2);
                myCommand.Parameters.AddWithValue("@contacto3", contacto3);
                myCommand.Parameters.AddWithValue("@cargocontacto3", cargocontacto3);
                myCommand.Parameters.AddWithValue("@telefonocontacto3", telefonocontacto3);
                // The statement returns no rows, so the scalar result is not used; success is
                // signalled only by reaching the next lines without an exception.
                myCommand.ExecuteScalar();
                conexion.cerrar();
                // Responses use codigo "1" on success and "-2" with the exception message in
                // detalle on failure.
                cod_error = "1";
            }
            catch (Exception exs)
            {
                error_ = exs.Message;
                cod_error = "-2";
            }
            return Json(new { codigo = cod_error, detalle = error_ });
        }
        //FIN FUNCION GUARDAR PROVEEDOR

        //FUNCION EDITAR PROVEEDOR
        public ActionResult EditarProveedor(FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { codigo = "-1" });
            }
            string cod_error = "";
            string error_ = "";
            try
            {
                DataTable agrup = new DataTable();
                string rut = form_["rut"];
                string rut1 = form_["rut"].Split('-')[0];
                string dv1 = form_["rut"].Split('-')[1];
                string nombre = form_["nombre"];
                string direccion = form_["direccion"];
                string comuna = form_["comuna"];
                string telefono = form_["telefono"];
                string email = form_["email"];
                string giro = form_["giro"];
                string condiciondep = form_["condiciondep"];
                string condiciondee = form_["condiciondee"];
                string region = form_["region"];
                string contacto1 = form_["contacto1"];
                string cargocontacto1 = form_["cargo1"];
                string telefonocontacto1 = form_["telefonoc1"];
                string contacto2 = form_["contacto2"];
                string cargocontacto2 = form_["cargo2"];
                string telefonocontacto2 = form_["telefonoc2"];
                string contacto3 = form_["contacto3"];
                string cargocontacto3 = form_["cargo3"];
                string telefonocontacto3 = form_["telefonoc3"];

                string sql = "";
                // The same @rut value is used in SET and in WHERE, so the key column keeps its
                // value, and the row is found by number alone while dv is replaced. If no row
                // matches, nothing changes and the response is still "1".
                sql = "UPDATE proveedores SET rut = @rut" + ",dv = @dv" + ",nombre = @nombre" +
                    ",direccion = @direccion" + ",comuna = @comuna" + ",telefonos = @telefonos" + ",email = @email" +
                    ",giro = @giro" + ",condiciondep = @condiciondep" + ",condiciondee = @condiciondee" + ",region = @region" +
                    ",contacto1 = @contacto1" + ",cargocontacto1 = @cargocontacto1" + ",telefonocontacto1 = @telefonocontacto1" +
                    ",contacto2 = @contacto2" + ",cargocontacto2 = @cargocontacto2" + ",telefonocontacto2 = @telefonocontacto2" +
                    ",contacto3 = @contacto3" + ",cargocontacto3 = @cargocontacto3" + ",telefonocontacto3 = @telefonocontacto3" +
                    " WHERE rut = @rut";
                conexion.conectar();
                MySqlCommand myCommand = new MySqlCommand(sql, conexion.con);
                myCommand.Parameters.AddWithValue("@rut", rut1);
                myCommand.Parameters.AddWithValue("@dv", dv1);
                myCommand.Parameters.AddWithValue("@nombre", nombre);
                myCommand.Parameters.AddWithValue("@direccion", direccion);
                myCommand.Parameters.AddWithValue("@comuna", comuna);
                myCommand.Parameters.AddWithValue("@telefonos", telefono);
                myCommand.Parameters.AddWithValue("@email", email);
                myCommand.Parameters.AddWithValue("@giro", giro);
                myCommand.Parameters.AddWithValue("@condiciondep", condiciondep);
                myCommand.Parameters.AddWithValue("@condiciondee", condiciondee);
                myCommand.Parameters.AddWithValue("@region", region);
                myCommand.Parameters.AddWithValue("@contacto1", contacto1);
                myCommand.Parameters.AddWithValue("@cargocontacto1", cargocontacto1);
                myCommand.Parameters.AddWithValue("@telefonocontacto1", telefonocontacto1);
                myCommand.Parameters.AddWithValue("@contacto2", contacto2);
                myCommand.Parameters.AddWithValue("@cargocontacto2", cargocontacto2);
                myCommand.Parameters.AddWithValue("@telefonocontacto2", telefonocontacto2);
                myCommand.Parameters.AddWithValue("@contacto3", contacto3);
                myCommand.Parameters.AddWithValue("@cargocontacto3", cargocontacto3);
                myCommand.Parameters.AddWithValue("@telefonocontacto3", telefonocontacto3);
                // As in the insert, the scalar result is ignored; an UPDATE that matches no rows
                // does not throw.
                myCommand.ExecuteScalar();
                conexion.cerrar();
                cod_error = "1";
            }
            catch (Exception exs)
            {
                error_ = exs.Message;
                cod_error = "-2";
            }
            return Json(new { codigo = cod_error, detalle = error_ });
        }
        //FIN FUNCION EDITAR PROVEEDOR

        // Proveedores
        public ActionResult Ingreso_Proveedores()
        {
            // When the session has no user code, the session is ended, the forms-authentication
            // ticket is removed, the session cookie is overwritten with an empty value, and JSON
            // -1 is returned instead of the page; GET is allowed so that a plain navigation
            // receives that JSON.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { cod_error = -1 }, JsonRequestBehavior.AllowGet);
            }
            return View();
        }

        /// <summary>
        /// Renders the supplier list view, optionally filtered by a name fragment, and uses the
        /// same logout steps as Ingreso_Proveedores when there is no session, except that it
        /// returns a bare -1. This method has no try/catch, so a database error propagates to the
        /// caller instead of becoming an error code.
        /// </summary>
        public ActionResult partialListadoProveedores(string nombre)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            List<ProveedoresModels> lista_usuario = new List<ProveedoresModels>();
            string sql = "";
            int cantidad = 0;
            DataTable listadobd = new DataTable();
            sql += " SELECT ";
            sql += " proveedores.telefonos,";
            sql += " proveedores.nombre, ";
            sql += " proveedores.direccion,";
            sql += " proveedores.comuna,";
            // The SELECT order matters: the row mapping below reads columns by position, so adding
            // or moving a column here requires updating every index after it.
            sql += " CAST(CONCAT(proveedores.rut, '-', proveedores.dv) AS CHAR(11)) AS rut,";
            // CAST AS SIGNED turns the stored condition values into integers before they are
            // converted to text.
            sql += " CAST(proveedores.condiciondep AS SIGNED) AS condiciondep,";
            sql += " CAST(proveedores.condiciondee AS SIGNED) AS condiciondee,";
            sql += " proveedores.plazo,";
            sql += " proveedores.region,";
            sql += " proveedores.giro,";
            sql += " regions.nombre as nregion,";
            sql += " communes.nombre as ncomuna,";
            sql += " proveedores.email,";
            sql += " proveedores.contacto1,";
            sql += " proveedores.cargocontacto1,";
            sql += " proveedores.telefonocontacto1,";
            sql += " proveedores.contacto2,";
            sql += " proveedores.cargocontacto2,";
            sql += " proveedores.telefonocontacto2,";
            sql += " proveedores.contacto3,";
            sql += " proveedores.cargocontacto3,";
            sql += " proveedores.telefonocontacto3";
            sql += " from proveedores ";
            // Left joins keep suppliers whose region or commune id has no matching row; the
            // missing names arrive as DBNull and become empty strings through ToString.
            sql += " left join regions ON regions.id=proveedores.region";
            sql += " left join communes ON communes.id=proveedores.comuna";
            // Only the empty string skips the filter; a null name adds the clause and binds "%%",
            // which matches all non-null names.
            if (nombre != "")
            {
                sql += " where proveedores.nombre LIKE @nombre";
            }
            // The ORDER BY must come after the optional WHERE clause, so it is appended last.
            sql += " order by proveedores.nombre";

            conexion.conectar();
            MySqlDataAdapter agrupacion = new MySqlDataAdapter(sql, conexion.con);
            if (nombre != "")
            {
                agrupacion.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre + "%");
            }
            // Fill runs while the connection opened by conectar is still open; cerrar is called
            // afterwards.
            agrupacion.Fill(listadobd);
            conexion.cerrar();
            foreach (DataRow col in listadobd.Rows)
            {
                lista_usuario.Add(new ProveedoresModels
                {
                    telefono = col[0].ToString(),
                    nombre = col[1].ToString(),
                    direccion = col[2].ToString(),
                    idcomuna = col[3].ToString(),
                    rut = col[4].ToString(),
                    condiciondep = col[5].ToString(),
                    condiciondee = col[6].ToString(),
                    plazo = col[7].ToString(),
                    idregion = col[8].ToString(),
                    giro = col[9].ToString(),
                    region = col[10].ToString(),
                    comuna = col[11].ToString(),
                    email = col[12].ToString(),
                    contacto1 = col[13].ToString(),
                    cargo1 = col[14].ToString(),
                    telefonoc1 = col[15].ToString(),
                    contacto2 = col[16].ToString(),
                    cargo2 = col[17].ToString(),
                    telefonoc2 = col[18].ToString(),
                    contacto3 = col[19].ToString(),
                    cargo3 = col[20].ToString(),
                    telefonoc3 = col[21].ToString()
                });
            }

            // The list goes to the view as its model; with no matching rows the view receives an
            // empty list.
            return View(lista_usuario);
        }
    }
}
