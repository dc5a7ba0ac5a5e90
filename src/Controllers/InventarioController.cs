/*
 * Handles stock counts for a warehouse and the reports built on the libro, librod, stocks and
 * productos tables. Counted quantities are saved as draft rows in inventarios with vb=0 and
 * aplicado=0. Approval sets vb=1, and applying them writes an 'AI' header to libro, one librod
 * line per product, and the new saldo, saldov and ponderado to stocks, then sets each inventarios
 * row to aplicado=1. Other actions fill partial views, render an adjustment PDF with iTextSharp,
 * pass reception data through Session to the Recepciones controller, and export Excel sheets with
 * ClosedXML. All database work shares the conexion field: actions call conectar and cerrar
 * themselves, while Obtener_Numero_Documento, ActualizaFechaInventario and the two Get helpers use
 * conexion.con as they find it, and inside Aplicar_inventario they join its open transaction.
 */
using ClosedXML.Excel;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using NormeRia.Clases;
using NormeRia.Models;

namespace NormeRia.Controllers
{

    /// <summary>
    /// Several actions begin with a session guard. Some check ss_UsuarioCodigo and some check
    /// ss_UsuarioNombre. When the key is missing they return -1 in one of several JSON shapes
    /// instead of doing any work, so client scripts must handle every one of those shapes.
    /// </summary>
    public class InventarioController: Controller
    {
        /// <summary>
        /// There is one connection helper for each controller instance. Every action that opens it
        /// with conectar is expected to call cerrar before returning. The numbering and update
        /// helpers further down never call conectar, so they can only run while an action holds the
        /// connection open.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();
        /// <summary>
        /// Supplies the logo bytes drawn by the PDF page event and the RUT formatting used in the
        /// reception report.
        /// </summary>
        Funciones func = new Funciones();


        /// <summary>
        /// Returns JSON rather than the file itself. The client reads Url and requests
        /// obtiene_pdf_inventario, which builds the PDF. comprobante is always "0" here and ends up
        /// as the numero argument of generapdfInventario.
        /// </summary>
        public ActionResult Mostrar_PDF_Inventario(String registro)
        {
            String mensaje = "";

            // Without ss_UsuarioCodigo the session is emptied and abandoned, forms authentication
            // is signed out, and the ASP.NET_SessionId cookie is overwritten with an empty value.
            // The response then carries the string "-1" so the page can send the user back to
            // login.
            if (Session["ss_UsuarioCodigo"] == null)
            {

                Session["UserName"] = string.Empty;
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new
                {
                    Result = "-1"
                }, JsonRequestBehavior.AllowGet);
            }

            try
            {
                // Result "1" tells the client that Url is present. No database work happens in
                // this action, so the catch only covers building the URL.
                mensaje = "1";


                return Json(new
                {
                    Result = mensaje,
                    Url = Url.Action("obtiene_pdf_inventario", "Inventario", new { registro = registro, comprobante = "0" })
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Apostrophes are removed from the exception text before it is returned with
                // Result "-2".
                string exx = ex.Message.ToString().Replace("'", "");
                return Json(new
                {
                    Result = "-2",
                    message = exx
                }, JsonRequestBehavior.AllowGet);
            }


        }
        /// <summary>
        /// Streams the adjustment PDF for one libro registro. It reads the header row, then the
        /// detail rows, replaces the header total with the sum of the detail values, and hands
        /// everything to generapdfInventario. There is no session check here, because this action
        /// is reached through the URL that Mostrar_PDF_Inventario returns.
        /// </summary>
        public ActionResult obtiene_pdf_inventario(String registro, String comprobante)
        {
            String query = "";

            // The connection stays open across both queries and is closed once, after the detail
            // loop.
            conexion.conectar(); //conectamos a la bd

            query += " SELECT";
            query += " comprobante,";
            // The date is formatted in SQL as year-month-day text, so the value reaches
            // DocumentoMaestro.fecha already as a string.
            query += " DATE_FORMAT(fecha ,'%Y-%m-%d') AS fecha,";
            query += " CONCAT(CAST(rut AS CHAR),'-',dv) AS rut,";
            query += " nombre,";
            query += " subtotal,";
            query += " descuentos,";
            query += " afectoiva,";
            query += " exento,";
            query += " iva,";
            query += " ila,";
            query += " total,";
            query += " obs";
            query += " from libro";
            query += " where registro=@registro";

            DataTable datatableMaestro = new DataTable();

            // registro is sent as a parameter, and the same parameter is reused for the librod
            // query below so that header and lines belong to the same record.
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@registro", registro);
            adapter.Fill(datatableMaestro);



            String inventario = "";
            String fecha = "";
            String rutproveedor = "";
            String nombreproveedor = "";
            String subtotal = "";
            String descuentos = "";
            String afecto = "";
            String exento = "";
            String iva = "";
            String ila = "";
            String total = "";
            String observacion = "";


            // If several libro rows matched, the last one wins. If none matched, every header
            // string stays "", and only total is later refilled from the lines.
            foreach (DataRow row in datatableMaestro.Rows)
            {
                inventario = row["comprobante"].ToString();
                fecha = row["fecha"].ToString();
                rutproveedor = row["rut"].ToString();

                nombreproveedor = row["nombre"].ToString();
                subtotal = row["subtotal"].ToString();
                descuentos = row["descuentos"].ToString();
                afecto = row["afectoiva"].ToString();
                exento = row["exento"].ToString();
                iva = row["iva"].ToString();
                ila = row["ila"].ToString();
                total = row["total"].ToString();
                observacion = row["obs"].ToString();

            }

            // The librod lines become CarritoInventarioModels items. These are the same model type
            // the counting screen posts to Grabar_inventario, so one partial view can show both.
            List<CarritoInventarioModels> detalleRecepcion = new List<CarritoInventarioModels>();

            query = "SELECT ";
            query += "codigo,";
            query += "cantidad,";
            query += "unidad,";
            query += "detalle,";
            query += "precio,";
            query += "valor,";
            query += "obs ";
            query += "from librod where registro=@registro";

            DataTable dataTable = new DataTable();

            MySqlDataAdapter dataadapter = new MySqlDataAdapter(query, conexion.con);
            dataadapter.SelectCommand.Parameters.AddWithValue("@registro", registro);
            dataadapter.Fill(dataTable);

            int suma = 0;

            foreach (DataRow row in dataTable.Rows)
            {

                detalleRecepcion.Add(new CarritoInventarioModels()
                {

                    codigo = row["codigo"].ToString(),
                    cantidad = Convert.ToDouble(row["cantidad"]),
                    precio = Convert.ToDouble(row["precio"]),
                    unidad = row["unidad"].ToString(),
                    valor = Convert.ToInt32(row["valor"]),
                    detalle = row["detalle"].ToString(),
                    obsdet = row["obs"].ToString()
                });

                // Convert.ToInt32 rounds a fractional valor to the nearest integer, sending halves
                // to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4. So suma is the total of
                // those rounded values. For example, lines of 1200 and 3000 give 4200.
                suma = suma + Convert.ToInt32(row["valor"]);

            }

            // The libro total is discarded here. The PDF shows the sum of the detail lines
            // instead.
            total = suma.ToString();

            conexion.cerrar();

            // Of these arguments, generapdfInventario copies only observacion, total, fecha and
            // inventario into the model it passes on.
            byte[] pdf = generapdfInventario(inventario, fecha, rutproveedor, nombreproveedor, subtotal, descuentos, afecto, exento, iva, ila, total, observacion, comprobante, detalleRecepcion);
            return File(pdf, "application/pdf");

        }




        public byte[] generapdfInventario(String inventario, String fecha, string rutproveedor, string nombreproveedor, String subtotal, String descuentos, String afecto, String exento, String iva, String ila, String total, String observacion, String numero, List<CarritoInventarioModels> detalleRecepcion)
        {
            InventarioMaestroModels DocumentoMaestro = new InventarioMaestroModels();


            DocumentoMaestro.obs = observacion;
            DocumentoMaestro.total = Convert.ToDouble(total);
            DocumentoMaestro.fecha = fecha;
            DocumentoMaestro.numero = inventario;


            return itext_anulacion_inventario(DocumentoMaestro, detalleRecepcion);
        }

        /// <summary>
        /// Renders the adjustment PDF into memory and returns its bytes. On any exception it writes
        /// the last reached step and the message to Upload/wow_error.txt and returns null. On
        /// success it also stores the bytes and the document number in Session.
        /// </summary>
        public byte[] itext_anulacion_inventario(InventarioMaestroModels DocumentoMaestro, List<CarritoInventarioModels> carrito)
        {
            String mensajeError = "";
            // Server_Path is used only to place the error file written in the catch block.
            String Server_Path = Server.MapPath("~/Upload/");
            // paso is overwritten at each stage, so the error file shows how far rendering got
            // before the failure. For example, "16: message" means the failure happened while an
            // item row was being added.
            String paso = "";
            try
            {
                paso = "1";


                paso = "2";
                paso = "3";
                paso = "4";

                byte[] buffer = null;
                // The top margin of 140 points and the bottom margin of 170 points are far larger
                // than the 25-point side margins, so the item table starts well below the page top
                // on every page.
                int TopMar = 140;

                paso = "5";

                using (MemoryStream memoryStream = new MemoryStream())
                {


                    paso = "6";
                    var BottomMar = 170;
                    paso = "7";
                    // The logo bytes go to the page event together with DocumentoMaestro. The
                    // table content below does not draw either of them.
                    byte[] Logo = func.obtieneLogo(); //obtenemos LOGO



                    // The page is Letter size with margins given in points: left 25, right 25, top
                    // 140, bottom 170. The using block disposes the document if an exception
                    // escapes.
                    using (iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.Letter, 25, 25, TopMar, BottomMar))
                    {
                        paso = "8";
                        // The writer must be bound to memoryStream and the page event attached
                        // before document.Open. Otherwise the first page would be started without
                        // that handler.
                        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, memoryStream);
                        int campo_tom = 0;
                        paso = "9";
                        writer.PageEvent = new NormeRia.Clases.HeaderFooterInventario(Logo, DocumentoMaestro);

                        paso = "10";
                        document.Open();

                        paso = "11";
                        // This three-column table with relative widths 20/50/30 holds a single
                        // borderless cell spanning all columns and containing an empty chunk. It
                        // only adds a blank band above the item table.
                        iTextSharp.text.pdf.PdfPTable tabecabecera = new iTextSharp.text.pdf.PdfPTable(3);
                        tabecabecera.DefaultCell.Border = 0;
                        tabecabecera.WidthPercentage = 100;
                        tabecabecera.HorizontalAlignment = 1;

                        float[] columnWidths = new float[] { 20, 50, 30 };
                        tabecabecera.SetWidths(columnWidths);

                        iTextSharp.text.Paragraph prTitle = new iTextSharp.text.Paragraph();
                        iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell();


                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_LEFT;

                        cell = new iTextSharp.text.pdf.PdfPCell();
                        cell.Colspan = 3;
                        cell.Border = 0;
                        cell.AddElement(prTitle);

                        tabecabecera.AddCell(cell);
                        document.Add(tabecabecera);

                        paso = "12";
                        paso = "15";


                        // The item table uses six columns with relative widths 10, 45, 13, 10, 7
                        // and 15. The header cells and every row below must be added in the same
                        // order: code, detail, quantity, price, unit, value.
                        iTextSharp.text.pdf.PdfPTable tableCarrito = new iTextSharp.text.pdf.PdfPTable(6);
                        tableCarrito.WidthPercentage = 100;
                        tableCarrito.SpacingBefore = 10f;
                        tableCarrito.SpacingAfter = 10f;

                        float[] columnWidths3 = new float[] { 10, 45, 13, 10, 7, 15 };
                        tableCarrito.SetWidths(columnWidths3);

                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("Código", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_LEFT;

                        // Every header cell gets a top and bottom border. Only the first cell has
                        // a left border and only the last has a right border, so the header row
                        // reads as one boxed band. A PaddingTop of -4 pulls the header text
                        // upward.
                        cell = new iTextSharp.text.pdf.PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 1;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(prTitle);
                        tableCarrito.AddCell(cell);


                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("Detalle", iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                        cell = new iTextSharp.text.pdf.PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(prTitle);
                        tableCarrito.AddCell(cell);

                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("Cantidad", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
                        cell = new iTextSharp.text.pdf.PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(prTitle);
                        tableCarrito.AddCell(cell);

                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("Precio", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
                        cell = new iTextSharp.text.pdf.PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(prTitle);
                        tableCarrito.AddCell(cell);

                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("Um", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                        cell = new iTextSharp.text.pdf.PdfPCell();
                        cell.PaddingTop = -4;
                        cell.BorderWidthBottom = 1;
                        cell.BorderWidthLeft = 0;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 0;
                        cell.AddElement(prTitle);
                        tableCarrito.AddCell(cell);

                        prTitle = new iTextSharp.text.Paragraph();
                        prTitle.Add(new iTextSharp.text.Chunk("Valor", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                        prTitle.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
                        cell = new iTextSharp.text.pdf.PdfPCell(); cell.BorderWidthBottom = 1;

                        cell.BorderWidthLeft = 0;
                        cell.PaddingTop = -4;
                        cell.BorderWidthTop = 1;
                        cell.BorderWidthRight = 1;
                        cell.AddElement(prTitle);
                        tableCarrito.AddCell(cell);


                        // Each cart item adds exactly six borderless cells, one per column. This
                        // keeps the table aligned because PdfPTable wraps to a new row after every
                        // sixth cell.
                        foreach (CarritoInventarioModels row in carrito)
                        {
                            paso = "16";


                            prTitle = new iTextSharp.text.Paragraph();
                            // codigo is centred while detalle and unidad are left-aligned. The
                            // numeric columns are right-aligned so their digits line up.
                            prTitle.Add(new iTextSharp.text.Chunk(row.codigo.ToString(), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                            prTitle.Alignment = iTextSharp.text.Element.ALIGN_CENTER;

                            cell = new iTextSharp.text.pdf.PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(prTitle);
                            tableCarrito.AddCell(cell);

                            prTitle = new iTextSharp.text.Paragraph();
                            prTitle.Add(new iTextSharp.text.Chunk(row.detalle.ToString(), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                            prTitle.Alignment = iTextSharp.text.Element.ALIGN_LEFT;

                            cell = new iTextSharp.text.pdf.PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(prTitle);
                            tableCarrito.AddCell(cell);

                            prTitle = new iTextSharp.text.Paragraph();
                            // The N2 and N0 formats follow the thread's current culture. In an
                            // en-US culture, 1234.5 prints as 1,234.50 with N2, and a valor of
                            // 4200 prints as 4,200 with N0.
                            prTitle.Add(new iTextSharp.text.Chunk(row.cantidad.ToString("N2"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                            prTitle.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;

                            cell = new iTextSharp.text.pdf.PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(prTitle);
                            tableCarrito.AddCell(cell);


                            prTitle = new iTextSharp.text.Paragraph();
                            prTitle.Add(new iTextSharp.text.Chunk(row.precio.ToString("N2"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                            prTitle.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;

                            cell = new iTextSharp.text.pdf.PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(prTitle);
                            tableCarrito.AddCell(cell);

                            prTitle = new iTextSharp.text.Paragraph();
                            prTitle.Add(new iTextSharp.text.Chunk(row.unidad, iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                            prTitle.Alignment = iTextSharp.text.Element.ALIGN_LEFT;

                            cell = new iTextSharp.text.pdf.PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(prTitle);
                            tableCarrito.AddCell(cell);

                            prTitle = new iTextSharp.text.Paragraph();
                            prTitle.Add(new iTextSharp.text.Chunk(row.valor.ToString("N0"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
                            prTitle.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;

                            cell = new iTextSharp.text.pdf.PdfPCell();
                            cell.Border = 0;
                            cell.AddElement(prTitle);
                            tableCarrito.AddCell(cell);

                        }
                        paso = "17";

                        // The table is added once, after all rows exist. iTextSharp splits it
                        // across pages if it is taller than the space between the margins.
                        document.Add(tableCarrito);

                        paso = "18";
                        // Close writes the remaining PDF structure into memoryStream. ToArray must
                        // come after it, or the bytes would be incomplete. MemoryStream.ToArray
                        // still works after the writer has closed the stream.
                        document.Close();


                        paso = "19";
                        buffer = memoryStream.ToArray();
                        // The finished PDF bytes and the document number are kept in Session under
                        // ss_anulacion_ajuste and ss_comprobante_inventario.
                        Session["ss_anulacion_ajuste"] = buffer;
                        Session["ss_comprobante_inventario"] = DocumentoMaestro.numero;
                    }
                }

                paso = "xx";
                return buffer;
            }
            catch (Exception ex)
            {

                mensajeError = ex.Message;
                // WriteAllText replaces the file each time, so only the latest failure is kept.
                // The caller then receives null instead of PDF bytes.
                System.IO.File.WriteAllText(Server_Path + "wow_error.txt", paso + ": " + mensajeError);
                return null;

            }
        }


        /// <summary>
        /// Returns the adjustment view without a session check.
        /// </summary>
        public ActionResult GenerarAjuste()
        {
            return View();
        }

        /// <summary>
        /// Shows the inventory book page. Without ss_UsuarioCodigo it clears the session and
        /// returns JSON with an integer Result of -1 instead of the view.
        /// </summary>
        public ActionResult Libro_de_Inventario()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new
                {
                    Result = -1
                }, JsonRequestBehavior.AllowGet);
            }


            ViewBag.Title = "Libro de Inventario";
            return View();
        }

        /// <summary>
        /// Lists the inventory adjustment headers for one year and month. This guard checks
        /// ss_UsuarioNombre instead of ss_UsuarioCodigo and returns a bare JSON -1.
        /// </summary>
        public ActionResult partialLibro_de_Inventario(string periodo, string mes)
        {
            if (Session["ss_UsuarioNombre"] == null)
            {
                Session["ss_UsuarioNombre"] = string.Empty;
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            try
            {

                List<InventarioMaestroModels> lista = new List<InventarioMaestroModels>();

                conexion.conectar(); //conectamos a la bd

                // The warehouse is fixed to "2" here, whatever warehouse the other actions are
                // given.
                String bodega = "2";

                DataTable datatable = new DataTable();
                String query = "";

                query += " SELECT";
                query += " comprobante,";
                query += " DATE_FORMAT(fecha ,'%d/%m/%Y') AS fecha,";
                query += " CONCAT(CAST(rut AS CHAR),'-',dv) AS rutcliente,";
                query += " nombre,";
                query += " tipodoc,";
                query += " numerodoc,";
                query += " total,";
                // The CAST makes anulado arrive as an integer, so ToString gives digits such as
                // "0" or "1".
                query += " CAST(anulado AS SIGNED) AS anulado,";
                query += " registro ";
                query += " from libro";
                // The filter keeps only 'AI' movements, which is the tipomov Aplicar_inventario
                // writes. Rows are ordered newest comprobante first. periodo and mes are strings
                // that MySQL compares numerically against year(fecha) and month(fecha), so "03"
                // matches month 3.
                query += " where bodega=@bodega and tipomov='AI' and year(fecha)=@periodo and month(fecha)=@mes order by comprobante desc";

                MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
                adapter.SelectCommand.Parameters.AddWithValue("@periodo", periodo);
                adapter.SelectCommand.Parameters.AddWithValue("@mes", mes);

                adapter.Fill(datatable);
                // The rows are already buffered in the DataTable, so the connection is closed
                // before the mapping loop.
                conexion.cerrar();

                foreach (DataRow row in datatable.Rows)
                {
                    lista.Add(new InventarioMaestroModels()
                    {
                        numero = row["comprobante"].ToString(),
                        fecha = row["fecha"].ToString(),
                        rut = row["rutcliente"].ToString(),
                        nombre = row["nombre"].ToString(),
                        tipodoc = row["tipodoc"].ToString(),
                        numerodoc = row["numerodoc"].ToString(),
                        total = Convert.ToDouble(row["total"]),
                        anulado = row["anulado"].ToString(),
                        registro = row["registro"].ToString()
                    });


                }

                // The list is rendered as a partial view on success. Any exception instead returns
                // JSON with Result "-1" and the message.
                return View(lista);
            }
            catch (Exception ex)
            {

                return Json(new
                {
                    Result = "-1",
                    Message = ex.Message.ToString()
                }, JsonRequestBehavior.AllowGet);

            }
        }
        /// <summary>
        /// Lists the librod lines of one adjustment record. It is restricted to warehouse "2" and
        /// tipomov 'AI', and ordered by referencia, highest first.
        /// </summary>
        public ActionResult partialLibro_de_Inventario_Detallado(string registro)
        {
            if (Session["ss_UsuarioNombre"] == null)
            {
                Session["ss_UsuarioNombre"] = string.Empty;
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }

            try
            {

                List<InventarioDetalleModels> lista = new List<InventarioDetalleModels>();

                conexion.conectar(); //conectamos a la bd

                String bodega = "2";

                DataTable datatable = new DataTable();
                String query = "";

                query += " SELECT";
                query += " librod.codigo,";
                query += " librod.unidad,";
                query += " librod.cantidadv,";
                query += " librod.detalle,";
                query += " librod.preciov,";
                query += " librod.descuento1,";
                query += " librod.valorv";
                query += " from librod";
                query += " where librod.bodega=@bodega and librod.tipomov='AI' and librod.registro=@registro order by librod.referencia desc";




                MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
                adapter.SelectCommand.Parameters.AddWithValue("@registro", registro);



                adapter.Fill(datatable);
                conexion.cerrar();

                foreach (DataRow row in datatable.Rows)
                {
                    lista.Add(new InventarioDetalleModels()
                    {
                        codigo = row["codigo"].ToString(),
                        cantidad = Convert.ToDouble(row["cantidadv"]),

                        unidad = row["unidad"].ToString(),
                        detalle = row["detalle"].ToString(),
                        precio = Convert.ToDouble(row["preciov"]),
                        descuento = Convert.ToDouble(row["descuento1"]),
                        valor = Convert.ToDouble(row["valorv"])



                    });


                }

                return View(lista);
            }
            catch (Exception ex)
            {

                return Json(new
                {
                    Result = "-1",
                    Message = ex.Message.ToString()
                }, JsonRequestBehavior.AllowGet);

            }
        }

        /// <summary>
        /// Approves the selected count rows by setting vb=1. This moves them from the vb=0 lists
        /// (partialListadoInventarioAprobar, partialListadoInventario) to the vb=1 list that
        /// Aplicar_inventario applies. Without ss_UsuarioCodigo it returns Result -1 and leaves
        /// every row unchanged.
        /// </summary>
        [HttpPost]
        public ActionResult AprobarAjuste_Seleccionados(String[] registros)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { Result = -1 });
            }
            int sumar = 0;
            String exs = "";

            try
            {
                conexion.conectar(); //conectamos a la bd


                // No transaction is opened here, so each UPDATE stands on its own: if one fails,
                // the updates before it remain. A null registros array throws inside the try and
                // yields Result -1 with the message.
                foreach (String referencia in registros)
                {
                    String query = "UPDATE inventarios SET vb = 1 WHERE referencia =@referencia";
                    MySqlCommand sqlCommand = new MySqlCommand(query, conexion.con);
                    sqlCommand.Parameters.AddWithValue("@referencia", referencia);
                    // ExecuteScalar runs the UPDATE, and its return value is ignored.
                    sqlCommand.ExecuteScalar();

                }




                return Json(new
                {
                    Result = 1
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                exs = ex.Message.ToString().Replace("'", "");
                sumar = -1;
                return Json(new
                {
                    Result = sumar,
                    message = exs
                }, JsonRequestBehavior.AllowGet);

            }
            finally
            {
                // The finally block closes the connection on both the success and the error
                // return.
                conexion.cerrar();
            }
        }

        /// <summary>
        /// Returns the reception book view without a session check.
        /// </summary>
        public ActionResult Libro_de_Recepciones()
        {
            return View();
        }


        /// <summary>
        /// Returns the approval view without a session check.
        /// </summary>
        public ActionResult AprobarAjuste()
        {
            return View();
        }

        /// <summary>
        /// Gathers one reception's header, supplier data and lines, then stores them in Session as
        /// datos_encabezado and datos_carrito. It returns a URL to
        /// Recepciones/genera_report_recepciones, which reads those Session values, so this call
        /// must come first. The only query parameters are registro for libro and librod and the
        /// libro rut for the supplier.
        /// </summary>
        public ActionResult Mostrar_PDF_Recepciones(String registro)
        {

            try
            {
                RecepcionModels DocumentoMaestro = new RecepcionModels();

                String rut = "";
                String telefono_prov = "";
                String nombre_proveedor = "";
                int numero_doc = 0;
                int neto = 0;
                int iva = 0;
                int total = 0;
                String direccion_prov = "";
                String region_prov = "";
                String comuna_prov = "";
                String rutprov = "";
                String email_prov = "";
                String ordendecompra = "";
                String observacion = "";
                String giro_prov = "";
                int subtotal = 0;
                int afecto = 0;
                int exento = 0;


                string queryMaestro = "";
                queryMaestro += " SELECT ";
                queryMaestro += " libro.rut, ";
                queryMaestro += " libro.comprobante,";
                queryMaestro += " libro.ordendecompra,";
                queryMaestro += " libro.subtotal,";
                queryMaestro += " libro.afectoiva,";
                queryMaestro += " libro.exento,";
                queryMaestro += " libro.iva,";
                queryMaestro += " libro.obs,";
                queryMaestro += " libro.total";

                queryMaestro += " FROM libro ";

                queryMaestro += " WHERE registro=@registro";

                conexion.conectar();
                using (MySqlCommand cmdMaestro = new MySqlCommand(queryMaestro, conexion.con))
                {
                    cmdMaestro.Parameters.AddWithValue("@registro", registro);

                    using (MySqlDataReader reader = cmdMaestro.ExecuteReader())
                    {
                        // Only the first libro row is read. If there is none, numero_doc and the
                        // amounts stay 0 and rut stays "", so the supplier query below matches no
                        // row unless a supplier has an empty rut.
                        if (reader.Read())
                        {
                            rut = reader["rut"].ToString();
                            // Convert.ToInt32 throws on NULL amounts. The catch then reports
                            // Result "-2" with the message.
                            numero_doc = Convert.ToInt32(reader["comprobante"]);
                            ordendecompra = reader["ordendecompra"].ToString();
                            subtotal = Convert.ToInt32(reader["subtotal"]);
                            afecto = Convert.ToInt32(reader["afectoiva"]);
                            exento = Convert.ToInt32(reader["exento"]);
                            iva = Convert.ToInt32(reader["iva"]);
                            total = Convert.ToInt32(reader["total"]);
                            observacion = reader["obs"].ToString();

                        }
                    }
                }

                // porc ends up in porc_iva with a percent sign appended, so 19 becomes "19%".
                double porc = 19;

                DataTable datatable = new DataTable();


                foreach (DataRow row in datatable.Rows)
                {
                    porc = double.Parse(row[0].ToString());
                }


                queryMaestro = " SELECT ";
                queryMaestro += " proveedores.telefonos,";
                queryMaestro += " proveedores.nombre, ";
                queryMaestro += " proveedores.direccion,";
                queryMaestro += " proveedores.comuna,";

                // The supplier RUT is rebuilt from its number and check digit, so 12345678 and
                // check digit 9 become "12345678-9". func.formatearRut then formats that string
                // for display.
                queryMaestro += " CAST(CONCAT(proveedores.rut, '-', proveedores.dv) AS CHAR(11)) AS rut,";
                queryMaestro += " proveedores.region,";
                queryMaestro += " proveedores.giro,";
                // The left joins keep the supplier row even when its region or commune id has no
                // match. In that case nregion and ncomuna are NULL and become empty strings.
                queryMaestro += " regions.nombre as nregion,";
                queryMaestro += " communes.nombre as ncomuna,";
                queryMaestro += " proveedores.email";

                queryMaestro += " from proveedores ";
                queryMaestro += " left join regions ON regions.id=proveedores.region";
                queryMaestro += " left join communes ON communes.id=proveedores.comuna";
                // The supplier is found by the libro rut, which is the number without the check
                // digit.
                queryMaestro += " where proveedores.rut=@rut";

                using (MySqlCommand cmdMaestro = new MySqlCommand(queryMaestro, conexion.con))
                {
                    cmdMaestro.Parameters.AddWithValue("@rut", rut);

                    using (MySqlDataReader reader = cmdMaestro.ExecuteReader())
                    {
                        if (reader.Read())
                        {


                            telefono_prov = reader["telefonos"].ToString();
                            region_prov = reader["nregion"].ToString();
                            comuna_prov = reader["ncomuna"].ToString();
                            email_prov = reader["email"].ToString();
                            direccion_prov = reader["direccion"].ToString();
                            giro_prov = reader["giro"].ToString();
                            rutprov = reader["rut"].ToString();
                            nombre_proveedor = reader["nombre"].ToString();
                        }
                    }
                }


                DocumentoMaestro.rut = func.formatearRut(rutprov);
                DocumentoMaestro.nombre_proveedor = nombre_proveedor;
                DocumentoMaestro.numero_doc = numero_doc;

                DocumentoMaestro.giro_prov = giro_prov;
                DocumentoMaestro.direccion_prov = direccion_prov;
                DocumentoMaestro.telefono_prov = telefono_prov;
                DocumentoMaestro.region_prov = region_prov;
                DocumentoMaestro.comuna_prov = comuna_prov;
                DocumentoMaestro.email_prov = email_prov;
                DocumentoMaestro.ordendecompra = ordendecompra;
                // The amounts are stored as preformatted text using the current culture's
                // grouping, so 123456 becomes "123,456" in en-US. Whoever reads this model
                // receives strings, not numbers.
                DocumentoMaestro.subtotal = subtotal.ToString("N0");
                DocumentoMaestro.afecto = afecto.ToString("N0");
                DocumentoMaestro.exento = exento.ToString("N0");
                DocumentoMaestro.iva = iva.ToString("N0");
                DocumentoMaestro.porc_iva = porc.ToString() + "%";
                DocumentoMaestro.total = total.ToString("N0");
                DocumentoMaestro.observacion = observacion;

                List<OrdenesDModels> lista = new List<OrdenesDModels>();


                queryMaestro = " SELECT ";
                queryMaestro += " librod.codigo, ";
                queryMaestro += " librod.item,";
                queryMaestro += " librod.unidad,";
                queryMaestro += " librod.detalle,";
                queryMaestro += " librod.obs,";
                queryMaestro += " librod.cantidad,";
                queryMaestro += " librod.precio,";
                queryMaestro += " librod.descuento1,";
                queryMaestro += " librod.valor";

                queryMaestro += " FROM librod ";

                queryMaestro += " WHERE registro=@registro";


                using (MySqlCommand cmdMaestro = new MySqlCommand(queryMaestro, conexion.con))
                {
                    cmdMaestro.CommandType = CommandType.Text;

                    cmdMaestro.Parameters.AddWithValue("@registro", registro);


                    using (MySqlDataReader reader = cmdMaestro.ExecuteReader())
                    {
                        // Iterar sobre todas las filas en el resultado
                        while (reader.Read())
                        {
                            // Every librod line of the registro becomes an OrdenesDModels entry,
                            // in the order MySQL returns them, since the query has no ORDER BY.
                            lista.Add(new OrdenesDModels()
                            {

                                codigo = reader["codigo"].ToString(),
                                item = reader["item"].ToString(),
                                unidad = reader["unidad"].ToString(),
                                detalle = reader["detalle"].ToString(),
                                observacion = reader["obs"].ToString(),
                                cantidad = Convert.ToDouble(reader["cantidad"]),
                                precio = Convert.ToDouble(reader["precio"]),
                                desc1 = Convert.ToDouble(reader["descuento1"]),
                                valor = Convert.ToDouble(reader["valor"])

                            }
                            );

                        }

                        // The report action reads its data from these two Session keys. A later
                        // call overwrites them, so within one session only the most recent
                        // reception can be printed.
                        Session["datos_encabezado"] = DocumentoMaestro;
                        Session["datos_carrito"] = lista;

                        // The return runs inside the using blocks, and the finally block still
                        // closes the connection afterwards.
                        return Json(new
                        {
                            Result = "1",
                            Url = Url.Action("genera_report_recepciones", "Recepciones")
                        }, JsonRequestBehavior.AllowGet);
                    }

                }
            }
            catch (Exception ex)
            {

                return Json(new
                {
                    Result = "-2",
                    message = ex.Message.ToString().Replace("'", "")
                }, JsonRequestBehavior.AllowGet);

            }
            finally
            {
                conexion.cerrar();
            }

        }


        /// <summary>
        /// Lists the reception headers, tipomov 'R', for one year, month and warehouse, newest
        /// first. The mapping reads the columns by position, so the SELECT list and the assignments
        /// in the loop must stay in the same order. There is no session check.
        /// </summary>
        public ActionResult partialLibro_de_Recepciones(string periodo, string mes, string bodega)
        {

            try
            {

                List<RecepcionesMaestroModels> lista = new List<RecepcionesMaestroModels>();

                DataTable datatable = new DataTable();


                String query = "SELECT comprobante,DATE_FORMAT(fecha ,'%d/%m/%Y') AS fecha, CONCAT(CAST(rut AS CHAR),'-',dv) AS rutcliente, nombre, tipodoc, numerodoc, total, ordendecompra, anulado, registro  from libro where tipomov='R' and year(fecha)=@periodo and month(fecha)=@mes and bodega=@bodega order by comprobante desc";

                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@periodo", periodo);
                adapter.SelectCommand.Parameters.AddWithValue("@mes", mes);
                adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);

                adapter.Fill(datatable);
                conexion.cerrar();

                foreach (DataRow row in datatable.Rows)
                {
                    lista.Add(new RecepcionesMaestroModels()
                    {
                        numero = row[0].ToString(),
                        fecha = row[1].ToString(),
                        rut = row[2].ToString(),
                        nombre = row[3].ToString(),
                        tipodoc = row[4].ToString(),
                        numerodoc = row[5].ToString(),
                        total = Convert.ToDouble(row[6]),
                        odecompra = row[7].ToString(),
                        anulado = row[8].ToString(),
                        registro = row[9].ToString()


                    });


                }
                return View(lista);
            }
            catch (Exception ex)
            {

                return Json(new
                {
                    Result = "-1",
                    Message = ex.Message.ToString()
                }, JsonRequestBehavior.AllowGet);

            }
        }
        /// <summary>
        /// Builds the reception book for one year, month and warehouse as an .xlsx download. The
        /// title and logo go in rows 1–2, column headers in row 3, one row per reception from row 4
        /// on, and a bold TOTAL row after the last one. On failure it writes the message to a file
        /// named wow_error in the same folder and returns null.
        /// </summary>
        public ActionResult Excel_LibrodeRecepciones(string periodo, string mes, string bodega)
        {

            String Server_Path = Server.MapPath("~/Upload/Excel/");
            try
            {
                int tamaño_fuente = 10;
                if (Server_Path.Contains("~"))
                {
                    Server_Path = Server.MapPath(Server_Path);
                }

                // The file name is LibrodeRecepciones-, then mes, a hyphen and periodo, then
                // .xlsx. Path.GetFileName drops anything before the last directory separator, so a
                // mes or periodo containing a slash cannot move the output out of the Excel
                // folder.
                String nombre_excel = "LibrodeRecepciones-" + mes + "-" + periodo + ".xlsx";
                String archivo = Server_Path + System.IO.Path.GetFileName(nombre_excel);

                XLWorkbook wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("Libro");

                // The title goes in column F, the column that holds the supplier names, which is
                // widened to 55.29 further down.
                ws.Cell(1, 6).Value = "LIBRO DE RECEPCIONES " + periodo + "/" + mes;
                ws.Cell(1, 6).Style.Font.FontSize = 14;
                ws.Cell(1, 6).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Cell(1, 6).Style.Font.Bold = true;
                ws.Range("E1:E1").Row(1).Merge();

                var rutaImagen = "~/Upload/logo_fbx.png";

                if (rutaImagen.Contains("~"))
                {
                    rutaImagen = Server.MapPath(rutaImagen);

                }


                // The logo is anchored at A1 and scaled to 65 by 65 pixels. Rows 1 and 2 are then
                // made 45 points tall so the picture has room.
                ws.AddPicture(rutaImagen).MoveTo(ws.Cell("A1")).WithSize(65, 65);

                ws.Rows("1").Height = 45;
                ws.Rows("2").Height = 45;


                // fila is incremented before each write, so the first data row is 4. columnas is
                // one past the last used column: the loops run i from 1 to 11, covering
                // Comprobante through OdeCompra.
                int fila = 3;
                int columnas = 12;

                ws.Style.Font.SetFontName("Arial");
                ws.Cell(3, 1).Value = "Comprobante";
                ws.Cell(3, 2).Value = "Tipo-Doc";
                ws.Cell(3, 3).Value = "Nro-Doc";
                ws.Cell(3, 4).Value = "Fecha";

                ws.Cell(3, 5).Value = "Rut";
                ws.Cell(3, 6).Value = "Nombre del Proveedor";
                ws.Cell(3, 7).Value = "Afecto";
                ws.Cell(3, 8).Value = "Exento";
                ws.Cell(3, 9).Value = "Iva";
                ws.Cell(3, 10).Value = "Total";
                ws.Cell(3, 11).Value = "OdeCompra";


                for (int i = 1; i < columnas; i++)
                {
                    ws.Cell(3, i).Style.Font.FontSize = tamaño_fuente;
                    ws.Cell(3, i).Style.Alignment.WrapText = true;
                    ws.Cell(3, i).Style.Fill.BackgroundColor = XLColor.Orange;



                }

                ws.Rows("3").Height = 33;

                for (int i = 1; i < columnas; i++)
                {
                    ws.Cell(3, i).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    ws.Cell(3, i).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

                    ws.Cell(3, i).Style.Font.Bold = true;
                    ws.Cell(3, i).Style.Font.FontColor = XLColor.Black;
                    ws.Cell(3, i).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

                }

                        ///////////////**********************DETALLES*********************************
                        DataTable datatable = new DataTable();

                        // The rows are ordered by comprobante ascending, the opposite of the
                        // on-screen list, which is descending.
                        String query = " SELECT  comprobante, tipodoc, numerodoc, DATE_FORMAT(fecha ,'%d/%m/%Y') AS fecha, CONCAT(CAST(rut AS CHAR),'-',dv) AS rut, nombre, afectoiva, exento, iva, ila, total, ordendecompra, anulado  from libro where bodega=@bodega and tipomov='R' and year(fecha)=@periodo and month(fecha)=@mes order by comprobante";



                conexion.conectar();

                // The running totals are long because they add many whole-peso amounts.
                // Convert.ToInt64 below rounds any fractional amount before it is summed.
                long tafecto = 0;
                long texento = 0;
                long tiva = 0;
                long ttotal = 0;

                using (MySqlCommand command = new MySqlCommand(query, conexion.con))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@bodega", bodega);
                    command.Parameters.AddWithValue("@periodo", periodo);
                    command.Parameters.AddWithValue("@mes", mes);


                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                String xcomprobante = reader["comprobante"].ToString();
                                String xtipodoc = reader["tipodoc"].ToString();
                                String xnumerodoc = reader["numerodoc"].ToString();
                                String xfecha = reader["fecha"].ToString();
                                String xrut = reader["rut"].ToString();
                                String xnombre = reader["nombre"].ToString();
                                long xafecto = Convert.ToInt64(reader["afectoiva"]);
                                long xexento = Convert.ToInt64(reader["exento"]);
                                long xiva = Convert.ToInt64(reader["iva"]);
                                long xtotal = Convert.ToInt64(reader["total"]);
                                String xordendecompra = reader["ordendecompra"].ToString();

                                fila = fila + 1;

                                ws.Cell(fila, 1).Value = xcomprobante;
                                ws.Cell(fila, 2).Value = xtipodoc;
                                ws.Cell(fila, 3).Value = xnumerodoc;
                                ws.Cell(fila, 4).Value = xfecha;
                                ws.Cell(fila, 5).Value = xrut;
                                ws.Cell(fila, 6).Value = xnombre;
                                ws.Cell(fila, 7).Value = xafecto.ToString();
                                ws.Cell(fila, 8).Value = xexento.ToString();
                                ws.Cell(fila, 9).Value = xiva.ToString();
                                ws.Cell(fila, 10).Value = xtotal.ToString();
                                ws.Cell(fila, 11).Value = xordendecompra;
                                   
                                // Columns 6 through 11 of each data row get the #,##0 format and
                                // right alignment. Column 6 is the supplier name and column 11 the
                                // purchase order.
                                for (int i = 6; i < columnas; i++)
                                {
                                    ws.Cell(fila, i).Style.NumberFormat.Format = "#,##0";
                                    ws.Cell(fila, i).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                }

                                tafecto = tafecto + xafecto;
                                texento = texento + xexento;
                                tiva = tiva + xiva;
                                ttotal = ttotal + xtotal;
                            }

                            // The total row is placed directly under the last data row. With no
                            // receptions, fila is still 3, so TOTAL lands in row 4 with all sums
                            // 0.
                            int filagrantotal = fila + 1;
                            ws.Cell(filagrantotal, 6).Value = "TOTAL";

                            ws.Cell(filagrantotal, 7).Value = tafecto.ToString();
                            ws.Cell(filagrantotal, 8).Value = texento.ToString();
                            ws.Cell(filagrantotal, 9).Value = tiva.ToString();
                            ws.Cell(filagrantotal, 10).Value = ttotal.ToString();

                            ws.Row(filagrantotal).Style.Font.Bold = true;

                            for (int i = 6; i < columnas; i++)
                            {
                                ws.Cell(filagrantotal, i).Style.NumberFormat.Format = "#,##0";
                                ws.Cell(filagrantotal, i).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

                            }
                        }
                    }

                    conexion.cerrar();

                }
                
                // AdjustToContents sizes every column first. The fixed widths and alignments for
                // C, D and F are applied after it, so they override the automatic sizing.
                ws.Columns().AdjustToContents();

                ws.Columns("C").Width = 15.29;
                ws.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                ws.Columns("D").Width = 15.29;
                ws.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                ws.Columns("F").Width = 55.29;
                ws.Columns("F").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                // ClosedXML saves to a file under Upload/Excel. The bytes are read back and the
                // file deleted before the download is returned, so no copy stays on disk. Two
                // requests for the same month, year and warehouse use the same path.
                wb.SaveAs(archivo);

                byte[] bfile = System.IO.File.ReadAllBytes(archivo);
                System.IO.File.Delete(archivo);

                //Regresar archivo Excecl.
                return File(bfile, "application/octet-stream", nombre_excel);
            }
            catch (Exception e)
            {
                string path2 = Server_Path;

                string mensajeError;

                mensajeError = e.Message;
                System.IO.File.WriteAllText(path2 + "wow_error", mensajeError);
                return null;
            }
        }

        /// <summary>
        /// Looks up a product by exact code, for barcode entry on the count screen, together with
        /// its stock in the given warehouse. The left join with COALESCE gives a stock of 0 when
        /// the product has no stocks row for that warehouse. A null code is sent as "".
        /// </summary>
        public ActionResult partialListadoProductoCodigoBarraInventarioFisico(string codigobarra, string bodega)
        {
            List<ProductosModels> lista = new List<ProductosModels>();

            int sumar = 0;


            DataTable datatable = new DataTable();

            String query = "SELECT productos.codigo, productos.nombre, productos.unidad,  productos.precio, COALESCE(stocks.saldo,0) as stock  from productos left join stocks on productos.codigo=stocks.codigo and stocks.bodega=@bodega WHERE productos.codigo =@codigobarra";


            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.SelectCommand.Parameters.AddWithValue("@codigobarra", codigobarra ?? "");
            adapter.Fill(datatable);
            conexion.cerrar();

            foreach (DataRow row in datatable.Rows)
            {
                sumar = sumar + 1;
                lista.Add(new ProductosModels()
                {


                    codigo = row["codigo"].ToString(),
                    nombre = row["nombre"].ToString(),
                    unidad = row["unidad"].ToString(),
                    precio = Convert.ToDouble(row["precio"]),
                    stock = Convert.ToDouble(row["stock"])

                });


            }
            return View(lista);
        }
        /// <summary>
        /// Reserves the next comprobante number for a warehouse and movement type, and returns it.
        /// It starts from the last number stored in correlativos, skips any number already used in
        /// libro, and writes the chosen number back. It uses conexion.con without opening it, and
        /// it expects to run inside the caller's transaction so that the FOR UPDATE lock holds
        /// until commit or rollback.
        /// </summary>
        public int Obtener_Numero_Documento(string tipomov, string bodega)
        {
            DataTable datatable = new DataTable();
            DataTable datatable2 = new DataTable();

            int x = 0;
            int uniquecode;

            // FOR UPDATE locks the correlativos row for the rest of the transaction, so a
            // concurrent caller in the same warehouse and movement type waits here until this
            // transaction finishes.
            string querynumero = "SELECT numerodoc FROM correlativos WHERE bodega = @bodega and tipomov = @tipomov  ORDER BY numerodoc DESC LIMIT 1 FOR UPDATE";
            MySqlDataAdapter adapter1 = new MySqlDataAdapter(querynumero, conexion.con);
            adapter1.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter1.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
            adapter1.Fill(datatable);

            foreach (DataRow row in datatable.Rows)
            {

                x = Convert.ToInt32(row[0].ToString());

            }

            // The first call for a new warehouse and movement type inserts a correlativos row with
            // 0, then reads it back. x becomes 0 + 1 = 1, so the first candidate number checked is
            // 2.
            if (datatable.Rows.Count == 0)
            {
                x = 0;
                string queryinserta = " INSERT correlativos SET bodega=@bodega,tipomov=@tipomov,tipodoc=0,numerodoc=@numerodoc";
                MySqlCommand command = new MySqlCommand(queryinserta, conexion.con);
                command.Parameters.AddWithValue("@bodega", bodega);
                command.Parameters.AddWithValue("@tipomov", tipomov);
                command.Parameters.AddWithValue("@numerodoc", x);
                command.ExecuteNonQuery();

                querynumero = "SELECT numerodoc FROM correlativos WHERE bodega=@bodega and tipomov=@tipomov ORDER BY numerodoc DESC LIMIT 1 FOR UPDATE";
                MySqlDataAdapter adapter2 = new MySqlDataAdapter(querynumero, conexion.con);
                adapter2.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
                adapter2.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
                adapter2.Fill(datatable2);

                foreach (DataRow row in datatable2.Rows)
                {

                    x = Convert.ToInt32(row[0].ToString()) + 1;

                }
            }
            int siexiste = 1;

            // Each pass tests whether x + 1 already exists in libro. If it does, x ends up at that
            // number and the loop tests the next one. For example, with x at 41 and comprobantes
            // 42 and 43 already in libro, x moves to 42, then 43, and the loop stops when 44 is
            // not found.
            while (siexiste == 1)
            {

                querynumero = "SELECT comprobante FROM libro WHERE bodega = @bodega and tipomov = @tipomov and comprobante = @comprobante limit 1";

                DataTable datatable3 = new DataTable();

                MySqlDataAdapter adapter3 = new MySqlDataAdapter(querynumero, conexion.con);
                adapter3.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
                adapter3.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
                adapter3.SelectCommand.Parameters.AddWithValue("@comprobante", x + 1);
                adapter3.Fill(datatable3);

                foreach (DataRow row in datatable3.Rows)
                {

                    x = Convert.ToInt32(row[0].ToString()) - 1;

                }
                siexiste = datatable3.Rows.Count;
                if (siexiste > 0)
                {
                    x = x + 1;

                }

            }

            // The chosen number is x + 1, 44 in the example above. Storing it in correlativos
            // makes it the starting point of the next call.
            uniquecode = x + 1;
            String queryupdate = "UPDATE correlativos SET numerodoc=@numerodoc WHERE bodega=@bodega and tipomov=@tipomov";
            MySqlCommand commandupdate = new MySqlCommand(queryupdate, conexion.con);
            commandupdate.Parameters.AddWithValue("@numerodoc", uniquecode);
            commandupdate.Parameters.AddWithValue("@bodega", bodega);
            commandupdate.Parameters.AddWithValue("@tipomov", tipomov);
            commandupdate.ExecuteNonQuery();

            return (uniquecode);

        }

        /// <summary>
        /// Applies every approved, unapplied count row of a warehouse in one transaction. It
        /// creates one 'AI' libro header, then for each product writes a librod line with the
        /// difference between the counted and the recorded stock, updates or creates the stocks
        /// row, and sets the count row to aplicado=1. The JSON holds "1" on success, "0" when
        /// nothing was pending, or the exception message after a rollback.
        /// </summary>
        public ActionResult Aplicar_inventario(string bodega)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            string mensaje = "0";
            DataTable datatable = new DataTable();
            int existe = 0;

            try
            {
                conexion.conectar();

                String query = "";


                // Only rows with vb=1 and aplicado=0 are picked up, which are exactly the rows
                // approved through AprobarAjuste_Seleccionados and not yet applied. The column
                // positions used in the loop follow this SELECT list: 0 codigo, 1 nombre, 2
                // unidad, 3 cantidad, 4 valor, 5 referencia.
                query = "SELECT productos.codigo, productos.nombre, productos.unidad, inventarios.cantidad,  inventarios.valor,inventarios.referencia,inventarios.precio from inventarios left join productos  on inventarios.codigo=productos.codigo where inventarios.bodega=@bodega and inventarios.aplicado=0 AND inventarios.vb=1";

                DataTable datatable2 = new DataTable();
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
                adapter.Fill(datatable2);

                int item = 0;
                int ordenid = 0;
                double saldoValor = 0;
                double saldoUnidades = 0;
                double saldoNuevo = 0;
                double ponderado = 0;
                double entradas = 0;
                double salidas = 0;

                // The pending rows are already buffered, so the connection is closed. It is
                // reopened only when there is work to do, and no transaction is started for an
                // empty list.
                conexion.cerrar();

                if (datatable2.Rows.Count > 0)
                {
                    conexion.conectar();

                    // The transaction is started with plain SQL on the same connection. The
                    // numbering, inserts, stock updates and ActualizaFechaInventario calls all use
                    // this connection, so one commit or one rollback covers all of them.
                    string iniciar = "start transaction";
                    MySqlCommand cmdinicio = new MySqlCommand(iniciar, conexion.con);
                    cmdinicio.ExecuteScalar();

                    String tipomov = "AI";
                    int numeroComprobante = Obtener_Numero_Documento(tipomov, bodega);

                    // tipodoc is set to the warehouse code and numerodoc repeats the comprobante.
                    // nombre is fixed to "AJUSTE INVENTARIO". The date is the database server's
                    // current date.
                    query = "INSERT libro SET bodega = @bodega, tipomov = @tipomov, comprobante = @comprobante, tipodoc = @bodega, numerodoc = @comprobante, fecha = curdate(), nombre = @nombre";


                    MySqlCommand command = new MySqlCommand(query, conexion.con);
                    command.Parameters.Add(new MySqlParameter("@bodega", (bodega)));
                    command.Parameters.Add(new MySqlParameter("@tipomov", (tipomov)));
                    command.Parameters.Add(new MySqlParameter("@comprobante", (numeroComprobante)));
                    command.Parameters.Add(new MySqlParameter("@nombre", ("AJUSTE INVENTARIO")));
                    command.ExecuteNonQuery();

                    if (command.LastInsertedId != 0)
                    {
                        command.Parameters.Add(new MySqlParameter("registro", command.LastInsertedId));
                    }
                    // ordenid becomes the auto-increment id of the new libro row. Each librod line
                    // stores it as registro, which is the key obtiene_pdf_inventario and
                    // partialLibro_de_Inventario_Detallado use to find the lines again.
                    ordenid = Convert.ToInt32(command.Parameters["@registro"].Value);

                    foreach (DataRow row in datatable2.Rows)
                    {
                        String codigo = row[0].ToString();

                        string queryStockproducto = "SELECT saldo,saldov FROM stocks WHERE bodega=@bodega AND codigo=@codigo";

                        using (MySqlCommand commandStockproducto = new MySqlCommand(queryStockproducto, conexion.con))
                        {
                            commandStockproducto.Parameters.AddWithValue("@bodega", bodega);
                            commandStockproducto.Parameters.AddWithValue("@codigo", codigo);


                            // existe, saldoValor and saldoUnidades are reset on every row. A
                            // product with no stocks row is therefore treated as having 0 units
                            // and 0 value, and is inserted rather than updated below.
                            using (MySqlDataReader readerStockproducto = commandStockproducto.ExecuteReader())
                            {
                                if (readerStockproducto.Read())
                                {
                                    existe = 1;
                                    saldoValor = Convert.ToDouble(readerStockproducto["saldov"]);
                                    saldoUnidades = Convert.ToDouble(readerStockproducto["saldo"]);

                                }
                                else
                                {
                                    existe = 0;
                                    saldoValor = 0;
                                    saldoUnidades = 0;
                                }
                            }
                        }

                        String detalle = row[1].ToString();
                        String unidad = row[2].ToString();
                        // cantidadnueva is the counted quantity and row[4] is the stored value of
                        // that count. referencia identifies the inventarios row that is set to
                        // aplicado at the end of the loop.
                        double cantidadnueva = Convert.ToDouble(row[3]);
                        String valornuevos = row[4].ToString().Replace(",", ".");
                        double valornuevo = Convert.ToDouble(row[4]);

                        String referencia = row[5].ToString().Replace(",", ".");

                        // calculoa is the counted quantity minus the recorded quantity. For
                        // example, 10 units on record and 7 counted give (10 − 7) × −1 = −3, which
                        // is a loss of 3. Counting 12 would give +2.
                        double calculoa = (saldoUnidades - cantidadnueva) * -1;
                        double calculov = 0;
                        double precio = Convert.ToDouble(row["precio"]);
                        double cantidadantts = Math.Round(saldoValor - valornuevo ,0, MidpointRounding.AwayFromZero) * -1;
                        // The price from the count row is rounded to two decimals, with halves
                        // going away from zero, so 1500.455 becomes 1500.46. That rounded price is
                        // both the line price and the multiplier for the value difference.
                        calculov = Math.Round(precio, 2, MidpointRounding.AwayFromZero);
                        // valor is the value of the difference: −3 × 1500.46 = −4501.38 in the
                        // example above.
                        double valor = calculov * calculoa;

                        item = item + 1;
                        // saldoNuevo is the recorded value plus the difference, for example 15000
                        // − 4501.38 = 10498.62. It is written to librod.saldov, and ponderado is
                        // derived from it.
                        saldoNuevo = saldoValor + valor;


                        ponderado = 0;
                        // ponderado is the new value divided by the counted units, for example
                        // 10498.62 / 7 ≈ 1499.80. When the count is 0 the division is skipped and
                        // ponderado stays 0.
                        if (cantidadnueva > 0) { ponderado = saldoNuevo / cantidadnueva; }
                        // The difference goes to entradas when positive, otherwise its magnitude
                        // goes to salidas. A −3 difference gives entradas 0 and salidas 3, and a
                        // zero difference gives 0 for both.
                        if (calculoa > 0)
                        {
                            entradas = calculoa;
                            salidas = 0;
                        }
                        else
                        {
                            entradas = 0;
                            salidas = calculoa * -1;
                        }



                        // Each line stores the difference as cantidad and cantidadv, the rounded
                        // price as precio and preciov, and valor as valor and valorv. saldou is
                        // the counted quantity, which is what the stock ledger view shows as the
                        // balance after this movement.
                        query = "INSERT librod SET bodega = @bodega, registro = @registro, comprobante = @comprobante, item = @item, tipomov = @tipomov, fecha = curdate()" +
                        ",saldou=@saldou, saldov=@saldov,ponderado=@ponderado" +
                        ", codigo = @codigo, cantidad = @cantidad,entradas=@entradas,salidas=@salidas, unidad = @unidad, detalle = @detalle, precio = @precio" +
                        ", descuento1 = 0, descuento2 = 0, descuento3 = 0, valor = @valor, codigov = @codigo, cantidadv = @cantidad" +
                        ", unidadv = @unidad, preciov = @precio, valorv = @valor";


                        MySqlCommand command2 = new MySqlCommand(query, conexion.con);
                        command2.Parameters.AddWithValue("@bodega", bodega);
                        command2.Parameters.AddWithValue("@registro", ordenid);
                        command2.Parameters.AddWithValue("@comprobante", numeroComprobante);
                        command2.Parameters.AddWithValue("@item", item);
                        command2.Parameters.AddWithValue("@tipomov", tipomov);
                        command2.Parameters.AddWithValue("@saldou", cantidadnueva);
                        command2.Parameters.AddWithValue("@saldov", saldoNuevo);
                        command2.Parameters.AddWithValue("@ponderado", ponderado);
                        command2.Parameters.AddWithValue("@codigo", codigo);
                        command2.Parameters.AddWithValue("@cantidad", calculoa);
                        command2.Parameters.AddWithValue("@entradas", entradas);
                        command2.Parameters.AddWithValue("@salidas", salidas);
                        command2.Parameters.AddWithValue("@unidad", unidad);
                        command2.Parameters.AddWithValue("@detalle", detalle);
                        command2.Parameters.AddWithValue("@precio", calculov);
                        command2.Parameters.AddWithValue("@valor", valor);
                        command2.ExecuteNonQuery();




                        // A new stocks row starts with saldo equal to the counted quantity and
                        // saldov equal to valor. Since the recorded quantity was 0, that is the
                        // counted quantity times the rounded price.
                        if (existe == 0)
                        {

                            saldoNuevo = valor;
                            string querystock = " INSERT stocks";

                            querystock = querystock + " SET bodega=@bodega,";
                            querystock = querystock + " saldo=@saldo,";

                            querystock = querystock + " codigo=@codigo,";
                            querystock = querystock + " saldov=@saldov,";
                            querystock = querystock + " ponderado=@ponderado";

                            MySqlCommand commandstock = new MySqlCommand(querystock, conexion.con);
                            commandstock.Parameters.Add(new MySqlParameter("@bodega", (bodega)));
                            // The decimal values go in as strings with any comma turned into a
                            // dot. Under a culture that writes 2,5, MySQL still receives 2.5.
                            commandstock.Parameters.Add(new MySqlParameter("@saldo", cantidadnueva.ToString().Replace(",", ".")));
                            commandstock.Parameters.Add(new MySqlParameter("@codigo", (codigo)));
                            commandstock.Parameters.Add(new MySqlParameter("@saldov", saldoNuevo));
                            commandstock.Parameters.Add(new MySqlParameter("@ponderado", ponderado.ToString().Replace(",", ".")));
                            commandstock.ExecuteNonQuery();


                        }
                        else
                        {
                            // For a decrease, the stock value is reset to the counted quantity
                            // times the price, rounded to a whole number: 7 × 1500.46 = 10503.22
                            // gives 10503. For an increase or no change, it is the recorded value
                            // plus valor. ponderado was already computed above from saldoValor +
                            // valor, so for a decrease it reflects that figure rather than the
                            // rounded one.
                            if (calculoa < 0)
                            {
                                saldoNuevo = Math.Round(cantidadnueva * calculov, MidpointRounding.AwayFromZero);

                            }
                            else
                            {
                                saldoNuevo = saldoValor + valor;
                            }

                            string querystock = " UPDATE stocks";
                            querystock = querystock + " SET ";
                            querystock = querystock + " saldo=@saldo,";
                            querystock = querystock + " saldov=@saldov,ponderado=@ponderado WHERE bodega=@bodega AND codigo=@codigo";

                            MySqlCommand commandstock = new MySqlCommand(querystock, conexion.con);
                            commandstock.Parameters.Add(new MySqlParameter("@saldo", cantidadnueva.ToString().Replace(",", ".")));
                            commandstock.Parameters.Add(new MySqlParameter("@saldov", saldoNuevo));
                            commandstock.Parameters.Add(new MySqlParameter("@bodega", bodega));
                            commandstock.Parameters.Add(new MySqlParameter("@codigo", codigo));
                            commandstock.Parameters.Add(new MySqlParameter("@ponderado", ponderado));
                            commandstock.ExecuteNonQuery();


                        }



                        // Setting aplicado=1 inside the same transaction takes the row out of the
                        // vb=1 list. A rollback restores it, so a failed run can be retried.
                        ActualizaFechaInventario(referencia);

                    }
                    string finalizar = "commit";


                    MySqlCommand cmdfinaliza = new MySqlCommand(finalizar, conexion.con);
                    // Until this commit, the libro header, the librod lines, the stock changes,
                    // the correlativos number and the aplicado flags are visible only to this
                    // connection.
                    cmdfinaliza.ExecuteScalar();
                    mensaje = "1";
                }
            }
            catch (Exception e)
            {

                // Any failure after the transaction starts undoes every change from this call,
                // including the number reserved in correlativos. The exception message is then
                // returned in place of "1".
                String regresa = "rollback";


                MySqlCommand cmdRegresa = new MySqlCommand(regresa, conexion.con);
                cmdRegresa.ExecuteScalar();

                mensaje = e.Message;
            }
            finally
            {
                conexion.cerrar();
            }


            // Json is called without JsonRequestBehavior.AllowGet, so ASP.NET MVC returns this
            // result only to non-GET requests.
            return Json(mensaje);
        }
        /// <summary>
        /// Stamps one inventarios row with the database date and aplicado=1, and always returns 1.
        /// It runs on the caller's open connection, and inside Aplicar_inventario it is part of
        /// that action's transaction.
        /// </summary>
        public int ActualizaFechaInventario(String referencia)
        {
            MySqlCommand command = new MySqlCommand("update inventarios SET fecha = curdate(),aplicado=1 WHERE referencia=@referencia", conexion.con);
            command.Parameters.AddWithValue("@referencia", referencia);
            command.ExecuteScalar();
            return (1);

        }

        /// <summary>
        /// Returns the ponderado of a product in a warehouse, or 0 when there is no stocks row. If
        /// several rows match, the last one read wins.
        /// </summary>
        public double GetPrecioMaterial(string bodega, string codigo)
        {

            double PrecioMaterial = 0;

            DataTable datatablePrecioMaterial = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT ponderado FROM stocks WHERE bodega=@bodega AND codigo=@codigo", conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
            adapter.Fill(datatablePrecioMaterial);

            foreach (DataRow row in datatablePrecioMaterial.Rows)
            {

                PrecioMaterial = Convert.ToDouble(row[0]);

            }

            return PrecioMaterial;


        }

        /// <summary>
        /// Returns the saldo in units of a product in a warehouse, or 0 when there is no stocks row
        /// for that pair.
        /// </summary>
        public double GetCantidadStock(string bodega, string codigo)
        {

            double stock = 0;

            DataTable datatableStock = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT saldo FROM stocks WHERE bodega=@bodega AND codigo=@codigo", conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.Fill(datatableStock);

            foreach (DataRow row in datatableStock.Rows)
            {

                stock = Convert.ToDouble(row[0]);

            }

            return stock;


        }

       /// <summary>
       /// Deletes one count row by referencia, whatever its vb or aplicado state. The JSON holds
       /// "1" on success and "-1" on any database error.
       /// </summary>
       public ActionResult Eliminar_Inventario(string referencia)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            String mensaje = "0";


            try
            {
                string queryproductos = "delete FROM inventarios where referencia=@referencia";



                conexion.conectar();

                MySqlCommand cmdProductos = new MySqlCommand(queryproductos, conexion.con);
                cmdProductos.Parameters.Add(new MySqlParameter("@referencia", (referencia)));
                cmdProductos.ExecuteNonQuery();

                mensaje = "1";


            }
            catch (Exception e)
            {

                String falla = e.Message.ToString();

                mensaje = "-1";
            }
            finally
            {
                conexion.cerrar();
            }


            return Json(mensaje);
                
        }

        /// <summary>
        /// Saves the count screen's cart for a warehouse as a new set of draft rows. Inside one
        /// transaction it first deletes the warehouse's existing drafts, then inserts one row per
        /// cart item. Rows that are already approved (vb=1) or applied are not touched by the
        /// delete. The result is "1", or the exception message after a rollback.
        /// </summary>
        [HttpPost]
        public ActionResult Grabar_inventario(List<CarritoInventarioModels> carrito, String bodega)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            string mensaje = "0";
            DataTable datatable = new DataTable();

            try
            {
                conexion.conectar();

                String query = "";


                string iniciar = "start transaction";
                MySqlCommand cmdinicio = new MySqlCommand(iniciar, conexion.con);
                cmdinicio.ExecuteScalar();

                // Drafts are recognised by fecha '0000-00-00', aplicado 0 and vb 0. The inserts
                // below use the same zero date, so saving twice replaces the earlier draft instead
                // of adding to it.
                query = "DELETE FROM inventarios where fecha ='0000-00-00' AND aplicado=@aplicado AND vb=0 AND bodega=@bodega";
                MySqlCommand cmdver = new MySqlCommand(query, conexion.con);
                cmdver.Parameters.Add(new MySqlParameter("@aplicado", ("0")));
                cmdver.Parameters.Add(new MySqlParameter("@bodega", bodega));
                cmdver.ExecuteNonQuery();

                foreach (CarritoInventarioModels row in carrito)
                {

                    // The posted valor is treated as the unit price, and the stored valor is that
                    // price times the quantity. For example, valor 1200 with cantidad 2.5 stores
                    // precio 1200 and valor 3000.
                    double precioincno = Convert.ToDouble(row.valor);
                    double subtotal = Convert.ToDouble(row.valor) * row.cantidad;

                    query = "INSERT inventarios Set bodega = @bodega,fecha ='0000-00-00',codigo = @codigo,nombre =@nombre,unidad = @unidad,cantidad = @cantidad,precio = @precio,valor = @valor,obs =@obs";
                    MySqlCommand cmd3 = new MySqlCommand(query, conexion.con);
                    cmd3.Parameters.AddWithValue("@bodega", bodega);
                    cmd3.Parameters.AddWithValue("@codigo", row.codigo);
                    // Null detail, unit and observation values are stored as empty strings. A null
                    // codigo is passed through as it is.
                    cmd3.Parameters.AddWithValue("@nombre", row.detalle ?? "");
                    cmd3.Parameters.AddWithValue("@unidad", row.unidad ?? "");
                    cmd3.Parameters.AddWithValue("@cantidad", row.cantidad);
                    cmd3.Parameters.AddWithValue("@precio", precioincno);
                    cmd3.Parameters.AddWithValue("@valor", subtotal);
                    cmd3.Parameters.AddWithValue("@obs", row.obsdet ?? "");
                    cmd3.ExecuteScalar();


                }

                string finalizar = "commit";
                MySqlCommand cmdfinaliza = new MySqlCommand(finalizar, conexion.con);
                cmdfinaliza.ExecuteScalar();
                mensaje = "1";
            }
            catch (Exception e)
            {

                String regresa = "rollback";
                MySqlCommand cmdRegresa = new MySqlCommand(regresa, conexion.con);
                cmdRegresa.ExecuteScalar();

                mensaje = e.Message;
            }
            finally
            {
                conexion.cerrar();
            }

            return Json(mensaje);
        }

        /// <summary>
        /// Lists the products, each with its stock in the given warehouse, for the manual search on
        /// the count screen. An empty material lists every product. Any other text keeps the
        /// products whose nombre contains it, using MySQL instr.
        /// </summary>
        public ActionResult partialListadoProductoInventarioFisico(string material, String bodega)
        {
            List<ProductosModels> lista = new List<ProductosModels>();

            int sumar = 0;


            DataTable datatable = new DataTable();

            // The warehouse condition sits in the ON clause, so products with no stocks row in
            // that warehouse still appear, with a stock of 0 from COALESCE.
            String query = "SELECT productos.codigo,productos.nombre, productos.unidad, productos.precio, COALESCE(stocks.saldo,0) as stock  from productos  left join stocks on productos.codigo=stocks.codigo and stocks.bodega=@bodega";


            if (material != "")
            {
                query = query + " where instr(productos.nombre,@nombre)>0";

            }

            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.SelectCommand.Parameters.AddWithValue("@nombre", material);
            adapter.Fill(datatable);
            conexion.cerrar();

            foreach (DataRow row in datatable.Rows)
            {
                sumar = sumar + 1;
                lista.Add(new ProductosModels()
                {


                    codigo = row["codigo"].ToString(),
                    nombre = row["nombre"].ToString(),
                    unidad = row["unidad"].ToString(),
                    precio = Convert.ToDouble(row["precio"]),
                    stock = Convert.ToDouble(row["stock"])



                });


            }
            return View(lista);
        }

        /// <summary>
        /// Lists the warehouse's approved but unapplied count rows (vb=1, aplicado=0), which is the
        /// same set Aplicar_inventario will post. The left join keeps count rows whose code has no
        /// productos row, with empty name and unit.
        /// </summary>
        public ActionResult partialListadoInventarioAjustar(String bodega)
        {
            List<InventariosModels> lista = new List<InventariosModels>();

            DataTable datatable = new DataTable();

            conexion.conectar();
            DataTable dataTable1 = new DataTable();



            String query = "SELECT  productos.codigo, productos.nombre, productos.unidad,  inventarios.cantidad,  inventarios.valor,inventarios.obs, inventarios.referencia  from inventarios left join productos  on inventarios.codigo=productos.codigo WHERE inventarios.bodega=@bodega and aplicado=0 AND inventarios.vb=1";
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.Fill(dataTable1);
            conexion.cerrar();
            foreach (DataRow row in dataTable1.Rows)
            {

                lista.Add(new InventariosModels()
                {


                    codigo = row["codigo"].ToString(),
                    nombre = row["nombre"].ToString(),
                    unidad = row["unidad"].ToString(),
                    cantidad = Convert.ToDouble(row["cantidad"]),
                    valor = Convert.ToDouble(row["valor"]),
                    observacion = row["obs"].ToString(),
                    referencia = row["referencia"].ToString()


                });


            }

            return View(lista);
        }

        /// <summary>
        /// Lists the warehouse's count rows still waiting for approval (vb=0, aplicado=0),
        /// including their observation and referencia, so they can be sent to
        /// AprobarAjuste_Seleccionados or Eliminar_Inventario.
        /// </summary>
        public ActionResult partialListadoInventarioAprobar(String bodega)
        {
            List<InventariosModels> lista = new List<InventariosModels>();

            DataTable datatable = new DataTable();

            conexion.conectar();
            DataTable dataTable1 = new DataTable();



            String query = "SELECT  productos.codigo, productos.nombre, productos.unidad,  inventarios.cantidad,  inventarios.valor,inventarios.obs, inventarios.referencia  from inventarios left join productos  on inventarios.codigo=productos.codigo WHERE inventarios.bodega=@bodega and inventarios.aplicado=0 AND inventarios.vb=0";
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.Fill(dataTable1);
            conexion.cerrar();
            foreach (DataRow row in dataTable1.Rows)
            {

                lista.Add(new InventariosModels()
                {


                    codigo = row["codigo"].ToString(),
                    nombre = row["nombre"].ToString(),
                    unidad = row["unidad"].ToString(),
                    cantidad = Convert.ToDouble(row["cantidad"]),
                    valor = Convert.ToDouble(row["valor"]),
                    observacion = row["obs"].ToString(),
                    referencia = row["referencia"].ToString()


                });


            }

            return View(lista);
        }


        /// <summary>
        /// Selects the same vb=0, aplicado=0 rows as partialListadoInventarioAprobar but without
        /// the observation column, so observacion stays unset in these models.
        /// </summary>
        public ActionResult partialListadoInventario(String bodega)
        {
            List<InventariosModels> lista = new List<InventariosModels>();
            DataTable datatable = new DataTable();

            conexion.conectar();
            DataTable dataTable1 = new DataTable();


            String query = "SELECT  productos.codigo, productos.nombre, productos.unidad,  inventarios.cantidad,  inventarios.valor, inventarios.referencia  from inventarios left join productos  on inventarios.codigo=productos.codigo WHERE inventarios.bodega=@bodega and aplicado=0 AND inventarios.vb=0";
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.Fill(dataTable1);
            conexion.cerrar();
            foreach (DataRow row in dataTable1.Rows)
            {

                lista.Add(new InventariosModels()
                {


                    codigo = row["codigo"].ToString(),
                    nombre = row["nombre"].ToString(),
                    unidad = row["unidad"].ToString(),
                    cantidad = Convert.ToDouble(row["cantidad"]),
                    valor = Convert.ToDouble(row["valor"]),
                    referencia = row["referencia"].ToString()


                });


            }

            return View(lista);
        }
        /// <summary>
        /// Renders the cart posted by the client without touching the database, which lets the page
        /// refresh its list before anything is saved.
        /// </summary>
        public ActionResult partialListadoCarrito(List<CarritoInventarioModels> carrito)
        {

            return View(carrito);
        }

        /// <summary>
        /// Shows the count entry page. Without ss_UsuarioCodigo it clears the session and returns
        /// JSON with an integer Result of -1 instead of the view.
        /// </summary>
        public ActionResult IngresarCarritoInventarioFisico()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new
                {
                    Result = -1
                }, JsonRequestBehavior.AllowGet);
            }
            return View();
        }

        /// <summary>
        /// Sets the minimum and maximum stock of a product from form fields codigo, stockmin and
        /// stockmax. Commas are turned into dots so values such as 2,5 reach MySQL as 2.5. The JSON
        /// Result is "1" on success or "-2" with the message in REGISTRO. A missing stockmin or
        /// stockmax field makes Replace throw, which also yields "-2".
        /// </summary>
        public ActionResult EditaStockMinMax(System.Web.Mvc.FormCollection form_)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(new { Result = "-1" });
            }


            string mensaje = "";
            string message = "";

            try
            {
                string codigo = form_["codigo"];
                string stockmin = form_["stockmin"].Replace(",", ".");
                string stockmax = form_["stockmax"].Replace(",", ".");
                string query = "";

                // The WHERE clause filters only by codigo, so the same limits are written to that
                // product's stocks row in every warehouse.
                query = "UPDATE stocks SET stockmin = @stockmin,stockmax = @stockmax WHERE codigo =@codigo";

                conexion.conectar();
                MySqlCommand sqlCommand1 = new MySqlCommand(query, conexion.con);
                sqlCommand1.Parameters.AddWithValue("@stockmin", stockmin);
                sqlCommand1.Parameters.AddWithValue("@stockmax", stockmax);
                sqlCommand1.Parameters.AddWithValue("@codigo", codigo);
                sqlCommand1.ExecuteScalar();

                conexion.cerrar();
                mensaje = "1";
            }
            catch (Exception ex)
            {
                message = ex.Message;
                mensaje = "-2";
            }

            return Json(new
            {
                Result = mensaje,
                REGISTRO = message
            });
        }

        /// <summary>
        /// Exports the valued stock balance of one warehouse as an .xlsx download. The title is in
        /// row 2, the headers in row 4 across columns B to F, one row per stocks entry from row 5,
        /// and a TOTAL of the saldov values at the end. On failure it writes the message to
        /// wow_error.txt in the Excel folder and returns null.
        /// </summary>
        public ActionResult Excel_Saldo_de_Existencias(string bodega)
        {
            String Server_Path = Server.MapPath("~/Upload/Excel/");

            String mensajeError = "";
            // The server's current date, formatted day-month-year, appears in both the title and
            // the file name. Exports for different warehouses on the same day therefore share one
            // file path until each is deleted.
            String fecha = DateTime.Now.ToString("dd-MM-yyyy");
            try
            {
                int tamaño_fuente = 10;
                int anulado = 0;
                String query = "";
                if (Server_Path.Contains("~"))
                {
                    Server_Path = Server.MapPath(Server_Path);
                }

                String nombre_excel = "SaldoExistencia_" + fecha + ".xlsx";
                String archivo = Server_Path + nombre_excel;

                XLWorkbook wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("Libro");

                ws.Cell(2, 2).Value = "           Saldo existencia valorizada al " + fecha + " Bodega: " +bodega;
                ws.Cell(2, 2).Style.Font.FontSize = 14;
                ws.Cell(2, 2).Style.Font.Bold = true;

                var rutaImagen = "~/Upload/logo_fbx.png";

                if (rutaImagen.Contains("~"))
                {
                    rutaImagen = Server.MapPath(rutaImagen);

                }


                // Unlike the reception export, this logo is scaled to 90 by 60 pixels.
                var imagen = ws.AddPicture(rutaImagen).MoveTo(ws.Cell("A1")).WithSize(90, 60);

                ws.Rows("1").Height = 45;
                ws.Rows("2").Height = 45;


                // fila starts on the header row, 4, and is incremented before each data row. With
                // columnas at 7, the header loops style columns 2 through 6.
                int fila = 4;
                int columnas = 7;

                ws.Style.Font.SetFontName("Arial");

                ws.Cell(fila, 2).Value = "CODIGO";
                ws.Cell(fila, 3).Value = "NOMBRE DEL PRODUCTO";
                ws.Cell(fila, 4).Value = "STOCK";
                ws.Cell(fila, 5).Value = "UNIDAD";
                ws.Cell(fila, 6).Value = "VALOR";

                ws.Cell(fila, 2).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

                for (int i = 2; i < columnas; i++)
                {
                    ws.Cell(fila, i).Style.Font.FontSize = tamaño_fuente;
                    ws.Cell(fila, i).Style.Alignment.WrapText = true;
                    ws.Cell(fila, i).Style.Fill.BackgroundColor = XLColor.Orange;



                }

                ws.Rows("4").Height = 33;

                for (int i = 2; i < columnas; i++)
                {
                    ws.Cell(4, i).Style.Font.Bold = true;
                    ws.Cell(4, i).Style.Font.FontColor = XLColor.Black;
                    ws.Cell(4, i).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

                }

                ///////////////**********************DETALLES*********************************
                query = "SELECT stocks.codigo,productos.nombre,";
                query = query + " productos.unidad, stocks.saldo,stocks.saldov";
                query = query + " FROM stocks";

                // The left join keeps stocks rows whose code has no productos entry, with empty
                // name and unit.
                query = query + " LEFT JOIN  productos ON productos.codigo=stocks.codigo WHERE stocks.bodega=@bodega";


                double totalv = 0;

                conexion.conectar();

                using (MySqlCommand command = new MySqlCommand(query, conexion.con))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@bodega", bodega);

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Stock and value are written as numbers, not text. That lets the
                            // #,##0.00 and #,##0 formats apply and lets the sheet total them.
                            double saldov = Convert.ToDouble(reader["saldov"]);
                            String nombre = reader["nombre"].ToString();
                            String xcodigo = reader["codigo"].ToString();
                            String unidad = reader["unidad"].ToString();
                            double stock = Convert.ToDouble(reader["saldo"]);
                            totalv = totalv + saldov;


                            fila = fila + 1;
                            ws.Cell(fila, 2).Value = xcodigo;
                            ws.Cell(fila, 3).Value = nombre;
                            ws.Cell(fila, 4).Value = stock;
                            ws.Cell(fila, 4).Style.NumberFormat.Format = "#,##0.00";
                            ws.Cell(fila, 4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

                            ws.Cell(fila, 5).Value = unidad;

                            ws.Cell(fila, 6).Value = saldov;
                            ws.Cell(fila, 6).Style.NumberFormat.Format = "#,##0";
                            ws.Cell(fila, 6).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

                        }
                    }
                }

                conexion.cerrar();

                // The total row goes right after the last data row. It sums saldov, the stored
                // value, rather than the displayed stock units.
                fila = fila + 1;
                ws.Cell(fila, 5).Value = "TOTAL";
                ws.Cell(fila, 6).Value = totalv;
                ws.Cell(fila, 6).Style.NumberFormat.Format = "#,##0";
                ws.Cell(fila, 5).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                ws.Cell(fila, 6).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                ws.Cell(fila,5).Style.Font.Bold = true;
                ws.Cell(fila, 6).Style.Font.Bold = true;



                ws.Columns().AdjustToContents();
                // Columns B and C get fixed widths after AdjustToContents, so the long product
                // names in C get 75.29 whatever their length.
                ws.Columns("B").Width = 15.29;
                ws.Columns("C").Width = 75.29;

                wb.SaveAs(archivo);

                byte[] bfile = System.IO.File.ReadAllBytes(archivo);
                System.IO.File.Delete(archivo);

                //Regresar archivo Excecl.
                return File(bfile, "application/octet-stream", nombre_excel);
            }
            catch (Exception e)
            {
                string path2 = Server_Path;

                mensajeError = e.Message;
                System.IO.File.WriteAllText(path2 + "wow_error.txt", mensajeError);
                return null;
            }
        }


        /// <summary>
        /// Shows the stock balance page. Without ss_UsuarioCodigo it clears the session and returns
        /// JSON with an integer Result of -1 instead of the view.
        /// </summary>
        public ActionResult SaldoExistencia()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new
                {
                    Result = -1
                }, JsonRequestBehavior.AllowGet);
            }
            return View();
        }

        /// <summary>
        /// Lists every librod movement of one product in one warehouse, as a stock ledger. There is
        /// no ORDER BY, so rows come back in whatever order MySQL returns them. detalle is shown as
        /// the model's nombre and saldou as its saldo.
        /// </summary>
        public ActionResult partialListadoCartolaExistencia(string bodega, string codigo)
        {
            List<LibroDModels> lista = new List<LibroDModels>();

            DataTable datatable = new DataTable();

            conexion.conectar();
            String query = "SELECT DATE_FORMAT(fecha,'%d/%m/%Y') AS fecha,";

            query = query + " tipomov, tipodoc,numerodoc,detalle,cantidad,entradas,salidas,saldou";
            query = query + " FROM librod";
            query = query + " WHERE librod.bodega=@bodega AND librod.codigo=@codigo";
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.SelectCommand.Parameters.AddWithValue("@codigo", codigo);
            adapter.Fill(datatable);
            conexion.cerrar();

            foreach (DataRow row in datatable.Rows)
            {

                lista.Add(new LibroDModels()
                {
                    fecha = row[0].ToString(),
                    tipomov = row[1].ToString(),
                    tipodoc = row[2].ToString(),
                    nrodoc = row[3].ToString(),
                    nombre = row[4].ToString(),
                    cantidad = Convert.ToDouble(row[5]),
                    entradas = Convert.ToDouble(row[6]),
                    salidas = Convert.ToDouble(row[7]),
                    saldo = Convert.ToDouble(row[8])

                });


            }
            return View(lista);
        }
        /// <summary>
        /// Lists the stock of every product in a warehouse with its limits, weighted price and
        /// value. The optional flags narrow the list to products below stockmin or above stockmax.
        /// </summary>
        public ActionResult partialListadoSaldoExistencia(string bodega, string bajostockmin, string sobrestockmax)
        {
            List<SaldosModels> lista = new List<SaldosModels>();

            DataTable datatable = new DataTable();

            conexion.conectar();
            String query = "SELECT stocks.codigo,productos.nombre,";

            query = query + " productos.unidad, stocks.saldo, stocks.stockmin, stocks.stockmax,stocks.ponderado,stocks.saldov";
            query = query + " FROM stocks";
            query = query + " LEFT JOIN  productos ON productos.codigo=stocks.codigo WHERE stocks.bodega=@bodega";

            // Each flag equal to "1" appends an AND condition. With both set, a row must be below
            // its minimum and above its maximum at once, which only happens when its stockmin is
            // greater than its stockmax.
            if (bajostockmin == "1")
            {
                query = query + " AND stocks.saldo<stocks.stockmin";
            }

            if (sobrestockmax == "1")
            {
                query = query + " AND stocks.saldo>stocks.stockmax";
            }
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
            adapter.Fill(datatable);
            conexion.cerrar();

            foreach (DataRow row in datatable.Rows)
            {

                lista.Add(new SaldosModels()
                {
                    codigo = row[0].ToString(),
                    nombre = row[1].ToString(),
                    unidad = row[2].ToString(),
                    stock = Convert.ToDouble(row[3]),
                    stockmin = Convert.ToDouble(row[4]),
                    stockmax = Convert.ToDouble(row[5]),
                    ponderado = Convert.ToDouble(row[6]),
                    saldov = Convert.ToDouble(row[7])

                });


            }
            return View(lista);
        }


    }
}
