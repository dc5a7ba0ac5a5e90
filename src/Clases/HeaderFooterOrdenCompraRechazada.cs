/*
 * Draws a fixed letterhead, a supplier block, a semi-transparent watermark and a totals footer
 * onto every page of a purchase-order PDF. The class is an iText page-event handler, so iText
 * calls OnEndPage once per finished page after it is registered on the writer. All data comes from
 * the EncabezadoOrdenesModels given to the constructor, so every page repeats the same header and
 * totals. Nothing is added to the document flow: the watermark goes on the under-content layer and
 * three tables are written with WriteSelectedRows at fixed coordinates. Those tables land in the
 * top and bottom margin areas, so the document margins are what keep body content from overlapping
 * them.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Resources;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using NormeRia.Models;
using System.Drawing;
using System.Drawing.Imaging;
using iTextSharp.text.pdf;
using iTextSharp.text;
using MySql.Data.MySqlClient;

namespace NormeRia.Clases
{
    /// <summary>
    /// Holds three constructor inputs that never change afterwards, so one instance serves every
    /// page of a document; all layout work happens in OnEndPage.
    /// </summary>
    public class HeaderFooterOrdenCompraRechazada : PdfPageEventHelper
    {
        /// <summary>
        /// Passed to Image.GetInstance(string) on every page, so it must name an image iText can
        /// open each time a page ends.
        /// </summary>
        private string PathImageMW;
        /// <summary>
        /// Raw logo bytes, decoded again on every page by Image.GetInstance(byte[]); they must be
        /// in an image format iText recognises.
        /// </summary>
        private byte[] byt;
        /// <summary>
        /// The default instance is replaced by the constructor. OnEndPage reads fecha through
        /// DateTime.Parse and formats subtotal, afecto, exento, iva and total with "N0".
        /// </summary>
        private EncabezadoOrdenesModels Encabezado = new EncabezadoOrdenesModels();
        /// <summary>
        /// Used only to turn the order's month number into a month name for the city-and-date line.
        /// </summary>
        private Funciones funciones = new Funciones();
        /// <summary>
        /// Only stores references; nothing is checked or decoded here, so a bad logo, image path or
        /// date shows up only when the first page ends.
        /// </summary>
        public HeaderFooterOrdenCompraRechazada(byte[] imagenlogo, EncabezadoOrdenesModels encab, string marcaImagen)
        {
            PathImageMW = marcaImagen;
            byt = imagenlogo;
            Encabezado = encab;
        }
        /// <summary>
        /// Rebuilds everything from scratch on each call: the watermark first, then the letterhead,
        /// the supplier block and the footer. Each table is written as soon as it is complete, and
        /// the variables cell, titulo_empresa, table and relativeWidths are reused between
        /// sections.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            // DirectContentUnder is painted beneath the page's normal content, so the watermark
            // stays behind the body text and the tables.
            PdfContentByte underContent = writer.DirectContentUnder;
            iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(PathImageMW);
            // The vertical coordinate: half the page height less half the image height.
            // Example: on a 595 x 842 page with a 200 x 100 image, y = 421 - 50 = 371.
            float y = (writer.PageSize.Top / 2) - (img.Height / 2);
            // The horizontal coordinate: half the page width less half the image width. With the
            // same numbers, x = 297.5 - 100 = 197.5, and the image lands at (327.5, 371).
            float x = (writer.PageSize.Right / 2) - (img.Width / 2);
            // The 130-point shift moves the picture right of centre. SetAbsolutePosition takes the
            // image's lower-left corner.
            img.SetAbsolutePosition(x + 130, y);
            PdfGState graphicsState = new PdfGState();
            // A 0.72 fill alpha draws the image at 72% opacity, letting text printed over it
            // remain legible.
            graphicsState.FillOpacity = ((float)0.72);
            // The state must be set before AddImage so the image picks it up. It is applied only
            // to the under layer, not to DirectContent, where the tables are drawn.
            underContent.SetGState(graphicsState);
            underContent.AddImage(img);
            iTextSharp.text.Image jpeg = iTextSharp.text.Image.GetInstance(byt);
            // Forces the logo to 80 x 50 points whatever its proportions, so a logo with a
            // different aspect ratio is stretched.
            jpeg.ScaleAbsolute(80f, 50f);
            // Letterhead row, with columns in 20:50:30 proportion: logo, issuer details, then a
            // nested box with the order number and the city and date.
            PdfPTable table = new PdfPTable(3);
            // DefaultCell settings apply only to content added without an explicit PdfPCell, here
            // the nested secondTable at the end, which therefore gets no frame.
            table.DefaultCell.Border = 0;
            table.WidthPercentage = 100;
            table.HorizontalAlignment = 1;
            var relativeWidths = new[] { 20f, 50f, 30f };
            table.SetWidths(relativeWidths);
            // WriteSelectedRows lays out by TotalWidth, and TotalHeight is only known once it is
            // set. Example: a 595-point page with 36-point margins gives 523 points, split into
            // columns of 104.6, 261.5 and 156.9.
            table.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            Paragraph p = new Paragraph();
            PdfPCell cell = new PdfPCell();
            cell.AddElement(jpeg);
            cell.Border = 0;
            table.AddCell(cell);

            string rut_empresa = Encabezado.rut_empresa;

            string nombre_empresa = Encabezado.nombre_empresa;
            string giro_empresa = Encabezado.giro_empresa;
            string direccion_empresa = Encabezado.direccion_empresa;
            string ciudad_empresa = Encabezado.ciudad_empresa;
            string telefonos_empresa = Encabezado.telefonos_empresa;
            string comuna_empresa = Encabezado.comuna_empresa;
            string email_empresa = Encabezado.email_empresa;

            // fecha is parsed three times with the current culture's rules; a value that does not
            // parse throws and stops the page from being finished. MonthName receives the month
            // number 1 to 12, and its result is upper-cased.
            string month = funciones.MonthName(DateTime.Parse(Encabezado.fecha).Month).ToUpper();
            string day = DateTime.Parse(Encabezado.fecha).Day.ToString();
            // Produces "CITY, day MONTH year" with the day unpadded. ciudad_empresa must not be
            // null, because ToUpper is called on it.
            string ciudad_fecha = ciudad_empresa.ToUpper() + ", " + day + " " + month + " " + DateTime.Parse(Encabezado.fecha).Year.ToString();
            // An empty paragraph that the same instance reuses as a separator between the issuer
            // lines in id_paragraph.
            Paragraph titulo_empresa_end = new Paragraph();
            titulo_empresa_end.Add(new Chunk(""));
            titulo_empresa_end.Alignment = Element.ALIGN_CENTER;
            Paragraph titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(nombre_empresa, iTextSharp.text.FontFactory.GetFont("Arial", 14, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_CENTER;
            Paragraph giroempresa = new Paragraph();
            giroempresa.Add(new Chunk("\nGIRO: " + giro_empresa, iTextSharp.text.FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            // Leading of 1 x font size, that is 6 points for this 6-point text.
            giroempresa.SetLeading(0, 1f);
            giroempresa.Alignment = Element.ALIGN_CENTER;
            Paragraph casamatriz = new Paragraph();
            casamatriz.Add(new Chunk("CASA MATRIZ: " + direccion_empresa, iTextSharp.text.FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            casamatriz.Alignment = Element.ALIGN_CENTER;
            Paragraph email = new Paragraph();
            email.Add(new Chunk("EMAIL: " + email_empresa, iTextSharp.text.FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            email.Alignment = Element.ALIGN_CENTER;
            // A fixed 15-point leading, more space than the surrounding 6-point lines get.
            email.Leading = 15;
            Paragraph fono = new Paragraph();
            fono.Add(new Chunk("FONO: " + telefonos_empresa, iTextSharp.text.FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            fono.Alignment = Element.ALIGN_CENTER;
            // Stacks the company name, giro, head office, email and phone in that order, with the
            // empty separator between each pair.
            Paragraph id_paragraph = new Paragraph();
            id_paragraph.SetLeading(0f, 10.9f);
            id_paragraph.Add(titulo_empresa);
            id_paragraph.Add(titulo_empresa_end);
            id_paragraph.Add(giroempresa);
            id_paragraph.Add(titulo_empresa_end);
            id_paragraph.Add(casamatriz);
            id_paragraph.Add(titulo_empresa_end);
            id_paragraph.Add(email);
            id_paragraph.Add(titulo_empresa_end);
            id_paragraph.Add(fono);
            cell = new PdfPCell();
            cell.AddElement(id_paragraph);
            cell.Border = 0;
            table.AddCell(cell);

            // A one-column table that becomes the third letterhead column; it holds the framed RUT
            // and order-number box above the city-and-date line.
            PdfPTable secondTable = new PdfPTable(1);
            secondTable.WidthPercentage = 100;
            secondTable.HorizontalAlignment = 1;
            secondTable.DefaultCell.Border = 0;
            var relativeWidths2 = new[] { 100f };
            secondTable.SetWidths(relativeWidths2);

            Paragraph rut = new Paragraph();
            rut.Add(new Chunk("RUT: " + rut_empresa, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            rut.Alignment = Element.ALIGN_CENTER;

            Paragraph ordendecompra = new Paragraph();
            ordendecompra.Add(new Chunk("ORDEN DE COMPRA", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            ordendecompra.Alignment = Element.ALIGN_CENTER;

            Paragraph numero = new Paragraph();
            numero.Add(new Chunk("N°: " + Encabezado.numero, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            numero.Alignment = Element.ALIGN_CENTER;
            Paragraph rut_ordencompra_numero_parrafo = new Paragraph();
            // Leading of 5.9 x font size for the three 9-point lines of the framed box.
            rut_ordencompra_numero_parrafo.SetLeading(0f, 5.9f);
            rut_ordencompra_numero_parrafo.Add(rut);
            rut_ordencompra_numero_parrafo.Add(ordendecompra);
            rut_ordencompra_numero_parrafo.Add(numero);
            cell = new PdfPCell();
            cell.AddElement(rut_ordencompra_numero_parrafo);
            cell.PaddingTop = 10f;
            cell.PaddingBottom = 20f;
            // A 2-point frame on all four sides. The top and bottom padding keep the three lines
            // from touching it.
            cell.BorderWidth = 2;
            secondTable.AddCell(cell);

            // The titulo_empresa variable is reused here for the city-and-date line, which sits
            // borderless under the frame.
            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(ciudad_fecha, iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_CENTER;
            cell = new PdfPCell();
            cell.AddElement(titulo_empresa);
            cell.Border = 0;
            secondTable.AddCell(cell);

            table.AddCell(secondTable);
            // TotalHeight is valid here because TotalWidth was set. Adding it to 155 makes the
            // letterhead grow upward from a fixed bottom edge.
            float whereIStop = table.TotalHeight + 155;

            // Row 0 to -1 means all rows, and the y value is the table's top edge. Example: a
            // 300-point top margin on an 842-point page gives GetTop = 542, and an 80-point-tall
            // table gets y = 777, so its bottom sits at 697, 155 points above the margin line
            // whatever the height.
            table.WriteSelectedRows(0, -1, document.LeftMargin,
                writer.PageSize.GetTop(document.TopMargin) + whereIStop,
                writer.DirectContent);

            // Supplier and terms block with columns in 19:56:25 proportion; like the letterhead,
            // it needs its own TotalWidth before being written.
            table = new PdfPTable(3);
            table.WidthPercentage = 100;
            table.HorizontalAlignment = 1;
            table.SpacingBefore = 10;
            relativeWidths = new[] { 19f, 56f, 25f };
            table.SetWidths(relativeWidths);
            table.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Razón Social", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            // The six rows draw one outer frame piece by piece: cells in the first column carry
            // the left border, cells in the first row the top, cells ending at the right edge the
            // right, and cells in the last row the bottom. Changing one cell's side widths breaks
            // the frame there.
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 1;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(": " + Encabezado.nombre_prov, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 1;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Rut                 : " + Encabezado.rut_prov, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 1;
            cell.BorderWidthRight = 1;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Dirección", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(": " + Encabezado.direccion_prov, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            // The raw fecha string is printed here as stored, unlike the reformatted city-and-date
            // line in the letterhead.
            titulo_empresa.Add(new Chunk("Fecha             : " + Encabezado.fecha, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Región", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(": " + Encabezado.region_prov, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1;
            // Spanning two columns lets the value fill the rest of the row, so this cell, not a
            // third one, must carry the right border.
            cell.Colspan = 2;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);



            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Teléfono", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(": " + Encabezado.telefono_prov, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1;
            cell.Colspan = 2;
            // The 5-point bottom padding adds extra space under the phone row only.
            cell.PaddingBottom = 5f;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Condición de Pago", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(": " + Encabezado.nombrecondiciondep, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1;
            cell.Colspan = 2;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);


            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Puesto en", iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            // The last row carries the bottom border on all three cells, which closes the frame.
            cell.BorderWidthBottom = 1;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(": " + Encabezado.nombrecondiciondee, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Plazo entrega: " + Encabezado.plazo, iTextSharp.text.FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1;
            cell.AddElement(titulo_empresa);
            table.AddCell(cell);

            // The top edge sits 135 points above the top-margin line, which is 20 points below the
            // letterhead's fixed bottom edge at 155. The block hangs down from there, so a block
            // taller than 135 points reaches below the margin line into the body area.
            table.WriteSelectedRows(0, -1, document.LeftMargin,
                writer.PageSize.GetTop(document.TopMargin) + 135,
                writer.DirectContent);
            // Footer row: the observation box spans the first two columns (70% of the width), and
            // the totals table fills the 30% third column.
            PdfPTable third = new PdfPTable(3);
            third.WidthPercentage = 100;
            third.HorizontalAlignment = 1;
            third.SpacingBefore = 10;
            third.SpacingAfter = 10;
            relativeWidths = new[] { 30f, 40f, 30f };
            third.SetWidths(relativeWidths);

            // Needed again for absolute writing; this also fixes the totals column at 30% of the
            // usable width.
            third.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            Paragraph motivo_rechazo_p = new Paragraph();
            motivo_rechazo_p.Add(new Chunk("OBSERVACIÓN: "
                 + Encabezado.observacion
                , iTextSharp.text.FontFactory.GetFont("Arial", 7, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            motivo_rechazo_p.Alignment = Element.ALIGN_LEFT;
            p = new Paragraph();
            Paragraph p_motivo_rechazo = new Paragraph();

            // Leading of 1.2 x font size, that is 8.4 points for the 7-point observation text, so
            // long observations wrap tightly.
            motivo_rechazo_p.SetLeading(0f, 1.2f);
            p_motivo_rechazo.Add(p);
            p_motivo_rechazo.Add(motivo_rechazo_p);

            cell = new PdfPCell();
            // The box is framed on the left, top and bottom only. Its right side meets the cell
            // that wraps the totals table.
            cell.Border = 0;
            cell.Colspan = 2;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 1;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 1;
            cell.AddElement(p_motivo_rechazo);
            // Only a two-column span has been used so far; iText renders only complete rows, so
            // the totals cell added at the end is what makes this row appear.
            third.AddCell(cell);


            // Two equal columns, each 15% of the full width once nested. The rows are Subtotal,
            // Afecto, Exento, Iva and Total, followed by two empty spacer rows.
            PdfPTable footerTbl = new PdfPTable(2);
            footerTbl.WidthPercentage = 100;
            footerTbl.HorizontalAlignment = 1;
            footerTbl.DefaultCell.Border = 0;
            var relativeWidths_f = new[] { 50f, 50f };
            footerTbl.SetWidths(relativeWidths_f);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Subtotal", iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));


            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.PaddingTop = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            // "N0" uses the current culture's thousands separator with no decimals. Example:
            // 1234567.4 prints as "1,234,567" under en-US.
            titulo_empresa.Add(new Chunk(Encabezado.subtotal.ToString("N0"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            cell.PaddingTop = 0;
            titulo_empresa.Alignment = Element.ALIGN_RIGHT;
            // In each of the first four rows, the value cell's left border draws a vertical rule
            // between the labels and the amounts.
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            float altura_filas_afecto = 0;
            float altura_filas_detalle = 0;

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Afecto", iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(Encabezado.afecto.ToString("N0"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            titulo_empresa.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Exento", iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(Encabezado.exento.ToString("N0"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            titulo_empresa.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Iva", iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(Encabezado.iva.ToString("N0"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            titulo_empresa.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("Total", iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            // Both Total cells carry a top border, which draws a rule across the column above the
            // total. The value cell drops the left rule used in the rows above.
            cell.BorderWidthTop = 1;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk(Encabezado.total.ToString("N0"), iTextSharp.text.FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            cell = new PdfPCell();
            titulo_empresa.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 1;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            // An empty 5-point row spanning both columns, with 5-point leading, that adds a little
            // space below the total; the next block repeats it.
            titulo_empresa.Add(new Chunk("", iTextSharp.text.FontFactory.GetFont("Arial", 5, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.SetLeading(0f, 1f);
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.Colspan = 2;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            titulo_empresa = new Paragraph();
            titulo_empresa.Add(new Chunk("", iTextSharp.text.FontFactory.GetFont("Arial", 5, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            titulo_empresa.SetLeading(0f, 1f);
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.Colspan = 2;
            cell.AddElement(titulo_empresa);
            footerTbl.AddCell(cell);

            // third leaves its DefaultCell at iText's default bordered box, so the cell wrapping
            // the totals is framed on all sides and also closes the observation box's right edge.
            // It completes the single row.
            third.AddCell(footerTbl);

            // Both height values stay at zero here, so y is 35 points below the bottom-margin line
            // and marks the table's top edge. Example: a 150-point bottom margin puts the footer's
            // top at 115, and it hangs downward from there.
            third.WriteSelectedRows(0, -1, document.LeftMargin,
                   writer.PageSize.GetBottom(document.BottomMargin) + altura_filas_afecto + altura_filas_detalle - 35,
                   writer.DirectContent);
        }
    }
}
