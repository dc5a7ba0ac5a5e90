/*
 * Drives the customer and provider screens of the running application over HTTP and checks the
 * results in the database. Each test first deletes the rows its fixed phones or ruts would hit, so
 * reruns start clean, then logs in, calls the actions in the order a user would and reads the
 * tables back. The last two tests call the same actions with no login and check that nothing
 * changes and every answer is -1.
 */
using Xunit;

namespace NormeRia.Tests
{
    public class ClientesTests
    {
        /// <summary>
        /// Each test owns its own phone or rut, so tests touching clients or providers never see
        /// each other's rows.
        /// </summary>
        const string Fono = "560006001", FonoDup = "560006002", Rut = "76006001", RutDup = "76006002";

        /// <summary>
        /// Builds the flat name, value, name, value array that Sesion.Post expects; extra fields,
        /// such as referencia and condiciondepago for an edit, are appended after the common ones.
        /// </summary>
        static string[] Cliente(string telefono, string nombre, params string[] extra)
        {
            var campos = new[] { "nombre", nombre, "direccion", "Calle 1", "comuna", "Vitacura", "condominio", "Las Lomas", "telefono", telefono, "email", "c@normeria.local", "lista", "2" };
            return extra.Length == 0 ? campos : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(campos, extra));
        }

        /// <summary>
        /// region and comuna are both 9601, the ids the provider test inserts; contacts two and
        /// three are posted empty.
        /// </summary>
        static string[] Proveedor(string rut, string nombre)
        {
            return new[] { "rut", rut, "nombre", nombre, "direccion", "Av. Prov 10", "region", "9601", "comuna", "9601", "telefono", "221234",
                "email", "p@normeria.local", "giro", "Insumos", "condiciondep", "1", "condiciondee", "2",
                "contacto1", "Ana", "cargo1", "Ventas", "telefonoc1", "911", "contacto2", "", "cargo2", "", "telefonoc2", "", "contacto3", "", "cargo3", "", "telefonoc3", "" };
        }

        [Fact]
        public void Cliente_se_crea_lista_busca_edita_cambia_categoria_y_elimina()
        {
            // The payment condition 9601 is recreated so GetCondPagos must list it and the edit
            // below can point the client at it.
            Bd.Ejecutar("DELETE FROM clientes WHERE telefono=@p0", Fono);
            Bd.Ejecutar("DELETE FROM condicionesp WHERE referencia=9601");
            Bd.Ejecutar("INSERT INTO condicionesp (referencia, nombre) VALUES (9601, 'Contado 6001')");
            var s = Sesion.Ingresar();

            // A successful save answers JSON with codigo "1".
            Assert.Contains("\"codigo\":\"1\"", s.Post("Clientes/GuardarCliente", Cliente(Fono, "Cliente Seis Mil Uno")));
            var fila = Bd.Tabla("SELECT referencia, nombre, direccion, comuna, condominio, email, lista FROM clientes WHERE telefono=@p0", Fono).Rows;
            Assert.Equal(1, fila.Count);
            Assert.Equal("Vitacura|Las Lomas|2", fila[0]["comuna"] + "|" + fila[0]["condominio"] + "|" + fila[0]["lista"]);
            // The generated referencia is the key by which the edit, the category change and the
            // delete below address the client.
            var referencia = fila[0]["referencia"].ToString();

            var pagina = s.Get("Clientes/Ingreso_Clientes");
            Assert.Contains("<td>Cliente Seis Mil Uno</td>", pagina);
            Assert.Contains("action=\"/Clientes/GuardarCliente\"", pagina);
            // rut and dv come back null because the save form posts neither of them.
            Assert.Contains("\"referencia\":\"" + referencia + "\",\"rut\":null,\"dv\":null,\"nombre\":\"Cliente Seis Mil Uno\"", s.Get("Clientes/GetCliente?nombre_cliente=Seis%20Mil%20Uno"));
            var busqueda = s.Get("Clientes/BuscarClientes?nombre_cliente=Seis%20Mil%20Uno");
            Assert.Contains("\"telefono\":\"" + Fono + "\"", busqueda);
            Assert.Contains("\"direccion\":\"Calle 1\"", busqueda);
            Assert.Contains("{\"referencia\":\"9601\",\"nombre\":\"Contado 6001\"}", s.Get("Clientes/GetCondPagos"));

            // The edit posts the full form again plus referencia and condiciondepago; the row read
            // next shows both the new name and the condition.
            Assert.Contains("\"codigo\":\"1\"", s.Post("Clientes/EditarCliente", Cliente(Fono, "Cliente Editado 6001", "referencia", referencia, "condiciondepago", "9601")));
            Assert.Contains("\"codigo\":\"1\"", s.Post("Clientes/Cambiar_Categoria", "referencia", referencia, "categoria", "VIP"));
            fila = Bd.Tabla("SELECT nombre, condiciondepago, categoria FROM clientes WHERE referencia=@p0", referencia).Rows;
            Assert.Equal("Cliente Editado 6001|9601|VIP", fila[0][0] + "|" + fila[0][1] + "|" + fila[0][2]);
            Assert.Contains("<td>VIP</td>", s.Get("Clientes/partialListadoClientes"));

            // EliminarCliente answers a bare "1" rather than JSON.
            Assert.Equal("1", s.Post("Clientes/EliminarCliente", "referencia", referencia));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM clientes WHERE telefono=@p0", Fono));
            Assert.DoesNotContain("Cliente Editado 6001", s.Get("Clientes/Ingreso_Clientes"));
        }

        [Fact]
        public void Cliente_con_telefono_repetido_responde_menos_uno_y_no_se_graba()
        {
            Bd.Ejecutar("DELETE FROM clientes WHERE telefono=@p0", FonoDup);
            var s = Sesion.Ingresar();
            Assert.Contains("\"codigo\":\"1\"", s.Post("Clientes/GuardarCliente", Cliente(FonoDup, "Primero 6002")));
            // The second save with the same phone is refused with codigo "-1", and GROUP_CONCAT
            // returning only the first name proves that a single row exists.
            Assert.Contains("\"codigo\":\"-1\"", s.Post("Clientes/GuardarCliente", Cliente(FonoDup, "Segundo 6002")));
            Assert.Equal("Primero 6002", Bd.Valor("SELECT GROUP_CONCAT(nombre) FROM clientes WHERE telefono=@p0", FonoDup));
        }

        [Fact]
        public void Proveedor_se_crea_lista_con_region_y_comuna_busca_edita_y_elimina()
        {
            Bd.Ejecutar("DELETE FROM proveedores WHERE rut=@p0", Rut);
            // Region and commune rows 9601 are recreated so the listing can show their names
            // instead of ids.
            Bd.Ejecutar("DELETE FROM regions WHERE id=9601");
            Bd.Ejecutar("DELETE FROM communes WHERE id=9601");
            Bd.Ejecutar("INSERT INTO regions (id, nombre) VALUES (9601, 'Region 6001')");
            Bd.Ejecutar("INSERT INTO communes (id, nombre, region_id) VALUES (9601, 'Comuna 6001', 9601)");
            var s = Sesion.Ingresar();

            // The rut is posted with its check digit after a dash; the table keeps the number in
            // rut and the digit in dv, as the query by bare rut shows.
            Assert.Contains("\"codigo\":\"1\"", s.Post("Proveedores/GuardarProveedor", Proveedor(Rut + "-K", "Proveedor 6001")));
            var fila = Bd.Tabla("SELECT dv, nombre, region, comuna, telefonos, condiciondep, condiciondee, contacto1 FROM proveedores WHERE rut=@p0", Rut).Rows;
            // The posted telefono is stored in the telefonos column.
            Assert.Equal("K|Proveedor 6001|9601|9601|221234|1|2|Ana", string.Join("|", fila[0].ItemArray));

            var lista = s.Get("Proveedores/partialListadoProveedores?nombre=Proveedor%206001");
            Assert.Contains("<td>" + Rut + "-K</td><td>Proveedor 6001</td><td>Av. Prov 10</td><td>Region 6001</td><td>Comuna 6001</td>", lista);
            // The partial listing is a fragment, not a full page.
            Assert.DoesNotContain("<html", lista);
            Assert.Contains("<td>Proveedor 6001</td>", s.Get("Proveedores/Ingreso_Proveedores"));
            Assert.Contains("{\"rut\":\"" + Rut + "-K\",\"nombre\":\"Proveedor 6001\"", s.Get("Proveedores/GetProveedores?nombre_proveedor=Proveedor%206001"));

            Assert.Contains("\"codigo\":\"1\"", s.Post("Proveedores/EditarProveedor", Proveedor(Rut + "-K", "Proveedor Editado 6001")));
            Assert.Equal("Proveedor Editado 6001", Bd.Valor("SELECT nombre FROM proveedores WHERE rut=@p0", Rut));

            // Provider deletion answers with cod_error, not codigo.
            Assert.Contains("\"cod_error\":1", s.Post("Proveedores/EliminarProveedor", "rut", Rut + "-K"));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM proveedores WHERE rut=@p0", Rut));
            Assert.DoesNotContain("Proveedor Editado 6001", s.Get("Proveedores/partialListadoProveedores?nombre="));
        }

        [Fact]
        public void Rut_de_proveedor_repetido_responde_dos_y_uno_nuevo_uno()
        {
            Bd.Ejecutar("DELETE FROM proveedores WHERE rut=@p0", RutDup);
            var s = Sesion.Ingresar();
            // rut_repetido_proveedor answers "1" while the rut is unused and "2" once a provider
            // with it exists.
            Assert.Equal("1", s.Post("Proveedores/rut_repetido_proveedor", "rut", RutDup + "-5"));
            Assert.Contains("\"codigo\":\"1\"", s.Post("Proveedores/GuardarProveedor", Proveedor(RutDup + "-5", "Proveedor 6002")));
            Assert.Equal("2", s.Post("Proveedores/rut_repetido_proveedor", "rut", RutDup + "-5"));
        }

        [Fact]
        public void Proveedor_sin_sesion_no_se_crea_edita_ni_elimina()
        {
            Bd.Ejecutar("DELETE FROM proveedores WHERE rut IN (76006003, 76006004)");
            Bd.Ejecutar("INSERT proveedores SET rut=76006003, dv='5', nombre='Proveedor 6003'");
            var s = new Sesion();
            Assert.Contains("\"codigo\":\"-1\"", s.Post("Proveedores/GuardarProveedor", Proveedor("76006004-5", "Proveedor 6004")));
            Assert.Contains("\"codigo\":\"-1\"", s.Post("Proveedores/EditarProveedor", Proveedor("76006003-5", "Proveedor Cambiado")));
            Assert.Contains("\"cod_error\":-1", s.Post("Proveedores/EliminarProveedor", "rut", "76006003-5"));
            // Only the row inserted before the calls remains, under its original name, so none of
            // the three anonymous calls wrote anything.
            Assert.Equal("76006003 Proveedor 6003", Bd.Valor("SELECT GROUP_CONCAT(CONCAT(rut, ' ', nombre)) FROM proveedores WHERE rut IN (76006003, 76006004)"));
        }

        [Fact]
        public void Sin_sesion_las_paginas_responden_menos_uno_por_get()
        {
            var s = new Sesion();
            // Without a login each page answers -1, but in a different shape per controller:
            // codigo JSON, cod_error JSON, or a bare -1.
            Assert.Contains("\"codigo\":-1", s.Get("Clientes/Ingreso_Clientes"));
            Assert.Contains("\"cod_error\":-1", s.Get("Proveedores/Ingreso_Proveedores"));
            Assert.Equal("-1", s.Get("Proveedores/partialListadoProveedores?nombre="));
        }
    }
}
