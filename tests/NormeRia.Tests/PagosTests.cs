/*
 * Integration tests for the Pagos screens. Each test builds a client and its orders straight in
 * the database, submits the payment form over HTTP through a logged-in session, and then checks
 * the pagos, pagosd, cheques and formapago rows alongside the HTML lists and Excel exports.
 * Cliente has to run before Pagar, because Pagar sends the registro numbers that Cliente returns
 * as both pedido and numerodoc. Comprobante then finds the newest payment of that phone, and later
 * steps such as approval or reports use that number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRia.Tests
{
    // Customer payments (issue 13): each test makes its own client (a phone of its own) and orders.
    public class PagosTests
    {
        /// <summary>
        /// Shared by every test and used only to make phone numbers that are unlikely to repeat
        /// between runs.
        /// </summary>
        static readonly Random Azar = new Random();
        /// <summary>
        /// Worked out once, when the class is first used. Every test then compares stored payment
        /// dates with this same day in yyyy-MM-dd.
        /// </summary>
        static readonly string Hoy = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// The same day written as dd-MM-yyyy, the form the caja report filters take and print in
        /// their title.
        /// </summary>
        static readonly string HoyCl = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// xUnit makes a new instance for each test, so each test runs under its own fresh login.
        /// </summary>
        readonly Sesion s = Sesion.Ingresar();

        // A client and its orders (tipodoc 11, tipomov 'P', numerodoc = registro) with these totals; returns the phone.
        static string Cliente(out int[] pedidos, params int[] totales)
        {
            // Gives 569 followed by eight random digits. The eight digits, found with
            // Substring(3), become the client's rut: 56912345678 gives rut 12345678, which is
            // later sent as 12345678-K.
            string tel = "569" + Azar.Next(10000000, 99999999);
            Bd.Ejecutar("INSERT clientes SET nombre=@p0, telefono=@p1, rut=@p2, dv='K', direccion='Calle Uno 1', comuna='Santiago'", "Cliente " + tel, tel, int.Parse(tel.Substring(3)));
            foreach (int total in totales)
                Bd.Ejecutar("INSERT pedidos SET tipomov='P', tipodoc=11, telefono=@p0, cliente=@p1, total=@p2", tel, "Cliente " + tel, total);
            // Copies each new order's registro into numerodoc. Pagar and the assertions use one
            // number for both fields.
            Bd.Ejecutar("UPDATE pedidos SET numerodoc=registro WHERE telefono=@p0", tel);
            // Ordered by registro, so the tests take p[i] to be the order created with totales[i].
            pedidos = Bd.Tabla("SELECT registro FROM pedidos WHERE telefono=@p0 ORDER BY registro", tel).Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray();
            return tel;
        }

        // The payment form of Pagos/IngresarPagos: the documents with their payments, cash, and a cheque al día if cheque > 0.
        string Pagar(string tel, int[] pedidos, int[] abonos, int efectivo, int cheque, string fechaCheque = null, string banco = "", string plaza = "")
        {
            // Names and values alternate in this list. The total is cash plus cheque, so efectivo
            // 20000 and cheque 30000 post total 50000. Every other payment method is sent as 0.
            var c = new List<string> { "fechapag", Hoy, "telefono", tel, "rutcliente", tel.Substring(3) + "-K", "nombrecliente", "Cliente " + tel,
                "total", (efectivo + cheque).ToString(), "transferencia", "0", "efectivo", efectivo.ToString(), "cheques_dia", cheque.ToString(),
                "cheques_fecha", "0", "tarjetacr", "0", "tarjetadb", "0", "vuelto", "0", "cuentacte", "0", "carrito.index", "", "carritocheques_dia.index", "" };
            // Each order adds its own index entry and its row fields. Row i pays abonos[i] against
            // pedidos[i], which is also sent as the numerodoc.
            for (int i = 0; i < pedidos.Length; i++)
                c.AddRange(new[] { "carrito.index", i.ToString(), "carrito[" + i + "].pedido", pedidos[i].ToString(), "carrito[" + i + "].tipodoc", "11",
                    "carrito[" + i + "].numerodoc", pedidos[i].ToString(), "carrito[" + i + "].abono", abonos[i].ToString() });
            // Only adds a cheque al día row when there is a cheque amount. A null fechaCheque
            // means today. The fixed serie, numero and rut_sin_dv values come back in Job1's
            // cheque assertion.
            if (cheque > 0)
                c.AddRange(new[] { "carritocheques_dia.index", "0", "carritocheques_dia[0].serie", "AB", "carritocheques_dia[0].numero", "778899",
                    "carritocheques_dia[0].ctacte", "123-4", "carritocheques_dia[0].banco", banco, "carritocheques_dia[0].plaza", plaza,
                    "carritocheques_dia[0].fecha", fechaCheque ?? Hoy, "carritocheques_dia[0].valor", cheque.ToString(), "carritocheques_dia[0].codversion", "V1",
                    "carritocheques_dia[0].rut_sin_dv", "7654321", "carritocheques_dia[0].dv", "5", "carritocheques_dia[0].nombre", "Girador Uno",
                    "carritocheques_dia[0].telefonogirado", "56955550000", "carritocheques_dia[0].tipo", "D" });
            // Returns the raw response body. The tests compare it with the JSON value/respuesta
            // answer.
            return s.Post("Pagos/GuardarPago", c.ToArray());
        }

        /// <summary>
        /// Takes the highest numerodoc among the phone's formapago rows as the comprobante of its
        /// latest payment.
        /// </summary>
        static string Comprobante(string tel) { return Bd.Valor("SELECT numerodoc FROM formapago WHERE telefono=@p0 ORDER BY numerodoc DESC", tel); }

        /// <summary>
        /// Inserts a row holding only the alias, then reads back the largest codigo with that
        /// alias. If an alias appears more than once, the newest code is returned.
        /// </summary>
        static string Codigo(string tabla, string alias)
        {
            Bd.Ejecutar("INSERT " + tabla + " (alias) VALUES (@p0)", alias);
            return Bd.Valor("SELECT MAX(codigo) FROM " + tabla + " WHERE alias=@p0", alias);
        }

        [Fact]
        public void Job1_un_pago_de_dos_pedidos_con_efectivo_y_cheque_queda_en_pagos_pagosd_cheques_y_formapago()
        {
            int[] p;
            string tel = Cliente(out p, 30000, 20000);
            // Putting the phone in each alias keeps the bank and plaza names unique, so each can
            // be found in the option lists.
            string alias = "BANCO T" + tel, banco = Codigo("bancos", alias), plaza = Codigo("plazas", "PLAZA T" + tel);
            var pagina = s.Get("Pagos/IngresarPagos");
            Assert.Contains("action=\"/Pagos/GuardarPago\"", pagina);
            // The new bank must already be an option of the payment form, with its codigo as the
            // value.
            Assert.Contains("<option value=\"" + banco + "\">" + alias + "</option>", pagina);
            Assert.Contains("name=\"carritocheques_fecha[1].plaza\"", pagina);
            Assert.Contains(alias, s.Get("Bancos/GetBancos"));
            Assert.Contains("PLAZA T" + tel, s.Get("Plazas/GetPlazas"));
            // The cheque row's plaza selector must preselect the code it is given.
            Assert.Contains("<option value=\"" + plaza + "\" selected=\"selected\">", s.Get("Plazas/Selector_Plazas_CheqDia?fila=0&codigo=" + plaza));
            var pendientes = s.Get("Pagos/partialListadoPagosPendientes?telefono=" + tel + "&pedido=&pendiente=1");
            Assert.Contains("<td>" + p[0] + "</td>", pendientes);
            // Amounts are rendered with a dot as the thousands separator, so 20000 shows as
            // 20.000.
            Assert.Contains("<td>20.000</td>", pendientes);
            Assert.Contains("<td>" + p[1] + "</td>", s.Get("Pagos/partialDeudaPorClientes_Pagar?telefono=" + tel));
            // The cart summary adds the two instalments: 30000 + 20000 is shown as 50.000.
            Assert.Contains("<th>50.000</th>", s.Get("Pagos/partialListadoCarritoRecuperacion?carrito[0].pedido=" + p[0] + "&carrito[0].abono=30000&carrito[1].pedido=" + p[1] + "&carrito[1].abono=20000"));
            Assert.Contains("<td>778899</td>", s.Get("Pagos/partialDetalleChequesDia?carritocheques_dia[0].numero=778899"));

            // Cash 20000 plus cheque 30000 covers both instalments of 30000 and 20000 exactly. A
            // successful save answers value 1 with an empty respuesta.
            Assert.Equal("{\"value\":1,\"respuesta\":\"\"}", Pagar(tel, p, new[] { 30000, 20000 }, 20000, 30000, null, banco, plaza));

            string comp = Comprobante(tel);
            var pago = Bd.Tabla("SELECT local, total, vb, fecha FROM pagos WHERE comprobante=@p0 AND local=2", comp).Rows[0];
            Assert.Equal(50000.0, Convert.ToDouble(pago["total"]));
            // A payment that has just been saved is not yet approved, so vb is 0 until Job2's
            // approval sets it to 1.
            Assert.Equal("0", pago["vb"].ToString());
            Assert.Equal(Hoy, Convert.ToDateTime(pago["fecha"]).ToString("yyyy-MM-dd"));
            // One pagosd detail row per document, keyed by the comprobante and the client's rut
            // digits. Ordered by numerodoc, they read 30000 then 20000.
            Assert.Equal("30000,20000", string.Join(",", Bd.Tabla("SELECT valor FROM pagosd WHERE registro=@p0 AND rut=@p1 AND tipodoc=11 ORDER BY numerodoc", comp, tel.Substring(3)).Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString())));
            var cheque = Bd.Tabla("SELECT banco, plaza, valor, numero, dv, rutgirador FROM cheques WHERE registro=@p0 AND numerodoc=@p0 AND local=2", comp);
            Assert.Equal(1, cheque.Rows.Count);
            // Exactly one cheque row, with the chosen bank and plaza codes, the 30000 value and
            // the numero and girador rut sent by Pagar.
            Assert.Equal(banco + "|" + plaza + "|30000|778899|K|7654321", string.Join("|", cheque.Rows[0].ItemArray));
            var forma = Bd.Tabla("SELECT efectivo, chequedia, chequefecha, total, cliente FROM formapago WHERE numerodoc=@p0 AND local=2", comp).Rows[0];
            // formapago splits the 50000 total into 20000 cash and 30000 cheque al día, with
            // nothing in chequefecha.
            Assert.Equal("20000|30000|0|50000|Cliente " + tel, string.Join("|", forma.ItemArray));

            // p[0] was paid in full (30000 of 30000), so it drops off the pending list.
            Assert.DoesNotContain("<td>" + p[0] + "</td>", s.Get("Pagos/partialListadoPagosPendientes?telefono=" + tel + "&pedido=&pendiente=1"));
            Assert.Contains("<td>30.000</td>", s.Get("Pagos/partialListadoDetallePagos?pedido=" + p[0] + "&numerodoc=" + p[0] + "&tipodoc=11"));
            var excel = Archivos.TextoExcel(s.Bytes("Pagos/Excel_PagosPendientes?telefono=" + tel + "&pedido=&pend="));
            // Patterns of this kind treat the Excel text as cells split by '|'. The 30.?000
            // accepts the amount with or without a separator character.
            Assert.Matches(p[0] + @"\|" + p[0] + @"\|[^|]+\|" + tel + @"\|Cliente " + tel + @"\|30.?000\|30.?000\|0", excel);
            Assert.Matches(p[1] + @"\|.*\|20.?000\|20.?000\|0", excel);
        }

        [Fact]
        public void Job2_un_pago_aprobado_deja_la_lista_por_aprobar_y_pasa_a_aprobados()
        {
            int[] p;
            string tel = Cliente(out p, 15000);
            Assert.Contains("\"value\":1", Pagar(tel, p, new[] { 15000 }, 15000, 0));
            string comp = Comprobante(tel), filtro = "?telefono=" + tel + "&comprobante=&fechainicio=&fechatermino=&fechacorte=";
            // Before approval, the comprobante appears as a checkbox in the approval page's
            // registros list.
            Assert.Contains("name=\"registros\" value=\"" + comp + "\"", s.Get("Pagos/AprobarPagos"));
            Assert.Contains("<td>15.000</td>", s.Get("Pagos/partialListadoFormaPago?comprobante=" + comp));
            Assert.Contains("value=\"" + comp + "\"", s.Get("Pagos/partialListadoDeudasPagadasPorAprobar" + filtro));

            // Posting the comprobante under registros approves it and answers value 1.
            Assert.Equal("{\"value\":1}", s.Post("Pagos/AprobarPagos_Seleccionados", "registros", comp));

            Assert.Equal("1", Bd.Valor("SELECT vb FROM pagos WHERE comprobante=@p0 AND local=2", comp));
            // After approval, the payment moves from the por-aprobar list to the aprobados list.
            Assert.DoesNotContain("value=\"" + comp + "\"", s.Get("Pagos/partialListadoDeudasPagadasPorAprobar" + filtro));
            Assert.Contains("<td>" + tel + "</td>", s.Get("Pagos/partialListadoDeudasPagadasAprobados" + filtro));
            Assert.Contains("Pagos aprobados", s.Get("Pagos/PagosAprobados"));
        }

        [Fact]
        public void Job3_el_informe_de_caja_y_su_Excel_suman_el_efectivo_y_el_cheque_del_pago_aprobado()
        {
            int[] p;
            string tel = Cliente(out p, 30000, 20000);
            Assert.Contains("\"value\":1", Pagar(tel, p, new[] { 30000, 20000 }, 20000, 30000));
            string comp = Comprobante(tel);
            Assert.Contains("\"value\":1", s.Post("Pagos/AprobarPagos_Seleccionados", "registros", comp));
            Assert.Contains("action=\"/Pagos/Excel_InformeCaja\"", s.Get("Pagos/InformeCaja"));
            // The report filters take dd-MM-yyyy dates. Using today for both ends covers the
            // payment just saved.
            string filtro = "?telefono=" + tel + "&comprobante=&fechainicio=" + HoyCl + "&fechacorte=" + HoyCl;

            // All whitespace is removed so the markup checks do not depend on how the page is laid
            // out.
            var informe = Regex.Replace(s.Get("Pagos/partialListadoPagosInformeCaja" + filtro), @"\s+", "");
            Assert.Contains("<td>" + comp + "</td>", informe);
            Assert.Contains("<td>1</td></tr>", informe);
            // The totals row holds the payment's 30.000 and 20.000 in their own columns, plus
            // their 50.000 sum.
            Assert.Contains("Totales</th><th>0</th><th>30.000</th><th>0</th><th>0</th><th>0</th><th>20.000</th><th>0</th><th>50.000</th>", informe);

            var excel = Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCaja" + filtro));
            Assert.Contains("INFORME DE CAJA DESDE " + HoyCl + " HASTA " + HoyCl, excel);
            // The exported row ends in SI because the payment was approved just above.
            Assert.Matches(comp + @"\|[^|]+\|Cliente " + tel + @"\|" + tel + @"\|0\|30.?000\|0\|0\|0\|20.?000\|0\|50.?000\|SI", excel);
            // The last line of the export is the totals line, matching the HTML totals row.
            Assert.Matches(@"\n0\|30.?000\|0\|0\|0\|20.?000\|0\|50.?000$", excel);
        }

        [Fact]
        public void Job4_la_cuenta_corriente_y_los_deudores_muestran_el_pedido_impago()
        {
            int[] p;
            string tel = Cliente(out p, 30000, 20000);
            // Only the first order (30000) is paid, which leaves the 20000 order as the client's
            // whole debt.
            Assert.Contains("\"value\":1", Pagar(tel, p.Take(1).ToArray(), new[] { 30000 }, 30000, 0));
            var pagina = s.Get("Pagos/DeudaPagosCliente");
            // The page fills diamorosos2 with parametros.diasmorosos2.
            Assert.Contains("name=\"diamorosos2\" value=\"" + Bd.Valor("SELECT diasmorosos2 FROM parametros") + "\"", pagina);

            var cuenta = s.Get("Pagos/partialDeudaPorClientes?telefono=" + tel);
            // The unpaid order shows its number twice, once as pedido and once as numerodoc, since
            // Cliente made them equal.
            Assert.Contains("<td>" + p[1] + "</td><td>" + p[1] + "</td>", cuenta);
            // The paid order shows 30.000 with 0 left to pay.
            Assert.Contains("<td>30.000</td><td>0</td></tr>", cuenta);
            Assert.Contains("<th>20.000</th>", cuenta);

            var excel = Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCte?telefono=" + tel + "&rutcompleto=" + tel.Substring(3) + "-K&cliente=Cliente " + tel));
            Assert.Contains("Cliente " + tel, excel);
            Assert.Matches(@"11\|" + p[1] + @"\|" + p[1] + @"\|[^|]+\|20.?000\|0\|20.?000", excel);
            // A prefix match, so it holds whether the total is written 20000 or 20.000.
            Assert.Contains("TOTAL|20", excel);
            var deudores = Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCteDeudores_Listado?telefono=&diamorosos1=30&diamorosos2=60&diamorosos3=90"));
            // The optional group lets the address be followed by one extra cell. After it come the
            // 20000 balance and the aging columns.
            Assert.Matches(tel.Substring(3) + @"-K\|Cliente " + tel + @"\|" + tel + @"\|Calle Uno 1(\|[^|]*)?\|20.?000\|20.?000\|0\|0\|0", deudores);
        }

        [Fact]
        public void Job5_las_anotaciones_de_un_pedido_se_agregan_con_su_fecha()
        {
            int[] p;
            Cliente(out p, 1000);
            // A first note sent with an empty anotacionesant is saved as a dd-MM-yyyy time stamp
            // line, a CRLF, then the text.
            Assert.Contains("\"type\":\"1\"", s.Get("Pagos/Guardar_Anotaciones_Pedido?registro=" + p[0] + "&anotacionesant=&anotacionesnew=Llamar el lunes"));
            string primera = Bd.Valor("SELECT anotaciones FROM pedidos WHERE registro=@p0", p[0]);
            Assert.Matches(@"^\d{2}-\d{2}-\d{4} [0-9:]+\r\nLlamar el lunes$", primera);
            // Sending the stored text as anotacionesant makes the new stamped note append after a
            // CRLF instead of replacing the first note.
            s.Post("Pagos/Guardar_Anotaciones_Pedido", "registro", p[0].ToString(), "anotacionesant", primera, "anotacionesnew", "Pagará el martes");
            Assert.Matches(@"^" + Regex.Escape(primera) + @"\r\n\d{2}-\d{2}-\d{4} [0-9:]+\r\nPagará el martes$", Bd.Valor("SELECT anotaciones FROM pedidos WHERE registro=@p0", p[0]));
            var leidas = s.Get("Pagos/Lee_Anotaciones_Pedido?registro=" + p[0]);
            Assert.Contains("Llamar el lunes", leidas);
            Assert.Contains("\"type\":\"1\"", leidas);
        }

        [Fact]
        public void Job6_EnviaBoleta_sin_destinatario_lo_pide_y_sin_boleta_en_la_sesion_no_envia()
        {
            Assert.Contains("action=\"/Pagos/EnviaBoleta\"", s.Get("Pagos/IngresarPagos"));
            // An empty destinatario is refused with the Email vacio message before anything is
            // sent.
            Assert.Equal("{\"msj\":\"Email vacio..!!\",\"respuesta\":\"\"}", s.Get("Pagos/EnviaBoleta?destinatario=&numero=15"));
            // With an address but no boleta loaded in this session, the answer's msj is -2.
            Assert.Contains("\"msj\":\"-2\"", s.Get("Pagos/EnviaBoleta?destinatario=cliente@normeria.local&numero=15"));
        }

        [Fact]
        public void Dos_pedidos_impagos_suman_ambos_en_la_cuenta_corriente()
        {
            int[] p;
            string tel = Cliente(out p, 7000, 5000);
            var cuenta = s.Get("Pagos/partialDeudaPorClientes?telefono=" + tel);
            Assert.Contains("<td>" + p[0] + "</td>", cuenta);
            Assert.Contains("<td>" + p[1] + "</td>", cuenta);
            // The two debts add up: 7000 + 5000 = 12.000.
            Assert.Contains("<th>12.000</th>", cuenta);
        }

        [Fact]
        public void Un_pedido_pagado_en_dos_abonos_sale_de_la_lista_por_pagar()
        {
            int[] p;
            string tel = Cliente(out p, 10000);
            // A 6000 instalment on a 10000 order leaves 4000 owed, so the order stays on the
            // por-pagar list.
            Assert.Contains("\"value\":1", Pagar(tel, p, new[] { 6000 }, 6000, 0));
            Assert.Contains("<td>" + p[0] + "</td>", s.Get("Pagos/partialDeudaPorClientes_Pagar?telefono=" + tel));
            // The second instalment of 4000 completes the 10000, and the order leaves the list.
            Assert.Contains("\"value\":1", Pagar(tel, p, new[] { 4000 }, 4000, 0));
            Assert.DoesNotContain("<td>" + p[0] + "</td>", s.Get("Pagos/partialDeudaPorClientes_Pagar?telefono=" + tel));
            // Each instalment leaves its own pagosd row for the order.
            Assert.Equal("2", Bd.Valor("SELECT COUNT(*) FROM pagosd WHERE numerodoc=@p0 AND tipodoc=11", p[0]));
            // The account statement shows each instalment and ends with nothing owed.
            Assert.Contains("<th>0</th>", s.Get("Pagos/partialDeudaPorClientes?telefono=" + tel));
            // The export ends with the TOTAL line, and after 6000 + 4000 it is 0.
            Assert.EndsWith("TOTAL|0", Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCte?telefono=" + tel + "&rutcompleto=1-K&cliente=Cliente " + tel)));
        }

        [Fact]
        public void Un_cheque_rechazado_por_la_base_deshace_todo_el_pago()
        {
            int[] p;
            string tel = Cliente(out p, 5000);
            // A cheque date that is not a date makes the save fail after the payment detail has
            // been built.
            var r = Pagar(tel, p, new[] { 5000 }, 0, 5000, "no-es-fecha");
            // The failure answers value -1 and echoes the rejected value in the response.
            Assert.Contains("\"value\":-1", r);
            Assert.Contains("no-es-fecha", r);
            // No pagosd or formapago rows remain for the client, so the failed cheque rolls back
            // the whole payment.
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM pagosd WHERE numerodoc=@p0 AND tipodoc=11", p[0]));
            Assert.Equal("0", Bd.Valor("SELECT COUNT(*) FROM formapago WHERE telefono=@p0", tel));
        }

        [Fact]
        public void Los_informes_de_cuenta_corriente_deudores_y_caja_salen_con_sus_datos()
        {
            int[] p;
            string tel = Cliente(out p, 1000, 2000, 3000, 4000);
            // Orders of 0, 45, 75 and 200 days: the client's whole balance goes to the bucket of its oldest order.
            for (int i = 1; i < 4; i++) Bd.Ejecutar("UPDATE pedidos SET fecha=CURDATE() - INTERVAL @p0 DAY WHERE registro=@p1", new[] { 0, 45, 75, 200 }[i], p[i]);
            var deudores = Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCteDeudores_Listado?telefono=&diamorosos1=30&diamorosos2=60&diamorosos3=90"));
            Assert.Matches(@"\|" + tel + @"\|Calle Uno 1(\|[^|]*)?\|10.?000\|0\|0\|0\|10.?000", deudores);

            // Pays p[0] so the client has a comprobante to look for in the caja export.
            Assert.Contains("\"value\":1", Pagar(tel, p.Take(1).ToArray(), new[] { 1000 }, 1000, 0));
            // With empty dates the title has nothing between DESDE and HASTA. The comprobante row
            // appears on some later line.
            Assert.Matches(@"INFORME DE CAJA DESDE\s+HASTA\s*\n(.*\n)*" + Comprobante(tel) + @"\|", Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCaja?telefono=" + tel + "&comprobante=&fechainicio=&fechacorte=")));

            // A client's name with a slash stays a file of the export folder.
            Assert.Contains("Pesca " + tel + " A/B", Archivos.TextoExcel(s.Bytes("Pagos/Excel_InformeCte?telefono=" + tel + "&rutcompleto=1-K&cliente=Pesca " + tel + " A%2FB")));
            var raiz = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(raiz.FullName, "src", "Upload", "Excel"))) raiz = raiz.Parent;
            // No folder was made from the part of the name before the slash.
            Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(raiz.FullName, "src", "Upload", "Excel", "Cte_Pesca " + tel + " A")));
        }

        [Fact]
        public void Los_listados_de_caja_devuelven_su_conexion()
        {
            foreach (var url in new[] { "partialListadoFormaPago?comprobante=0", "partialListadoPagosInformeCaja?telefono=&comprobante=0&fechainicio=&fechacorte=" })
            {
                // Takes the connection count before the twenty requests. Growth of 3 or more fails
                // the test and prints both counts.
                int antes = Bd.Conexiones();
                for (int i = 0; i < 20; i++) s.Get("Pagos/" + url);
                Assert.True(Bd.Conexiones() - antes < 3, url + ": " + antes + " -> " + Bd.Conexiones());
            }
        }

        [Fact]
        public void GuardarPago_sin_sesion_por_GET_responde_menos_uno()
        {
            // A Sesion that never logged in gets -1 from GuardarPago, even with a GET.
            Assert.Equal("-1", new Sesion().Get("Pagos/GuardarPago?telefono=1"));
        }
    }
}
