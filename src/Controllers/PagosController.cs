/*
 * Records customer payments against orders in MySQL, approves them, lists and totals them by
 * payment method, tracks what each customer still owes, and exports those views as spreadsheets or
 * a mailed receipt. Database actions open the shared conexion field, run commands on its con
 * connection and call cerrar when done, while the private helpers expect the connection to be open
 * already. GuardarPago writes one voucher across pagos, pagosd, cheques and formapago in one
 * transaction. The listings and exports read those tables back, joined to pedidos by numerodoc and
 * tipodoc, to derive paid and pending amounts.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using NormeRia.Clases;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    /// <summary>
    /// Actions come in three kinds: page actions behind a session check, partial views that return
    /// lists of PagosDModels with totals in ViewData, and JSON or file endpoints. Each JSON or file
    /// endpoint reports its outcome through status values such as "1", "-1", "-2" or value 1/-1,
    /// which the client must check before using the rest of the reply.
    /// </summary>
    public class PagosController : Controller
    {
        /// <summary>
        /// Shared by every action and private helper in this controller. obtenerParametrosCorreo,
        /// GetComprobante and ObtieneRutCliente neither open nor close it, so a caller must call
        /// conectar before them and cerrar after. GuardarPago also relies on this single
        /// connection, because its transaction statements only cover commands sent on the same con.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();
        
        /// <summary>
        /// Stores a new annotation for an order by appending it, with a timestamp, to the previous
        /// text. The client sends that previous text in anotacionesant, and the combined value is
        /// built here rather than read from the table, so the stored notes become whatever the
        /// client held plus the new entry. The JSON reply carries type "1" with the combined text,
        /// or "-1" with the exception message.
        /// </summary>
        public ActionResult Guardar_Anotaciones_Pedido(string registro,string anotacionesant,string anotacionesnew)
        {
            string pError = "0";
            // Example: previous text "A" and new text "B" give "A", a line break, the server's
            // current date-time in its culture format, another line break, then "B".
            string anotaciones_addcons=anotacionesant+ "\r\n" + DateTime.Now.ToString() + "\r\n" + anotacionesnew;
            // When there are no earlier notes, the leading separator is dropped so the text starts
            // with the timestamp. Only an exact empty string takes this branch; a null
            // anotacionesant keeps the first form, where null concatenates as nothing and the text
            // starts with a line break.
            if (anotacionesant == "")
            {
                anotaciones_addcons = DateTime.Now.ToString() + "\r\n" +anotacionesnew;
            }
            try
            {
                conexion.conectar();
                // Every row whose registro matches is updated. The affected-row count is not
                // checked, so an unknown registro still produces type "1".
                string consulta = "update pedidos set anotaciones=@anotaciones where registro=@registro";
                MySqlCommand cmd = new MySqlCommand(consulta, conexion.con);
                cmd.Parameters.AddWithValue("@registro", registro);
                cmd.Parameters.AddWithValue("@anotaciones", anotaciones_addcons);
                cmd.ExecuteNonQuery();
                pError = "1";
            }
            catch (Exception ex)
            {
                // On failure, content carries the error message in place of the note text, so a
                // caller must look at type before showing content.
                anotaciones_addcons = ex.Message;
                pError = "-1";
            }
            finally
            {
                // Runs on both the success and failure paths, so the connection opened above is
                // closed before the JSON is returned.
                conexion.cerrar();
            }
            return Json(new { type = pError, content = anotaciones_addcons }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns one order's annotation text as JSON, with type "1" on success or "-1" and the
        /// exception message on failure. No matching row is not an error: content stays the empty
        /// string and type is still "1".
        /// </summary>
        public ActionResult Lee_Anotaciones_Pedido(string registro)
        {
            string pError = "0";
            string anotaciones = "";
            try
            {
                conexion.conectar();
                string sTabla = "SELECT anotaciones FROM pedidos where registro=@registro";

                DataTable table = new DataTable();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sTabla, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@registro", registro);
                // The parameterized SELECT is filled into a DataTable. The loop below keeps the
                // last row read, so if several orders share the registro, the text of the last one
                // returned is sent.
                adapter.Fill(table);

                foreach (DataRow row in table.Rows)
                {
                    anotaciones = row[0].ToString();
                }
                pError = "1";
            }
            catch (Exception ex)
            {
                anotaciones = ex.Message;
                pError = "-1";
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(new { type = pError, content = anotaciones }, JsonRequestBehavior.AllowGet);

        }
        /// <summary>
        /// Reads the mail settings from the parametros table on the already open connection and
        /// returns them in the fixed order password, SMTP host, sender address, port; EnviaBoleta
        /// indexes the array by that order. With several rows the last one read wins, and with none
        /// all four entries are empty strings.
        /// </summary>
        string[] obtenerParametrosCorreo()
        {
            string consulta = "Select password,smtp,email,puerto FROM parametros";
            string pass = "";
            string smtp = "";
            string email = "";
            string puerto = "";
            DataTable tabla = new DataTable();

            MySqlDataAdapter adapter = new MySqlDataAdapter(consulta, conexion.con);
            adapter.Fill(tabla);

            foreach (DataRow row in tabla.Rows)
            {
                pass = row[0].ToString();
                smtp = row[1].ToString();
                email = row[2].ToString();
                puerto = row[3].ToString();
            }

            string[] datos = new string[] { pass, smtp, email, puerto };
            return datos;
        }
        /// <summary>
        /// Emails a PDF receipt that an earlier request left in the ss_boletapdf session key to
        /// destinatario, with numero in the subject, the body and the attachment name. The reply is
        /// msj "1" on success, "Email vacio..!!" for an empty recipient, or "-2" with the exception
        /// text in respuesta.
        /// </summary>
        public ActionResult EnviaBoleta(string destinatario,string numero)
        {
            string msj = "";
            string respuesta = "";
            try
            {
                byte[] pdf = null;
                conexion.conectar();

                // The settings are read before the recipient is checked, so a failure here,
                // including a port that int.Parse cannot read, returns "-2" even when destinatario
                // is empty.
                string[] parametrosCorreo = obtenerParametrosCorreo();
                DataTable tabla = new DataTable();
                string pass = parametrosCorreo[0];
                string smtp = parametrosCorreo[1];
                string email = parametrosCorreo[2];
                // int.Parse throws FormatException for an empty or non-numeric stored port, and
                // ArgumentNullException cannot occur because obtenerParametrosCorreo never returns
                // null entries.
                int puerto = int.Parse(parametrosCorreo[3]);
                if (destinatario == "")
                {
                    msj = "Email vacio..!!";
                }
                else
                {
                    string[] obtieneCorreoSinArroba = email.Split('@');
                    string correoUsuario = obtieneCorreoSinArroba[0];

                    // The as cast yields null when the session holds no PDF or something other
                    // than a byte array. The slot is cleared at once, so a second send of the same
                    // receipt finds nothing; new MemoryStream(null) then throws and the reply is
                    // "-2".
                    pdf = Session["ss_boletapdf"] as byte[];
                    Session["ss_boletapdf"] = null;

                    // Connects with SSL on the configured port and authenticates with the sender
                    // address and password from parametros. Timeout is in milliseconds, so sending
                    // gives up after 10 seconds and the exception becomes a "-2" reply.
                    SmtpClient smtpClient = new SmtpClient
                    {
                        Host = smtp,
                        Port = puerto,
                        EnableSsl = true,
                        Timeout = 10000,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(email, pass)
                    };
                    // The sender is the same address used for the SMTP credentials. The body is
                    // HTML in UTF-8, which is why it uses a br tag rather than a line break.
                    MailMessage mail = new MailMessage
                    {
                        From = new MailAddress(email),
                        BodyEncoding = System.Text.Encoding.UTF8,
                        IsBodyHtml = true,
                        Priority = MailPriority.Normal,
                        DeliveryNotificationOptions =
                        DeliveryNotificationOptions.OnFailure,
                        Subject = "BOLETA N°" + numero,
                        Body = "Estimado(a) cliente, se adjunta boleta N°" + numero + " <br/>"
                    };
                    // MailAddress throws FormatException for a malformed recipient, which is
                    // reported as "-2" before anything is sent.
                    mail.To.Add(new MailAddress(destinatario));
                    mail.Attachments.Add(
                        new System.Net.Mail.Attachment(
                        new MemoryStream(pdf), "BOLETA_" + numero + "_.pdf")
                    );
                    // Send is synchronous, so the request waits for the SMTP exchange to finish or
                    // time out before the JSON reply is built.
                    smtpClient.Send(mail);
                    msj = "1";
                }
            }
            catch (Exception ex)
            {
                msj = "-2";
                respuesta = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(new { msj = msj, respuesta = respuesta }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Marks selected payments as approved by setting vb to 1 on the pagos rows of local 2
        /// whose comprobante is in registros, one UPDATE per element. No transaction wraps the
        /// loop, so a failure part-way keeps the earlier updates while the client receives value -1
        /// with the message. An empty array returns value 1 without touching the table, and a null
        /// array throws inside the try and returns -1.
        /// </summary>
        [HttpPost]
        public ActionResult AprobarPagos_Seleccionados(string[] registros)
        {
            int value = 0;
            string respuesta = "";
            try
            {
                // The local value 2 matches the constant used by every listing query in this
                // controller, so only vouchers those queries show can be approved here.
                conexion.conectar(); int local = 2;
                foreach (string comprobante in registros)
                {
                    StringBuilder sql = new StringBuilder();
                    sql.Append("UPDATE pagos SET ");
                    sql.Append("vb = @vb");
                    sql.Append(" WHERE local =@local AND comprobante=@comprobante");

                    // A new command is built and disposed for each voucher; a number with no
                    // matching row changes nothing and raises no error.
                    using (MySqlCommand command = new MySqlCommand(sql.ToString(), conexion.con))
                    {
                        command.Parameters.Add(new MySqlParameter("@comprobante", comprobante));
                        command.Parameters.Add(new MySqlParameter("@local", local));
                        command.Parameters.Add(new MySqlParameter("@vb", 1));
                        command.ExecuteNonQuery();
                    }
                }
                return Json(new { value = 1 }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Single quotes are removed from the message before it is placed in the JSON
                // reply.
                respuesta = ex.Message.ToString().Replace("'", "");
                value = -1;
                return Json(new { value = value, respuesta }, JsonRequestBehavior.AllowGet);
            }
            finally
            {
                // The finally block runs after either return statement has built its result, so
                // the connection is closed on both the success and error paths.
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Serves the page only to a logged-in user. Without ss_UsuarioCodigo, the session is
        /// abandoned and cleared, the forms-authentication ticket removed and the session cookie
        /// overwritten with an empty value, and the user is redirected to the Login action of Home.
        /// </summary>
        public ActionResult PagosAprobados()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("ASP.NET_SessionId", "");
                Response.Cookies.Add(cookie1);
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Lists the formapago rows of local 2 for one voucher number, with the pagos.vb approval
        /// flag, and puts the sum of each payment method into ViewData as formatted strings for the
        /// view. A voucher with no pagos row still appears because of the LEFT JOIN, with vb as an
        /// empty string.
        /// </summary>
        public ActionResult partialListadoFormaPago(string comprobante)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable dt = new DataTable();
            conexion.conectar();
            // One running total per payment method plus the grand total; each starts at zero, so a
            // voucher with no rows shows "0" everywhere.
            double TotalGeneral = 0,totalefectivo=0,totalchequedia=0,totalchequefecha=0,totaltarjetacr=0,totaltarjetadb=0,totalvuelto=0,totaltransferencia=0;
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT formapago.numerodoc,");
            sql.Append("DATE_FORMAT(formapago.fecha,'%d/%m/%Y') AS fecha,");
            sql.Append("formapago.cliente,");
            sql.Append("formapago.telefono,");
            sql.Append("formapago.total,");
            sql.Append("formapago.efectivo,");
            sql.Append("formapago.chequedia,");
            sql.Append("formapago.chequefecha,");
            sql.Append("formapago.transferencia,");
            sql.Append("formapago.tarjetacr,");
            sql.Append("formapago.tarjetadb,");
            sql.Append("formapago.vuelto,");
            sql.Append("pagos.vb");
            // pagos is matched on comprobante alone, not on local, so each pagos row carrying that
            // number yields its own copy of the formapago row, and every copy is added to the
            // totals below.
            sql.Append(" FROM formapago LEFT JOIN pagos ON pagos.comprobante=formapago.numerodoc");
            sql.Append(" WHERE formapago.local=2");
            string filtroporcomprobante = " AND formapago.numerodoc=@comprobante";
            sql.Append(filtroporcomprobante);
            sql.Append(" ORDER BY formapago.fecha ASC");

            using (MySqlCommand command = new MySqlCommand(sql.ToString(), conexion.con))
            {
                // Bound as a parameter; the value is compared with numerodoc as received, and an
                // empty string matches only rows whose numerodoc is empty.
                command.Parameters.AddWithValue("@comprobante", comprobante);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Lista.Add(new PagosDModels()
                        {
                            comprobante = reader["numerodoc"].ToString(),
                            fechapago = reader["fecha"].ToString(),
                            cliente = reader["cliente"].ToString(),
                            telefono = reader["telefono"].ToString(),
                            total = Convert.ToDouble(reader["total"]),
                            efectivo =Convert.ToDouble(reader["efectivo"]),
                            chequedia = Convert.ToDouble(reader["chequedia"]),
                            chequefecha = Convert.ToDouble(reader["chequefecha"]),
                            tarjetacr = Convert.ToDouble(reader["tarjetacr"]),
                            tarjetadb = Convert.ToDouble(reader["tarjetadb"]),
                            vuelto = Convert.ToDouble(reader["vuelto"]),
                            transferencia = Convert.ToDouble(reader["transferencia"]),
                            vb = reader["vb"].ToString()
                        });
                        // The same columns are read again as numbers to feed the running totals,
                        // which must stay in step with the values placed in the list above.
                        double total = Convert.ToDouble(reader["total"]);
                        double efectivo = Convert.ToDouble(reader["efectivo"]);
                        double chequedia = Convert.ToDouble(reader["chequedia"]);
                        double chequefecha = Convert.ToDouble(reader["chequefecha"]);
                        double tarjetacr = Convert.ToDouble(reader["tarjetacr"]);
                        double tarjetadb = Convert.ToDouble(reader["tarjetadb"]);
                        double vuelto= Convert.ToDouble(reader["vuelto"]);
                        double transferencia = Convert.ToDouble(reader["transferencia"]);
                        totalefectivo += efectivo;
                        totalchequedia += chequedia;
                        totalchequefecha += chequefecha;
                        totaltarjetacr += tarjetacr;
                        totaltarjetadb += tarjetadb;
                        totalvuelto += vuelto;
                        totaltransferencia += transferencia;
                        TotalGeneral += total;
                    }
                }
            }
            conexion.cerrar();

            // N0 formats with group separators and no decimals in the server culture; for example
            // 1234567.6 becomes "1,234,568" under en-US, since the value is rounded.
            ViewData["sefectivo"] = totalefectivo.ToString("N0");
            ViewData["schequedia"] = totalchequedia.ToString("N0");
            ViewData["schequefecha"] = totalchequefecha.ToString("N0");
            ViewData["starjetacr"] = totaltarjetacr.ToString("N0");
            ViewData["starjetadb"] = totaltarjetadb.ToString("N0");
            ViewData["svuelto"] = totalvuelto.ToString("N0");
            ViewData["stransferencia"] = totaltransferencia.ToString("N0");
            ViewData["stotal"] = TotalGeneral.ToString("N0");

            return View(Lista);
        }

        public ActionResult InformeCaja()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("ASP.NET_SessionId", "");
                Response.Cookies.Add(cookie1);
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Same listing and per-method totals as partialListadoFormaPago, but every filter is
        /// optional: each argument that is not exactly an empty string appends one AND condition.
        /// telefono and comprobante are bound as parameters, while the two dates are parsed and
        /// written into the SQL text as yyyy-MM-dd literals.
        /// </summary>
        public ActionResult partialListadoPagosInformeCaja(string telefono, string comprobante, string fechainicio, string fechacorte)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable dt = new DataTable();

            double TotalGeneral = 0,totalefectivo=0,totalchequedia=0,totalchequefecha=0,totaltarjetacr=0,totaltarjetadb=0,totalvuelto=0,totaltransferencia=0;

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT formapago.numerodoc,");
            sql.Append("DATE_FORMAT(formapago.fecha,'%d/%m/%Y') AS fecha,");
            sql.Append("formapago.cliente,");
            sql.Append("formapago.telefono,");
            sql.Append("formapago.total,");
            sql.Append("formapago.efectivo,");
            sql.Append("formapago.chequedia,");
            sql.Append("formapago.chequefecha,");
            sql.Append("formapago.transferencia,");
            sql.Append("formapago.tarjetacr,");
            sql.Append("formapago.tarjetadb,");
            sql.Append("formapago.vuelto,");
            sql.Append("pagos.vb");
            sql.Append(" FROM formapago LEFT JOIN pagos ON pagos.comprobante=formapago.numerodoc");
            sql.Append(" WHERE formapago.local=2");
            // The condition begins with a space and ends with one, so it joins cleanly to the
            // WHERE text and to whatever is appended next.
            if (telefono != "")
            {
                string filtroportelefono = " AND formapago.telefono=@telefono ";
                sql.Append(filtroportelefono);
            }
            if (comprobante != "")
            {
                string filtroporcomprobante = " AND formapago.numerodoc=@comprobante";
                sql.Append(filtroporcomprobante);
            }
            if (fechainicio != "")
            {
                // DateTime.Parse reads the text with the server culture and throws FormatException
                // for text it cannot read; nothing here catches it, so the request fails. The
                // reformatting to yyyy-MM-dd fixes the order of day, month and year in the literal
                // whatever the input format was.
                string filtroporfechainicio = " AND formapago.fecha >= '" + DateTime.Parse(fechainicio).ToString("yyyy-MM-dd") + "'";
                sql.Append(filtroporfechainicio);
            }
            if (fechacorte != "")
            {
                // The cut-off literal has no time part; if the column holds times, rows later than
                // midnight on the cut-off day fall outside the range.
                string filtroporfechacorte = " AND formapago.fecha <= '" + DateTime.Parse(fechacorte).ToString("yyyy-MM-dd") + "'";
                sql.Append(filtroporfechacorte);
            }
            sql.Append(" ORDER BY formapago.fecha ASC");
            // The connection is opened only after the SQL text is complete, so a date that fails
            // to parse does not leave it open.
            conexion.conectar();

            using (MySqlCommand command = new MySqlCommand(sql.ToString(), conexion.con))
            {
                // Both parameters are added whether or not their conditions were appended, so the
                // SQL text and the parameter list need no matching logic.
                command.Parameters.AddWithValue("@telefono", telefono);
                command.Parameters.AddWithValue("@comprobante", comprobante);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Lista.Add(new PagosDModels()
                        {
                            comprobante = reader["numerodoc"].ToString(),
                            fechapago = reader["fecha"].ToString(),
                            cliente = reader["cliente"].ToString(),
                            telefono = reader["telefono"].ToString(),
                            total = Convert.ToDouble(reader["total"]),
                            efectivo=Convert.ToDouble(reader["efectivo"]),
                            chequedia = Convert.ToDouble(reader["chequedia"]),
                            chequefecha = Convert.ToDouble(reader["chequefecha"]),
                            tarjetacr = Convert.ToDouble(reader["tarjetacr"]),
                            tarjetadb = Convert.ToDouble(reader["tarjetadb"]),
                            vuelto = Convert.ToDouble(reader["vuelto"]),
                            transferencia = Convert.ToDouble(reader["transferencia"]),
                            vb = reader["vb"].ToString()
                        });
                        double total = Convert.ToDouble(reader["total"]);
                        double efectivo = Convert.ToDouble(reader["efectivo"]);
                        double chequedia = Convert.ToDouble(reader["chequedia"]);
                        double chequefecha = Convert.ToDouble(reader["chequefecha"]);
                        double tarjetacr = Convert.ToDouble(reader["tarjetacr"]);
                        double tarjetadb = Convert.ToDouble(reader["tarjetadb"]);
                        double vuelto= Convert.ToDouble(reader["vuelto"]);
                        double transferencia= Convert.ToDouble(reader["transferencia"]);
                        totalefectivo +=efectivo;
                        totalchequedia += chequedia;
                        totalchequefecha += chequefecha;
                        totaltarjetacr += tarjetacr;
                        totaltarjetadb += tarjetadb;
                        totalvuelto += vuelto;
                        totaltransferencia += transferencia;
                        TotalGeneral += total;
                    }
                }
            }
            conexion.cerrar();

            ViewData["sefectivo"] = totalefectivo.ToString("N0");
            ViewData["schequedia"] = totalchequedia.ToString("N0");
            ViewData["schequefecha"] = totalchequefecha.ToString("N0");
            ViewData["starjetacr"] = totaltarjetacr.ToString("N0");
            ViewData["starjetadb"] = totaltarjetadb.ToString("N0");
            ViewData["svuelto"] = totalvuelto.ToString("N0");
            ViewData["stransferencia"] = totaltransferencia.ToString("N0");
            ViewData["stotal"] = TotalGeneral.ToString("N0");

            return View(Lista);
        }

        public ActionResult AprobarPagos()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("ASP.NET_SessionId", "");
                Response.Cookies.Add(cookie1);
                return RedirectToAction("Login", "Home");
            }
            return View();
        }
        /// <summary>
        /// Builds the cash-report spreadsheet from the same filtered query as
        /// partialListadoPagosInformeCaja: logo and title in rows 1 and 2, headers in row 3, one
        /// row per formapago record from row 4, then a bold totals row. The workbook is saved under
        /// Upload/Excel, read back into memory, the disk copy deleted, and the bytes returned as a
        /// download. Any exception writes its message to an error text file in that folder and
        /// returns null.
        /// </summary>
        public ActionResult Excel_InformeCaja(string telefono, string comprobante, string fechainicio, string fechacorte)
        {
            // MapPath returns a physical path; the tilde check below maps it a second time only if
            // that path still contains a tilde.
            string ruta = Server.MapPath("~/Upload/Excel/");
            string pError = "";
            try
            {
                int textSize = 10;
                if (ruta.Contains("~"))
                {
                    ruta = Server.MapPath(ruta);
                }
                // The date arguments go into the name unformatted, exactly as received; with both
                // empty the file is named "informeCaja--.xlsx".
                string xNombreArchivo = "informeCaja-" + fechainicio + "-" + fechacorte + ".xlsx";
                string xPathAndFileName = ruta + xNombreArchivo;
                #region creacion excel
                var xWorkBook = new ClosedXML.Excel.XLWorkbook();
                var xWorkSheet = xWorkBook.Worksheets.Add("Libro");
                // The title spans the merged B1:E1 so cell A1 stays free for the logo placed
                // further down.
                xWorkSheet.Range("B1:E1").Row(1).Merge();
                xWorkSheet.Range("A1:E1").Style.Font.FontSize = 14;
                xWorkSheet.Range("A1:E1").Style.Font.Bold = true;
                xWorkSheet.Range("A1:E1").Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                // Each empty date leaves a blank in the title; with neither date the text reads
                // "INFORME DE CAJA DESDE  HASTA ". Convert.ToDateTime throws for unreadable text,
                // which sends the request to the catch block.
                xWorkSheet.Range("B1:E1").Value = "INFORME DE CAJA DESDE " + (fechainicio == "" ? "" : Convert.ToDateTime(fechainicio).ToString("dd-MM-yyyy")) + " HASTA " + (fechacorte == "" ? "" : Convert.ToDateTime(fechacorte).ToString("dd-MM-yyyy"));

                string rutalogo = "~/images/ZenreRex.png";
                if (rutalogo.Contains("~"))
                {
                    rutalogo = Server.MapPath(rutalogo);
                }
                // The logo is anchored at A1 and scaled to 65 by 65 pixels; rows 1 and 2 are set
                // to 45 points tall to give it room.
                var imagen = xWorkSheet.AddPicture(rutalogo).MoveTo(xWorkSheet.Cell("A1")).WithSize(65, 65);
                var filaA = xWorkSheet.Rows("1");
                filaA.Height = 45;
                filaA = xWorkSheet.Rows("2");
                filaA.Height = 45;

                // row starts on the header row and is incremented before every write, so data
                // begins at row 4. col is one past the last column, 13, and serves as an exclusive
                // loop bound.
                int row = 3;
                int col = 13 + 1;
                xWorkSheet.Style.Font.SetFontName("Arial");

                xWorkSheet.Cell(3, 1).Value = "N°Doc";
                xWorkSheet.Cell(3, 2).Value = "Fecha";
                xWorkSheet.Cell(3, 3).Value = "Cliente";
                xWorkSheet.Cell(3, 4).Value = "Telefono";
                xWorkSheet.Cell(3, 5).Value = "Transferencia";
                xWorkSheet.Cell(3, 6).Value = "Ch. Día";
                xWorkSheet.Cell(3, 7).Value = "Ch. Fecha";
                xWorkSheet.Cell(3, 8).Value = "T. Crédito";
                xWorkSheet.Cell(3, 9).Value = "T. Débito";
                xWorkSheet.Cell(3, 10).Value = "Efectivo";
                xWorkSheet.Cell(3, 11).Value = "Vuelto";
                xWorkSheet.Cell(3, 12).Value = "Total";
                xWorkSheet.Cell(3, 13).Value = "Vb.";

                // First pass over the 13 header cells sets size, wrapping and the orange fill; the
                // second pass adds alignment, bold black text and a thin outside border.
                for (int i = 1; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Font.FontSize = textSize;
                    xWorkSheet.Cell(3, i).Style.Alignment.WrapText = true;
                    xWorkSheet.Cell(3, i).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                }
                filaA = xWorkSheet.Rows("3");
                filaA.Height = 33;

                for (int i = 1; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                    xWorkSheet.Cell(3, i).Style.Alignment.SetVertical(ClosedXML.Excel.XLAlignmentVerticalValues.Center);

                    xWorkSheet.Cell(3, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(3, i).Style.Font.FontColor = ClosedXML.Excel.XLColor.Black;
                    xWorkSheet.Cell(3, i).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                }

                //aqui obtienes los datos
                StringBuilder sql = new StringBuilder();
                // This SQL and its filters repeat those of partialListadoPagosInformeCaja; a
                // change to one has to be made in both to keep the download matching what the
                // screen shows.
                sql.Append("SELECT formapago.numerodoc,");
                sql.Append("DATE_FORMAT(formapago.fecha,'%d/%m/%Y') AS fecha,");
                sql.Append("formapago.cliente,");
                sql.Append("formapago.telefono,");
                sql.Append("formapago.total,");
                sql.Append("formapago.efectivo,");
                sql.Append("formapago.chequedia,");
                sql.Append("formapago.chequefecha,");
                sql.Append("formapago.transferencia,");
                sql.Append("formapago.tarjetacr,");
                sql.Append("formapago.tarjetadb,");
                sql.Append("formapago.vuelto,");
                sql.Append("pagos.vb");
                sql.Append(" FROM formapago LEFT JOIN pagos ON pagos.comprobante=formapago.numerodoc");
                sql.Append(" WHERE formapago.local=2");
                if (telefono != "")
                {
                    string filtroportelefono = " AND formapago.telefono=@telefono ";
                    sql.Append(filtroportelefono);
                }
                if (comprobante != "")
                {
                    string filtroporcomprobante = " AND formapago.numerodoc=@comprobante";
                    sql.Append(filtroporcomprobante);
                }
                if (fechainicio != "")
                {
                    string filtroporfechainicio = " AND formapago.fecha >= '" + DateTime.Parse(fechainicio).ToString("yyyy-MM-dd") + "'";
                    sql.Append(filtroporfechainicio);
                }
                if (fechacorte != "")
                {
                    string filtroporfechacorte = " AND formapago.fecha <= '" + DateTime.Parse(fechacorte).ToString("yyyy-MM-dd") + "'";
                    sql.Append(filtroporfechacorte);
                }
                sql.Append(" ORDER BY formapago.fecha ASC");
                conexion.conectar();

                // These totals are kept separately from the listing action's totals and are
                // written to the final row after the reader finishes.
                double TotalGeneral = 0;
                double totalefectivo = 0, totalchequedia=0,totalchequefecha=0,totaltarjetacr=0,totaltarjetdb=0,totalvuelto=0,totaltransferencia=0;
                using (MySqlCommand command = new MySqlCommand(sql.ToString(), conexion.con))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@telefono", telefono);
                    command.Parameters.AddWithValue("@comprobante", comprobante);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string join_comprobante = reader["numerodoc"].ToString();
                            string join_fecha = reader["fecha"].ToString();
                            string join_telefono = reader["telefono"].ToString();
                            string join_cliente = reader["cliente"].ToString();
                            double join_total = Convert.ToDouble(reader["total"]);
                            double efectivo = Convert.ToDouble(reader["efectivo"]);
                            double chequedia = Convert.ToDouble(reader["chequedia"]);
                            double chequefecha = Convert.ToDouble(reader["chequefecha"]);
                            double tarjetacr = Convert.ToDouble(reader["tarjetacr"]);
                            double tarjetadb = Convert.ToDouble(reader["tarjetadb"]);
                            double vuelto = Convert.ToDouble(reader["vuelto"]);
                            double transferencia = Convert.ToDouble(reader["transferencia"]);
                            // The cell shows "SI" only when the joined value is exactly "1"; 0,
                            // any other value or a missing pagos row, which reads as an empty
                            // string, shows "NO".
                            string vb = reader["vb"].ToString()=="1"?"SI":"NO";
                            row++;
                            xWorkSheet.Cell(row, 1).Value = join_comprobante;
                            xWorkSheet.Cell(row, 2).Value = join_fecha;
                            xWorkSheet.Cell(row, 3).Value = join_cliente;
                            xWorkSheet.Cell(row, 4).Value = join_telefono;
                            // The amount columns are written in the order transferencia, cheques,
                            // cards, cash, change and total, which differs from the SELECT order;
                            // the headers in row 3 follow this same order.
                            xWorkSheet.Cell(row, 5).Value = transferencia;
                            xWorkSheet.Cell(row, 6).Value = chequedia;
                            xWorkSheet.Cell(row, 7).Value = chequefecha;
                            xWorkSheet.Cell(row, 8).Value = tarjetacr;
                            xWorkSheet.Cell(row, 9).Value = tarjetadb;
                            xWorkSheet.Cell(row, 10).Value = efectivo;
                            xWorkSheet.Cell(row, 11).Value = vuelto;
                            xWorkSheet.Cell(row, 12).Value = join_total;
                            xWorkSheet.Cell(row, 13).Value = vb;
                
                            // Columns 5 to 12 are the eight amounts and get a thousands-separated
                            // whole-number format; column 13 is skipped because it holds the SI/NO
                            // text.
                            for (int i = 5; i < 13; i++)
                            {
                                xWorkSheet.Cell(row, i).Style.NumberFormat.Format = "#,##0";
                                xWorkSheet.Cell(row, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                            }
                            totalchequedia += chequedia;
                            totalchequefecha += chequefecha;
                            totaltarjetacr += tarjetacr;
                            totaltarjetdb += tarjetadb;
                            totalefectivo += efectivo;
                            totalvuelto += vuelto;
                            totaltransferencia += transferencia;
                            TotalGeneral += join_total;
                        }
                    }
                    // Closed inside the command's using block once the reader is done, before the
                    // totals row is written.
                    conexion.cerrar();
                }

                // The totals row follows the last data row; with no data it lands on row 4
                // directly under the headers, holding zeros.
                row++;
                xWorkSheet.Cell(row, 1).Value = "";
                xWorkSheet.Cell(row, 2).Value = "";
                xWorkSheet.Cell(row, 3).Value = "";
                xWorkSheet.Cell(row, 4).Value = "";
                xWorkSheet.Cell(row, 5).Value = totaltransferencia;
                xWorkSheet.Cell(row, 6).Value = totalchequedia;
                xWorkSheet.Cell(row, 7).Value = totalchequefecha;
                xWorkSheet.Cell(row, 8).Value = totaltarjetacr;
                xWorkSheet.Cell(row, 9).Value = totaltarjetdb;
                xWorkSheet.Cell(row, 10).Value = totalefectivo;
                xWorkSheet.Cell(row, 11).Value = totalvuelto;
                xWorkSheet.Cell(row, 12).Value = TotalGeneral;
                xWorkSheet.Cell(row, 13).Value = "";
               
                for (int i = 5; i < 13; i++)
                {
                    xWorkSheet.Cell(row, i).Style.NumberFormat.Format = "#,##0";
                    xWorkSheet.Cell(row, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(row, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                }

                // Widths are fitted after all rows, including the totals, exist so every value is
                // measured.
                xWorkSheet.Columns().AdjustToContents();
                xWorkBook.SaveAs(xPathAndFileName);
                #endregion


                // The workbook is saved to disk and read back to obtain the byte array, and the
                // file is removed before the response is returned.
                byte[] bytes = System.IO.File.ReadAllBytes(xPathAndFileName);
                System.IO.File.Delete(xPathAndFileName);
                // The generic binary content type together with a file name makes the browser save
                // the file rather than display it.
                return File(bytes, "application/octet-stream", xNombreArchivo);
            }
            catch (Exception ex)
            {
                pError = ex.Message;
                // A null result from an MVC action produces an empty response, so the client
                // receives neither a file nor the error text; the message exists only in the text
                // file.
                System.IO.File.WriteAllText(ruta + "wow_error.txt", pError);
                return null;
            }
        }
        /// <summary>
        /// Lists the local 2 formapago rows whose joined pagos.vb is 1, with the same optional
        /// filters as partialListadoPagosInformeCaja but without totals. Because the vb condition
        /// sits in WHERE, rows with no pagos match are dropped, so the LEFT JOIN acts like an inner
        /// join here.
        /// </summary>
        public ActionResult partialListadoDeudasPagadasAprobados(string telefono, string comprobante,string fechainicio,string fechacorte)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable dt = new DataTable();

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT formapago.numerodoc,");
            sql.Append("DATE_FORMAT(formapago.fecha,'%d/%m/%Y') AS fecha,");
            sql.Append("formapago.cliente,");
            sql.Append("formapago.telefono,");
            sql.Append("formapago.total,");
            sql.Append("formapago.efectivo,");
            sql.Append("formapago.chequedia,");
            sql.Append("formapago.chequefecha,");
            sql.Append("formapago.transferencia,");
            sql.Append("formapago.tarjetacr,");
            sql.Append("formapago.tarjetadb,");
            sql.Append("formapago.vuelto");
            sql.Append(" FROM formapago LEFT JOIN pagos ON pagos.comprobante=formapago.numerodoc");
            // The trailing space after vb=1 is required because the telephone and voucher
            // conditions below start with AND and no leading space.
            sql.Append(" WHERE formapago.local=2 AND pagos.vb=1 ");
            if(telefono!="")
            {
                string filtroportelefono = "AND formapago.telefono=@telefono ";
                sql.Append(filtroportelefono);
            }
            if (comprobante!="")
            {
                string filtroporcomprobante = "AND formapago.numerodoc=@comprobante";
                sql.Append(filtroporcomprobante);
            }
            if (fechainicio!="")
            {
                string filtroporfechainicio = " AND formapago.fecha >= '" + DateTime.Parse(fechainicio).ToString("yyyy-MM-dd") + "'";
                sql.Append(filtroporfechainicio);
            }
            if (fechacorte!="")
            {
                string filtroporfechacorte = " AND formapago.fecha <= '" + DateTime.Parse(fechacorte).ToString("yyyy-MM-dd") + "'";
                sql.Append(filtroporfechacorte);
            }
            sql.Append(" ORDER BY formapago.fecha ASC");
            conexion.conectar();

            // Both parameters are bound on every call; only the conditions actually appended to
            // the text use them.
            using (MySqlCommand command = new MySqlCommand(sql.ToString(), conexion.con))
            {
                command.Parameters.AddWithValue("@telefono", telefono);
                command.Parameters.AddWithValue("@comprobante", comprobante);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Lista.Add(new PagosDModels()
                        {
                            comprobante = reader["numerodoc"].ToString(),
                            fechapago = reader["fecha"].ToString(),
                            cliente = reader["cliente"].ToString(),
                            telefono = reader["telefono"].ToString(),
                            total = Convert.ToDouble(reader["total"]),
                            efectivo=Convert.ToDouble(reader["efectivo"]),
                            chequedia = Convert.ToDouble(reader["chequedia"]),
                            chequefecha = Convert.ToDouble(reader["chequefecha"]),
                            tarjetacr = Convert.ToDouble(reader["tarjetacr"]),
                            tarjetadb = Convert.ToDouble(reader["tarjetadb"]),
                            vuelto = Convert.ToDouble(reader["vuelto"]),
                            transferencia = Convert.ToDouble(reader["transferencia"])
                        });
                    }
                }
            }
            conexion.cerrar();
            return View(Lista);
        }


        /// <summary>
        /// Listing for vb equal to 0, the counterpart of the approved list. A NULL vb from a
        /// missing pagos row does not equal 0, so vouchers with no pagos row appear in neither
        /// list. Unlike the approved list, the dates are bound as parameters with the raw strings,
        /// so their format is not normalized and unreadable text does not throw here.
        /// </summary>
        public ActionResult partialListadoDeudasPagadasPorAprobar(string telefono, string comprobante, string fechainicio, string fechatermino)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable dt = new DataTable();
            conexion.conectar();

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT formapago.numerodoc,");
            sql.Append("DATE_FORMAT(formapago.fecha,'%d/%m/%Y') AS fecha,");
            sql.Append("formapago.cliente,");
            sql.Append("formapago.telefono,");
            sql.Append("formapago.total,");
            sql.Append("formapago.efectivo,");
            sql.Append("formapago.chequedia,");
            sql.Append("formapago.chequefecha,");
            sql.Append("formapago.transferencia,");
            sql.Append("formapago.tarjetacr,");
            sql.Append("formapago.tarjetadb,");
            sql.Append("formapago.vuelto");
            sql.Append(" FROM formapago LEFT JOIN pagos ON pagos.comprobante=formapago.numerodoc");
            // The trailing space serves the same purpose as in the approved list: the following
            // conditions begin with AND without a leading space.
            sql.Append(" WHERE formapago.local=2 AND pagos.vb=0 ");
            if (telefono != "")
            {
                string filtroportelefono = "AND formapago.telefono=@telefono ";
                sql.Append(filtroportelefono);
            }
            if (comprobante != "")
            {
                string filtroporcomprobante = "AND formapago.numerodoc=@comprobante";
                sql.Append(filtroporcomprobante);
            }
            if (fechainicio != "")
            {
                string filtroporfechainicio = " AND formapago.fecha>=@fechainicio";
                sql.Append(filtroporfechainicio);
            }
            if (fechatermino != "")
            {
                string filtroporfechatermino = " AND formapago.fecha<=@fechatermino";
                sql.Append(filtroporfechatermino);
            }
            sql.Append(" ORDER BY formapago.fecha ASC");

            using (MySqlCommand command = new MySqlCommand(sql.ToString(), conexion.con))
            {
                command.Parameters.AddWithValue("@telefono", telefono);
                command.Parameters.AddWithValue("@comprobante", comprobante);
                // MySQL compares fecha with the date strings as received, so the client must send
                // them in a form MySQL reads as a date.
                command.Parameters.AddWithValue("@fechainicio", fechainicio);
                command.Parameters.AddWithValue("@fechatermino", fechatermino);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Lista.Add(new PagosDModels()
                        {
                            comprobante = reader["numerodoc"].ToString(),
                            fechapago = reader["fecha"].ToString(),
                            cliente = reader["cliente"].ToString(),
                            telefono = reader["telefono"].ToString(),
                            total = Convert.ToDouble(reader["total"]),
                            efectivo=Convert.ToDouble(reader["efectivo"]),
                            chequedia = Convert.ToDouble(reader["chequedia"]),
                            chequefecha = Convert.ToDouble(reader["chequefecha"]),
                            tarjetacr = Convert.ToDouble(reader["tarjetacr"]),
                            tarjetadb = Convert.ToDouble(reader["tarjetadb"]),
                            vuelto = Convert.ToDouble(reader["vuelto"]),
                            transferencia = Convert.ToDouble(reader["transferencia"])
                        });
                    }
                }
            }
            conexion.cerrar();
            return View(Lista);
        }

        /// <summary>
        /// Lists a customer's tipodoc 11 orders that still have a positive balance, one row per
        /// document, for choosing what to pay. Both the argument and the stored phone have every
        /// '+' removed before comparing, so "+123" and "123" match.
        /// </summary>
        public ActionResult partialDeudaPorClientes_Pagar(string telefono)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable tabla = new DataTable();
            double TotalGeneral = 0;


            conexion.conectar();
            // Trim and Replace throw NullReferenceException when telefono is null, and this
            // happens after the connection has been opened.
            telefono = telefono.Trim().Replace("+", "");
            string consultaPendientes = "SELECT ";
            consultaPendientes += " pedidos.registro AS pedido,pedidos.numerodoc,DATE_FORMAT(pedidos.fecha,'%d/%m/%Y') AS fecha,";
            consultaPendientes += " pedidos.telefono,pedidos.cliente,pedidos.total,";
            // abonos sums every pagosd payment for the order's numerodoc and tipodoc, and
            // pendientes is total minus that sum, with IFNULL turning no payments into 0. Example:
            // total 100000 with payments of 30000 and 20000 gives abonos 50000 and pendientes
            // 50000.
            consultaPendientes += " IFNULL((SELECT SUM(valor) FROM pagosd WHERE numerodoc = pedidos.numerodoc AND tipodoc = pedidos.tipodoc),0) AS abonos,";
            consultaPendientes += "(pedidos.total - IFNULL((SELECT SUM(d.valor) FROM pagosd d WHERE d.numerodoc=pedidos.numerodoc AND d.tipodoc=pedidos.tipodoc),0)) AS pendientes, ";
            consultaPendientes += " pedidos.tipodoc ";
            // The joins to pagosd and pagos repeat the order once per payment line; GROUP BY
            // tipodoc, numerodoc folds those copies back into one row, and the subqueries, not the
            // joins, supply the sums.
            consultaPendientes += " FROM pedidos LEFT JOIN pagosd ON pagosd.numerodoc=pedidos.numerodoc AND pagosd.tipodoc=pedidos.tipodoc";
            consultaPendientes += " LEFT JOIN pagos ON pagosd.registro=pagos.comprobante";
            consultaPendientes += " WHERE pedidos.registro > 0 AND pedidos.tipodoc = 11 ";
            consultaPendientes += " AND (REPLACE(pedidos.telefono,'+',''))=@telefono";
            consultaPendientes += " GROUP BY pedidos.tipodoc, pedidos.numerodoc ";
            // HAVING filters on the computed pendientes alias, so fully paid or overpaid documents
            // are dropped.
            consultaPendientes += " HAVING pendientes> 0 ";
            consultaPendientes += " ORDER BY pedidos.numerodoc ASC";

            MySqlDataAdapter adapter = new MySqlDataAdapter(consultaPendientes, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@telefono", telefono);
            adapter.Fill(tabla);
            // Closed straight after Fill because the rest of the method works from the in-memory
            // DataTable.
            conexion.cerrar();
            foreach (DataRow row in tabla.Rows)
            {
                Lista.Add(new PagosDModels()
                {
                    pedido = row["pedido"].ToString(),
                    numerodoc = row["numerodoc"].ToString(),
                    fecha = row["fecha"].ToString(),
                    telefono = row["telefono"].ToString(),
                    cliente = row["cliente"].ToString(),
                    total = Convert.ToDouble(row["total"]),
                    abono = Convert.ToDouble(row["abonos"]),
                    tipodoc = row["tipodoc"].ToString()
                });
            }
            return View(Lista);
        }

        /// <summary>
        /// Builds an aging spreadsheet over customers with open tipodoc 11 orders: one row per
        /// clientes.referencia with the outstanding balance, that same balance placed in one of
        /// four age columns chosen by diamorosos1 to diamorosos3, and a totals row. The thresholds
        /// are compared as passed, so the columns only make sense when diamorosos1 is smaller than
        /// diamorosos2, and diamorosos2 smaller than diamorosos3.
        /// </summary>
        public ActionResult Excel_InformeCteDeudores_Listado(string telefono,int diamorosos1,int diamorosos2,int diamorosos3)
        {
            string ruta = Server.MapPath("~/Upload/Excel/");
            telefono = telefono.Trim().Replace("+", "");
            try
            {
                string fecha_actual_excel = DateTime.Now.ToString("yyyy-MM-dd");

                int textSize = 10;
                if (ruta.Contains("~"))
                {
                    ruta = Server.MapPath(ruta);
                }
                // The file name carries today's server date, so two downloads on the same day
                // share one path in Upload/Excel.
                string xNombreArchivo = "Cte_listado_" + fecha_actual_excel + ".xlsx";
                string xPathAndFileName = ruta + xNombreArchivo;
                #region creacion excel
                var xWorkBook = new ClosedXML.Excel.XLWorkbook();
                var xWorkSheet = xWorkBook.Worksheets.Add("Libro");
                xWorkSheet.Cell(1, 2).Value = "LISTADO CUENTA CORRIENTE";

                xWorkSheet.Cell(1, 2).Style.Font.FontSize = 14;
                xWorkSheet.Cell(1, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                xWorkSheet.Cell(1, 2).Style.Font.Bold = true;
                xWorkSheet.Range("B1:F1").Row(1).Merge();

                string rutalogo = "~/images/ZenreRex.png";
                if (rutalogo.Contains("~"))
                {
                    rutalogo = Server.MapPath(rutalogo);
                }
                xWorkSheet.AddPicture(rutalogo).MoveTo(xWorkSheet.Cell("A1")).WithSize(65, 65);

                // Row 2 is merged across B2:G2 and left empty; headers start in column B, leaving
                // column A for the logo.
                xWorkSheet.Range("B2:G2").Row(1).Merge();
                xWorkSheet.Cell(2, 2).Value = "";

                xWorkSheet.Cell(2, 2).Style.Font.FontSize = 12;
                xWorkSheet.Cell(2, 2).Style.Font.Bold = true;

                var listaComparar = new List<ClientesModels>();

                var filaA = xWorkSheet.Rows("1");
                filaA.Height = 45;
                filaA = xWorkSheet.Rows("2");
                filaA.Height = 45;

                int row = 3;
                // col is 12 and is used as an exclusive bound, so the header loops cover columns 2
                // to 11.
                int col = 10 + 2;
                xWorkSheet.Style.Font.SetFontName("Arial");

                xWorkSheet.Cell(3, 2).Value = "RUT";
                xWorkSheet.Cell(3, 3).Value = "NOMBRE";
                xWorkSheet.Cell(3, 4).Value = "TELEFONO";
                xWorkSheet.Cell(3, 5).Value = "DIRECCIÓN";
                xWorkSheet.Cell(3, 6).Value = "VENDEDOR";
                xWorkSheet.Cell(3, 7).Value = "SALDO";
                // The bucket headers are built from the thresholds; 30, 60 and 90 give "Menor que
                // 30", "Mayor que 30", "Mayor que 60" and "Mayor que 90".
                xWorkSheet.Cell(3, 8).Value = "Menor que "+ diamorosos1;
                xWorkSheet.Cell(3, 9).Value = "Mayor que " + diamorosos1;
                xWorkSheet.Cell(3, 10).Value = "Mayor que " + diamorosos2;
                xWorkSheet.Cell(3, 11).Value = "Mayor que " + diamorosos3;



                for (int i = 2; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Font.FontSize = textSize;
                    xWorkSheet.Cell(3, i).Style.Alignment.WrapText = true;
                    xWorkSheet.Cell(3, i).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                    xWorkSheet.Cell(3, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(3, i).Style.Font.FontColor = ClosedXML.Excel.XLColor.Black;
                    xWorkSheet.Cell(3, i).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                }
                filaA = xWorkSheet.Rows("3");
                filaA.Height = 33;
                // The balance and the four bucket headers in columns 7 to 11 are aligned right to
                // sit over the numbers.
                for (int i = 7; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                }

                //aqui obtienes los datos
                String sqlpedidos = "";
                // One row per open order. fecha2 keeps the raw date for the age arithmetic,
                // vendedor comes from the first usuarios row with that code, and pendientes is
                // total minus all pagosd payments. clientes is joined on the exact phone text, and
                // the referencia condition removes orders with no matching customer.
                sqlpedidos = "SELECT DATE_FORMAT(pedidos.fecha,'%d/%m/%Y') AS fecha,pedidos.fecha AS fecha2,clientes.email,clientes.direccion,clientes.comuna,";
                sqlpedidos += "(select nombre from usuarios where vendedor = pedidos.vendedor limit 1) as vendedor,";
                sqlpedidos += "(pedidos.total - IFNULL((SELECT SUM(valor) FROM pagosd WHERE numerodoc=pedidos.numerodoc AND tipodoc=pedidos.tipodoc),0)) AS pendientes, ";
                sqlpedidos += "clientes.referencia,clientes.nombre,CAST(CONCAT(clientes.rut, '-', clientes.dv) AS CHAR(11)) AS rut,clientes.telefono ";
                sqlpedidos += "FROM pedidos LEFT JOIN clientes ON clientes.telefono=pedidos.telefono WHERE pedidos.registro > 0 ";
                sqlpedidos += "AND clientes.referencia>0 AND pedidos.tipodoc = 11";
                // HAVING without GROUP BY filters each row by the computed pendientes alias,
                // keeping only orders with a positive balance.
                sqlpedidos += " HAVING pendientes> 0 ";
                // Ordering by referencia keeps each customer's orders together; the running
                // balance and oldest date below are reset only when a new referencia appears, so
                // they depend on this grouping.
                sqlpedidos += " ORDER BY clientes.referencia";

                double TotalPedido = 0;
                int referencia_actual = 0;
                int val_comparar = 0;
                int len_items = 0;
                double TotalGeneral = 0;
                double totalGeneral_moroso_mayor90 = 0;
                double totalGeneral_moroso_mayor60 = 0;
                double totalGeneral_moroso_mayor30 = 0;
                double totalGeneral_moroso_menor30 = 0;

                // fechacompara tracks the oldest document date seen for the current customer, and
                // totaldias is that document's age in days counted from fechaactual, which is
                // fixed once before the loop.
                DateTime fechacompara;
                DateTime fechaactual;
                fechaactual = DateTime.Now;
                fechacompara = DateTime.Now;

                double total_moroso_menor30 = 0;
                double total_moroso_mayor30 = 0;
                double total_moroso_mayor60 = 0;
                double total_moroso_mayor90 = 0;
                double totaldias = 0;

                conexion.conectar();
                using (MySqlCommand command = new MySqlCommand(sqlpedidos, conexion.con))
                {
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            len_items++;
                            TotalPedido = Convert.ToDouble(reader["pendientes"]);

                            DateTime fechadocumento = Convert.ToDateTime(reader["fecha2"]);
                            referencia_actual = Convert.ToInt32(reader["referencia"]);
                            // listaComparar is searched linearly for an entry with the same
                            // referencia, compared as a string; a miss starts a new customer
                            // entry.
                            var cliente_con_referencia = listaComparar.FirstOrDefault(x => x.referencia == referencia_actual.ToString());
                            if (cliente_con_referencia == null)
                            {
                                // For a new customer, the running balance restarts at this order's
                                // pending amount, the four buckets are cleared, and the search for
                                // the oldest date restarts from now.
                                fechacompara = DateTime.Now;
                                TotalGeneral = 0;
                                TotalGeneral = TotalGeneral + TotalPedido;
                                total_moroso_menor30 = 0;
                                total_moroso_mayor30 = 0;
                                total_moroso_mayor60 = 0;
                                total_moroso_mayor90 = 0;
                                if (fechadocumento < fechacompara)
                                {
                                    // TotalDays keeps the fractional part; an order 45.5 days old
                                    // gives 45.5, which is then compared with the integer
                                    // thresholds.
                                    totaldias = (fechaactual - fechadocumento).TotalDays;
                                    fechacompara = fechadocumento;
                                }


                                // The whole running balance goes into exactly one bucket: over
                                // diamorosos3, else over diamorosos2, else over diamorosos1, else
                                // the first bucket. With thresholds 30, 60 and 90, an age of 75
                                // puts the balance in moroso_mayor60.
                                if (TotalPedido > 0)
                                {
                                    if (totaldias > diamorosos3)
                                    {
                                        total_moroso_mayor90 = TotalGeneral;
                                    }
                                    else if (totaldias > diamorosos2)
                                    {
                                        total_moroso_mayor60 = TotalGeneral;
                                    }
                                    else if (totaldias > diamorosos1)
                                    {
                                        total_moroso_mayor30 = TotalGeneral;
                                    }
                                    else if (totaldias <= diamorosos1)
                                    {
                                        total_moroso_menor30 = TotalGeneral;
                                    }
                                }

                                // The new entry keeps the customer's details and shows
                                // fechacompara, the date of the oldest open order seen so far, in
                                // its fecha field.
                                listaComparar.Add(new ClientesModels
                                {
                                    referencia = reader["referencia"].ToString(),
                                    nombre = reader["nombre"].ToString(),
                                    rut = reader["rut"].ToString(),
                                    email = reader["email"].ToString(),
                                    direccion = reader["direccion"].ToString(),
                                    comuna = reader["comuna"].ToString(),
                                    vendedor = reader["vendedor"].ToString(),
                                    saldo = TotalGeneral,
                                    moroso_menor30 = total_moroso_menor30,
                                    moroso_mayor30 = total_moroso_mayor30,
                                    moroso_mayor60 = total_moroso_mayor60,
                                    moroso_mayor90 = total_moroso_mayor90,
                                    fecha = fechacompara.ToString("dd/MM/yyyy")
                                    ,
                                    telefono = reader["telefono"].ToString()
                                });

                            }
                            else
                            {
                                //cuando llega aqui, quiere decir que ya existe el rut, solo se le agrega el monto al lado correspondiente
                                TotalGeneral = TotalGeneral + TotalPedido;
                                // For a known customer, the order's pending amount is added to the
                                // running balance, and the age is recomputed only if this order is
                                // older than any seen so far; whatever order the rows arrive in,
                                // the oldest document decides the bucket.
                                if (fechadocumento < fechacompara)
                                {
                                    totaldias = (fechaactual - fechadocumento).TotalDays;
                                    fechacompara = fechadocumento;
                                }
                                if (TotalPedido > 0)
                                {
                                    // All four buckets are cleared before one is set, so a
                                    // customer's whole balance sits in the bucket of its oldest
                                    // order instead of being split. Example with 30, 60, 90:
                                    // orders of 10000 aged 20 days and 5000 aged 70 days end with
                                    // saldo 15000 and only moroso_mayor60 holding 15000, in either
                                    // arrival order.
                                    cliente_con_referencia.moroso_menor30 = cliente_con_referencia.moroso_mayor30 = cliente_con_referencia.moroso_mayor60 = cliente_con_referencia.moroso_mayor90 = 0;
                                    cliente_con_referencia.fecha = fechacompara.ToString("dd/MM/yyyy");
                                    if (totaldias > diamorosos3)
                                    {
                                        total_moroso_mayor90 = TotalGeneral;
                                        cliente_con_referencia.moroso_mayor90 = total_moroso_mayor90;

                                    }
                                    else if (totaldias > diamorosos2)
                                    {
                                        total_moroso_mayor60 = TotalGeneral;
                                        cliente_con_referencia.moroso_mayor60 = total_moroso_mayor60;

                                    }
                                    else if (totaldias > diamorosos1)
                                    {
                                        total_moroso_mayor30 = TotalGeneral;
                                        cliente_con_referencia.moroso_mayor30 = total_moroso_mayor30;

                                    }
                                    else if (totaldias <= diamorosos1)
                                    {
                                        total_moroso_menor30 = TotalGeneral;
                                        cliente_con_referencia.moroso_menor30 = total_moroso_menor30;
                                    }
                                }

                                // The list entry is updated in place, which works because
                                // FirstOrDefault returned the very object held in listaComparar.
                                cliente_con_referencia.saldo = TotalGeneral;
                            }
                            val_comparar = Convert.ToInt32(reader["referencia"]);
                        }
                    }
                }
                conexion.cerrar();

                // Rows are written in the order customers were first met, which is referencia
                // order given the query's ORDER BY.
                foreach (var item in listaComparar)
                {
                    row++;
                    xWorkSheet.Cell(row, 2).Value = item.rut;
                    xWorkSheet.Cell(row, 3).Value = item.nombre;
                    xWorkSheet.Cell(row, 4).Value = item.telefono;
                    xWorkSheet.Cell(row, 5).Value = item.direccion;
                    xWorkSheet.Cell(row, 6).Value = item.vendedor;
                    xWorkSheet.Cell(row, 7).Value = item.saldo;
                    xWorkSheet.Cell(row, 8).Value = item.moroso_menor30;
                    xWorkSheet.Cell(row, 9).Value = item.moroso_mayor30;
                    xWorkSheet.Cell(row, 10).Value = item.moroso_mayor60;
                    xWorkSheet.Cell(row, 11).Value = item.moroso_mayor90;
                    xWorkSheet.Cell(row, 7).Style.NumberFormat.Format = "#,##0";
                    xWorkSheet.Cell(row, 7).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                    xWorkSheet.Cell(row, 8).Style.NumberFormat.Format = "#,##0";
                    xWorkSheet.Cell(row, 8).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                    xWorkSheet.Cell(row, 9).Style.NumberFormat.Format = "#,##0";
                    xWorkSheet.Cell(row, 9).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                    xWorkSheet.Cell(row, 10).Style.NumberFormat.Format = "#,##0";
                    xWorkSheet.Cell(row, 10).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                    xWorkSheet.Cell(row, 11).Style.NumberFormat.Format = "#,##0";
                    xWorkSheet.Cell(row, 11).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);



                }
                // The grand totals are summed from the list rather than from the running
                // variables, which hold only the last customer's values.
                TotalGeneral = listaComparar.Sum(x => x.saldo);
                totalGeneral_moroso_menor30 = listaComparar.Sum(x => x.moroso_menor30);
                totalGeneral_moroso_mayor30 = listaComparar.Sum(x => x.moroso_mayor30);
                totalGeneral_moroso_mayor60 = listaComparar.Sum(x => x.moroso_mayor60);
                totalGeneral_moroso_mayor90 = listaComparar.Sum(x => x.moroso_mayor90);
                row++;
                xWorkSheet.Cell(row, 2).Value = "";
                xWorkSheet.Cell(row, 3).Value = "";
                xWorkSheet.Cell(row, 4).Value = "";
                xWorkSheet.Cell(row, 5).Value = "";

                xWorkSheet.Cell(row, 7).Value = TotalGeneral;
                xWorkSheet.Cell(row, 8).Value = totalGeneral_moroso_menor30;
                xWorkSheet.Cell(row, 9).Value = totalGeneral_moroso_mayor30;
                xWorkSheet.Cell(row, 10).Value = totalGeneral_moroso_mayor60;
                xWorkSheet.Cell(row, 11).Value = totalGeneral_moroso_mayor90;

                xWorkSheet.Cell(row, 7).Style.NumberFormat.Format = "#,##0";
                xWorkSheet.Cell(row, 8).Style.NumberFormat.Format = "#,##0";
                xWorkSheet.Cell(row, 9).Style.NumberFormat.Format = "#,##0";
                xWorkSheet.Cell(row, 10).Style.NumberFormat.Format = "#,##0";
                xWorkSheet.Cell(row, 11).Style.NumberFormat.Format = "#,##0";

                xWorkSheet.Cell(row, 7).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                xWorkSheet.Cell(row, 8).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                xWorkSheet.Cell(row, 9).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                xWorkSheet.Cell(row, 10).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                xWorkSheet.Cell(row, 11).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);


                // The totals row across columns 2 to 11 gets the same bold, bordered, orange style
                // as the header row.
                for (int i = 2; i < col; i++)
                {
                    xWorkSheet.Cell(row, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(row, i).Style.Font.FontColor = ClosedXML.Excel.XLColor.Black;
                    xWorkSheet.Cell(row, i).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    xWorkSheet.Cell(row, i).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                }


                xWorkSheet.Columns().AdjustToContents();
                xWorkBook.SaveAs(xPathAndFileName);
                #endregion


                byte[] bytes = System.IO.File.ReadAllBytes(xPathAndFileName);
                System.IO.File.Delete(xPathAndFileName);
                return File(bytes, "application/octet-stream", xNombreArchivo);
            }
            catch (Exception ex)
            {
                string pError = ex.Message;
                System.IO.File.WriteAllText(ruta + "wow_error.txt", pError);
                return null;
            }
        }
        /// <summary>
        /// Builds a per-customer account statement for tipodoc 11 orders matched by phone: one row
        /// per order and payment voucher pair with the order value, that voucher's amount and the
        /// remaining balance, then a TOTAL row. cliente and rutcompleto are printed in row 2
        /// exactly as passed.
        /// </summary>
        public ActionResult Excel_InformeCte(string telefono, string rutcompleto, string cliente)
        {
            string ruta = Server.MapPath("~/Upload/Excel/");
            telefono = telefono.Trim().Replace("+", "");
            try
            {
                string fecha_actual_excel = DateTime.Now.ToString("yyyy-MM-dd");

                int textSize = 10;
                if (ruta.Contains("~"))
                {
                    ruta = Server.MapPath(ruta);
                }
                // Path.GetFileName keeps only the text after the last directory separator, so
                // "a/b" yields "b" and the customer name contributes no folder part to the path.
                string xNombreArchivo = "Cte_" + System.IO.Path.GetFileName(cliente) + "_" + fecha_actual_excel + ".xlsx";
                string xPathAndFileName = ruta + xNombreArchivo;
                #region creacion excel
                var xWorkBook = new ClosedXML.Excel.XLWorkbook();
                var xWorkSheet = xWorkBook.Worksheets.Add("Libro");
                xWorkSheet.Cell(1, 2).Value = "CUENTA CORRIENTE";

                xWorkSheet.Cell(1, 2).Style.Font.FontSize = 14;
                xWorkSheet.Cell(1, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                xWorkSheet.Cell(1, 2).Style.Font.Bold = true;
                xWorkSheet.Range("B1:F1").Row(1).Merge();

                string rutalogo = "~/images/ZenreRex.png";
                if (rutalogo.Contains("~"))
                {
                    rutalogo = Server.MapPath(rutalogo);
                }
                xWorkSheet.AddPicture(rutalogo).MoveTo(xWorkSheet.Cell("A1")).WithSize(65, 65);

                xWorkSheet.Range("B2:G2").Row(1).Merge();
                xWorkSheet.Cell(2, 2).Value = cliente;

                xWorkSheet.Cell(2, 2).Style.Font.FontSize = 12;
                xWorkSheet.Cell(2, 2).Style.Font.Bold = true;

                xWorkSheet.Cell(2, 8).Value = "RUT: ";
                xWorkSheet.Cell(2, 8).Style.Font.FontSize = 12;
                xWorkSheet.Cell(2, 8).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                xWorkSheet.Cell(2, 8).Style.Font.Bold = true;
                xWorkSheet.Cell(2, 9).Value = rutcompleto;
                xWorkSheet.Cell(2, 9).Style.Font.FontSize = 12;
                xWorkSheet.Cell(2, 9).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Center);
                xWorkSheet.Cell(2, 9).Style.Font.Bold = true;


                var filaA = xWorkSheet.Rows("1");
                filaA.Height = 45;
                filaA = xWorkSheet.Rows("2");
                filaA.Height = 45;

                int row = 3;
                // col is 11 and serves as an exclusive bound, so the header loops cover columns 2
                // to 10.
                int col = 9 + 2;
                xWorkSheet.Style.Font.SetFontName("Arial");

                xWorkSheet.Cell(3, 2).Value = "TD";
                xWorkSheet.Cell(3, 3).Value = "#PEDIDO";
                xWorkSheet.Cell(3, 4).Value = "N° DOC";
                xWorkSheet.Cell(3, 5).Value = "FECHA";
                xWorkSheet.Cell(3, 6).Value = "VALOR";
                xWorkSheet.Cell(3, 7).Value = "N°PAGO";
                xWorkSheet.Cell(3, 8).Value = "FCH. PAGO";
                xWorkSheet.Cell(3, 9).Value = "ABON0";
                xWorkSheet.Cell(3, 10).Value = "SALDO";

                for (int i = 2; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Font.FontSize = textSize;
                    xWorkSheet.Cell(3, i).Style.Alignment.WrapText = true;
                    xWorkSheet.Cell(3, i).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;

                    xWorkSheet.Cell(3, i).Style.Alignment.SetVertical(ClosedXML.Excel.XLAlignmentVerticalValues.Center);
                    xWorkSheet.Cell(3, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(3, i).Style.Font.FontColor = ClosedXML.Excel.XLColor.Black;
                    xWorkSheet.Cell(3, i).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                }
                filaA = xWorkSheet.Rows("3");
                filaA.Height = 33;
                // The header alignment loops set the text headers to the left and the three amount
                // headers, columns 6, 9 and 10, to the right.
                for (int i = 3; i < 6; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                }
                for (int i = 7; i < 10; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                }
                xWorkSheet.Cell(3, 6).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                for (int i = 10; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                }


                //aqui obtienes los datos

                string sqlpedidos = "";
                sqlpedidos = "SELECT ";
                sqlpedidos += "pedidos.registro,pedidos.numerodoc,DATE_FORMAT(pedidos.fecha,'%d/%m/%Y') AS fecha,";
                sqlpedidos += "pedidos.telefono,pedidos.cliente,pedidos.total,";
                // abonos is limited to pagosd rows of this document that belong to the joined
                // voucher, giving one voucher's amount per output row. When the order has no
                // payments, pagos.comprobante is NULL, the equality fails and IFNULL yields 0.
                sqlpedidos += "IFNULL((SELECT SUM(d.valor) FROM pagosd d WHERE d.numerodoc = pedidos.numerodoc AND d.tipodoc = pedidos.tipodoc AND d.registro=pagos.comprobante),0) AS abonos,";
                sqlpedidos += "pedidos.tipodoc,";
                sqlpedidos += "DATE_FORMAT(pagosd.fechapag ,'%d/%m/%Y') AS fechapag,";
                sqlpedidos += "pagosd.registro AS comprobante ";
                sqlpedidos += " FROM pedidos LEFT JOIN pagosd ON pagosd.numerodoc=pedidos.numerodoc AND pagosd.tipodoc=pedidos.tipodoc";
                sqlpedidos += " LEFT JOIN pagos ON pagosd.registro=pagos.comprobante";
                sqlpedidos += " WHERE pedidos.registro > 0 AND pedidos.tipodoc = 11 ";
                sqlpedidos += " AND (REPLACE(pedidos.telefono,'+',''))=@telefono";
                // Grouping by order registro and voucher number folds the several pagosd lines one
                // voucher may have for the same order into a single row; an order with no payment
                // yields one row with empty voucher fields.
                sqlpedidos += " GROUP BY pedidos.registro, pagos.comprobante";
                // Ordering by numerodoc keeps an order's voucher rows next to each other, which
                // the running balance in the loop relies on.
                sqlpedidos += " ORDER BY pedidos.numerodoc ASC";

                conexion.conectar();

                double TotalDocumento = 0;
                double totalCli = 0;
                double abonoCli = 0;
                double TotalGeneral_saldo = 0;
                string pedidoant = "";

                using (MySqlCommand command = new MySqlCommand(sqlpedidos, conexion.con))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@telefono", telefono);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            totalCli = Convert.ToDouble(reader["total"]);
                            abonoCli = Convert.ToDouble(reader["abonos"]);
                           

                            // On the first row of each order, the document balance restarts at the
                            // order total and that total is added once to the grand balance.
                            // Example: an order of 100000 with vouchers of 30000 and 20000 gives
                            // rows with balances 70000 and 50000 and adds 50000 to
                            // TotalGeneral_saldo.
                            if (reader["registro"].ToString() != pedidoant) { TotalDocumento = totalCli; TotalGeneral_saldo += totalCli; pedidoant = reader["registro"].ToString(); }
                            TotalDocumento = TotalDocumento - abonoCli;
                            TotalGeneral_saldo = TotalGeneral_saldo - abonoCli;

                            // Column 0 is pedidos.registro, so the order number is read by
                            // position and must stay first in the SELECT list.
                            string join_pedido = reader[0].ToString();
                            string join_numerodoc = reader[1].ToString();
                            string join_fecha = reader[2].ToString();
                            string join_tipodoc = reader["tipodoc"].ToString();
                            string join_fecha_comprobante = reader["fechapag"].ToString();
                            string join_comprobante = reader["comprobante"].ToString();
                            string join_registro = reader["registro"].ToString();


                            row++;
                            xWorkSheet.Cell(row, 2).Value = join_tipodoc;
                            xWorkSheet.Cell(row, 3).Value = join_pedido;
                            xWorkSheet.Cell(row, 4).Value = join_numerodoc;
                            xWorkSheet.Cell(row, 5).Value = join_fecha;
                            // The order total is repeated on every voucher row of the order, while
                            // the balance in column 10 falls row by row.
                            xWorkSheet.Cell(row, 6).Value = totalCli;
                            xWorkSheet.Cell(row, 7).Value = join_comprobante;
                            xWorkSheet.Cell(row, 8).Value = join_fecha_comprobante;
                            xWorkSheet.Cell(row, 9).Value = abonoCli;
                            xWorkSheet.Cell(row, 10).Value = TotalDocumento;
                            xWorkSheet.Cell(row, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            xWorkSheet.Cell(row, 3).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            xWorkSheet.Cell(row, 4).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            xWorkSheet.Cell(row, 5).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            xWorkSheet.Cell(row, 7).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            xWorkSheet.Cell(row, 8).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                            xWorkSheet.Cell(row, 6).Style.NumberFormat.Format = "#,##0";
                            xWorkSheet.Cell(row, 6).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                            xWorkSheet.Cell(row, 9).Style.NumberFormat.Format = "#,##0";
                            xWorkSheet.Cell(row, 9).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                            xWorkSheet.Cell(row, 10).Style.NumberFormat.Format = "#,##0";
                            xWorkSheet.Cell(row, 10).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);

                        }
                    }
                    conexion.cerrar();
                }

                row++;
                xWorkSheet.Cell(row, 2).Value = "";
                xWorkSheet.Cell(row, 3).Value = "";
                xWorkSheet.Cell(row, 4).Value = "";
                xWorkSheet.Cell(row, 5).Value = "";
                xWorkSheet.Cell(row, 6).Value = "";
                xWorkSheet.Cell(row, 7).Value = "";
                xWorkSheet.Cell(row, 8).Value = "";
                // The label goes in column 9 so it sits beside the grand balance in the SALDO
                // column.
                xWorkSheet.Cell(row, 9).Value = "TOTAL";
                xWorkSheet.Cell(row, 10).Value = TotalGeneral_saldo;
                xWorkSheet.Cell(row, 10).Style.NumberFormat.Format = "#,##0";
                xWorkSheet.Cell(row, 10).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                for (int i = 2; i < col; i++)
                {
                    xWorkSheet.Cell(row, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(row, i).Style.Font.FontColor = ClosedXML.Excel.XLColor.Black;
                    xWorkSheet.Cell(row, i).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    xWorkSheet.Cell(row, i).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                }

                xWorkSheet.Columns().AdjustToContents();
                xWorkBook.SaveAs(xPathAndFileName);
                #endregion


                byte[] bytes = System.IO.File.ReadAllBytes(xPathAndFileName);
                System.IO.File.Delete(xPathAndFileName);
                return File(bytes, "application/octet-stream", xNombreArchivo);
            }
            catch (Exception ex)
            {
                string pError = ex.Message;
                System.IO.File.WriteAllText(ruta + "wow_error.txt", pError);
                return null;
            }
        }
        /// <summary>
        /// On-screen version of Excel_InformeCte, with the same query and running-balance logic. It
        /// returns one PagosDModels per order and voucher row, with pendiente holding the balance
        /// after that voucher, and puts total_saldo into ViewData: the sum over orders of total
        /// minus payments.
        /// </summary>
        public ActionResult partialDeudaPorClientes(string telefono)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable tabla = new DataTable();
            double totalGeneral = 0;
            double total = 0;
            double abono = 0;
            double saldo = 0;
            string pedidoant = "";


            conexion.conectar();
            // Trim throws NullReferenceException when telefono is null, after the connection has
            // already been opened.
            telefono = telefono.Trim().Replace("+", "");
            string consultaPendientes = "SELECT ";
            consultaPendientes += "pedidos.registro,pedidos.numerodoc,DATE_FORMAT(pedidos.fecha,'%d/%m/%Y') AS fecha,";
            consultaPendientes += "pedidos.telefono,pedidos.cliente,pedidos.total,";
            consultaPendientes += "IFNULL((SELECT SUM(d.valor) FROM pagosd d WHERE d.numerodoc = pedidos.numerodoc AND d.tipodoc = pedidos.tipodoc AND d.registro=pagos.comprobante),0) AS abonos,";
            consultaPendientes += "pedidos.tipodoc,";
            consultaPendientes += "DATE_FORMAT(pagosd.fechapag ,'%d/%m/%Y') AS fechapag,";
            consultaPendientes += "pagosd.registro AS comprobante ";
            consultaPendientes += " FROM pedidos LEFT JOIN pagosd ON pagosd.numerodoc=pedidos.numerodoc AND pagosd.tipodoc=pedidos.tipodoc";
            consultaPendientes += " LEFT JOIN pagos ON pagosd.registro=pagos.comprobante";
            consultaPendientes += " WHERE pedidos.registro > 0 AND pedidos.tipodoc = 11 ";
            consultaPendientes += " AND (REPLACE(pedidos.telefono,'+',''))=@telefono";
            consultaPendientes += " GROUP BY pedidos.registro, pagos.comprobante";
            consultaPendientes += " ORDER BY pedidos.numerodoc ASC";

            MySqlDataAdapter adapter = new MySqlDataAdapter(consultaPendientes, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@telefono", telefono);
            adapter.Fill(tabla);
            conexion.cerrar();
            int total_items = 0;
            foreach (DataRow row in tabla.Rows)
            {
                total_items++;
                total = Convert.ToDouble(row["total"]);
                abono = Convert.ToDouble(row["abonos"]);
                // row[0] is pedidos.registro. The reset works only because ORDER BY numerodoc
                // returns each order's rows together; a change to the query's ordering would split
                // balances.
                if (row[0].ToString() != pedidoant) { saldo = total; totalGeneral += total; pedidoant = row[0].ToString(); }
                saldo = saldo - abono;
                // totalGeneral is reduced by each voucher's amount, so it ends as the customer's
                // total outstanding, which may be negative if payments exceed totals.
                totalGeneral = totalGeneral - abono;
                Lista.Add(new PagosDModels()
                {
                    pedido = row[0].ToString(),
                    numerodoc = row[1].ToString(),
                    fecha = row[2].ToString(),
                    telefono = row["telefono"].ToString(),
                    cliente = row["cliente"].ToString(),
                    total = Convert.ToDouble(row["total"]),
                    abono = Convert.ToDouble(row["abonos"]),
                    pendiente = saldo,
                    tipodoc = row["tipodoc"].ToString(),
                    fechapago = row["fechapag"].ToString(),
                    comprobante = row["comprobante"].ToString(),
                    registro = row["registro"].ToString()
                });
            }
            ViewData["total_saldo"] = totalGeneral.ToString("N0");
            return View(Lista);
        }

        /// <summary>
        /// Renders the day-cheque list posted by the client, without touching the database.
        /// </summary>
        public ActionResult partialDetalleChequesDia(List<CarritoChequesModels> carritocheques_dia)
        {
            return View(carritocheques_dia);
        }
        /// <summary>
        /// Renders the dated-cheque list posted by the client, without touching the database.
        /// </summary>
        public ActionResult partialDetalleChequesFecha(List<CarritoChequesModels> carritocheques_fecha)
        {
            return View(carritocheques_fecha);
        }

        /// <summary>
        /// Applies the same session guard as PagosAprobados, then loads the three aging thresholds
        /// from parametros into ViewData for the page. Only the first parametros row is read, and
        /// with none the three ViewData keys stay unset.
        /// </summary>
        public ActionResult DeudaPagosCliente()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("ASP.NET_SessionId", "");
                Response.Cookies.Add(cookie1);
                return RedirectToAction("Login", "Home");
            }
            conexion.conectar();
            string consulta = "SELECT ";
            consulta += "diasmorosos1,diasmorosos2,diasmorosos3 FROM parametros;";

            using (MySqlCommand command = new MySqlCommand(consulta, conexion.con))
            {
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        ViewData["diasmorosos1"] = reader["diasmorosos1"].ToString();
                        ViewData["diasmorosos2"] = reader["diasmorosos2"].ToString();
                        ViewData["diasmorosos3"] = reader["diasmorosos3"].ToString();
                    }
                }
            }
            conexion.cerrar();

            // Today's date is formatted as yyyy-MM-dd, the form an HTML date input expects.
            ViewData["fecha_actual_cte"] = DateTime.Now.ToString("yyyy-MM-dd");
            return View();
        }

        /// <summary>
        /// Lists every pagosd payment for one document, oldest first, with each payment's value
        /// placed in the total property of the model. A document is identified by numerodoc plus
        /// tipodoc, the same key the pending-balance queries use.
        /// </summary>
        public ActionResult partialListadoDetallePagos(string pedido, string numerodoc, string tipodoc)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable dt = new DataTable();
            conexion.conectar();

            string consulta = "SELECT ";
            consulta += " DATE_FORMAT(pagosd.fechapag,'%d/%m/%Y') AS fecha,";
            consulta += " pagosd.valor";
            consulta += " FROM pagosd ";
            consulta = consulta + " WHERE pagosd.numerodoc=@numerodoc AND pagosd.tipodoc = @tipodoc";
            consulta += " ORDER BY pagosd.fechapag ASC";

            MySqlDataAdapter adapter = new MySqlDataAdapter(consulta, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@numerodoc", numerodoc);
            adapter.SelectCommand.Parameters.AddWithValue("@tipodoc", tipodoc);
            adapter.Fill(dt);

            conexion.cerrar();


            foreach (DataRow row in dt.Rows)
            {
                Lista.Add(new PagosDModels()
                {
                    fecha = row[0].ToString(),
                    total = Convert.ToDouble(row[1]),
                    numerodoc = numerodoc
                });
            }

            return View(Lista);
        }

        /// <summary>
        /// Spreadsheet version of partialListadoPagosPendientes, with the same query and filters:
        /// one row per order with its total, paid and pending amounts, and no totals row. It is
        /// saved as Pagos-&lt;dd-MM-yyyy&gt;.xlsx and streamed like the other exports; on failure
        /// the message goes to an error file in the upload folder and the action returns null.
        /// </summary>
        [HttpGet]
        public ActionResult Excel_PagosPendientes(string telefono, string pedido, string pend)
        {
            string ruta = Server.MapPath("~/Upload/Excel/");
            string pError = "";
            try
            {
                int textSize = 10;
                if (ruta.Contains("~"))
                {
                    ruta = Server.MapPath(ruta);
                }
                string fechaActual = DateTime.Now.ToString("dd-MM-yyyy");
                string xNombreArchivo = "Pagos-"+ fechaActual + ".xlsx";
                string xPathAndFileName = ruta + xNombreArchivo;
                #region creacion excel
                var xWorkBook = new ClosedXML.Excel.XLWorkbook();
                var xWorkSheet = xWorkBook.Worksheets.Add("Libro");
                xWorkSheet.Cell(1, 4).Value = "LISTADO DE PAGOS PENDIENTES";
                xWorkSheet.Cell(1, 4).Style.Font.FontSize = 14;
                xWorkSheet.Cell(1, 4).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                xWorkSheet.Cell(1, 4).Style.Font.Bold = true;
                xWorkSheet.Range("D1:J1").Row(1).Merge();

                string rutaFotoU = "~/images/ZenreRex.png";
                if (rutaFotoU.Contains("~"))
                {
                    rutaFotoU = Server.MapPath(rutaFotoU);
                }
                var imagen = xWorkSheet.AddPicture(rutaFotoU).MoveTo(xWorkSheet.Cell("A1")).WithSize(65, 65);
                var filaA = xWorkSheet.Rows("1");
                filaA.Height = 45;
                filaA = xWorkSheet.Rows("2");
                filaA.Height = 45;

                int row = 3;
                int col = 8 + 1;
                xWorkSheet.Style.Font.SetFontName("Arial");

                xWorkSheet.Cell(3, 1).Value = "#Pedido";
                xWorkSheet.Cell(3, 2).Value = "N°Doc";
                xWorkSheet.Cell(3, 3).Value = "Fecha";
                xWorkSheet.Cell(3, 4).Value = "Telefono";
                xWorkSheet.Cell(3, 5).Value = "Cliente";
                xWorkSheet.Cell(3, 6).Value = "Total";
                xWorkSheet.Cell(3, 7).Value = "Abono";
                xWorkSheet.Cell(3, 8).Value = "Pendiente";

                for (int i = 1; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Font.FontSize = textSize;
                    xWorkSheet.Cell(3, i).Style.Alignment.WrapText = true;
                    xWorkSheet.Cell(3, i).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Orange;
                }
                filaA = xWorkSheet.Rows("3");
                filaA.Height = 33;

                for (int i = 1; i < col; i++)
                {
                    xWorkSheet.Cell(3, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                    xWorkSheet.Cell(3, i).Style.Alignment.SetVertical(ClosedXML.Excel.XLAlignmentVerticalValues.Center);

                    xWorkSheet.Cell(3, i).Style.Font.Bold = true;
                    xWorkSheet.Cell(3, i).Style.Font.FontColor = ClosedXML.Excel.XLColor.Black;
                    xWorkSheet.Cell(3, i).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                }

                //aqui obtienes los datos
                DataTable resultado = new DataTable();
                string consulta = "SELECT ";
                consulta += "pedidos.registro,pedidos.numerodoc,DATE_FORMAT(pedidos.fecha,'%d/%m/%Y') AS fecha,";
                consulta += "pedidos.telefono,pedidos.cliente,pedidos.total,IFNULL((SELECT SUM(valor) FROM pagosd WHERE numerodoc = pedidos.numerodoc AND tipodoc = pedidos.tipodoc),0) AS abonos,";
                consulta += "(pedidos.total - IFNULL((SELECT SUM(valor) FROM pagosd WHERE numerodoc=pedidos.numerodoc AND tipodoc=pedidos.tipodoc),0)) AS pendientes, pedidos.tipodoc ";
                consulta += "FROM pedidos ";
                // Only tipodoc 11 rows with tipomov 'P' are listed. Unlike the customer debt
                // queries, telefono is compared as stored, without removing '+'.
                consulta += "WHERE pedidos.registro > 0 AND pedidos.tipodoc = 11 AND pedidos.tipomov='P'";
                if (telefono != "")
                {
                    consulta += " AND pedidos.telefono=@telefono ";
                }
                if (pedido != "")
                {
                    consulta += " AND pedidos.registro=@pedido ";
                }
                // pend "1" adds a HAVING on the pendientes alias so only orders with a positive
                // balance remain; any other value also lists settled orders.
                if (pend == "1")
                {
                    consulta += "HAVING pendientes> 0 ";
                }
                consulta += "ORDER BY pedidos.fecha ASC";
                conexion.conectar();

                using (MySqlCommand command = new MySqlCommand(consulta, conexion.con))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@telefono", telefono);
                    command.Parameters.AddWithValue("@pedido", pedido);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position, so indexes 0 to 8 depend on the SELECT
                            // order: registro, numerodoc, fecha, telefono, cliente, total, abonos,
                            // pendientes, tipodoc.
                            string pedido_o_proforma = reader[0].ToString();
                            string num_doc = reader[1].ToString();
                            string fecha_o = reader[2].ToString();
                            string telefono_o = reader[3].ToString();
                            string cliente_o = reader[4].ToString();

                            double totalPedido = Convert.ToDouble(reader[5]);
                            double total_abono = Convert.ToDouble(reader[6]);
                            double saldo = Convert.ToDouble(reader[7]);
                            string tipodoc = reader[8].ToString();


                            row++;
                            xWorkSheet.Cell(row, 1).Value = pedido_o_proforma;
                            xWorkSheet.Cell(row, 2).Value = num_doc;
                            xWorkSheet.Cell(row, 3).Value = fecha_o;
                            xWorkSheet.Cell(row, 4).Value = telefono_o;
                            xWorkSheet.Cell(row, 5).Value = cliente_o;
                            xWorkSheet.Cell(row, 6).Value = totalPedido;
                            xWorkSheet.Cell(row, 7).Value = total_abono;
                            xWorkSheet.Cell(row, 8).Value = saldo;
                          
                            // Only the three amount columns, 6 to 8, get the whole-number format
                            // and right alignment.
                            for (int i = 6; i < 9; i++)
                            {
                                xWorkSheet.Cell(row, i).Style.NumberFormat.Format = "#,##0";
                                xWorkSheet.Cell(row, i).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);

                            }

                        }
                    }
                }
                conexion.cerrar();


                xWorkSheet.Columns().AdjustToContents();
                // The fixed widths set after AdjustToContents replace the automatic widths of the
                // named columns.
                xWorkSheet.Columns("A").Width = 15.29;
                xWorkSheet.Columns("B").Width = 15.29;
                xWorkSheet.Columns("C").Width = 15.29;
                xWorkSheet.Columns("C").Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                xWorkSheet.Columns("D").Width = 30.29;
                xWorkSheet.Columns("D").Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
                xWorkSheet.Columns("E").Width = 35.29;
                xWorkSheet.Columns("F").Width = 15.29;
                xWorkSheet.Columns("K").Width = 15.29;
                xWorkSheet.Columns("L").Width = 15.29;
                xWorkBook.SaveAs(xPathAndFileName);
                #endregion


                byte[] bytes = System.IO.File.ReadAllBytes(xPathAndFileName);
                System.IO.File.Delete(xPathAndFileName);
                return File(bytes, "application/octet-stream", xNombreArchivo);
            }
            catch (Exception ex)
            {
                pError = ex.Message;
                System.IO.File.WriteAllText(ruta + "wow_error", pError);
                return null;
            }
        }
        /// <summary>
        /// Returns one more than the highest comprobante stored in pagos for the given local, or 1
        /// when there is none; a highest value of 41 gives 42. FOR UPDATE locks the rows read
        /// inside the caller's open transaction, so another transaction asking for the same lock
        /// waits until commit or rollback. It runs on the already open connection.
        /// </summary>
        int GetComprobante(int local)
        {
            DataTable tabla = new DataTable();
            int comprobante_ = 0;
            string query = "SELECT comprobante FROM pagos WHERE local='" + local.ToString() + "' ORDER BY comprobante DESC LIMIT 1 FOR UPDATE";
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.Fill(tabla);
            foreach (DataRow row in tabla.Rows)
            {
                comprobante_ = Convert.ToInt32(row[0].ToString());

            }
            comprobante_ = comprobante_ + 1;
            return comprobante_;
        }
        /// <summary>
        /// Returns the rut of the first clientes row with exactly the given phone, or an empty
        /// string when there is none; it expects the shared connection to be open.
        /// </summary>
        string ObtieneRutCliente(string telefono)
        {
            DataTable tabla = new DataTable();
            string rut_cliente = "";
            string consulta = "SELECT";
            consulta += " rut";

            consulta += " FROM clientes";
            consulta = consulta + " WHERE telefono=@telefono LIMIT 1";

            MySqlDataAdapter adapter = new MySqlDataAdapter(consulta, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@telefono", telefono);
            adapter.Fill(tabla);

            foreach (DataRow row in tabla.Rows)
            {
                rut_cliente = row[0].ToString();
            }
            return rut_cliente;
        }
        /// <summary>
        /// Records one payment voucher. Inside a single transaction it takes the next voucher
        /// number, inserts the pagos header, one pagosd line per cart item, one cheques row per day
        /// or dated cheque, and one formapago row with the amounts per method, then commits. Any
        /// exception rolls everything back and returns value -1 with the message.
        /// </summary>
        public ActionResult GuardarPago(string fechapag, string telefono, string rutcliente, string nombrecliente, string total, string transferencia, string efectivo, string cheques_dia,
            string cheques_fecha, string tarjetacr, string tarjetadb, string vuelto, string cuentacte,
            List<PagosDCarritoModels> carrito,
            List<CarritoChequesModels> carritocheques_dia,
            List<CarritoChequesModels> carritocheques_fecha
            )
        {
            int value = 0;
            string respuesta = "";
            // An expired session gets a bare -1 rather than the value and respuesta object of the
            // other paths, so the client has to handle both reply shapes.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("ASP.NET_SessionId", "");
                Response.Cookies.Add(cookie1);
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            try
            {
                DataTable dt = new DataTable();
                // fecha_actual becomes the registration date of the pagosd lines, while the
                // client-supplied fechapag is the payment date stored in pagos, pagosd, cheques
                // and formapago.
                string fecha_actual = DateTime.Now.ToString("yyyy-MM-dd");
                string hora_actual = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                int local = 2;
                conexion.conectar();

                #region EMPEZAMOS LA TRANSACCION
                // The transaction is started with a plain SQL statement, so it covers only
                // commands sent on this same connection; every insert below must use conexion.con
                // for the commit or rollback to apply to it.
                string begin_transacction = "start transaction";
                MySqlCommand commandsstransacction = new MySqlCommand(begin_transacction, conexion.con);
                commandsstransacction.ExecuteScalar();
                #endregion

                // Called after the transaction has started, so the FOR UPDATE lock taken by
                // GetComprobante is held until the commit or rollback below.
                int comprobante = GetComprobante(local);
                // rutcliente must contain a hyphen: "1234-5" splits into "1234" and "5". Without a
                // hyphen, strrut[1] throws IndexOutOfRangeException and the payment is rolled
                // back.
                string[] strrut = rutcliente.Split('-');
                string rutsindv = strrut[0];
                string dv = strrut[1];
                #region guardo el pago en la tabla pagos
                string caja = "";
                StringBuilder sqlpagos = new StringBuilder();

                sqlpagos.Append("INSERT pagos SET ");
                sqlpagos.Append("comprobante = @comprobante,");
                sqlpagos.Append("local = @local,");
                sqlpagos.Append("fecha = @fecha,");

                sqlpagos.Append("total = @total");
                // The header row holds the voucher number, local, payment date and total, with the
                // total bound as the string received from the client.
                using (MySqlCommand command = new MySqlCommand(sqlpagos.ToString(), conexion.con))
                {
                    command.Parameters.Add(new MySqlParameter("@comprobante", comprobante));
                    command.Parameters.Add(new MySqlParameter("@local", local));
                    command.Parameters.Add(new MySqlParameter("@fecha", fechapag));
                    command.Parameters.Add(new MySqlParameter("@total", total));
                    command.ExecuteNonQuery();
                }

                #endregion

                #region guardo los pagos del pago en la tabla pagosd

                // A null carrito throws here and rolls the payment back. Each item's abono is the
                // amount applied to its document, and the later balance queries sum these lines by
                // numerodoc and tipodoc.
                foreach (var item in carrito)
                {
                    StringBuilder sqlpagosDetalle = new StringBuilder();
                    sqlpagosDetalle.Append("INSERT pagosd SET ");
                    sqlpagosDetalle.Append("fechapag = @fechapag,");
                    sqlpagosDetalle.Append("pedido = @pedido,");
                    sqlpagosDetalle.Append("rut = @rut,");
                    sqlpagosDetalle.Append("fecha = @fecha,");
                    sqlpagosDetalle.Append("tipodoc = @tipodoc,");
                    sqlpagosDetalle.Append("numerodoc = @numerodoc,");
                    sqlpagosDetalle.Append("registro = @registro,");
                    sqlpagosDetalle.Append("valor = @pago");

                    using (MySqlCommand commandpagosd = new MySqlCommand(sqlpagosDetalle.ToString(), conexion.con))
                    {
                        commandpagosd.Parameters.Add(new MySqlParameter("@fechapag", fechapag));
                        // registro holds the voucher number, the link the statement queries use
                        // through pagosd.registro = pagos.comprobante.
                        commandpagosd.Parameters.Add(new MySqlParameter("@registro", comprobante));
                        commandpagosd.Parameters.Add(new MySqlParameter("@pedido", item.pedido));
                        commandpagosd.Parameters.Add(new MySqlParameter("@rut", rutsindv));
                        commandpagosd.Parameters.Add(new MySqlParameter("@fecha", fecha_actual));
                        commandpagosd.Parameters.Add(new MySqlParameter("@tipodoc", item.tipodoc));
                        commandpagosd.Parameters.Add(new MySqlParameter("@numerodoc", item.numerodoc));
                        commandpagosd.Parameters.Add(new MySqlParameter("@pago", item.abono));
                        commandpagosd.ExecuteNonQuery();
                    }
                }
                #endregion

                #region guardo los pagos del pago en la tabla cheques - cheque_dia
                // Both cheque lists are optional; a null list skips its section and the payment
                // still commits.
                if (carritocheques_dia != null)
                {
                    foreach (var item in carritocheques_dia)
                    {
                        StringBuilder sqlcheques = new StringBuilder();
                        sqlcheques.Append("INSERT cheques SET ");
                        sqlcheques.Append("registro =@registro,");
                        sqlcheques.Append("local =@local,");
                        sqlcheques.Append("tipodoc =@tipodoc,");
                        sqlcheques.Append("numerodoc =@numerodoc,");
                        sqlcheques.Append("rut =@rut,");
                        sqlcheques.Append("dv =@dv,");
                        sqlcheques.Append("nombre =@nombre,");
                        sqlcheques.Append("serie =@serie,");
                        sqlcheques.Append("numero =@numero,");
                        sqlcheques.Append("ctacte =@ctacte,");
                        sqlcheques.Append("banco =@banco,");
                        sqlcheques.Append("plaza =@plaza,");
                        sqlcheques.Append("fecha =@fecha,");
                        sqlcheques.Append("valor =@valor,");
                        sqlcheques.Append("codver =@codver,");
                        sqlcheques.Append("rutgirador =@rutgirador,");
                        sqlcheques.Append("dvgirador =@dvgirador,");
                        sqlcheques.Append("nombregirador =@nombregirador,");
                        sqlcheques.Append("telefonogirador =@telefonogirador,");
                        sqlcheques.Append("tipo =@tipo,");
                        sqlcheques.Append("fechapago =@fechapago");

                        using (MySqlCommand command = new MySqlCommand(sqlcheques.ToString(), conexion.con))
                        {
                            command.Parameters.Add(new MySqlParameter("@registro", comprobante));
                            command.Parameters.Add(new MySqlParameter("@local", local));
                            // Cheque rows are filed under tipodoc "0" with the voucher number as
                            // both registro and numerodoc, which ties them to the voucher rather
                            // than to an order.
                            command.Parameters.Add(new MySqlParameter("@tipodoc", "0"));
                            command.Parameters.Add(new MySqlParameter("@numerodoc", comprobante));
                            command.Parameters.Add(new MySqlParameter("@rut", rutsindv));
                            command.Parameters.Add(new MySqlParameter("@dv", dv));
                            command.Parameters.Add(new MySqlParameter("@nombre", nombrecliente));
                            command.Parameters.Add(new MySqlParameter("@serie", item.serie));
                            command.Parameters.Add(new MySqlParameter("@numero", item.numero));
                            command.Parameters.Add(new MySqlParameter("@ctacte", item.ctacte));
                            command.Parameters.Add(new MySqlParameter("@banco", item.banco));
                            command.Parameters.Add(new MySqlParameter("@plaza", item.plaza));
                            command.Parameters.Add(new MySqlParameter("@fecha", item.fecha));
                            command.Parameters.Add(new MySqlParameter("@valor", item.valor));
                            command.Parameters.Add(new MySqlParameter("@codver", item.codversion));
                            command.Parameters.Add(new MySqlParameter("@rutgirador", item.rut_sin_dv));
                            command.Parameters.Add(new MySqlParameter("@dvgirador", item.dv));
                            command.Parameters.Add(new MySqlParameter("@nombregirador", item.nombre));
                            command.Parameters.Add(new MySqlParameter("@telefonogirador", item.telefonogirado));
                            command.Parameters.Add(new MySqlParameter("@tipo", item.tipo));
                            // fecha holds the cheque's own date from the item, while fechapago is
                            // the voucher's payment date.
                            command.Parameters.Add(new MySqlParameter("@fechapago", fechapag));
                            command.ExecuteNonQuery();
                        }
                    }
                }
                #endregion

                #region guardo los pagos del pago en la tabla cheques - cheque_fechafecha
                // Dated cheques use exactly the same statement and voucher fields as day cheques;
                // the only values that differ between the two lists come from the items
                // themselves.
                if (carritocheques_fecha != null)
                {
                    foreach (var item in carritocheques_fecha)
                    {
                        StringBuilder sqlcheques = new StringBuilder();
                        sqlcheques.Append("INSERT cheques SET ");
                        sqlcheques.Append("registro =@registro,");
                        sqlcheques.Append("local =@local,");
                        sqlcheques.Append("tipodoc =@tipodoc,");
                        sqlcheques.Append("numerodoc =@numerodoc,");
                        sqlcheques.Append("rut =@rut,");
                        sqlcheques.Append("dv =@dv,");
                        sqlcheques.Append("nombre =@nombre,");
                        sqlcheques.Append("serie =@serie,");
                        sqlcheques.Append("numero =@numero,");
                        sqlcheques.Append("ctacte =@ctacte,");
                        sqlcheques.Append("banco =@banco,");
                        sqlcheques.Append("plaza =@plaza,");
                        sqlcheques.Append("fecha =@fecha,");
                        sqlcheques.Append("valor =@valor,");
                        sqlcheques.Append("codver =@codver,");
                        sqlcheques.Append("rutgirador =@rutgirador,");
                        sqlcheques.Append("dvgirador =@dvgirador,");
                        sqlcheques.Append("nombregirador =@nombregirador,");
                        sqlcheques.Append("telefonogirador =@telefonogirador,");
                        sqlcheques.Append("tipo =@tipo,");
                        sqlcheques.Append("fechapago =@fechapago");

                        using (MySqlCommand command = new MySqlCommand(sqlcheques.ToString(), conexion.con))
                        {
                            command.Parameters.Add(new MySqlParameter("@registro", comprobante));
                            command.Parameters.Add(new MySqlParameter("@local", local));
                            command.Parameters.Add(new MySqlParameter("@tipodoc", "0"));
                            command.Parameters.Add(new MySqlParameter("@numerodoc", comprobante));
                            command.Parameters.Add(new MySqlParameter("@rut", rutsindv));
                            command.Parameters.Add(new MySqlParameter("@dv", dv));
                            command.Parameters.Add(new MySqlParameter("@nombre", nombrecliente));
                            command.Parameters.Add(new MySqlParameter("@serie", item.serie));
                            command.Parameters.Add(new MySqlParameter("@numero", item.numero));
                            command.Parameters.Add(new MySqlParameter("@ctacte", item.ctacte));
                            command.Parameters.Add(new MySqlParameter("@banco", item.banco));
                            command.Parameters.Add(new MySqlParameter("@plaza", item.plaza));
                            command.Parameters.Add(new MySqlParameter("@fecha", item.fecha));
                            command.Parameters.Add(new MySqlParameter("@valor", item.valor));
                            command.Parameters.Add(new MySqlParameter("@codver", item.codversion));
                            command.Parameters.Add(new MySqlParameter("@rutgirador", item.rut_sin_dv));
                            command.Parameters.Add(new MySqlParameter("@dvgirador", item.dv));
                            command.Parameters.Add(new MySqlParameter("@nombregirador", item.nombre));
                            command.Parameters.Add(new MySqlParameter("@telefonogirador", item.telefonogirado));
                            command.Parameters.Add(new MySqlParameter("@tipo", item.tipo));
                            command.Parameters.Add(new MySqlParameter("@fechapago", fechapag));
                            command.ExecuteNonQuery();
                        }

                    }
                }
                #endregion

                #region guardo los pagos del pago en la tabla formapago
                // One formapago row per voucher, keyed by local and voucher number with tipodoc 0.
                // The cash-report listings and Excel_InformeCaja read this row and join it back to
                // pagos on numerodoc = comprobante.
                string insert_informepago = "";
                insert_informepago += " INSERT";
                insert_informepago += " formapago ";
                insert_informepago += " SET";
                insert_informepago += " local =@local,";
                insert_informepago += " tipodoc =0,";
                insert_informepago += " numerodoc =@comprobante,";
                insert_informepago += " fecha =@fecha,";
                insert_informepago += " rut =@rut,";
                insert_informepago += " cliente =@cliente,";
                insert_informepago += " telefono =@telefono,";
                insert_informepago += " hora =@hora,";
                insert_informepago += " transferencia =@transferencia,";
                insert_informepago += " efectivo =@efectivo,";
                insert_informepago += " chequedia =@chequedia,";
                insert_informepago += " chequefecha =@chequefecha,";
                insert_informepago += " tarjetacr =@tarjetacr,";
                insert_informepago += " tarjetadb =@tarjetadb,";
                insert_informepago += " cuentacte =@cuentacte,";
                insert_informepago += " vuelto =@vuelto,";
                insert_informepago += " total =@total";
                MySqlCommand cmdinsert_informepago = new MySqlCommand(insert_informepago, conexion.con);
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@local", local));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@comprobante", comprobante));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@fecha", fechapag));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@rut", rutsindv));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@cliente", nombrecliente));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@telefono", telefono));
                // hora receives the full date and time string, not just the time.
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@hora", hora_actual));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@transferencia", transferencia));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@efectivo", efectivo));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@chequedia", cheques_dia));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@chequefecha", cheques_fecha));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@tarjetacr", tarjetacr));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@tarjetadb", tarjetadb));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@cuentacte", cuentacte));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@vuelto", vuelto));
                cmdinsert_informepago.Parameters.Add(new MySqlParameter("@total", total));
                cmdinsert_informepago.ExecuteNonQuery();
                #endregion


                #region COMMIT

                // The commit makes all inserts visible together and releases the lock taken by
                // GetComprobante.
                string strcommit = "commit";
                MySqlCommand commandSCommit = new MySqlCommand(strcommit, conexion.con);
                commandSCommit.ExecuteScalar();

                #endregion

                value = 1;
            }
            catch (Exception ex)
            {
                // The rollback undoes every insert of this voucher, including the number taken by
                // GetComprobante, so the next attempt receives the same number again.
                string strRollback = "rollback";
                MySqlCommand commandSCommit = new MySqlCommand(strRollback, conexion.con);
                commandSCommit.ExecuteScalar();

                respuesta = ex.Message;
                value = -1;
            }
            finally
            {
                // Closing runs after the commit or the rollback, so the transaction has already
                // ended when the connection is released.
                conexion.cerrar();
            }
            return Json(new { value = value, respuesta }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Renders the posted cart with the sum of its abono values in ViewData. Enumerable.Sum
        /// over int is checked and throws OverflowException past int.MaxValue, and a null carrito
        /// throws. For example, abonos of 1500 and 2500 show "4,000" under en-US.
        /// </summary>
        public ActionResult partialListadoCarritoRecuperacion(List<PagosDCarritoModels> carrito)
        {
            int total = carrito.Sum(x => x.abono);
            ViewData["total_recuperacion"] = total.ToString("N0");
            return View(carrito);
        }

        /// <summary>
        /// Applies the same session guard as PagosAprobados, then passes today's date in yyyy-MM-dd
        /// for the payment form's date field.
        /// </summary>
        public ActionResult IngresarPagos()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("ASP.NET_SessionId", "");
                Response.Cookies.Add(cookie1);
                return RedirectToAction("Login", "Home");
            }
            ViewData["fecha_actual"] = DateTime.Now.ToString("yyyy-MM-dd");
            return View();
        }

        /// <summary>
        /// Lists tipodoc 11, tipomov 'P' orders with their total, paid and pending amounts,
        /// optionally filtered by exact phone and order registro. pendiente "1" keeps only orders
        /// with a positive balance. The sums come from correlated subqueries, so no GROUP BY is
        /// needed and each order yields one row.
        /// </summary>
        public ActionResult partialListadoPagosPendientes(string telefono, string pedido, string pendiente)
        {
            List<PagosDModels> Lista = new List<PagosDModels>();
            DataTable tabla = new DataTable();


            conexion.conectar();
            string consultaPendientes = "SELECT ";
            consultaPendientes += "pedidos.registro,pedidos.numerodoc,DATE_FORMAT(pedidos.fecha,'%d/%m/%Y') AS fecha,";
            consultaPendientes += "pedidos.telefono,pedidos.cliente,pedidos.total,IFNULL((SELECT SUM(valor) FROM pagosd WHERE numerodoc = pedidos.numerodoc AND tipodoc = pedidos.tipodoc),0) AS abonos,";
            consultaPendientes += "(pedidos.total - IFNULL((SELECT SUM(valor) FROM pagosd WHERE numerodoc=pedidos.numerodoc AND tipodoc=pedidos.tipodoc),0)) AS pendientes, pedidos.tipodoc ";
            consultaPendientes += "FROM pedidos ";
            consultaPendientes += "WHERE pedidos.registro > 0 AND pedidos.tipodoc = 11 AND pedidos.tipomov='P'";
            if (telefono != "")
            {
                consultaPendientes += " AND pedidos.telefono=@telefono ";
            }
            if (pedido != "")
            {
                consultaPendientes += " AND pedidos.registro=@pedido ";
            }
            if (pendiente == "1")
            {
                consultaPendientes += "HAVING pendientes> 0 ";
            }
            consultaPendientes += "ORDER BY pedidos.fecha ASC";

            MySqlDataAdapter adapter = new MySqlDataAdapter(consultaPendientes, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@telefono", telefono);
            adapter.SelectCommand.Parameters.AddWithValue("@pedido", pedido);
            adapter.Fill(tabla);
            int cantidaditems = tabla.Rows.Count;

            conexion.cerrar();

            foreach (DataRow row in tabla.Rows)
            {
                // Fields are read by position in the same order as the SELECT list, so reordering
                // its columns would shift every value in the model.
                Lista.Add(new PagosDModels()
                {
                    pedido = row[0].ToString(),
                    numerodoc = row[1].ToString(),
                    fecha = row[2].ToString(),
                    telefono = row[3].ToString(),
                    cliente = row[4].ToString(),
                    total = Convert.ToDouble(row[5]),
                    abono = Convert.ToDouble(row[6]),
                    pendiente = Convert.ToDouble(row[7]),
                    tipodoc = row[8].ToString()

                });

            }

            return View(Lista);
        }
    }
}
