/*
 * Records goods receipts against purchase orders in a MySQL database and prints each receipt as a
 * PDF. Grabar_Recepcion opens one connection and one SQL transaction. It takes the next receipt
 * number from GetNumeroRecepcion, writes a libro header row and one librod row per item, raises
 * the received quantities in ordenesd and creates or updates stocks balances with a weighted
 * average cost, then commits, or rolls everything back on any exception. It leaves the header data
 * and the item list in session and returns the URL of genera_report_recepciones, which reads the
 * items back and renders them with iTextSharp. partialListadoProductoRecepcion lists purchase
 * order lines still pending, and these shrink as receipts raise recibido. Connection state lives
 * in the shared conexion field, so methods that use conexion.con directly rely on their caller
 * having opened it.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using NormeRia.Clases;
using NormeRia.Models;

namespace NormeRia.Controllers
{
    public class RecepcionesController : Controller
    {
        /// <summary>
        /// Shared database helper for every action. Grabar_Recepcion, genera_report_recepciones and
        /// partialListadoProductoRecepcion open and close it themselves. GetNumeroRecepcion,
        /// Obtener_Numero_Documento and obtieneLogo only use its open connection.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();
        /// <summary>
        /// Helper used here only to format the supplier rut for the printed header.
        /// </summary>
        Funciones func = new Funciones();
        // GET: Recepciones
        public ActionResult Libro_Recepciones()
        {
            return View();
        }

        /// <summary>
        /// Returns the next receipt number for a warehouse and movement type: the highest
        /// comprobante already in libro plus one. It runs on conexion.con as it stands, so the
        /// caller must have opened the connection, and a transaction for the FOR UPDATE lock to
        /// last beyond this statement.
        /// </summary>
        public int GetNumeroRecepcion(string bodega, string tipomov)
        {
            int nmax = 0;
            int ret = 0;
            DataTable correlativos = new DataTable();
            try
            {
                string sqlupd = "";
                // Sorting descending with LIMIT 1 picks the current highest number. FOR UPDATE
                // locks that row until the caller's transaction ends, so two receipts in the same
                // warehouse cannot read the same maximum at once.
                sqlupd = "SELECT comprobante FROM libro WHERE bodega=@bodega AND tipomov=@tipomov ORDER BY comprobante DESC LIMIT 1 FOR UPDATE";
                MySqlDataAdapter adapupd = new MySqlDataAdapter(sqlupd, conexion.con);
                adapupd.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
                adapupd.SelectCommand.Parameters.AddWithValue("@bodega", bodega);
                adapupd.Fill(correlativos);
                // With LIMIT 1 the loop runs at most once. When the warehouse has no rows yet,
                // nmax stays 0 and the method returns 1.
                foreach (DataRow correlativoitem in correlativos.Rows)
                {
                    nmax = Convert.ToInt32(correlativoitem[0]);
                }
                // Worked example: if the highest stored comprobante is 57, the method returns 58.
                nmax = nmax + 1;
                ret = 1;
            }
            catch (Exception e)
            {
                // The error is swallowed. If the query throws, the +1 step is skipped and the
                // method returns 0 instead of a valid number.
                String s = e.Message.ToString();
                ret = -2;
            }

            return nmax;

        }
        /// <summary>
        /// Saves a receipt posted by the client. It writes the libro header, the librod detail, the
        /// ordenesd received quantities and the stocks balances in one transaction. It also stores
        /// the printable header and item list in session for the report action. The amount strings
        /// afecto, exento, iva and total are stored as given but must parse as integers for the
        /// printed header.
        /// </summary>
        [HttpPost]
        public ActionResult Grabar_Recepcion(string porc_iva, string bodega, string rutproveedor, string nombreproveedor, string ordendecompra, string tipodoc, string numerodoc, double subtotal,
            double descuentos, string afecto, string exento, string iva, string total, string obs, List<OrdenesDModels> ordenesd)
        {

            int ret = 0;
            string msg = "";
            int contador;

            // Without a logged-in user code, the session and forms-authentication cookie are
            // cleared and ret = -1 is returned before any database work.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { ret = -1 });
            }


            try
            {



                RecepcionModels datosencabezado = new RecepcionModels();
                // Today's date in yyyy-MM-dd form is used both as the movement date and as the
                // document date.
                string fechaemision = DateTime.Now.ToString("yyyy-MM-dd");

                // The transaction is started as plain SQL on the shared connection, so every later
                // command on conexion.con belongs to it until the commit or rollback below.
                conexion.conectar();
                string sqll = "start transaction";
                MySqlCommand commandtransaccion = new MySqlCommand(sqll, conexion.con);
                commandtransaccion.ExecuteScalar();


                double saldodeuno = 0, saldodevalor = 0;
                // The receipt number is taken after the transaction starts, so the FOR UPDATE lock
                // in GetNumeroRecepcion holds until commit or rollback.
                int numero = GetNumeroRecepcion(bodega, "R");
                // The supplier id is expected as number-hyphen-check digit. For example,
                // "12345678-9" gives rut "12345678" and dv "9". Input without a hyphen throws
                // here, which rolls the transaction back and returns ret = -2.
                string rut = rutproveedor.Split('-')[0];
                string dv = rutproveedor.Split('-')[1];

                string tele = "";
                string region = "";
                string ncomuna = "";
                string email = "";
                string direccion = "";
                string giro = "";

                String consulta = "";
                consulta += " SELECT ";
                consulta += " proveedores.telefonos,";
                consulta += " proveedores.nombre, ";
                consulta += " proveedores.direccion,";
                consulta += " proveedores.comuna,";
                consulta += " CAST(CONCAT(proveedores.rut, '-', proveedores.dv) AS CHAR(11)) AS rut,";
                consulta += " proveedores.region,";
                consulta += " proveedores.giro,";
                consulta += " regions.nombre as nregion,";
                consulta += " communes.nombre as ncomuna,";
                consulta += " proveedores.email";
                consulta += " from proveedores ";
                consulta += " left join regions ON regions.id=proveedores.region";
                consulta += " left join communes ON communes.id=proveedores.comuna";
                consulta += " WHERE proveedores.rut=@rut";

                // The supplier is looked up by rut alone and only the first row is read. If no
                // supplier matches, the contact fields stay empty strings and the receipt is still
                // saved.
                using (MySqlCommand commandprov = new MySqlCommand(consulta, conexion.con))
                {
                    commandprov.Parameters.AddWithValue("@rut", rut);
                    using (MySqlDataReader mrdr = commandprov.ExecuteReader())
                    {
                        if (mrdr.Read())
                        {
                            tele = mrdr["telefonos"].ToString();
                            region = mrdr["nregion"].ToString();
                            ncomuna = mrdr["ncomuna"].ToString();
                            email = mrdr["email"].ToString();
                            direccion = mrdr["direccion"].ToString();
                            giro = mrdr["giro"].ToString();
                        }

                    }
                }
                // Inserts the receipt header. Type "R" and the number from GetNumeroRecepcion form
                // the receipt's key within the warehouse.
                string sql = " INSERT libro";
                sql += " SET bodega=@bodega,";
                sql += " tipomov=@tipomov,";
                sql += " comprobante=@comprobante,";
                sql += " fecha=@fecha,";
                sql += " rut=@rut,";
                sql += " dv=@dv,";
                sql += " nombre=@nombre,";
                sql += " tipodoc=@tipodoc,";
                sql += " numerodoc=@numerodoc,";
                sql += " fechadoc=@fechadoc,";
                sql += " subtotal=@subtotal,";
                sql += " afectoiva=@afecto,";
                sql += " exento=@exento,";
                sql += " iva=@iva,";
                sql += " total=@total,";
                sql += " obs=@observaciones,";
                sql += " ordendecompra=@ordendecompra";

                var command = new MySqlCommand(sql, conexion.con);
                command.Parameters.Add(new MySqlParameter("@bodega", bodega));
                command.Parameters.Add(new MySqlParameter("@tipomov", "R"));
                command.Parameters.Add(new MySqlParameter("@comprobante", numero));
                command.Parameters.Add(new MySqlParameter("@fecha", fechaemision));
                command.Parameters.Add(new MySqlParameter("@rut", rut));
                command.Parameters.Add(new MySqlParameter("@dv", dv));
                command.Parameters.Add(new MySqlParameter("@nombre", nombreproveedor));
                command.Parameters.Add(new MySqlParameter("@tipodoc", tipodoc));
                command.Parameters.Add(new MySqlParameter("@numerodoc", numerodoc));
                command.Parameters.Add(new MySqlParameter("@fechadoc", fechaemision));
                command.Parameters.Add(new MySqlParameter("@subtotal", subtotal));
                command.Parameters.Add(new MySqlParameter("@afecto", afecto));
                command.Parameters.Add(new MySqlParameter("@exento", exento));
                command.Parameters.Add(new MySqlParameter("@iva", iva));
                command.Parameters.Add(new MySqlParameter("@total", total));
                command.Parameters.Add(new MySqlParameter("@observaciones", obs));
                command.Parameters.Add(new MySqlParameter("@ordendecompra", ordendecompra));


                command.ExecuteNonQuery();
                // LastInsertedId is the auto-increment id of the libro row just inserted. It is
                // added to the command's parameter collection so it can be read back as registro1,
                // the link written on every detail row.
                if (command.LastInsertedId != 0) command.Parameters.Add(new MySqlParameter("registro", command.LastInsertedId));

                int registro1 = Convert.ToInt32(command.Parameters["@registro"].Value);



                // Builds the header shown on the PDF. The amount strings are converted with
                // Convert.ToInt32 and grouped with N0 in the current culture, for example
                // "1234567" becomes "1,234,567" under en-US. A decimal or empty string throws and
                // rolls the whole receipt back.
                datosencabezado.rut = func.formatearRut(rutproveedor);
                datosencabezado.nombre_proveedor = nombreproveedor;
                datosencabezado.numero_doc = numero;
                datosencabezado.giro_prov = giro;
                datosencabezado.direccion_prov = direccion;
                datosencabezado.telefono_prov = tele;
                datosencabezado.region_prov = region;
                datosencabezado.comuna_prov = ncomuna;
                datosencabezado.email_prov = email;
                datosencabezado.ordendecompra = ordendecompra;
                datosencabezado.subtotal = subtotal.ToString("N0");
                datosencabezado.afecto = (Convert.ToInt32(afecto)).ToString("N0");
                datosencabezado.exento = (Convert.ToInt32(exento)).ToString("N0");
                datosencabezado.iva = (Convert.ToInt32(iva)).ToString("N0");
                datosencabezado.porc_iva = porc_iva + "%";
                datosencabezado.total = (Convert.ToInt32(total)).ToString("N0");
                datosencabezado.observacion = obs;

                // These session entries pass data to genera_report_recepciones. That action is a
                // separate request, so it must run in the same session after this one succeeds.
                Session["datos_encabezado"] = datosencabezado;
                Session["datos_carrito"] = ordenesd;



                /// PROCEDEMOS A INGRESAR EL DETALLE DEL LIBRO


               contador = 0;
                // Set per item: 1 when a stocks row exists for the warehouse and product, 0 when
                // it does not. It decides between UPDATE and INSERT further down.
                int exitesaldo = 0;
                // An empty item list commits a header with no detail. A null list throws and rolls
                // everything back.
                foreach (var item in ordenesd)
                {
                    string itemcodigo = item.codigo;
                    double itemcantidad = item.cantidad;
                    string itemunidad = item.unidad;
                    string itemdetalle = item.detalle;
                    double itemprecio = item.precio;
                    double itemdescuento1 = item.desc1;
                    double itemvalor = item.valor;
                    // Reads the current unit and value balance inside the transaction. If the same
                    // product code appears twice in the list, the second pass sees the stock
                    // already updated by the first.
                    string consulta2 = "SELECT saldo,saldov FROM stocks WHERE bodega=@bodega AND codigo=@codigo";

                    using (MySqlCommand command11 = new MySqlCommand(consulta2, conexion.con))
                    {
                        command11.Parameters.AddWithValue("@bodega", bodega);
                        command11.Parameters.AddWithValue("@codigo", itemcodigo);

                        using (MySqlDataReader mrdr = command11.ExecuteReader())
                        {
                            if (mrdr.Read())
                            {
                                saldodeuno = Convert.ToDouble(mrdr["saldo"]);
                                saldodevalor = Convert.ToDouble(mrdr["saldov"]);
                                exitesaldo = 1;
                            }
                            else
                            {
                                exitesaldo = 0;
                                saldodeuno = 0;
                                saldodevalor = 0;
                            }

                        }
                    }

                    // One librod row per received item. The item number runs 1, 2, 3 and so on
                    // from contador. The v-suffixed columns repeat the same code, quantity, unit,
                    // price and value. saldou and saldov hold the running balance after this
                    // entry.
                    string sqll2 = " INSERT librod";
                    sqll2 += " SET bodega=@bodega,";
                    sqll2 += " registro=@registro,";
                    sqll2 += " comprobante=@comprobante,";
                    sqll2 += " item=@item,";
                    sqll2 += " tipomov=@tipomov,";
                    sqll2 += " fecha=@fecha,";
                    sqll2 += " rut=@rut,";
                    sqll2 += " tipodoc=@tipodoc,";
                    sqll2 += " numerodoc=@numerodoc,";
                    sqll2 += " codigo=@codigo,";
                    sqll2 += " cantidad=@cantidad,";
                    sqll2 += " unidad=@unidad,";
                    sqll2 += " detalle=@detalle,";
                    sqll2 += " precio=@precio,";
                    sqll2 += " descuento1=@descuento1,";
                    sqll2 += " valor=@valor,";
                    sqll2 += " codigov=@codigov,";
                    sqll2 += " cantidadv=@cantidadv,";
                    sqll2 += " unidadv=@unidadv,";
                    sqll2 += " preciov=@preciov,";
                    sqll2 += " saldou=@saldou,";
                    sqll2 += " saldov=@saldov,";
                    sqll2 += " valorv=@valorv,";
                    sqll2 += " entradas=@entradas,";
                    sqll2 += " nrodocref=@nrodocref";


                    var command2 = new MySqlCommand(sqll2, conexion.con);
                    command2.Parameters.Add(new MySqlParameter("@bodega", bodega));
                    command2.Parameters.Add(new MySqlParameter("@registro", registro1));
                    command2.Parameters.Add(new MySqlParameter("@comprobante", numero));
                    command2.Parameters.Add(new MySqlParameter("@item", contador + 1));
                    command2.Parameters.Add(new MySqlParameter("@tipomov", "R"));
                    command2.Parameters.Add(new MySqlParameter("@fecha", fechaemision));
                    command2.Parameters.Add(new MySqlParameter("@rut", rut));
                    command2.Parameters.Add(new MySqlParameter("@tipodoc", tipodoc));
                    command2.Parameters.Add(new MySqlParameter("@numerodoc", numerodoc));
                    command2.Parameters.Add(new MySqlParameter("@codigo", itemcodigo));
                    command2.Parameters.Add(new MySqlParameter("@cantidad", itemcantidad));
                    command2.Parameters.Add(new MySqlParameter("@unidad", itemunidad));
                    command2.Parameters.Add(new MySqlParameter("@detalle", itemdetalle));
                    command2.Parameters.Add(new MySqlParameter("@precio", itemprecio));
                    command2.Parameters.Add(new MySqlParameter("@descuento1", itemdescuento1));
                    command2.Parameters.Add(new MySqlParameter("@valor", itemvalor));
                    command2.Parameters.Add(new MySqlParameter("@codigov", itemcodigo));
                    command2.Parameters.Add(new MySqlParameter("@cantidadv", itemcantidad));
                    command2.Parameters.Add(new MySqlParameter("@unidadv", itemunidad));
                    command2.Parameters.Add(new MySqlParameter("@preciov", itemprecio));
                    // Worked example: with 10 units worth 1000 already in stock and 5 units worth
                    // 600 received, saldou is 15 and saldov is 1600.
                    command2.Parameters.Add(new MySqlParameter("@saldou", saldodeuno + itemcantidad));
                    command2.Parameters.Add(new MySqlParameter("@saldov", saldodevalor + itemvalor));
                    command2.Parameters.Add(new MySqlParameter("@valorv", itemvalor));
                    command2.Parameters.Add(new MySqlParameter("@entradas", itemcantidad));
                    command2.Parameters.Add(new MySqlParameter("@nrodocref", ordendecompra));


                    command2.ExecuteNonQuery();

                    // ACTUALIZAMOS LA TABLA ORDENESD
                    string consulta3 = " UPDATE ordenesd";
                    consulta3 += " SET ";
                    consulta3 += " recibido=recibido+@recibido";
                    consulta3 += " WHERE numero=@numero AND codigop=@codigo";

                    // Raises recibido on the purchase order line that matches the order number and
                    // product code. partialListadoProductoRecepcion subtracts this counter from
                    // cantidad, so a line stops being listed once fully received. If no line
                    // matches, nothing is updated and no error is raised.
                    var command3 = new MySqlCommand(consulta3, conexion.con);
                    command3.Parameters.Add(new MySqlParameter("@numero", ordendecompra));
                    command3.Parameters.Add(new MySqlParameter("@codigo", itemcodigo));
                    command3.Parameters.Add(new MySqlParameter("@recibido", itemcantidad));

                    command3.ExecuteNonQuery();



                    // ACTUALIZAMOS LA TABLA STOCKS
                    double sumavalor = saldodevalor + itemvalor;
                    // Weighted average unit cost after the receipt: total value divided by total
                    // units. Following the example above, 1600 / 15 gives about 106.67. The guard
                    // leaves it at 0 when the resulting unit balance is zero or negative, which
                    // avoids dividing by zero.
                    double ponderado = 0;
                    if ((saldodeuno + itemcantidad) > 0) ponderado = sumavalor / (saldodeuno + itemcantidad);
                    // No stocks row existed for this warehouse and product, so one is created with
                    // the received quantity and value as its balance.
                    if (exitesaldo == 0)
                    {
                        string consulta4 = " INSERT stocks";
                        consulta4 += " SET bodega=@bodega,";
                        consulta4 += " saldo=@saldo,";
                        consulta4 += " codigo=@codigo,";
                        consulta4 += " saldov=@saldov,";
                        consulta4 += " ponderado=@ponderado";

                        var command4 = new MySqlCommand(consulta4, conexion.con);
                        command4.Parameters.Add(new MySqlParameter("@bodega", bodega));
                        command4.Parameters.Add(new MySqlParameter("@saldo", (saldodeuno + itemcantidad)));
                        command4.Parameters.Add(new MySqlParameter("@codigo", itemcodigo));
                        command4.Parameters.Add(new MySqlParameter("@saldov", (saldodevalor + itemvalor)));
                        command4.Parameters.Add(new MySqlParameter("@ponderado", ponderado));

                        command4.ExecuteNonQuery();

                    }
                    else
                    {
                        // Otherwise the existing row is overwritten with the new totals and
                        // average, keyed by warehouse and product code.
                        string consulta5 = " UPDATE stocks";
                        consulta5 += " SET ";
                        consulta5 += " saldo=@saldo,";
                        consulta5 += " saldov=@saldov,ponderado=@ponderado WHERE bodega=@bodega AND codigo=@codigo";

                        var command5 = new MySqlCommand(consulta5, conexion.con);
                        command5.Parameters.Add(new MySqlParameter("@saldo", saldodeuno + itemcantidad));
                        command5.Parameters.Add(new MySqlParameter("@saldov", saldodevalor + itemvalor));
                        command5.Parameters.Add(new MySqlParameter("@bodega", bodega));
                        command5.Parameters.Add(new MySqlParameter("@codigo", itemcodigo));
                        command5.Parameters.Add(new MySqlParameter("@ponderado", ponderado));

                        command5.ExecuteNonQuery();

                    }



                    // Counts processed items and feeds the 1-based item number of the next detail
                    // row.
                    contador++;



                }
                // ret is set before the commit. If the commit itself throws, the catch resets it
                // to -2.
                ret = 1;
                string sqlcommit = "commit";
                var commandcommit = new MySqlCommand(sqlcommit, conexion.con);
                commandcommit.ExecuteScalar();





            }


            catch (Exception e)
            {
                // Any failure undoes the header, detail rows, order quantities and stock changes
                // written so far. Single quotes are stripped from the captured message.
                string sqlrollback = "rollback";
                var commandrollback = new MySqlCommand(sqlrollback, conexion.con);
                commandrollback.ExecuteScalar();
                msg = e.Message.ToString().Replace("'", "");
                ret = -2;
            }

            finally
            {
                // The shared connection is closed on both the success path and the failure path.
                conexion.cerrar();
            }
            // The report URL is sent whatever ret holds, next to ret itself.
            return Json(new { ret = ret, accion = Url.Action("genera_report_recepciones", "Recepciones") }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Reserves a document number from the correlativos counter for the session's company and
        /// warehouse. It skips any number already used as a libro comprobante and saves the chosen
        /// number back. It uses conexion.con as it stands, so the caller must have opened it, and a
        /// transaction keeps the FOR UPDATE lock until the end.
        /// </summary>
        public int Obtener_Numero_Documento(string tipomov)
        {

            DataTable correlativos = new DataTable();
            DataTable correlativos2 = new DataTable();
            // Both session values must be set. ToString on a missing entry throws before any query
            // runs.
            string sempresa = Session["ss_Empresa"].ToString();
            string sbodega = Session["ss_Bodega"].ToString();

            int ndocumento = 0;


            string sqlupd = "";
            // Reads the last stored counter for this company, warehouse and movement type, locking
            // the row for the rest of the caller's transaction.
            sqlupd = "SELECT numerodoc FROM correlativos WHERE empresa=@empresa and bodega=@bodega and tipomov=@tipomov  ORDER BY numerodoc DESC LIMIT 1 FOR UPDATE";
            MySqlDataAdapter adapupd = new MySqlDataAdapter(sqlupd, conexion.con);
            adapupd.SelectCommand.Parameters.AddWithValue("@empresa", sempresa);
            adapupd.SelectCommand.Parameters.AddWithValue("@bodega", sbodega);
            adapupd.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
            adapupd.Fill(correlativos);
            foreach (DataRow correlativoitem in correlativos.Rows)
            {
                ndocumento = Convert.ToInt32(correlativoitem[0].ToString());
            }
            // With no counter row yet, one is created with numerodoc 0 and then read again.
            if (correlativos.Rows.Count == 0)
            {
                ndocumento = 0;
                var command3 = new MySqlCommand(" INSERT correlativos SET empresa=@empresa,bodega=@bodega,tipomov=@tipomov,tipodoc=0,numerodoc=@numerodoc", conexion.con);
                command3.Parameters.AddWithValue("@empresa", sempresa);
                command3.Parameters.AddWithValue("@bodega", sbodega);
                command3.Parameters.AddWithValue("@tipomov", tipomov);
                command3.Parameters.AddWithValue("@numerodoc", ndocumento);
                command3.ExecuteNonQuery();


                // The re-read adds one to the stored 0, so a new counter continues from 1 before
                // the libro check below.
                string sqlupd2 = sqlupd = "SELECT numerodoc FROM correlativos WHERE empresa=@empresa and bodega=@bodega and tipomov=@tipomov ORDER BY numerodoc DESC LIMIT 1 FOR UPDATE";
                MySqlDataAdapter adapupd2 = new MySqlDataAdapter(sqlupd2, conexion.con);
                adapupd2.SelectCommand.Parameters.AddWithValue("@empresa", sempresa);
                adapupd2.SelectCommand.Parameters.AddWithValue("@bodega", sbodega);
                adapupd2.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
                adapupd2.Fill(correlativos2);
                foreach (DataRow correlativoitem in correlativos2.Rows)
                {
                    ndocumento = Convert.ToInt32(correlativoitem[0].ToString()) + 1;

                }
            }

            //verificamos si el comprobante ya existe en el libro
            int bandera = 1;





            // Moves past numbers already taken in libro. Each pass checks ndocumento + 1 and
            // advances while it exists. The loop ends at the first free number.
            while (bandera == 1)
            {
                DataTable tabla = new DataTable();

                adapupd = new MySqlDataAdapter("SELECT registro FROM libro WHERE empresa=@empresa and bodega=@bodega and tipomov=@tipomov and comprobante=@comprobante limit 1", conexion.con);
                adapupd.SelectCommand.Parameters.AddWithValue("@empresa", sempresa);
                adapupd.SelectCommand.Parameters.AddWithValue("@bodega", sbodega);
                adapupd.SelectCommand.Parameters.AddWithValue("@tipomov", tipomov);
                adapupd.SelectCommand.Parameters.AddWithValue("@comprobante", ndocumento + 1);
                adapupd.Fill(tabla);
                bandera = tabla.Rows.Count;
                if (bandera > 0) ndocumento++;

            }

            // Worked example: the counter holds 41, and libro already has 42 and 43. The loop
            // advances to 43, finds 44 free, and 44 is returned and stored as the new counter.
            int numerodoc = ndocumento + 1;
            var command4 = new MySqlCommand("UPDATE correlativos SET numerodoc=@numerodoc WHERE empresa=@empresa and bodega=@bodega and tipomov=@tipomov", conexion.con);
            command4.Parameters.AddWithValue("@numerodoc", numerodoc);
            command4.Parameters.AddWithValue("@empresa", sempresa);
            command4.Parameters.AddWithValue("@bodega", sbodega);
            command4.Parameters.AddWithValue("@tipomov", tipomov);
            command4.ExecuteNonQuery();
            return numerodoc;


        }
        /// <summary>
        /// Returns the logo bytes. It reads the first row of the logos table when there is one,
        /// otherwise a bundled image under ~/images. It needs an open connection, which
        /// genera_report_recepciones provides around the call.
        /// </summary>
        private byte[] obtieneLogo()
        {
            ///rescatamos el logo de la base de datos

            string consulta3 = "SELECT logo FROM logos";


            // The bundled file is read before the query, so it must exist even when the database
            // supplies a logo.
            String sfile = Server.MapPath("~/images/ZenreRex.png");
            byte[] fileb = System.IO.File.ReadAllBytes(sfile);
            using (MySqlCommand command = new MySqlCommand(consulta3, conexion.con))
            {
                using (MySqlDataReader mrdr = command.ExecuteReader())
                {

                    if (mrdr.Read())
                    {
                        // Only the first row counts. Its column is cast directly to a byte array.
                        fileb = (byte[])mrdr["logo"];
                    }
                }
            }

            return fileb;
        }
        /// <summary>
        /// Renders the receipt saved by Grabar_Recepcion as a letter-size PDF from the item list
        /// left in session. It returns the PDF inline. On failure it writes the last reached step
        /// and the error text to a file under ~/Upload/ and returns null, which MVC turns into an
        /// empty response.
        /// </summary>
        public ActionResult genera_report_recepciones()
        {

            string loglocalupload = Server.MapPath("~/Upload/");
            String mensajeError = "";
            string seq = "";
            try
            {

                // seq records how far rendering got. The catch writes it to the error file to show
                // which step failed.
                seq = "1";


                // A missing session entry gives null here, and the detail loop below then throws
                // into the catch.
                var detalleconsulta = Session["datos_carrito"] as List<OrdenesDModels>;
                seq = "2";
                byte[] fileb = null;

                // The large top and bottom margins leave page space for the header and footer
                // drawn by the page event below.
                int margensuperior = 235;

                seq = "5";

                using (MemoryStream ms = new MemoryStream())
                {
                    seq = "6";

                    int margeninferior = 180;
                    seq = "7";
                    // The connection is opened only while the logo is read and closed before
                    // rendering starts.
                    conexion.conectar();
                    byte[] fileb2 = obtieneLogo();
                    conexion.cerrar();
                    using (Document document = new Document(PageSize.Letter, 25, 25, margensuperior, margeninferior))
                    {
                        seq = "8";
                        PdfWriter writer = PdfWriter.GetInstance(document, ms);


                        seq = "9";
                        // The page event receives the logo bytes and is attached before Open, so
                        // it is in place for every page.
                        writer.PageEvent = new Clases.HeaderFooterRecepcion(fileb2);
                        seq = "10";

                        document.Open();
                        seq = "11";


                        // A three-column borderless table holding a single row, one empty chunk
                        // spanning all three columns.
                        PdfPTable tablaresumen = new PdfPTable(3);
                        tablaresumen.DefaultCell.Border = 0;
                        tablaresumen.WidthPercentage = 100;
                        tablaresumen.HorizontalAlignment = Element.ALIGN_CENTER;
                        float[] width = new float[] { 20f, 50f, 30f };
                        tablaresumen.SetWidths(width);
                        Paragraph paragraph29 = new Paragraph();
                        PdfPCell cell29 = new PdfPCell();


                        paragraph29 = new Paragraph();
                        paragraph29.Add(new Chunk("", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.BOLD, BaseColor.Black)));

                        paragraph29.Alignment = Element.ALIGN_LEFT;
                        cell29 = new PdfPCell();
                        cell29.Colspan = 3;
                        cell29.Border = 0;
                        cell29.AddElement(paragraph29);


                        tablaresumen.AddCell(cell29);


                        document.Add(tablaresumen);
                        seq = "12";

                        seq = "15";
                        // Seven columns: code, detail, quantity, unit, unit price, discount,
                        // value. The relative widths add up to 100.
                        tablaresumen = new PdfPTable(7);

                        tablaresumen.WidthPercentage = 100;
                        tablaresumen.SpacingBefore = 10f;
                        tablaresumen.SpacingAfter = 10f;
                        width = new float[] { 7f, 35f, 13f, 7f, 15f, 9f, 14f };
                        tablaresumen.SetWidths(width);

                        Paragraph paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Código", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_LEFT;
                        PdfPCell cell27 = new PdfPCell();
                        // The header cells share top and bottom borders, but only the first has a
                        // left border and only the last a right one, so the header row reads as
                        // one boxed strip. The negative top padding pulls the text up inside the
                        // cells.
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthBottom = 1f;
                        cell27.BorderWidthLeft = 1f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 0f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Detalle", FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_LEFT;
                        cell27 = new PdfPCell();
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthBottom = 1f;
                        cell27.BorderWidthLeft = 0f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 0f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Cantidad", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_RIGHT;
                        cell27 = new PdfPCell();
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthBottom = 1f;
                        cell27.BorderWidthLeft = 0f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 0f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Um", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_LEFT;
                        cell27 = new PdfPCell();
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthBottom = 1f;
                        cell27.BorderWidthLeft = 0f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 0f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Prec-Unit", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_RIGHT;
                        cell27 = new PdfPCell();
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthBottom = 1f;
                        cell27.BorderWidthLeft = 0f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 0f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Desc.", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_RIGHT;
                        cell27 = new PdfPCell();
                        cell27.BorderWidthBottom = 1f;
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthLeft = 0f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 0f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        paragraph27 = new Paragraph();
                        paragraph27.Add(new Chunk("Valor", FontFactory.GetFont("Arial", 9, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                        paragraph27.Alignment = Element.ALIGN_RIGHT;
                        cell27 = new PdfPCell();
                        cell27.BorderWidthBottom = 1f;
                        cell27.BorderWidthLeft = 0f;
                        cell27.PaddingTop = -4f;
                        cell27.BorderWidthTop = 1f;
                        cell27.BorderWidthRight = 1f;
                        cell27.AddElement(paragraph27);
                        tablaresumen.AddCell(cell27);

                        // Adds seven borderless cells per item in the header's column order. The
                        // table fills left to right, so each item becomes one row.
                        foreach (var docdet in detalleconsulta)
                        {
                            seq = "16";
                            paragraph27 = new Paragraph();
                            paragraph27.Add(new Chunk(docdet.codigo.ToString(), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_RIGHT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);

                            paragraph27 = new Paragraph();
                            paragraph27.Add(new Chunk(docdet.detalle.ToString(), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_LEFT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);

                            paragraph27 = new Paragraph();
                            paragraph27.Add(new Chunk(docdet.cantidad.ToString("N2"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_RIGHT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);

                            paragraph27 = new Paragraph();
                            paragraph27.Add(new Chunk(docdet.unidad, FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_LEFT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);

                            paragraph27 = new Paragraph();
                            paragraph27.Add(new Chunk(docdet.precio.ToString("N2"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_RIGHT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);

                            paragraph27 = new Paragraph();
                            // The discount is printed with default ToString. Quantity and price
                            // use two decimals, and value uses none.
                            paragraph27.Add(new Chunk(docdet.desc1.ToString(), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_RIGHT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);

                            paragraph27 = new Paragraph();
                            // Convert.ToInt32 rounds half to even before the N0 grouping, so
                            // 1234.5 prints as 1,234 and 1235.5 as 1,236.
                            paragraph27.Add(new Chunk(Convert.ToInt32(docdet.valor).ToString("N0"), FontFactory.GetFont("Arial", 8, iTextSharp.text.Font.NORMAL, BaseColor.Black)));
                            paragraph27.Alignment = Element.ALIGN_RIGHT;
                            cell27 = new PdfPCell();
                            cell27.Border = 0;
                            cell27.AddElement(paragraph27);
                            tablaresumen.AddCell(cell27);



                        }
                        seq = "17";
                        document.Add(tablaresumen);
                        seq = "18";

                        // Closing the document finishes the PDF in the memory stream.
                        // MemoryStream.ToArray still returns the bytes after the stream has been
                        // closed.
                        document.Close();
                        seq = "19";

                        fileb = ms.ToArray();
                    }
                }


                seq = "xx";

                // Clears the Factura session keys. The datos_encabezado and datos_carrito entries
                // set by Grabar_Recepcion are left in place.
                Session["FacturaDetalle"] = null;
                Session["FacturaMaestro"] = null;
                Session["FacturaReferencias"] = null;

                return File(fileb, "application/pdf");
            }
            catch (Exception e)
            {
                mensajeError = e.Message;

                // Overwrites the same file each time, so it holds only the latest failure. For
                // example, "16: ..." means the error arose inside the detail loop.
                System.IO.File.WriteAllText(loglocalupload + "wow_error.txt", seq + ": " + mensajeError);

                return null;
            }
        }
        /// <summary>
        /// Lists the lines of purchase order numero that still have quantity to receive, for a
        /// partial view. pendiente is cantidad minus recibido, and lines with nothing pending are
        /// filtered out in SQL.
        /// </summary>
        public ActionResult partialListadoProductoRecepcion(string numero)
        {
            List<OrdenesDModels> clist = new List<OrdenesDModels>();
            DataTable dt = new DataTable();
            conexion.conectar();
            // The columns are read back by position, so their order here must match the indexes
            // used when building the models below.
            string consulta = "SELECT codigop,cantidad-recibido,";
            consulta += " unidad,detalle,obs,precio,";
            consulta += " descuento1,valor,ex";
            consulta += " FROM ordenesd";
            consulta += " WHERE numero = @numero AND cantidad-recibido>0";
            var da = new MySqlDataAdapter(consulta, conexion.con);
            da.SelectCommand.Parameters.AddWithValue("@numero", numero);
            da.Fill(dt);
            conexion.cerrar();

            // The numbers are parsed from their string form with the current culture, so the
            // decimal separator follows the server's culture settings.
            foreach (DataRow dr in dt.Rows)
            {
                clist.Add(new OrdenesDModels
                {
                    codigo = dr[0].ToString(),
                    pendiente = Double.Parse(dr[1].ToString()),
                    unidad = dr[2].ToString(),
                    detalle = dr[3].ToString(),
                    observacion = dr[4].ToString(),
                    precio = Double.Parse(dr[5].ToString()),
                    desc1 = Double.Parse(dr[6].ToString()),
                    valor = Double.Parse(dr[7].ToString()),
                    ex = Int32.Parse(dr[8].ToString()),
                });
            }

            return View(clist);
        }
        /// <summary>
        /// Opens the receipt entry page with the VAT rate for the client. Without a logged-in user
        /// code it clears the session and returns ret = -1 as JSON instead.
        /// </summary>
        public ActionResult RecepcionInsumo()
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(new { ret = -1 }, JsonRequestBehavior.AllowGet);
            }

            // 19 is the starting rate. The datos_iva table is created empty here, so the loop body
            // does not run and the 19 stands.
            double porc_iva = 19;
            DataTable datos_iva = new DataTable();
           
            foreach (DataRow dr in datos_iva.Rows)
            {
                porc_iva = Double.Parse(dr[0].ToString());
            }
            // Turns the percentage into a fraction: 19 becomes 0.19.
            porc_iva = porc_iva / 100;
            // Replacing the comma gives a dot separator whatever the server culture. For example,
            // "0,19" under a comma-decimal culture becomes "0.19".
            ViewData["porc_iva"] = porc_iva.ToString().Replace(",", ".");
            return View();
        }

    }

}
