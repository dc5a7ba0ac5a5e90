/*
 * Draws a fixed header and footer on every page of an inventory adjustment PDF through
 * iTextSharp's page event hook. The constructor stores the logo bytes and the inventory record.
 * OnEndPage runs as each page closes and builds two tables. The three-column header holds the
 * logo, the company details from Funciones, and a boxed RUT, title and number block with the city
 * and date. The footer holds the observations, the total and a warehouse sign-off. Both tables are
 * written straight onto the page's direct content outside the margins, and they are rebuilt on
 * every page.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NormeRia.Models;

namespace NormeRia.Clases
{
    /// <summary>
    /// Only OnEndPage is overridden, so the other page events keep the empty behaviour of
    /// PdfPageEventHelper.
    /// </summary>
    public class HeaderFooterInventario : PdfPageEventHelper
    {
        /// <summary>
        /// Raw image bytes are handed to Image.GetInstance on every page, so they must be in a
        /// format iTextSharp can read.
        /// </summary>
        byte[] logo_img;
        /// <summary>
        /// Supplies fecha, numero, obs and total to the header and footer.
        /// </summary>
        InventarioMaestroModels InventarioMaestro;
        Funciones funciones = new Funciones();
        public HeaderFooterInventario(byte[] logoimg, InventarioMaestroModels inventario)
        {
            logo_img = logoimg;
            InventarioMaestro = inventario;
        }

        /// <summary>
        /// The header is drawn above the top margin and the footer below the bottom margin, so the
        /// document's margins must leave room for both.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(logo_img);
            // Forces the logo to 80 by 50 points whatever its aspect ratio, so other proportions
            // are stretched.
            logo.ScaleAbsolute(80f, 50f);
            PdfPTable header = new PdfPTable(3);
            header.DefaultCell.Border = 0;
            header.WidthPercentage = 100;
            header.HorizontalAlignment = 1;
            // These are relative column weights. With a content width of 500 points they give
            // columns of 100, 250 and 150.
            float[] widths = new float[] { 20, 50, 30 };
            header.SetWidths(widths);
            // WriteSelectedRows needs an absolute width; WidthPercentage only applies when a table
            // is added to the document flow. TotalHeight is also only meaningful once this is set.
            header.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            Paragraph prrafohead = new Paragraph();
            PdfPCell cellhead = new PdfPCell();
            cellhead.AddElement(logo);
            cellhead.Border = 0;
            header.AddCell(cellhead);
            // Expects at least eight entries in this fixed order; a shorter array throws
            // IndexOutOfRangeException.
            string[] datos = funciones.ObtieneDatosEmpresa();
            string rut = datos[0];
            string empresa = datos[1];
            string giro = datos[2];
            string casamatriz = datos[3];
            string ciudad = datos[4];
            string fono = datos[5];
            string localidad = datos[6];
            string email = datos[7];
            //-------------------
            string rut_head = funciones.formatearRut(rut);

            // fecha is parsed with the current culture, here and twice more below; an unparseable
            // value throws FormatException and stops the page from closing. The result reads as
            // city, day, upper-cased month name and year.
            string meshead = funciones.MonthName(DateTime.Parse(InventarioMaestro.fecha).Month).ToUpper();
            string dia = DateTime.Parse(InventarioMaestro.fecha).Day.ToString();
            string ciudadFechaInv = ciudad.ToUpper() + ", " + dia + " " + meshead + " " + DateTime.Parse(InventarioMaestro.fecha).Year.ToString();

            Paragraph linea = new Paragraph();
            // An empty paragraph that is reused below as a spacer between the company lines.
            linea.Add(new Chunk(""));
            linea.Alignment = Element.ALIGN_CENTER;

            Paragraph prempresa = new Paragraph();
            prempresa.Add(new Chunk(empresa, FontFactory.GetFont("Arial", 14, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            prempresa.Alignment = Element.ALIGN_CENTER;


            Paragraph prrubro = new Paragraph();
            prrubro.Add(new Chunk("\nGIRO: " + giro, FontFactory.GetFont("Arial", 7, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            prrubro.Alignment = Element.ALIGN_CENTER;
            prrubro.SetLeading(0, 1);

            Paragraph prCasa = new Paragraph();
            prCasa.Add(new Chunk("CASA MATRIZ: " + casamatriz, FontFactory.GetFont("Arial", 7, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            prCasa.Alignment = Element.ALIGN_CENTER;
            prCasa.SetLeading(0, 1);

            Paragraph prEmail = new Paragraph();
            prEmail.Add(new Chunk("EMAIL: " + email, FontFactory.GetFont("Arial", 7, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            prEmail.Alignment = Element.ALIGN_CENTER;
            prEmail.Leading = 15;

            Paragraph prTelefono = new Paragraph();
            prTelefono.Add(new Chunk("FONO: " + fono, FontFactory.GetFont("Arial", 7, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            prTelefono.Alignment = Element.ALIGN_CENTER;

            Paragraph prDatosEmpresa = new Paragraph();
            // A multiplied leading of 10.9 on the outer paragraph spreads the nested company lines
            // apart.
            prDatosEmpresa.SetLeading(0, 10.9f);
            prDatosEmpresa.Add(prempresa);
            prDatosEmpresa.Add(linea);
            prDatosEmpresa.Add(prrubro);
            prDatosEmpresa.Add(linea);
            prDatosEmpresa.Add(prCasa);
            prDatosEmpresa.Add(linea);
            prDatosEmpresa.Add(prEmail);
            prDatosEmpresa.Add(linea);
            prDatosEmpresa.Add(prTelefono);

            cellhead = new PdfPCell();
            cellhead.AddElement(prDatosEmpresa);
            cellhead.Border = 0;
            header.AddCell(cellhead);

            //---------------CELDA DE ORDEN DE COMPRA-----------
            //---------------INICIO TABLA------------------
            PdfPTable nested = new PdfPTable(1);
            // A single-column table that becomes the third header cell, stacking the boxed block
            // above the city and date line.
            nested.WidthPercentage = 100;
            nested.HorizontalAlignment = 1;
            nested.DefaultCell.Border = 0;
            float[] widthsOrd = new float[] { 100f };
            nested.SetWidths(widthsOrd);

            Paragraph parrafoRut = new Paragraph();
            parrafoRut.Add(new Chunk("RUT: " + rut_head, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            parrafoRut.Alignment = Element.ALIGN_CENTER;

            Paragraph parrafoCotizacion = new Paragraph();
            parrafoCotizacion.Add(new Chunk("AJUSTE INVENTARIO", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            parrafoCotizacion.Alignment = Element.ALIGN_CENTER;

            Paragraph parrafoCotNo = new Paragraph();
            parrafoCotNo.Add(new Chunk("N°: " + InventarioMaestro.numero, FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            parrafoCotNo.Alignment = Element.ALIGN_CENTER;

            Paragraph pardatosCot = new Paragraph();
            pardatosCot.SetLeading(0, 5.9f);
            pardatosCot.Add(parrafoRut);
            pardatosCot.Add(parrafoCotizacion);
            pardatosCot.Add(parrafoCotNo);

            cellhead = new PdfPCell();
            cellhead.AddElement(pardatosCot);
            cellhead.PaddingTop = 10;
            cellhead.PaddingBottom = 20;
            // A 2-point border draws the box around the RUT, document title and number.
            cellhead.BorderWidth = 2;
            nested.AddCell(cellhead);

            prrafohead = new Paragraph();
            prrafohead.Add(new Chunk(ciudadFechaInv, FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            prrafohead.Alignment = Element.ALIGN_CENTER;
            cellhead = new PdfPCell();
            cellhead.AddElement(prrafohead);
            cellhead.Border = 0;
            nested.AddCell(cellhead);

            // Adding the nested table as a cell fills the third column and completes the header's
            // only row.
            header.AddCell(nested);
            //---------------FIN TABLA------------------

            float cellHeight2 = header.TotalHeight + 20;
            // WriteSelectedRows draws downward from the given y. Starting at the top-margin line
            // plus the table height plus 20 places the header's bottom edge 20 points above that
            // line.
            header.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + cellHeight2, writer.DirectContent);

            //--------------------------FOOTER----------------------------------
            PdfPTable footer = new PdfPTable(3);
            footer.WidthPercentage = 100;
            footer.HorizontalAlignment = 1;
            footer.SpacingBefore = 10;
            footer.SpacingAfter = 10;
            float[] widthsfooter = new float[] { 30, 40, 30 };
            footer.SetWidths(widthsfooter);
            // As with the header, an absolute width is needed because the footer is written at
            // fixed coordinates.
            footer.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            Paragraph prrafoobs = new Paragraph();
            prrafoobs.Add(new Chunk(InventarioMaestro.obs, FontFactory.GetFont("Arial", 6, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black)));
            prrafoobs.Alignment = 0;

            Paragraph prrafonada = new Paragraph();

            Paragraph prObsText = new Paragraph();
            // Leading is set before prrafoobs is added to prObsText, so the 1.2 multiplier takes
            // effect for the observation text.
            prrafoobs.SetLeading(0, 1.2f);
            prObsText.Add(prrafonada);
            prObsText.Add(prrafoobs);

            PdfPCell celdaNetoObser = new PdfPCell();
            celdaNetoObser.Border = 0;
            // Spanning two columns gives the observations the 30 plus 40 share; nested2 fills the
            // remaining 30.
            celdaNetoObser.Colspan = 2;
            celdaNetoObser.BorderWidthLeft = 1f;
            celdaNetoObser.BorderWidthTop = 1f;
            celdaNetoObser.BorderWidthRight = 0f;
            celdaNetoObser.BorderWidthBottom = 1f;
            celdaNetoObser.AddElement(prObsText);
            footer.AddCell(celdaNetoObser);

            //----------tablelitaa
            PdfPTable nested2 = new PdfPTable(2);
            nested2.WidthPercentage = 100;
            nested2.HorizontalAlignment = 1;
            nested2.DefaultCell.Border = 0;
            float[] widthstabla = new float[] { 50f, 50f };
            nested2.SetWidths(widthstabla);

            Paragraph prrafoTotal = new Paragraph();
            prrafoTotal.Add(new Chunk("Total", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            PdfPCell celNomTotal = new PdfPCell();
            celNomTotal.BorderWidthLeft = 0f;
            celNomTotal.BorderWidthTop = 0f;
            celNomTotal.BorderWidthRight = 0f;
            celNomTotal.BorderWidthBottom = 1f;
            celNomTotal.AddElement(prrafoTotal);
            nested2.AddCell(celNomTotal);

            Paragraph prrafoTotalNum = new Paragraph();
            // N0 rounds to whole units and groups thousands with the current culture. Under en-US,
            // for example, 1234567.4 prints as 1,234,567.
            prrafoTotalNum.Add(new Chunk(InventarioMaestro.total.ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            PdfPCell celTotalNum = new PdfPCell();
            prrafoTotalNum.Alignment = Element.ALIGN_RIGHT;
            celTotalNum.BorderWidthLeft = 1f;
            celTotalNum.BorderWidthTop = 0f;
            celTotalNum.BorderWidthRight = 0f;
            celTotalNum.BorderWidthBottom = 1f;
            celTotalNum.AddElement(prrafoTotalNum);
            nested2.AddCell(celTotalNum);

            Paragraph prrafoFirma = new Paragraph();
            // The three leading line breaks leave blank space above the label for a handwritten
            // signature.
            prrafoFirma.Add(new Chunk("\n\n\nV.B.Bodega", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.Black)));
            prrafoFirma.Alignment = 1;
            PdfPCell celdaFirma = new PdfPCell();
            celdaFirma.BorderWidthLeft = 0f;
            celdaFirma.PaddingTop = 0f;
            // Spanning both nested2 columns puts the sign-off on its own row beneath the Total
            // row.
            celdaFirma.Colspan = 2;
            celdaFirma.BorderWidthTop = 0f;
            celdaFirma.BorderWidthRight = 0f;
            celdaFirma.BorderWidthBottom = 0f;
            celdaFirma.AddElement(prrafoFirma);
            nested2.AddCell(celdaFirma);

            // This nested table is the footer's third cell. The footer is then written with its
            // top edge 50 points below the bottom-margin line.
            footer.AddCell(nested2);


            //----------fintablelitaa


            footer.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetBottom(document.BottomMargin) - 50, writer.DirectContent);
        }
    }
}
