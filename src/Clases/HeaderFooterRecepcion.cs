/*
 * An iTextSharp page event that, each time a page ends, draws a receiving-document letterhead, a
 * supplier block and a totals block at fixed positions on that page. Company data comes from
 * Funciones.ObtieneDatosEmpresa as a positional array, and document and supplier data come from a
 * RecepcionModels stored in the web session under "datos_encabezado". Each block is built as a
 * PdfPTable and written straight to writer.DirectContent with WriteSelectedRows, so it is stamped
 * at absolute coordinates and does not flow with the body text. The document's top and bottom
 * margins must leave room for these blocks, and the session model must be set before the first
 * page closes.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Web;
using NormeRia.Models;

namespace NormeRia.Clases
{
    public class HeaderFooterRecepcion : PdfPageEventHelper
    {
        /// <summary>
        /// Raw logo bytes kept from construction; they are decoded again into a new Image on every
        /// page in OnEndPage.
        /// </summary>
        private byte[] logo_img;
        /// <summary>
        /// Helper used for the company data lookup, RUT formatting and the month name in the date
        /// line.
        /// </summary>
        Funciones funciones = new Funciones();

        
        /// <summary>
        /// Stores only the reference to the logo bytes; nothing is decoded or checked until a page
        /// ends.
        /// </summary>
        public HeaderFooterRecepcion(byte[] logoimg)
        {
            logo_img = logoimg;
        }

        /// <summary>
        /// Builds and writes the letterhead first, then the supplier block under it, then the
        /// totals block near the bottom, all from the same session model m.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            // The cast with `as` yields null if the key is absent or holds another type, and m's
            // members are read below without a check, so the session entry is a precondition.
            RecepcionModels m = System.Web.HttpContext.Current.Session["datos_encabezado"] as RecepcionModels;
            
            Image image = Image.GetInstance(logo_img);
            // Forces the logo to 80 by 50 points whatever its own aspect ratio.
            image.ScaleAbsolute(80f, 50f);

            

            //##### ENCABEZADO #####//
            PdfPTable header = new PdfPTable(3);
            // Three columns with relative widths 20/50/30 hold the logo, the company text and the
            // document box.
            header.DefaultCell.Border = 0;
            header.WidthPercentage = 100;
            header.HorizontalAlignment = 1;
            float[] widths = new float[] { 20f, 50f, 30f };
            header.SetWidths(widths);
            // WriteSelectedRows needs a TotalWidth; for a 612-point page with 36-point margins
            // this is 540, giving columns of 108, 270 and 162 points.
            header.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            // Placeholder only; reassigned for the date line further down.
            Paragraph phra = new Paragraph();

            PdfPCell profile = new PdfPCell();
            profile.AddElement(image);
            profile.Border = 0;

            header.AddCell(profile);

            // Fields are taken by position, so indexes 0 to 7 must match the order the array is
            // filled in.
            var datosEmpresa = funciones.ObtieneDatosEmpresa();

            string rut = datosEmpresa[0];
            string razon_social = datosEmpresa[1];
            string giro = datosEmpresa[2];
            string direccion = datosEmpresa[3];
            string ciudad = datosEmpresa[4];
            string telefono = datosEmpresa[5];
            string comuna = datosEmpresa[6];
            string email_data = datosEmpresa[7];

            // RUT is reformatted for display before being printed in the document box.
            rut = funciones.formatearRut(rut);

            String nommes = funciones.MonthName(DateTime.Now.Month).ToUpper();
            String diahoy = DateTime.Now.Day.ToString();

            // Built from the server's current date, with the day not zero-padded and the city and
            // month in upper case, in the form CITY, D MONTH YEAR.
            String ciudad_fecha = ciudad.ToUpper() + ", " + diahoy + " " + nommes + " " + DateTime.Now.Year.ToString();


            Paragraph espacio = new Paragraph();
            // A paragraph holding an empty chunk, added several times between the company lines as
            // a spacer.
            espacio.Add(new Chunk(""));
            espacio.Alignment = 1;


            Paragraph paragraph = new Paragraph();
            paragraph.Add(new Chunk(razon_social, FontFactory.GetFont("Arial", 14, Font.BOLD, BaseColor.Black)));
            paragraph.Alignment = 1;







            Paragraph paragraph2 = new Paragraph();
            paragraph2.Add(new Chunk("\nGIRO: " + giro, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            paragraph2.Alignment = 1;
            // Multiplied leading of 1 makes the line height equal the 6-point font size.
            paragraph2.SetLeading(0, 1);



            Paragraph paragraph3 = new Paragraph();
            paragraph3.Add(new Chunk("CASA MATRIZ: " + direccion, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            paragraph3.Alignment = 1;


            Paragraph paragraph4 = new Paragraph();
            paragraph4.Add(new Chunk("EMAIL: " + email_data, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            paragraph4.Alignment = 1;
            // Fixed 15-point leading gives the email line more room above it than its neighbours.
            paragraph4.Leading = 15;



            Paragraph paragraph5 = new Paragraph();
            paragraph5.Add(new Chunk("FONO: " + telefono, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            paragraph5.Alignment = 1;

            Paragraph phra2 = new Paragraph();
            // Container for the company lines; its own leading is set separately from the leading
            // of the paragraphs nested in it.
            phra2.SetLeading(0, 10.9f);
            phra2.Add(paragraph);
            phra2.Add(espacio);
            phra2.Add(paragraph2);
            phra2.Add(espacio);
            phra2.Add(paragraph3);
            phra2.Add(espacio);
            phra2.Add(paragraph4);
            phra2.Add(espacio);
            phra2.Add(paragraph5);

            PdfPCell cell = new PdfPCell();
            cell.AddElement(phra2);
            cell.Border = 0;

            header.AddCell(cell);

            // One-column table nested in the third column: a framed box with RUT, document type
            // and number, and an unframed date row below it.
            PdfPTable headerTable = new PdfPTable(1);
            headerTable.WidthPercentage = 100;
            headerTable.HorizontalAlignment = 1;
            headerTable.DefaultCell.Border = 0;
            float[] widths3 = new float[] { 100f };
            headerTable.SetWidths(widths3);


            Paragraph rut_paragraph = new Paragraph();
            rut_paragraph.Add(new Chunk("RUT: " + rut, FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            rut_paragraph.Alignment = 1;

            Paragraph tipodoc_paragraph = new Paragraph();
            tipodoc_paragraph.Add(new Chunk("RECEPCIÓN", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            tipodoc_paragraph.Alignment = 1;

            Paragraph numdoc_paragraph = new Paragraph();
            // Document number comes from the session model.
            numdoc_paragraph.Add(new Chunk("N°: " + m.numero_doc.ToString(), FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            numdoc_paragraph.Alignment = 1;



            Paragraph phra3 = new Paragraph();
            phra3.SetLeading(0, 5.9f);
            phra3.Add(rut_paragraph);
            phra3.Add(tipodoc_paragraph);
            phra3.Add(numdoc_paragraph);

            PdfPCell cell3 = new PdfPCell();
            cell3.AddElement(phra3);
            cell3.PaddingTop = 10f;
            cell3.PaddingBottom = 20f;
            // The 2-point border sets the document box apart from the borderless cells around it.
            cell3.BorderWidth = 2f;
            headerTable.AddCell(cell3);

            phra = new Paragraph();
            phra.Add(new Chunk(ciudad_fecha, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            phra.Alignment = 1;

            cell = new PdfPCell();
            cell.AddElement(phra);

            cell.Border = 0;
            headerTable.AddCell(cell);

            // Adding the nested table as a cell fills the third column and completes the single
            // header row.
            header.AddCell(headerTable);

            // WriteSelectedRows takes the table's top edge, so the bottom edge lands 100 points
            // above the top margin line; with a 792-point page, a 250-point top margin and a
            // 120-point table, the top is at 542 + 120 + 100 = 762.
            float sizeHeader = header.TotalHeight + 100;
            header.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + sizeHeader, writer.DirectContent);



            //##### /ENCABEZADO #####//
            //+++++++++++++++++++++++++++++++++++------------------------+++++++++++++++++++++++++++++++++++//
            //##### FOOTER #####//

            header = new PdfPTable(3);
            // The header variable is reused for the supplier block, laid out in 40/20/40 columns.
            header.WidthPercentage = 100f;
            header.HorizontalAlignment = Element.ALIGN_CENTER;
            header.SpacingBefore = 10;
            widths = new float[] { 40f, 20f, 40f };
            header.SetWidths(widths);
            header.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            phra = new Paragraph();
            phra.Add(new Chunk("Señores  : " + m.nombre_proveedor, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.BorderWidthBottom = 0f;
            profile.BorderWidthLeft = 1f;
            profile.BorderWidthTop = 1f;
            profile.BorderWidthRight = 0f;
            // Rows are name (two columns) plus RUT, giro (three columns), address (two columns)
            // plus phones, then region, comune and email; each cell sets only its outer sides so
            // the block reads as one outer frame.
            profile.Colspan = 2;
            // Negative top padding pulls the first-row text up against the top border.
            profile.PaddingTop = -4f;
            profile.AddElement(phra);
            header.AddCell(profile);

            phra = new Paragraph();
            phra.Add(new Chunk("Rut: " + m.rut, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.PaddingTop = -4f;
            profile.BorderWidthBottom = 0f;
            profile.BorderWidthLeft = 0f;
            profile.BorderWidthTop = 1f;
            profile.BorderWidthRight = 1f;
            profile.AddElement(phra);
            header.AddCell(profile);

            phra = new Paragraph();
            phra.Add(new Chunk("Giro         : " + m.giro_prov, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.BorderWidthBottom = 0f;
            profile.Colspan = 3;
            profile.BorderWidthLeft = 1f;
            profile.BorderWidthTop = 0f;
            profile.BorderWidthRight = 1f;
            profile.AddElement(phra);
            header.AddCell(profile);

            phra = new Paragraph();
            phra.Add(new Chunk("Dirección : " + m.direccion_prov, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.BorderWidthBottom = 0f;
            profile.Colspan = 2;
            profile.BorderWidthLeft = 1f;
            profile.BorderWidthTop = 0f;
            profile.BorderWidthRight = 0f;
            profile.AddElement(phra);
            header.AddCell(profile);

            phra = new Paragraph();
            phra.Add(new Chunk("Teléfonos: " + m.telefono_prov, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.BorderWidthBottom = 0f;
            profile.BorderWidthLeft = 0f;
            profile.BorderWidthTop = 0f;
            profile.BorderWidthRight = 1f;
            profile.AddElement(phra);
            header.AddCell(profile);

            phra = new Paragraph();
            phra.Add(new Chunk("Región    : " + m.region_prov, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            // Bottom borders on the last-row cells close the frame; PaddingBottom keeps the text
            // off that line.
            profile.BorderWidthBottom = 1f;
            profile.BorderWidthLeft = 1f;
            profile.BorderWidthTop = 0f;
            profile.BorderWidthRight = 0f;
            profile.PaddingBottom = 5f;
            profile.AddElement(phra);
            header.AddCell(profile);

            phra = new Paragraph();
            phra.Add(new Chunk("Comuna: " + m.comuna_prov, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.BorderWidthBottom = 1f;
            profile.BorderWidthLeft = 0f;
            profile.BorderWidthTop = 0f;
            profile.BorderWidthRight = 0f;
            profile.PaddingBottom = 5f;
            profile.AddElement(phra);
            header.AddCell(profile);

            // Read before the email cell completes the fourth row, so the height covers the first
            // three rows; the block's top is placed that height plus 30 points above the top
            // margin line.
            float sizeHeaderFooter = header.TotalHeight + 30;

            phra = new Paragraph();
            // Email is cut to 46 characters to fit its cell; a 50-character address prints only
            // its first 46.
            phra.Add(new Chunk("Email: " + (m.email_prov.Length > 46 ? m.email_prov.Substring(0, 46) : m.email_prov), FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            phra.Alignment = 0;
            profile = new PdfPCell();
            profile.BorderWidthBottom = 1f;
            profile.BorderWidthLeft = 0f;
            profile.BorderWidthTop = 0f;
            profile.BorderWidthRight = 1f;
            profile.PaddingBottom = 5f;
            profile.AddElement(phra);
            header.AddCell(profile);

            // Written at the top position computed from sizeHeaderFooter.
            header.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + sizeHeaderFooter, writer.DirectContent);


            // headerTable Total
            PdfPTable headerTableF = new PdfPTable(3);
            headerTableF.WidthPercentage = 100;
            headerTableF.HorizontalAlignment = 1;
            headerTableF.SpacingBefore = 10;
            headerTableF.SpacingAfter = 10;
            float[] widths2 = new float[] { 30f, 40f, 30f };
            headerTableF.SetWidths(widths2);
            headerTableF.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            Paragraph observaciones = new Paragraph();
            observaciones.Add(new Chunk(m.observacion, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            observaciones.Alignment = 0;

            paragraph = new Paragraph();
            paragraph2 = new Paragraph();
            // Observations use 6-point text with 1.2 multiplied leading so long notes stay
            // compact.
            observaciones.SetLeading(0, 1.2f);
            paragraph2.Add(paragraph);
            // An empty paragraph is nested before the observations, followed by the observation
            // text.
            paragraph2.Add(observaciones);

            cell = new PdfPCell();
            cell.Border = 0;
            // Border = 0 clears every side, then the per-side widths below turn only the left and
            // top sides back on.
            cell.Colspan = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph2);
            headerTableF.AddCell(cell);

            // Two-column label/value table for the amounts, with no border on its default cell.
            PdfPTable tablamontos = new PdfPTable(2);
            tablamontos.WidthPercentage = 100;
            tablamontos.HorizontalAlignment = 1;
            tablamontos.DefaultCell.Border = 0;
            float[] widthstablamontos = new float[] { 50f, 50f };
            tablamontos.SetWidths(widthstablamontos);

            paragraph = new Paragraph();
            paragraph.Add(new Chunk("Subtotal", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));

            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.PaddingTop = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            // Amounts are strings printed as they arrive in the model, with no formatting applied
            // here.
            paragraph.Add(new Chunk(m.subtotal, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.PaddingTop = 0f;
            paragraph.Alignment = Element.ALIGN_RIGHT;
            // The 1-point left border on each value cell draws the vertical rule between labels
            // and values.
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            // Both stay at 0 in this method, so they add nothing to the bottom block's position.
            float y = 0.0f;
            float yy = 0.0f;

            paragraph = new Paragraph();
            paragraph.Add(new Chunk("Afecto", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));

            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            paragraph.Add(new Chunk(m.afecto, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            paragraph.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            paragraph.Add(new Chunk("Exento", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));

            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            paragraph.Add(new Chunk(m.exento, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            paragraph.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            // The label carries the tax percentage from the model, for example "Iva " followed by
            // porc_iva.
            paragraph.Add(new Chunk("Iva " + m.porc_iva, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));

            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            paragraph.Add(new Chunk(m.iva, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            paragraph.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            paragraph = new Paragraph();
            paragraph.Add(new Chunk("Total", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));

            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            // Only the Total row gets a top border, drawing a rule above the final amount.
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);
            paragraph = new Paragraph();
            paragraph.Add(new Chunk(m.total, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            paragraph.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(paragraph);
            tablamontos.AddCell(cell);

            // Fills the third column next to the two-column observations cell and completes the
            // first row.
            headerTableF.AddCell(tablamontos);
            cell = new PdfPCell();

            paragraph = new Paragraph();
            // Leading spaces indent the label; this row closes the frame with left, right and
            // bottom borders.
            paragraph.Add(new Chunk("         V.B. Bodega ", FontFactory.GetFont("Arial", 8, Font.NORMAL, BaseColor.Black)));
            cell.PaddingTop = 0f;
            cell.Colspan = 3;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 1f;
            cell.BorderWidthBottom = 1f;
            cell.AddElement(paragraph);
            headerTableF.AddCell(cell);

            // The y value is the table's top edge, set 30 points below the bottom margin line, so
            // the block runs down into the bottom margin; with a 150-point bottom margin its top
            // sits at 120.
            headerTableF.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetBottom(document.BottomMargin) + y + yy - 30, writer.DirectContent);
        }
    }
}
