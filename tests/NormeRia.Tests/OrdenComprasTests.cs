/*
 * Exercises the purchase-order flow end to end: number lookup, product search and creation,
 * preview, save, line removal with recalculated totals, approval or rejection, the dated lists,
 * their PDFs, and emailing a PDF to the supplier. Preparar gives each test its own supplier RUT
 * and shared fixtures, Guardar posts the save form, and Crear combines the two and returns the new
 * order number. Formulario and Pdf replay the hidden forms found in a list page, so tests must
 * first fetch the list that holds the order. Text checks on PDFs depend on what Archivos.TextoPdf
 * extracts, and mail checks depend on a message being captured for the address used.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    public class OrdenComprasTests
    {
        /// <summary>
        /// Today's date in yyyy-MM-dd is the format the list filters take; the save form posts
        /// dd-MM-yyyy, and the lists print dd/MM/yyyy.
        /// </summary>
        static readonly string Hoy = DateTime.Now.ToString("yyyy-MM-dd");

        // Two lines: OCT-A 3 x 5000 (afecto) and OCT-B 10 x 1000 (exento).
        static readonly string[] Lineas = {
            "ordenesd[0].codigo", "OCT-A", "ordenesd[0].cantidad", "3", "ordenesd[0].unidad", "KG", "ordenesd[0].detalle", "Jurel OC", "ordenesd[0].observacion", "",
            "ordenesd[0].precio", "5000", "ordenesd[0].desc1", "0", "ordenesd[0].valor", "15000", "ordenesd[0].ex", "0",
            "ordenesd[1].codigo", "OCT-B", "ordenesd[1].cantidad", "10", "ordenesd[1].unidad", "KG", "ordenesd[1].detalle", "Sal OC", "ordenesd[1].observacion", "",
            "ordenesd[1].precio", "1000", "ordenesd[1].desc1", "0", "ordenesd[1].valor", "10000", "ordenesd[1].ex", "1" };

        // A supplier of its own (rut-5, no orders left) with payment and delivery conditions, the two products, and the company row of the PDFs.
        static void Preparar(int rut)
        {
            // Lines are found through their orders' numbers, so they must be deleted before the
            // orders themselves.
            Bd.Ejecutar("DELETE FROM ordenesd WHERE numero IN (SELECT numero FROM ordenes WHERE rut=@p0)", rut);
            Bd.Ejecutar("DELETE FROM ordenes WHERE rut=@p0", rut);
            Bd.Ejecutar("DELETE FROM proveedores WHERE rut=@p0", rut);
            // These inserts add the payment and delivery conditions only when missing, so repeated
            // runs do not pile up duplicates.
            Bd.Ejecutar("INSERT condicionesp (nombre) SELECT 'CONTADO OC' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM condicionesp WHERE nombre='CONTADO OC')");
            Bd.Ejecutar("INSERT condicionese (nombre) SELECT 'BODEGA OC' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM condicionese WHERE nombre='BODEGA OC')");
            // The supplier points at the highest referencia carrying each condition name, and
            // these are the conditions the PDF later prints.
            Bd.Ejecutar("INSERT proveedores SET rut=@p0, dv='5', nombre=@p1, direccion='Muelle 9', telefonos='65-2000', email='ventas@prov.local', " +
                "condiciondep=(SELECT MAX(referencia) FROM condicionesp WHERE nombre='CONTADO OC'), condiciondee=(SELECT MAX(referencia) FROM condicionese WHERE nombre='BODEGA OC')", rut, "Pesquera OC " + rut);
            Bd.Ejecutar("REPLACE productos SET codigo='OCT-A', nombre='Jurel OC', unidad='KG'");
            Bd.Ejecutar("REPLACE productos SET codigo='OCT-B', nombre='Sal OC', unidad='KG'");
            // The company row is inserted only when the table is empty, so an existing company
            // name is kept; that is why the PDF test reads the name from the database.
            Bd.Ejecutar("INSERT empresa (rut, nombre, giro, direccion, ciudad, comuna, telefonos, email) SELECT '76000009-3', 'NormeRia SpA', 'Pesca', 'Costanera 1', 'Puerto Montt', 'Puerto Montt', '652220000', 'c@normeria.local' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM empresa)");
        }

        // The save as the preview page's form posts it; answers the JSON.
        static string Guardar(Sesion s, int rut, params string[] lineas)
        {
            // The supplier's condition references are read back so the save posts the same values
            // the preview page would carry.
            var condiciones = Bd.Tabla("SELECT condiciondep, condiciondee FROM proveedores WHERE rut=@p0", rut).Rows[0];
            // The totals are fixed strings matching the default lines: afecto 15000, exento 10000,
            // subtotal 25000, IVA 4750 (0.19 × 25000), total 29750. They are not derived from the
            // lines actually passed. When no lines are given, Lineas is used.
            return s.Post("OrdenCompras/GuardarOrden", new[] { "fecha", DateTime.Now.ToString("dd-MM-yyyy"), "rutproveedor", rut + "-5", "proveedor", "Pesquera OC " + rut,
                "condiciondep", condiciones[0].ToString(), "condiciondee", condiciones[1].ToString(), "subtotal", "25000", "afecto", "15000", "exento", "10000",
                "iva", "4750", "total", "29750", "obs", "urgente", "plazo", "5" }.Concat(lineas.Length > 0 ? lineas : Lineas).ToArray());
        }

        static string Crear(Sesion s, int rut)
        {
            Preparar(rut);
            var r = Guardar(s, rut);
            // Here existe is a JSON number; the PDF endpoints answer it as a string.
            Assert.Contains("\"existe\":1", r);
            return Regex.Match(r, "\"numeroneworden\":(\\d+)").Groups[1].Value;
        }

        // The name/value pairs of the list's form that posts to accion for this order, as the browser sends them.
        static string[] Formulario(string html, string accion, string numero)
        {
            // Without RegexOptions.Singleline, '.' does not match newlines, so each form must sit
            // on one line of the HTML. Single throws unless exactly one form of that action
            // carries this order number.
            var form = Regex.Matches(html, "<form method=\"post\" action=\"/OrdenCompras/" + accion + "\">(.*?)</form>").Cast<Match>()
                .Single(m => m.Value.Contains("name=\"numero\" value=\"" + numero + "\"")).Groups[1].Value;
            // Field values are HTML-decoded so they post as the browser would send them.
            return Regex.Matches(form, "name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) }).ToArray();
        }

        // Posts the PDF form of the list, then opens the URL it answers, as the page does.
        static byte[] Pdf(Sesion s, string lista, string accion, string numero)
        {
            var r = s.Post("OrdenCompras/" + accion, Formulario(lista, accion, numero));
            Assert.Contains("\"existe\":\"1\"", r);
            // Regex.Unescape undoes JSON escapes in the returned URL, such as "\/", before the
            // file is downloaded.
            return s.Bytes(Regex.Unescape(Regex.Match(r, "\"url\":\"([^\"]+)\"").Groups[1].Value));
        }

        /// <summary>
        /// An empty rut lists approved orders from all suppliers for today.
        /// </summary>
        static string Aprobadas(Sesion s) { return s.Get("OrdenCompras/partialListadoOrdenesAprobadas?fechainicio=" + Hoy + "&fechacorte=" + Hoy + "&rut="); }

        [Fact]
        public void Crear_una_orden_numero_busqueda_producto_nuevo_vista_previa_y_grabado()
        {
            Preparar(77009101);
            var s = Sesion.Ingresar();
            // The new-order form is expected to offer at least a third line row (index 2).
            Assert.Contains("name=\"ordenesd[2].ex\"", s.Get("OrdenCompras/GenerarOC"));
            var siguiente = Regex.Match(s.Get("OrdenCompras/GetNumeroOrden"), "\"numeroord\":(\\d+)").Groups[1].Value;
            // The number offered for the next order is the highest existing number plus one, or 1
            // when there are no orders.
            Assert.Equal((int.Parse(Bd.Valor("SELECT IFNULL(MAX(numero), 0) FROM ordenes")) + 1).ToString(), siguiente);
            Assert.Contains("{\"codigo\":\"OCT-A\",\"nombre\":\"Jurel OC\",\"unidad\":\"KG\"", s.Get("OrdenCompras/GetInsumosOC?nombre_insumo=Jurel+OC&codigo="));

            Bd.Ejecutar("DELETE FROM productos WHERE codigo='OCT-N'");
            Assert.Contains("\"existe\":1", s.Post("OrdenCompras/GuardarProducto", "codigo", "OCT-N", "nombreproducto", "Congrio OC", "insumo", "0", "ninsumo", "",
                "precioventa", "1500", "nfamilia", "", "familia", "0", "unidad", "KG", "pesogrs", "0", "presentacion", "0", "indcabezaesquelon", "0", "observaciones", "nuevo"));
            // Fields that are not posted as product columns end up with pack stored as 0.
            Assert.Equal("Congrio OC|KG|1500|0", Bd.Valor("SELECT CONCAT(nombre, '|', unidad, '|', precio, '|', pack) FROM productos WHERE codigo='OCT-N'"));
            Assert.Contains("\"codigo\":\"OCT-N\"", s.Get("OrdenCompras/GetInsumosOC?nombre_insumo=&codigo=OCT-N"));

            // The preview is a GET, so every form field, including each line pair, is escaped into
            // the query string.
            var consulta = "fecha=" + DateTime.Now.ToString("dd-MM-yyyy") + "&rutproveedor=77009101-5&proveedor=Pesquera&nroorden=" + siguiente + "&subtotal=25000";
            for (int i = 0; i < Lineas.Length; i += 2) consulta += "&" + Uri.EscapeDataString(Lineas[i]) + "=" + Uri.EscapeDataString(Lineas[i + 1]);
            var previo = s.Get("OrdenCompras/PrevioConfirmaOrdenesCompra?" + consulta);
            // The preview formats amounts with dots as thousand separators and shows the 0.19
            // rate.
            Assert.Contains("Subtotal: 25.000 | IVA (0.19): 4.750 | Total: 29.750", previo);
            Assert.Contains("name=\"ordenesd[1].codigo\" value=\"OCT-B\"", previo);
            Assert.Contains("name=\"condiciondep\" value=\"" + Bd.Valor("SELECT condiciondep FROM proveedores WHERE rut=77009101") + "\"", previo);

            // The saved number must equal the one offered earlier; any order created by another
            // test in between would break this.
            Assert.Contains("\"existe\":1,\"numeroneworden\":" + siguiente + ",", Guardar(s, 77009101));
            Assert.Equal("77009101|5|Pesquera OC 77009101|25000|15000|10000|4750|29750|0|0|0|urgente|5",
                string.Join("|", Bd.Tabla("SELECT rut, dv, nombre, subtotal, afectoiva, exento, iva, total, vb, anulada, cerrada, obs, plazo FROM ordenes WHERE numero=@p0", siguiente).Rows[0].ItemArray));
            // Lines are numbered from 1 in posted order, keep their exempt flag, and start with
            // recibido 0.
            Assert.Equal("1 OCT-A 3 15000 0 0,2 OCT-B 10 10000 1 0", string.Join(",", Bd.Tabla("SELECT item, codigop, cantidad, valor, ex, recibido FROM ordenesd WHERE numero=@p0 ORDER BY item", siguiente)
                .Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray))));
        }

        [Fact]
        public void Aprobar_muestra_la_orden_y_sus_lineas_quita_una_recalculando_y_acepta()
        {
            var s = Sesion.Ingresar();
            var numero = Crear(s, 77009102);
            Assert.Contains("<td>" + numero + "</td>", s.Get("OrdenCompras/AprobarOC"));
            Assert.Contains("<td>OCT-B</td><td>10</td><td>KG</td><td>Sal OC</td>", s.Get("OrdenCompras/partialListadoDetalleOC?numero=" + numero));
            var referencia = Bd.Valor("SELECT referencia FROM ordenesd WHERE numero=@p0 AND codigop='OCT-B'", numero);
            Assert.Contains("name=\"referencia\" value=\"" + referencia + "\"", s.Get("OrdenCompras/partialListadoDetalleEditaOC?numero=" + numero));

            // Removing the exempt line leaves 15000 afecto, so IVA is 0.19 × 15000 = 2850 and the
            // total is 17850; the header row is updated to match.
            Assert.Equal("{\"existe\":1,\"valor_bruto\":15000,\"valor_total\":17850,\"valor_iva\":2850,\"valor_exento\":0,\"valor_ind\":15000,\"msgerr\":\"\"}",
                s.Post("OrdenCompras/EliminarOrdenD", "numero", numero, "referencia", referencia));
            Assert.Equal("OCT-A", Bd.Valor("SELECT GROUP_CONCAT(codigop) FROM ordenesd WHERE numero=@p0", numero));
            Assert.Equal("15000|15000|0|2850|17850", string.Join("|", Bd.Tabla("SELECT subtotal, afectoiva, exento, iva, total FROM ordenes WHERE numero=@p0", numero).Rows[0].ItemArray));

            // Approval sets vb to 1 and takes the order off the pending approval list.
            Assert.Equal("\"1\"", s.Post("OrdenCompras/AceptarVBuno", "numero", numero));
            Assert.Equal("1|0", Bd.Valor("SELECT CONCAT(vb, '|', anulada) FROM ordenes WHERE numero=@p0", numero));
            Assert.DoesNotContain("<td>" + numero + "</td>", s.Get("OrdenCompras/AprobarOC"));
        }

        [Fact]
        public void La_orden_aprobada_se_lista_por_fechas_y_su_pdf_trae_empresa_proveedor_lineas_y_totales()
        {
            var s = Sesion.Ingresar();
            var numero = Crear(s, 77009103);
            // These two steps repeat the previous test's removal and approval without checking
            // them, so the list below shows the reduced totals.
            s.Post("OrdenCompras/EliminarOrdenD", "numero", numero, "referencia", Bd.Valor("SELECT referencia FROM ordenesd WHERE numero=@p0 AND codigop='OCT-B'", numero));
            s.Post("OrdenCompras/AceptarVBuno", "numero", numero);
            Assert.Contains("name=\"fechainicio\" value=\"" + Hoy + "\"", s.Get("OrdenCompras/OrdenesEmitidas"));
            Assert.Contains("<td>" + numero + "</td>", s.Get("OrdenCompras/partialListadoOrdenesAprobadas?fechainicio=" + Hoy + "&fechacorte=" + Hoy + "&rut=77009103-5"));
            var lista = Aprobadas(s);
            // The row prints date, RUT with check digit, supplier, subtotal, exento, afecto, IVA
            // and total, in that order.
            Assert.Contains("<td>" + numero + "</td><td>" + DateTime.Now.ToString("dd/MM/yyyy") + "</td><td>77009103-5</td><td>Pesquera OC 77009103</td><td>15000</td><td>0</td><td>15000</td><td>2850</td><td>17850</td>", lista);

            var texto = Archivos.TextoPdf(Pdf(s, lista, "ocPDF", numero));
            Assert.Contains(Bd.Valor("SELECT nombre FROM empresa"), texto);
            Assert.Contains("ORDEN DE COMPRAN°: " + numero, texto);
            // The expected PDF text runs labels and values together with no separator, so a layout
            // change or a change in how runs are extracted would break these strings.
            Assert.Contains("Razón Social: Pesquera OC 77009103Rut                 : 77.009.103-5", texto);
            Assert.Contains("Condición de Pago: CONTADO OCPuesto en: BODEGA OCPlazo entrega: 5", texto);
            // Quantity and discount print with a comma and two decimals, amounts with dot thousand
            // separators, and the exempt flag prints as NO or SI.
            Assert.Contains("OCT-AJurel OC3,00KG5.0000,0015.000NO", texto);
            Assert.DoesNotContain("OCT-B", texto);
            Assert.Contains("Subtotal15.000Afecto15.000Exento0Iva2.850Total17.850", texto);
        }

        [Fact]
        public void La_orden_rechazada_deja_la_aprobacion_y_su_pdf_lleva_la_marca()
        {
            var s = Sesion.Ingresar();
            var numero = Crear(s, 77009104);
            // Rejection sets anulada to 1 and stores the observation in obs2, while vb stays 0, so
            // the order leaves both the approval list and the approved list.
            Assert.Equal("\"1\"", s.Post("OrdenCompras/RechazarVBuno", "numero", numero, "observacion", "Precio alto"));
            Assert.Equal("0|1|Precio alto", Bd.Valor("SELECT CONCAT(vb, '|', anulada, '|', obs2) FROM ordenes WHERE numero=@p0", numero));
            Assert.DoesNotContain("<td>" + numero + "</td>", s.Get("OrdenCompras/AprobarOC"));
            Assert.DoesNotContain("<td>" + numero + "</td>", Aprobadas(s));
            Assert.Contains("name=\"fechacorte\" value=\"" + Hoy + "\"", s.Get("OrdenCompras/OrdenesRechazadas"));
            var lista = s.Get("OrdenCompras/partialListadoOrdenesRechazadas?fechainicio=" + Hoy + "&fechacorte=" + Hoy + "&rut=");
            Assert.Contains("<td>urgente</td><td>Precio alto</td>", lista);

            var pdf = Pdf(s, lista, "ocRechazadaPDF", numero);
            var texto = Archivos.TextoPdf(pdf);
            Assert.Contains("N°: " + numero, texto);
            Assert.Contains("Razón Social: Pesquera OC 77009104", texto);
            // A rejected order keeps both lines and the full 29750 total, because no line was
            // removed.
            Assert.Contains("OCT-BSal OC10,00KG1.0000,0010.000SI", texto);
            Assert.Contains("OBSERVACIÓN: Precio alto", texto);
            Assert.Contains("Total29.750", texto);
            // The mark: the image ~/Upload/rechazado.png under the page at 0.72 opacity, besides the logo.
            var crudo = Encoding.GetEncoding(1252).GetString(pdf);
            Assert.Contains("/ca 0.72", crudo);
            // Exactly two image objects are expected: the logo and the rejection mark.
            Assert.Equal(2, Regex.Matches(crudo, "/Subtype/Image").Count);
        }

        [Fact]
        public void El_correo_llega_al_proveedor_con_el_pdf_de_la_orden()
        {
            var s = Sesion.Ingresar();
            var numero = Crear(s, 77009105);
            s.Post("OrdenCompras/AceptarVBuno", "numero", numero);
            // Points the mail settings at a local SMTP port with a sender address that the
            // captured message must carry.
            Bd.Ejecutar("UPDATE parametros SET smtp='localhost', puerto=2525, email='compras@normeria.local', password='clave-oc'");
            var lista = Aprobadas(s);
            // The approved list carries the supplier's email in a hidden destinatario field.
            Assert.Contains("name=\"destinatario\" value=\"ventas@prov.local\"", lista);
            // The order's PDF is produced through the list form before the send is requested; this
            // test keeps that order of calls.
            Pdf(s, lista, "ocPDF", numero);
            // A fresh address per run means Archivos.Correo can only find this run's message.
            var destinatario = "oc" + numero + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@proveedor.local";
            Assert.Equal("{\"existe\":\"1\",\"msgerr\":\"\"}", s.Get("OrdenCompras/EnviaOrdenProveedor?numero=" + numero + "&destinatario=" + destinatario));

            var mensaje = Archivos.Correo(destinatario);
            Assert.NotNull(mensaje);
            Assert.Contains("X-MailFrom: compras@normeria.local", mensaje);
            // The subject is matched in its quoted-printable encoding, with the order number at
            // the end.
            Assert.Contains("Orden=20de=20compra=20N=C2=B0" + numero, mensaje);
            // Captures the base64 body that follows the ORDEN_COMPRAS.pdf headers and a blank
            // line; Convert.FromBase64String skips the line breaks it includes.
            var adjunto = Regex.Match(mensaje, "filename=\"?ORDEN_COMPRAS.pdf\"?\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
            Assert.True(adjunto.Success, mensaje);
            var texto = Archivos.TextoPdf(Convert.FromBase64String(adjunto.Groups[1].Value));
            Assert.Contains("N°: " + numero, texto);
            Assert.Contains("Total29.750", texto);
        }

        [Fact]
        public void El_correo_a_una_direccion_vacia_no_se_envia()
        {
            var s = Sesion.Ingresar();
            var numero = Crear(s, 77009106);
            s.Post("OrdenCompras/AceptarVBuno", "numero", numero);
            Pdf(s, Aprobadas(s), "ocPDF", numero);
            // The captured message count is compared before and after to show that an empty
            // address sends nothing.
            var cuantos = Archivos.Correos().Length;
            Assert.Equal("{\"existe\":\"Email vacio..!!\",\"msgerr\":\"\"}", s.Get("OrdenCompras/EnviaOrdenProveedor?numero=" + numero + "&destinatario="));
            Assert.Equal(cuantos, Archivos.Correos().Length);
        }

        [Fact]
        public void Una_linea_que_falla_deshace_la_orden_entera()
        {
            Preparar(77009107);
            var s = Sesion.Ingresar();
            var lineas = Lineas.ToArray();
            lineas[19] = new string('X', 30); // ordenesd[1].codigo: longer than ordenesd.codigop
            var r = Guardar(s, 77009107, lineas);
            // The failing line turns the whole save into -2, and the counts below show that
            // neither the header nor the first line was kept, even though a number was still
            // returned.
            Assert.Contains("\"existe\":-2", r);
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM ordenes WHERE rut=77009107"));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM ordenesd WHERE numero=@p0", Regex.Match(r, "\"numeroneworden\":(\\d+)").Groups[1].Value));
        }

        [Fact]
        public void Sin_sesion_la_vista_previa_el_grabado_y_la_aprobacion_responden_menos_uno()
        {
            Preparar(77009108);
            var anon = new Sesion();
            // Without a session the preview answers a bare -1, while the save answers a JSON
            // object.
            Assert.Equal("-1", anon.Get("OrdenCompras/PrevioConfirmaOrdenesCompra?fecha=01-01-2026&rutproveedor=77009108-5&proveedor=X&nroorden=1&subtotal=1"));
            Assert.Equal("{\"existe\":-1}", Guardar(anon, 77009108));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM ordenes WHERE rut=77009108"));

            // Nor do quitting a line, approving or rejecting an order.
            var numero = Crear(Sesion.Ingresar(), 77009109);
            var referencia = Bd.Valor("SELECT referencia FROM ordenesd WHERE numero=@p0 AND codigop='OCT-B'", numero);
            Assert.Equal("{\"existe\":-1}", anon.Post("OrdenCompras/EliminarOrdenD", "numero", numero, "referencia", referencia));
            Assert.Equal("-1", anon.Post("OrdenCompras/AceptarVBuno", "numero", numero));
            Assert.Equal("-1", anon.Post("OrdenCompras/RechazarVBuno", "numero", numero, "observacion", "Sin sesion"));
            // Both lines, vb 0, anulada 0 and the original 29750 total show that none of the
            // anonymous calls changed the order.
            Assert.Equal("2|0|0|29750", Bd.Valor("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM ordenesd WHERE numero=@p0), vb, anulada, total) FROM ordenes WHERE numero=@p0", numero));
        }
    }
}
