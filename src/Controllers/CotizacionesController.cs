/*
 * Stores, lists and reloads price quotations for a customer's phone number in MySQL and turns a
 * saved quotation into a PDF that is then emailed. Every action needs a logged-in session, and the
 * shared conexion field opens and closes one connection per request. GuardarCotizacion writes the
 * header and its lines in one transaction, takes the next number from Obtener_Numero_Cotizacion
 * and leaves the header data, the cart and the client name in Session. The client then calls
 * genera_report_cotizacion, which builds the PDF from those Session values and stores its bytes
 * back in Session. EnviaCotizacionCliente is called last: it reads the PDF and the client name
 * from Session, clears both and sends them with SMTP settings from the parametros table.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using NormeRia.Clases;
using NormeRia.Models;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Security.Permissions;
using System.Net;

namespace NormeRia.Controllers
{
    /// <summary>
    /// MVC controller for quotations; actions answer either with JSON status objects or with a view
    /// or file, so callers must check which shape came back.
    /// </summary>
    public class CotizacionesController : Controller
    {
        /// <summary>
        /// One connection wrapper per controller instance; every method that queries uses
        /// conexion.con, so the connection must be open before any of the private helpers run.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();
        Funciones func = new Funciones();

        /// <summary>
        /// Renders the list of quotations stored for one phone number, newest number first; dates
        /// come back already formatted as dd/mm/yyyy by DATE_FORMAT in the SQL.
        /// </summary>
        public ActionResult partialCotizaciones(string telefono)
        {
            // A missing session answers with JSON under the key resp, while the error path below
            // uses res, so a caller has to check both keys.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { resp = -1 }, JsonRequestBehavior.AllowGet);
            }
            List<CotizacionesModels> cotizaciones = new List<CotizacionesModels>();
            DataTable dtotizaciones = new DataTable();

            int res = 0;
            string msg = "";
            try
            {
                //OBTENGO LOS PEDIDOS DESDE LA TABLA CORRESPONDIENTE
                string consulta = @"SELECT registro, numero, DATE_FORMAT(fecha,'%d/%m/%Y') AS fecha, total FROM cotizaciones WHERE telefono=@telefono ORDER BY numero DESC";
                // Opened here and closed in the finally block, so the connection is released
                // whether View or the error Json is returned.
                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(consulta, conexion.con);

                adapter.SelectCommand.Parameters.AddWithValue("@telefono", telefono);

                adapter.Fill(dtotizaciones);

                // Each row becomes one model; total goes through Convert.ToInt32, so a decimal
                // total is rounded, and a NULL total throws and ends in the catch.
                foreach (DataRow row in dtotizaciones.Rows)
                {
                    cotizaciones.Add(new CotizacionesModels()
                    {
                        registro    = row["registro"].ToString(),
                        numero      = row["numero"].ToString(),
                        fecha       = row["fecha"].ToString(),
                        total       = Convert.ToInt32(row["total"])
                    });
                }

                res = 1;
                return View(cotizaciones);
            }
            catch (Exception ex)
            {
                // Any failure, whether opening the connection, running the query or converting a
                // value, ends as JSON with res -1 and the exception text.
                res = -1;
                msg = ex.Message.ToString();
                return Json(new { res = res, msg = msg }, JsonRequestBehavior.AllowGet);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Returns the lines of one stored quotation as a JSON array, read by its registro key; the
        /// header row is not part of the answer.
        /// </summary>
        public JsonResult GetCotizacion(string registro)
        {
            // Same session check as partialCotizaciones: JSON with resp -1 and no query.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { resp = -1 }, JsonRequestBehavior.AllowGet);
            }
            List<PedidosDetalleModels> cotizaciones = new List<PedidosDetalleModels>();

            int res = 0;
            DataTable dt = new DataTable();

            string msg = "";
            // The query text is built in msg; the column order here is what the ordinal indexes
            // row[0] to row[14] below depend on, so adding or moving a column means renumbering
            // them.
            msg = " SELECT";
            msg += " cotizacionesd.codigo,";
            msg += " cotizacionesd.detalle,";
            msg += " cotizacionesd.cantidad,";
            msg += " cotizacionesd.presentacion,";
            msg += " cotizacionesd.cabeza,";
            msg += " cotizacionesd.esquelon,";
            msg += " cotizacionesd.cantidadreal,";
            msg += " cotizacionesd.unidad,";
            msg += " cotizacionesd.precio,";
            msg += " cotizacionesd.valor,";
            msg += " cotizacionesd.costo,";
            msg += " cotizacionesd.obs,";
            msg += " cotizacionesd.anulado,";
            // Weight comes from the product table by code; IFNULL turns a line whose code has no
            // product into 0 instead of NULL.
            msg += " IFNULL((SELECT pesogrs FROM productos WHERE codigo=cotizacionesd.codigo),0) AS pesogrs,";
            msg += " cotizacionesd.referencia ";
            msg += " from cotizacionesd ";
            // Voided lines (anulado not 0) and lines with code 405 are left out; because of the
            // filter every returned line has anulado equal to 0.
            msg += " where registro=@registro and anulado=0 AND codigo!=405";

            try
            {
            // There is no catch here: a database error closes the connection in the finally and
            // then propagates to MVC instead of becoming a JSON status.
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(msg, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@registro", registro);
            adapter.Fill(dt);
            }
            finally
            {
            conexion.cerrar();
            }
            // Rows are mapped after the connection is closed, which works because Fill has already
            // copied them into the DataTable; valor and costo are rounded to int, cantidad and
            // precio keep decimals.
            foreach (DataRow row in dt.Rows)
            {
                cotizaciones.Add(new PedidosDetalleModels
                {
                    codigo = row[0].ToString(),
                    detalle = row[1].ToString(),
                    cantidad = Convert.ToDouble(row[2]),
                    presentacion = row[3].ToString(),
                    cabeza = row[4].ToString(),
                    esquelon = row[5].ToString(),
                    cantidadreal = Convert.ToDouble(row[6]),
                    unidad = row[7].ToString(),
                    precio = Convert.ToDouble(row[8]),
                    valor = Convert.ToInt32(row[9]),
                    costo = Convert.ToInt32(row[10]),
                    obsdet = row[11].ToString(),
                    anulado = row[12].ToString(),
                    pesogrs = row[13].ToString(),
                    referencia = row[14].ToString()
                });
            }

            return Json(cotizaciones, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the logo bytes kept in the logos table, falling back to the bundled image file
        /// when the table has no rows; it uses conexion.con without opening it, so the caller must
        /// already hold an open connection.
        /// </summary>
        private byte[] obtieneLogo()
        {
            string msg = "SELECT logo FROM logos";
            //obtengo la imagen correspondiente
            string imagePath = Server.MapPath("~/images/ZenreRex.png");
            // The file is read first so there is always a value to return, even when the table is
            // empty.
            byte[] imageBytes = System.IO.File.ReadAllBytes(imagePath);
            using (MySqlCommand command = new MySqlCommand(msg, conexion.con))
            {
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read; with several logos in the table the rest are
                    // ignored.
                    if (reader.Read())
                    {
                        imageBytes = (byte[])reader["logo"];
                    }
                }
            }
            return imageBytes;
        }

        /// <summary>
        /// Reserves and returns the next quotation number from the single-row counter table
        /// cotizaciones0; it neither opens the connection nor starts a transaction, so it relies on
        /// the caller having done both, as GuardarCotizacion does.
        /// </summary>
        public int Obtener_Numero_Cotizacion()
        {
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();

            int id = 0;
            int the_id = 0;

            // FOR UPDATE holds a row lock until the caller's transaction commits or rolls back, so
            // two concurrent saves cannot read the same number.
            string sql = "SELECT numero FROM cotizaciones0  LIMIT 1 FOR UPDATE"; //para bloquear y evitar el problema de numero duplicados cuando existen muchos usuarios
            MySqlDataAdapter adap = new MySqlDataAdapter(sql, conexion.con);
            adap.Fill(dt);
            // LIMIT 1 gives at most one row, so the loop sets id once or not at all.
            foreach (DataRow row in dt.Rows)
            {
                id = Convert.ToInt32(row[0].ToString());
            }

            // Empty counter table: a row with 0 is inserted and read back, so the first quotation
            // ever gets number 1.
            if (dt.Rows.Count == 0)
            {
                id = 0;
                // id is always 0 at this point, so concatenating it into the SQL cannot inject
                // text.
                string cqSQL = " INSERT cotizaciones0 SET numero=" + id.ToString();
                MySqlCommand cmdSQL = new MySqlCommand(cqSQL, conexion.con);
                cmdSQL.ExecuteNonQuery();
                //volver a obtener
                sql = "SELECT numero FROM cotizaciones0 LIMIT 1 FOR UPDATE";
                MySqlDataAdapter adap2 = new MySqlDataAdapter(sql, conexion.con);
                adap2.Fill(dt2);
                foreach (DataRow row in dt2.Rows)
                {
                    id = Convert.ToInt32(row[0].ToString());
                }
            }

            // Worked example: the counter holds 41, id becomes 42, 42 is written back and returned
            // as the new quotation number.
            id++;

            string cq = "";
            // The UPDATE has no WHERE clause and rewrites every row, which is consistent with the
            // table keeping a single counter row.
            cq = " UPDATE cotizaciones0 SET numero=" + id.ToString();
            MySqlCommand cmd = new MySqlCommand(cq, conexion.con);
            cmd.ExecuteNonQuery();

            return id;
        }

        /// <summary>
        /// Reads the outgoing mail settings from parametros and returns them in a fixed order:
        /// password, SMTP host, sender email, port; the caller must have the connection open.
        /// </summary>
        private string[] obtenerParametrosCorreo()
        {
            string sql = "Select password,smtp,email,puerto FROM parametros";

            string clave = "";
            string smtp = "";
            string email = "";
            string puerto = "";

            DataTable dt = new DataTable();
            MySqlDataAdapter adap = new MySqlDataAdapter(sql, conexion.con);
            // With several rows the last one wins; with none, all four values stay empty strings,
            // and the int.Parse of the port in the caller then throws a FormatException that ends
            // as resp -2.
            adap.Fill(dt);
            foreach (DataRow row in dt.Rows)
            {
                clave = row[0].ToString();
                smtp = row[1].ToString();
                email = row[2].ToString();
                puerto = row[3].ToString();
            }

            string[] arr = new string[4];
            arr[0] = clave;
            arr[1] = smtp;
            arr[2] = email;
            arr[3] = puerto;
            return arr;
        }

        /// <summary>
        /// Emails the last PDF produced by genera_report_cotizacion to the given address,
        /// addressing the client by the name that GuardarCotizacion left in Session.
        /// </summary>
        public ActionResult EnviaCotizacionCliente(string destinatario)
        {
            string resp = "";
            string msg = "";
            // Without a login the session, the forms authentication ticket and the session cookie
            // are all cleared before replying with resp -1.
            if (Session["ss_UsuarioCodigo"] == null)//Si no ha iniciado sesión
            {
                Session.Abandon();//Cerramos sesion de forma forzosa
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { resp = -1 }, JsonRequestBehavior.AllowGet);
            }
            try
            {
                byte[] _cotizacionpdf = null;
                conexion.conectar();

                // The connection is opened just before this call because the settings helper does
                // not open it itself.
                string[] arr1 = obtenerParametrosCorreo();

                DataTable dt = new DataTable();
                string clave = arr1[0];
                string smtp = arr1[1];
                string emailremitente = arr1[2];
                int puerto = int.Parse(arr1[3]);

                // Only the empty string is caught here; a null or malformed address fails in
                // MailAddress further down and ends in the catch with resp -2.
                if (destinatario == "")
                {
                    resp = "Email vacio..!!";
                }
                else
                {
                    string[] emailarr = emailremitente.Split('@');
                    string usuario = emailarr[0];
                    // Throws when no save stored a client name in this session, which also lands
                    // in the catch with resp -2.
                    string nombreCliente = Session["nombrecliente"].ToString(); //para el mail al cliente

                    // The PDF bytes are the ones genera_report_cotizacion stored, so that action
                    // has to run before this one in the same session.
                    _cotizacionpdf = Session["ss_cotizacionpdf"] as byte[];

                    //limpiamos ss
                    Session["nombrecliente"] = null;
                    // Both values are cleared before the send is tried, so after a failed send a
                    // second call finds no PDF and the MemoryStream constructor throws on the null
                    // array.
                    Session["ss_cotizacionpdf"] = null;

                    //para enviar con gmail
                    var smtpp = new System.Net.Mail.SmtpClient
                    {
                        Host = smtp,
                        Port = puerto,
                        EnableSsl = true,
                        Timeout = 10000,
                        DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new System.Net.NetworkCredential(emailremitente, clave)
                    };
                    // The body is HTML; the client name is HTML-encoded so that characters such as
                    // < or & in the name cannot break the markup.
                    MailMessage message = new MailMessage
                    {
                        From = new System.Net.Mail.MailAddress(emailremitente),
                        BodyEncoding = System.Text.Encoding.UTF8,
                        IsBodyHtml = true,
                        Priority = System.Net.Mail.MailPriority.Normal,
                        DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure,
                        Subject = "Adjuntamos Cotizacion",
                        Body = "Estimado(a) " + HttpUtility.HtmlEncode(nombreCliente) + ", se adjunta cotización de presupuesto <br/>"
                    };

                    // Both the client and the message are disposed when the block ends, which also
                    // disposes the attachment and its stream.
                    using (smtpp)
                    using (message)
                    {
                        message.To.Add(new MailAddress(destinatario));
                        // The PDF travels as an attachment named Cotizacion.Pdf built from the
                        // bytes taken from Session.
                        message.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(_cotizacionpdf), "Cotizacion.Pdf"));
                        smtpp.Send(message);
                    }

                    // resp is a string: "1" means sent, "-2" means an exception whose text is in
                    // msg, and any other text is a message shown to the user.
                    resp = "1"; // enviado
                }
            }
            catch (Exception ex)
            {
                // Failures from settings, parsing, Session values or SMTP all end here; the
                // connection is still closed by the finally.
                resp = "-2";
                msg = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(new { resp = resp, msg = msg }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a quotation header and its cart lines in one transaction, then leaves the data for
        /// the PDF in Session and returns the new header id plus the URL of the PDF action.
        /// </summary>
        public ActionResult GuardarCotizacion(DatosEncabezadoModels datos_clienes_obj, List<ProductosCotizacionModels> carrito)
        {
            int res = 0;
            string msg = "";

            // Expired session: JSON with res -3 and a user message, nothing written.
            if (Session["ss_UsuarioCodigo"] == null)//Si no ha iniciado sesión
            {
                return Json(new { res = -3, msg = "Su Sessión a ha expirado. Ingrese al Sistema nuevamente" }, JsonRequestBehavior.AllowGet);
            }

            try
            {
                // The same yyyy-MM-dd date string goes to the header and to every line, so all
                // rows of one quotation share the date.
                DateTime fechor = DateTime.Now;
                string _fecha = fechor.ToString("yyyy-MM-dd");

                conexion.conectar();

                //INGRESO A LA BASE
                string initSQL = @"start transaction"; //INICIA TRANSACCION
                // The transaction is driven with plain SQL on the shared connection, so every
                // command below runs inside it until commit or rollback.
                MySqlCommand initCmd = new MySqlCommand(initSQL, conexion.con);
                initCmd.ExecuteScalar();


                // The logo is reloaded on every save and kept in Session under logo_doc, in the
                // same transaction and on the same connection.
                Session["logo_doc"] = obtieneLogo();// siempre obtener la imagen de la base

                // Header insert with named parameters; the values are added to the command further
                // down, after the counter has produced the number.
                string sql2 = " INSERT cotizaciones";
                sql2 += " SET numero =@numero";
                sql2 += " ,fecha =@fecha";
                sql2 += " ,telefono =@telefono";
                sql2 += " ,cliente =@nombre";
                sql2 += " ,direccionenvio =@direccionenvio";
                sql2 += " ,comunaenvio =@comunaenvio";
                sql2 += " ,condominioenvio =@condominioenvio";
                sql2 += " ,vendedor =@vendedor";
                sql2 += " ,subtotal =@subtotal";
                sql2 += " ,descuentos =@descuentos";
                sql2 += " ,exento =@exento";
                sql2 += " ,afectoiva =@afectoiva";
                sql2 += " ,iva =@iva";
                sql2 += " ,total =@total";
                sql2 += " ,obs =@obs";

                string _girocli = "";
                string _direccli = "";
                string _comunacli = "";
                string _ciudadcli = "";
                string _emailcli = "";

                DateTime dateTime = DateTime.Now.Date;
                DateTime hors = DateTime.Now;

                dateTime = DateTime.Now.Date;
                string _fnomina = dateTime.ToString("yyyy-MM-dd");
                string _horanomina = hors.ToString("HH:mm:ss");
                // Throws when the session lacks the vendor code, which rolls the transaction back
                // through the catch.
                string _vendedor = Session["ss_UsuarioVendedor"].ToString();

                // Client details come from the clients table by phone; when the phone is not found
                // they stay empty strings and the PDF header shows blanks.
                string sqlObtenerDatosCliente = "SELECT direccion,comuna,ciudad,giro, email FROM clientes WHERE telefono=@telefono";
                using (MySqlCommand command = new MySqlCommand(sqlObtenerDatosCliente, conexion.con))
                {
                    command.Parameters.AddWithValue("@telefono", datos_clienes_obj.telefono);

                    // The reader is disposed at the end of the using, which matters because a
                    // MySQL connection allows only one open reader and the counter query below
                    // reuses the same connection.
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _direccli = reader["direccion"].ToString();
                            _comunacli = reader["comuna"].ToString();
                            _ciudadcli = reader["ciudad"].ToString();
                            _girocli = reader["giro"].ToString();
                            _emailcli = reader["email"].ToString();
                        }
                    }
                }

                // Taken inside the transaction so the FOR UPDATE lock on the counter lasts until
                // commit or rollback.
                int numcotizacion = Obtener_Numero_Cotizacion();

                DatosDocumentoModels documento = new DatosDocumentoModels();
                documento.nombretipodocumento = "COTIZACIÓN";
                documento.fecha = _fecha;
                documento.numero_doc = numcotizacion.ToString();
                documento.nombre_cliente = datos_clienes_obj.nombre;
                documento.girocliente = _girocli;
                documento.direccioncliente = _direccli;
                documento.comunacliente = _comunacli;
                documento.ciudadcliente = _ciudadcli;
                documento.telefonoscliente = datos_clienes_obj.telefono;
                documento.emailcliente = _emailcli;

                // Amounts are formatted with N0, with the current culture's group separators and
                // no decimals; a zero discount becomes "0", which is the value
                // genera_report_cotizacion compares against.
                documento.subtotal = datos_clienes_obj.subtotal.ToString("N0");
                documento.descuento = datos_clienes_obj.descuento.ToString("N0");
                documento.afecto = datos_clienes_obj.afecto.ToString("N0");
                documento.exento = datos_clienes_obj.exento.ToString("N0");
                // The rate is shown with a percent sign appended, for example 19 becomes "19%",
                // while mnttotalIva on the next lines carries the tax amount itself.
                documento.iva = datos_clienes_obj.porc_iva + "%";
                documento.mnttotalIva = datos_clienes_obj.iva.ToString("N0");
                documento.total = datos_clienes_obj.total.ToString("N0");
                documento.vendedor = Session["ss_UsuarioNombre"].ToString();
                documento.emailusuario = Session["ss_UsuarioEmail"].ToString();
                documento.observacion = datos_clienes_obj.observacion;

                // The header values are bound as parameters, so the text typed by the user is not
                // spliced into the SQL.
                MySqlCommand cmd = new MySqlCommand(sql2, conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@numero", numcotizacion));
                cmd.Parameters.Add(new MySqlParameter("@fecha", _fecha));
                cmd.Parameters.Add(new MySqlParameter("@telefono", datos_clienes_obj.telefono));
                cmd.Parameters.Add(new MySqlParameter("@nombre", datos_clienes_obj.nombre));
                cmd.Parameters.Add(new MySqlParameter("@direccionenvio", datos_clienes_obj.direccionenvio));
                cmd.Parameters.Add(new MySqlParameter("@condominioenvio", datos_clienes_obj.condominioenvio));
                cmd.Parameters.Add(new MySqlParameter("@comunaenvio", datos_clienes_obj.comunaenvio));
                cmd.Parameters.Add(new MySqlParameter("@vendedor", Session["ss_UsuarioVendedor"].ToString()));
                cmd.Parameters.Add(new MySqlParameter("@subtotal", datos_clienes_obj.subtotal));
                cmd.Parameters.Add(new MySqlParameter("@descuentos", datos_clienes_obj.descuento));
                cmd.Parameters.Add(new MySqlParameter("@exento", datos_clienes_obj.exento));
                cmd.Parameters.Add(new MySqlParameter("@afectoiva", datos_clienes_obj.afecto));
                cmd.Parameters.Add(new MySqlParameter("@iva", datos_clienes_obj.iva));
                cmd.Parameters.Add(new MySqlParameter("@total", datos_clienes_obj.total));
                cmd.Parameters.Add(new MySqlParameter("@obs", datos_clienes_obj.observacion));
                cmd.ExecuteNonQuery();

                // The auto-increment id of the new header is attached to the command's parameters
                // when it is nonzero and read back from there as idRegistro.
                if (cmd.LastInsertedId != 0)
                {
                    cmd.Parameters.Add(new MySqlParameter("registro", cmd.LastInsertedId));
                }

                // idRegistro is the key that links every detail row to this header and is also
                // what the caller receives in res on success.
                int idRegistro = Convert.ToInt32(cmd.Parameters["@registro"].Value);

                int numitem = 0;
                int numitem2 = 0;

                /*****************************************************
                * Para agregar los productos a la coti_detalle
                * each((registros) detalle)
                 *****************************************************/

                foreach (ProductosCotizacionModels _items in carrito)
                {
                    // One detail row is inserted per cart item; an empty cart saves a header with
                    // no lines, and a null cart throws and rolls everything back.
                    numitem++;
                    string sql_detalle = " INSERT cotizacionesd";
                    sql_detalle += " SET registro =@registro,";
                    sql_detalle += " cliente =@cliente,";
                    sql_detalle += " telefono =@telefono,";
                    sql_detalle += " vendedor =@vendedor,";
                    sql_detalle += " fecha =@fecha,";
                    sql_detalle += " codigo =@codigo,";
                    sql_detalle += " cantidad =@cantidad,";
                    sql_detalle += " unidad =@unidad,";
                    sql_detalle += " detalle =@detalle,";
                    sql_detalle += " precio =@precio,";
                    sql_detalle += " valor =@valor,";
                    sql_detalle += " obs =@obs";

                    MySqlCommand cmdDetalle = new MySqlCommand(sql_detalle, conexion.con);
                    // Every line carries the header's registro plus copies of client, phone,
                    // vendor and date, so lines can be filtered without joining the header.
                    cmdDetalle.Parameters.Add(new MySqlParameter("@registro", idRegistro));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@cliente", datos_clienes_obj.nombre));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@telefono", datos_clienes_obj.telefono));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@detalle", _items.detalle));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@vendedor", _vendedor));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@fecha", _fecha));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@codigo", _items.codigo));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@cantidad", _items.cantidad));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@unidad", _items.unidad));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@precio", _items.precio));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@valor", _items.valor));
                    cmdDetalle.Parameters.Add(new MySqlParameter("@obs", _items.obsdet));
                    // A failing line insert throws into the catch, and the rollback also removes
                    // the header and the counter update made earlier.
                    cmdDetalle.ExecuteNonQuery();
                }

                //ENVIA INFO A GENERAR PDF

                Session["datos_encabezado"] = documento;
                // These Session values are what genera_report_cotizacion and
                // EnviaCotizacionCliente read, so they must be set before the client calls those
                // actions.
                Session["datos_carrito"] = carrito;
                Session["nombrecliente"] = datos_clienes_obj.nombre;

                //TERMINO DE TRANSACCION
                string endSQL = @"commit";
                // The commit makes the header, the lines and the new counter value visible and
                // releases the counter lock.
                MySqlCommand endCmd = new MySqlCommand(endSQL, conexion.con);
                endCmd.ExecuteScalar();

                // exito
                return Json(new { res = idRegistro, url = Url.Action("genera_report_cotizacion", "Cotizaciones") }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // Any failure after the transaction started is rolled back on the same connection
                // before the error is reported.
                string endSQL = @"rollback";
                MySqlCommand endCmd = new MySqlCommand(endSQL, conexion.con);
                endCmd.ExecuteScalar();

                // Apostrophes are removed from the message before it goes back in the JSON with
                // res -1.
                msg = e.Message.ToString().Replace("'", "");
                res = -1;
                return Json(new { res = res, msg = msg }, JsonRequestBehavior.AllowGet);
            }
            finally
            {
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Builds the quotation PDF from the header and cart that GuardarCotizacion left in
        /// Session, stores its bytes for EnviaCotizacionCliente and returns them as
        /// application/pdf.
        /// </summary>
        public ActionResult genera_report_cotizacion()
        {
            // Errors are written to a text file in this folder instead of being returned to the
            // client.
            var logPath = Server.MapPath("~/Upload/");
            string msg = "";
            // msg2 holds a step marker that is updated as the build advances, so the error file
            // shows the last step reached before an exception.
            string msg2 = "";

            try
            {
                msg2 = "1";
                // If no save ran in this session these values are null and the first use of
                // documento or carrito throws, which ends in the catch.
                List<ProductosCotizacionModels> carrito = Session["datos_carrito"] as List<ProductosCotizacionModels>;
                msg2 = "2";
                DatosDocumentoModels documento = Session["datos_encabezado"] as DatosDocumentoModels;
                msg2 = "3";
                msg2 = "4";
                byte[] binaryPDF = null;
                // Top page margin in points; it is passed to the Document below, and the page
                // event class gets the area above it.
                int espacio = 235;
                msg2 = "5";
                using ( MemoryStream memoryStream = new MemoryStream() )
                {
                    msg2 = "6";
                    // Bottom margin grows by 20 points for each optional line: with a discount of
                    // "1,500" and ila "0" it is 150 + 20 = 170; with both "0" it stays 150.
                    int altura = 150;
                    if (documento.descuento != "0")
                    {
                        msg2 = "6666";
                        altura += 20;
                    }
                    if (documento.ila != "0")
                    {
                        msg2 = "777";
                        altura += 20;
                    }
                    msg2 = "7";
                    // Letter-size page with 25-point side margins and the top and bottom margins
                    // worked out above.
                    using ( Document document = new Document(PageSize.Letter, 25, 25, espacio, altura) )
                    {
                        msg2 = "8";
                        // The writer streams the PDF into memoryStream, whose bytes are collected
                        // once the document is closed.
                        PdfWriter writer = PdfWriter.GetInstance(document, memoryStream);
                        int ordenLinea = 0;

                        msg2 = "9";
                        // The page event is assigned before Open so it is in place when the first
                        // page starts.
                        writer.PageEvent = new Clases.HeaderFooterCotizacion();
                        msg2 = "10";
                        document.Open();
                        msg2 = "11";

                        // ENCABEZADO
                        PdfPTable table1 = new PdfPTable(3);
                        table1.DefaultCell.Border = 0;
                        table1.WidthPercentage = 100;
                        table1.HorizontalAlignment = 1;//(1 = 0=Left, 1=Center, 2=Right)
                        // Relative column widths; 20/50/30 add up to 100, so each is a share of
                        // the table width.
                        float[] ancho = new float[] { 20f, 50f, 30f };
                        table1.SetWidths(ancho);

                        Paragraph parrafo = new Paragraph();
                        PdfPCell cell = new PdfPCell();

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_LEFT;
                        cell = new PdfPCell();
                        // This table holds a single empty cell spanning all three columns.
                        cell.Colspan = 3;
                        cell.Border = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        document.Add(table1);
                        msg2 = "12";


                        // ====================  CARRITO  ==============================================
                        msg2 = "15";
                        // Item table with seven columns: code, detail, quantity, unit, unit price,
                        // discount and value, matching the seven header cells added next.
                        table1 = new PdfPTable(7);
                        table1.WidthPercentage = 100;
                        table1.SpacingBefore = 10f;
                        table1.SpacingAfter = 10f;
                        // Relative widths for the seven columns; they add up to 100, with the
                        // detail column taking the widest share.
                        ancho = new float[] { 7f, 35f, 13f, 7f, 15f, 9f, 14f }; // ancho de las columnas
                        table1.SetWidths(ancho);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Código", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_LEFT;
                        cell = new PdfPCell();
                        // Header cells pull their text up 4 points and share top and bottom
                        // borders; only the first cell has a left border and only the last a right
                        // border, so the header row looks like one box.
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 1;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Detalle", FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_LEFT;
                        cell = new PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Cantidad", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_RIGHT;
                        cell = new PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Um", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_LEFT;
                        cell = new PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Prec-Unit", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_RIGHT;
                        cell = new PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Desc.", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_RIGHT;
                        cell = new PdfPCell();
                        cell.BorderWidthBottom = 1;
                        cell.PaddingTop = -4;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        parrafo = new Paragraph();
                        parrafo.Add(new Chunk("Valor", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        parrafo.Alignment = Element.ALIGN_RIGHT;
                        cell = new PdfPCell();
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.PaddingTop = -4;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 1;
                        cell.AddElement(parrafo);
                        table1.AddCell(cell);

                        // Each item adds nine cells to the seven-column table: seven data cells
                        // fill one row, then an empty cell plus a six-column cell for the line
                        // note fill a second row, 7 + 1 + 6 = 14 cells.
                        foreach (ProductosCotizacionModels doc in carrito)
                        {
                            msg2 = "16";
                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.codigo.ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_RIGHT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.detalle.ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_LEFT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            // Quantity and unit price show two decimals, for example 3 becomes
                            // "3.00"; the line value below uses N0 and shows none.
                            parrafo.Add(new Chunk(doc.cantidad.ToString("N2"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_RIGHT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.unidad, FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_LEFT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.precio.ToString("N2"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_RIGHT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.descuento1.ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_RIGHT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.valor.ToString("N0"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_RIGHT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            // The empty cell sits under the code column so the note that follows
                            // starts under the detail column.
                            parrafo.Add(new Chunk("", FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_LEFT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);

                            parrafo = new Paragraph();
                            parrafo.Add(new Chunk(doc.obsdet, FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            parrafo.Alignment = Element.ALIGN_LEFT;
                            cell = new PdfPCell();
                            cell.Border = 0;
                            // Spanning six columns completes the second row begun by the empty
                            // cell before it.
                            cell.Colspan = 6;
                            cell.AddElement(parrafo);
                            table1.AddCell(cell);
                        }
                        msg2 = "17";


                        document.Add(table1);
                        msg2 = "18";
                        // Closing the document writes the end of the PDF; the bytes read below are
                        // only a complete file after this call.
                        document.Close();
                        msg2 = "19";
                        // ToArray copies the whole buffer, which still works after PdfWriter has
                        // closed the underlying MemoryStream.
                        binaryPDF = memoryStream.ToArray();
                    }
                }
                msg2 = "xx";

                // These Factura keys are cleared from Session along with storing the new PDF.
                Session["FacturaDetalle"] = null;
                Session["FacturaMaestro"] = null;
                Session["FacturaReferencias"] = null;
                // The bytes stay in Session for EnviaCotizacionCliente, which reads them and then
                // clears the key.
                Session["ss_cotizacionpdf"] = binaryPDF;
                return File(binaryPDF, "application/pdf");
            }
            catch (Exception e)
            {
                msg = e.Message;
                // The file is overwritten on each failure and holds only the last step marker and
                // the exception message.
                System.IO.File.WriteAllText(logPath + "wow_error.txt", msg2 + ": " + msg);
                // On failure the action returns null instead of a file or JSON, so the client
                // receives no PDF and no status value.
                return null;
            }
        }

    }
}
