/*
 * Pins StrExtract on three inputs: a field between equal delimiters, an end that must be found
 * after the start, and a missing start giving an empty string.
 */
using NormeRia.Clases;
using Xunit;

namespace NormeRia.Tests
{
    public class FuncionesTests
    {
        [Fact]
        public void StrExtract_busca_el_fin_despues_del_inicio()
        {
            var f = new Funciones();
            Assert.Equal("dos", f.StrExtract("uno|dos|tres", "|", "|", 0, 1));
            Assert.Equal("[b]", f.StrExtract("a] [b]", "[", "]", 1, 1));
            Assert.Equal("", f.StrExtract("sin inicio", "[", "]", 0, 1));
        }
    }
}
