/*
 * Tests of the product, raw-material (insumo), presentation and price-list pages, run through
 * logged-in or anonymous Sesion calls and checked against the database with Bd. Each test owns
 * fixed codes (TPR1 to TPR10) and deletes leftovers from earlier runs before it writes, so tests
 * can be rerun without clashing. NuevoInsumo gives a test a fresh raw material, and
 * GuardarProducto posts the full product form around it. The checks cover the HTML partials, JSON
 * answers, Excel and PDF exports, and the -1 answers or login form returned when there is no
 * session.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    public class ProductosTests
    {
        // A raw material of its own (deleting its old products first), answering its codigo.
        private static string NuevoInsumo(Sesion s, string nombre)
        {
            // Products are matched through the insumo's name, so they must be removed while that
            // insumo row still exists to join against.
            Bd.Ejecutar("DELETE p FROM productos p JOIN insumos i ON i.codigo=p.insumo WHERE i.nombre=@p0", nombre);
            Bd.Ejecutar("DELETE FROM insumos WHERE nombre=@p0", nombre);
            // GuardarInsumo answers "1" on success, and the new codigo is then read back by name.
            Assert.Equal("1", s.Post("Productos/GuardarInsumo", "nombre", nombre));
            return Bd.Valor("SELECT codigo FROM insumos WHERE nombre=@p0", nombre);
        }

        // The fields of the page's product form.
        private static string GuardarProducto(Sesion s, string accion, string codigo, string nombre, string insumo, string precio, string restaurant = "0")
        {
            // Every field except the code, name, insumo, sale price and restaurant flag is fixed,
            // so the database checks can expect unit KG, familia 3 and indcabezaesquelon 1.
            return s.Post("Productos/" + accion, "codigo", codigo, "nombre", nombre, "unidad", "KG", "insumo", insumo, "nombre_insumo", "insumo",
                "presentacion", "0", "restaurant", restaurant, "precioventa", precio, "precio_restaurant", "0", "familia", "3", "nombre_familia", "Pescados",
                "pesogrs", "500", "indcabezaesquelon", "1", "observaciones", "prueba");
        }

        [Fact]
        public void Productos_se_crean_editan_y_eliminan_desde_su_pagina()
        {
            var s = Sesion.Ingresar();
            // The page must contain a form posting to GuardarProducto, the action the rest of the
            // test calls directly.
            Assert.Contains("action=\"/Productos/GuardarProducto\"", s.Get("Productos/Ingreso_Productos"));
            var insumo = NuevoInsumo(s, "Insumo TPR1");
            Bd.Ejecutar("DELETE FROM productos WHERE codigo='TPR1'");
            // codigo_existe_producto answers "1" while the code is free and "2" once a product
            // holds it, as the next steps show.
            Assert.Equal("1", s.Post("Productos/codigo_existe_producto", "codigo", "TPR1"));

            // A new product is reported as JSON with "proceso":"1"; a repeated code gets
            // "proceso":"-1".
            Assert.Contains("\"proceso\":\"1\"", GuardarProducto(s, "GuardarProducto", "TPR1", "Reineta TPR1", insumo, "3990"));
            Assert.Equal("2", s.Post("Productos/codigo_existe_producto", "codigo", "TPR1"));
            // The same code again is refused, and the first row stays.
            Assert.Contains("\"proceso\":\"-1\"", GuardarProducto(s, "GuardarProducto", "TPR1", "Otra", insumo, "1"));
            var fila = Bd.Tabla("SELECT nombre, precio, insumo, familia, indcabezaesquelon, agotado, lista FROM productos WHERE codigo='TPR1'").Rows[0];
            // Beyond the posted fields, a new product has agotado and lista both 0.
            Assert.Equal("Reineta TPR1|3990|" + insumo + "|3|1|0|0", string.Join("|", fila.ItemArray));
            // The partial lists products of the given insumo as table rows of code, name, unit and
            // price.
            Assert.Contains("<td>TPR1</td><td>Reineta TPR1</td><td>KG</td><td>3990</td>", s.Post("Productos/partialListadoProductos", "insumo", insumo));
            // Filtering with insumo "0" still lists the product.
            Assert.Contains("Reineta TPR1", s.Post("Productos/partialListadoProductos", "insumo", "0"));

            // ModificarProducto answers a plain "1", unlike GuardarProducto's JSON.
            Assert.Equal("1", GuardarProducto(s, "ModificarProducto", "TPR1", "Reineta TPR1 editada", insumo, "4100"));
            Assert.Equal("Reineta TPR1 editada|4100", Bd.Valor("SELECT CONCAT(nombre,'|',precio) FROM productos WHERE codigo='TPR1'"));

            Assert.Equal("1", s.Post("Productos/EliminarProducto", "codigo", "TPR1"));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM productos WHERE codigo='TPR1'"));
        }

        [Fact]
        public void Las_consultas_del_ingreso_de_productos_responden()
        {
            var s = Sesion.Ingresar();
            var insumo = NuevoInsumo(s, "Insumo TPR2");
            Bd.Ejecutar("INSERT IGNORE INTO unidades (nombre) VALUES ('TPRU')");
            Bd.Ejecutar("DELETE FROM presentaciones WHERE nombre='Pres TPR2'");
            Bd.Ejecutar("INSERT INTO presentaciones (nombre) VALUES ('Pres TPR2')");
            // GetInsumo finds "Insumo TPR2" from the fragment "TPR2" and returns each match as a
            // codigo and nombre pair.
            Assert.Contains("{\"codigo\":\"" + insumo + "\",\"nombre\":\"Insumo TPR2\"}", s.Get("Productos/GetInsumo?nombre_insumo=TPR2"));
            Assert.Contains("Insumo TPR2", s.Get("Productos/GetInsumoProd"));
            Assert.Contains("{\"nombre\":\"TPRU\"}", s.Get("Productos/GetUnidades"));
            Assert.Contains("Pres TPR2", s.Get("Productos/GetPresentaciones"));

            // Leer_Producto_Norvidex reads existencias through the second connection.
            Bd.Ejecutar(Bd.Remota, "REPLACE INTO existencias (codigo, nombre, unidad) VALUES ('TPRN', 'Merluza remota', 'CJ')");
            // For a code found in the remote existencias table, the answer carries proceso 1 with
            // that row's name and unit.
            Assert.Equal("{\"proceso\":\"1\",\"mensaje\":\"NO EXISTE CODIGO\",\"nombre\":\"Merluza remota\",\"unidad\":\"CJ\"}", s.Post("Productos/Leer_Producto_Norvidex", "codigo", "TPRN"));
            // A code missing from existencias gets proceso 0.
            Assert.Contains("\"proceso\":\"0\"", s.Post("Productos/Leer_Producto_Norvidex", "codigo", "TPR-NO"));
        }

        [Fact]
        public void Insumos_se_crean_editan_y_no_se_eliminan_si_un_producto_los_usa()
        {
            var s = Sesion.Ingresar();
            // Clears the renamed row a previous run may have left, so the rename below starts from
            // a known state.
            Bd.Ejecutar("DELETE FROM insumos WHERE nombre='Insumo TPR3 editado'");
            var insumo = NuevoInsumo(s, "Insumo TPR3");
            Assert.Equal("1", s.Post("Productos/ModificarInsumo", "codigo", insumo, "nombre", "Insumo TPR3 editado"));
            Assert.Equal("Insumo TPR3 editado", Bd.Valor("SELECT nombre FROM insumos WHERE codigo=@p0", insumo));

            Bd.Ejecutar("DELETE FROM productos WHERE codigo='TPR3'");
            Bd.Ejecutar("INSERT INTO productos (codigo, nombre, insumo) VALUES ('TPR3', 'Usa el insumo', @p0)", insumo);
            // EliminarInsumo answers "2" and keeps the row while any product points at the insumo.
            Assert.Equal("2", s.Post("Productos/EliminarInsumo", "codigo", insumo));
            Assert.Equal("1", Bd.Valor("SELECT COUNT(*) FROM insumos WHERE codigo=@p0", insumo));

            Bd.Ejecutar("DELETE FROM productos WHERE codigo='TPR3'");
            // Once no product uses it, deletion answers "1" and the row is gone.
            Assert.Equal("1", s.Post("Productos/EliminarInsumo", "codigo", insumo));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM insumos WHERE codigo=@p0", insumo));
        }

        [Fact]
        public void Presentaciones_se_crean_editan_y_eliminan_desde_su_pagina()
        {
            var s = Sesion.Ingresar();
            // The LIKE also catches the "editada" name a previous run left behind.
            Bd.Ejecutar("DELETE FROM presentaciones WHERE nombre LIKE 'Pres TPR4%'");
            Assert.Equal("1", s.Post("Productos/GuardarPresentacion", "nombre", "Pres TPR4"));
            var codigo = Bd.Valor("SELECT codigo FROM presentaciones WHERE nombre='Pres TPR4'");
            // A presentation saved from this page is stored with normeria = 1.
            Assert.Equal("1", Bd.Valor("SELECT normeria FROM presentaciones WHERE codigo=@p0", codigo));
            Assert.Equal("1", s.Post("Productos/ModificarPresentacion", "codigo", codigo, "nombre", "Pres TPR4 editada"));
            // The page lists each presentation as a codigo and nombre row, so the rename shows
            // there.
            Assert.Contains("<td>" + codigo + "</td><td>Pres TPR4 editada</td>", s.Get("Productos/Ingreso_Presentaciones"));
            Assert.Equal("1", s.Post("Productos/EliminarPresentacion", "codigo", codigo));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM presentaciones WHERE codigo=@p0", codigo));
        }

        [Fact]
        public void Las_presentaciones_de_un_producto_se_cargan_guardan_y_eliminan()
        {
            var s = Sesion.Ingresar();
            // Links go first because they refer to presentations by codigo.
            Bd.Ejecutar("DELETE FROM presentacioneshasproductos WHERE productoscodigo='TPR5'");
            Bd.Ejecutar("DELETE FROM presentaciones WHERE nombre='Pres TPR5'");
            Bd.Ejecutar("INSERT INTO presentaciones (nombre) VALUES ('Pres TPR5')");
            var pres = Bd.Valor("SELECT codigo FROM presentaciones WHERE nombre='Pres TPR5'");
            // Nothing is saved before a product's presentations are loaded.
            Assert.Equal("\"1\"", s.Post("Productos/Guardar_Presentaciones_Prod", "nuevaspresent[0].codigo", pres, "nuevaspresent[0].rendimiento", "1"));

            // Loading TPR5 returns JSON with an empty Presentaciones array and puts the product in
            // the session for the later saves.
            Assert.Contains("\"Presentaciones\":[],", s.Get("Productos/Cargar_Presentaciones_Producto?codigo=TPR5"));
            // The session now holds TPR5: a new presentation, then its yield changed (es-CL decimal comma).
            Assert.Equal("\"0\"", s.Post("Productos/Guardar_Presentaciones_Prod", "nuevaspresent[0].codigo", pres, "nuevaspresent[0].rendimiento", "0,5"));
            // Entries under listapresent update an existing link, so "0,01" replaces the 0.5 yield
            // and is stored as 0.01.
            Assert.Equal("\"0\"", s.Post("Productos/Guardar_Presentaciones_Prod", "listapresent[0].codigo", pres, "listapresent[0].rendimiento", "0,01"));
            Assert.Equal("0.01", Bd.Valor("SELECT rendimiento FROM presentacioneshasproductos WHERE productoscodigo='TPR5' AND presentacionescodigo=@p0", pres));
            var cargadas = s.Get("Productos/Cargar_Presentaciones_Producto?codigo=TPR5");
            Assert.Contains("\"Presentaciones\":[{\"codigo\":\"" + pres + "\",\"nombre\":\"Pres TPR5\",\"rendimiento\":0.01}]", cargadas);
            // After a link exists, the loaded JSON carries Alerta 1.
            Assert.Contains("\"Alerta\":1", cargadas);
            // This endpoint reports rendimiento 0 for the linked presentation, not the stored
            // 0.01.
            Assert.Equal("[{\"codigo\":\"" + pres + "\",\"nombre\":\"Pres TPR5\",\"rendimiento\":0}]", s.Get("Productos/GetPresentacionesCodPres?codigoproducto=TPR5"));
            // The partial renders a query-string yield of 0.5 as "0,5".
            Assert.Contains("<td>" + pres + "</td><td>Pres TPR5</td><td>0,5</td>",
                s.Get("Productos/partialPresentacionProducto?listapresent[0].codigo=" + pres + "&listapresent[0].nombre=Pres%20TPR5&listapresent[0].rendimiento=0.5"));

            // Deleting a link answers "0" and removes the only row for TPR5.
            Assert.Equal("\"0\"", s.Post("Productos/Eliminar_Presentacion_Prod", "codprod", "TPR5", "codpres", pres));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM presentacioneshasproductos WHERE productoscodigo='TPR5'"));
        }

        [Fact]
        public void Un_precio_guardado_sale_en_las_listas_y_en_su_Excel_y_PDF()
        {
            var s = Sesion.Ingresar();
            var insumo = NuevoInsumo(s, "Insumo TPR6");
            Bd.Ejecutar("DELETE FROM productos WHERE codigo IN ('TPR6','TPR6A')");
            // The retail price 0 posted here is replaced through GuardarPrecio below.
            Assert.Contains("\"proceso\":\"1\"", GuardarProducto(s, "GuardarProducto", "TPR6", "Congrio TPR6", insumo, "0"));
            Assert.Contains("\"proceso\":\"1\"", GuardarProducto(s, "GuardarProducto", "TPR6A", "Agotado TPR6A", insumo, "1000"));
            // Marking TPR6A as sold out must keep it off the price list and the Excel export.
            Bd.Ejecutar("UPDATE productos SET agotado=1 WHERE codigo='TPR6A'");
            Assert.Contains("action=\"/Productos/GuardarPrecio\"", s.Get("Productos/Lista_de_Precios"));
            // GuardarPrecio sets both precio and costo, read back as "45870|21000".
            Assert.Equal("1", s.Post("Productos/GuardarPrecio", "codigo", "TPR6", "precio", "45870", "costo", "21000"));
            Assert.Equal("45870|21000", Bd.Valor("SELECT CONCAT(precio,'|',costo) FROM productos WHERE codigo='TPR6'"));

            // The price-list row shows price and then cost after code, name and unit.
            var fila = "<td>TPR6</td><td>Congrio TPR6</td><td>KG</td><td>45870</td><td>21000</td>";
            var lista = s.Post("Productos/partialListadePrecios", "insumo", insumo);
            Assert.Contains(fila, lista);
            Assert.DoesNotContain("TPR6A", lista);
            // The seller's list shows the same row as the main price list.
            Assert.Contains(fila, s.Post("Productos/partialListadePreciosVendedor", "insumo", insumo));

            var excel = Archivos.TextoExcel(s.Bytes("Productos/Excel_Precios"));
            // Excel cells are joined by "|" here, and the optional "." or "," allows for a
            // thousands separator in the numbers.
            Assert.Matches(@"TPR6\|Congrio TPR6\|KG\|45[.,]?870\|21[.,]?000", excel);
            Assert.DoesNotContain("TPR6A", excel);
            // PDF orderings 1 and 5 both print the product, with name and price run together in
            // the extracted text.
            foreach (var orden in new[] { "1", "5" })
                Assert.Matches(@"Congrio TPR645[.,]870", Archivos.TextoPdf(s.Bytes("Productos/PDFListadePrecios?ordenamiento=" + orden)));
        }

        [Fact]
        public void Un_precio_restaurant_sale_en_su_lista_y_en_su_Excel_y_PDF()
        {
            var s = Sesion.Ingresar();
            var insumo = NuevoInsumo(s, "Insumo TPR7");
            Bd.Ejecutar("DELETE FROM productos WHERE codigo='TPR7'");
            // The last argument sets restaurant = 1, which moves the product off the retail list
            // and its Excel export.
            Assert.Contains("\"proceso\":\"1\"", GuardarProducto(s, "GuardarProducto", "TPR7", "Corvina TPR7", insumo, "9990", "1"));
            Assert.Contains("action=\"/Productos/GuardarPrecioRestaurant\"", s.Get("Productos/Lista_de_PreciosRestaurant"));
            // GuardarPrecioRestaurant writes preciorestaurant and costo but leaves the retail
            // precio of 9990 as it was.
            Assert.Equal("1", s.Post("Productos/GuardarPrecioRestaurant", "codigo", "TPR7", "precio", "8450", "costo", "5000"));
            Assert.Equal("8450|5000|9990", Bd.Valor("SELECT CONCAT(preciorestaurant,'|',costo,'|',precio) FROM productos WHERE codigo='TPR7'"));

            Assert.Contains("<td>TPR7</td><td>Corvina TPR7</td><td>KG</td><td>8450</td><td>5000</td>", s.Post("Productos/partialListadePreciosRestaurant", "insumo", insumo));
            Assert.DoesNotContain("TPR7", s.Post("Productos/partialListadePrecios", "insumo", insumo));
            Assert.Matches(@"TPR7\|Corvina TPR7\|KG\|8[.,]?450\|5[.,]?000", Archivos.TextoExcel(s.Bytes("Productos/Excel_PreciosRestaurant")));
            Assert.DoesNotContain("TPR7", Archivos.TextoExcel(s.Bytes("Productos/Excel_Precios")));
            // Sorted by the restaurant price that it shows, not by the retail price.
            Bd.Ejecutar("INSERT INTO productos (codigo, nombre, unidad, insumo, precio, preciorestaurant, lista) VALUES ('TPR7B', 'Reineta TPR7B', 'KG', @p0, 100, 9000, 1)", insumo);
            // Ordering 2 puts 8450 before 9000 and ordering 3 reverses it.
            Assert.Matches(@"Corvina TPR78[.,]450.*Reineta TPR7B9[.,]000", Archivos.TextoPdf(s.Bytes("Productos/PDFListadePreciosRestaurant?ordenamiento=2")));
            Assert.Matches(@"Reineta TPR7B9[.,]000.*Corvina TPR78[.,]450", Archivos.TextoPdf(s.Bytes("Productos/PDFListadePreciosRestaurant?ordenamiento=3")));
        }

        [Fact]
        public void Una_oferta_por_porcentaje_rebaja_el_precio_solo_mientras_esta_vigente()
        {
            var s = Sesion.Ingresar();
            var insumo = NuevoInsumo(s, "Insumo TPR9");
            // TPR9A takes 10 percent off while the offer is in force, TPR9B has the same offer
            // expired five days ago, and TPR9C has tipooferta 0, a fixed offer price of 2500.
            Bd.Ejecutar("INSERT INTO productos (codigo, nombre, unidad, insumo, precio, oferta, tipooferta, preciooferta, venceoferta) VALUES " +
                "('TPR9A', 'Vigente TPR9A', 'KG', @p0, 1005, 1, 1, 10, CURDATE() + INTERVAL 5 DAY), ('TPR9B', 'Vencida TPR9B', 'KG', @p0, 2000, 1, 1, 10, CURDATE() - INTERVAL 5 DAY), " +
                "('TPR9C', 'Fija TPR9C', 'KG', @p0, 3000, 1, 0, 2500, CURDATE() + INTERVAL 5 DAY)", insumo);
            var lista = s.Post("Productos/partialListadePrecios", "insumo", insumo);
            var excel = Archivos.TextoExcel(s.Bytes("Productos/Excel_Precios"));
            var pdf = Archivos.TextoPdf(s.Bytes("Productos/PDFListadePrecios?ordenamiento=1"));
            // 1005 less 10 percent is 904.5, which the list, Excel and PDF all show as 905.
            Assert.Contains("<td>TPR9A</td><td>Vigente TPR9A</td><td>KG</td><td>905</td>", lista);
            Assert.Contains("TPR9A|Vigente TPR9A|KG|905|", excel);
            // In the PDF, a product on offer has the word Oferta between its name and its price.
            Assert.Matches(@"Vigente TPR9A\W+Oferta\W+905KG", pdf);
            // The expired offer leaves the full price of 2000, with no Oferta mark in the PDF.
            Assert.Contains("<td>TPR9B</td><td>Vencida TPR9B</td><td>KG</td><td>2000</td>", lista);
            Assert.Matches(@"TPR9B\|Vencida TPR9B\|KG\|2[.,]?000\|", excel);
            Assert.Matches(@"Vencida TPR9B2[.,]000KG", pdf);
            // With tipooferta 0, preciooferta is used as the price itself, so 3000 shows as 2500.
            Assert.Contains("<td>TPR9C</td><td>Fija TPR9C</td><td>KG</td><td>2500</td>", lista);
            Assert.Matches(@"TPR9C\|Fija TPR9C\|KG\|2[.,]?500\|", excel);
            Assert.Matches(@"Fija TPR9C\W+Oferta\W+2[.,]500KG", pdf);
        }

        [Fact]
        public void Guardar_precios_y_presentaciones_no_deja_conexiones_abiertas()
        {
            var s = Sesion.Ingresar();
            // REPLACE makes the row exist with a known code, whatever earlier runs left.
            Bd.Ejecutar("REPLACE INTO productos (codigo, nombre) VALUES ('TPR10', 'Conexiones TPR10')");
            // Bd.Conexiones is read before and after 60 posts, so any connection held after each
            // save adds up.
            var antes = Bd.Conexiones();
            for (int i = 0; i < 20; i++)
            {
                // ModificarPresentacion answers "1" even for codigo "0".
                Assert.Equal("1", s.Post("Productos/ModificarPresentacion", "codigo", "0", "nombre", "TPR10"));
                Assert.Equal("1", s.Post("Productos/GuardarPrecio", "codigo", "TPR10", "precio", "100", "costo", "1"));
                Assert.Equal("1", s.Post("Productos/GuardarPrecioRestaurant", "codigo", "TPR10", "precio", "100", "costo", "1"));
            }
            // At most two connections more than before are allowed after the loop.
            Assert.InRange(Bd.Conexiones() - antes, -100, 2);
        }

        [Fact]
        public void Sin_sesion_no_se_cambian_productos_precios_presentaciones_ni_insumos()
        {
            var s = Sesion.Ingresar();
            var insumo = NuevoInsumo(s, "Insumo TPR8");
            Bd.Ejecutar("DELETE FROM presentacioneshasproductos WHERE productoscodigo='TPR8'");
            Bd.Ejecutar("DELETE FROM presentaciones WHERE nombre LIKE 'Pres TPR8%'");
            Bd.Ejecutar("DELETE FROM insumos WHERE nombre='Insumo TPR8 nuevo'");
            // The product, a presentation and their link are created with a session first, so the
            // anonymous calls have real rows to try to change.
            Assert.Contains("\"proceso\":\"1\"", GuardarProducto(s, "GuardarProducto", "TPR8", "Lenguado TPR8", insumo, "5000"));
            Bd.Ejecutar("INSERT INTO presentaciones (nombre) VALUES ('Pres TPR8')");
            var pres = Bd.Valor("SELECT codigo FROM presentaciones WHERE nombre='Pres TPR8'");
            Bd.Ejecutar("INSERT INTO presentacioneshasproductos VALUES (@p0, 'TPR8', 1)", pres);
            // One line joins the product's names, prices, costs, insumo, presentation and yield
            // with the count of rows the anonymous calls could create, so any change in these
            // shows as a different string.
            var filas = "SELECT CONCAT_WS('|', p.nombre, p.precio, p.preciorestaurant, p.costo, i.nombre, pr.nombre, h.rendimiento, " +
                "(SELECT COUNT(*) FROM productos WHERE codigo='TPR8B') + (SELECT COUNT(*) FROM presentaciones WHERE nombre='Pres TPR8 nueva') + (SELECT COUNT(*) FROM insumos WHERE nombre='Insumo TPR8 nuevo')) " +
                "FROM productos p JOIN insumos i ON i.codigo=p.insumo JOIN presentacioneshasproductos h ON h.productoscodigo=p.codigo JOIN presentaciones pr ON pr.codigo=h.presentacionescodigo WHERE p.codigo='TPR8'";
            var antes = Bd.Valor(filas);

            // A new Sesion without Ingresar has no login.
            var sin = new Sesion();
            Assert.Equal("-1", GuardarProducto(sin, "GuardarProducto", "TPR8B", "Nuevo TPR8B", insumo, "1"));
            Assert.Equal("-1", GuardarProducto(sin, "ModificarProducto", "TPR8", "Cambiado", insumo, "1"));
            Assert.Equal("-1", sin.Post("Productos/GuardarPrecio", "codigo", "TPR8", "precio", "1", "costo", "1"));
            Assert.Equal("-1", sin.Post("Productos/GuardarPrecioRestaurant", "codigo", "TPR8", "precio", "1", "costo", "1"));
            Assert.Equal("-1", sin.Post("Productos/GuardarPresentacion", "nombre", "Pres TPR8 nueva"));
            Assert.Equal("-1", sin.Post("Productos/ModificarPresentacion", "codigo", pres, "nombre", "Pres TPR8 cambiada"));
            Assert.Equal("-1", sin.Post("Productos/Guardar_Presentaciones_Prod", "listapresent[0].codigo", pres, "listapresent[0].rendimiento", "2"));
            Assert.Equal("-1", sin.Post("Productos/Eliminar_Presentacion_Prod", "codprod", "TPR8", "codpres", pres));
            Assert.Equal("-1", sin.Post("Productos/GuardarInsumo", "nombre", "Insumo TPR8 nuevo"));
            Assert.Equal("-1", sin.Post("Productos/ModificarInsumo", "codigo", insumo, "nombre", "Insumo TPR8 cambiado"));
            Assert.Equal("-1", sin.Post("Productos/EliminarProducto", "codigo", "TPR8"));
            Assert.Equal("-1", sin.Post("Productos/EliminarPresentacion", "codigo", pres));
            Assert.Equal("-1", sin.Post("Productos/EliminarInsumo", "codigo", insumo));
            // Every anonymous call answered "-1" and the combined line is unchanged.
            Assert.Equal(antes, Bd.Valor(filas));
        }

        [Fact]
        public void Sin_sesion_las_paginas_llevan_al_ingreso()
        {
            var s = new Sesion();
            // Without a session each page returns the login form, found by its clave field.
            foreach (var pagina in new[] { "Ingreso_Productos", "Ingreso_Presentaciones", "partialListadoPresentaciones", "Lista_de_Precios", "Lista_de_PreciosRestaurant", "Lista_de_Precios_Vendedor" })
                Assert.Contains("name=\"clave\"", s.Get("Productos/" + pagina));
            Assert.Contains("name=\"clave\"", s.Post("Productos/partialListadoProductos", "insumo", "0"));
            // This partial answers "-1" instead of the login form.
            Assert.Equal("-1", s.Post("Productos/partialListadePrecios", "insumo", "0"));
        }
    }
}
