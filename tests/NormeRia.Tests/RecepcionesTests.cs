/*
 * Tests of receiving purchase-order deliveries into a warehouse (bodega) through the Recepciones
 * pages. Preparar builds an approved one-line order with its own supplier, product and bodega
 * number for each test, clearing rows from earlier runs first, and Recibir posts the receipt form
 * for a given quantity and price. The checks read back the receipt header (libro), its lines
 * (librod), the received quantity on the order line and the stock with its weighted cost, and also
 * the pending-order list, the receipt PDF, rollback on a failing line and the answer without a
 * session.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace NormeRia.Tests
{
    public class RecepcionesTests
    {
        // An approved order (vb=1) of one line of 10 units at 1000, its supplier and product, on a bodega of its own.
        private static void Preparar(int orden, int rut, string codigo, int bodega)
        {
            // Rows are cleared by this test's bodega, order, rut and codigo only, detail tables
            // before their headers.
            Bd.Ejecutar("DELETE FROM librod WHERE bodega=@p0", bodega);
            Bd.Ejecutar("DELETE FROM libro WHERE bodega=@p0", bodega);
            Bd.Ejecutar("DELETE FROM stocks WHERE bodega=@p0", bodega);
            Bd.Ejecutar("DELETE FROM ordenesd WHERE numero=@p0", orden);
            Bd.Ejecutar("DELETE FROM ordenes WHERE numero=@p0", orden);
            Bd.Ejecutar("DELETE FROM proveedores WHERE rut=@p0", rut);
            Bd.Ejecutar("DELETE FROM productos WHERE codigo=@p0", codigo);
            Bd.Ejecutar("INSERT proveedores SET rut=@p0, dv='5', nombre=@p1, direccion='Muelle 12', telefonos='555-1234', email='ventas@mar.cl', giro='Pesca'", rut, "Pesquera " + rut);
            Bd.Ejecutar("INSERT productos SET codigo=@p0, nombre='Merluza austral', unidad='KG'", codigo);
            Bd.Ejecutar("INSERT ordenes SET numero=@p0, fecha=CURDATE(), rut=@p1, dv='5', nombre=@p2, subtotal=10000, afectoiva=10000, exento=0, iva=1900, total=11900, vb=1", orden, rut, "Pesquera " + rut);
            Bd.Ejecutar("INSERT ordenesd SET numero=@p0, item=1, codigop=@p1, fecha=CURDATE(), cantidad=10, unidad='KG', detalle='Merluza austral', obs='', precio=1000, descuento1=0, valor=10000, ex=0", orden, codigo);
            // The remote empresa row is recreated with fixed data for the PDF header.
            Bd.Ejecutar(Bd.Remota, "DELETE FROM empresa WHERE rut='77000000-1'");
            Bd.Ejecutar(Bd.Remota, "INSERT empresa SET rut='77000000-1', nombre='NormeRia SpA', giro='Pesca', direccion='Av. Costanera 1', ciudad='Puerto Montt', comuna='Puerto Montt', telefonos='65-2220000', email='contacto@normeria.cl'");
        }

        // The receipt form as a browser sends it: header fields, the checked line 0 and an unchecked empty line 1.
        private static string Recibir(Sesion s, int orden, int rut, string codigo, int bodega, string numerodoc, int cantidad, int precio)
        {
            // Integer arithmetic: 4 units at 1000 give valor 4000 and iva 4000 * 19 / 100 = 760,
            // total 4760.
            int valor = cantidad * precio, iva = valor * 19 / 100;
            return s.Post("Recepciones/Grabar_Recepcion", "porc_iva", "19", "bodega", bodega.ToString(), "rutproveedor", rut + "-5", "nombreproveedor", "Pesquera " + rut,
                "ordendecompra", orden.ToString(), "tipodoc", "33", "numerodoc", numerodoc, "subtotal", valor.ToString(), "descuentos", "0",
                "afecto", valor.ToString(), "exento", "0", "iva", iva.ToString(), "total", (valor + iva).ToString(), "obs", "Entrega " + numerodoc,
                "ordenesd.Index", "0", "ordenesd[0].codigo", codigo, "ordenesd[0].cantidad", cantidad.ToString(), "ordenesd[0].unidad", "KG",
                "ordenesd[0].detalle", "Merluza austral", "ordenesd[0].precio", precio.ToString(), "ordenesd[0].desc1", "0", "ordenesd[0].valor", valor.ToString(),
                "ordenesd[1].codigo", "", "ordenesd[1].cantidad", "");
        }

        /// <summary>
        /// Lists the supplier's pending orders as JSON; the rut is sent with check digit 5 and an
        /// empty order number.
        /// </summary>
        private static string Pendientes(Sesion s, int rut) { return s.Get("OrdenCompras/GetOrdenesdeCompraPendientes?rutproveedor=" + rut + "-5&numerooc="); }

        [Fact]
        public void Recibir_una_entrega_graba_libro_librod_ordenesd_y_stocks()
        {
            Preparar(910101, 76910101, "RECT-A", 9101);
            var s = Sesion.Ingresar();
            var pagina = s.Get("Recepciones/RecepcionInsumo");
            // The page carries the VAT rate as the fraction 0.19.
            Assert.Contains("porc_iva: 0.19", pagina);
            Assert.Contains("name=\"ordenesd[0].codigo\"", pagina);
            Assert.Contains("\"numero\":910101", Pendientes(s, 76910101));
            var lineas = s.Get("Recepciones/partialListadoProductoRecepcion?numero=910101");
            // Before any delivery the order line shows all 10 units.
            Assert.Contains("<td>RECT-A</td><td>10</td><td>KG</td>", lineas);

            Assert.Contains("\"ret\":1", Recibir(s, 910101, 76910101, "RECT-A", 9101, "7001", 4, 1000));

            var libro = Bd.Tabla("SELECT registro, tipomov, comprobante, rut, dv, nombre, tipodoc, numerodoc, subtotal, iva, total, obs, ordendecompra FROM libro WHERE bodega=9101");
            Assert.Single(libro.Rows);
            var l = libro.Rows[0];
            // Columns are named so registro is left out here and checked in librod, which must
            // carry the same registro; tipomov R and comprobante 1 mark the first receipt.
            Assert.Equal("R|1|76910101|5|Pesquera 76910101|33|7001|4000|760|4760|Entrega 7001|910101",
                string.Join("|", new[] { "tipomov", "comprobante", "rut", "dv", "nombre", "tipodoc", "numerodoc", "subtotal", "iva", "total", "obs", "ordendecompra" }.Select(c => l[c].ToString())));
            var d = Bd.Tabla("SELECT registro, comprobante, item, tipomov, codigo, cantidad, entradas, saldou, saldov, valor, nrodocref FROM librod WHERE bodega=9101");
            Assert.Single(d.Rows);
            // The detail keeps 4 as entradas and running balance saldou, 4000 as saldov and valor,
            // and the order number as nrodocref.
            Assert.Equal(l["registro"].ToString() + "|1|1|R|RECT-A|4|4|4|4000|4000|910101", string.Join("|", d.Rows[0].ItemArray));
            Assert.Equal("4", Bd.Valor("SELECT recibido FROM ordenesd WHERE numero=910101"));
            Assert.Equal("4|4000|1000", string.Join("|", Bd.Tabla("SELECT saldo, saldov, ponderado FROM stocks WHERE bodega=9101 AND codigo='RECT-A'").Rows[0].ItemArray));
            // The line now shows the 6 units still to come.
            Assert.Contains("<td>RECT-A</td><td>6</td>", s.Get("Recepciones/partialListadoProductoRecepcion?numero=910101"));
        }

        [Fact]
        public void Dos_entregas_parciales_completan_la_linea_y_la_orden_deja_de_estar_pendiente()
        {
            Preparar(910102, 76910102, "RECT-B", 9102);
            var s = Sesion.Ingresar();
            Assert.Contains("\"ret\":1", Recibir(s, 910102, 76910102, "RECT-B", 9102, "7101", 4, 1000));
            Assert.Contains("\"numero\":910102", Pendientes(s, 76910102));
            // 6 at 1100 is 6600, so the bodega's value rises from 4000 to 10600.
            Assert.Contains("\"ret\":1", Recibir(s, 910102, 76910102, "RECT-B", 9102, "7102", 6, 1100));

            Assert.Equal("10", Bd.Valor("SELECT recibido FROM ordenesd WHERE numero=910102"));
            // Each receipt takes the next comprobante, 1 and then 2.
            Assert.Equal("1,2", string.Join(",", Bd.Tabla("SELECT comprobante FROM libro WHERE bodega=9102 ORDER BY comprobante").Rows.Cast<DataRow>().Select(r => r[0])));
            Assert.Equal("10|10600", Bd.Valor("SELECT CONCAT(MAX(saldou), '|', MAX(saldov)) FROM librod WHERE bodega=9102"));
            // Stock: 4 at 1000 plus 6 at 1100, weighted cost 10600 / 10.
            Assert.Equal("10|10600|1060", string.Join("|", Bd.Tabla("SELECT saldo, saldov, ponderado FROM stocks WHERE bodega=9102 AND codigo='RECT-B'").Rows[0].ItemArray));
            // With 10 of 10 received, the supplier has no pending orders and the line leaves the
            // list.
            Assert.Equal("[]", Pendientes(s, 76910102));
            Assert.DoesNotContain("RECT-B", s.Get("Recepciones/partialListadoProductoRecepcion?numero=910102"));
        }

        [Fact]
        public void El_pdf_de_cada_recepcion_muestra_proveedor_empresa_lineas_y_totales()
        {
            Preparar(910103, 76910103, "RECT-C", 9103);
            var s = Sesion.Ingresar();
            var textos = new List<string>();
            foreach (var entrega in new[] { new[] { "7201", "4" }, new[] { "7202", "6" } })
            {
                Assert.Contains("\"ret\":1", Recibir(s, 910103, 76910103, "RECT-C", 9103, entrega[0], int.Parse(entrega[1]), 1000));
                // The report takes no parameters and shows the receipt just recorded, as the N°
                // checks below confirm.
                textos.Add(Archivos.TextoPdf(s.Bytes("Recepciones/genera_report_recepciones")));
            }
            // The header shows whichever empresa row ObtieneDatosEmpresa reads last.
            var empresa = Bd.Tabla(Bd.Remota, "SELECT nombre FROM empresa").Rows.Cast<DataRow>().Last()[0].ToString();
            foreach (var t in textos)
            {
                Assert.Contains("Pesquera 76910103", t);
                // The rut is printed with dotted thousands groups and its check digit.
                Assert.Contains("Rut: 76.910.103-5", t);
                Assert.Contains(empresa, t);
                Assert.Contains("RECT-C", t);
                Assert.Contains("Merluza austral", t);
                Assert.Contains("Iva 19%", t);
            }
            Assert.Contains("N°: 1", textos[0]);
            // Quantities are printed with two decimals and a decimal comma, totals with a dot
            // between thousands.
            Assert.Contains("4,00", textos[0]);
            Assert.Contains("4.760", textos[0]);
            Assert.Contains("Entrega 7201", textos[0]);
            Assert.Contains("N°: 2", textos[1]);
            Assert.Contains("6,00", textos[1]);
            // The second receipt: 6 at 1000 is 6000, plus iva 1140, total 7140.
            Assert.Contains("7.140", textos[1]);
        }

        [Fact]
        public void Un_fallo_a_mitad_de_la_recepcion_no_deja_nada_grabado()
        {
            Preparar(910104, 76910104, "RECT-D", 9104);
            var s = Sesion.Ingresar();
            // A line without codigo: libro and librod are written, then stocks (keyed by codigo) refuses it.
            var r = s.Post("Recepciones/Grabar_Recepcion", "porc_iva", "19", "bodega", "9104", "rutproveedor", "76910104-5", "nombreproveedor", "Pesquera 76910104",
                "ordendecompra", "910104", "tipodoc", "33", "numerodoc", "7301", "subtotal", "4000", "descuentos", "0", "afecto", "4000", "exento", "0",
                "iva", "760", "total", "4760", "obs", "", "ordenesd[0].cantidad", "4", "ordenesd[0].precio", "1000", "ordenesd[0].valor", "4000");
            // The answer is "ret":-2, and the counts below show libro and librod writes undone
            // with recibido still 0.
            Assert.Contains("\"ret\":-2", r);
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM libro WHERE bodega=9104"));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM librod WHERE bodega=9104"));
            Assert.Equal("0", Bd.Valor("SELECT recibido FROM ordenesd WHERE numero=910104"));
        }

        [Fact]
        public void El_libro_abre_y_sin_sesion_la_recepcion_responde_ret_menos_uno()
        {
            Assert.Contains("<h1>Libro de recepciones</h1>", Sesion.Ingresar().Get("Recepciones/Libro_Recepciones"));
            // Without a session the receipt page answers JSON with "ret":-1 instead of HTML.
            Assert.Contains("\"ret\":-1", new Sesion().Get("Recepciones/RecepcionInsumo"));
        }
    }
}
