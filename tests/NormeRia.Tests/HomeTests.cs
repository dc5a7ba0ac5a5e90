/*
 * Drives the Home controller through Sesion objects, each keeping its own login across calls. The
 * tests cover a good login, a wrong key, a refused chofer user, logout and the pages that open
 * without logging in. ValidaSesion/esActiva is the probe after each step: "1" while a session is
 * live, "-1" once there is none.
 */
using System.Net.Http;
using Xunit;

namespace NormeRia.Tests
{
    public class HomeTests
    {
        [Fact]
        public void Ingreso_correcto_muestra_el_menu_de_sus_opciones()
        {
            var s = Sesion.Ingresar();
            var menu = s.Get("Home/Index");
            Assert.Contains("href=\"/Usuarios/administrador_de_usuarios\"", menu);
            Assert.Equal("1", s.Post("ValidaSesion/esActiva"));
        }

        [Fact]
        public void Clave_incorrecta_vuelve_al_ingreso_con_el_mensaje()
        {
            var s = new Sesion();
            var pagina = s.Post("Home/Validar_Login", "usuario", "admin", "clave", "mala");
            Assert.Contains("es incorrecta", pagina);
            Assert.Equal("-1", s.Post("ValidaSesion/esActiva"));
        }

        [Fact]
        public void Un_chofer_es_rechazado_y_queda_sin_sesion()
        {
            // Deleting first lets the fixture be inserted on every run without leaving two rows
            // for chofer1; chofer set to 1 is what this test expects the login to refuse.
            Bd.Ejecutar("DELETE FROM usuarios WHERE codigo='chofer1'");
            Bd.Ejecutar("INSERT INTO usuarios (codigo, nombre, email, clave, chofer) VALUES ('chofer1', 'Chofer Uno', 'chofer1@normeria.local', 'c1', 1)");
            var s = new Sesion();
            var pagina = s.Post("Home/Validar_Login", "usuario", "chofer1", "clave", "c1");
            Assert.Contains("No esta autorizado para ingresar", pagina);
            // Home/Index falling back to the login form shows that the refusal left no session
            // behind.
            Assert.Contains("name=\"usuario\"", s.Get("Home/Index"));
            Assert.Equal("-1", s.Post("ValidaSesion/esActiva"));

            // the check of the key, called on its own, gives him no session either
            var t = new Sesion();
            // Isvalid answers a bare code instead of a page; the test pins 3 for this user, then
            // checks that the call opened no session.
            Assert.Equal("3", t.Get("Home/Isvalid?usuario=chofer1&passw=c1"));
            Assert.Equal("-1", t.Post("ValidaSesion/esActiva"));
        }

        [Fact]
        public void Salir_termina_la_sesion()
        {
            var s = Sesion.Ingresar();
            // Logout itself answers with the login form, so the page after leaving already shows
            // the key field.
            var pagina = s.Get("Home/Logout");
            Assert.Contains("name=\"clave\"", pagina);
            Assert.Contains("name=\"clave\"", s.Get("Home/Index"));
            Assert.Equal("-1", s.Post("ValidaSesion/esActiva"));
        }

        [Fact]
        public void Las_paginas_informativas_abren()
        {
            var s = new Sesion();
            Assert.Contains("<h1>About</h1>", s.Get("Home/About"));
            Assert.Contains("<h1>Contact</h1>", s.Get("Home/Contact"));
            Assert.Contains("Recuperar", s.Get("Home/RecuperarPassword"));
        }
    }
}
