/*
 * Draws the fixed parts of a quotation onto every PDF page as iTextSharp finishes it. There is a
 * three-column header with the logo, the company data and a framed panel for tax ID, document type
 * and number. Below it sits a bordered client box, and at the bottom a footer with the observation
 * text and a totals column. OnEndPage takes the document model from the ASP.NET session key
 * "datos_encabezado", the logo bytes from "logo_doc" and the company data from Funciones, so both
 * session keys must be set before the document ends its first page. Each block is a PdfPTable
 * written at absolute coordinates on the writer's DirectContent. Its vertical position comes from
 * the page margins and the table's measured height.
 */
using System;
using System.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NormeRia.Models;

namespace NormeRia.Clases
{
    public class HeaderFooterCotizacion : iTextSharp.text.pdf.PdfPageEventHelper
    {
        /// <summary>
        /// This single Funciones instance serves every page this helper handles, and
        /// ObtieneDatosEmpresa is called again on each page rather than cached.
        /// </summary>
        Funciones funciones = new Funciones();
        // Escribe HeaderTable como tabla de PdfPTable
        // para asegurar alineación precisa.

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            // OnEndPage runs once per finished page on the thread building the PDF, and
            // HttpContext.Current must exist there. A missing "datos_encabezado" entry leaves
            // modeloDoc null, which throws at the first field read such as modeloDoc.fecha.
            DatosDocumentoModels modeloDoc = HttpContext.Current.Session["datos_encabezado"] as DatosDocumentoModels;
            byte[] dats = HttpContext.Current.Session["logo_doc"] as byte[];

            // The logo is rebuilt from the session bytes on each page, so the same image appears
            // on all pages.
            Image Picture = iTextSharp.text.Image.GetInstance(dats);

            // Fixes the logo at 80 by 50 points whatever its real aspect ratio, so a logo that is
            // not 8:5 is stretched.
            Picture.ScaleAbsolute(80, 50);

            // usamos 3 columnas en el header
            PdfPTable HeaderTable = new PdfPTable(3);
            PdfPTable Header2Table;
            PdfPCell cell;
            Paragraph Header;

            // Border 0 on the default cell matters for Header2Table, which is added later through
            // AddCell(PdfPTable) and takes its cell settings from DefaultCell, so the third column
            // gets no outer frame; explicitly built PdfPCell objects set their own borders.
            HeaderTable.DefaultCell.Border = 0;
            HeaderTable.WidthPercentage = 100;
            HeaderTable.HorizontalAlignment = Element.ALIGN_CENTER;
            //Ancho de columa en porcentajes
            float[] widths = new float[] { 20f, 50f ,30f};
            // The widths are relative shares of the total width. With a 595-point page and
            // 36-point margins TotalWidth is 523, which gives columns of about 104.6, 261.5 and
            // 156.9 points.
            HeaderTable.SetWidths(widths);

            // WriteSelectedRows needs an absolute width, and the TotalHeight read before writing
            // is measured against it, so it must be set before either is used.
            HeaderTable.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            Header = new Paragraph();

            //logotipo
            cell = new PdfPCell();

            cell.AddElement(Picture);
            cell.Border = 0;
            
            // Cells fill columns left to right, so the order of the three AddCell calls on
            // HeaderTable decides where the logo, the company block and the RUT panel go.
            HeaderTable.AddCell(cell);

            // Position matters here. Index 0 is the tax ID, then name, business line, head office,
            // city, phone, commune and email, and at least eight entries are expected.
            string[] datosempresa = funciones.ObtieneDatosEmpresa();

            // Reading index 7 throws IndexOutOfRangeException if ObtieneDatosEmpresa returns fewer
            // than eight entries, and it does so before anything is drawn on the page.
            string RT = datosempresa[0];
            string rz= datosempresa[1];
            string gir = datosempresa[2];
            string cm = datosempresa[3];
            string cu = datosempresa[4];
            string tele = datosempresa[5];
            string w = datosempresa[6];
            string corr = datosempresa[7];
            string rut = funciones.formatearRut(RT);
            // modeloDoc.fecha is parsed three times with DateTime.Parse under the current culture,
            // so a null or unparsable value throws here and the page gets no header, client box or
            // footer.
            string mes = funciones.MonthName(DateTime.Parse(modeloDoc.fecha).Month).ToUpper();
            string dia = DateTime.Parse(modeloDoc.fecha).Day.ToString();
           
            // Builds the date line printed under the RUT panel: the upper-cased city, the day
            // number with no leading zero, the upper-cased month name from MonthName and the
            // four-digit year.
            string tituloheader1 = cu.ToUpper() + ", " + dia + " " + mes + " " + DateTime.Parse(modeloDoc.fecha).Year.ToString();

            //esto te echará una línea a la primera columna vacía
            Paragraph salto = new Paragraph();
            // The same empty paragraph instance is added four times inside rtablecabeK as a
            // separator element between company lines.
            salto.Add(new Chunk(""));
            salto.Alignment = Element.ALIGN_CENTER;


            Paragraph rtablecabe = new Paragraph();
            // The company name is the only large line at 14 points bold; the other company lines
            // use 6-point text.
            rtablecabe.Add(new Chunk(rz, FontFactory.GetFont("Arial", 14, Font.BOLD, BaseColor.Black)));
            rtablecabe.Alignment = Element.ALIGN_CENTER;

            Paragraph rtablecabe2 = new Paragraph();
            // The leading newline in the chunk puts a blank line between the name and GIRO, and
            // SetLeading(0, 1) sets the line height to 1 × the 6-point font, i.e. 6 points.
            rtablecabe2.Add(new Chunk("\nGIRO: "+gir , FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            rtablecabe2.SetLeading(0, 1); //0 1, espacio interlieado
            rtablecabe2.Alignment = Element.ALIGN_CENTER;

            Paragraph rtablecabe3 = new Paragraph();
            rtablecabe3.Add(new Chunk("CASA MATRIZ: " + cm, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            rtablecabe3.Alignment = Element.ALIGN_CENTER;

            Paragraph rtablecabe4 = new Paragraph();
            rtablecabe4.Add(new Chunk("EMAIL: " + corr, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            rtablecabe4.Alignment = Element.ALIGN_CENTER;
            // A fixed 15-point leading gives the email line more room than the font-relative
            // leading of the GIRO line.
            rtablecabe4.Leading = 15;

            Paragraph rtablecabe5 = new Paragraph();
            rtablecabe5.Add(new Chunk("FONO: " + tele, FontFactory.GetFont("Arial", 6, Font.NORMAL, BaseColor.Black)));
            rtablecabe5.Alignment = Element.ALIGN_CENTER;

            Paragraph rtablecabeK = new Paragraph();
            // rtablecabeK wraps the five company paragraphs in the order name, GIRO, head office,
            // email, phone, separated by salto, so the whole block fits into the single
            // middle-column cell.
            rtablecabeK.SetLeading(0, 10.9f);
            rtablecabeK.Add(rtablecabe);
            rtablecabeK.Add(salto);
            rtablecabeK.Add(rtablecabe2);
            rtablecabeK.Add(salto);
            rtablecabeK.Add(rtablecabe3);
            rtablecabeK.Add(salto);
            rtablecabeK.Add(rtablecabe4);
            rtablecabeK.Add(salto);
            rtablecabeK.Add(rtablecabe5);

            //Columna 2 Para tabla 1 Header
            cell = new PdfPCell();
            cell.AddElement(rtablecabeK);
            cell.Border = 0;
            HeaderTable.AddCell(cell);

            //Columna 3 Para tabla 1 Header
            Header2Table = new PdfPTable(1);
            // A one-column nested table for the third header column; WidthPercentage 100 makes it
            // fill the cell it is placed in.
            Header2Table.WidthPercentage = 100;
            Header2Table.HorizontalAlignment = Element.ALIGN_CENTER;
            Header2Table.DefaultCell.Border = 0;

            //Ancho de columa en porcentajes
            float[] widthsHeader2 = new float[] { 100f };
            Header2Table.SetWidths(widthsHeader2);

            Paragraph rutk = new Paragraph();
            // The RUT shown is index 0 of the company data after formatearRut, not the raw value.
            rutk.Add(new Chunk("RUT: " + rut, FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            rutk.Alignment = Element.ALIGN_CENTER;

            Paragraph rutk6 = new Paragraph();
            rutk6.Add(new Chunk(modeloDoc.nombretipodocumento, FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            rutk6.Alignment = Element.ALIGN_CENTER;

            Paragraph rutk7 = new Paragraph();
            rutk7.Add(new Chunk("N°: "+modeloDoc.numero_doc, FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            rutk7.Alignment = Element.ALIGN_CENTER;

            Paragraph RTABLE02 = new Paragraph();
            // RTABLE02 groups RUT, document type name and document number so they share the one
            // framed cell.
            RTABLE02.SetLeading(0, 5.9f);
            RTABLE02.Add(rutk);
            RTABLE02.Add(rutk6);
            RTABLE02.Add(rutk7);
    
            cell = new PdfPCell();
            cell.AddElement(RTABLE02);
            // The 10-point top padding, 20-point bottom padding and 2-point border draw the box
            // around the three lines; the date cell added next is borderless and sits under that
            // box.
            cell.PaddingTop = 10;
            cell.PaddingBottom = 20;
            cell.BorderWidth = 2f;
            Header2Table.AddCell(cell);

            Header = new Paragraph();
            Header.Add(new Chunk(tituloheader1, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_CENTER;
            cell = new PdfPCell();
            cell.AddElement(Header);
            cell.Border = 0;

            Header2Table.AddCell(cell);

            // The nested table becomes the third HeaderTable cell and completes its only row, so
            // TotalHeight now covers the whole header.
            HeaderTable.AddCell(Header2Table);
            

            //Ponemos más altura a la cabecera para la Fecha.
            float fecha_alt = HeaderTable.TotalHeight + 100f;
            // Rows 0 to -1 means all rows; drawing on DirectContent keeps the header out of the
            // text flow, so it never pushes page content down.
            HeaderTable.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + fecha_alt, writer.DirectContent);


            //Recuadro sucursal
            PdfPTable recepTable;
          

            // The client box has 40:20:40 columns. Its first two rows each hold a colspan-2 cell
            // (60%) and a single cell (40%); the last row has three single cells.
            recepTable = new PdfPTable(3);
            recepTable.WidthPercentage = 100;
            recepTable.HorizontalAlignment = Element.ALIGN_CENTER;
            recepTable.SpacingBefore = 10;

           //Ancho de columa en porcentajes
            widths = new float[] { 40f, 20f, 40f};

            recepTable.SetWidths(widths);

            recepTable.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            Header = new Paragraph();
            Header.Add(new Chunk("Señores"+"  : "+modeloDoc.nombre_cliente, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            // Borders are set per side so the cells together draw one rectangle: left cells draw
            // the left edge, right cells the right edge, the first row the top edge and the last
            // row the bottom edge.
            cell.BorderWidthBottom = 0f;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.Colspan = 2;
            // Negative top padding pulls the first row's text up toward the box's top border.
            cell.PaddingTop = -4;
            cell.AddElement(Header);
            recepTable.AddCell(cell);

            Header = new Paragraph();
            Header.Add(new Chunk("Teléfono" + ": " + modeloDoc.telefonoscliente, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.PaddingTop = -4;
            cell.BorderWidthBottom = 0f;
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 1f;
            cell.AddElement(Header);

            recepTable.AddCell(cell);

            Header = new Paragraph();
            Header.Add(new Chunk("Dirección"+" : " + modeloDoc.direccioncliente, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0f;
            cell.Colspan = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.AddElement(Header);
            recepTable.AddCell(cell);

            Header = new Paragraph();
            Header.Add(new Chunk("Ciudad" + "    " + ": " + modeloDoc.ciudadcliente, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0f;
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 1f;
            cell.AddElement(Header);
            recepTable.AddCell(cell);

            Header = new Paragraph();
            Header.Add(new Chunk("Comuna" + "    " + ": " + modeloDoc.comunacliente, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1f;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.PaddingBottom = 5;
            cell.AddElement(Header);
            recepTable.AddCell(cell);

            Header = new Paragraph();
            // The empty middle cell of the last row keeps only its bottom border, so the box's
            // bottom edge runs under all three columns.
            Header.Add(new Chunk("", FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1f;
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.PaddingBottom = 5;
            cell.AddElement(Header);
            recepTable.AddCell(cell);

            //Ponemos más altura a la cabecera para la Fecha.
            float fecha_alt2 = recepTable.TotalHeight + 30f;
            Header = new Paragraph();
            // The email is cut to its first 46 characters, so a 50-character address loses its
            // last 4. emailcliente must not be null because Length is read.
            Header.Add(new Chunk("Email" + ": " + (modeloDoc.emailcliente.Length > 46 ? modeloDoc.emailcliente.Substring(0, 46) : modeloDoc.emailcliente), FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            Header.Alignment = Element.ALIGN_LEFT;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1f;
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 1f;
            cell.PaddingBottom = 5;
            cell.AddElement(Header);
            recepTable.AddCell(cell);
            // The box's top edge sits fecha_alt2 points above the top-margin line. Since the third
            // row was not counted, its bottom ends 30 points above that line minus the third row's
            // height: with 30-point first rows and a 20-point third row it spans 60 to 10 points
            // above.
            recepTable.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + fecha_alt2, writer.DirectContent);
            
            //Footer
            PdfPTable recepTable2;

            // The footer has 30:40:30 columns; the observation spans the first two (70%) and the
            // nested totals table fills the last (30%).
            recepTable2 = new PdfPTable(3);
            recepTable2.WidthPercentage = 100;
            recepTable2.HorizontalAlignment = Element.ALIGN_CENTER;
            recepTable2.SpacingBefore = 10;
            recepTable2.SpacingAfter = 10;

            //Ancho de columa en porcentajes
            widths = new float[] { 30f,40f,30f};

            recepTable2.SetWidths(widths);

            recepTable2.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            Paragraph observa = new Paragraph();
            // The whole observation is printed at 7 points without truncation. Because the
            // footer's top edge is fixed, a long text makes the row taller and pushes the footer
            // further down the page.
            observa.Add(new Chunk("OBSERVACIÓN: " + modeloDoc.observacion, FontFactory.GetFont("Arial", 7, Font.NORMAL, BaseColor.Black)));
            observa.Alignment = Element.ALIGN_LEFT;

            Paragraph salto2 = new Paragraph();

            Paragraph rtablecabe73 = new Paragraph();

            // The observation's line height is 1.2 × 7 points = 8.4 points.
            observa.SetLeading(0,1.2f);
            rtablecabe73.Add(salto2);
            rtablecabe73.Add(observa);


            cell = new PdfPCell();
            cell.Border = 0;
            cell.Colspan = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 1f;
            cell.AddElement(rtablecabe73);
            recepTable2.AddCell(cell);


            // A two-column totals table with equal label and amount columns. Amounts come from the
            // model as ready-made strings and are printed exactly as given.
            PdfPTable recepTable23 = new PdfPTable(2);
            recepTable23.WidthPercentage = 100;
            recepTable23.HorizontalAlignment = Element.ALIGN_CENTER;
            recepTable23.DefaultCell.Border = 0;

            //Ancho de columa en porcentajes
            float[] widthsRecep23 = new float[] { 50f, 50f };
            recepTable23.SetWidths(widthsRecep23);

            // mn_largo2 stays 0 and is added to the footer's vertical position together with
            // mn_largar2.
            float mn_largo2 = 0;


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk("Subtotal", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.PaddingTop = 0;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk(modeloDoc.subtotal, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));      
            cell = new PdfPCell();
            cell.PaddingTop = 0;
            rtablecabe.Alignment = Element.ALIGN_RIGHT;
            // Amount cells draw only a left border, which forms a vertical rule between labels and
            // amounts. The Total row drops it and draws a top rule across both columns instead.
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);

            //Descuento
            float mn_largar2 = 0;
            // The discount row appears unless descuento is exactly the string "0", so "0.00" still
            // shows it. When it appears, mn_largar2 raises the footer by 20 points to make room
            // for the extra row.
            if (modeloDoc.descuento != "0")
            {
               
                rtablecabe = new Paragraph();
                rtablecabe.Add(new Chunk("Descuento", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
                cell = new PdfPCell();
                cell.BorderWidthLeft = 0f;
                cell.BorderWidthTop = 0f;
                cell.BorderWidthRight = 0f;
                cell.BorderWidthBottom = 0f;
                cell.AddElement(rtablecabe);
                recepTable23.AddCell(cell);

                rtablecabe = new Paragraph();
                rtablecabe.Add(new Chunk(modeloDoc.descuento, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));      
                cell = new PdfPCell();
                rtablecabe.Alignment = Element.ALIGN_RIGHT;
                cell.BorderWidthLeft = 1f;
                cell.BorderWidthTop = 0f;
                cell.BorderWidthRight = 0f;
                cell.BorderWidthBottom = 0f;
                cell.AddElement(rtablecabe);
                recepTable23.AddCell(cell);
                mn_largar2 = 20;
            }


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk("Afecto", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk(modeloDoc.afecto, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));      
            cell = new PdfPCell();
            rtablecabe.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk("Exento", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk(modeloDoc.exento, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));      
            cell = new PdfPCell();
            rtablecabe.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);

            rtablecabe = new Paragraph();
            // The IVA label joins modeloDoc.iva to the word, while the amount column shows
            // mnttotalIva.
            rtablecabe.Add(new Chunk("Iva " + modeloDoc.iva, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk(modeloDoc.mnttotalIva, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));      
            cell = new PdfPCell();
            rtablecabe.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);



            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk("Total", FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk(modeloDoc.total, FontFactory.GetFont("Arial", 8, Font.BOLD, BaseColor.Black)));      
            cell = new PdfPCell();
            rtablecabe.Alignment = Element.ALIGN_RIGHT;
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);

           
            // This and the next row are empty full-width rows of 5-point text that add blank space
            // at the bottom of the totals column.
            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk("", FontFactory.GetFont("Arial", 5, Font.NORMAL, BaseColor.Black)));
            rtablecabe.SetLeading(0, 1);     
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.Colspan = 2;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            rtablecabe = new Paragraph();
            rtablecabe.Add(new Chunk("", FontFactory.GetFont("Arial", 5, Font.NORMAL, BaseColor.Black)));
            rtablecabe.SetLeading(0, 1);
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0f;
            cell.BorderWidthTop = 0f;
            cell.BorderWidthRight = 0f;
            cell.BorderWidthBottom = 0f;
            cell.Colspan = 2;
            cell.AddElement(rtablecabe);
            recepTable23.AddCell(cell);


            // The nested totals table fills the third footer column and completes the row started
            // by the two-column observation cell.
            recepTable2.AddCell(recepTable23);

            // The footer's top edge is measured from the bottom-margin line, which GetBottom puts
            // the bottom margin's height above the page bottom, plus mn_largar2 and mn_largo2,
            // minus 35. With a 150-point bottom margin and no discount the top is at 115; with a
            // discount it is at 135. The table grows downward from there into the bottom margin.
            recepTable2.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetBottom(document.BottomMargin) + mn_largar2 +mn_largo2 - 35, writer.DirectContent);
        }
    }
}
