/*
 * Exercises quotes end to end against the running application: saving one through the page's form
 * post, reading it back from the tables, the client's quote list and the line JSON, rendering its
 * PDF and mailing that PDF. Most tests call Guardar, which resets the client and products and
 * posts a fresh quote, so each gets its own registro while the client's phone stays fixed. The
 * last tests repeat the calls with no login and check that nothing is saved or shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    public class CotizacionesTests
    {
        /// <summary>
        /// Fixed client phone shared by these tests; Guardar deletes and reinserts its client each
        /// time.
        /// </summary>
        const string Telefono = "912000012";

        // The client, its two products and the company row of the PDF header; then a quote posted by the page's form,
        // of two ticked lines, or of the first line ticked and the second left blank.
        static string Guardar(Sesion s, bool soloPrimera = false)
        {
            // The client is deleted and inserted anew so its name, address and email match what
            // the PDF test expects.
            Bd.Ejecutar("DELETE FROM clientes WHERE telefono=@p0", Telefono);
            Bd.Ejecutar("INSERT clientes SET nombre='Cliente Cotiza', direccion='Calle Doce 12', comuna='Providencia', ciudad='Santiago', giro='Restaurant', email='cli12@normeria.local', telefono=@p0", Telefono);
            // REPLACE fixes the two products' prices at 5000 and 11000 whatever earlier runs left
            // behind.
            Bd.Ejecutar("REPLACE productos SET codigo='COT12A', nombre='Reineta', unidad='KG', precio=5000, pesogrs=1000");
            Bd.Ejecutar("REPLACE productos SET codigo='COT12B', nombre='Salmon', unidad='KG', precio=11000, pesogrs=1000");
            // The company row is added only when the table in the second database is empty, so an
            // existing company is kept and no test checks its fields.
            Bd.Ejecutar(Bd.Remota, "INSERT empresa (rut, nombre, giro, direccion, ciudad, comuna, telefonos, email) SELECT '76000012-3', 'NormeRia SpA', 'Pesca', 'Costanera 1', 'Puerto Montt', 'Puerto Montt', '652220000', 'c@normeria.local' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM empresa)");
            var pagina = s.Get("Cotizaciones/partialCotizaciones?telefono=" + Telefono);
            // The page must already render indexed cart fields and a carrito.Index checkbox, the
            // form shape that the post below imitates.
            Assert.Contains("name=\"carrito[1].valor\"", pagina);
            Assert.Contains("<input type=\"checkbox\" name=\"carrito.Index\" value=\"1\" />", pagina);
            // Two lines give 2 x 5000 + 1 x 11000 = 21000; the first alone gives 10000.
            var subtotal = soloPrimera ? 10000 : 21000;
            // IVA and total use integer arithmetic: 21000 * 19 / 100 = 3990 and 21000 * 119 / 100
            // = 24990, or 1900 and 11900 for 10000.
            var campos = new List<string> { "datos_clienes_obj.telefono", Telefono, "datos_clienes_obj.nombre", "Cliente Cotiza", "datos_clienes_obj.direccionenvio", "Despacho 5",
                "datos_clienes_obj.comunaenvio", "Providencia", "datos_clienes_obj.condominioenvio", "", "datos_clienes_obj.subtotal", subtotal.ToString(),
                "datos_clienes_obj.descuento", "0", "datos_clienes_obj.afecto", subtotal.ToString(), "datos_clienes_obj.exento", "0", "datos_clienes_obj.porc_iva", "19",
                "datos_clienes_obj.iva", (subtotal * 19 / 100).ToString(), "datos_clienes_obj.total", (subtotal * 119 / 100).ToString(), "datos_clienes_obj.observacion", "Entrega martes" };
            var nombres = new[] { "codigo", "detalle", "cantidad", "unidad", "precio", "descuento1", "valor", "obsdet" };
            // With soloPrimera the second line keeps its field names but every value is blank.
            var lineas = new[] { new[] { "COT12A", "Reineta", "2", "KG", "5000", "0", "10000", "fileteada" },
                soloPrimera ? nombres.Select(n => "").ToArray() : new[] { "COT12B", "Salmon", "1", "KG", "11000", "0", "11000", "" } };
            for (int l = 0; l < lineas.Length; l++)
            {
                if (lineas[l][0] != "")
                    campos.AddRange(new[] { "carrito.Index", l.ToString() });
                campos.AddRange(nombres.SelectMany((n, i) => new[] { "carrito[" + l + "]." + n, lineas[l][i] }));
            }
            return s.Post("Cotizaciones/GuardarCotizacion", campos.ToArray());
        }

        /// <summary>
        /// Reads the digits after "res": in the save answer, the new quote's registro; with no
        /// match it returns an empty string.
        /// </summary>
        static string Registro(string respuesta)
        {
            return Regex.Match(respuesta, "\"res\":(\\d+)").Groups[1].Value;
        }

        [Fact]
        public void Guardar_una_cotizacion_de_dos_lineas_toma_el_numero_siguiente()
        {
            var s = Sesion.Ingresar();
            var antes = int.Parse(Bd.Valor("SELECT IFNULL(MAX(numero),0) FROM cotizaciones0") ?? "0");
            var respuesta = Guardar(s);
            Assert.Contains("\"url\":\"/Cotizaciones/genera_report_cotizacion\"", respuesta);
            var registro = Registro(respuesta);
            var fila = Bd.Tabla("SELECT numero, telefono, cliente, direccionenvio, subtotal, iva, total, obs, fecha = CURDATE() FROM cotizaciones WHERE registro=@p0", registro).Rows[0];
            // The counter in cotizaciones0 must equal the number just given to the quote, and that
            // number must exceed the previous maximum.
            Assert.Equal(Bd.Valor("SELECT numero FROM cotizaciones0"), fila[0].ToString());
            Assert.True(int.Parse(fila[0].ToString()) > antes);
            // The last column is fecha = CURDATE(), which reads 1 when the quote is dated today.
            Assert.Equal(Telefono + "|Cliente Cotiza|Despacho 5|21000|3990|24990|Entrega martes|1", string.Join("|", fila.ItemArray.Skip(1)));
            var lineas = Bd.Tabla("SELECT codigo, detalle, cantidad, precio, valor, anulado, telefono FROM cotizacionesd WHERE registro=@p0 ORDER BY codigo", registro);
            Assert.Equal("COT12A|Reineta|2|5000|10000|0|" + Telefono + ";COT12B|Salmon|1|11000|11000|0|" + Telefono,
                string.Join(";", lineas.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray))));
        }

        [Fact]
        public void La_cotizacion_aparece_entre_las_del_cliente_con_su_total_y_sus_lineas()
        {
            var s = Sesion.Ingresar();
            var registro = Registro(Guardar(s));
            var numero = Bd.Valor("SELECT numero FROM cotizaciones WHERE registro=@p0", registro);
            var lista = s.Get("Cotizaciones/partialCotizaciones?telefono=" + Telefono);
            // The list shows registro, number, today's date as dd/MM/yyyy and the total 24990, in
            // that column order.
            Assert.Contains("<tr><td>" + registro + "</td><td>" + numero + "</td><td>" + DateTime.Today.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "</td><td>24990</td>", lista);
            Assert.Contains("href=\"/Cotizaciones/GetCotizacion?registro=" + registro + "\"", lista);
            Assert.DoesNotContain("<td>" + registro + "</td>", s.Get("Cotizaciones/partialCotizaciones?telefono=999000012"));
            var lineas = s.Get("Cotizaciones/GetCotizacion?registro=" + registro);
            Assert.Contains("\"codigo\":\"COT12A\",\"detalle\":\"Reineta\",\"cantidad\":2", lineas);
            Assert.Contains("\"codigo\":\"COT12B\",\"detalle\":\"Salmon\",\"cantidad\":1", lineas);
            Assert.Contains("\"precio\":11000,\"valor\":11000", lineas);
            Assert.Contains("\"pesogrs\":\"1000\"", lineas);
            Assert.Equal(2, Regex.Matches(lineas, "\"anulado\":\"0\"").Count);
        }

        [Fact]
        public void El_pdf_de_una_cotizacion_de_una_linea_muestra_el_cliente_la_linea_y_los_totales()
        {
            var s = Sesion.Ingresar();
            var registro = Registro(Guardar(s, true));
            Assert.Equal("COT12A", Bd.Valor("SELECT GROUP_CONCAT(codigo) FROM cotizacionesd WHERE registro=@p0", registro));
            var numero = Bd.Valor("SELECT numero FROM cotizaciones WHERE registro=@p0", registro);
            // The report URL takes no registro; it is fetched right after Guardar in the same
            // session and must show that quote's number.
            var texto = Archivos.TextoPdf(s.Bytes("Cotizaciones/genera_report_cotizacion"));
            Assert.Contains("COTIZACI", texto);
            Assert.Contains("N°: " + numero, texto);
            Assert.Contains("Señores  : Cliente Cotiza", texto);
            Assert.Contains("Teléfono: " + Telefono, texto);
            Assert.Contains("Dirección : Calle Doce 12", texto);
            Assert.Contains("Email: cli12@normeria.local", texto);
            // TextoPdf joins a page's text pieces with nothing between them, so this is code,
            // detail, quantity, unit, price, discount, value and line note run together, with dots
            // for thousands and commas for decimals.
            Assert.Contains("COT12AReineta2,00KG5.000,00010.000fileteada", texto);
            Assert.DoesNotContain("COT12B", texto);
            // Totals of the one-line quote: 10000, then 1900 of IVA, then 11900.
            Assert.Contains("Subtotal10.000", texto);
            Assert.Contains("Iva 19%1.900", texto);
            Assert.Contains("Total11.900", texto);
            Assert.Contains("OBSERVACIÓN: Entrega martes", texto);
        }

        [Fact]
        public void El_correo_llega_al_cliente_con_el_pdf()
        {
            // Points the mail settings at a local SMTP server on port 2525, whose messages the
            // tests read back as files.
            Bd.Ejecutar("UPDATE parametros SET smtp='localhost', puerto=2525, email='normeria@localhost', password='normeria'");
            var s = Sesion.Ingresar();
            Guardar(s);
            // The PDF is produced before sending, since the send call names only the recipient.
            s.Bytes("Cotizaciones/genera_report_cotizacion");
            // A fresh address per run lets Correo find exactly one message; SingleOrDefault would
            // throw on two.
            var destinatario = "cot" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@cliente.local";
            Assert.Contains("{\"resp\":\"1\",\"msg\":\"\"}", s.Get("Cotizaciones/EnviaCotizacionCliente?destinatario=" + destinatario));
            var mensaje = Archivos.Correo(destinatario);
            Assert.NotNull(mensaje);
            Assert.Contains("X-MailFrom: " + Bd.Valor("SELECT email FROM parametros"), mensaje);
            Assert.Contains("Subject: Adjuntamos Cotizacion", mensaje);
            // Finds the part named Cotizacion.Pdf, skips its remaining header lines up to the
            // blank line and captures the base64 body that follows.
            var adjunto = Regex.Match(mensaje, "name=\"?Cotizacion.Pdf\"?[^\\n]*\\r?\\n(?:[^\\r\\n]+\\r?\\n)*\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
            Assert.True(adjunto.Success, mensaje);
            var texto = Archivos.TextoPdf(Convert.FromBase64String(adjunto.Groups[1].Value));
            Assert.Contains("Señores  : Cliente Cotiza", texto);
            // The attachment is the two-line quote, so its total is 24.990.
            Assert.Contains("Total24.990", texto);
        }

        [Fact]
        public void El_correo_a_una_direccion_vacia_no_se_envia_y_sin_sesion_responde_menos_uno()
        {
            var s = Sesion.Ingresar();
            Guardar(s);
            s.Bytes("Cotizaciones/genera_report_cotizacion");
            // The message count is taken before the call, so an unchanged count proves nothing was
            // sent for the empty address.
            var cuantos = Archivos.Correos().Length;
            Assert.Equal("{\"resp\":\"Email vacio..!!\",\"msg\":\"\"}", s.Get("Cotizaciones/EnviaCotizacionCliente?destinatario="));
            Assert.Equal(cuantos, Archivos.Correos().Length);
            // A session with no login gets resp -1 as a number, not as text.
            Assert.Equal("{\"resp\":-1}", new Sesion().Get("Cotizaciones/EnviaCotizacionCliente?destinatario=cli12@normeria.local"));
        }

        [Fact]
        public void Sin_sesion_no_se_guarda_la_cotizacion()
        {
            var anon = new Sesion();
            var antes = Bd.Valor("SELECT COUNT(*) FROM cotizaciones");
            var respuesta = anon.Post("Cotizaciones/GuardarCotizacion", "datos_clienes_obj.telefono", Telefono, "datos_clienes_obj.total", "1",
                "carrito[0].codigo", "COT12A", "carrito[0].valor", "1");
            // An anonymous save answers res -3, and the row count of cotizaciones stays the same.
            Assert.Contains("\"res\":-3", respuesta);
            Assert.Equal(antes, Bd.Valor("SELECT COUNT(*) FROM cotizaciones"));
        }

        [Fact]
        public void Sin_sesion_no_se_ven_las_cotizaciones_ni_sus_lineas()
        {
            var registro = Registro(Guardar(Sesion.Ingresar()));
            var anon = new Sesion();
            // Both the line JSON and the client's quote list answer resp -1 without a login.
            Assert.Equal("{\"resp\":-1}", anon.Get("Cotizaciones/GetCotizacion?registro=" + registro));
            Assert.Equal("{\"resp\":-1}", anon.Get("Cotizaciones/partialCotizaciones?telefono=" + Telefono));
        }
    }
}
