/*
 * Drives the master-data pages for operators, sellers, vehicles, drivers and zones through an HTTP
 * session, then checks each effect against the database with direct queries. Most tests follow the
 * same path: post a create, read the stored row back, find it in the listing page, edit it, delete
 * it, and confirm it is gone. Names and codes come from Unico so reruns do not collide. The driver
 * tests use fixed RUTs and user codes instead, so they delete leftovers first. The last tests use
 * an anonymous session to show that writes and pages answer -1 and leave the data untouched.
 */
using System;
using Xunit;

namespace NormeRia.Tests
{
    public class MaestrosTests
    {
        /// <summary>
        /// Appends the first 8 hex digits of a fresh GUID to the prefix; the "N" format has no
        /// hyphens, so Unico("OP") gives a 10-character code such as OP followed by 8 hex digits.
        /// </summary>
        private static string Unico(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        [Fact]
        public void Operarios_se_crean_editan_y_eliminan_desde_su_pagina()
        {
            var s = Sesion.Ingresar();
            var codigo = Unico("OP");
            // A successful insert answers the JSON string "1", while edit and delete answer an
            // empty JSON string; the quotes are part of the expected body.
            Assert.Equal("\"1\"", s.Post("Operarios/IngresarOperario", "codigo", codigo, "nombre", "Operario Uno"));
            Assert.Equal("Operario Uno", Bd.Valor("SELECT nombre FROM operarios WHERE codigo=@p0", codigo));
            // The listing is matched as adjacent cells, so any markup added between the code and
            // name cells would break this check.
            Assert.Contains("<td>" + codigo + "</td><td>Operario Uno</td>", s.Get("Operarios/administrador_de_operarios"));

            Assert.Equal("\"\"", s.Post("Operarios/EditarOperario", "codigo", codigo, "nombre", "Operario Dos"));
            Assert.Equal("Operario Dos", Bd.Valor("SELECT nombre FROM operarios WHERE codigo=@p0", codigo));
            Assert.Contains("<td>Operario Dos</td>", s.Get("Operarios/administrador_de_operarios"));

            Assert.Equal("\"\"", s.Post("Operarios/EliminarOperario", "codigo", codigo));
            Assert.Null(Bd.Valor("SELECT nombre FROM operarios WHERE codigo=@p0", codigo));
            Assert.DoesNotContain(codigo, s.Get("Operarios/administrador_de_operarios"));
        }

        [Fact]
        public void Operario_con_codigo_existente_responde_0_y_no_lo_cambia()
        {
            var s = Sesion.Ingresar();
            var codigo = Unico("OP");
            Assert.Equal("\"1\"", s.Post("Operarios/IngresarOperario", "codigo", codigo, "nombre", "Primero"));
            // The second insert with the same code must answer "0", and the read-back shows the
            // first name was kept rather than overwritten.
            Assert.Equal("\"0\"", s.Post("Operarios/IngresarOperario", "codigo", codigo, "nombre", "Segundo"));
            Assert.Equal("Primero", Bd.Valor("SELECT nombre FROM operarios WHERE codigo=@p0", codigo));
            // This test does not go through the delete endpoint, so it removes its row directly.
            Bd.Ejecutar("DELETE FROM operarios WHERE codigo=@p0", (object)codigo);
        }

        [Fact]
        public void Vendedores_se_crean_editan_y_eliminan_desde_su_pagina()
        {
            var s = Sesion.Ingresar();
            // Sellers are found by their unique name because the code (referencia) is assigned by
            // the database and read back on the next lines.
            var nombre = Unico("Vendedor ");
            Assert.Equal("\"1\"", s.Post("Vendedores/IngresarVendedor", "nombre", nombre, "comision1", "2.5"));
            var fila = Bd.Tabla("SELECT referencia, comision1, comision2, comision3, comision4 FROM vendedores WHERE nombre=@p0", (object)nombre).Rows[0];
            var codigo = fila[0].ToString();
            Assert.Equal(2.5, Convert.ToDouble(fila[1]));
            // Only comision1 is posted, so comision4 is expected to be stored as 0.
            Assert.Equal(0.0, Convert.ToDouble(fila[4]));
            Assert.Contains("<td>" + codigo + "</td><td>" + nombre + "</td>", s.Get("Vendedores/administrador_de_vendedores"));

            Assert.Equal("\"\"", s.Post("Vendedores/EditarVendedor", "codigo", codigo, "nombre", nombre + "X", "comision1", "3"));
            // The value is compared as text, so the stored "3" must not come back as "3.0" or
            // "3.00".
            Assert.Equal("3", Bd.Valor("SELECT comision1 FROM vendedores WHERE referencia=@p0", codigo));
            Assert.Contains("<td>" + nombre + "X</td>", s.Get("Vendedores/administrador_de_vendedores"));

            // Unlike operators, seller deletion answers a JSON object with Respuesta and Mensaje.
            Assert.Equal("{\"Respuesta\":\"1\",\"Mensaje\":\"\"}", s.Post("Vendedores/EliminarVendedor", "codigo", codigo));
            Assert.Null(Bd.Valor("SELECT nombre FROM vendedores WHERE referencia=@p0", codigo));
            Assert.DoesNotContain(nombre, s.Get("Vendedores/administrador_de_vendedores"));
        }

        [Fact]
        public void Vehiculos_se_crean_buscan_editan_y_eliminan()
        {
            var s = Sesion.Ingresar();
            var nombre = Unico("Camion ");
            // Unico("P") is 9 characters long; keeping 7 and upper-casing gives something like
            // "P1A2B3C", short enough for a licence-plate field.
            var patente = Unico("P").Substring(0, 7).ToUpper();
            // Vehicle endpoints answer a bare 1 with no JSON quotes.
            Assert.Equal("1", s.Post("Vehiculos/GuardarVehiculos", "nombre", nombre, "patente", patente));
            var registro = Bd.Valor("SELECT registro FROM vehiculos WHERE nombre=@p0 AND patente=@p1", nombre, patente);
            Assert.NotNull(registro);
            Assert.Contains("<td>" + registro + "</td><td>" + nombre + "</td><td>" + patente + "</td>", s.Get("Vehiculos/Ingreso_Vehiculo"));
            // The search takes a vehicle name, escaped for the query string, and its JSON result
            // must carry the plate.
            Assert.Contains("\"patente\":\"" + patente + "\"", s.Get("Vehiculos/BuscarPatentes?nombre_patente=" + Uri.EscapeDataString(nombre)));

            Assert.Equal("1", s.Post("Vehiculos/EditarVehiculos", "registro", registro, "nombre", nombre + "X", "patente", patente));
            Assert.Equal(nombre + "X", Bd.Valor("SELECT nombre FROM vehiculos WHERE registro=@p0", registro));
            Assert.Contains("<td>" + nombre + "X</td>", s.Get("Vehiculos/Ingreso_Vehiculo"));

            Assert.Equal("1", s.Post("Vehiculos/EliminarVehiculo", "registro", registro));
            Assert.Null(Bd.Valor("SELECT nombre FROM vehiculos WHERE registro=@p0", registro));
            Assert.DoesNotContain(nombre, s.Get("Vehiculos/Ingreso_Vehiculo"));
        }

        /// <summary>
        /// Creates a driver together with its login user; the RUT and user code are fixed by the
        /// caller, so any rows from an earlier run are deleted first.
        /// </summary>
        private static string CrearChofer(Sesion s, string rut, string usuario)
        {
            Bd.Ejecutar("DELETE FROM choferes WHERE rut=@p0", (object)rut);
            Bd.Ejecutar("DELETE FROM usuarios WHERE codigo=@p0", (object)usuario);
            var nombre = Unico("Chofer ");
            // The RUT is posted with a "-K" check digit, which the following test expects to be
            // stored apart as dv.
            Assert.Equal("1", s.Post("Choferes/GuardarChoferes", "rutcompleto", rut + "-K", "nombre", nombre, "codigousuario", usuario, "clave", "cl4ve",
                "direccion", "Calle 1", "ciudad", "Talca", "email", usuario + "@normeria.local", "telefono", "555"));
            return nombre;
        }

        [Fact]
        public void Choferes_se_crean_con_su_usuario_se_buscan_editan_y_eliminan()
        {
            var s = Sesion.Ingresar();
            var nombre = CrearChofer(s, "77100001", "chofer77100001");
            Assert.Equal("K", Bd.Valor("SELECT dv FROM choferes WHERE rut=@p0", "77100001"));
            // Saving a driver also writes a usuarios row that is flagged as a driver and linked by
            // RUT.
            Assert.Equal("1", Bd.Valor("SELECT chofer FROM usuarios WHERE codigo=@p0 AND rut=@p1", "chofer77100001", "77100001"));
            Assert.Contains("<td>77100001-K</td><td>" + nombre + "</td><td>Calle 1</td><td>Talca</td>", s.Get("Choferes/Ingreso_Choferes"));
            Assert.Contains("\"rut\":\"77100001\"", s.Get("Choferes/BuscarChoferes?nombre_chofer=" + Uri.EscapeDataString(nombre)));

            // Editing keys on the full RUT, and the name is sent unchanged.
            Assert.Equal("1", s.Post("Choferes/EditarChoferes", "rutcompleto", "77100001-K", "nombre", nombre, "direccion", "Calle 2",
                "ciudad", "Molina", "email", "x@normeria.local", "telefono", "666"));
            Assert.Equal("Molina", Bd.Valor("SELECT ciudad FROM choferes WHERE rut=@p0", "77100001"));
            Assert.Contains("<td>Calle 2</td><td>Molina</td><td>666</td>", s.Get("Choferes/Ingreso_Choferes"));

            Assert.Equal("1", s.Post("Choferes/EliminarChofer", "rut", "77100001"));
            Assert.Null(Bd.Valor("SELECT nombre FROM choferes WHERE rut=@p0", "77100001"));
            Assert.DoesNotContain(nombre, s.Get("Choferes/Ingreso_Choferes"));
            // Deleting the driver does not remove its user row, so the test removes it itself.
            Bd.Ejecutar("DELETE FROM usuarios WHERE codigo=@p0", (object)"chofer77100001");
        }

        [Fact]
        public void Rut_de_chofer_repetido_responde_2_y_libre_1()
        {
            var s = Sesion.Ingresar();
            Bd.Ejecutar("DELETE FROM choferes WHERE rut=@p0", (object)"77100002");
            // A free RUT answers 1; after creation it answers 2 both with a check digit ("-5",
            // unlike the stored K) and without one, so only the number is compared.
            Assert.Equal("1", s.Post("Choferes/rut_repetido_chofer", "rut", "77100002-5"));
            CrearChofer(s, "77100002", "chofer77100002");
            Assert.Equal("2", s.Post("Choferes/rut_repetido_chofer", "rut", "77100002-5"));
            Assert.Equal("2", s.Post("Choferes/rut_repetido_chofer", "rut", "77100002"));
        }

        [Fact]
        public void Chofer_con_codigo_de_usuario_tomado_no_queda_a_medias()
        {
            var s = Sesion.Ingresar();
            Bd.Ejecutar("DELETE FROM choferes WHERE rut=@p0", (object)"77100004");
            // "admin" is an existing user code, so the save fails with a duplicate-key message,
            // and the next lines show that neither a driver row nor a second admin user is left
            // behind.
            Assert.Contains("Duplicate", s.Post("Choferes/GuardarChoferes", "rutcompleto", "77100004-K", "nombre", "Chofer Repetido", "codigousuario", "admin", "clave", "x",
                "direccion", "Calle 1", "ciudad", "Talca", "email", "r@normeria.local", "telefono", "555"));
            Assert.Null(Bd.Valor("SELECT nombre FROM choferes WHERE rut=@p0", "77100004"));
            Assert.Equal("1", Bd.Valor("SELECT COUNT(*) FROM usuarios WHERE codigo='admin'"));
        }

        [Fact]
        public void Chofer_creado_aqui_no_puede_ingresar()
        {
            // The driver is created with a logged-in session, but the login attempt uses a fresh
            // anonymous one.
            CrearChofer(Sesion.Ingresar(), "77100003", "chofer77100003");
            var s = new Sesion();
            Assert.Contains("No esta autorizado para ingresar", s.Post("Home/Validar_Login", "usuario", "chofer77100003", "clave", "cl4ve"));
            // After the refused login the session still reports inactive (-1).
            Assert.Equal("-1", s.Post("ValidaSesion/esActiva"));
        }

        [Fact]
        public void Zonas_se_crean_buscan_editan_y_eliminan()
        {
            var s = Sesion.Ingresar();
            var nombre = Unico("Comuna ");
            var region = Unico("R");
            Assert.Equal("1", s.Post("Zonas/GuardarZonas", "nombre", nombre, "region", region));
            var codigo = Bd.Valor("SELECT codigo FROM comunas WHERE nombre=@p0 AND region=@p1", nombre, region);
            Assert.NotNull(codigo);
            Assert.Contains("<td>" + codigo + "</td><td>" + nombre + "</td><td>" + region + "</td>", s.Get("Zonas/Ingreso_Zonas"));
            // Equality holds because the region is unique to this test, so its only comuna is
            // listed; this search fills only nombre and leaves codigo and tipozona null.
            Assert.Equal("[{\"codigo\":null,\"nombre\":\"" + nombre + "\",\"tipozona\":null}]", s.Get("Zonas/BuscarComunas?region=" + region));
            // BuscarZonas reports the region under the tipozona key.
            Assert.Contains("\"tipozona\":\"" + region + "\"", s.Get("Zonas/BuscarZonas"));

            Assert.Equal("1", s.Post("Zonas/EditarZonas", "codigo", codigo, "nombre", nombre + "X", "region", region));
            Assert.Equal(nombre + "X", Bd.Valor("SELECT nombre FROM comunas WHERE codigo=@p0", codigo));
            Assert.Contains("<td>" + nombre + "X</td>", s.Get("Zonas/Ingreso_Zonas"));

            Assert.Equal("1", s.Post("Zonas/EliminarZona", "codigo", codigo));
            Assert.Null(Bd.Valor("SELECT nombre FROM comunas WHERE codigo=@p0", codigo));
            Assert.DoesNotContain(nombre, s.Get("Zonas/Ingreso_Zonas"));
        }

        [Fact]
        public void Zonas_sin_sesion_no_cambian_nada_y_cada_region_se_busca_con_su_primera_comuna()
        {
            var region = Unico("R");
            // Zeta is inserted before Alfa, so the later lookup shows that each region is
            // represented by its alphabetically first comuna, not by the first one inserted.
            Bd.Ejecutar("INSERT INTO comunas (nombre, region) VALUES ('Zeta', @p0), ('Alfa', @p0)", region);
            var codigo = Bd.Valor("SELECT MIN(codigo) FROM comunas WHERE region=@p0", region);
            var s = new Sesion();
            // Every write from the anonymous session answers -1, and GROUP_CONCAT confirms that
            // both rows are still present with their names unchanged.
            Assert.Equal("-1", s.Post("Zonas/GuardarZonas", "nombre", "Anon", "region", region));
            Assert.Equal("-1", s.Post("Zonas/EditarZonas", "codigo", codigo, "nombre", "Anon", "region", region));
            Assert.Equal("-1", s.Post("Zonas/EliminarZona", "codigo", codigo));
            Assert.Equal("Alfa,Zeta", Bd.Valor("SELECT GROUP_CONCAT(nombre ORDER BY nombre) FROM comunas WHERE region=@p0", region));
            Assert.Contains("{\"codigo\":null,\"nombre\":\"Alfa\",\"tipozona\":\"" + region + "\"}", s.Get("Zonas/BuscarZonas"));
        }

        [Fact]
        public void Eliminar_zonas_no_deja_conexiones_abiertas()
        {
            var s = Sesion.Ingresar();
            var region = Unico("R");
            // Compares the count Bd.Conexiones reports before and after 20 delete requests,
            // allowing growth of at most 2.
            var antes = Bd.Conexiones();
            for (int i = 0; i < 20; i++)
            {
                Bd.Ejecutar("INSERT INTO comunas (nombre, region) VALUES ('Borrar', @p0)", region);
                // MAX(codigo) picks the row just inserted for this unique region, so each loop
                // deletes what it added.
                Assert.Equal("1", s.Post("Zonas/EliminarZona", "codigo", Bd.Valor("SELECT MAX(codigo) FROM comunas WHERE region=@p0", region)));
            }
            Assert.True(Bd.Conexiones() - antes <= 2);
        }

        [Fact]
        public void Las_listas_de_consulta_responden_las_filas_de_su_tabla()
        {
            var s = new Sesion();
            // Fixed ids from 9901 to 9906 are cleared first so the inserts below do not clash on a
            // rerun.
            foreach (var t in new[] { "regions WHERE id=9901", "communes WHERE id=9902", "familias WHERE codigo=9905", "documentos WHERE codigo=9906",
                "condicionese WHERE referencia=9903", "condicionesp WHERE referencia=9904" })
                Bd.Ejecutar("DELETE FROM " + t);
            Bd.Ejecutar("INSERT INTO regions (id, nombre) VALUES (9901, 'Región Prueba')");
            Bd.Ejecutar("INSERT INTO communes (id, nombre, region_id) VALUES (9902, 'Comuna Prueba', 9901)");
            Bd.Ejecutar("INSERT INTO familias (codigo, nombre) VALUES (9905, 'Familia Prueba')");
            Bd.Ejecutar("INSERT INTO documentos (codigo, nombre) VALUES (9906, 'Documento Prueba')");
            Bd.Ejecutar("INSERT INTO condicionese (referencia, nombre) VALUES (9903, 'Entrega Prueba')");
            Bd.Ejecutar("INSERT INTO condicionesp (referencia, nombre) VALUES (9904, 'Pago Prueba')");
            // Numeric ids come back as JSON strings.
            Assert.Contains("{\"id\":\"9901\",\"nombre\":\"Región Prueba\"}", s.Get("Regiones/GetRegiones"));
            // Exact match, because commune 9902 is the only one filed under region 9901.
            Assert.Equal("[{\"id\":\"9902\",\"nombre\":\"Comuna Prueba\"}]", s.Get("Comunas/GetComunas?idregion=9901"));
            Assert.Contains("{\"codigo\":\"9905\",\"nombre\":\"Familia Prueba\"}", s.Get("Familias/GetFamilia"));
            Assert.Contains("{\"codigo\":\"9906\",\"nombre\":\"Documento Prueba\"}", s.Get("Documentos/GetTipoDocumentos"));
            Assert.Contains("{\"referencia\":\"9903\",\"nombre\":\"Entrega Prueba\"}", s.Get("Condiciones/GetCondicionesEntrega"));
            Assert.Contains("{\"referencia\":\"9904\",\"nombre\":\"Pago Prueba\"}", s.Get("Condiciones/GetCondicionesPago"));
        }

        [Fact]
        public void Sin_sesion_las_paginas_responden_menos_uno()
        {
            var s = new Sesion();
            foreach (var p in new[] { "Operarios/administrador_de_operarios", "Operarios/partialListadoOperarios", "Vendedores/administrador_de_vendedores",
                "Vendedores/partialListadoVendedores", "Vehiculos/Ingreso_Vehiculo", "Zonas/Ingreso_Zonas" })
                Assert.Equal("-1", s.Get(p));
            // The driver page is the exception: without a session it answers a JSON object with
            // recargar -1 rather than a bare -1.
            Assert.Equal("{\"recargar\":-1}", s.Get("Choferes/Ingreso_Choferes"));
        }
    }
}
