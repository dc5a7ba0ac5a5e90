/*
 * Walks a physical inventory count through the Inventario controller: saving a count cart,
 * approving chosen lines and applying them as an adjustment, then the books, stock listings, Excel
 * and PDF files built from the result. Producto and Contar set up a product and post the count
 * form, and Ref looks a count up by product code. Ajustar chains save, approve and apply in that
 * order and returns the librod registro of the adjustment. Each test uses product codes of its
 * own, and the tests that must control numbering or stock use bodegas numbered from 9201. Results
 * are checked straight in the tables through Bd as well as through the pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    public class InventarioTests
    {
        /// <summary>
        /// Period and month are today's because the adjustments and receptions the tests write are
        /// dated CURDATE(), and the book listings are asked for by year and month.
        /// </summary>
        static readonly string Periodo = DateTime.Now.Year.ToString(), Mes = DateTime.Now.Month.ToString();

        // A product of its own, with no stock or pending count left from a former run; saldo >= 0 also gives it a stock row.
        static void Producto(string codigo, string nombre, int precio, int bodega, double saldo = -1)
        {
            // Rows are cleared in every bodega for the code, so Ref and EditaStockMinMax, which
            // name no bodega, find only rows the current test creates.
            Bd.Ejecutar("DELETE FROM productos WHERE codigo=@p0", codigo);
            Bd.Ejecutar("DELETE FROM stocks WHERE codigo=@p0", codigo);
            Bd.Ejecutar("DELETE FROM inventarios WHERE codigo=@p0", codigo);
            Bd.Ejecutar("INSERT productos SET codigo=@p0, nombre=@p1, unidad='KG', precio=@p2", codigo, nombre, precio);
            // The stock row values the saldo at the product's price: a saldo of 10 at 1000 gives
            // saldov 10000 and ponderado 1000.
            if (saldo >= 0) Bd.Ejecutar("INSERT stocks SET bodega=@p0, codigo=@p1, saldo=@p2, saldov=@p3, ponderado=@p4", bodega, codigo, saldo, saldo * precio, precio);
        }

        // Saves the cart as the count page's form does: each line is codigo, cantidad, valor (unit price).
        static string Contar(Sesion s, string bodega, params string[][] lineas)
        {
            // carrito.index lists which carrito[i] entries belong to the posted collection, the
            // naming the ASP.NET MVC model binder reads for non-sequential indexes; each line adds
            // its own index entry before its fields.
            var campos = new List<string> { "bodega", bodega, "carrito.index", "" };
            for (int i = 0; i < lineas.Length; i++)
                campos.AddRange(new[] { "carrito.index", i.ToString(), "carrito[" + i + "].codigo", lineas[i][0], "carrito[" + i + "].detalle", "Conteo " + lineas[i][0],
                    "carrito[" + i + "].unidad", "KG", "carrito[" + i + "].cantidad", lineas[i][1], "carrito[" + i + "].valor", lineas[i][2], "carrito[" + i + "].obsdet", "fisico" });
            // A successful save answers "1" in quotes, as a JSON string.
            return s.Post("Inventario/Grabar_inventario", campos.ToArray());
        }

        /// <summary>
        /// The lookup covers all bodegas and takes whichever row comes back first, so it is used
        /// only where one count per code exists; it gives null when there is none.
        /// </summary>
        static string Ref(string codigo) { return Bd.Valor("SELECT referencia FROM inventarios WHERE codigo=@p0", codigo); }

        // Counts, approves and applies; answers the libro registro of the adjustment.
        static string Ajustar(Sesion s, params string[][] lineas)
        {
            // Pending counts left in bodega 2 by other tests are removed first, so the apply step
            // touches only these lines.
            Bd.Ejecutar("DELETE FROM inventarios WHERE bodega=2 AND aplicado=0");
            Assert.Equal("\"1\"", Contar(s, "2", lineas));
            Assert.Contains("{\"Result\":1}", s.Post("Inventario/AprobarAjuste_Seleccionados", lineas.SelectMany(l => new[] { "registros", Ref(l[0]) }).ToArray()));
            Assert.Equal("\"1\"", s.Post("Inventario/Aplicar_inventario", "bodega", "2"));
            // The registro is found by the first line's code and tipomov AI, taking the newest.
            return Bd.Valor("SELECT registro FROM librod WHERE codigo=@p0 AND tipomov='AI' ORDER BY registro DESC LIMIT 1", lineas[0][0]);
        }

        [Fact]
        public void Conteo_fisico_busca_productos_muestra_el_carrito_graba_lista_y_elimina()
        {
            var s = Sesion.Ingresar();
            Producto("INVT-1A", "Congrio conteo", 1000, 2, 5);
            Producto("INVT-1B", "Reineta conteo", 800, 2);
            // The name search shows the saldo of 5 from the product's stock row; INVT-1B has none
            // and shows 0.
            Assert.Contains("<td>INVT-1A</td><td>Congrio conteo</td><td>KG</td><td>1000</td><td>5</td>", s.Get("Inventario/partialListadoProductoInventarioFisico?bodega=2&material=Congrio%20conteo"));
            // The barcode search finds INVT-1B alone, though both codes share the prefix INVT-1.
            var porCodigo = s.Get("Inventario/partialListadoProductoCodigoBarraInventarioFisico?bodega=2&codigobarra=INVT-1B");
            Assert.Contains("<td>INVT-1B</td><td>Reineta conteo</td><td>KG</td><td>800</td><td>0</td>", porCodigo);
            Assert.DoesNotContain("INVT-1A", porCodigo);
            // The cart partial echoes the posted line as given, with detalle and unidad empty
            // because they were not posted.
            Assert.Contains("<td>INVT-1A</td><td></td><td></td><td>6</td><td>1000</td>", s.Get("Inventario/partialListadoCarrito?carrito.index=0&carrito%5B0%5D.codigo=INVT-1A&carrito%5B0%5D.cantidad=6&carrito%5B0%5D.valor=1000"));

            // 6,5 is posted with a decimal comma and stored as 6.5; valor is kept as cantidad
            // times unit price, 6.5*1000 = 6500.
            Assert.Equal("\"1\"", Contar(s, "2", new[] { "INVT-1A", "6,5", "1000" }, new[] { "INVT-1B", "3", "800" }));
            var filas = Bd.Tabla("SELECT codigo, bodega, CAST(fecha AS CHAR), nombre, cantidad, precio, valor, obs, vb, aplicado FROM inventarios WHERE codigo LIKE 'INVT-1_' ORDER BY codigo");
            // fecha stays 0000-00-00 and vb and aplicado stay 0 until the count is approved and
            // applied.
            Assert.Equal("INVT-1A|2|0000-00-00|Conteo INVT-1A|6.5|1000|6500|fisico|0|0", string.Join("|", filas.Rows[0].ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
            Assert.Equal("INVT-1B|2|0000-00-00|Conteo INVT-1B|3|800|2400|fisico|0|0", string.Join("|", filas.Rows[1].ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
            var pagina = s.Get("Inventario/IngresarCarritoInventarioFisico?bodega=2");
            // The pending cart shows the product's own name rather than the saved detalle, valued
            // at 3*800 = 2400.
            Assert.Contains("<td>INVT-1B</td><td>Reineta conteo</td><td>KG</td><td>3</td><td>2400</td>", pagina);
            Assert.Contains("name=\"carrito[2].obsdet\"", pagina);

            Assert.Equal("\"1\"", s.Post("Inventario/Eliminar_Inventario", "referencia", Ref("INVT-1B")));
            Assert.Null(Ref("INVT-1B"));
            Assert.DoesNotContain("INVT-1B", s.Get("Inventario/partialListadoInventario?bodega=2"));
            // A new save replaces what was pending.
            Assert.Equal("\"1\"", Contar(s, "2", new[] { "INVT-1B", "2", "800" }));
            // INVT-1A's row from the first save is gone, so the replacement also drops lines that
            // the new save leaves out.
            Assert.Null(Ref("INVT-1A"));
        }

        [Fact]
        public void Aprobar_marca_el_vb_y_pasa_los_conteos_a_la_lista_de_ajuste()
        {
            var s = Sesion.Ingresar();
            Producto("INVT-2A", "Merluza aprobar", 900, 2);
            Producto("INVT-2B", "Jurel aprobar", 700, 2);
            Assert.Equal("\"1\"", Contar(s, "2", new[] { "INVT-2A", "4", "900" }, new[] { "INVT-2B", "1", "700" }));
            var aprobar = s.Get("Inventario/AprobarAjuste?bodega=2");
            // Each pending line is offered by its referencia as the value of a registros field.
            Assert.Contains("name=\"registros\" value=\"" + Ref("INVT-2A") + "\"", aprobar);

            // Approval posts the chosen referencias as repeated registros fields; only INVT-2A is
            // chosen here.
            Assert.Contains("{\"Result\":1}", s.Post("Inventario/AprobarAjuste_Seleccionados", "registros", Ref("INVT-2A")));
            // Ordered by code, vb reads 1 for INVT-2A and 0 for INVT-2B.
            Assert.Equal("1|0", Bd.Valor("SELECT GROUP_CONCAT(vb ORDER BY codigo SEPARATOR '|') FROM inventarios WHERE codigo LIKE 'INVT-2_'"));
            Assert.DoesNotContain("INVT-2A", s.Get("Inventario/partialListadoInventarioAprobar?bodega=2"));
            // The adjustment list holds only approved lines: INVT-2A at 4*900 = 3600.
            var ajuste = s.Get("Inventario/GenerarAjuste?bodega=2");
            Assert.Contains("<td>INVT-2A</td><td>Merluza aprobar</td><td>KG</td><td>4</td><td>3600</td><td>fisico</td>", ajuste);
            Assert.DoesNotContain("INVT-2B", ajuste);
        }

        [Fact]
        public void Aplicar_el_ajuste_escribe_libro_librod_y_deja_el_stock_en_lo_contado()
        {
            var s = Sesion.Ingresar();
            Producto("INVT-3A", "Corvina ajuste", 1000, 2, 10);
            Producto("INVT-3B", "Pulpo ajuste", 500, 2);
            // INVT-3A drops from a stock of 10 to the counted 7; INVT-3B has no stock row and is
            // counted at 4.
            var registro = Ajustar(s, new[] { "INVT-3A", "7", "1000" }, new[] { "INVT-3B", "4", "500" });

            var libro = Bd.Tabla("SELECT bodega, tipomov, comprobante, numerodoc, nombre, fecha=CURDATE() FROM libro WHERE registro=@p0", registro).Rows[0];
            // The last column is the fecha=CURDATE() comparison, which is 1 when the book row is
            // dated today.
            Assert.Equal("2|AI|AJUSTE INVENTARIO|1", string.Join("|", libro[0], libro[1], libro[4], libro[5]));
            // The comprobante is the number that the bodega's AI correlative now holds.
            Assert.Equal(libro[2].ToString(), Bd.Valor("SELECT numerodoc FROM correlativos WHERE bodega=2 AND tipomov='AI'"));
            var d = Bd.Tabla("SELECT CONCAT_WS('|', codigo, item, comprobante, cantidad, entradas, salidas, precio, valor, saldou, saldov) FROM librod WHERE registro=@p0 ORDER BY item", registro);
            // Counting 7 against 10 posts a movement of -3: 3 out, valor -3*1000 = -3000, leaving
            // saldou 7 and saldov 7000.
            Assert.Equal("INVT-3A|1|" + libro[2] + "|-3|0|3|1000|-3000|7|7000", d.Rows[0][0]);
            // INVT-3B enters 4 at 500 = 2000 from nothing; the items run 1 and 2.
            Assert.Equal("INVT-3B|2|" + libro[2] + "|4|4|0|500|2000|4|2000", d.Rows[1][0]);
            Assert.Equal("7|4", Bd.Valor("SELECT GROUP_CONCAT(saldo ORDER BY codigo SEPARATOR '|') FROM stocks WHERE bodega=2 AND codigo LIKE 'INVT-3_'"));
            // A stock row is created for INVT-3B, with ponderado taken from the counted price.
            Assert.Equal("7000|1000;2000|500", Bd.Valor("SELECT GROUP_CONCAT(CONCAT(saldov, '|', ponderado) ORDER BY codigo SEPARATOR ';') FROM stocks WHERE bodega=2 AND codigo LIKE 'INVT-3_'"));
            // MIN over the rows being 1 means every line is marked applied, approved and dated
            // today.
            Assert.Equal("1|1|1", Bd.Valor("SELECT CONCAT(MIN(aplicado), '|', MIN(vb), '|', MIN(fecha=CURDATE())) FROM inventarios WHERE codigo LIKE 'INVT-3_'"));
            // Nothing is left to apply.
            Assert.DoesNotContain("INVT-3A", s.Get("Inventario/partialListadoInventarioAjustar?bodega=2"));
            // With the approved lines applied and older pending ones deleted by Ajustar, a second
            // apply finds nothing and answers 0 in quotes.
            Assert.Equal("\"0\"", s.Post("Inventario/Aplicar_inventario", "bodega", "2"));
        }

        [Fact]
        public void Aplicar_toma_solo_lo_aprobado_de_su_bodega_con_un_numero_libre_y_el_costo_de_cada_producto()
        {
            var s = Sesion.Ingresar();
            // Bodega 9204's books and correlative are cleared so the numbering below starts from a
            // known state.
            Bd.Ejecutar("DELETE FROM inventarios WHERE bodega IN (9204, 9205)");
            Bd.Ejecutar("DELETE FROM librod WHERE bodega=9204");
            Bd.Ejecutar("DELETE FROM libro WHERE bodega=9204");
            Bd.Ejecutar("DELETE FROM correlativos WHERE bodega=9204");
            Producto("INVT-7A", "Reineta aplicar", 100, 9204);
            // INVT-7B has a stock of 5 at 300, which a count of zero must bring down to nothing.
            Producto("INVT-7B", "Congrio aplicar", 300, 9204, 5);
            Producto("INVT-7C", "Jaiba aplicar", 50, 9204);
            // An approved count waits in another bodega.
            Assert.Equal("\"1\"", Contar(s, "9205", new[] { "INVT-7A", "4", "100" }));
            // This approval in 9205 must survive untouched when bodega 9204 is applied.
            Assert.Contains("{\"Result\":1}", s.Post("Inventario/AprobarAjuste_Seleccionados", "registros", Ref("INVT-7A")));
            // INVT-7B is counted at zero; INVT-7C is left unapproved.
            Assert.Equal("\"1\"", Contar(s, "9204", new[] { "INVT-7A", "8", "100" }, new[] { "INVT-7B", "0", "300" }, new[] { "INVT-7C", "2", "50" }));
            // Ref is not used here because INVT-7A now has counts in two bodegas; this lookup
            // names bodega 9204.
            var aprobar = new[] { "INVT-7A", "INVT-7B" }.SelectMany(c => new[] { "registros", Bd.Valor("SELECT referencia FROM inventarios WHERE bodega=9204 AND codigo=@p0", c) }).ToArray();
            Assert.Contains("{\"Result\":1}", s.Post("Inventario/AprobarAjuste_Seleccionados", aprobar));
            // The next number, 6, is already in the libro.
            Bd.Ejecutar("INSERT correlativos SET bodega=9204, tipomov='AI', tipodoc=0, numerodoc=5");
            Bd.Ejecutar("INSERT libro SET bodega=9204, tipomov='AI', comprobante=6, fecha=CURDATE(), nombre='AJUSTE ANTERIOR'");

            Assert.Equal("\"1\"", s.Post("Inventario/Aplicar_inventario", "bodega", "9204"));
            // The new adjustment takes 7, after the existing 6, and the correlative moves to 7 as
            // well; GROUP_CONCAT's default comma separates the two.
            Assert.Equal("6,7", Bd.Valor("SELECT GROUP_CONCAT(comprobante ORDER BY registro) FROM libro WHERE bodega=9204 AND tipomov='AI'"));
            Assert.Equal("7", Bd.Valor("SELECT numerodoc FROM correlativos WHERE bodega=9204 AND tipomov='AI'"));
            // INVT-7A gets a new stock row of 8*100 = 800; INVT-7B falls to 0, with saldov and
            // ponderado 0.
            Assert.Equal("INVT-7A|8|800|100;INVT-7B|0|0|0", Bd.Valor("SELECT GROUP_CONCAT(CONCAT_WS('|', codigo, saldo, saldov, ponderado) ORDER BY codigo SEPARATOR ';') FROM stocks WHERE bodega=9204"));
            // Still unapplied: the unapproved INVT-7C in 9204 and the approved count waiting in
            // 9205.
            Assert.Equal("9204 INVT-7C 0;9205 INVT-7A 0", Bd.Valor("SELECT GROUP_CONCAT(CONCAT_WS(' ', bodega, codigo, aplicado) ORDER BY bodega SEPARATOR ';') FROM inventarios WHERE bodega IN (9204, 9205) AND aplicado=0"));
        }

        [Fact]
        public void Sin_sesion_el_conteo_la_aprobacion_el_ajuste_y_el_stock_no_cambian_nada()
        {
            var s = Sesion.Ingresar();
            Producto("INVT-8A", "Pejerrey sin sesion", 400, 9206, 3);
            // A real count of 5 is saved with a session first, so there is a row that the
            // anonymous calls could touch.
            Assert.Equal("\"1\"", Contar(s, "9206", new[] { "INVT-8A", "5", "400" }));
            var referencia = Ref("INVT-8A");
            var anon = new Sesion();
            var respuestas = new[] { Contar(anon, "9206", new[] { "INVT-8A", "9", "400" }),
                anon.Post("Inventario/AprobarAjuste_Seleccionados", "registros", referencia),
                anon.Post("Inventario/Aplicar_inventario", "bodega", "9206"),
                anon.Post("Inventario/Eliminar_Inventario", "referencia", referencia),
                anon.Post("Inventario/EditaStockMinMax", "codigo", "INVT-8A", "stockmin", "1", "stockmax", "2") };
            // Each refusal keeps its endpoint's own shape: a bare -1, or a Result of -1 as a
            // number or as a string.
            Assert.Equal("-1 {\"Result\":-1} -1 -1 {\"Result\":\"-1\"}", string.Join(" ", respuestas));
            // The row still holds cantidad 5 rather than 9, unapproved and unapplied.
            Assert.Equal(referencia + "|5|0|0", Bd.Valor("SELECT CONCAT_WS('|', referencia, cantidad, vb, aplicado) FROM inventarios WHERE codigo='INVT-8A'"));
            // The stock keeps saldo 3, with stockmin and stockmax still 0.
            Assert.Equal("3|0|0", Bd.Valor("SELECT CONCAT_WS('|', saldo, stockmin, stockmax) FROM stocks WHERE codigo='INVT-8A'"));
        }

        [Fact]
        public void Libro_de_inventario_lista_el_ajuste_su_detalle_y_su_pdf()
        {
            var s = Sesion.Ingresar();
            Producto("INVT-4A", "Salmon libro", 1200, 2, 2);
            Producto("INVT-4B", "Ostion libro", 300, 2);
            // A stock of 2 counted at 5 posts +3 at 1200 = 3600; INVT-4B enters 8 at 300 = 2400.
            var registro = Ajustar(s, new[] { "INVT-4A", "5", "1200" }, new[] { "INVT-4B", "8", "300" });
            var comprobante = Bd.Valor("SELECT comprobante FROM libro WHERE registro=@p0", registro);

            // The book lists the adjustment on today's date, written dd/MM/yyyy.
            Assert.Contains("<td>" + comprobante + "</td><td>" + DateTime.Now.ToString("dd/MM/yyyy") + "</td><td>AJUSTE INVENTARIO</td>", s.Get("Inventario/Libro_de_Inventario?periodo=" + Periodo + "&mes=" + Mes));
            var detalle = s.Get("Inventario/partialLibro_de_Inventario_Detallado?registro=" + registro);
            // The detail shows the movement (3), not the counted quantity (5).
            Assert.Contains("<td>INVT-4A</td><td>Salmon libro</td><td>KG</td><td>3</td><td>1200</td><td>0</td><td>3600</td>", detalle);
            Assert.Contains("<td>INVT-4B</td><td>Ostion libro</td><td>KG</td><td>8</td><td>300</td><td>0</td><td>2400</td>", detalle);

            var r = s.Get("Inventario/Mostrar_PDF_Inventario?registro=" + registro);
            Assert.Contains("\"Result\":\"1\"", r);
            // The JSON carries the file's Url with backslash escapes, which Regex.Unescape undoes
            // before the file is downloaded.
            var pdf = Archivos.TextoPdf(s.Bytes(Regex.Unescape(Regex.Match(r, "\"Url\":\"(.*?)\"").Groups[1].Value)));
            Assert.Contains("AJUSTE INVENTARIO", pdf);
            Assert.Contains("INVT-4A", pdf);
            Assert.Contains("INVT-4B", pdf);
            Assert.Contains("Salmon libro", pdf);
            // Numbers in the PDF use comma decimals and dot thousands: 3,00 and 8,00 for the
            // quantities, and 6.000 for 3600+2400.
            Assert.Contains("3,00", pdf);
            Assert.Contains("8,00", pdf);
            Assert.Contains("6.000", pdf);
        }

        [Fact]
        public void Libro_de_recepciones_lista_la_recepcion_su_excel_y_su_pdf()
        {
            var s = Sesion.Ingresar();
            // Bodega 9201 is emptied so the reception inserted below is its only book row, which
            // the plain SELECT of registro relies on.
            Bd.Ejecutar("DELETE FROM librod WHERE bodega=9201");
            Bd.Ejecutar("DELETE FROM libro WHERE bodega=9201");
            Bd.Ejecutar("DELETE FROM proveedores WHERE rut=76920105");
            Bd.Ejecutar("INSERT proveedores SET rut=76920105, dv='K', nombre='Pesquera Libro Ltda', direccion='Muelle 5', giro='Pesca', telefonos='555', email='libro@pesquera.cl'");
            // The reception is written straight into libro and librod rather than through a page,
            // dated today, with a total of 12000 + 2280 = 14280.
            Bd.Ejecutar("INSERT libro SET bodega=9201, tipomov='R', comprobante=41, fecha=CURDATE(), rut=76920105, dv='K', nombre='Pesquera Libro Ltda', tipodoc=33, numerodoc=8801, fechadoc=CURDATE(), subtotal=12000, afectoiva=12000, iva=2280, total=14280, obs='entrega libro', ordendecompra=77");
            var registro = Bd.Valor("SELECT registro FROM libro WHERE bodega=9201");
            Bd.Ejecutar("INSERT librod SET registro=@p0, bodega=9201, tipomov='R', comprobante=41, item=1, fecha=CURDATE(), rut=76920105, codigo='INVT-5A', detalle='Albacora recibida', unidad='KG', cantidad=12, precio=1000, valor=12000, entradas=12, saldou=12, saldov=12000, obs='caja'", registro);

            var pagina = s.Get("Inventario/Libro_de_Recepciones?periodo=" + Periodo + "&mes=" + Mes + "&bodega=9201");
            // The row shows rut and dv joined by a dash, then tipodoc, numerodoc, total and
            // ordendecompra.
            Assert.Contains("<td>41</td><td>" + DateTime.Now.ToString("dd/MM/yyyy") + "</td><td>76920105-K</td><td>Pesquera Libro Ltda</td><td>33</td><td>8801</td><td>14280</td><td>77</td><td>0</td>", pagina);

            var excel = Archivos.TextoExcel(s.Bytes("Inventario/Excel_LibrodeRecepciones?periodo=" + Periodo + "&mes=" + Mes + "&bodega=9201"));
            Assert.Contains("LIBRO DE RECEPCIONES " + Periodo + "/" + Mes, excel);
            Assert.Contains("41|33|8801|", excel);
            // The subtotal, iva and total land in that order as 12000, 2280 and 14280, with a 0
            // column between the first two.
            Assert.Contains("|76920105-K|Pesquera Libro Ltda|12000|0|2280|14280|77", excel);
            Assert.Contains("TOTAL|12000|0|2280|14280", excel);

            var r = s.Get("Inventario/Mostrar_PDF_Recepciones?registro=" + registro);
            Assert.Contains("\"Result\":\"1\"", r);
            var pdf = Archivos.TextoPdf(s.Bytes(Regex.Unescape(Regex.Match(r, "\"Url\":\"(.*?)\"").Groups[1].Value)));
            Assert.Contains("Pesquera Libro Ltda", pdf);
            Assert.Contains("INVT-5A", pdf);
            Assert.Contains("Albacora recibida", pdf);
            // The total prints with a dot as the thousands separator.
            Assert.Contains("14.280", pdf);
        }

        [Fact]
        public void Saldos_minimo_y_maximo_filtran_la_cartola_y_el_excel_muestran_el_producto()
        {
            var s = Sesion.Ingresar();
            // Only librod is cleared for 9202; Producto already resets the stock rows of both
            // codes.
            Bd.Ejecutar("DELETE FROM librod WHERE bodega=9202");
            // INVT-6A, at 3, will sit below its minimum of 5, and INVT-6B, at 50, above its
            // maximum of 10.5.
            Producto("INVT-6A", "Camaron saldo", 2000, 9202, 3);
            Producto("INVT-6B", "Almeja saldo", 100, 9202, 50);
            Bd.Ejecutar("INSERT librod SET bodega=9202, tipomov='R', tipodoc=33, numerodoc=7001, fecha=CURDATE(), codigo='INVT-6A', detalle='Camaron saldo', cantidad=3, entradas=3, salidas=0, saldou=3");
            // The post names no bodega; the single stock row per code left by Producto is the one
            // that changes.
            Assert.Contains("\"Result\":\"1\"", s.Post("Inventario/EditaStockMinMax", "codigo", "INVT-6A", "stockmin", "5", "stockmax", "20"));
            // 10,5 is posted with a decimal comma and stored as 10.5.
            Assert.Contains("\"Result\":\"1\"", s.Post("Inventario/EditaStockMinMax", "codigo", "INVT-6B", "stockmin", "1", "stockmax", "10,5"));
            Assert.Equal("5|20;1|10.5", Bd.Valor("SELECT GROUP_CONCAT(CONCAT(stockmin, '|', stockmax) ORDER BY codigo SEPARATOR ';') FROM stocks WHERE bodega=9202"));

            var todos = s.Get("Inventario/SaldoExistencia?bodega=9202");
            // The value is saldo times ponderado: 3*2000 = 6000.
            Assert.Contains("<td>INVT-6A</td><td>Camaron saldo</td><td>KG</td><td>3</td><td>5</td><td>20</td><td>2000</td><td>6000</td>", todos);
            Assert.Contains("<td>INVT-6B</td>", todos);
            // bajostockmin keeps only saldos under their minimum, and sobrestockmax only those
            // over their maximum.
            var bajo = s.Get("Inventario/partialListadoSaldoExistencia?bodega=9202&bajostockmin=1");
            Assert.Contains("<td>INVT-6A</td>", bajo);
            Assert.DoesNotContain("INVT-6B", bajo);
            var sobre = s.Get("Inventario/partialListadoSaldoExistencia?bodega=9202&sobrestockmax=1");
            Assert.Contains("<td>INVT-6B</td>", sobre);
            Assert.DoesNotContain("INVT-6A", sobre);

            // The cartola lists the one librod movement: type R, document 33 number 7001, 3 in, 0
            // out and a balance of 3.
            Assert.Contains("<td>R</td><td>33</td><td>7001</td><td>Camaron saldo</td><td>3</td><td>3</td><td>0</td><td>3</td>", s.Get("Inventario/partialListadoCartolaExistencia?bodega=9202&codigo=INVT-6A"));
            var excel = Archivos.TextoExcel(s.Bytes("Inventario/Excel_Saldo_de_Existencias?bodega=9202"));
            Assert.Contains("Bodega: 9202", excel);
            Assert.Contains("INVT-6A|Camaron saldo|3|KG|6000", excel);
            Assert.Contains("INVT-6B|Almeja saldo|50|KG|5000", excel);
            // The sheet total is 6000 + 50*100 = 11000.
            Assert.Contains("TOTAL|11000", excel);
        }

        [Fact]
        public void Sin_sesion_las_paginas_y_listas_por_get_responden_menos_uno()
        {
            var s = new Sesion();
            foreach (var url in new[] { "IngresarCarritoInventarioFisico", "SaldoExistencia", "Libro_de_Inventario" })
                Assert.Equal("{\"Result\":-1}", s.Get("Inventario/" + url));
            Assert.Equal("{\"Result\":\"-1\"}", s.Get("Inventario/Mostrar_PDF_Inventario?registro=1"));
            Assert.Equal("-1", s.Get("Inventario/partialLibro_de_Inventario?periodo=2024&mes=1"));
            Assert.Equal("-1", s.Get("Inventario/partialLibro_de_Inventario_Detallado?registro=1"));
        }
    }
}
