/*
 * Manages drivers stored in the choferes table, keyed by the number part of a rut with its check
 * digit kept in a separate dv column. Search and listing actions read rows into ChoferesModels;
 * update and delete actions act on a single rut. GuardarChoferes inserts the driver and a matching
 * usuarios row inside one SQL transaction. Reads go through MySqlDataAdapter or MySqlDataReader on
 * the shared conexion.con. Results reach the client as JSON codes (1 for success, 2 for a taken
 * rut, -1 to reload, -2 for a listing error) or as exception message strings.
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
    public class ChoferesController : Controller
    {
        /// <summary>
        /// Shared by every action here; each action calls conectar before using con and cerrar when
        /// it is done.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();

        // Obtener los choferes del cuestionario de entrega
        public JsonResult BuscarChoferes(string nombre_chofer)
        {
            List<ChoferesModels> _ListaChoferes = new List<ChoferesModels>();

            DataTable dt = new DataTable();
            try
            {
                string query = "";
                // An empty name returns every driver. A null name takes the else branch, where '%'
                // + null + '%' gives "%%", which still matches every non-null nombre.
                if (nombre_chofer == "")
                {
                    query = "SELECT nombre, rut FROM choferes";
                    conexion.conectar();
                    MySqlDataAdapter sda = new MySqlDataAdapter(query, conexion.con);
                    // The adapter only runs its query at Fill. DbDataAdapter.Fill opens the
                    // connection itself when it finds it closed and closes it again afterwards.
                    conexion.cerrar();
                    sda.Fill(dt);
                }
                else
                {
                    query = "SELECT nombre, rut FROM choferes WHERE nombre LIKE @nombre";
                    conexion.conectar();
                    MySqlDataAdapter sda = new MySqlDataAdapter(query, conexion.con);
                    // The wildcards are added to the value, not to the SQL text, so a search for
                    // "ana" sends "%ana%" and matches the name anywhere.
                    sda.SelectCommand.Parameters.AddWithValue("@nombre", '%' + nombre_chofer + '%');
                    conexion.cerrar();
                    sda.Fill(dt);
                }

                foreach (DataRow dr in dt.Rows)
                {
                    _ListaChoferes.Add(new ChoferesModels
                    {
                        nombre = dr[0].ToString(),
                        rut = dr[1].ToString(),
                    });
                }

            }
            catch (Exception e)
            {
                string message = e.Message.ToString();
            }

            // AllowGet is needed because the search is called with GET; after an error the client
            // gets an empty or partial array.
            return Json(_ListaChoferes, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Answers 2 when the rut already exists and 1 when it is free. A failed lookup counts as
        /// free, because ExisteRutChofer returns false on error. Json without AllowGet means MVC
        /// refuses this response to GET requests.
        /// </summary>
        public ActionResult rut_repetido_chofer(FormCollection form_)
        {
            string rut = form_["rut"];
            bool existe_rut = false;
            int NumeroJson = 2;
            existe_rut = ExisteRutChofer(rut);

            if (existe_rut == true)
            {
                NumeroJson = 2;
            }
            else
            {
                NumeroJson = 1;
            }
            return Json(NumeroJson);
        }


        public bool ExisteRutChofer(string rut)
        {

            bool existe = false;
            int contador = 0;

            // Only the text before the first '-' is compared: "12345678-9" becomes "12345678", and
            // a value with no dash is used whole. A null rut throws here, before the try, so the
            // exception reaches the caller.
            string[] valores_rut = rut.Split('-');
            rut = valores_rut[0];

            DataTable dt = new DataTable();
            try
            {

                string query = "SELECT rut FROM choferes WHERE rut = @rut ";
                conexion.conectar();
                MySqlDataAdapter sda = new MySqlDataAdapter(query, conexion.con);
                sda.SelectCommand.Parameters.AddWithValue("@rut", rut);
                conexion.cerrar();
                sda.Fill(dt);
                // Any matching row, even a duplicate, makes the rut count as existing; query
                // errors fall to the catch and report false.
                contador = dt.Rows.Count;
                if (contador > 0)
                {
                    existe = true;
                }
            }
            catch (Exception e)
            {
                existe = false;
            }
            return existe;
        }


        public ActionResult Ingreso_Choferes()
        {
            //Si la sesion está vacia retornar -1
            if (Session["ss_UsuarioCodigo"] == null)
            {
                // With no user code in session, the session is dropped, the forms-auth ticket
                // removed and the session cookie replaced with an empty value before the reload
                // signal is sent.
                Session.Abandon();
                Session.Clear();

                System.Web.Security.FormsAuthentication.SignOut();
                System.Web.HttpContext.Current.Response.Cookies.Add(new System.Web.HttpCookie("ASP.NET_SessionId", ""));
                // The caller gets JSON {recargar: -1} instead of the view, so whoever loads this
                // page must check for that object.
                return Json(new { recargar = -1 }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return View();
            }
        }
        public ActionResult partialListadoVerChoferes()
        {

            try
            {

                DataTable dt = new DataTable();
                List<ChoferesModels> _ListadoChoferes = new List<ChoferesModels>();



                string query = "";
                conexion.conectar();
                query = "SELECT ";
                // CONCAT yields NULL if rut or dv is NULL, and ifnull turns that into ''. For
                // example, rut 12345678 with dv 9 gives "12345678-9"; CHAR(11) caps the result at
                // 11 characters.
                query += "ifnull(CAST(CONCAT(rut, '-', dv) AS CHAR(11)),'') as rutcompleto,";
                query += " rut,";
                query += " nombre,";
                query += " direccion,";
                query += " ciudad,";
                query += " telefono,";
                query += " email";
                query += " FROM choferes ";


                using (MySqlCommand cmd = new MySqlCommand(query, conexion.con))
                {
                    // ExecuteReader needs con to be open, so conectar must run before this point.
                    // Fields are read by the aliases in the SELECT, so renaming a column there
                    // breaks the mapping below.
                    using (MySqlDataReader Reader = cmd.ExecuteReader())
                    {
                        while (Reader.Read())
                        {
                            _ListadoChoferes.Add(new ChoferesModels
                            {
                                nombre = Reader["nombre"].ToString(),
                                rutcompleto = Reader["rutcompleto"].ToString(),
                                rut = Reader["rut"].ToString(),
                                ciudad = Reader["ciudad"].ToString(),
                                email = Reader["email"].ToString(),
                                direccion = Reader["direccion"].ToString(),
                                telefono = Reader["telefono"].ToString()
                            });
                        }
                    }
                }
                conexion.cerrar();
                return View(_ListadoChoferes);

            }
            catch (Exception e)
            {
                // Any failure returns JSON with result "-2" and the message with single quotes
                // removed, instead of the view.
                string message = e.Message.ToString().Replace("'", "");
                string result = "-2";
                return Json(new { result, message }, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult EditarChoferes(string rutcompleto, string nombre, string direccion, string ciudad, string email, string telefono)
        {
            int ERROR_Consulta = 0;//1 OK

            DataTable dt = new DataTable();

            try
            {

                // Only the number part before '-' picks the row; the dv after the dash is neither
                // checked nor updated. A null rutcompleto throws inside the try and comes back as
                // a message.
                string vrut = rutcompleto.Split('-')[0];
                conexion.conectar();

                string query = "UPDATE choferes SET ";
                query += "nombre=@nombre, ";
                query += "direccion=@direccion, ";
                query += "ciudad=@ciudad, ";
                query += "email=@email,";
                query += "telefono=@telefono ";
                query += " WHERE rut=@rut";


                MySqlCommand Query = new MySqlCommand(query, conexion.con);
                Query.Parameters.Add(new MySqlParameter("@rut", vrut));
                Query.Parameters.Add(new MySqlParameter("@nombre", nombre));
                Query.Parameters.Add(new MySqlParameter("@direccion", direccion));
                Query.Parameters.Add(new MySqlParameter("@ciudad", ciudad));
                Query.Parameters.Add(new MySqlParameter("@email", email));
                Query.Parameters.Add(new MySqlParameter("@telefono", telefono));
                // ExecuteScalar simply runs the UPDATE; the affected-row count isn't read, so a
                // rut that matches no row still yields 1.
                Query.ExecuteScalar();
                conexion.cerrar();

                ERROR_Consulta = 1;

                // The client gets the number 1 on success or a plain string with the exception
                // message, and must tell the two apart by type.
                return Json(ERROR_Consulta);
            }
            catch (Exception e)
            {
                conexion.cerrar();
                return Json(e.Message);
            }
        }

        public ActionResult EliminarChofer(FormCollection form_)
        {
            try
            {

                // The form value is matched as sent, with no split on '-', unlike the edit and
                // save actions, which strip the check digit.
                string vrut = form_["rut"];

                string query = "DELETE FROM choferes WHERE rut =@rut";
                conexion.conectar();
                MySqlCommand Query = new MySqlCommand(query, conexion.con);
                Query.Parameters.Add(new MySqlParameter("@rut", vrut));

                Query.ExecuteScalar();
                conexion.cerrar();

                // 1 is returned whether or not a row was deleted; a failure returns the exception
                // message instead.
                return Json(1);
            }
            catch (Exception e)
            {
                return Json(e.Message);
            }
        }


        public ActionResult GuardarChoferes(string rutcompleto, string nombre, string codigousuario, string clave, string direccion, string ciudad, string email, string telefono)
        {
            int ERROR_Consulta = 0;//1 OK

            DataTable dt = new DataTable();

            try
            {

                // "12345678-K" gives rut "12345678" and dv "K". A value with no '-' makes the [1]
                // index throw here, before any SQL runs, and the catch returns that message.
                string vrut = rutcompleto.Split('-')[0];
                string vdv = rutcompleto.Split('-')[1];
                conexion.conectar();
                // The explicit transaction ties the choferes and usuarios inserts together, so a
                // failure in the second insert can roll back the first.
                new MySqlCommand("start transaction", conexion.con).ExecuteNonQuery();

                string query = "INSERT choferes SET ";
                query += "rut=@rut, ";
                query += "dv=@dv, ";
                query += "nombre=@nombre, ";
                query += "direccion=@direccion, ";
                query += "ciudad=@ciudad, ";
                query += "email=@email,";
                query += "telefono=@telefono ";


                MySqlCommand Query = new MySqlCommand(query, conexion.con);
                Query.Parameters.Add(new MySqlParameter("@rut", vrut));
                Query.Parameters.Add(new MySqlParameter("@dv", vdv));
                Query.Parameters.Add(new MySqlParameter("@nombre", nombre));
                Query.Parameters.Add(new MySqlParameter("@direccion", direccion));
                Query.Parameters.Add(new MySqlParameter("@ciudad", ciudad));
                Query.Parameters.Add(new MySqlParameter("@email", email));
                Query.Parameters.Add(new MySqlParameter("@telefono", telefono));
                Query.ExecuteScalar();

                query = "";

                query = "INSERT usuarios ";
                query += "SET codigo = @codigo,";
                query += "nombre=@nombre,";
                query += "clave=@clave,";
                query += "rut=@rut,";
                query += "dv=@dv,";
                query += "email=@email,";
                query += "password=@password,";
                query += "smtp=@smtp,";
                query += "puerto=@puerto,";
                // Every user created here is flagged as a driver with chofer=1. The two tables
                // share nombre, email, rut and dv from the same request.
                query += "chofer=1,";
                query += "vendedor=@vendedor ";

                MySqlCommand Querydos = new MySqlCommand(query, conexion.con);
                Querydos.Parameters.Add(new MySqlParameter("@codigo", codigousuario));
                Querydos.Parameters.Add(new MySqlParameter("@nombre", nombre));
                Querydos.Parameters.Add(new MySqlParameter("@email", email));
                Querydos.Parameters.Add(new MySqlParameter("@clave", clave));
                Querydos.Parameters.Add(new MySqlParameter("@rut", vrut));
                Querydos.Parameters.Add(new MySqlParameter("@dv", vdv));
                // The mail settings get fixed values, and puerto and vendedor are stored as "0";
                // only codigo, clave, nombre, email, rut and dv come from the request.
                Querydos.Parameters.Add(new MySqlParameter("@password", "<smtp-password>"));
                Querydos.Parameters.Add(new MySqlParameter("@smtp", "smtp_usuario"));
                Querydos.Parameters.Add(new MySqlParameter("@puerto", "0"));
                Querydos.Parameters.Add(new MySqlParameter("@vendedor", "0"));
                Querydos.ExecuteNonQuery();
                // Commit runs only after both inserts succeed; nothing is stored permanently
                // before this point.
                new MySqlCommand("commit", conexion.con).ExecuteNonQuery();
                conexion.cerrar();

                ERROR_Consulta = 1;

                return Json(ERROR_Consulta);
            }
            catch (Exception e)
            {
                // Rollback is attempted only while the connection is still open. This covers
                // failures after start transaction, and the client then gets the exception
                // message.
                if (conexion.con != null && conexion.con.State == ConnectionState.Open) new MySqlCommand("rollback", conexion.con).ExecuteNonQuery();
                conexion.cerrar();
                return Json(e.Message);
            }
        }
    }
}
