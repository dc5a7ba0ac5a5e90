/*
 * Integration tests for the Procedimientos screens, which store uploaded files in the
 * procedimientos table and serve them back. Subir posts a PDF and a JPEG in one multipart form and
 * returns their referencias as pdf then jpg. Cargar asks IntermedioGetArchivo to load one
 * referencia into the session and returns the URL that then streams it. The file bytes hold every
 * byte value, so the tests can check exact equality of the bytes read back from the database and
 * from downloads to detect any change.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    public class ProcedimientosTests
    {
        // Every byte value, so that a file that comes back altered (text re-encoding, truncation) shows.
        static readonly byte[] Binario = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
        /// <summary>
        /// The bytes start with a PDF header and end with the EOF marker, with all 256 values in
        /// between.
        /// </summary>
        static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%").Concat(Binario).Concat(Encoding.ASCII.GetBytes("\n%%EOF\n")).ToArray();
        /// <summary>
        /// The same 256 bytes sit between the JPEG start and end markers.
        /// </summary>
        static readonly byte[] Jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }.Concat(Binario).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();

        // Uploads a PDF and a JPEG in one post, as the list page's form does; answers the referencias (pdf, jpg).
        static string[] Subir(Sesion s, string nombre)
        {
            // Removes rows left by earlier runs under this name, so the count check below sees
            // only this upload.
            Bd.Ejecutar("DELETE FROM procedimientos WHERE nombre=@p0", (object)nombre);
            var cuerpo = new MultipartFormDataContent();
            cuerpo.Add(new StringContent("Calidad"), "seccion");
            cuerpo.Add(new StringContent(nombre), "nombre");
            foreach (var archivo in new[] { Tuple.Create("manual.pdf", Pdf, "application/pdf"), Tuple.Create("foto.jpg", Jpeg, "image/jpeg") })
            {
                var parte = new ByteArrayContent(archivo.Item2);
                parte.Headers.ContentType = new MediaTypeHeaderValue(archivo.Item3);
                // Both files go under the same archivos field name, as the form sends them.
                cuerpo.Add(parte, "archivos", archivo.Item1);
            }
            var r = s.Pedir(HttpMethod.Post, "Procedimientos/Guardar_Procedimientos", cuerpo).Content.ReadAsStringAsync().Result;
            Assert.Equal("{\"tipo\":\"1\"}", r);
            var filas = Bd.Tabla("SELECT referencia, nombrearchivo FROM procedimientos WHERE nombre=@p0 ORDER BY nombrearchivo", (object)nombre);
            Assert.Equal(2, filas.Rows.Count);
            // Sorting by nombrearchivo puts foto.jpg in Rows[0] and manual.pdf in Rows[1].
            // Swapping them returns the pdf referencia first and the jpg second.
            return new[] { filas.Rows[1][0].ToString(), filas.Rows[0][0].ToString() };
        }

        // IntermedioGetArchivo loads the file into the session and answers the URL that sends it.
        static string Cargar(Sesion s, string referencia)
        {
            var r = s.Get("Procedimientos/IntermedioGetArchivo?referencia=" + referencia);
            Assert.Contains("\"tipo\":1", r);
            return Regex.Unescape(Regex.Match(r, "\"urlstream\":\"(.*?)\"").Groups[1].Value);
        }

        [Fact]
        public void Subir_dos_archivos_en_un_envio_los_guarda_y_el_listado_los_muestra()
        {
            var s = Sesion.Ingresar();
            var refs = Subir(s, "Proc subir");
            // Ordering by formato puts .jpg before .pdf. Take(3) below leaves out the binary
            // contenido column.
            var filas = Bd.Tabla("SELECT seccion, nombrearchivo, formato, contenido FROM procedimientos WHERE referencia=@p0 OR referencia=@p1 ORDER BY formato", (object)refs[0], refs[1]);
            Assert.Equal("Calidad|foto.jpg|.jpg", string.Join("|", filas.Rows[0].ItemArray.Take(3)));
            Assert.Equal("Calidad|manual.pdf|.pdf", string.Join("|", filas.Rows[1].ItemArray.Take(3)));
            // The stored content must equal the upload byte for byte.
            Assert.Equal(Jpeg, (byte[])filas.Rows[0]["contenido"]);
            Assert.Equal(Pdf, (byte[])filas.Rows[1]["contenido"]);

            var lista = s.Get("Procedimientos/partialListadoProcedimientos");
            foreach (var r in refs)
                Assert.Contains("<td>" + r + "</td><td>Calidad</td><td>Proc subir</td>", lista);
            Assert.Contains("enctype=\"multipart/form-data\"", lista);
            Assert.Contains("href=\"/Home/Logout\"", lista);
        }

        [Fact]
        public void Modificar_cambia_el_campo_pedido_de_esa_fila()
        {
            var s = Sesion.Ingresar();
            var refs = Subir(s, "Proc modificar");
            // Clears earlier rows with the new name so they do not show up in the listing of this
            // run.
            Bd.Ejecutar("DELETE FROM procedimientos WHERE nombre='Proc renombrado'");
            // campo names the column to change. Only the row with this referencia changes, while
            // its sibling keeps its old name.
            Assert.Equal("{\"tipo\":\"1\"}", s.Post("Procedimientos/ActualizaProcedimiento", "referencia", refs[0], "valor", "Proc renombrado", "campo", "nombre"));
            Assert.Equal("Proc renombrado", Bd.Valor("SELECT nombre FROM procedimientos WHERE referencia=@p0", refs[0]));
            Assert.Equal("Proc modificar", Bd.Valor("SELECT nombre FROM procedimientos WHERE referencia=@p0", refs[1]));
            Assert.Contains("<td>" + refs[0] + "</td><td>Calidad</td><td>Proc renombrado</td>", s.Get("Procedimientos/partialListadoProcedimientos"));
        }

        [Fact]
        public void Modificar_un_campo_que_no_existe_responde_el_error_y_no_cambia_nada()
        {
            var s = Sesion.Ingresar();
            var refs = Subir(s, "Proc campo malo");
            var r = s.Post("Procedimientos/ActualizaProcedimiento", "referencia", refs[0], "valor", "x", "campo", "no_existe");
            // An unknown column answers tipo -1 with a message naming the field, and the row keeps
            // its name.
            Assert.Contains("\"tipo\":\"-1\"", r);
            Assert.Contains("no_existe", r);
            Assert.Equal("Proc campo malo", Bd.Valor("SELECT nombre FROM procedimientos WHERE referencia=@p0", refs[0]));
        }

        [Fact]
        public void Abrir_un_pdf_lo_envia_como_pdf_con_sus_bytes()
        {
            var s = Sesion.Ingresar();
            var refs = Subir(s, "Proc abrir");
            var url = Cargar(s, refs[0]);
            // The stream URL carries the stored formato and file name.
            Assert.Equal("/Procedimientos/GetArchivo?formato=.pdf&nombre=manual.pdf", url);
            var r = s.Pedir(HttpMethod.Get, url);
            // A .pdf is sent as application/pdf with the exact uploaded bytes.
            Assert.Equal("application/pdf", r.Content.Headers.ContentType.MediaType);
            Assert.Equal(Pdf, r.Content.ReadAsByteArrayAsync().Result);

            // Loading the jpg referencia replaces the session file, and the same route then serves
            // image/jpeg.
            r = s.Pedir(HttpMethod.Get, Cargar(s, refs[1]));
            Assert.Equal("image/jpeg", r.Content.Headers.ContentType.MediaType);
            Assert.Equal(Jpeg, r.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void Un_archivo_de_otro_formato_se_descarga_con_su_nombre()
        {
            var s = Sesion.Ingresar();
            Bd.Ejecutar("DELETE FROM procedimientos WHERE nombre='Proc planilla'");
            var cuerpo = new MultipartFormDataContent();
            cuerpo.Add(new StringContent("Calidad"), "seccion");
            cuerpo.Add(new StringContent("Proc planilla"), "nombre");
            // Sent with no content type. Only the .xlsx file name comes with the bytes.
            cuerpo.Add(new ByteArrayContent(Binario), "archivos", "datos.xlsx");
            Assert.Equal("{\"tipo\":\"1\"}", s.Pedir(HttpMethod.Post, "Procedimientos/Guardar_Procedimientos", cuerpo).Content.ReadAsStringAsync().Result);
            var r = s.Pedir(HttpMethod.Get, Cargar(s, Bd.Valor("SELECT referencia FROM procedimientos WHERE nombre='Proc planilla'")));
            // A format that is neither pdf nor jpg comes back as a download with the stored file
            // name in Content-Disposition.
            Assert.Equal("datos.xlsx", r.Content.Headers.ContentDisposition.FileName.Trim('"'));
            Assert.Equal(Binario, r.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void Foto_y_video_muestran_el_archivo_cargado()
        {
            var s = Sesion.Ingresar();
            var refs = Subir(s, "Proc foto");
            // Loads the jpg into the session. Both GetFoto and VideoStream below serve that loaded
            // file.
            Cargar(s, refs[1]);
            Assert.Contains("src=\"/Procedimientos/GetFoto\"", s.Get("Procedimientos/VistaFoto"));
            var foto = s.Pedir(HttpMethod.Get, "Procedimientos/GetFoto");
            Assert.Equal("foto.jpg", foto.Content.Headers.ContentDisposition.FileName.Trim('"'));
            Assert.Equal(Jpeg, foto.Content.ReadAsByteArrayAsync().Result);

            Assert.Contains("src=\"/Procedimientos/VideoStream\"", s.Get("Procedimientos/VistaVideo"));
            Assert.Equal(Jpeg, s.Bytes("Procedimientos/VideoStream"));
        }

        [Fact]
        public void Eliminar_borra_solo_esa_fila()
        {
            var s = Sesion.Ingresar();
            var refs = Subir(s, "Proc eliminar");
            // Deletes by referencia, so only the pdf row goes. The jpg row uploaded with it stays,
            // both in the table and in the listing.
            Assert.Equal("{\"tipo\":\"1\"}", s.Post("Procedimientos/EliminarProcedimientos", "referencia", refs[0]));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM procedimientos WHERE referencia=@p0", refs[0]));
            Assert.Equal("1", Bd.Valor("SELECT COUNT(*) FROM procedimientos WHERE referencia=@p0", refs[1]));
            var lista = s.Get("Procedimientos/partialListadoProcedimientos");
            Assert.DoesNotContain("<td>" + refs[0] + "</td>", lista);
            Assert.Contains("<td>" + refs[1] + "</td>", lista);
        }
    }
}
