/*
 * Integration tests that drive the web application through Sesion requests and check the results
 * in the database through Bd, covering user create, edit and delete, option grants, the option
 * set, access refusals and the parameters row. Each test first deletes the user codes it is about
 * to insert with Borrar, so rows left by an earlier run cannot clash with them. Tests that rewrite
 * whole shared tables (opciones, parametros) take a snapshot first and restore it in a finally
 * block. A successful change answers with an empty JSON string, written as "\"\"", and a refused
 * one answers "-1".
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    public class UsuariosTests
    {
        /// <summary>
        /// Each code's permisos rows are deleted before its usuarios row, so no grant is left for a
        /// user that no longer exists. Codes with no rows are simply skipped by the DELETEs.
        /// </summary>
        static void Borrar(params string[] codigos)
        {
            foreach (var c in codigos)
            {
                Bd.Ejecutar("DELETE FROM permisos WHERE usuario=@p0", (object)c);
                Bd.Ejecutar("DELETE FROM usuarios WHERE codigo=@p0", (object)c);
            }
        }

        // The menu links of Home/Index for a user who logs in.
        static List<string> Menu(string usuario, string clave)
        {
            var menu = Sesion.Ingresar(usuario, clave).Get("Home/Index");
            // Each list link's href is kept without its leading slash. For example, <li><a
            // href="/Usuarios/administrador_de_usuarios"> yields
            // "Usuarios/administrador_de_usuarios". A user with no grants gets an empty list.
            return Regex.Matches(menu, "<li><a href=\"/([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void Crear_editar_y_eliminar_un_usuario_que_luego_ingresa()
        {
            Borrar("u4usr");
            var s = Sesion.Ingresar();
            Assert.Equal("\"\"", s.Post("Usuarios/CrearUsuario", "codigo", "u4usr", "nombre", "Usuario Cuatro", "clave", "c4", "correo", "u4@normeria.local",
                "password", "pw4", "smtp", "smtp.normeria.local", "puerto", "587", "vendedor", "7"));
            // referencia is read in the same row but left out of the joined check below by
            // Take(6), because it is generated by the database and is only needed as the key for
            // editing.
            var fila = Bd.Tabla("SELECT nombre, clave, email, password, smtp, vendedor, referencia FROM usuarios WHERE codigo='u4usr'").Rows[0];
            Assert.Equal("Usuario Cuatro|c4|u4@normeria.local|pw4|smtp.normeria.local|7", string.Join("|", fila.ItemArray.Take(6)));
            var referencia = fila["referencia"].ToString();
            Assert.Contains("<td>u4usr</td><td>Usuario Cuatro</td>", s.Get("Usuarios/administrador_de_usuarios"));
            // The "<h1>Men" heading of Home/Index shows that the new code and password now log in.
            Assert.Contains("<h1>Men", Sesion.Ingresar("u4usr", "c4").Get("Home/Index"));

            Assert.Equal("\"\"", s.Post("Usuarios/EditarUsuario", "referencia", referencia, "codigo", "u4usr", "nombre", "Usuario Editado", "clave", "c5",
                "correo", "u5@normeria.local", "password", "pw5", "smtp", "mail.normeria.local", "puerto", "25", "vendedor", "8"));
            Assert.Equal("Usuario Editado|c5|u5@normeria.local|mail.normeria.local|25|8", string.Join("|",
                Bd.Tabla("SELECT nombre, clave, email, smtp, puerto, vendedor FROM usuarios WHERE referencia=@p0", (object)referencia).Rows[0].ItemArray));
            // After the edit the old password c4 must fail, so the response is the login form
            // again with its clave field.
            Assert.Contains("name=\"clave\"", new Sesion().Post("Home/Validar_Login", "usuario", "u4usr", "clave", "c4"));
            Assert.Contains("<h1>Men", Sesion.Ingresar("u4usr", "c5").Get("Home/Index"));

            // Usuarios/EliminarUsuario deletes by codigo, whereas Home/EliminarUsuario further
            // down deletes by referencia.
            Assert.Equal("\"\"", s.Post("Usuarios/EliminarUsuario", "codigo", "u4usr"));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM usuarios WHERE codigo='u4usr'"));
            Assert.DoesNotContain("<td>u4usr</td>", s.Get("Usuarios/partialListadoUsuarios"));
        }

        [Fact]
        public void El_codigo_repetido_se_avisa()
        {
            var s = Sesion.Ingresar();
            // This relies on an admin user existing. The answer is "2" for a code that is taken
            // and "1" for a free one.
            Assert.Equal("2", s.Post("Usuarios/codigousuario_repetido_acceso", "codigo", "admin"));
            Assert.Equal("1", s.Post("Usuarios/codigousuario_repetido_acceso", "codigo", "u4nadie"));
        }

        [Fact]
        public void Las_opciones_otorgadas_son_exactamente_el_menu_del_usuario()
        {
            // u4ac is a prefix of u4acc, so the test shows that grants are matched on the whole
            // user code.
            Borrar("u4acc", "u4ac");
            Bd.Ejecutar("INSERT INTO usuarios (codigo, nombre, clave, email) VALUES ('u4acc', 'Accesos', 'ca', 'u4acc@normeria.local')");
            Bd.Ejecutar("INSERT INTO usuarios (codigo, nombre, clave, email) VALUES ('u4ac', 'Parte del codigo', 'cb', 'u4ac@normeria.local')");
            var s = Sesion.Ingresar();
            var opciones = new[] { "Usuarios/administrador_de_usuarios", "Parametros/MantenedorParametros" };
            // GetOpciones lists the options not yet granted to the user, so both must appear
            // before any grant and neither after.
            foreach (var o in opciones)
                Assert.Contains("\"" + o + "\"", s.Get("Usuarios/GetOpciones?usuario=u4acc"));
            // Each option is posted twice, yet only two permisos rows may result, so a repeated
            // grant must not add a row.
            foreach (var o in opciones.Concat(opciones))
                Assert.Equal("\"\"", s.Post("Usuarios/AgregarOpcion", "usuario", "u4acc", "opcion", o));
            Assert.Equal("2", Bd.Valor("SELECT COUNT(*) FROM permisos WHERE usuario='u4acc' AND acceso=1"));
            var faltan = s.Get("Usuarios/GetOpciones?usuario=u4acc");
            foreach (var o in opciones)
                Assert.DoesNotContain("\"" + o + "\"", faltan);

            // Both sides are sorted so that the menu is compared to the granted set regardless of
            // link order.
            Assert.Equal(opciones.OrderBy(o => o), Menu("u4acc", "ca").OrderBy(o => o));
            var propio = Sesion.Ingresar("u4acc", "ca").Post("Usuarios/Validar_Acceso");
            // Validar_Acceso for the user's own session answers code 1 with one "nombre" entry per
            // granted option, here 2.
            Assert.Contains("\"code\":1", propio);
            Assert.Equal(2, Regex.Matches(propio, "\"nombre\"").Count);
            // u4ac, whose code lies inside u4acc's, has none of them
            Assert.Empty(Menu("u4ac", "cb"));
            Assert.Equal(0, Regex.Matches(Sesion.Ingresar("u4ac", "cb").Post("Usuarios/Validar_Acceso"), "\"nombre\"").Count);

            // The permisos referencia is the key that EliminarOpcion takes, and the partial lists
            // it next to the option name.
            var referencia = Bd.Valor("SELECT referencia FROM permisos WHERE usuario='u4acc' AND opcion=@p0", opciones[0]);
            Assert.Contains("<td>" + opciones[0] + "</td><td>" + referencia + "</td>", s.Get("Usuarios/partialAccesosUsuarios?usuario=u4acc"));
            Assert.Equal("\"\"", s.Post("Usuarios/EliminarOpcion", "referencia", referencia));
            Assert.Equal(new[] { opciones[1] }, Menu("u4acc", "ca"));
            Borrar("u4acc", "u4ac");
        }

        [Fact]
        public void Actualizar_opciones_reemplaza_el_conjunto_y_un_error_lo_deja_intacto()
        {
            var s = Sesion.Ingresar();
            // The current option names are kept so the finally block can restore exactly this set.
            var antes = Bd.Tabla("SELECT nombre FROM opciones ORDER BY nombre").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            try
            {
                var nuevas = antes.Concat(new[] { "Prueba/u4opcion" }).ToList();
                // Actualizar_Opciones replaces the whole set. The table afterwards must hold the
                // old names plus Prueba/u4opcion, no more and no fewer.
                Assert.Contains("\"code\":1", s.Post("Usuarios/Actualizar_Opciones", Campos(nuevas)));
                Assert.Equal(nuevas.OrderBy(o => o), Bd.Tabla("SELECT nombre FROM opciones").Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(o => o));
                // With an empty usuario, GetOpciones still lists the newly added option.
                Assert.Contains("\"Prueba/u4opcion\"", s.Get("Usuarios/GetOpciones?usuario="));

                // a name twice fails on the key: the transaction rolls back and the set stays as it was
                Assert.Contains("\"code\":-2", s.Post("Usuarios/Actualizar_Opciones", Campos(new List<string> { "Prueba/x", "Prueba/x" })));
                Assert.Equal(nuevas.Count.ToString(), Bd.Valor("SELECT COUNT(*) FROM opciones"));
            }
            finally
            {
                // This runs even if an assertion above fails, so the shared opciones table is put
                // back for the other tests.
                Assert.Contains("\"code\":1", s.Post("Usuarios/Actualizar_Opciones", Campos(antes)));
            }
            Assert.Equal(antes.Count.ToString(), Bd.Valor("SELECT COUNT(*) FROM opciones"));
        }

        static string[] Campos(List<string> nombres)
        {
            // Each name becomes a field pair indexed by its position, as a list form would send
            // it. For example, ["a", "b"] becomes "opciones[0].nombre", "a", "opciones[1].nombre",
            // "b".
            return nombres.SelectMany((n, i) => new[] { "opciones[" + i + "].nombre", n }).ToArray();
        }

        [Fact]
        public void Home_ingresa_edita_y_elimina_usuarios_en_smtp_y_puerto()
        {
            Borrar("u4home");
            var s = Sesion.Ingresar();
            // Home/IngresarUsuario takes its own field names: passw is stored as clave, and the
            // UsuarioEmail* fields are stored as password, smtp and puerto.
            Assert.Equal("\"\"", s.Post("Home/IngresarUsuario", "codigo", "u4home", "nombre", "Desde Home", "email", "u4home@normeria.local", "passw", "ch",
                "UsuarioEmailPassword", "pwh", "UsuarioEmailSmtp", "smtp.home.local", "UsuarioEmailPuerto", "465"));
            // In MySQL, opciones = DEFAULT(opciones) yields 1 when the column still holds its
            // default. The trailing 1 expected below therefore means a user created from Home gets
            // the default opciones value.
            var fila = Bd.Tabla("SELECT nombre, clave, password, smtp, puerto, opciones = DEFAULT(opciones), referencia FROM usuarios WHERE codigo='u4home'").Rows[0];
            Assert.Equal("Desde Home|ch|pwh|smtp.home.local|465|1", string.Join("|", fila.ItemArray.Take(6)));
            var referencia = fila["referencia"].ToString();
            Assert.Contains("<td>u4home</td><td>Desde Home</td>", s.Get("Usuarios/partialListadoUsuarios"));
            Assert.Contains("<h1>Men", Sesion.Ingresar("u4home", "ch").Get("Home/Index"));

            Assert.Equal("\"\"", s.Post("Home/EditarUsuario", "referencia", referencia, "codigo", "u4home", "nombre", "Home Editado", "email", "h2@normeria.local",
                "clave", "ch2", "UsuarioEmailPassword", "pw2", "UsuarioEmailSmtp", "smtp2.home.local", "UsuarioEmailPuerto", "2525", "acceso", "3"));
            Assert.Equal("Home Editado|ch2|smtp2.home.local|2525|3", string.Join("|",
                Bd.Tabla("SELECT nombre, clave, smtp, puerto, opciones FROM usuarios WHERE referencia=@p0", (object)referencia).Rows[0].ItemArray));

            // This edit sends no UsuarioEmail* fields. The check below expects password and smtp
            // to come back empty, since either an empty string or NULL joins as nothing.
            Assert.Equal("\"\"", s.Post("Home/EditarUsuario", "referencia", referencia, "codigo", "u4home", "nombre", "Sin Correo", "email", "h2@normeria.local",
                "clave", "ch2", "acceso", "3"));
            Assert.Equal("Sin Correo||", string.Join("|", Bd.Tabla("SELECT nombre, password, smtp FROM usuarios WHERE referencia=@p0", (object)referencia).Rows[0].ItemArray));

            Assert.Equal("\"\"", s.Post("Home/EliminarUsuario", "referencia", referencia));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM usuarios WHERE codigo='u4home'"));
        }

        [Fact]
        public void Sin_la_opcion_de_usuarios_no_se_cambian_usuarios_ni_opciones()
        {
            Borrar("u4sin", "u4otro", "u4nuevo");
            Bd.Ejecutar("INSERT INTO usuarios (codigo, nombre, clave, email) VALUES ('u4sin', 'Sin Opcion', 'cs', 'u4sin@normeria.local'), ('u4otro', 'Otro', 'co', 'u4otro@normeria.local')");
            var otro = Bd.Valor("SELECT referencia FROM usuarios WHERE codigo='u4otro'");
            // u4sin has no permisos rows, so it lacks the users option.
            var s = Sesion.Ingresar("u4sin", "cs");
            // Every change endpoint must refuse with "-1", including a grant of the users option
            // to u4sin itself.
            Assert.Equal("-1", s.Post("Home/IngresarUsuario", "codigo", "u4nuevo", "nombre", "x", "email", "x", "passw", "x", "UsuarioEmailPassword", "x", "UsuarioEmailSmtp", "x", "UsuarioEmailPuerto", "1"));
            Assert.Equal("-1", s.Post("Home/EditarUsuario", "referencia", otro, "codigo", "u4otro", "nombre", "Cambiado", "email", "x", "clave", "x", "UsuarioEmailPassword", "x", "UsuarioEmailSmtp", "x", "UsuarioEmailPuerto", "1", "acceso", "1"));
            Assert.Equal("-1", s.Post("Usuarios/CrearUsuario", "codigo", "u4nuevo", "nombre", "x", "clave", "x", "correo", "x", "password", "x", "smtp", "x", "puerto", "1", "vendedor", "1"));
            Assert.Equal("-1", s.Post("Usuarios/AgregarOpcion", "usuario", "u4sin", "opcion", "Usuarios/administrador_de_usuarios"));
            Assert.Equal("-1", s.Post("Home/EliminarUsuario", "referencia", otro));
            Assert.Equal("-1", s.Post("Usuarios/EliminarUsuario", "codigo", "u4otro"));
            // A single row shows both facts: u4otro keeps its name, and the subquery finds no
            // u4nuevo.
            Assert.Equal("Otro|0", string.Join("|", Bd.Tabla("SELECT nombre, (SELECT COUNT(*) FROM usuarios WHERE codigo='u4nuevo') FROM usuarios WHERE codigo='u4otro'").Rows[0].ItemArray));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM permisos WHERE usuario='u4sin'"));
            Borrar("u4sin", "u4otro");
        }

        [Fact]
        public void Sin_sesion_no_se_guarda_ni_se_muestra()
        {
            Borrar("u4anon");
            // This session never logs in. Both the create endpoints and the page GETs must answer
            // "-1" instead of saving or rendering HTML.
            var s = new Sesion();
            Assert.Equal("-1", s.Post("Usuarios/CrearUsuario", "codigo", "u4anon", "nombre", "x", "clave", "x", "correo", "x", "password", "x", "smtp", "x", "puerto", "1", "vendedor", "1"));
            Assert.Equal("-1", s.Post("Home/IngresarUsuario", "codigo", "u4anon", "nombre", "x", "email", "x", "passw", "x", "UsuarioEmailPassword", "x", "UsuarioEmailSmtp", "x", "UsuarioEmailPuerto", "1"));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM usuarios WHERE codigo='u4anon'"));
            Assert.Equal("-1", s.Get("Usuarios/administrador_de_usuarios"));
            Assert.Equal("-1", s.Get("Usuarios/partialAccesosUsuarios?usuario=admin"));
        }

        [Fact]
        public void Guardar_parametros_dos_veces_actualiza_la_fila_creada()
        {
            // The whole table, with every column, is kept so the finally block can reinsert it as
            // it was.
            var antes = Bd.Tabla("SELECT * FROM parametros");
            var s = Sesion.Ingresar();
            var nombres = new[] { "iva", "tramo1", "tramo2", "topedescuento", "valort1", "valort2", "email", "password", "smtp", "puerto", "emailrespuesta",
                "compraminima", "tituloNotificacion", "colorNotificacion", "diasmorosos1", "diasmorosos2", "diasmorosos3", "bandainfo", "pesotope" };
            try
            {
                // Emptying the table forces the first save to create the row, so the second save
                // shows what happens to a row that already exists.
                Bd.Ejecutar("DELETE FROM parametros");
                // Decimals are written with a comma, as the page shows them, for example "1,5" for
                // tramo1 and "2,5" for pesotope.
                var primero = new[] { "19", "1,5", "2", "10", "100", "200", "oc@normeria.local", "clave1", "smtp1.local", "25", "resp@normeria.local",
                    "5000", "Aviso", "rojo", "30", "60", "90", "banda", "2,5" };
                Assert.Equal("\"\"", s.Post("Parametros/GuardarParametros", nombres.SelectMany((n, i) => new[] { n, primero[i] }).ToArray()));
                Assert.Equal("banda", Bd.Valor("SELECT bandainfo FROM parametros"));
                // the page's own form sent back with other fields changed: its decimals go back as the page shows them (es-CL)
                var formulario = Regex.Matches(s.Get("Parametros/MantenedorParametros"), "<input name=\"(\\w+)\" value=\"([^\"]*)\"")
                    .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
                Assert.Equal("1,5|2,5", formulario["tramo1"] + "|" + formulario["pesotope"]);
                var cambios = new Dictionary<string, string> { { "iva", "21" }, { "email", "oc2@normeria.local" }, { "password", "clave2" }, { "smtp", "smtp2.local" },
                    { "puerto", "587" }, { "emailrespuesta", "resp2@normeria.local" }, { "tituloNotificacion", "Nota" }, { "diasmorosos1", "31" }, { "diasmorosos3", "91" }, { "bandainfo", "banda2" } };
                // Each field takes the changed value if there is one, else the value read back
                // from the page's form.
                Assert.Equal("\"\"", s.Post("Parametros/GuardarParametros", nombres.SelectMany(n => new[] { n, cambios.ContainsKey(n) ? cambios[n] : formulario[n] }).ToArray()));
                // CONCAT renders the stored decimals as text. The expected "1.5;2.5" shows that
                // "1,5" was read as one and a half, not fifteen.
                var filas = Bd.Tabla("SELECT iva, email, password, smtp, puerto, diasmorosos1, diasmorosos3, bandainfo, tituloNotificacion, CONCAT(tramo1, ';', pesotope) FROM parametros");
                // A single row means the second save updated the row the first save created,
                // rather than adding another.
                Assert.Equal(1, filas.Rows.Count);
                Assert.Equal("21|oc2@normeria.local|clave2|smtp2.local|587|31|91|banda2|Nota|1.5;2.5", string.Join("|", filas.Rows[0].ItemArray));
                var pagina = s.Get("Parametros/MantenedorParametros");
                foreach (var v in new[] { "oc2@normeria.local", "smtp2.local", "587", "resp2@normeria.local", "91", "banda2" })
                    Assert.Contains("<td>" + v + "</td>", pagina);
            }
            finally
            {
                Bd.Ejecutar("DELETE FROM parametros");
                // Parameters are positional: for columns a, b and c the statement is INSERT INTO
                // parametros (a,b,c) VALUES (@p0,@p1,@p2), with the row's ItemArray supplying the
                // values in the same order.
                var columnas = antes.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                foreach (DataRow r in antes.Rows)
                    Bd.Ejecutar("INSERT INTO parametros (" + string.Join(",", columnas) + ") VALUES (" + string.Join(",", columnas.Select((c, i) => "@p" + i)) + ")", r.ItemArray);
            }
        }
    }
}
