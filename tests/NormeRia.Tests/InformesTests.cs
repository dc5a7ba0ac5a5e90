/*
 * Exercises the Informes report endpoints against a small, fully known set of orders, checking
 * Excel sheets, HTML tables and chart JSON down to each cell. Pedidos wipes and rebuilds the
 * fixture: orders, their lines, operators and the sellers kept on the remote connection. Pedido
 * and Linea insert one order and one line. Filas and Celdas flatten an xlsx sheet or an HTML page
 * into '|'-joined rows, so whole rows compare as strings. Each test logs in with Sesion.Ingresar
 * before asking for reports, and one test checks that the listed endpoints answer "-1" without a
 * session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using ClosedXML.Excel;
using Xunit;

namespace NormeRia.Tests
{
    // Reports on orders of 2017-05-01..06 (a range no other test uses): every test reloads its own orders there.
    public class InformesTests
    {
        /// <summary>
        /// Every fixture date lies inside this range, including the 2017-05-05 orders that some
        /// tests add.
        /// </summary>
        const string Rango = "fechai=2017-05-01&fechac=2017-05-06";

        // Three confirmed orders: Alfa (INFNORTE) with sellers 9171 and 9172, Beta (INFSUR) with seller 9171.
        // Line costs: round(cantidadreal*costo); P1's first line has cantidad 2 but cantidadreal 2.5.
        static int[] Pedidos()
        {
            // Lines are deleted first because they are found through the join on their order's
            // registro; deleting the orders first would leave those lines with nothing to match.
            Bd.Ejecutar("DELETE pedidosd FROM pedidosd JOIN pedidos ON pedidos.registro=pedidosd.registro WHERE pedidos.fecha BETWEEN '2017-05-01' AND '2017-05-06'");
            Bd.Ejecutar("DELETE FROM pedidos WHERE fecha BETWEEN '2017-05-01' AND '2017-05-06'");
            // Deleting before inserting keeps reruns from finding the fixture operators twice.
            Bd.Ejecutar("DELETE FROM operarios WHERE codigo IN ('INFOP1','INFOP2')");
            Bd.Ejecutar("INSERT operarios VALUES ('INFOP1','INF Operario Uno'),('INFOP2','INF Operario Dos')");
            // Sellers are written through Bd.Remota, the other connection; their comision1 values,
            // 2.5 and 3, are what the seller commission sheet shows.
            Bd.Ejecutar(Bd.Remota, "DELETE FROM vendedores WHERE referencia IN (9171,9172)");
            Bd.Ejecutar(Bd.Remota, "INSERT vendedores (referencia,nombre,comision1) VALUES (9171,'INF Vendedor Uno',2.5),(9172,'INF Vendedor Dos',3)");
            // Each total equals the sum of its lines' valor (P1: 2500+2500 = 5000), so reports
            // built on either give the same sales.
            return new[]
            {
                Pedido("2017-05-02", "9170001", "INF Cliente Alfa", "INFNORTE", 5000, 9171, "INFOP1", 3, 1, 0, "INF01", "Merluza", 2, 2.5, 1000, 2500, 600, "INF02", "Reineta", 1, 1, 2500, 2500, 1000),
                Pedido("2017-05-03", "9170001", "INF Cliente Alfa", "INFNORTE", 3000, 9172, "INFOP2", 2, 1, 0, "INF01", "Merluza", 3, 3, 1000, 3000, 600),
                Pedido("2017-05-04", "9170002", "INF Cliente Beta", "INFSUR", 4000, 9171, "INFOP1", 1, 1, 0, "INF02", "Reineta", 1.6, 1.6, 2500, 4000, 1000),
            };
        }

        // Lines: codigo, detalle, cantidad, cantidadreal, precio, valor, costo (7 values each).
        static int Pedido(string fecha, string tel, string cliente, string comuna, int total, int vendedor, string operario, int cajas, int ok, int anulado, params object[] lineas)
        {
            Bd.Ejecutar("INSERT pedidos SET fecha=@p0, telefono=@p1, cliente=@p2, direccionenvio='Calle 1', comunaenvio=@p3, total=@p4, vendedor=@p5, operario=@p6, cajas=@p7, ok=@p8, anulado=@p9",
                fecha, tel, cliente, comuna, total, vendedor, operario, cajas, ok, anulado);
            // The new order's registro is taken as the highest one for its telephone, which relies
            // on registro growing with each insert; Alfa's two orders share 9170001, so the second
            // call picks the later one.
            int registro = int.Parse(Bd.Valor("SELECT MAX(registro) FROM pedidos WHERE telefono=@p0", tel));
            // lineas is read seven values at a time, so its length must be a multiple of seven;
            // with no values, as for Gama, the order is left without lines.
            for (int i = 0; i < lineas.Length; i += 7)
                Linea(registro, lineas.Skip(i).Take(7).ToArray());
            return registro;
        }

        static void Linea(int registro, object[] l)
        {
            Bd.Ejecutar("INSERT pedidosd SET registro=@p0, codigo=@p1, detalle=@p2, unidad='KG', cantidad=@p3, cantidadreal=@p4, precio=@p5, valor=@p6, costo=@p7",
                registro, l[0], l[1], l[2], l[3], l[4], l[5], l[6]);
        }

        // The sheet's rows from the header (row 3) on, each row's cells A.. joined by '|' (numbers invariant).
        static List<string> Filas(byte[] xlsx)
        {
            // Only the first worksheet is read, from row 3 to the last used row and from column A
            // to the last used column, so empty cells inside that range come out as empty strings
            // between the bars.
            using (var libro = new XLWorkbook(new MemoryStream(xlsx)))
            {
                var hoja = libro.Worksheet(1);
                int columnas = hoja.LastColumnUsed().ColumnNumber();
                // With the invariant culture a date cell prints as MM/dd/yyyy HH:mm:ss, which is
                // why 2017-05-02 appears as 05/02/2017 00:00:00 in the expected rows.
                return hoja.Rows(3, hoja.LastRowUsed().RowNumber()).Select(f => string.Join("|", Enumerable.Range(1, columnas)
                    .Select(c => Convert.ToString(f.Cell(c).Value, CultureInfo.InvariantCulture)))).ToList();
            }
        }

        static List<string> Celdas(string html)
        {
            // Only rows written as a bare <tr>, with no attributes and no line break inside, are
            // matched, since the pattern has no Singleline option. Each cell boundary becomes '|'
            // and the leftover cell tags are stripped, so the header row is the first entry.
            return System.Text.RegularExpressions.Regex.Matches(html, @"<tr>(.*?)</tr>").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => System.Text.RegularExpressions.Regex.Replace(m.Groups[1].Value, @"</t[dh]><t[dh]>", "|").Replace("<td>", "").Replace("</td>", "").Replace("<th>", "").Replace("</th>", "")).ToList();
        }

        [Fact]
        public void Job1_exportador_excel_da_el_detalle_y_el_resumen_por_cliente_de_los_pedidos()
        {
            var p = Pedidos();
            var s = Sesion.Ingresar();
            var pagina = s.Get("Informes/Exportador_Excel");
            Assert.Contains("action=\"/Informes/Excel_Historico\"", pagina);
            Assert.Contains("action=\"/Informes/Excel_Historico_Resumen\"", pagina);

            // The header plus four lines gives 5 rows; the costs trace as round(2.5*600) = 1500,
            // 1*1000 = 1000, 3*600 = 1800 and 1.6*1000 = 1600.
            var detalle = Filas(s.Bytes("Informes/Excel_Historico?" + Rango));
            Assert.Equal("#Pedido|Fecha|Cliente|Direccion|Comuna|Total|Codigo|Cantidad|Um|Detalle|Precio|Valor|Costo", detalle[0]);
            Assert.Equal(5, detalle.Count);
            // Fractional quantities stay numbers (as strings, es-CL's "2,5" became a date).
            Assert.Contains(p[0] + "|05/02/2017 00:00:00|INF Cliente Alfa|Calle 1|INFNORTE|5000|INF01|2.5|KG|Merluza|1000|2500|1500", detalle);
            Assert.Contains(p[0] + "|05/02/2017 00:00:00|INF Cliente Alfa|Calle 1|INFNORTE|5000|INF02|1|KG|Reineta|2500|2500|1000", detalle);
            // Only the rows of P2 and P3 have fixed positions; P1's two lines may come in either
            // order ahead of them.
            Assert.Equal(p[1] + "|05/03/2017 00:00:00|INF Cliente Alfa|Calle 1|INFNORTE|3000|INF01|3|KG|Merluza|1000|3000|1800", detalle[3]);
            Assert.Equal(p[2] + "|05/04/2017 00:00:00|INF Cliente Beta|Calle 1|INFSUR|4000|INF02|1.6|KG|Reineta|2500|4000|1600", detalle[4]);

            var resumen = Filas(s.Bytes("Informes/Excel_Historico_Resumen?" + Rango));
            // Alfa sums 5000+3000 = 8000 in total and 1500+1000+1800 = 4300 in cost, and
            // (8000-4300)/8000 = 46.25 shows as 46; Beta gives (4000-1600)/4000 = 60. Column A is
            // empty, hence the leading bar.
            Assert.Equal(new[] { "|Telefono|Cliente|Direccion|Comuna|Total|Costo|Margen",
                "|9170001|INF Cliente Alfa|Calle 1|INFNORTE|8000|4300|46", "|9170002|INF Cliente Beta|Calle 1|INFSUR|4000|1600|60" }, resumen);
        }

        [Fact]
        public void Job2_comisiones_de_operarios_y_de_vendedores_de_gestion_remota()
        {
            var p = Pedidos();
            var s = Sesion.Ingresar();
            Assert.Contains("action=\"/Informes/Excel_Comisiones_Operarios\"", s.Get("Informes/Exportador_Excel_Comisiones_Operarios"));
            Assert.Contains("action=\"/Informes/Excel_Comisiones_Vendedores\"", s.Get("Informes/Exportador_Excel_Comisiones_Vendedores"));

            var operarios = Filas(s.Bytes("Informes/Excel_Comisiones_Operarios?" + Rango));
            Assert.Equal("|#Pedido|Fecha|Cliente|Cajas|Operario", operarios[0]);
            // The header plus one row per order gives 4; only P2, under INF Operario Dos, is
            // pinned to the first data row.
            Assert.Equal(4, operarios.Count);
            Assert.Equal("|" + p[1] + "|05/03/2017 00:00:00|INF Cliente Alfa|2|INF Operario Dos", operarios[1]);
            Assert.Contains("|" + p[0] + "|05/02/2017 00:00:00|INF Cliente Alfa|3|INF Operario Uno", operarios);
            Assert.Contains("|" + p[2] + "|05/04/2017 00:00:00|INF Cliente Beta|1|INF Operario Uno", operarios);

            var vendedores = Filas(s.Bytes("Informes/Excel_Comisiones_Vendedores?" + Rango));
            Assert.Equal("Vendedor|#Pedido|Fecha|Cliente|Total|Margen|%Comision", vendedores[0]);
            Assert.Equal(4, vendedores.Count);
            // Margin = (total - cost) / total of each order; the seller's comision1 from gestion_remota.
            Assert.Contains("INF Vendedor Uno|" + p[0] + "|05/02/2017 00:00:00|INF Cliente Alfa|5000|50|2.5", vendedores);
            Assert.Contains("INF Vendedor Uno|" + p[2] + "|05/04/2017 00:00:00|INF Cliente Beta|4000|60|2.5", vendedores);
            Assert.Contains("INF Vendedor Dos|" + p[1] + "|05/03/2017 00:00:00|INF Cliente Alfa|3000|40|3", vendedores);
        }

        [Fact]
        public void Job3_margenes_por_comuna_vendedor_y_cliente_dan_venta_costo_y_margen()
        {
            Pedidos();
            var s = Sesion.Ingresar();
            Assert.Contains("action=\"/Informes/partialMargenesComunas\"", s.Get("Informes/Margenes_Comunas"));
            Assert.Contains("action=\"/Informes/Excel_MargenesVendedores\"", s.Get("Informes/Margenes_Vendedores"));
            Assert.Contains("action=\"/Informes/partialMargenesClientesDetalle\"", s.Get("Informes/Margenes_Clientes"));

            // Costs on cantidadreal: INF01 = round(2.5*600) + 3*600 = 3300.
            Assert.Equal(new[] { "Código|Detalle|Cantidad|Unidad|Venta|Costo|Margen|% Margen", "INF01|Merluza|5,5|KG|5500|3300|2200|40", "INF02|Reineta|2,6|KG|6500|2600|3900|60" },
                Celdas(s.Get("Informes/partialMargenesComunas?" + Rango + "&comuna=TODAS")));
            // INFNORTE holds only Alfa's orders, so INF02 drops to P1's single kilo: 2500 in sales
            // and 1000 in cost. Skip(1) drops the header row.
            Assert.Equal(new[] { "INF01|Merluza|5,5|KG|5500|3300|2200|40", "INF02|Reineta|1|KG|2500|1000|1500|60" },
                Celdas(s.Get("Informes/partialMargenesComunas?" + Rango + "&comuna=INFNORTE")).Skip(1));

            // Seller 9171 has P1 and P3: INF01 is P1's line alone, and INF02 joins P1's 1 with
            // P3's 1.6.
            Assert.Equal(new[] { "INF01|Merluza|2,5|KG|2500|1500|1000|40", "INF02|Reineta|2,6|KG|6500|2600|3900|60" },
                Celdas(s.Get("Informes/partialMargenesVendedores?" + Rango + "&vendedor=9171")).Skip(1));
            var excel = Filas(s.Bytes("Informes/Excel_MargenesVendedores?" + Rango + "&vendedor=9171"));
            // The Excel version of the same filter has seven columns, with Margen holding the
            // percentage and no margin amount.
            Assert.Equal(new[] { "Código|Nombre|Cantidad|Unidad|Venta|Costo|Margen", "INF01|Merluza|2.5|KG|2500|1500|40", "INF02|Reineta|2.6|KG|6500|2600|60" }, excel);

            // Venta, costo and margen per client match the Excel summary's 8000/4300 and
            // 4000/1600, with the amounts 3700 and 2400 added.
            Assert.Equal(new[] { "9170001|INF Cliente Alfa|0|8000|4300|3700|46", "9170002|INF Cliente Beta|0|4000|1600|2400|60" },
                Celdas(s.Get("Informes/partialMargenesClientesResumen?" + Rango + "&cliente=TODOS")).Skip(1));
            // Beta is only part of the client name and still selects INF Cliente Beta's single
            // line.
            Assert.Equal(new[] { "INF02|Reineta|1,6|KG|4000|1600|2400|60" },
                Celdas(s.Get("Informes/partialMargenesClientesDetalle?" + Rango + "&cliente=Beta")).Skip(1));
        }

        [Fact]
        public void Job4_grafico_da_las_ventas_por_comuna_en_json_y_en_la_tabla_de_la_pagina()
        {
            Pedidos();
            var s = Sesion.Ingresar();
            Assert.Contains("action=\"/Informes/datosGrafico_1\"", s.Get("Informes/Grafico_1"));
            // datosGrafico_1 takes dd-MM-yyyy dates while the Grafico_1 form posts yyyy-MM-dd;
            // both sum the order totals per comuna: 5000+3000 = 8000 for INFNORTE and 4000 for
            // INFSUR, 12000 in all.
            Assert.Equal("{\"mensaje\":[{\"ejeY\":8000,\"ejeX\":\"INFNORTE\"},{\"ejeY\":4000,\"ejeX\":\"INFSUR\"}],\"tventa\":12000}",
                s.Post("Informes/datosGrafico_1", "fechainicio", "01-05-2017", "fechacorte", "06-05-2017"));
            var tabla = Celdas(s.Post("Informes/Grafico_1", "fechainicio", "2017-05-01", "fechacorte", "2017-05-06"));
            Assert.Equal(new[] { "Comuna|Ventas", "INFNORTE|8000", "INFSUR|4000", "Total|12000" }, tabla);
        }

        [Fact]
        public void Sin_sesion_las_paginas_y_listas_responden_menos_uno()
        {
            var s = new Sesion();
            // The pages, partial tables and Excel downloads listed here all answer the bare body
            // -1 without a session, and so does the chart's JSON post below.
            foreach (var url in new[] { "Grafico_1", "Exportador_Excel", "Exportador_Excel_Comisiones_Operarios", "Exportador_Excel_Comisiones_Vendedores",
                "Margenes_Comunas", "Margenes_Vendedores", "Margenes_Clientes", "partialMargenesComunas?" + Rango, "partialMargenesVendedores?" + Rango,
                "partialMargenesClientesResumen?" + Rango, "partialMargenesClientesDetalle?" + Rango, "Excel_Historico?" + Rango, "Excel_Historico_Resumen?" + Rango,
                "Excel_Comisiones_Operarios?" + Rango, "Excel_Comisiones_Vendedores?" + Rango, "Excel_MargenesVendedores?" + Rango + "&vendedor=",
                "partialGrafico_1?fechainicio=2017-05-01&fechacorte=2017-05-06" })
                Assert.Equal("-1", s.Get("Informes/" + url));
            Assert.Equal("-1", s.Post("Informes/datosGrafico_1", "fechainicio", "01-05-2017", "fechacorte", "06-05-2017"));
        }

        [Fact]
        public void Un_pedido_sin_lineas_no_rompe_los_informes()
        {
            Pedidos();
            // Gama gets no lines at all, with a total of 1500 for seller 9171.
            int gama = Pedido("2017-05-05", "9170003", "INF Cliente Gama", "INFNORTE", 1500, 9171, "INFOP1", 1, 1, 0);
            var s = Sesion.Ingresar();
            // In the summary sheet, Gama's Total and Costo cells come out empty and its Margen 0.
            Assert.Contains("|9170003|INF Cliente Gama|Calle 1|INFNORTE|||0", Filas(s.Bytes("Informes/Excel_Historico_Resumen?" + Rango)));
            // With no cost, its commission margin is (1500-0)/1500 = 100.
            Assert.Contains("INF Vendedor Uno|" + gama + "|05/05/2017 00:00:00|INF Cliente Gama|1500|100|2.5", Filas(s.Bytes("Informes/Excel_Comisiones_Vendedores?" + Rango)));
            Assert.Equal(new[] { "INF01|Merluza|5,5|KG|5500|3300|2200|40", "INF02|Reineta|1|KG|2500|1000|1500|60" },
                Celdas(s.Get("Informes/partialMargenesComunas?" + Rango + "&comuna=INFNORTE")).Skip(1));
            // Gama does not appear in the client summary, and its detail has no rows beyond the
            // header.
            Assert.Equal(new[] { "9170001|INF Cliente Alfa|0|8000|4300|3700|46", "9170002|INF Cliente Beta|0|4000|1600|2400|60" },
                Celdas(s.Get("Informes/partialMargenesClientesResumen?" + Rango + "&cliente=TODOS")).Skip(1));
            Assert.Empty(Celdas(s.Get("Informes/partialMargenesClientesDetalle?" + Rango + "&cliente=Gama")).Skip(1));
        }

        [Fact]
        public void Los_margenes_dejan_fuera_pedidos_anulados_o_sin_confirmar_y_la_linea_405_en_vendedores()
        {
            var p = Pedidos();
            // This order has the same date, client and comuna as a counted one, but anulado is 1,
            // so it must leave every margin unchanged.
            Pedido("2017-05-05", "9170001", "INF Cliente Alfa", "INFNORTE", 900, 9171, "INFOP1", 1, 1, 1, "INF01", "Merluza", 1, 1, 1000, 900, 600);
            // Here ok is 0: the order is unconfirmed.
            Pedido("2017-05-05", "9170002", "INF Cliente Beta", "INFSUR", 700, 9171, "INFOP1", 1, 0, 0, "INF02", "Reineta", 1, 1, 2500, 700, 1000);
            // A line with product code 405 is added to P3, Beta's order, with a valor of 1000 and
            // a costo of 0.
            Linea(p[2], new object[] { "405", "Despacho", 1, 1, 1000, 1000, 0 });
            var s = Sesion.Ingresar();

            // The client summary keeps the 405 line: Beta rises to 4000+1000 = 5000 in sales, cost
            // stays 1600, margin 3400 and 3400/5000 = 68%. The annulled and unconfirmed orders add
            // nothing.
            Assert.Equal(new[] { "9170001|INF Cliente Alfa|0|8000|4300|3700|46", "9170002|INF Cliente Beta|0|5000|1600|3400|68" },
                Celdas(s.Get("Informes/partialMargenesClientesResumen?" + Rango + "&cliente=TODOS")).Skip(1));
            // Seller 9171's figures match Job3, so the 405 line in P3 is left out here.
            Assert.Equal(new[] { "INF01|Merluza|2,5|KG|2500|1500|1000|40", "INF02|Reineta|2,6|KG|6500|2600|3900|60" },
                Celdas(s.Get("Informes/partialMargenesVendedores?" + Rango + "&vendedor=9171")).Skip(1));
            // An empty vendedor still yields just the header and the two products, so 405 stays
            // out of the sheet as well.
            Assert.Equal(3, Filas(s.Bytes("Informes/Excel_MargenesVendedores?" + Rango + "&vendedor=")).Count);
            Assert.Equal(new[] { "INF01|Merluza|5,5|KG|5500|3300|2200|40", "INF02|Reineta|1|KG|2500|1000|1500|60" },
                Celdas(s.Get("Informes/partialMargenesComunas?" + Rango + "&comuna=INFNORTE")).Skip(1));
        }
    }
}
