/*
 * Serves the purchase-order screens: it saves new orders with their lines, removes single lines
 * and recalculates order totals, records supervisor approval or rejection, lists orders by status,
 * builds order PDFs with iTextSharp and emails the last built PDF over SMTP. Orders move through
 * flag states in the ordenes table: vb = 0 and anulada = 0 awaiting review, vb = 1 approved, and
 * anulada = 1 rejected. Printing takes two steps. ocPDF or ocRechazadaPDF gathers user, company
 * and supplier data and replies with a URL whose query string carries everything to
 * genera_report_ordencompra or its rejected variant. That action reads the lines, renders the
 * document, returns it and keeps its bytes in Session for EnviaOrdenProveedor to attach once. All
 * database work goes through the conexion field, so the private helpers that query expect their
 * caller to have opened it and to close it.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Mvc;
using NormeRia.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NormeRia.Clases;
using System.Web.Security;
using ClosedXML.Excel;

namespace NormeRia.Controllers
{
    public class OrdenComprasController : Controller
    {
        /// <summary>
        /// Connection wrapper shared by every action and helper here; conectar and cerrar bracket
        /// each use. obtenerParametrosCorreo, ObtieneDatosProveedor, obtieneLogo and
        /// ObtieneNumeroOrden query conexion.con without opening it, so their callers must call
        /// conectar first. The default MVC controller factory builds a new controller for each
        /// request, so this instance is not shared between requests.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();

      

        //eliminar orden desde El NormeRia
    [HttpPost]
        public ActionResult EliminarOrdenD(string numero,
                                           string referencia)
        {
            // Removes one line from an order and rewrites the order's header totals from the lines
            // that remain, all in one transaction. Without the login marker ss_UsuarioCodigo it
            // answers existe = -1 before any database work.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { existe = -1 });
            }
            // existe ends as 1 after commit or -2 after rollback. The totals start at zero, so an
            // order whose last line is removed gets zero totals.
            int existe = 0;
            int valor_exento = 0;
            int valor_ind = 0;//afecto
            int valor_total = 0;
            int valor_iva = 0;
            int valor_bruto = 0;
            DataTable datos_item = new DataTable();
            string msgerr = "";

            try
            {
                string devolver = "";
                conexion.conectar();

                // The transaction is opened with plain SQL on conexion.con, so the delete, the
                // total recalculation and the commit or rollback must all run on that same
                // connection to belong together.
                string SQL01 = "start transaction";
                MySqlCommand cmd01 = new MySqlCommand(SQL01, conexion.con);
                cmd01.ExecuteScalar();


                //eliminar el ítem
                devolver = "DELETE ordenesd ";
                devolver += "FROM ordenesd ";
                // Deletes by referencia alone; numero is only used afterwards to recompute totals.
                // The caller must therefore pass the referencia of a line that belongs to that
                // numero, as partialListadoDetalleEditaOC supplies both side by side.
                devolver += "WHERE referencia = @referencia ";


                MySqlCommand cmd1 = new MySqlCommand(devolver, conexion.con);
                cmd1.Parameters.Add(new MySqlParameter("@referencia", referencia));
                cmd1.ExecuteNonQuery();

                //actualizar los totales en la orden
                string SQLparam = "SELECT iva FROM parametros";
                // The IVA percentage comes from the first parametros row. An empty table makes
                // Rows[0] throw, which sends control to the rollback and returns -2.
                MySqlDataAdapter adaparam = new MySqlDataAdapter(SQLparam, conexion.con);
                DataTable tblparam = new DataTable();
                adaparam.Fill(tblparam);
                // Stored as a percentage, so 19 becomes 0.19.
                double ivaparam = Convert.ToDouble(tblparam.Rows[0][0]) / 100;
                // Read after the delete and inside the same transaction, so the removed line is
                // already left out of the sums.
                devolver = "Select ex,valor FROM ordenesd WHERE numero=@numero";
                MySqlDataAdapter adaitem = new MySqlDataAdapter(devolver, conexion.con);
                adaitem.SelectCommand.Parameters.AddWithValue("@numero", numero);
                adaitem.Fill(datos_item);
                foreach (DataRow row in datos_item.Rows)
                {
                    // Lines flagged ex = "1" count as exempt and any other value counts as
                    // taxable. Convert.ToInt32 rounds a fractional valor to the nearest integer,
                    // with ties going to the even value.
                    if (row["ex"].ToString() == "1")
                    {
                        valor_exento += Convert.ToInt32(row["valor"]);
                    }
                    else
                    {
                        valor_ind += Convert.ToInt32(row["valor"]);//afecto
                    }

                    // The subtotal is the gross sum of every line, exempt or not.
                    valor_bruto += Convert.ToInt32(row["valor"]);
                }

                // Tax applies only to the taxable sum. Example at 19%: exempt lines of 1000 and
                // taxable lines of 2000 and 500 give valor_ind 2500, valor_iva Math.Round(475) =
                // 475, valor_total 475 + 1000 + 2500 = 3975 and valor_bruto 3500. Math.Round here
                // uses its default ties-to-even rule.
                valor_iva = Convert.ToInt32(Math.Round(valor_ind * ivaparam, 0));
                valor_total = valor_iva + valor_exento + valor_ind;

                // Rewrites all five header totals in one statement so they match the remaining
                // lines. A numero that matches no order updates nothing and the transaction still
                // commits.
                devolver = "UPDATE ordenes ";
                devolver += "SET iva= @iva,exento=@exento,afectoiva=@afectoiva,total=@total,subtotal=@subtotal ";
                devolver += "WHERE numero=@numero ";
                MySqlCommand cmd = new MySqlCommand(devolver, conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@numero", numero));
                cmd.Parameters.Add(new MySqlParameter("@subtotal", valor_bruto));
                cmd.Parameters.Add(new MySqlParameter("@iva", valor_iva));
                cmd.Parameters.Add(new MySqlParameter("@exento", valor_exento));
                cmd.Parameters.Add(new MySqlParameter("@afectoiva", valor_ind));
                cmd.Parameters.Add(new MySqlParameter("@total", valor_total));
                cmd.ExecuteNonQuery();

                // Committing here makes the removed line and the new totals visible together.
                string SQL02 = "commit";
                MySqlCommand cmd02 = new MySqlCommand(SQL02, conexion.con);
                cmd02.ExecuteScalar();
                existe = 1;
            }
            catch (Exception e)
            {
                // Undoes the delete when any later step failed, so the line removal does not
                // persist without the matching totals update.
                string SQL02 = "rollback";
                MySqlCommand cmd02 = new MySqlCommand(SQL02, conexion.con);
                cmd02.ExecuteScalar();


                // The error text is returned with single quotes removed.
                msgerr = e.Message.ToString().Replace("'", "");
                existe = -2;
            }
            finally
            {
                // Runs on both paths, after commit or after rollback.
                conexion.cerrar();
            }

            // The new totals go back with the result so the screen can show them without another
            // request. After a failure they hold whatever had been summed before the error.
            return Json(new
            {
                existe,
                valor_bruto,
                valor_total,
                valor_iva,
                valor_exento,
                valor_ind,
                msgerr
            });
        }

        //grabar y actualizar el producto en el maestro
        [HttpPost]
        public ActionResult GuardarProducto(string codigo,
                                             string nombreproducto,
                                             string insumo,
                                             string ninsumo,
                                             string precioventa,
                                             string nfamilia,
                                             string familia,
                                             string unidad,
                                             string pesogrs,
                                             string presentacion,
                                             string indcabezaesquelon,
                                             string observaciones)
        {

            // Inserts one product row into productos with the given fields plus a modification
            // timestamp. It answers existe 1, -2 with msgerr, or -1 when there is no session.
            int existe = 0;
            string msgerr = "";

            // A missing login marker ends the session fully before -1 is returned: the session is
            // abandoned and cleared, forms authentication is signed out and the session cookie is
            // overwritten with an empty value.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { existe = -1 });
            }

            try
            {
                //actualizar los valores del producto
                conexion.conectar();

                // Uses the MySQL INSERT ... SET form and only inserts, so whether a codigo already
                // exists is not checked here. Every value is bound as the string received, and
                // conversion is left to the column types.
                String SQL = "INSERT productos ";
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
                MySqlCommand cmd = new MySqlCommand(SQL, conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@codigo", codigo));
                cmd.Parameters.Add(new MySqlParameter("@nombre", nombreproducto));
                cmd.Parameters.Add(new MySqlParameter("@familia", familia));
                cmd.Parameters.Add(new MySqlParameter("@nfamilia", nfamilia));
                cmd.Parameters.Add(new MySqlParameter("@unidad", unidad));
                cmd.Parameters.Add(new MySqlParameter("@insumo", insumo));
                cmd.Parameters.Add(new MySqlParameter("@precio", precioventa));
                cmd.Parameters.Add(new MySqlParameter("@ninsumo", ninsumo));
                cmd.Parameters.Add(new MySqlParameter("@pesogrs", pesogrs));
                cmd.Parameters.Add(new MySqlParameter("@observaciones", observaciones));
                cmd.Parameters.Add(new MySqlParameter("@presentacion", presentacion));
                cmd.Parameters.Add(new MySqlParameter("@indcabezaesquelon", indcabezaesquelon));
                // Server local time at the moment of the insert.
                cmd.Parameters.Add(new MySqlParameter("@ultmodificacion", DateTime.Now));
                cmd.ExecuteNonQuery();
                existe = 1;

            }
            catch (Exception e)
            {
                msgerr = e.Message.ToString().Replace("'", "");
                existe = -2;
            }
            finally
            {
                conexion.cerrar();
            }

            // Echoes codigo back so the caller can match the reply to the product it sent.
            return Json(new
            {
                existe,
                codigo,
                msgerr
            });
        }

        //obtener los parámetros para el envío del correo
        private string[] obtenerParametrosCorreo()
        {

            // Reads the SMTP settings from parametros on the already open conexion. It returns
            // them as password, server, sender address and port, in that order, and callers index
            // the array by those positions.
            string SQL = "Select password,smtp,email,puerto FROM parametros";
            String pass = "";
            String smtp = "";
            String email = "";
            String puerto = "";
            DataTable dt = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
            adapter.Fill(dt);

            // Each row overwrites the previous values, so the last row wins. With no rows, all
            // four values come back empty.
            foreach (DataRow row in dt.Rows)
            {
                pass = row[0].ToString();
                smtp = row[1].ToString();
                email = row[2].ToString();
                puerto = row[3].ToString();
            }

            return new[] { pass, smtp, email, puerto };
        }

        // enviar OC a un email
        public ActionResult EnviaOrdenProveedor(string destinatario,string numero)
        {
            // Mails the PDF kept in Session by the last report action to destinatario. existe ends
            // as "1" on success, "-2" with msgerr on any exception, or a plain-text warning when
            // the address is empty.
            string existe = "";
            string msgerr = "";
            try
            {
                byte[] pdf = null;

                // The connection is opened only to read the mail settings and is closed in
                // finally.
                conexion.conectar();
                string[] parametrosCorreo = obtenerParametrosCorreo();

                string pass = parametrosCorreo[0];
                string smtp = parametrosCorreo[1];
                string email = parametrosCorreo[2];
                // The port is parsed before the recipient is checked, so an empty or non-numeric
                // port value fails with -2 even when destinatario is empty.
                int puerto = int.Parse(parametrosCorreo[3]);
                // An empty recipient sends nothing and leaves the stored PDF in Session.
                if (destinatario == "")
                {
                    existe = "Email vacio..!!";
                }
                else
                {
                    string[] partesMail = email.Split('@');
                    string nombremail = partesMail[0];

                    // genera_report_ordencompra and its rejected variant store the PDF bytes under
                    // ss_ordencompra_pdf. The slot is cleared at once, so each rendered PDF can be
                    // attached only once; a second call without a new render reaches the
                    // attachment with null.
                    pdf = Session["ss_ordencompra_pdf"] as byte[];
                    Session["ss_ordencompra_pdf"] = null;

                    // SSL is on, the timeout is 10 seconds, and the credentials are the sender
                    // address and password from parametros rather than default Windows
                    // credentials.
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

                    // The sender is the configured address. The body is HTML in UTF-8, and only
                    // delivery failures request a notification.
                    MailMessage message = new MailMessage
                    {
                        From = new MailAddress(email), //Quien envía Mail
                        BodyEncoding = System.Text.Encoding.UTF8,
                        IsBodyHtml = true,
                        Priority = MailPriority.Normal,
                        DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnFailure,
                        Subject = "Orden de compra N°" + numero, //Asunto del mail
                        Body = "Estimado(a) , se adjunta orden de compra N°" + numero + " <br/>"
                    };
                    // There is a single recipient. A malformed address makes MailAddress throw,
                    // which ends in -2.
                    message.To.Add(new MailAddress(destinatario));
                    // The attachment wraps the session bytes in a MemoryStream. A null array makes
                    // that constructor throw ArgumentNullException, which is caught as -2.
                    message.Attachments.Add(new System.Net.Mail.Attachment(new System.IO.MemoryStream(pdf), "ORDEN_COMPRAS.pdf"));

                    // Send blocks the request until the SMTP server answers or the 10-second
                    // timeout passes.
                    smtpClient.Send(message);
                    existe = "1";
                }
            }
            catch (Exception ex)
            {
                existe = "-2";
                msgerr = ex.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            // AllowGet is needed because this action carries no HttpPost attribute and can be
            // reached by GET.
            return Json(new { existe,msgerr }, JsonRequestBehavior.AllowGet);
        }

        //Listado Orden de Compra Rechazadas
        public ActionResult partialListadoOrdenesRechazadas(string fechainicio,
                                                            string fechacorte,
                                                            string rut)
        {
            // Builds the rejected-orders partial view. It lists orders with vb = 0 and anulada = 1
            // whose date lies in the inclusive range, optionally narrowed to one supplier.
            string devolver = "";
            List<OrdenesModels> ListadoOrdenesCabConsulta = new List<OrdenesModels>();
            DataTable dttablaOrdencab = new DataTable();
            conexion.conectar();

            // Dates are formatted in SQL as dd/mm/yyyy, and the supplier RUT is rebuilt as rut-dv:
            // rut 12345678 with dv 9 gives 12345678-9.
            devolver = "SELECT ordenes.numero,DATE_FORMAT(ordenes.fecha ,'%d/%m/%Y') AS fecha,";
            devolver += " CAST(CONCAT(ordenes.rut, '-', ordenes.dv) AS CHAR(11)) AS rut,ordenes.nombre,ordenes.total,";
            devolver += " condicionesp.nombre AS condicionpago,condicionese.nombre AS condicionentrega,ordenes.subtotal,ordenes.exento,ordenes.afectoiva,ordenes.iva,ordenes.obs,ordenes.plazo,ordenes.obs2";
            devolver += " FROM ordenes";
            // The LEFT JOINs keep orders whose payment or delivery condition has no match. Those
            // names come back as DBNull and become empty strings through ToString.
            devolver += " LEFT JOIN condicionesp ON condicionesp.referencia=ordenes.condiciondep";
            devolver += " LEFT JOIN condicionese ON condicionese.referencia=ordenes.condiciondee";
            devolver += " WHERE vb = @vb";
            devolver += " AND ordenes.anulada = @anulada";
            // fechai and fechat are bound as the strings received and compared with the date
            // column, so they must be in a form MySQL reads as a date. The screens seed them as
            // yyyy-MM-dd.
            devolver += " AND ordenes.fecha>=@fechai and ordenes.fecha<=@fechat";

            if (rut != "")
            {
                // Only the part before the hyphen is compared with ordenes.rut, so 12345678-9
                // filters on 12345678.
                rut = rut.Split('-')[0];
                devolver += " AND ordenes.rut=@rut";
            }

            MySqlDataAdapter adapter = new MySqlDataAdapter(devolver, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@vb", 0);
            adapter.SelectCommand.Parameters.AddWithValue("@anulada", 1);
            adapter.SelectCommand.Parameters.AddWithValue("@fechai", fechainicio);
            adapter.SelectCommand.Parameters.AddWithValue("@fechat", fechacorte);
            adapter.SelectCommand.Parameters.AddWithValue("@rut", rut);
            adapter.Fill(dttablaOrdencab);
            // The connection is released before mapping; the loop below works only on the filled
            // DataTable.
            conexion.cerrar();

            // Numeric columns pass through ToString and Parse, both under the server's current
            // culture. obs2 holds the rejection note written by RechazarVBuno.
            foreach (DataRow rw01 in dttablaOrdencab.Rows)
            {
                ListadoOrdenesCabConsulta.Add(new OrdenesModels
                {
                    numero = int.Parse(rw01[0].ToString()),
                    fecha = rw01[1].ToString(),
                    rut = rw01[2].ToString(),
                    nombre_proveedor = rw01[3].ToString(),
                    total = double.Parse(rw01[4].ToString()),
                    nombrecondiciondep = rw01[5].ToString(),
                    nombrecondiciondee = rw01[6].ToString(),
                    subtotal = double.Parse(rw01[7].ToString()),
                    exento = double.Parse(rw01[8].ToString()),
                    afecto = double.Parse(rw01[9].ToString()),
                    iva = double.Parse(rw01[10].ToString()),
                    observacion = rw01[11].ToString(),
                    plazo = rw01[12].ToString(),
                    obs_rechazada = rw01[13].ToString()
                });
            }
            return View(ListadoOrdenesCabConsulta);
        }

        //Listado de Orden de Compra Aprobadas
        public ActionResult partialListadoOrdenesAprobadas(string fechainicio,
                                                            string fechacorte,
                                                            string rut)
        {
            // Same query shape as the rejected list, but for vb = 1 and anulada = 0. It also adds
            // the supplier's email from proveedores, which is mapped to email_prov.
            string devolver = "";
            List<OrdenesModels> ListadoOrdenesCabConsulta = new List<OrdenesModels>();
            DataTable dttablaOrdencab = new DataTable();
            conexion.conectar();

            devolver = "SELECT ordenes.numero,DATE_FORMAT(ordenes.fecha ,'%d/%m/%Y') AS fecha,";
            devolver += " CAST(CONCAT(ordenes.rut, '-', ordenes.dv) AS CHAR(11)) AS rut,ordenes.nombre,ordenes.total,";
            devolver += " condicionesp.nombre AS condicionpago,condicionese.nombre AS condicionentrega,ordenes.subtotal,ordenes.exento,ordenes.afectoiva,ordenes.iva,ordenes.obs,ordenes.plazo,proveedores.email";
            devolver += " FROM ordenes";
            devolver += " LEFT JOIN condicionesp ON condicionesp.referencia=ordenes.condiciondep";
            devolver += " LEFT JOIN condicionese ON condicionese.referencia=ordenes.condiciondee";
            // The supplier is joined on rut alone, without dv. When no supplier matches,
            // email_prov is empty.
            devolver += " LEFT JOIN proveedores ON proveedores.rut=ordenes.rut";
            devolver += " WHERE vb = @vb";
            devolver += " AND ordenes.anulada = @anulada";
            devolver += " AND ordenes.fecha>=@fechai and ordenes.fecha<=@fechat";

            if (rut != "")
            {
                rut = rut.Split('-')[0];
                devolver += " AND ordenes.rut=@rut";
            }

            MySqlDataAdapter adapter = new MySqlDataAdapter(devolver, conexion.con);
            // vb = 1 is the approval flag that AceptarVBuno sets.
            adapter.SelectCommand.Parameters.AddWithValue("@vb", 1);
            adapter.SelectCommand.Parameters.AddWithValue("@anulada", 0);
            adapter.SelectCommand.Parameters.AddWithValue("@fechai", fechainicio);
            adapter.SelectCommand.Parameters.AddWithValue("@fechat", fechacorte);
            adapter.SelectCommand.Parameters.AddWithValue("@rut", rut);
            adapter.Fill(dttablaOrdencab);
            conexion.cerrar();

            foreach (DataRow rw01 in dttablaOrdencab.Rows)
            {
                ListadoOrdenesCabConsulta.Add(new OrdenesModels
                {
                    numero = int.Parse(rw01[0].ToString()),
                    fecha = rw01[1].ToString(),
                    rut = rw01[2].ToString(),
                    nombre_proveedor = rw01[3].ToString(),
                    total = double.Parse(rw01[4].ToString()),
                    nombrecondiciondep = rw01[5].ToString(),
                    nombrecondiciondee = rw01[6].ToString(),
                    subtotal = double.Parse(rw01[7].ToString()),
                    exento = double.Parse(rw01[8].ToString()),
                    afecto = double.Parse(rw01[9].ToString()),
                    iva = double.Parse(rw01[10].ToString()),
                    observacion = rw01[11].ToString(),
                    plazo = rw01[12].ToString(),
                    email_prov = rw01[13].ToString()
                });
            }
            return View(ListadoOrdenesCabConsulta);
        }

        //rechazar orden de compra por el supervisor
        [HttpPost]
        public ActionResult RechazarVBuno(int numero, string observacion)
        {
            // Rejects an order. The reply is the number -1 without a session, the string "1" on
            // success, or the exception text. This differs from the object-shaped replies of the
            // other actions.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }

            string msgerr = "";

            try
            {
                string devolver = "";
                conexion.conectar();
                devolver = "UPDATE ordenes ";
                // Sets anulada = 1 and stores the reason in obs2, leaving vb as it was. This moves
                // a pending order (vb 0, anulada 0) into the rejected list (vb 0, anulada 1). A
                // numero that matches no row updates nothing and still answers "1".
                devolver += "SET anulada = @anulada, ";
                devolver += "obs2 = @observacion ";
                devolver += "WHERE numero = @numero ";
                MySqlCommand cmd = new MySqlCommand(devolver, conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@numero", numero));
                cmd.Parameters.Add(new MySqlParameter("@anulada", 1));
                cmd.Parameters.Add(new MySqlParameter("@observacion", observacion));
                cmd.ExecuteNonQuery();
                msgerr = "1";
            }
            catch (Exception e)
            {
                msgerr = e.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(msgerr);
        }

        // Aceptar orde de compra por supervisor
        [HttpPost]
        public ActionResult AceptarVBuno(int numero)
        {
            // Approves an order by setting vb = 1. From then on it appears in
            // partialListadoOrdenesAprobadas while anulada is 0, and in
            // GetOrdenesdeCompraPendientes while any line is not fully received. Replies follow
            // the same -1 / "1" / message scheme as RechazarVBuno, including "1" for an unknown
            // numero.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            string msgerr = "";
            try
            {
                string devolver = "";
                conexion.conectar();
                devolver = "UPDATE ordenes ";
                devolver += "SET vb = @vb ";
                devolver += "WHERE numero = @numero ";
                MySqlCommand cmd = new MySqlCommand(devolver, conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@numero", numero));
                cmd.Parameters.Add(new MySqlParameter("@vb", 1));
                cmd.ExecuteNonQuery();
                msgerr = "1";
            }
            catch (Exception e)
            {
                msgerr = e.Message;
            }
            finally
            {
                conexion.cerrar();
            }
            return Json(msgerr);
        }

        //obtiene los datos del proveedor
        private string[] ObtieneDatosProveedor(string rut_proveedor)
        {
            //obtener los datos del proveedor
            DataTable dtProveedor = new DataTable();
            // Looks up a supplier's address, comuna, region, phones and name on the open conexion.
            // Hyphens are removed so that 12345678-9 becomes 123456789; dots are not removed.
            rut_proveedor = rut_proveedor.Replace("-", "");

            string direccion_prov = "";
            String comuna_prov = "";
            String region_prov = "";
            String telefono_prov = "";
            String nombre_prov = "";

            string SQL2 = "SELECT proveedores.direccion,communes.nombre AS comuna,regions.nombre AS region,telefonos,proveedores.nombre";
            SQL2 += " FROM proveedores";
            SQL2 += " LEFT JOIN regions ON regions.id=proveedores.region";
            SQL2 += " LEFT JOIN communes ON communes.id=proveedores.comuna";
            // The comparison is against the trimmed concatenation of rut and dv, so the input must
            // be the bare digits followed by the check digit. A dotted RUT matches nothing.
            SQL2 += " WHERE TRIM(concat(rut,dv))=@rut";
            MySqlDataAdapter adapter2 = new MySqlDataAdapter(SQL2, conexion.con);
            adapter2.SelectCommand.Parameters.AddWithValue("@rut", rut_proveedor.Trim());
            adapter2.Fill(dtProveedor);

            // The last matching row wins. With no match, every field is an empty string.
            foreach (DataRow row in dtProveedor.Rows)
            {
                direccion_prov = row[0].ToString();
                comuna_prov = row[1].ToString();
                region_prov = row[2].ToString();
                telefono_prov = row[3].ToString();
                nombre_prov = row[4].ToString();
            }

            // ocPDF and ocRechazadaPDF rely on this array order: address, comuna, region, phones,
            // name.
            return new[] { direccion_prov, comuna_prov, region_prov, telefono_prov,nombre_prov };
        }

        //generar el pdf de la orden de compra
        [HttpPost]
        public ActionResult ocPDF(string fecha,
                            int numero,
                            string rut_prov,
                            string nombrecondiciondep,
                            string nombrecondiciondee,
                            string plazo,
                            int subtotal,
                            int exento,
                            int afecto,
                            int iva,
                            int total,
                            string observacion)

        {
            // First step of printing an approved order. It gathers user, company and supplier data
            // and replies with a URL to genera_report_ordencompra that carries them together with
            // the order values the client posted. The PDF is produced only when that URL is
            // requested.
            var msgerr = "";


            // Without a session, the marker is set to empty and the session is torn down before
            // replying existe "-1" as a string.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session["ss_UsuarioCodigo"] = String.Empty;
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { existe = "-1" });
            }

            try
            {
                conexion.conectar();

                //obtener el usuario
                DataTable dtNomusu = new DataTable();
                // The logged-in user's name becomes the header's autoriza field. If the code
                // matches no user, Rows[0] throws and the reply is -2.
                string comandoSQL4 = "SELECT nombre FROM usuarios WHERE (codigo=@codigo)";
                MySqlDataAdapter comando4 = new MySqlDataAdapter(comandoSQL4, conexion.con);
                comando4.SelectCommand.Parameters.Add("@codigo", MySqlDbType.String, 30);
                comando4.SelectCommand.Parameters["@codigo"].Value = Session["ss_UsuarioCodigo"].ToString();
                comando4.Fill(dtNomusu);
                string usuario_pdf = dtNomusu.Rows[0][0].ToString();

                //obtener los datos de la empresa
                DataTable dtDatEmpresa = new DataTable();
                // Company data is taken from the first empresa row only; an empty table fails the
                // same way.
                String SQL = "SELECT nombre,direccion,ciudad,comuna,telefonos,rut,giro,email FROM empresa ";
                MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
                adapter.Fill(dtDatEmpresa);
                String nombre_empresa = dtDatEmpresa.Rows[0][0].ToString();
                String direccion_empresa = dtDatEmpresa.Rows[0][1].ToString();
                String ciudad_empresa = dtDatEmpresa.Rows[0][2].ToString();
                String comuna_empresa = dtDatEmpresa.Rows[0][3].ToString();
                String telefonoempresa = dtDatEmpresa.Rows[0][4].ToString();
                String rut_empresa = dtDatEmpresa.Rows[0][5].ToString();
                String giro_empresa = dtDatEmpresa.Rows[0][6].ToString();
                String email_empresa = dtDatEmpresa.Rows[0][7].ToString();

                //obtenemos los datos del proveedor
                String[] datos_proveedor = ObtieneDatosProveedor(rut_prov);
                // The supplier lookup runs with the RUT as received, before formatting, because
                // ObtieneDatosProveedor strips only hyphens and would not match the dotted form.
                String direccion_prov = datos_proveedor[0];
                String comuna_prov = datos_proveedor[1];
                String region_prov = datos_proveedor[2];
                String telefono_prov = datos_proveedor[3];
                String nombre_prov = datos_proveedor[4];

                //formatear el rut
                rut_empresa = formatearRut(rut_empresa);
                // Both RUTs are reformatted for display, so 123456789 or 12345678-9 becomes
                // 12.345.678-9.
                rut_prov = formatearRut(rut_prov);

                // Url.Action puts every value that is not a route parameter into the query string,
                // so the report action receives all header data through the URL. The totals travel
                // exactly as the client sent them and are not recomputed.
                msgerr = "1";

                //generar el pdf de la OC
                return Json(new
                {
                    existe = msgerr,
                    url = Url.Action("genera_report_ordencompra", "OrdenCompras", new
                    {
                        nombre_usuario = usuario_pdf,
                        nombre_empresa = nombre_empresa,
                        direccion_empresa = direccion_empresa,
                        ciudad_empresa = ciudad_empresa,
                        comuna_empresa = comuna_empresa,
                        telefonos_empresa = telefonoempresa,
                        rut_empresa = rut_empresa,
                        giro_empresa = giro_empresa,
                        email_empresa = email_empresa,
                        numero = numero,
                        fecha = fecha,
                        nombre_prov = nombre_prov,
                        rut_prov = rut_prov,
                        direccion_prov = direccion_prov,
                        region_prov = region_prov,
                        comuna_prov = comuna_prov,
                        telefono_prov = telefono_prov,
                        nombreCondicionPago = nombrecondiciondep,
                        nombreCondicionEntrega = nombrecondiciondee,
                        plazo= plazo,
                        subtotal = subtotal,
                        exento = exento,
                        afecto = afecto,
                        iva = iva,
                        total = total,
                        observacion = observacion
                    }),
                }, JsonRequestBehavior.AllowGet);

            }
            catch (Exception m)
            {
                // Error replies use existe "-2" and the message with single quotes removed.
                string msg = m.Message.ToString().Replace("'", "");
                return Json(new { existe = "-2", msg });
            }
            finally
            {
                // finally runs after the JSON result is built, so the connection stays open for
                // all three lookups and is closed on both the success and the error path.
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Second step for a rejected order. It renders a Letter-size PDF with an item table,
        /// passing the page-event object a watermark image path. It returns the PDF inline and
        /// keeps the bytes in Session for EnviaOrdenProveedor. All header data comes from the query
        /// string built by ocRechazadaPDF.
        /// </summary>
        public ActionResult genera_report_ordencompra_rechazada(string nombre_usuario,
                                                                string nombre_empresa,
                                                                string direccion_empresa,
                                                                string ciudad_empresa,
                                                                string comuna_empresa,
                                                                string telefonos_empresa,
                                                                string rut_empresa,
                                                                string giro_empresa,
                                                                string email_empresa,
                                                                string numero,
                                                                string fecha,
                                                                string nombre_prov,
                                                                string rut_prov,
                                                                string direccion_prov,
                                                                string region_prov,
                                                                string comuna_prov,
                                                                string telefono_prov,
                                                                string nombreCondicionPago,
                                                                string nombreCondicionEntrega,
                                                                string plazo,
                                                                int subtotal,
                                                                int exento,
                                                                int afecto,
                                                                int iva,
                                                                int total,
                                                                string observacion)
        {

            // The Upload folder holds the watermark image and receives the error file written on
            // failure.
            string path_srv01 = Server.MapPath("~/Upload/");
            string msgerr = "";
            // paso records the last step reached; the catch writes it next to the error message.
            string paso = "";
            try
            {
                paso = "1";

                paso = "2";
                //encabezado del pdf
                EncabezadoOrdenesModels customerEncabezado = new EncabezadoOrdenesModels();
                // This header model is handed to the page-event object. Every field, totals
                // included, is taken as received, so the totals in the header model are whatever
                // ocRechazadaPDF passed on.
                customerEncabezado.autoriza = nombre_usuario;
                customerEncabezado.nombre_empresa = nombre_empresa;
                customerEncabezado.direccion_empresa = direccion_empresa;
                customerEncabezado.ciudad_empresa = ciudad_empresa;
                customerEncabezado.comuna_empresa = comuna_empresa;
                customerEncabezado.telefonos_empresa = telefonos_empresa;
                customerEncabezado.rut_empresa = rut_empresa;
                customerEncabezado.giro_empresa = giro_empresa;
                customerEncabezado.email_empresa = email_empresa;
                customerEncabezado.numero = numero;
                customerEncabezado.fecha = fecha;
                customerEncabezado.plazo = plazo;
                customerEncabezado.nombre_prov = nombre_prov;
                customerEncabezado.rut_prov = rut_prov;
                customerEncabezado.direccion_prov = direccion_prov;
                customerEncabezado.region_prov = region_prov;
                customerEncabezado.comuna_prov = comuna_prov;
                customerEncabezado.telefono_prov = telefono_prov;
                customerEncabezado.nombrecondiciondep = nombreCondicionPago;
                customerEncabezado.nombrecondiciondee = nombreCondicionEntrega;
                customerEncabezado.subtotal = subtotal;
                customerEncabezado.exento = exento;
                customerEncabezado.afecto = afecto;
                customerEncabezado.iva = iva;
                customerEncabezado.total = total;
                customerEncabezado.observacion = observacion;


                paso = "3";
                DataTable dtItemsOC = new DataTable();

                // Opened here because both the lines query and obtieneLogo need it, and closed
                // again before rendering starts.
                conexion.conectar();
                //recibe la información de los items de la OC
                string devolver = "SELECT codigop,cantidad,";
                devolver += " unidad,detalle,obs,precio,";
                devolver += " descuento1,valor,ex";
                devolver += " FROM ordenesd";
                devolver += " WHERE numero = @numero";

                MySqlDataAdapter adaptardevolver = new MySqlDataAdapter(devolver, conexion.con);
                // numero arrives as a string from the query string and is bound as such.
                adaptardevolver.SelectCommand.Parameters.AddWithValue("@numero", numero);
                adaptardevolver.Fill(dtItemsOC);

                //busca el logo del cliente
                Byte[] logocli = obtieneLogo();
                // Closed before rendering, so the connection is not held while the PDF is built.
                conexion.cerrar();

                paso = "4";

                //invocar el modelo del pdf
                Byte[] bytes = null;
                // A top margin of 280 points and a bottom margin of 150 keep the item table out of
                // those page bands. The approved-order PDF uses a 220-point bottom margin instead.
                int mrg_tp = 280;
                paso = "5";

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    paso = "6";
                    int mrg_bt = 150;
                    paso = "7";
                    // Letter page with 25-point side margins. The using block disposes the
                    // Document after the explicit Close further down.
                    using (Document document = new Document(PageSize.Letter, 25, 25, mrg_tp, mrg_bt))
                    {
                        paso = "8";
                        // The writer is attached before Open so that everything the document
                        // writes goes into memoryStream.
                        PdfWriter writer = PdfWriter.GetInstance(document, memoryStream);
                        int numeroitem = 0;
                        paso = "9";
                        string watermarkPath = Server.MapPath("~/Upload/rechazado.png");
                        // The page event is assigned before Open so it also receives the events of
                        // the first page. It gets the logo bytes, the header model and the
                        // watermark file path.
                        writer.PageEvent = new HeaderFooterOrdenCompraRechazada(logocli, customerEncabezado,watermarkPath);
                        paso = "10";
                        document.Open();
                        paso = "11";
                        // A three-column title table holding one empty cell that spans all
                        // columns; it only adds a blank row above the item table.
                        PdfPTable tablatitulo = new PdfPTable(3);
                        tablatitulo.DefaultCell.Border = 0;
                        tablatitulo.WidthPercentage = 100;
                        tablatitulo.HorizontalAlignment = Element.ALIGN_CENTER;
                        float[] widths02 = new float[] { 20f, 50f, 30f };
                        tablatitulo.SetWidths(widths02);
                        Paragraph titulo = new Paragraph();

                        PdfPCell celda00 = new PdfPCell();
                        titulo = new Paragraph();
                        titulo.Add(new Chunk("", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
                        titulo.Alignment = Element.ALIGN_LEFT;

                        celda00 = new PdfPCell();
                        celda00.Colspan = 3;
                        celda00.Border = 0;
                        celda00.AddElement(titulo);
                        tablatitulo.AddCell(celda00);
                        document.Add(tablatitulo);

                        paso = "12";
                        // Eight columns with relative widths 6, 30, 10, 4, 20, 5, 20 and 5 (total
                        // 100). They hold code, detail, quantity, unit, price, discount, value and
                        // exempt flag.
                        PdfPTable tabla01 = new PdfPTable(8);
                        tabla01.WidthPercentage = 100;
                        tabla01.SpacingBefore = 10f;
                        tabla01.SpacingAfter = 10f;
                        float[] widths0 = new float[] { 6f, 30f, 10f, 4f, 20f, 5f, 20f, 5f };
                        tabla01.SetWidths(widths0);

                        Paragraph texto7 = new Paragraph();
                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Código", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_LEFT;
                        PdfPCell celda70 = new PdfPCell();
                        // Header cells share top and bottom borders, but only the first has a left
                        // border and only the last a right one, so together they form one boxed
                        // row. The negative top padding pulls each label up inside its cell.
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 1f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Detalle", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_LEFT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Cantidad", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Um", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_LEFT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Precio", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);


                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Desc.", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.BorderWidthBottom = 1f;
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Valor", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Ex", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 1f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        paso = "13";
                        //recorre cada item de la OC
                        foreach (DataRow rw01 in dtItemsOC.Rows)
                        {
                            // Each line adds exactly eight cells, one per column in header order.
                            // PdfPTable starts a new row every eight cells, so adding or dropping
                            // a cell would shift every later value into the wrong column.
                            paso = "14";


                            //agregamos la información del item
                            numeroitem++;
                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(rw01["codigop"].ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(rw01["detalle"].ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_LEFT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            // Quantity shows two decimals, using the separators of the server's
                            // current culture.
                            texto7.Add(new Chunk(Convert.ToDouble(rw01["cantidad"]).ToString("N2"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(rw01["unidad"].ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            // The N0 format rounds the price to a whole number for display.
                            texto7.Add(new Chunk(Convert.ToDouble(rw01["precio"]).ToString("N0"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(Convert.ToDouble(rw01["descuento1"]).ToString("N2"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            // The value is converted with Convert.ToInt32 (nearest integer, ties
                            // to even) before N0 formatting. This cell is left-aligned while its
                            // header is right-aligned.
                            texto7.Add(new Chunk(Convert.ToInt32(rw01["valor"]).ToString("N0"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_LEFT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            string indicadorexe = "NO";
                            // Only ex = "1" prints SI; any other value, including empty, prints
                            // NO.
                            if (rw01["ex"].ToString() == "1")
                            {
                                indicadorexe = "SI";
                            }

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(indicadorexe, FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);
                        }
                        paso = "17";
                        //agrega la info de la tabla al pdf
                        document.Add(tabla01);
                        // Closing the document completes the PDF and writes its trailer into
                        // memoryStream.
                        paso = "18";
                        //cierra el pdf
                        document.Close();
                        paso = "19";
                        // ToArray is called after Close; a MemoryStream still returns its contents
                        // once closed.
                        bytes = memoryStream.ToArray();
                    }
                }
                // Stored for EnviaOrdenProveedor, replacing any PDF rendered earlier in the same
                // session.
                Session["ss_ordencompra_pdf"] = bytes;

                paso = "xx";

                // Returned inline with the PDF content type and no download file name.
                return File(bytes, "application/pdf");

            }
            catch (Exception m)
            {
                msgerr = m.Message;
                // The step marker and message overwrite one fixed text file in Upload on every
                // failure. null is then returned, which MVC turns into an empty response.
                System.IO.File.WriteAllText(path_srv01 + "wow_error.txt", paso + ": " + msgerr);
                return null;
            }
        }

        /// <summary>
        /// Renders the approved-order PDF from the query string built by ocPDF. It follows the same
        /// sequence as genera_report_ordencompra_rechazada with two differences: the page-event
        /// object is HeaderFooterOrdenCompra, which gets no watermark path, and the bottom margin
        /// is 220 points instead of 150.
        /// </summary>
        public ActionResult genera_report_ordencompra(string nombre_usuario,
                                                        string nombre_empresa,
                                                        string direccion_empresa,
                                                        string ciudad_empresa,
                                                        string comuna_empresa,
                                                        string telefonos_empresa,
                                                        string rut_empresa,
                                                        string giro_empresa,
                                                        string email_empresa,
                                                        string numero,
                                                        string fecha,
                                                        string nombre_prov,
                                                        string rut_prov,
                                                        string direccion_prov,
                                                        string region_prov,
                                                        string comuna_prov,
                                                        string telefono_prov,
                                                        string nombreCondicionPago,
                                                        string nombreCondicionEntrega,
                                                        string plazo,
                                                        int subtotal,
                                                        int exento,
                                                        int afecto,
                                                        int iva,
                                                        int total,
                                                        string observacion)
        {

            // Here the Upload path is used only for the error file.
            string path_srv01 = Server.MapPath("~/Upload/");
            string msgerr = "";
            string paso = "";
            try
            {
                paso = "1";

                paso = "2";
                //encabezado del pdf
                EncabezadoOrdenesModels customerEncabezado = new EncabezadoOrdenesModels();
                // autoriza gets the user name looked up by ocPDF. The date, condition names, term
                // and totals are the values the client posted to ocPDF.
                customerEncabezado.autoriza = nombre_usuario;
                customerEncabezado.nombre_empresa = nombre_empresa;
                customerEncabezado.direccion_empresa = direccion_empresa;
                customerEncabezado.ciudad_empresa = ciudad_empresa;
                customerEncabezado.comuna_empresa = comuna_empresa;
                customerEncabezado.telefonos_empresa = telefonos_empresa;
                customerEncabezado.rut_empresa = rut_empresa;
                customerEncabezado.giro_empresa = giro_empresa;
                customerEncabezado.email_empresa = email_empresa;
                customerEncabezado.numero = numero;
                customerEncabezado.fecha = fecha;
                customerEncabezado.plazo = plazo;
                customerEncabezado.nombre_prov = nombre_prov;
                customerEncabezado.rut_prov = rut_prov;
                customerEncabezado.direccion_prov = direccion_prov;
                customerEncabezado.region_prov = region_prov;
                customerEncabezado.comuna_prov = comuna_prov;
                customerEncabezado.telefono_prov = telefono_prov;
                customerEncabezado.nombrecondiciondep = nombreCondicionPago;
                customerEncabezado.nombrecondiciondee = nombreCondicionEntrega;
                customerEncabezado.subtotal = subtotal;
                customerEncabezado.exento = exento;
                customerEncabezado.afecto = afecto;
                customerEncabezado.iva = iva;
                customerEncabezado.total = total;
                customerEncabezado.observacion = observacion;


                paso = "3";
                DataTable dtItemsOC = new DataTable();

                // Opened for the lines query and the logo read, then closed before rendering.
                conexion.conectar();
                //recibe la información de los items de la OC
                string devolver = "SELECT codigop,cantidad,";
                devolver += " unidad,detalle,obs,precio,";
                devolver += " descuento1,valor,ex";
                devolver += " FROM ordenesd";
                devolver += " WHERE numero = @numero";

                MySqlDataAdapter adaptardevolver = new MySqlDataAdapter(devolver, conexion.con);
                adaptardevolver.SelectCommand.Parameters.AddWithValue("@numero", numero);
                // Lines come in whatever order MySQL returns them, since the query has no ORDER
                // BY.
                adaptardevolver.Fill(dtItemsOC);

                //busca el logo del cliente
                Byte[] logocli = obtieneLogo();
                conexion.cerrar();

                paso = "4";

                //invocar el modelo del pdf
                Byte[] bytes = null;
                int mrg_tp = 280;
                paso = "5";
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    paso = "6";
                    // Bottom margin of 220 points, larger than the rejected variant's 150.
                    int mrg_bt = 220;
                    paso = "7";
                    using (Document document = new Document(PageSize.Letter, 25, 25, mrg_tp, mrg_bt))
                    {
                        paso = "8";
                        PdfWriter writer = PdfWriter.GetInstance(document, memoryStream);
                        int numeroitem = 0;
                        paso = "9";
                        // Set before Open, as in the rejected variant, and given only the logo and
                        // the header model.
                        writer.PageEvent = new HeaderFooterOrdenCompra(logocli, customerEncabezado);
                        paso = "10";
                        document.Open();
                        paso = "11";
                        // The blank title row gives the same spacing above the item table as in
                        // the rejected PDF.
                        PdfPTable tablatitulo = new PdfPTable(3);
                        tablatitulo.DefaultCell.Border = 0;
                        tablatitulo.WidthPercentage = 100;
                        tablatitulo.HorizontalAlignment = Element.ALIGN_CENTER;
                        float[] widths02 = new float[] { 20f, 50f, 30f };
                        tablatitulo.SetWidths(widths02);
                        Paragraph titulo = new Paragraph();

                        PdfPCell celda00 = new PdfPCell();
                        titulo = new Paragraph();
                        titulo.Add(new Chunk("", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
                        titulo.Alignment = Element.ALIGN_LEFT;

                        celda00 = new PdfPCell();
                        celda00.Colspan = 3;
                        celda00.Border = 0;
                        celda00.AddElement(titulo);
                        tablatitulo.AddCell(celda00);
                        document.Add(tablatitulo);

                        paso = "12";
                        PdfPTable tabla01 = new PdfPTable(8);
                        tabla01.WidthPercentage = 100;
                        tabla01.SpacingBefore = 10f;
                        tabla01.SpacingAfter = 10f;
                        // These widths must stay in step with the eight cells added for the header
                        // and for each line.
                        float[] widths0 = new float[] { 6f, 30f, 10f, 4f, 20f, 5f, 20f, 5f };
                        tabla01.SetWidths(widths0);

                        Paragraph texto7 = new Paragraph();
                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Código", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_LEFT;
                        PdfPCell celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 1f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);



                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Detalle", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_LEFT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Cantidad", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Um", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_LEFT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Precio", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);


                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Desc.", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.BorderWidthBottom = 1f;
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Valor", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 0f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        texto7 = new Paragraph();
                        texto7.Add(new Chunk("Ex", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                        texto7.Alignment = Element.ALIGN_RIGHT;
                        celda70 = new PdfPCell();
                        celda70.BorderWidthBottom = 1f;
                        celda70.BorderWidthLeft = 0f;
                        celda70.PaddingTop = -4f;
                        celda70.BorderWidthTop = 1f;
                        celda70.BorderWidthRight = 1f;
                        celda70.AddElement(texto7);
                        tabla01.AddCell(celda70);

                        paso = "13";
                        //recorre cada item de la OC
                        foreach (DataRow rw01 in dtItemsOC.Rows)
                        {
                            // One row per ordenesd line; an order with no lines gets only the
                            // header row.
                            paso = "14";


                            //agregamos la información del item
                            numeroitem++;
                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(rw01["codigop"].ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(rw01["detalle"].ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_LEFT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            // Formats match the rejected PDF: quantity N2, price N0, discount N2,
                            // value as a rounded integer, and the exempt flag as SI or NO.
                            texto7.Add(new Chunk(Convert.ToDouble(rw01["cantidad"]).ToString("N2"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(rw01["unidad"].ToString(), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(Convert.ToDouble(rw01["precio"]).ToString("N0"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(Convert.ToDouble(rw01["descuento1"]).ToString("N2"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(Convert.ToInt32(rw01["valor"]).ToString("N0"), FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_LEFT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);

                            string indicadorexe = "NO";
                            if (rw01["ex"].ToString() == "1")
                            {
                                indicadorexe = "SI";
                            }

                            texto7 = new Paragraph();
                            texto7.Add(new Chunk(indicadorexe, FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
                            texto7.Alignment = Element.ALIGN_RIGHT;
                            celda70 = new PdfPCell();
                            celda70.Border = 0;
                            celda70.AddElement(texto7);
                            tabla01.AddCell(celda70);
                        }
                        paso = "17";
                        //agrega la info de la tabla al pdf
                        document.Add(tabla01);
                        paso = "18";
                        //cierra el pdf
                        document.Close();
                        paso = "19";
                        // The bytes are copied out after Close, once the PDF is complete.
                        bytes = memoryStream.ToArray();
                    }
                }
                // Uses the same Session slot as the rejected PDF, so EnviaOrdenProveedor attaches
                // whichever report ran last.
                Session["ss_ordencompra_pdf"] = bytes;

                paso = "xx";

                return File(bytes, "application/pdf");

            }
            catch (Exception m)
            {
                msgerr = m.Message;
                // Both report actions write to the same error file, so the latest failure of
                // either one overwrites the earlier record.
                System.IO.File.WriteAllText(path_srv01 + "wow_error.txt", paso + ": " + msgerr);
                return null;
            }
        }
        //generar el pdf de la orden de compra
        [HttpPost]
        public ActionResult ocRechazadaPDF(int numero,
                            string rut_prov,
                            string nombrecondiciondep,
                            string nombrecondiciondee,
                            string plazo,
                            int subtotal,
                            int exento,
                            int afecto,
                            int iva,
                            int total,
                            string observacion)

        {

            // First step for printing a rejected order. It mirrors ocPDF but takes no date from
            // the caller and points the URL at genera_report_ordencompra_rechazada.
            var msgerr = "";



            // Same session teardown and string "-1" reply as ocPDF.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session["ss_UsuarioCodigo"] = String.Empty;
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { existe = "-1" });
            }

            try
            {
                conexion.conectar();

                //obtener el usuario
                DataTable dtNomusu = new DataTable();
                string comandoSQL4 = "SELECT nombre FROM usuarios WHERE (codigo=@codigo)";
                MySqlDataAdapter comando4 = new MySqlDataAdapter(comandoSQL4, conexion.con);
                comando4.SelectCommand.Parameters.Add("@codigo", MySqlDbType.String, 30);
                comando4.SelectCommand.Parameters["@codigo"].Value = Session["ss_UsuarioCodigo"].ToString();
                comando4.Fill(dtNomusu);
                // The printing user's name, looked up by session code; no match throws and replies
                // -2.
                string usuario_pdf = dtNomusu.Rows[0][0].ToString();

                //obtener los datos de la empresa
                DataTable dtDatEmpresa = new DataTable();
                String SQL = "SELECT nombre,direccion,ciudad,comuna,telefonos,rut,giro,email FROM empresa ";
                MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
                adapter.Fill(dtDatEmpresa);
                // First empresa row only, as in ocPDF.
                String nombre_empresa = dtDatEmpresa.Rows[0][0].ToString();
                String direccion_empresa = dtDatEmpresa.Rows[0][1].ToString();
                String ciudad_empresa = dtDatEmpresa.Rows[0][2].ToString();
                String comuna_empresa = dtDatEmpresa.Rows[0][3].ToString();
                String telefonoempresa = dtDatEmpresa.Rows[0][4].ToString();
                String rut_empresa = dtDatEmpresa.Rows[0][5].ToString();
                String giro_empresa = dtDatEmpresa.Rows[0][6].ToString();
                String email_empresa = dtDatEmpresa.Rows[0][7].ToString();


                //obtenemos los datos del proveedor
                String[] datos_proveedor = ObtieneDatosProveedor(rut_prov);
                // The supplier lookup again uses the undotted RUT, before it is reformatted.
                String direccion_prov = datos_proveedor[0];
                String comuna_prov = datos_proveedor[1];
                String region_prov = datos_proveedor[2];
                String telefono_prov = datos_proveedor[3];
                String nombre_prov = datos_proveedor[4];
                // The date printed on a rejected order is today's date in dd-MM-yyyy, not the
                // order's own date.
                string fecha = DateTime.Now.ToString("dd-MM-yyyy");
                //formatear el rut
                rut_empresa = formatearRut(rut_empresa);
                rut_prov = formatearRut(rut_prov);

                // The totals and observation reach the report exactly as the client sent them.
                msgerr = "1";

                //generar el pdf de la OC
                return Json(new
                {
                    existe = msgerr,
                    url = Url.Action("genera_report_ordencompra_rechazada", "OrdenCompras", new
                    {
                        nombre_usuario = usuario_pdf,
                        nombre_empresa = nombre_empresa,
                        direccion_empresa = direccion_empresa,
                        ciudad_empresa = ciudad_empresa,
                        comuna_empresa = comuna_empresa,
                        telefonos_empresa = telefonoempresa,
                        rut_empresa = rut_empresa,
                        giro_empresa = giro_empresa,
                        email_empresa = email_empresa,
                        numero = numero,
                        fecha = fecha,
                        nombre_prov = nombre_prov,
                        rut_prov = rut_prov,
                        direccion_prov = direccion_prov,
                        region_prov = region_prov,
                        comuna_prov = comuna_prov,
                        telefono_prov = telefono_prov,
                        nombreCondicionPago = nombrecondiciondep,
                        nombreCondicionEntrega = nombrecondiciondee,
                        plazo = plazo,
                        subtotal = subtotal,
                        exento = exento,
                        afecto = afecto,
                        iva = iva,
                        total = total,
                        observacion= observacion
                    }),
                }, JsonRequestBehavior.AllowGet);

            }
            catch (Exception m)
            {
                string msg = m.Message.ToString().Replace("'", "");
                return Json(new { existe = "-2", msg });
            }
            finally
            {
                // Closed after the result is built, on success and failure alike.
                conexion.cerrar();
            }
        }


        //obtiene el logo del cliente
        private Byte[] obtieneLogo()
        {

            //leer el logo desde mysql
            String SQL3 = "SELECT logo FROM logos";

            //buscar la ruta del logo improvicada de la empresa
            string path_srv02 = Server.MapPath("~/images/ZenreRex.png");
            // Reads the fallback image from the images folder first. If that file is missing,
            // ReadAllBytes throws before the database is consulted. conexion must already be open.
            Byte[] logocli = System.IO.File.ReadAllBytes(path_srv02);

            //intentar encontrar el logo original en mysql
            using (MySqlCommand cmd3 = new MySqlCommand(SQL3, conexion.con))
            {
                // Only the first row of logos is read, if there is one.
                using (MySqlDataReader dr2 = cmd3.ExecuteReader())
                {
                    if (dr2.Read())
                    {
                        // A stored logo replaces the fallback bytes. The column must hold binary
                        // data, because a NULL value fails the byte[] cast.
                        logocli = (byte[])dr2["logo"];
                    }
                }
            }

            // Returns either the database logo or the file bytes.
            return logocli;
        }
        //formatear rut
        private string formatearRut(string rut)
        {
            // Formats a RUT string as groups of three digits separated by dots, followed by a
            // hyphen and the last character as check digit. cont counts the digits placed since
            // the last dot.
            int cont = 0;
            // Empty input returns an empty string.
            if (rut.Length == 0)
            {
                return "";
            }
            else
            {
                // Existing dots and hyphens are removed first, so dotted, hyphenated and bare
                // forms all give the same result.
                rut = rut.Replace(".", "");
                rut = rut.Replace("-", "");
                string format;
                // The last character is always treated as the check digit.
                format = "-" + rut.Substring(rut.Length - 1);
                // Walks the remaining digits from right to left, prepending each one and inserting
                // a dot after every third. Trace for 123456789: start with -9, then 678 gives
                // .678-9, 345 gives .345.678-9, and 12 gives 12.345.678-9.
                for (int i = rut.Length - 2; i >= 0; i--)
                {
                    format = rut.Substring(i, 1) + format;
                    cont++;
                    // The i != 0 test stops a leading dot, so 1234 gives 123-4 rather than .123-4.
                    if (cont == 3 && i != 0)
                    {
                        format = "." + format;
                        cont = 0;
                    }
                }
                return format;
            }
        }

        public ActionResult partialListadoDetalleEditaOC(string numero)
        {
            // Lists an order's lines for editing. Unlike partialListadoDetalleOC, it also reads
            // referencia and puts numero into each model, which is the pair EliminarOrdenD needs
            // to remove a line.
            List<OrdenesDModels> ListadoDetalleOCModel = new List<OrdenesDModels>();
            DataTable dttablaitemoc = new DataTable();
            conexion.conectar();

            string command = "SELECT codigop,cantidad,";
            command += " unidad,detalle,obs,precio,";
            command += " descuento1,valor,ex,referencia";
            command += " FROM ordenesd";
            command += " WHERE numero = @numero";
            MySqlDataAdapter adapter = new MySqlDataAdapter(command, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@numero", numero);
            adapter.Fill(dttablaitemoc);
            conexion.cerrar();

            foreach (DataRow rw01 in dttablaitemoc.Rows)
            {
                // Amounts and ex are parsed from their text form, so a NULL in any numeric column
                // makes Parse throw.
                ListadoDetalleOCModel.Add(new OrdenesDModels
                {
                    codigo = rw01[0].ToString(),
                    cantidad = double.Parse(rw01[1].ToString()),
                    unidad = rw01[2].ToString(),
                    detalle = rw01[3].ToString(),
                    observacion = rw01[4].ToString(),
                    precio = double.Parse(rw01[5].ToString()),
                    desc1 = double.Parse(rw01[6].ToString()),
                    valor = double.Parse(rw01[7].ToString()),
                    ex = int.Parse(rw01[8].ToString()),
                    referencia = rw01[9].ToString(),
                    numero = numero
                });
            }
            return View(ListadoDetalleOCModel);
        }


        public ActionResult partialListadoDetalleOC(string numero)
        {
            // Read-only list of an order's lines; the models carry neither referencia nor numero.
            List<OrdenesDModels> ListadoDetalleOCModel = new List<OrdenesDModels>();
            DataTable dttablaitemoc = new DataTable();
            conexion.conectar();

            string command = "SELECT codigop,cantidad,";
            command += " unidad,detalle,obs,precio,";
            command += " descuento1,valor,ex";
            command += " FROM ordenesd";
            command += " WHERE numero = @numero";
            MySqlDataAdapter adapter = new MySqlDataAdapter(command, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@numero", numero);
            adapter.Fill(dttablaitemoc);
            conexion.cerrar();

            foreach (DataRow rw01 in dttablaitemoc.Rows)
            {
                ListadoDetalleOCModel.Add(new OrdenesDModels
                {
                    codigo = rw01[0].ToString(),
                    cantidad = double.Parse(rw01[1].ToString()),
                    unidad = rw01[2].ToString(),
                    detalle = rw01[3].ToString(),
                    observacion = rw01[4].ToString(),
                    precio = double.Parse(rw01[5].ToString()),
                    desc1 = double.Parse(rw01[6].ToString()),
                    valor = double.Parse(rw01[7].ToString()),
                    ex = int.Parse(rw01[8].ToString())
                });
            }
            return View(ListadoDetalleOCModel);
        }

        //cargar el listado de las ordenes de compra
        public ActionResult partialListadoVistoBueno()
        {
            // Lists orders still awaiting review (vb = 0 and anulada = 0), with no date or
            // supplier filter. AceptarVBuno and RechazarVBuno each move an order out of this list.
            string command = "";
            List<OrdenesModels> ListadoOrdenesCabConsulta = new List<OrdenesModels>();
            DataTable dttablaOrdencab = new DataTable();
            conexion.conectar();

            command = "SELECT ordenes.numero,DATE_FORMAT(ordenes.fecha ,'%d/%m/%Y') AS fecha,";
            command += " CAST(CONCAT(ordenes.rut, '-', ordenes.dv) AS CHAR(11)) AS rut,ordenes.nombre,ordenes.total,";
            command += " condicionesp.nombre AS condicionpago,condicionese.nombre AS condicionentrega,ordenes.subtotal,ordenes.exento,ordenes.afectoiva,ordenes.iva,ordenes.obs,ordenes.plazo,proveedores.email";
            command += " FROM ordenes";
            command += " LEFT JOIN condicionesp ON condicionesp.referencia=ordenes.condiciondep";
            command += " LEFT JOIN condicionese ON condicionese.referencia=ordenes.condiciondee";
            // The supplier email fills the same email_prov field as in the approved list.
            command += " LEFT JOIN proveedores ON proveedores.rut=ordenes.rut";
            command += " WHERE vb = @vb";
            command += " AND ordenes.anulada = @anulada";

            MySqlDataAdapter adapter = new MySqlDataAdapter(command, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@vb", 0);
            adapter.SelectCommand.Parameters.AddWithValue("@anulada", 0);
            adapter.Fill(dttablaOrdencab);
            conexion.cerrar();

            foreach (DataRow rw01 in dttablaOrdencab.Rows)
            {
                ListadoOrdenesCabConsulta.Add(new OrdenesModels
                {
                    numero = int.Parse(rw01[0].ToString()),
                    fecha = rw01[1].ToString(),
                    rut = rw01[2].ToString(),
                    nombre_proveedor = rw01[3].ToString(),
                    total = double.Parse(rw01[4].ToString()),
                    nombrecondiciondep = rw01[5].ToString(),
                    nombrecondiciondee = rw01[6].ToString(),
                    subtotal = double.Parse(rw01[7].ToString()),
                    exento = double.Parse(rw01[8].ToString()),
                    afecto = double.Parse(rw01[9].ToString()),
                    iva = double.Parse(rw01[10].ToString()),
                    observacion = rw01[11].ToString(),
                    plazo = rw01[12].ToString(),
                    email_prov = rw01[13].ToString()
                });
            }
            return View(ListadoOrdenesCabConsulta);
        }
      
        //pantalla de aprobar ordenes
        public ActionResult AprobarOC()
        {
            // These screen actions check the login marker and, when it is missing, tear down the
            // session and redirect to Home/Login. Otherwise they only return their view.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        //pantalla ver ordenes emitidas
        public ActionResult OrdenesEmitidas()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            // Today's date, given to the view in yyyy-MM-dd, the format the list partials compare
            // against the order date.
            ViewData["fecha"] = DateTime.Now.ToString("yyyy-MM-dd");
            return View();
        }
        //pantalla ver orden rechazadas
        public ActionResult OrdenesRechazadas()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            // Same default date as OrdenesEmitidas.
            ViewData["fecha"] = DateTime.Now.ToString("yyyy-MM-dd");
            return View();
        }

        public ActionResult GenerarOC()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        /// <summary>
        /// Builds the confirmation view shown before an order is saved. It reads the IVA rate and
        /// the supplier's default payment and delivery conditions, then computes tax and total from
        /// the posted subtotal. Everything goes out through ViewData, with the posted lines as the
        /// model.
        /// </summary>
        public ActionResult PrevioConfirmaOrdenesCompra(string fecha,string rutproveedor,string proveedor,string nroorden,double subtotal,List<OrdenesDModels> ordenesd)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                // The -1 reply uses AllowGet because this action also accepts GET.
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            DataTable dt1 = new DataTable();
            conexion.conectar();
            string SQL1 = "SELECT iva FROM parametros";
            MySqlDataAdapter ada1 = new MySqlDataAdapter(SQL1, conexion.con);
            DataTable datos_iva = new DataTable();
            ada1.Fill(datos_iva);


            string condicionp = "0";
            string condicione = "0";

            //obtener la condición de compra del proveedor
            string SQL2 = "SELECT condiciondep,condiciondee FROM proveedores WHERE rut=@rut";
            // Suppliers are matched on the digits before the hyphen.
            string rut = rutproveedor.Split('-')[0];
            using (MySqlCommand cmd = new MySqlCommand(SQL2, conexion.con))
            {
                cmd.Parameters.AddWithValue("@rut", rut);
                using (MySqlDataReader dr = cmd.ExecuteReader())
                {
                    // Only the first matching supplier is used. Without one, both conditions stay
                    // "0".
                    if (dr.Read())
                    {
                        condicionp = dr["condiciondep"].ToString();
                        condicione = dr["condiciondee"].ToString();
                    }
                }
            }
            // Closed before the calculations, which need no database.
            conexion.cerrar();

            // 19 is the fallback when parametros has no row; otherwise the last row's value wins.
            double porc_iva = 19;
            foreach (DataRow rw in datos_iva.Rows)
            {
                porc_iva = double.Parse(rw[0].ToString());
            }
            // Percentage to fraction, so 19 becomes 0.19.
            porc_iva = porc_iva / 100;


            //calcular los montos a mostrar
            double iva = subtotal * porc_iva;
            double val = iva % 1;
            double iva_real = 0;

            if (val < 0.5)
            {
                iva_real = Math.Floor(iva);
            }
            else
            {
                iva_real = Math.Ceiling(iva);
            }
            // The total is subtotal plus tax; exempt amounts are not separated at this step.
            double total_real = subtotal + iva_real;

            // The posted date must be parseable by DateTime.Parse under the server culture; it is
            // shown as dd-MM-yyyy.
            ViewData["fecha"] = DateTime.Parse(fecha).ToString("dd-MM-yyyy");
            ViewData["rutproveedor"] = rutproveedor;
            ViewData["proveedor"] = proveedor;
            ViewData["nroorden"] = nroorden;
            ViewData["condicionp"] = condicionp;
            ViewData["condicione"] = condicione;
            ViewData["subtotal"] = subtotal.ToString("N0");
            ViewData["iva"] = iva_real.ToString("N0");
            // The rate is written with a dot as decimal separator even where the culture uses a
            // comma, so 0,19 becomes 0.19.
            ViewData["porc_iva"] = porc_iva.ToString().Replace(",", ".");
            ViewData["total"] = total_real.ToString("N0");

            // The posted lines go back unchanged as the view's model.
            return View(ordenesd);
           
        }
       
       

        /// <summary>
        /// Returns the next order number, the highest existing numero plus one. It must run inside
        /// the transaction GuardarOrden opens: FOR UPDATE holds a lock on the row read until commit
        /// or rollback, so another save reading that row with FOR UPDATE waits rather than getting
        /// the same number.
        /// </summary>
        private int ObtieneNumeroOrden()
        {
            int numero = 0;
            DataTable dt1 = new DataTable();

            try
            {
                string SQL0 = "";
                // ORDER BY numero DESC LIMIT 1 selects the current maximum.
                SQL0 = "SELECT numero FROM ordenes ORDER BY numero DESC LIMIT 1 FOR UPDATE ";
                MySqlDataAdapter adapter0 = new MySqlDataAdapter(SQL0, conexion.con);
                adapter0.Fill(dt1);

                // With no rows, numero stays 0, so the first order gets 1.
                foreach (DataRow rw02 in dt1.Rows)
                {
                    numero = Convert.ToInt32(rw02[0]);
                }
                numero = numero + 1;

            }
            catch (Exception e)
            {
                string ee = e.Message.ToString();
                numero = -2;
                // The exception is rethrown so that GuardarOrden's catch rolls back the whole
                // save.
                throw;
            }
            return numero;
        }

        /// <summary>
        /// Saves a new order header and its lines in one transaction, under a number taken from
        /// ObtieneNumeroOrden. It replies with existe (1, -2 or -1), the number and any error text.
        /// Tax and totals are stored as posted, not recomputed.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarOrden(string fecha,
                                            string rutproveedor,
                                            string proveedor,
                                            string condiciondep,
                                            string condiciondee,
                                            double subtotal,
                                            string afecto,
                                            string exento,
                                            string iva,
                                            string total,
                                            string obs,
                                            string plazo,
                                            List<OrdenesDModels> ordenesd)
        {

            // numeroneworden keeps the assigned number even when a later step fails, so the number
            // in the reply is meaningful only when existe is 1.
            int existe = 0;
            string msgerr = "";
            int numeroneworden = 0;


            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { existe = -1 });
            }

            try
            {
                conexion.conectar();
                // The transaction is opened with plain SQL on conexion.con. The number lock, the
                // header insert and the line inserts all depend on staying on this connection
                // until commit.
                String SQL99 = "start transaction";
                MySqlCommand cmd99 = new MySqlCommand(SQL99, conexion.con);
                cmd99.ExecuteScalar();


                string[] arraystring = rutproveedor.Split('-');
                // rutproveedor must contain a hyphen: 12345678-9 gives dv 9 and rut 12345678. A
                // value without a hyphen makes the index throw, and the save rolls back with -2.
                string dv = arraystring[1];
                rutproveedor = rutproveedor.Split('-')[0];

                //obtiene el numero de la orden a realizar
                numeroneworden = ObtieneNumeroOrden();

                //obtener la fecha de registro
                string fecreg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The date is normalized once to yyyy-MM-dd; the header and each line then parse
                // it again to the same value.
                fecha = DateTime.Parse(fecha).ToString("yyyy-MM-dd");

                //guardar la cabecera de la orden
                String SQL1 = "INSERT INTO `ordenes` (`numero`,`fecha`,`rut`,`dv`,`nombre`,`condiciondep`,`condiciondee`,`subtotal`,`afectoiva`, `exento`,`iva`,`total`,`anulada`, `cerrada`,`obs`, `fechareg`, `plazo`) VALUES(@numero,@fecha,@rut,@dv,@nombre,@condiciondep,@condiciondee,@subtotal,@afectoiva, @exento,@iva,@total,@anulada, @cerrada,@obs, @fechareg, @plazo);";
                // anulada and cerrada start at 0. vb is not among the inserted columns, so it
                // takes the table's default.
                MySqlCommand cmd1 = new MySqlCommand(SQL1, conexion.con);
                cmd1.Parameters.AddWithValue("@numero", numeroneworden);
                cmd1.Parameters.AddWithValue("@fecha", DateTime.Parse(fecha).ToString("yyyy-MM-dd"));
                cmd1.Parameters.AddWithValue("@rut", rutproveedor);
                cmd1.Parameters.AddWithValue("@dv", dv);
                cmd1.Parameters.AddWithValue("@nombre", proveedor);
                cmd1.Parameters.AddWithValue("@condiciondep", condiciondep);
                cmd1.Parameters.AddWithValue("@condiciondee", condiciondee);
                cmd1.Parameters.AddWithValue("@subtotal", subtotal);
                cmd1.Parameters.AddWithValue("@afectoiva", afecto);
                cmd1.Parameters.AddWithValue("@exento", exento);
                cmd1.Parameters.AddWithValue("@iva", iva);
                cmd1.Parameters.AddWithValue("@total", total);
                cmd1.Parameters.AddWithValue("@anulada", 0);
                cmd1.Parameters.AddWithValue("@cerrada", 0);
                cmd1.Parameters.AddWithValue("@obs", obs);
                // fechareg is the server's current time, kept separate from the order date.
                cmd1.Parameters.AddWithValue("@fechareg", fecreg);
                cmd1.Parameters.AddWithValue("@plazo", plazo);
                cmd1.ExecuteNonQuery();


                //guardar los items de la orden
                int item = 0;
                // Lines get item numbers 1, 2, 3 and so on in posted order, and codigov repeats
                // the product code. A null list makes foreach throw, and the whole save rolls
                // back.
                foreach (OrdenesDModels ordens in ordenesd)
                {
                    item++;
                    String codigo = ordens.codigo;
                    double cantidad = ordens.cantidad;
                    String unidad = ordens.unidad;
                    String detalle = ordens.detalle;
                    String observacion = ordens.observacion;
                    double precio = ordens.precio;
                    double desc1 = ordens.desc1;
                    double valor = ordens.valor;
                    int ex = ordens.ex;

                    String SQL2 = "INSERT INTO `ordenesd`(`numero`,`item`,`codigop`,`fecha`, `cantidad`,`unidad`,`detalle`,`obs`,`precio`,`descuento1`, `valor`,`codigov`,`ex`)VALUES (@numero,@item,@codigop,@fecha, @cantidad,@unidad,@detalle,@obs,@precio,@descuento1,@valor,@codigov,@ex);";
                    MySqlCommand cmd2 = new MySqlCommand(SQL2, conexion.con);
                    cmd2.Parameters.AddWithValue("@numero", numeroneworden);
                    cmd2.Parameters.AddWithValue("@item", item);
                    cmd2.Parameters.AddWithValue("@codigop", codigo);
                    cmd2.Parameters.AddWithValue("@fecha", DateTime.Parse(fecha).ToString("yyyy-MM-dd"));
                    cmd2.Parameters.AddWithValue("@cantidad", cantidad);
                    cmd2.Parameters.AddWithValue("@unidad", unidad);
                    cmd2.Parameters.AddWithValue("@detalle", detalle);
                    cmd2.Parameters.AddWithValue("@obs", observacion);
                    cmd2.Parameters.AddWithValue("@precio", precio);
                    cmd2.Parameters.AddWithValue("@descuento1", desc1);
                    cmd2.Parameters.AddWithValue("@valor", valor);
                    cmd2.Parameters.AddWithValue("@codigov", codigo);
                    cmd2.Parameters.AddWithValue("@ex", ex);
                    cmd2.ExecuteNonQuery();
                }

                //confirma la transaccion de ingreso
                existe = 1;
                // The commit makes the header and all lines visible together.
                String SQL901 = "commit";
                MySqlCommand cmd901 = new MySqlCommand(SQL901, conexion.con);
                cmd901.ExecuteScalar();
            }
            catch (Exception e)
            {
                // The rollback discards the header and any lines already inserted, and releases
                // the lock taken for the number.
                string SQL901 = "rollback";
                MySqlCommand cmd901 = new MySqlCommand(SQL901, conexion.con);
                cmd901.ExecuteScalar();

                msgerr = e.Message.ToString().Replace("'", "");
                existe = -2;
            }
            finally
            {
                conexion.cerrar();
            }

            return Json(new { existe, numeroneworden, msgerr });
        }

        /// <summary>
        /// Computes the next number the same way ObtieneNumeroOrden does, but without a transaction
        /// or lock. The number GuardarOrden later assigns can therefore differ if another order is
        /// saved in between.
        /// </summary>
        public JsonResult GetNumeroOrden()
        {
            int numeroord = 0;
            int existe = 0;
            String SQL = "";
            DataTable dt1 = new DataTable();

            try
            {
                SQL = "";
                SQL = "SELECT numero FROM ordenes  ORDER BY numero DESC LIMIT 1";

                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
                // The statement runs only when Fill is called, which happens after cerrar. A
                // DbDataAdapter opens a closed connection for the duration of Fill and closes it
                // again.
                conexion.cerrar();
                adapter.Fill(dt1);

                foreach (DataRow rw02 in dt1.Rows)
                {
                    numeroord = Convert.ToInt32(rw02[0]);
                }
                numeroord = numeroord + 1;
                existe = 1;
            }
            catch (Exception e)
            {
                string ee = e.Message.ToString();
                // Errors are swallowed; the reply is existe -2 with numeroord 0.
                existe = -2;
            }

            return Json(new
            {
                existe,
                numeroord
            }, JsonRequestBehavior.AllowGet);
        }

        //obtener las ordenes compras para recepcionar pallets 
        public JsonResult GetOrdenesdeCompraPendientes(string rutproveedor, string numerooc)
        {
            // Lists one supplier's approved orders (vb = 1) that still have at least one line with
            // cantidad greater than recibido, optionally limited to one order number. The reply
            // carries only the number and the dd/mm/yyyy date.
            List<OrdenesModels> ListaCabOrdenes = new List<OrdenesModels>();
            DataTable ordenescab = new DataTable();
            String SQL = "";
            // rutproveedor must not be null; only the part before the hyphen is compared.
            rutproveedor = rutproveedor.Split('-')[0];

            try
            {
                SQL = "";
                SQL = "select ";
                SQL += "numero,";
                SQL += " DATE_FORMAT(fecha,'%d/%m/%Y') AS fecha";
                SQL += " FROM ordenes ";
                SQL += " WHERE rut=@rut AND vb=1 ";

                //si viene el número de orden incluirlo en la consulta
                if (numerooc != "")
                {
                    // The number filter is appended only when a number is given. The previous
                    // fragment ends with a space, which keeps this clause separate.
                    SQL += "AND numero=@numerooc";
                }

                //importante el stock
                SQL += " AND numero in (select numero from ordenesd where ordenes.numero=ordenesd.numero AND cantidad-recibido>0 )";


                // The correlated subquery keeps an order while any of its lines is not fully
                // received, so fully received orders drop out. As in GetNumeroOrden, the query
                // runs at Fill, after cerrar.
                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@rut", rutproveedor);
                adapter.SelectCommand.Parameters.AddWithValue("@numerooc", numerooc);
                conexion.cerrar();
                adapter.Fill(ordenescab);

                foreach (DataRow row in ordenescab.Rows)
                {
                    ListaCabOrdenes.Add(new OrdenesModels
                    {
                        numero = Convert.ToInt32(row[0]),
                        fecha = row[1].ToString()
                    });
                }
            }
            catch (Exception e)
            {
                // Any error yields an empty list rather than an error reply.
                string ee = e.Message.ToString();
            }

            return Json(ListaCabOrdenes, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetInsumosOC(string nombre_insumo, string codigo)
        {
            // Searches products by an optional name fragment and an optional exact code, replying
            // with code, name and unit. Errors give an empty list.
            List<ProductosModels> ListaInsumos = new List<ProductosModels>();
            DataTable producto = new DataTable();
            String SQL = "";
            try
            {
                SQL = "";

                // Without a name, only non-pack products (pack = 0) are listed, narrowed to one
                // code when a code is given.
                if (nombre_insumo == "")
                {
                    SQL += "select ";
                    SQL += "productos.codigo,";
                    SQL += "productos.nombre,";
                    SQL += "productos.unidad ";
                    SQL += "FROM productos ";
                    SQL += "WHERE productos.pack=0";
                    if (codigo != "")
                    {
                        SQL += " AND productos.codigo =@codigo";
                    }
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
                    adapter.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                    conexion.cerrar();
                    adapter.Fill(producto);
                }
                else
                {
                    SQL += "select ";
                    SQL += "productos.codigo,";
                    SQL += "productos.nombre,";
                    SQL += "productos.unidad ";
                    SQL += "FROM productos ";
                    // With a name, the fragment is wrapped in % for a contains-match; any % or _
                    // inside the fragment also acts as a LIKE wildcard.
                    SQL += "WHERE productos.nombre LIKE @nombre";
                    if (codigo != "")
                    {
                        // In this branch pack = 0 is applied only together with a code, so a
                        // name-only search also returns pack products.
                        SQL += " AND productos.codigo =@codigo AND pack=0";

                    }
                    conexion.conectar();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(SQL, conexion.con);
                    adapter.SelectCommand.Parameters.AddWithValue("@nombre", "%" + nombre_insumo + "%");
                    adapter.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
                    conexion.cerrar();
                    adapter.Fill(producto);
                }

                foreach (DataRow row in producto.Rows)
                {
                    ListaInsumos.Add(new ProductosModels
                    {
                        codigo = row[0].ToString(),
                        nombre = row[1].ToString(),
                        unidad = row[2].ToString()
                    });
                }
            }
            catch (Exception e)
            {
                string ee = e.Message.ToString();
            }

            // AllowGet lets the caller use GET.
            return Json(ListaInsumos, JsonRequestBehavior.AllowGet);

        }
       

    }



}
