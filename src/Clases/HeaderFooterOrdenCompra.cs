/*
 * Draws a fixed purchase-order layout onto each PDF page as it closes, using absolute positions on
 * the writer's direct content. The layout has four blocks: a company header with the logo and a
 * boxed order number, a framed supplier block, an observation-and-totals block near the bottom,
 * and a centred approval signature line. The constructor stores the logo bytes and the order
 * model. OnEndPage then rebuilds all the tables from those fields on every call. None of this
 * takes space in the normal text flow, so the document's top and bottom margins must be large
 * enough for these blocks to sit in them.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Web;
using NormeRia.Models;


namespace NormeRia.Clases
{
    public class HeaderFooterOrdenCompra : iTextSharp.text.pdf.PdfPageEventHelper
    {
        /// <summary>
        /// Raw logo image bytes, decoded again each time a page ends.
        /// </summary>
        byte[] byt;
        /// <summary>
        /// Source of every text and amount printed. The default instance is replaced by the
        /// constructor argument, so only the passed model is ever read.
        /// </summary>
        EncabezadoOrdenesModels Encabezado = new EncabezadoOrdenesModels();
        /// <summary>
        /// Used only to turn the month number of the order date into a month name.
        /// </summary>
        Funciones funciones = new Funciones();
        /// <summary>
        /// Keeps references to the logo array and the model; nothing is validated here. Bad data
        /// surfaces later, inside OnEndPage, when the first page ends.
        /// </summary>
        public HeaderFooterOrdenCompra(byte[] imagenlogo, EncabezadoOrdenesModels encab)
        {
            byt = imagenlogo;
            Encabezado = encab;

        }
        /// <summary>
        /// iTextSharp calls this once for each finished page, provided the helper is set as the
        /// writer's page event. Because the tables are rebuilt and written on every call, each page
        /// repeats the same header, supplier block, totals and signature, and the totals are not
        /// limited to the last page.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document document)
        {
            // The bytes must be an image format iTextSharp can read, or this throws and the page
            // cannot be closed.
            Image logo = Image.GetInstance(byt);
            // Forces the logo to 80 by 50 points whatever its aspect ratio, so a logo with other
            // proportions is stretched.
            logo.ScaleAbsolute(80f, 50f);
            // Three-column header table: logo, company details, and a nested table holding the
            // order box and date.
            PdfPTable tableHeader = new PdfPTable(3);
            tableHeader.DefaultCell.Border = 0;
            tableHeader.WidthPercentage = 100;
            tableHeader.HorizontalAlignment = 1;
            // Relative column weights. With TotalWidth set below they become absolute widths. For
            // example, an A4 page 595 points wide with 36-point margins gives 523 points, split
            // into about 104.6, 261.5 and 156.9.
            float[] widths = new float[] {20f,50f, 30f };
            tableHeader.SetWidths(widths);
            // WriteSelectedRows lays out by TotalWidth, not WidthPercentage. Setting it also lets
            // TotalHeight be measured before the table is written.
            tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            Paragraph pr = new Paragraph();
            PdfPCell cell = new PdfPCell();
            cell.AddElement(logo);
            cell.Border = 0;

            tableHeader.AddCell(cell);


            string emp_rut = Encabezado.rut_empresa;
            string emp_nombre = Encabezado.nombre_empresa;
            string emp_giro = Encabezado.giro_empresa;
            string emp_dir = Encabezado.direccion_empresa;
            string emp_ciu = Encabezado.ciudad_empresa;
            string emp_tel = Encabezado.telefonos_empresa;
            string emp_com = Encabezado.comuna_empresa;
            string emp_email = Encabezado.email_empresa;

            // DateTime.Parse reads the order date with the current culture, and an unparseable
            // value throws here. The date is parsed three times in these lines, always from the
            // same string. If the model's city is null, the ToUpper call below throws.
            string month = funciones.MonthName(DateTime.Parse(Encabezado.fecha).Month).ToUpper();
            string dia = DateTime.Parse(Encabezado.fecha).Day.ToString();
            // Gives a line such as "CITY, 7 MONTHNAME 2023", with the day unpadded and the month
            // name from funciones in upper case.
            string fecha_emi = emp_ciu.ToUpper() + ", " + dia + " " + month + " " + DateTime.Parse(Encabezado.fecha).Year.ToString();

            // An empty paragraph whose single instance is added between the lines of the middle
            // column to separate them.
            Paragraph p1 = new Paragraph();
            p1.Add(new Chunk(""));
            p1.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            Paragraph p2 = new Paragraph();
            p2.Add(new Chunk(emp_nombre, FontFactory.GetFont("Arial", 14, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            p2.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            Paragraph p3 = new Paragraph();
            p3.Add(new Chunk("\nGIRO: " + emp_giro, FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            p3.SetLeading(0, 1);
            p3.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            Paragraph p4 = new Paragraph();
            p4.Add(new Chunk("CASA MATRIZ: " + emp_dir, FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            p4.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            Paragraph p5 = new Paragraph();
            p5.Add(new Chunk("EMAIL: " + emp_email, FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            p5.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            p5.Leading = 15;

            Paragraph p6 = new Paragraph();
            p6.Add(new Chunk("FONO: " + emp_tel, FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            p6.Alignment = iTextSharp.text.Element.ALIGN_CENTER;


            // SetLeading(fixed, multiplied) makes the leading equal fixed plus multiplied times
            // the font size. Here only the multiplier is used, and it spreads the stacked company
            // lines apart.
            Paragraph pCol_2 = new Paragraph();
            pCol_2.SetLeading(0, 10.9f);
            pCol_2.Add(p2);
            pCol_2.Add(p1);
            pCol_2.Add(p3);
            pCol_2.Add(p1);
            pCol_2.Add(p4);
            pCol_2.Add(p1);
            pCol_2.Add(p5);
            pCol_2.Add(p1);
            pCol_2.Add(p6);
            cell = new PdfPCell();
            cell.AddElement(pCol_2);
            cell.Border = 0;
            tableHeader.AddCell(cell);


            // Nested single-column table for the header's third column. Its first row is the
            // framed order box, and its second row is the unframed emission date.
            PdfPTable Col_3 = new PdfPTable(1);

            Col_3.WidthPercentage = 100;
            Col_3.HorizontalAlignment = 1;
            Col_3.DefaultCell.Border = 0;
            float[] widths3 = new float[] { 100f};
            Col_3.SetWidths(widths3);

            Paragraph p7 = new Paragraph();
            p7.Add(new Chunk("RUT: " + emp_rut, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            p7.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            Paragraph p8 = new Paragraph();
            p8.Add(new Chunk("ORDEN DE COMPRA", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            p8.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            Paragraph p9 = new Paragraph();
            p9.Add(new Chunk("N°: " + Encabezado.numero, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            p9.Alignment = iTextSharp.text.Element.ALIGN_CENTER;

            Paragraph p10 = new Paragraph();
            // A smaller multiplier than the middle column, so the three bold lines in the box sit
            // closer together.
            p10.SetLeading(0, 5.9f);
            p10.Add(p7);
            p10.Add(p8);
            p10.Add(p9);


            cell = new PdfPCell();
            cell.AddElement(p10);
            // The padding and the 2-point border make the box the heaviest frame on the page.
            cell.PaddingTop = 10f;
            cell.PaddingBottom = 20f;
            cell.BorderWidth = 2f;


            Col_3.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk(fecha_emi, FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            pr.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            cell = new PdfPCell();
            cell.AddElement(pr);
            cell.Border = 0;
            Col_3.AddCell(cell);

            tableHeader.AddCell(Col_3);
            // The y passed to WriteSelectedRows is the table's top edge. Adding TotalHeight
            // therefore puts the bottom edge exactly 155 points above the top-margin line. For
            // example, a page 842 high with a 250-point top margin has that line at 592. A table
            // 80 high then spans from 827 down to 747.
            float pos = 155 + tableHeader.TotalHeight;
            tableHeader.WriteSelectedRows(
                        0,// first row
                        -1,  // last row
                        document.LeftMargin,
                        writer.PageSize.GetTop(document.TopMargin) + pos,
                        writer.DirectContent
            );

            // A fresh three-column table for the supplier details, reusing the same variable after
            // the header has already been written.
            tableHeader = new PdfPTable(3);

            tableHeader.WidthPercentage = 100;
            tableHeader.HorizontalAlignment = 1;

            tableHeader.SpacingBefore = 10F;
            widths = new float[] {19f,56f,25f };
            tableHeader.SetWidths(widths);
            tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            // The cells share one outer frame. Left-column cells have a left border, first-row
            // cells a top border, and right-edge cells a right border. The last row carries the
            // bottom border, so together they draw one closed box with no inner lines.
            pr = new Paragraph();
            pr.Add(new Chunk("Razón Social", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(": " + Encabezado.nombre_prov, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);


            pr = new Paragraph();
            // The spaces inside the label push its colon towards the one in the Fecha label on the
            // next row.
            pr.Add(new Chunk("Rut                 : " + Encabezado.rut_prov, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 1f;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Dirección", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(": " + Encabezado.direccion_prov, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            pr = new Paragraph();
            // The date is printed exactly as stored, unlike the header, which reformats it into
            // day, month name and year.
            pr.Add(new Chunk("Fecha             : " + Encabezado.fecha, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1f;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);



            pr = new Paragraph();
            pr.Add(new Chunk("Región", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(": " + Encabezado.region_prov, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            // Spans the middle and right columns so the row still adds up to three columns.
            // iTextSharp does not draw an incomplete row, so this cell also carries the right edge
            // of the frame.
            cell.Colspan = 2;
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1f;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Teléfono", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;

            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(": " + Encabezado.telefono_prov, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.Colspan = 2;
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1f;
            // Extra space under the phone row before the payment-condition row.
            cell.PaddingBottom = 5f;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Condición de Pago", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(": " + Encabezado.nombrecondiciondep, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.Colspan = 2;
            cell.BorderWidthBottom = 0;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1f;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Puesto en", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            // The last row has bottom borders on all three cells, which closes the frame.
            cell.BorderWidthBottom = 1;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;

            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(": " + Encabezado.nombrecondiciondee, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Plazo entrega: " + Encabezado.plazo, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.BorderWidthBottom = 1;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 1f;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);

            // Top edge 135 points above the top-margin line. That is 20 points below the header's
            // bottom edge at 155, which leaves a gap between the two blocks.
            tableHeader.WriteSelectedRows(
                       0,// first row
                       -1,  // last row
                       document.LeftMargin,
                       writer.PageSize.GetTop(document.TopMargin) + 135,
                       writer.DirectContent
           );

            // Totals block. The observation text spans the first two columns, 70 percent of the
            // width. A nested label/amount table fills the last 30 percent.
            PdfPTable tableTotales = new PdfPTable(3);

            tableTotales.WidthPercentage = 100;
            tableTotales.HorizontalAlignment = 1;
            tableTotales.SpacingBefore = 10F;
            tableTotales.SpacingAfter = 10F;
            float[] widthsT = new float[] {30f,40f,30f };
            tableTotales.SetWidths(widthsT);
            tableTotales.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            pr = new Paragraph();
            pr.Add(new Chunk("OBSERVACIÓN: " + Encabezado.observacion, FontFactory.GetFont("Arial", 7, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            // An empty paragraph placed ahead of the observation inside the wrapper paragraph
            // added to the cell.
            Paragraph p71 = new Paragraph();

            Paragraph pCol_21 = new Paragraph();
            pr.SetLeading(0, 1.2f);
            pCol_21.Add(p71);
            pCol_21.Add(pr);
            cell = new PdfPCell();
            cell.Border = 0;
            cell.Colspan = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 1f;
            cell.AddElement(pCol_21);
            tableTotales.AddCell(cell);


            // Two equal columns: the left holds labels and the right holds amounts.
            PdfPTable Col_23 = new PdfPTable(2);

            Col_23.WidthPercentage = 100;
            Col_23.HorizontalAlignment = 1;
            Col_23.DefaultCell.Border = 0;
            float[] widths3T = new float[] { 50, 50 };
            Col_23.SetWidths(widths3T);

            pr = new Paragraph();
            pr.Add(new Chunk("Subtotal", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.PaddingTop = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);
            pr = new Paragraph();
            // "N0" formats with group separators and no decimals in the current culture. For
            // example, 1234567.6 becomes "1,234,568" under en-US, or "1.234.568" where the culture
            // groups with dots.
            pr.Add(new Chunk(Encabezado.subtotal.ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.PaddingTop = 0;
            // An alignment of 2 right-aligns the amount inside its cell.
            pr.Alignment = 2;
            // The left border on each amount cell builds a vertical divider between labels and
            // amounts, from Subtotal down to Iva.
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);
            float altura_filas_afecto = 0;
            float altura_filas_detalle = 0;

            pr = new Paragraph();
            pr.Add(new Chunk("Afecto", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(Encabezado.afecto.ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            pr.Alignment = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Exento", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(Encabezado.exento.ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            pr.Alignment = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Iva", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(Encabezado.iva.ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            pr.Alignment = 2;
            cell.BorderWidthLeft = 1f;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("Total", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            // The top border on both Total cells draws a rule above the total. The amount cell has
            // no left border here, so the divider stops above this row.
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk(Encabezado.total.ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, BaseColor.Black)));
            cell = new PdfPCell();
            pr.Alignment = 2;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 1f;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.AddElement(pr);
            Col_23.AddCell(cell);

            // Two empty full-width rows in a 5-point font add a little space under Total inside
            // the observation frame's height.
            pr = new Paragraph();
            pr.Add(new Chunk("", FontFactory.GetFont("Arial", 5, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.SetLeading(0, 1f);
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.Colspan = 2;
            cell.AddElement(pr);
            Col_23.AddCell(cell);

            pr = new Paragraph();
            pr.Add(new Chunk("", FontFactory.GetFont("Arial", 5, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.SetLeading(0, 1f);
            cell = new PdfPCell();
            cell.BorderWidthLeft = 0;
            cell.BorderWidthTop = 0;
            cell.BorderWidthRight = 0;
            cell.BorderWidthBottom = 0;
            cell.Colspan = 2;
            cell.AddElement(pr);
            Col_23.AddCell(cell);

            // The nested table becomes the third cell. Its height and the observation cell's
            // height decide the row height of the totals block.
            tableTotales.AddCell(Col_23);



            // Both heights are 0 at this point, so the totals table's top is placed 30
            // points below the body's bottom margin line.
            tableTotales.WriteSelectedRows(
                      0,// first row
                      -1,  // last row
                      document.LeftMargin,
                      writer.PageSize.GetBottom(document.BottomMargin) + altura_filas_afecto + altura_filas_detalle - 30,
                      writer.DirectContent
          );


            // Signature row: three equal columns. The outer two are empty, which keeps the line
            // centred.
            tableHeader = new PdfPTable(3);

            tableHeader.WidthPercentage = 100;
            tableHeader.HorizontalAlignment = 1;
            tableHeader.SpacingBefore = 10F;
            widths = new float[] { 33f, 34f, 33f };
            tableHeader.SetWidths(widths);
            tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            pr = new Paragraph();
            pr.Add(new Chunk("", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.Border = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);
            Paragraph p85 = new Paragraph();
            // The approver text comes straight before the underscores with no separator, and the
            // caption "Aprobada por" sits on the next line.
            p85.Add(new Chunk(Encabezado.autoriza + "________________________\nAprobada por", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            p85.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
            p85.SetLeading(0, 1.2f);
            Paragraph p83 = new Paragraph();
            p83.Add(p85);
            p83.Alignment = 1;
            cell = new PdfPCell();
            cell.Border = 0;
            cell.AddElement(p83);
            tableHeader.AddCell(cell);
            pr = new Paragraph();
            pr.Add(new Chunk("", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
            pr.Alignment = 0;
            cell = new PdfPCell();
            cell.Border = 0;
            cell.AddElement(pr);
            tableHeader.AddCell(cell);


            // Top edge 140 points below the bottom-margin line, while the totals start 30 points
            // below it. The totals therefore have 110 points before they reach the signature. With
            // a 200-point bottom margin, the totals top is at 170 and the signature top at 60.
            tableHeader.WriteSelectedRows(
                       0,// first row
                       -1,  // last row
                       document.LeftMargin,
                       writer.PageSize.GetBottom(document.BottomMargin) - 140,
                       writer.DirectContent
           );


        }
    }
}
