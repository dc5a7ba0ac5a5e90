/*
 * Serves the sales reports. Page actions only check the login and return a view. Data actions
 * query MySQL for orders (pedidos, with their detail lines in pedidosd) or for the sales book, and
 * return the result as JSON, as a partial-view model, or as an Excel download built with
 * ClosedXML. Every action first looks for ss_UsuarioCodigo in the session and answers -1 when it
 * is missing. Every query is wrapped in the shared conexion helper's conectar and cerrar calls.
 * The Excel actions share one title, picture and header layout, and each one saves the workbook
 * under ~/Upload/Excel/, reads the bytes back, deletes the file and returns the bytes, writing any
 * exception message to a wow_error file in that folder.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using NormeRia.Clases;
using NormeRia.Models;

using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace NormeRia.Controllers
{
    public class InformesController : Controller
    {
        /// <summary>
        /// One helper per controller instance, shared by all its actions. Each query runs between
        /// its conectar and cerrar calls. It exposes con, which conectar opens, and conem, which
        /// conectar_norvidex opens. Excel_Comisiones_Vendedores reads its seller list from conem
        /// and runs the order queries on con.
        /// </summary>
        Clase_Conexion conexion = new Clase_Conexion();
        Clase_ValidaSesion Sesion = new Clase_ValidaSesion();

        /// <summary>
        /// Resolves nombre inside carpeta and returns the absolute path, or throws
        /// ArgumentException when the result would land outside that folder. The Excel exports
        /// build nombre from the request's date strings, so this check is what keeps those strings
        /// from sending the write to another place.
        /// </summary>
        private static string RutaDentroDe(string carpeta, string nombre)
        {
            string baseCompleta = System.IO.Path.GetFullPath(carpeta);
            // The trailing separator matters for the prefix test below. With a base of
            // C:\site\Upload\Excel and no separator, a resolved path such as
            // C:\site\Upload\ExcelOld\f.xlsx would still start with the base and pass.
            if (!baseCompleta.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseCompleta += System.IO.Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses ".." segments, so the test sees the real target. When nombre
            // is itself rooted, Path.Combine returns it unchanged, and the test then rejects it
            // unless it already lies under the base.
            string ruta = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseCompleta, nombre));
            // The comparison ignores case, in line with Windows path handling. Example: with base
            // C:\site\Upload\Excel\, a name that resolves to C:\site\Upload\x.xlsx fails this test
            // and throws.
            if (!ruta.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nombre de archivo no válido");
            }
            return ruta;
        }

        /// <summary>
        /// Only checks the session and returns the chart page with its title; it runs no query.
        /// </summary>
        public ActionResult Grafico_1()
        {
            // With no logged-in user, the session is abandoned and cleared, the
            // forms-authentication ticket is removed, and the session id cookie is overwritten
            // with an empty value, so the browser stops sending the old id. The caller gets -1 as
            // JSON, which needs AllowGet because this action answers GET.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Grafico de Ventas por Comuna";
            return View();
        }
        /// <summary>
        /// Returns sales per delivery commune between two dates as JSON. mensaje holds one entry
        /// per commune, with ejeY as the summed value and ejeX as the commune, largest first.
        /// tventa is the total over all communes. Without a session it returns a plain -1; a POST
        /// needs no AllowGet.
        /// </summary>
        [HttpPost]
        public ActionResult datosGrafico_1(string fechainicio, string fechacorte)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1);
            }
            int tvendido = 0;
            // Both dates are parsed with the server's current culture and rewritten as yyyy-MM-dd
            // for the query. This runs before the try, so a date that cannot be parsed raises
            // FormatException to the caller instead of reaching the catch below.
            fechainicio = DateTime.Parse(fechainicio).ToString("yyyy-MM-dd");
            fechacorte = DateTime.Parse(fechacorte).ToString("yyyy-MM-dd");
            DataTable dt = new DataTable();
            List<GraficoBarrasModels> objModelsmini = new List<GraficoBarrasModels>();
            try
            {
                // Detail values are summed per pedidos.comunaenvio (GROUP BY 2) and ordered by
                // that sum, descending (ORDER BY 1). Because the WHERE tests pedidos.fecha, detail
                // lines with no matching order header drop out even though the join is LEFT.
                string sql = "SELECT SUM(pedidosd.valor) AS ventas,pedidos.comunaenvio FROM pedidosd left JOIN pedidos ON pedidosd.registro=pedidos.registro  WHERE pedidos.fecha>=@fechainicio AND pedidos.fecha<=@fechacorte  GROUP BY 2 ORDER BY 1 DESC";
                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@fechainicio", fechainicio);
                adapter.SelectCommand.Parameters.AddWithValue("@fechacorte", fechacorte);
                conexion.cerrar();
                DataTable dtblValor = new DataTable();
                adapter.Fill(dtblValor);
                // Each row adds its sum to tvendido as well as producing a bar, so tventa equals
                // the sum of all ejeY values. For example, communes at 500 and 300 give bars of
                // 500 and 300 and a tventa of 800. With no rows, mensaje is empty and tventa is 0.
                foreach (DataRow row in dtblValor.Rows)
                {
                    tvendido += int.Parse(row[0].ToString());
                    objModelsmini.Add(new GraficoBarrasModels
                    {
                        ejeY = int.Parse(row[0].ToString()),
                        ejeX = (row[1].ToString())
                    });
                }
            }
            catch (Exception ex)
            {
                return View(ex.Message);
            }
            return Json(new { mensaje = objModelsmini.ToList(), tventa = tvendido }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Partial view of sales per product family for the company stored in ss_Empresa. The model
        /// has one GraficoBarrasModels per family, with ejeY as the summed value and ejeX as the
        /// family name, largest first. ViewData["TOTAL"] carries the sum over all families.
        /// </summary>
        public ActionResult partialGrafico_1(string fechainicio, string fechacorte)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            // ss_Empresa is read with ToString outside the try, so a session that has a user code
            // but no company throws NullReferenceException here.
            string empresa=Session["ss_Empresa"].ToString();
            fechainicio = DateTime.Parse(fechainicio).ToString("yyyy-MM-dd");
            fechacorte = DateTime.Parse(fechacorte).ToString("yyyy-MM-dd");
            double mtotal = 0;
            DataTable dt = new DataTable();
            List<GraficoBarrasModels> objModelsmini = new List<GraficoBarrasModels>();
            try
            {
                // Only sales-book entries of the session company with tipomov 'V' are joined, and
                // they are dated by libro.fechadoc. Detail lines whose product or family has no
                // match drop out through the inner joins. Rows are grouped by family code (column
                // 3), while the label shown is the family name (column 2).
                string sql = "SELECT SUM(librod.valor) AS ventas,familias.nombre,productos.familia FROM librod INNER JOIN productos ON librod.codigo=productos.codigo INNER JOIN familias ON productos.familia=familias.codigo INNER JOIN libro ON librod.registro=libro.registro and libro.empresa= @empresa and libro.tipomov='V' WHERE libro.fechadoc>=@fechainicio AND libro.fechadoc<=@fechacorte GROUP BY 3 ORDER BY 1 DESC";
                conexion.conectar();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conexion.con);
                adapter.SelectCommand.Parameters.AddWithValue("@empresa", empresa);
                adapter.SelectCommand.Parameters.AddWithValue("@fechainicio", fechainicio);
                adapter.SelectCommand.Parameters.AddWithValue("@fechacorte", fechacorte);
                conexion.cerrar();
                DataTable dtblValor = new DataTable();
                adapter.Fill(dtblValor);
                foreach (DataRow row in dtblValor.Rows)
                {
                    objModelsmini.Add(new GraficoBarrasModels
                    {
                        ejeY = int.Parse(row[0].ToString()),
                        ejeX = (row[1].ToString())
                    });
                    // mtotal ends as the sum of every family row. With no rows it stays 0 and the
                    // view receives an empty list.
                    mtotal += double.Parse(row[0].ToString());
                }
            }
            catch (Exception ex)
            {
                return View(ex.Message);
            }
            ViewData["TOTAL"] = mtotal;
            return View(objModelsmini.ToList());
        }

        //************************************************************************************************
        // INFORME EXCEL
        //************************************************************************************************
        public ActionResult Exportador_Excel()
        {
            // Same logout-and-return -1 sequence as Grafico_1, then the export page is returned
            // with its title.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Exportador Excel";
            return View();
        }

        //************************************************************************************************
        // INFORME EXCEL EN MODALPOPUP
        //************************************************************************************************
        [HttpGet]
        public ActionResult Excel_Historico(string fechai, string fechac)
        {
            // Builds a detailed workbook with one row per order detail line for orders dated from
            // fechai to fechac, and returns it as Pedidos-{fechai}-{fechac}.xlsx. The date strings
            // go into the query parameters, the title and the file name exactly as received,
            // without being parsed. Without a session it returns -1 as JSON.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            //MODO DE LISTADO EN EXCEL CON TODOS LOS DETALLES
            string mpath = Server.MapPath("~/Upload/Excel/");
            // merror only carries the exception message into the wow_error file.
            string merror = "";
            try
            {
                //configuracion
                const int mcletra = 10;

                // MapPath already returns a physical path; it is mapped a second time only if a
                // tilde is still present in it.
                if (mpath.Contains("~"))
                {
                    mpath = Server.MapPath(mpath);
                }
                string nombre = "Pedidos-" + fechai + "-" + fechac + ".xlsx";
                // When the date strings would move the file outside the export folder, this throws
                // before anything is built, and the catch below handles it.
                string mparchivo = RutaDentroDe(mpath, nombre);

                var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Libro");

                // mcolumnas is the number of table columns. mcolumna, one more than that, is used
                // as an exclusive loop bound, so the header loops cover columns 1 through 13.
                const int mcolumnas = 13;
               
                // titulo del archivo en D1
                worksheet.Cell(1, 4).Value = "PEDIDOS " + fechai + " al " + fechac;
                worksheet.Cell(1, 4).Style.Font.FontSize = 14;
                worksheet.Cell(1, 4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Cell(1, 4).Style.Font.Bold = true;
                // The title in D1 is merged across D1:J1 so a long date range is not clipped by
                // column D's width.
                worksheet.Range("D1:J1").Row(1).Merge();

                string mcimagen = "~/images/ZenreRex.png";
                if (mcimagen.Contains("~"))
                {
                    mcimagen = Server.MapPath(mcimagen);
                }
                // The picture is anchored at A1 at 65 by 65 pixels. Rows 1 and 2 get a height of
                // 45 so the picture and title have room above the header row 3.
                IXLPicture image = worksheet.AddPicture(mcimagen).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                IXLRows _rows = worksheet.Rows("1");
                _rows.Height = 45;
                _rows = worksheet.Rows("2");
                _rows.Height = 45;

                //-----------------------------------------------
                //CABECERA DE LA TABLA
                //-----------------------------------------------
                int mFilaInicio = 3;
                // Data rows start at 4, because mFilaInicio starts on the header row 3 and is
                // incremented before each row is written.
                int mcolumna = mcolumnas + 1;
                worksheet.Style.Font.SetFontName("Arial");
                //nombres de cabecera
                worksheet.Cell(3, 1).Value = "#Pedido";
                worksheet.Cell(3, 2).Value = "Fecha";
                worksheet.Cell(3, 3).Value = "Cliente";
                worksheet.Cell(3, 4).Value = "Direccion";
                worksheet.Cell(3, 5).Value = "Comuna";
                worksheet.Cell(3, 6).Value = "Total";
                worksheet.Cell(3, 7).Value = "Codigo";
                worksheet.Cell(3, 8).Value = "Cantidad";
                worksheet.Cell(3, 9).Value = "Um";
                worksheet.Cell(3, 10).Value = "Detalle";
                worksheet.Cell(3, 11).Value = "Precio";
                worksheet.Cell(3, 12).Value = "Valor";
                worksheet.Cell(3, 13).Value = "Costo";
                // This loop sets font size, wrapping and the orange fill on the header cells. The
                // next loop sets alignment, bold, colour and a thick border on the same cells, so
                // both loops must keep the same bound.
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Font.FontSize = mcletra;
                    worksheet.Cell(3, hilera).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, hilera).Style.Fill.BackgroundColor = XLColor.Orange;
                }
                _rows = worksheet.Rows("3");
                _rows.Height = 33;
                //estilo de cabecera
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    worksheet.Cell(3, hilera).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Top);
                    worksheet.Cell(3, hilera).Style.Font.Bold = true;
                    worksheet.Cell(3, hilera).Style.Font.FontColor = XLColor.Black;
                    worksheet.Cell(3, hilera).Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                }

                DataTable dt = new DataTable();
                string sql = "";
                sql += " SELECT";
                sql += " pedidos.registro,";
                sql += " DATE_FORMAT(pedidos.fecha ,'%d/%m/%Y') AS fecha,";
                sql += " pedidos.cliente,";
                sql += " pedidos.direccionenvio,";
                sql += " pedidos.comunaenvio,";
                sql += " pedidos.total,";
                sql += " pedidosd.codigo,";
                sql += " pedidosd.cantidadreal as cantidad,";
                sql += " pedidosd.unidad,";
                sql += " pedidosd.detalle,";
                sql += " pedidosd.precio,";
                sql += " pedidosd.valor,";
                sql += " round(pedidosd.cantidadreal*pedidosd.costo) as costo";
                // The LEFT JOIN keeps orders that have no detail lines, and each such order yields
                // one row with empty detail columns. Line cost is cantidadreal times unit cost,
                // rounded to a whole number.
                sql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro";
                // Sorting by registro keeps all lines of one order together, and each line repeats
                // the order's date, client, address, commune and total.
                sql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac  order by registro";
                conexion.conectar();
                // The using blocks dispose the command and the reader. conexion.cerrar runs after
                // the reader has been closed and before the command is disposed.
                using (MySqlCommand comando = new MySqlCommand(sql, conexion.con))
                {
                    comando.CommandType = CommandType.Text;
                    comando.Parameters.AddWithValue("@fechai", fechai);
                    comando.Parameters.AddWithValue("@fechac", fechac);
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        //de la sentencia se toman los atributos ya defimitivos
                        while (reader.Read())
                        {
                            // Columns are read by name and turned into text, so database NULLs
                            // become empty strings through DBNull.ToString. The quantity is kept
                            // as the raw object, so its cell receives the database value itself
                            // rather than text.
                            string _registro = reader["registro"].ToString();
                            string _fecha = reader["fecha"].ToString();
                            string _cliente = reader["cliente"].ToString();
                            string _direccionenvio = reader["direccionenvio"].ToString();
                            string _comunaenvio = reader["comunaenvio"].ToString();
                            string _total = reader["total"].ToString();
                            string _codigo = reader["codigo"].ToString();
                            object _cantidad = reader["cantidad"];
                            string _unidad = reader["unidad"].ToString();
                            string _detalle = reader["detalle"].ToString();
                            string _precio = reader["precio"].ToString();
                            string _valor = reader["valor"].ToString();
                            string _costo = reader["costo"].ToString();

                            //grabando en el archivo
                            mFilaInicio = mFilaInicio + 1;
                            worksheet.Cell(mFilaInicio, 1).Value = _registro;
                            worksheet.Cell(mFilaInicio, 2).Value = _fecha;
                            worksheet.Cell(mFilaInicio, 3).Value = _cliente;
                            worksheet.Cell(mFilaInicio, 4).Value = _direccionenvio;
                            worksheet.Cell(mFilaInicio, 5).Value = _comunaenvio;
                            worksheet.Cell(mFilaInicio, 6).Value = _total;
                            worksheet.Cell(mFilaInicio, 7).Value = _codigo;
                            worksheet.Cell(mFilaInicio, 8).Value = _cantidad;
                            worksheet.Cell(mFilaInicio, 9).Value = _unidad;
                            worksheet.Cell(mFilaInicio, 10).Value = _detalle;
                            worksheet.Cell(mFilaInicio, 11).Value = _precio;
                            worksheet.Cell(mFilaInicio, 12).Value = _valor;
                            worksheet.Cell(mFilaInicio, 13).Value = _costo;
                            // Columns 11 to 13 (Precio, Valor, Costo) get a thousands-separated
                            // whole-number format and right alignment. The loop stops before
                            // mcolumna, which is 14.
                            for (int columna = 11; columna < mcolumna; columna++)
                            {
                                worksheet.Cell(mFilaInicio, columna).Style.NumberFormat.Format = "#,##0";
                                worksheet.Cell(mFilaInicio, columna).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                            }


                        }
                    }
                    conexion.cerrar();
                }

                // Column widths are fitted to content first and then overridden. Columns B to F
                // and K to M end at the fixed widths, and the others keep their fitted size.
                worksheet.Columns().AdjustToContents();
                worksheet.Columns("B").Width = 15.29;
                worksheet.Columns("C").Width = 30.29; worksheet.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("D").Width = 30.29; worksheet.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("E").Width = 15.29; 
                worksheet.Columns("F").Width = 15.29;
                worksheet.Columns("K").Width = 15.29;
                worksheet.Columns("L").Width = 15.29;
                worksheet.Columns("M").Width = 15.29;

                // The workbook is written to disk and read straight back. The file is deleted
                // before responding, so the folder does not fill up. The browser receives the
                // bytes as an attachment named nombre.
                workbook.SaveAs(mparchivo);
                byte[] bytes = System.IO.File.ReadAllBytes(mparchivo);
                System.IO.File.Delete(mparchivo);
                return File(bytes, "application/octet-stream", nombre);                
            }
            catch (Exception ex)
            {
                // Any failure, such as a rejected file name, a missing picture or a query error,
                // overwrites wow_error in the export folder with just the message. Returning null
                // makes MVC send an empty response.
                merror = ex.Message;
                System.IO.File.WriteAllText(mpath + "wow_error", merror);
                return null;
            }
        }

        /// <summary>
        /// Builds a summary workbook with one row per order phone number, showing client, address,
        /// commune, summed sale, summed cost and margin percentage for orders between the dates.
        /// The file name is the same as in Excel_Historico, so both downloads share a name for the
        /// same dates.
        /// </summary>
        public ActionResult Excel_Historico_Resumen(string fechai, string fechac)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            //MODO DE LISTADO EN EXCEL CON RESUMEN
            string mpath = Server.MapPath("~/Upload/Excel/");
            string merror = "";
            try
            {
                //configuracion
                const int mcletra = 10;

                if (mpath.Contains("~"))
                {
                    mpath = Server.MapPath(mpath);
                }
                string nombre = "Pedidos-" + fechai + "-" + fechac + ".xlsx";
                string mparchivo = RutaDentroDe(mpath, nombre);

                var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Libro");
                // Nine columns get header styling, but titles and data go only in columns 2 to 8;
                // column A holds only the picture.
                const int mcolumnas = 9;

                // titulo del archivo en D1
                worksheet.Cell(1, 4).Value = "PEDIDOS " + fechai + " al " + fechac;
                worksheet.Cell(1, 4).Style.Font.FontSize = 14;
                worksheet.Cell(1, 4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Cell(1, 4).Style.Font.Bold = true;
                worksheet.Range("C2:J1").Row(1).Merge();

                string mcimagen = "~/images/ZenreRex.png";
                if (mcimagen.Contains("~"))
                {
                    mcimagen = Server.MapPath(mcimagen);
                }
                IXLPicture image = worksheet.AddPicture(mcimagen).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                IXLRows _rows = worksheet.Rows("1");
                _rows.Height = 45;
                _rows = worksheet.Rows("2");
                _rows.Height = 45;

                //-----------------------------------------------
                //CABECERA DE LA TABLA
                //-----------------------------------------------
                int mFilaInicio = 3;
                int mcolumna = mcolumnas + 1;
                worksheet.Style.Font.SetFontName("Arial");
                //nombres de cabecera
                worksheet.Cell(3, 2).Value = "Telefono";
                worksheet.Cell(3, 3).Value = "Cliente";
                worksheet.Cell(3, 4).Value = "Direccion";
                worksheet.Cell(3, 5).Value = "Comuna";
                worksheet.Cell(3, 6).Value = "Total";
                worksheet.Cell(3, 7).Value = "Costo";
                worksheet.Cell(3, 8).Value = "Margen";
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Font.FontSize = mcletra;
                    worksheet.Cell(3, hilera).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, hilera).Style.Fill.BackgroundColor = XLColor.Orange;
                }
                _rows = worksheet.Rows("3");
                _rows.Height = 33;
                //estilo de cabecera
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    worksheet.Cell(3, hilera).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Top);
                    worksheet.Cell(3, hilera).Style.Font.Bold = true;
                    worksheet.Cell(3, hilera).Style.Font.FontColor = XLColor.Black;
                    worksheet.Cell(3, hilera).Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                }

                DataTable dt = new DataTable();
                string sql = "";
                sql += " SELECT";
                sql += " pedidos.telefono,";
                sql += " pedidos.cliente,";
                sql += " pedidos.direccionenvio,";
                sql += " pedidos.comunaenvio,";
                // Here total and costo are sums over the detail lines of the grouped orders, not
                // the pedidos.total header value.
                sql += " sum(pedidosd.valor) as total,";
                sql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo";
                sql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro";
                // Grouping by column 1 merges every order with the same telefono into one row, and
                // client, address and commune come from one of those orders. Rows are ordered by
                // client name.
                sql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac  group by 1 order by 2";
                conexion.conectar();
                using (MySqlCommand comando = new MySqlCommand(sql, conexion.con))
                {
                    comando.CommandType = CommandType.Text;
                    comando.Parameters.AddWithValue("@fechai", fechai);
                    comando.Parameters.AddWithValue("@fechac", fechac);
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(comando))
                    {
                        using (MySqlDataReader reader = comando.ExecuteReader())
                        {
                            //de la sentencia se toman los atributos ya defimitivos
                            while (reader.Read())
                            {
                                string _telefono = reader["telefono"].ToString();
                                string _cliente = reader["cliente"].ToString();
                                string _direccionenvio = reader["direccionenvio"].ToString();
                                string _comunaenvio = reader["comunaenvio"].ToString();
                                string _total = reader["total"].ToString();
                                string _costo = reader["costo"].ToString();

                                // The margin is the share of the summed sale left after cost,
                                // rounded to a whole percentage. A total of 1000 with a cost of
                                // 750 gives (1000 − 750) / 1000 × 100 = 25. A phone whose orders
                                // have no detail lines sums to NULL, which reads as an empty
                                // string, and gets a margin of 0.
                                double _margen = _total == "" ? 0 : Math.Round(((Convert.ToDouble(_total) - Convert.ToDouble(_costo)) / Convert.ToDouble(_total) * 100));

                                //grabando en el archivo
                                mFilaInicio = mFilaInicio + 1;

                                worksheet.Cell(mFilaInicio, 2).Value = _telefono;
                                worksheet.Cell(mFilaInicio, 3).Value = _cliente;
                                worksheet.Cell(mFilaInicio, 4).Value = _direccionenvio;
                                worksheet.Cell(mFilaInicio, 5).Value = _comunaenvio;
                                worksheet.Cell(mFilaInicio, 6).Value = _total; worksheet.Cell(mFilaInicio, 6).Style.NumberFormat.Format = "#,##0"; worksheet.Cell(mFilaInicio, 6).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                worksheet.Cell(mFilaInicio, 7).Value = _costo; worksheet.Cell(mFilaInicio, 7).Style.NumberFormat.Format = "#,##0"; worksheet.Cell(mFilaInicio, 7).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                // The margin cell uses two decimals, so a whole-number margin of
                                // 25 shows as 25.00.
                                worksheet.Cell(mFilaInicio, 8).Value = _margen; worksheet.Cell(mFilaInicio, 8).Style.NumberFormat.Format = "#,##0.00"; worksheet.Cell(mFilaInicio, 8).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

                            }
                        }
                    }
                    conexion.cerrar();
                }

                // Same fit-then-override of widths as the detailed export, with C and D widened
                // for client and address.
                worksheet.Columns().AdjustToContents();
                worksheet.Columns("B").Width = 15.29;
                worksheet.Columns("C").Width = 45.29; worksheet.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("D").Width = 65.29; worksheet.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("E").Width = 25.29;
                worksheet.Columns("F").Width = 15.29;
                worksheet.Columns("K").Width = 15.29;
                worksheet.Columns("L").Width = 15.29;
                worksheet.Columns("M").Width = 15.29;

                // Same save, read back, delete and return sequence as Excel_Historico.
                workbook.SaveAs(mparchivo);
                byte[] bytes = System.IO.File.ReadAllBytes(mparchivo);
                System.IO.File.Delete(mparchivo);
                return File(bytes, "application/octet-stream", nombre);
            }
            catch (Exception ex)
            {
                // Errors go to the same wow_error file and produce an empty response.
                merror = ex.Message;
                System.IO.File.WriteAllText(mpath + "wow_error", merror);
                return null;
            }
        }

        //************************************************************************************************
        // INFORME EXCEL PARA COMISIONES DE OPERARIOS
        //************************************************************************************************
        public ActionResult Exportador_Excel_Comisiones_Operarios()
        {
            // Same logout sequence as Grafico_1 before returning the commissions export page.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Exportador Excel Comisiones";
            return View();
        }

        /// <summary>
        /// Builds a workbook with one row per order between the dates, showing order number, date,
        /// client, box count and operator name. Rows are ordered by operator name, so each
        /// operator's orders are contiguous. Without a session it returns -1 as JSON.
        /// </summary>
        public ActionResult Excel_Comisiones_Operarios(string fechai, string fechac)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            //MODO DE LISTADO EN EXCEL CON TODOS LOS DETALLES
            string mpath = Server.MapPath("~/Upload/Excel/");
            string merror = "";
            try
            {
                //configuracion
                const int mcletra = 10;

                if (mpath.Contains("~"))
                {
                    mpath = Server.MapPath(mpath);
                }
                string nombre = "Pedidos-" + fechai + "-" + fechac + ".xlsx";
                string mparchivo = RutaDentroDe(mpath, nombre);

                var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Libro");

                // Six columns get header styling, and the titles go in columns 2 to 6.
                const int mcolumnas = 6;

                // titulo del archivo en D1
                worksheet.Cell(1, 4).Value = "PEDIDOS PARA COMISIONES OPERARIOS " + fechai + " al " + fechac;
                worksheet.Cell(1, 4).Style.Font.FontSize = 14;
                worksheet.Cell(1, 4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Cell(1, 4).Style.Font.Bold = true;

                string mcimagen = "~/images/ZenreRex.png";
                if (mcimagen.Contains("~"))
                {
                    mcimagen = Server.MapPath(mcimagen);
                }
                IXLPicture image = worksheet.AddPicture(mcimagen).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                IXLRows _rows = worksheet.Rows("1");
                _rows.Height = 45;
                _rows = worksheet.Rows("2");
                _rows.Height = 45;

                //-----------------------------------------------
                //CABECERA DE LA TABLA
                //-----------------------------------------------
                int mFilaInicio = 3;
                int mcolumna = mcolumnas + 1;
                worksheet.Style.Font.SetFontName("Arial");
                //nombres de cabecera
                worksheet.Cell(3, 2).Value = "#Pedido";
                worksheet.Cell(3, 3).Value = "Fecha";
                worksheet.Cell(3, 4).Value = "Cliente";
                worksheet.Cell(3, 5).Value = "Cajas";
                worksheet.Cell(3, 6).Value = "Operario";
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Font.FontSize = mcletra;
                    worksheet.Cell(3, hilera).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, hilera).Style.Fill.BackgroundColor = XLColor.Orange;
                }
                _rows = worksheet.Rows("3");
                _rows.Height = 33;
                // Bold is set once on the whole of row 3 rather than cell by cell; this sheet adds
                // no header borders or alignment.
                _rows.Style.Font.Bold = true;

                DataTable dt = new DataTable();
                string sql = "";
                sql += " SELECT";
                sql += " pedidos.registro,";
                sql += " DATE_FORMAT(pedidos.fecha ,'%d/%m/%Y') AS fecha,";
                sql += " pedidos.cliente,";
                sql += " pedidos.cajas,";
                // The operator name comes from a subquery on operarios matched by code. An order
                // whose operator code has no match gets NULL, which is written as an empty cell.
                sql += " (select nombre from operarios where codigo=pedidos.operario) as operario";
                sql += " from pedidos ";
                // ORDER BY 5 refers to the operator column, which groups the rows by operator
                // name.
                sql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac  order by 5";
                conexion.conectar();
                using (MySqlCommand comando = new MySqlCommand(sql, conexion.con))
                {
                    comando.CommandType = CommandType.Text;
                    comando.Parameters.AddWithValue("@fechai", fechai);
                    comando.Parameters.AddWithValue("@fechac", fechac);
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(comando))
                    {
                        using (MySqlDataReader reader = comando.ExecuteReader())
                        {
                            //de la sentencia se toman los atributos ya defimitivos
                            while (reader.Read())
                            {
                                string _registro = reader["registro"].ToString();
                                string _fecha = reader["fecha"].ToString();
                                string _cliente = reader["cliente"].ToString();
                                string _cajas = reader["cajas"].ToString();
                                string _operario = reader["operario"].ToString();

                                //grabando en el archivo
                                mFilaInicio = mFilaInicio + 1;

                                worksheet.Cell(mFilaInicio, 2).Value = _registro;
                                worksheet.Cell(mFilaInicio, 3).Value = _fecha;
                                worksheet.Cell(mFilaInicio, 4).Value = _cliente;
                                // The box count is shown with two decimals and right-aligned.
                                worksheet.Cell(mFilaInicio, 5).Value = _cajas; worksheet.Cell(mFilaInicio, 5).Style.NumberFormat.Format = "#,##0.00"; worksheet.Cell(mFilaInicio, 5).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                worksheet.Cell(mFilaInicio, 6).Value = _operario;
                            }
                        }
                    }
                    conexion.cerrar();
                }

                worksheet.Columns().AdjustToContents();
                worksheet.Columns("B").Width = 15.29;
                worksheet.Columns("C").Width = 30.29; worksheet.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("D").Width = 30.29; worksheet.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("E").Width = 15.29;
                
                // Same save, read back, delete and return sequence as the other exports.
                workbook.SaveAs(mparchivo);
                byte[] bytes = System.IO.File.ReadAllBytes(mparchivo);
                System.IO.File.Delete(mparchivo);
                return File(bytes, "application/octet-stream", nombre);

            }
            catch (Exception ex)
            {
                // Errors overwrite wow_error with the message and produce an empty response.
                merror = ex.Message;
                System.IO.File.WriteAllText(mpath + "wow_error", merror);
                return null;
            }
        }

        //************************************************************************************************
        // INFORME EXCEL PARA COMISIONES DE VENDEDORES
        //************************************************************************************************
        public ActionResult Exportador_Excel_Comisiones_Vendedores()
        {
            // Same logout sequence as Grafico_1 before returning the seller commissions export
            // page.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Exportador Excel Comisiones";
            return View();
        }

        /// <summary>
        /// Builds a workbook listing, seller by seller, every order of that seller between the
        /// dates, with its total, margin percentage and the seller's comision1 value. Sellers are
        /// read on conem, and for each seller a second query on con fetches that seller's orders,
        /// so both connections are open while the outer reader is still moving.
        /// </summary>
        public ActionResult Excel_Comisiones_Vendedores(string fechai, string fechac)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            //MODO DE LISTADO EN EXCEL CON TODOS LOS DETALLES
            string mpath = Server.MapPath("~/Upload/Excel/");
            string merror = "";
            try
            {
                //configuracion
                const int mcletra = 10;

                if (mpath.Contains("~"))
                {
                    mpath = Server.MapPath(mpath);
                }
                string nombre = "Pedidos-" + fechai + "-" + fechac + ".xlsx";
                string mparchivo = RutaDentroDe(mpath, nombre);

                var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Libro");

                // Seven columns, titled 1 through 7, so column A holds the seller name under the
                // picture.
                const int mcolumnas = 7;

                // titulo del archivo en D1
                worksheet.Cell(1, 4).Value = "PEDIDOS PARA COMISIONES VENDEDORES " + fechai + " al " + fechac;
                worksheet.Cell(1, 4).Style.Font.FontSize = 14;
                worksheet.Cell(1, 4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Cell(1, 4).Style.Font.Bold = true;

                string mcimagen = "~/images/ZenreRex.png";
                if (mcimagen.Contains("~"))
                {
                    mcimagen = Server.MapPath(mcimagen);
                }
                IXLPicture image = worksheet.AddPicture(mcimagen).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                IXLRows _rows = worksheet.Rows("1");
                _rows.Height = 45;
                _rows = worksheet.Rows("2");
                _rows.Height = 45;

                //-----------------------------------------------
                //CABECERA DE LA TABLA
                //-----------------------------------------------
                int mFilaInicio = 3;
                int mcolumna = mcolumnas + 1;
                worksheet.Style.Font.SetFontName("Arial");
                //nombres de cabecera
                worksheet.Cell(3, 1).Value = "Vendedor";
                worksheet.Cell(3, 2).Value = "#Pedido";
                worksheet.Cell(3, 3).Value = "Fecha";
                worksheet.Cell(3, 4).Value = "Cliente";
                worksheet.Cell(3, 5).Value = "Total";
                worksheet.Cell(3, 6).Value = "Margen";
                worksheet.Cell(3, 7).Value = "%Comision";
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Font.FontSize = mcletra;
                    worksheet.Cell(3, hilera).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, hilera).Style.Fill.BackgroundColor = XLColor.Orange;
                }
                _rows = worksheet.Rows("3");
                _rows.Height = 33;
                _rows.Style.Font.Bold = true;

                DataTable dt = new DataTable();
                string sql = "";

                // The seller query has no filter or ORDER BY, so sellers appear in the order the
                // database returns them. A seller with no orders in the range adds no rows.
                sql += " SELECT";
                sql += " vendedores.referencia as codigo,";
                sql += " vendedores.nombre,";
                sql += " vendedores.comision1,";
                sql += " vendedores.comision2,";
                sql += " vendedores.comision3,";
                sql += " vendedores.comision4";
                sql += " from vendedores";

                // A MySQL connection allows only one open reader at a time, so the seller reader
                // stays on conem while each order query runs on con.
                conexion.conectar_norvidex();
                using (MySqlCommand comandoc = new MySqlCommand(sql, conexion.conem))
                {
                    comandoc.CommandType = CommandType.Text;
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(comandoc))
                    {
                        using (MySqlDataReader reader = comandoc.ExecuteReader())
                        {
                            //de la sentencia se toman los atributos ya definitivos
                            while (reader.Read())
                            {
                                string codigo = reader["codigo"].ToString();
                                string nombrevendedor = reader["nombre"].ToString();
                                // Only comision1 is carried to the sheet. It is written unchanged
                                // as the %Comision value on every order row of that seller.
                                object pcomision = reader["comision1"];                                

                                DataTable dt2 = new DataTable();

                                // sql is reused for the per-seller query. The seller command has
                                // already been executed, so overwriting the string does not affect
                                // the outer reader.
                                sql = "";
                                sql += " SELECT";
                                sql += " pedidos.registro,";
                                sql += " DATE_FORMAT(pedidos.fecha ,'%d/%m/%Y') AS fecha,";
                                sql += " pedidos.cliente,";
                                sql += " pedidos.total,";
                                sql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo,";
                                sql += " pedidos.vendedor";
                                sql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro ";
                                // Orders are matched by exact equality between pedidos.vendedor
                                // and the seller's referencia, and grouped by registro. Each order
                                // becomes one row whose costo sums its detail lines, while total
                                // is the order header value.
                                sql += " where pedidos.vendedor=@vendedor and pedidos.fecha>=@fechai and pedidos.fecha<=@fechac  group by registro order by 6";
                                // conectar and cerrar run once per seller, around that seller's
                                // order query.
                                conexion.conectar();
                                using (MySqlCommand comandod = new MySqlCommand(sql, conexion.con))
                                {
                                    comandod.CommandType = CommandType.Text;
                                    comandod.Parameters.AddWithValue("@fechai", fechai);
                                    comandod.Parameters.AddWithValue("@fechac", fechac);
                                    comandod.Parameters.AddWithValue("@vendedor", codigo);
                                    using (MySqlDataAdapter adapterd = new MySqlDataAdapter(comandod))
                                    {
                                        using (MySqlDataReader readerd = comandod.ExecuteReader())
                                        {
                                            //de la sentencia se toman los atributos ya defimitivos
                                            while (readerd.Read())
                                            {
                                                string _registro = readerd["registro"].ToString();
                                                string _fecha = readerd["fecha"].ToString();
                                                string _cliente = readerd["cliente"].ToString();
                                                string _total = readerd["total"].ToString();
                                                // The margin is computed from the raw values and
                                                // rounded to two decimals, counting a NULL cost (an
                                                // order with no detail lines) as 0. A total of 2000
                                                // with a cost of 1500 gives 25.00; a total of 2000
                                                // with no lines gives 100.00.
                                                double pmargen = Math.Round((Convert.ToDouble(readerd["total"]) - (readerd["costo"] == DBNull.Value ? 0 : Convert.ToDouble(readerd["costo"]))) / Convert.ToDouble(readerd["total"]) * 100, 2);
                                              
                                                //grabando en el archivo
                                                mFilaInicio = mFilaInicio + 1;

                                                // The seller's name is repeated in column A on each
                                                // of that seller's order rows.
                                                worksheet.Cell(mFilaInicio, 1).Value = nombrevendedor;
                                                worksheet.Cell(mFilaInicio, 2).Value = _registro;
                                                worksheet.Cell(mFilaInicio, 3).Value = _fecha;
                                                worksheet.Cell(mFilaInicio, 4).Value = _cliente;
                                                worksheet.Cell(mFilaInicio, 5).Value = _total; worksheet.Cell(mFilaInicio, 5).Style.NumberFormat.Format = "#,##0"; worksheet.Cell(mFilaInicio, 5).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                                worksheet.Cell(mFilaInicio, 6).Value = pmargen; worksheet.Cell(mFilaInicio, 6).Style.NumberFormat.Format = "#,##0.00"; worksheet.Cell(mFilaInicio, 6).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                                worksheet.Cell(mFilaInicio, 7).Value = pcomision; worksheet.Cell(mFilaInicio, 7).Style.NumberFormat.Format = "#,##0.00"; worksheet.Cell(mFilaInicio, 7).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                                            }
                                        }
                                    }
                                    // con is closed after each seller's orders are written; the
                                    // next seller opens it again.
                                    conexion.cerrar();
                                }
                            }
                        }
                    }
                    // conem is closed only after every seller has been read.
                    conexion.cerrar_norvidex();
                }

                worksheet.Columns().AdjustToContents();
                worksheet.Columns("B").Width = 15.29;
                worksheet.Columns("C").Width = 30.29; worksheet.Columns("C").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("D").Width = 30.29; worksheet.Columns("D").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Columns("F").Width = 15.29;

                workbook.SaveAs(mparchivo);
                byte[] bytes = System.IO.File.ReadAllBytes(mparchivo);
                System.IO.File.Delete(mparchivo);
                return File(bytes, "application/octet-stream", nombre);

            }
            catch (Exception ex)
            {
                // Errors overwrite wow_error with the message and produce an empty response.
                merror = ex.Message;
                System.IO.File.WriteAllText(mpath + "wow_error", merror);
                return null;
            }
        }

        //************************************************************************************************
        // INFORME MARGENES COMUNAS EN MODALPOPUP
        //************************************************************************************************
        public ActionResult Margenes_Comunas()
        {
            // Same logout sequence as Grafico_1 before returning the commune margins page.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Margenes Comunas";
            return View();
        }

        /// <summary>
        /// Partial view listing, per product code, the quantity, sale value and cost summed over
        /// confirmed, non-cancelled orders (ok=1, anulado=0) between the dates, optionally limited
        /// to one commune. Descriptive columns such as detalle and unidad come from one of the
        /// grouped lines.
        /// </summary>
        public ActionResult partialMargenesComunas(string fechai, string fechac, string comuna)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            // An empty value and the words "Comuna" and "TODAS" all mean no commune filter.
            if (comuna == "" || comuna == "Comuna" || comuna == "TODAS") { comuna = ""; }
            List<PedidosDetalleModels> objModels = new List<PedidosDetalleModels>();
            string mSql = "";
            int mcosto = 0;
            DataTable dt = new DataTable();
            mSql += " SELECT";
            mSql += " pedidosd.codigo,";
            mSql += " pedidosd.detalle,";
            mSql += " sum(pedidosd.cantidadreal) as cantidad,";
            mSql += " pedidosd.unidad,";
            mSql += " sum(pedidosd.valor) venta,";
            mSql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo,";
            mSql += " pedidos.registro ";
            mSql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro ";
            mSql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac ";
            if (comuna == "")
            {
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 group by codigo";
            }
            else
            {
                // instr(...)>0 is a substring test, so the filter matches every order whose
                // delivery commune contains the given text anywhere, not only an exact name.
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 and instr(pedidos.comunaenvio,@comuna)>0  group by codigo";
            }

            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(mSql, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@fechai", fechai);
            adapter.SelectCommand.Parameters.AddWithValue("@fechac", fechac);
            // @comuna is added even when the SQL has no placeholder for it. A missing comuna
            // arrives as null, passes none of the checks above, and throws NullReferenceException
            // at Trim outside any try.
            adapter.SelectCommand.Parameters.AddWithValue("@comuna", comuna.Trim());
            adapter.Fill(dt);
            conexion.cerrar();

            foreach (DataRow row in dt.Rows)
            {
                // Orders with no detail lines form a group with a NULL code through the LEFT JOIN,
                // and that row is skipped.
                if (row[0] == DBNull.Value) { continue; }
                objModels.Add(new PedidosDetalleModels
                {
                    codigo = row[0].ToString(),
                    detalle = row[1].ToString(),
                    cantidad = Convert.ToDouble(row[2]),
                    unidad = row[3].ToString(),
                    valor = Convert.ToInt32(row[4]),
                    costo = Convert.ToInt32(row[5])
                });
            }
            string miok = "";
            return View(objModels.ToList());
        }

        //************************************************************************************************
        // INFORME MARGENES VENDEDORES
        //************************************************************************************************
        public ActionResult Margenes_Vendedores()
        {
            // Same logout sequence as Grafico_1 before returning the seller margins page.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Margenes Vendedores";
            return View();
        }

        /// <summary>
        /// Builds a workbook of per-product quantity, sale, cost and margin for confirmed,
        /// non-cancelled orders between the dates, optionally only for orders whose seller code
        /// contains vendedor. It uses the same query as partialMargenesVendedores. Without a
        /// session it returns -1 as JSON.
        /// </summary>
        [HttpGet]
        public ActionResult Excel_MargenesVendedores(string fechai, string fechac, string vendedor)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            string mpath = Server.MapPath("~/Upload/Excel/");
            string merror = "";
            try
            {
                //configuracion
                const int mcletra = 10;

                if (mpath.Contains("~"))
                {
                    mpath = Server.MapPath(mpath);
                }
                string nombre = "Pedidos-" + fechai + "-" + fechac + ".xlsx";
                string mparchivo = RutaDentroDe(mpath, nombre);

                var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Libro");
                const int mcolumnas = 8;
             
                // titulo del archivo en D1
                worksheet.Cell(1, 4).Value = "PEDIDOS " + fechai + " al " + fechac;
                worksheet.Cell(1, 4).Style.Font.FontSize = 14;
                worksheet.Cell(1, 4).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                worksheet.Cell(1, 4).Style.Font.Bold = true;
                worksheet.Range("D1:J1").Row(1).Merge();

                // This export anchors a different picture from the other exports at A1.
                string mcimagen = "~/Upload/logo_obtarix.png";
                if (mcimagen.Contains("~"))
                {
                    mcimagen = Server.MapPath(mcimagen);
                }
                IXLPicture image = worksheet.AddPicture(mcimagen).MoveTo(worksheet.Cell("A1")).WithSize(65, 65);
                IXLRows _rows = worksheet.Rows("1");
                _rows.Height = 45;
                _rows = worksheet.Rows("2");
                _rows.Height = 45;

                //-----------------------------------------------
                //CABECERA DE LA TABLA
                //-----------------------------------------------
                int mFilaInicio = 3;
                // Eight columns get header styling, and the titles go in columns 1 to 7.
                int mcolumna = mcolumnas + 1;

                worksheet.Style.Font.SetFontName("Arial");

                //nombres de cabecera
                worksheet.Cell(3, 1).Value = "Código";
                worksheet.Cell(3, 2).Value = "Nombre";
                worksheet.Cell(3, 3).Value = "Cantidad";
                worksheet.Cell(3, 4).Value = "Unidad";
                worksheet.Cell(3, 5).Value = "Venta";
                worksheet.Cell(3, 6).Value = "Costo";
                worksheet.Cell(3, 7).Value = "Margen";
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Font.FontSize = mcletra;
                    worksheet.Cell(3, hilera).Style.Alignment.WrapText = true;
                    worksheet.Cell(3, hilera).Style.Fill.BackgroundColor = XLColor.Orange;
                }

                _rows = worksheet.Rows("3");
                _rows.Height = 33;
                //estilo de cabecera
                for (int hilera = 1; hilera < mcolumna; hilera++)
                {
                    worksheet.Cell(3, hilera).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    worksheet.Cell(3, hilera).Style.Alignment.SetVertical(XLAlignmentVerticalValues.Top);
                    worksheet.Cell(3, hilera).Style.Font.Bold = true;
                    worksheet.Cell(3, hilera).Style.Font.FontColor = XLColor.Black;
                    worksheet.Cell(3, hilera).Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                }

                DataTable dt = new DataTable();
                string mSql = "";
                mSql += " SELECT";
                mSql += " pedidosd.codigo,";
                mSql += " pedidosd.detalle,";
                mSql += " sum(pedidosd.cantidadreal) as cantidad,";
                mSql += " pedidosd.unidad,";
                mSql += " sum(pedidosd.valor) venta,";
                mSql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo,";
                mSql += " pedidos.registro ";
                mSql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro ";
                // Product code 405 is left out. Because this condition is on pedidosd, orders with
                // no detail lines (NULL code) are excluded as well, despite the LEFT JOIN.
                mSql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac AND pedidosd.codigo!=405 ";
                if (vendedor == "")
                {
                    mSql += " and pedidos.ok=1 and pedidos.anulado=0 group by codigo";
                }
                else
                {
                    mSql += " and pedidos.ok=1 and pedidos.anulado=0 and instr(pedidos.vendedor,@vendedor)>0  group by codigo";
                }
                conexion.conectar();
                double _VALOR = 0;
                double _COSTO = 0;
                double _MARGEN = 0;
                using (MySqlCommand comando = new MySqlCommand(mSql, conexion.con))
                {
                    comando.CommandType = CommandType.Text;
                    comando.Parameters.AddWithValue("@fechai", fechai);
                    comando.Parameters.AddWithValue("@fechac", fechac);
                    // The seller text is trimmed before the substring match, so surrounding spaces
                    // do not block it.
                    comando.Parameters.AddWithValue("@vendedor", vendedor.Trim());
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        //de la sentencia se toman los atributos ya defimitivos
                        while (reader.Read())
                        {
                            string _codigo = reader["codigo"].ToString();
                            string _detalle = reader["detalle"].ToString();
                            object _cantidad = reader["cantidad"];
                            string _unidad = reader["unidad"].ToString();
                            string _venta = reader["venta"].ToString();
                            string _costo = reader["costo"].ToString();
                            // Whole-number margin per product: a sale of 400 with a cost of 300
                            // gives (400 − 300) / 400 × 100 = 25. It is written to column 7 as
                            // text.
                            double _margen = Math.Round(((Convert.ToDouble(_venta) - Convert.ToDouble(_costo)) / Convert.ToDouble(_venta) * 100));
                            _COSTO += Convert.ToDouble(_costo);
                            _VALOR += Convert.ToDouble(_venta);
                            _MARGEN = _MARGEN + _margen;

                            //grabando en el archivo
                            mFilaInicio = mFilaInicio + 1;
                            worksheet.Cell(mFilaInicio, 1).Value = _codigo;
                            worksheet.Cell(mFilaInicio, 2).Value = _detalle;
                            worksheet.Cell(mFilaInicio, 3).Value = _cantidad; worksheet.Cell(mFilaInicio, 3).Style.NumberFormat.Format = "#,##0.00"; worksheet.Cell(mFilaInicio, 3).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                            worksheet.Cell(mFilaInicio, 4).Value = _unidad;
                            worksheet.Cell(mFilaInicio, 5).Value = _venta; worksheet.Cell(mFilaInicio, 5).Style.NumberFormat.Format = "#,##0"; worksheet.Cell(mFilaInicio, 5).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                            worksheet.Cell(mFilaInicio, 6).Value = _costo; worksheet.Cell(mFilaInicio, 6).Style.NumberFormat.Format = "#,##0"; worksheet.Cell(mFilaInicio, 6).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                            worksheet.Cell(mFilaInicio, 7).Value = _margen.ToString(); worksheet.Cell(mFilaInicio, 7).Style.NumberFormat.Format = "#,##0"; worksheet.Cell(mFilaInicio, 7).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);


                        }
                    }
                    conexion.cerrar();
                }
                // Only fitted widths are used here; this export sets no fixed column widths.
                worksheet.Columns().AdjustToContents();
                workbook.SaveAs(mparchivo);
                byte[] bytes = System.IO.File.ReadAllBytes(mparchivo);
                System.IO.File.Delete(mparchivo);
                return File(bytes, "application/octet-stream", nombre);
            }
            catch (Exception ex)
            {
                // Errors overwrite wow_error with the message and produce an empty response.
                merror = ex.Message;
                System.IO.File.WriteAllText(mpath + "wow_error", merror);
                return null;
            }
        }

        /// <summary>
        /// Runs the same per-product query as Excel_MargenesVendedores and returns it as a
        /// PedidosDetalleModels list for a partial view, with sale and cost converted to whole
        /// numbers.
        /// </summary>
        public ActionResult partialMargenesVendedores(string fechai, string fechac, string vendedor)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            if (vendedor == "" || vendedor == "TODOS" || vendedor == "Vendedor") { vendedor = ""; }
            List<PedidosDetalleModels> objModels = new List<PedidosDetalleModels>();
            string mSql = "";
            DataTable dt = new DataTable();
            mSql += " SELECT";
            mSql += " pedidosd.codigo,";
            mSql += " pedidosd.detalle,";
            mSql += " sum(pedidosd.cantidadreal) as cantidad,";
            mSql += " pedidosd.unidad,";
            mSql += " sum(pedidosd.valor) venta,";
            mSql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo,";
            mSql += " pedidos.registro ";
            mSql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro ";
            mSql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac AND pedidosd.codigo!=405 ";
            if (vendedor == "")
            {
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 group by codigo";
            }
            else
            {
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 and instr(pedidos.vendedor,@vendedor)>0  group by codigo";
            }
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(mSql, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@fechai", fechai);
            adapter.SelectCommand.Parameters.AddWithValue("@fechac", fechac);
            adapter.SelectCommand.Parameters.AddWithValue("@vendedor", vendedor.Trim());
            adapter.Fill(dt);
            conexion.cerrar();
            // No NULL-code check is needed here, because the codigo!=405 condition already drops
            // rows without detail lines: a comparison with NULL never matches.
            foreach (DataRow row in dt.Rows)
            {
                objModels.Add(new PedidosDetalleModels
                {
                    codigo = row[0].ToString(),
                    detalle = row[1].ToString(),
                    cantidad = Convert.ToDouble(row[2]),
                    unidad = row[3].ToString(),
                    valor = Convert.ToInt32(row[4]),
                    costo = Convert.ToInt32(row[5])
                });
            }
            return View(objModels.ToList());
        }

        //************************************************************************************************
        // INFORME MARGENES CLIENTES EN MODALPOPUP
        //************************************************************************************************
        public ActionResult Margenes_Clientes()
        {
            // Same logout sequence as Grafico_1 before returning the client margins page.
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            ViewBag.Title = "Margenes Clientes";
            return View();
        }
        
        /// <summary>
        /// Partial view with one row per phone number for confirmed, non-cancelled orders between
        /// the dates. Each row gives the client name, summed sale, summed cost and the web flag,
        /// ordered by client name, optionally limited to clients whose name contains cliente.
        /// </summary>
        public ActionResult partialMargenesClientesResumen(string fechai, string fechac, string cliente)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            if (cliente == "" || cliente == "TODOS" || cliente == "Cliente") { cliente = ""; } else { cliente = cliente.Trim(); }
            List<PedidosMaestroModels> objModels = new List<PedidosMaestroModels>();
            string mSql = "";
            int mcosto = 0;
            DataTable dt = new DataTable();
            mSql += " SELECT";
            mSql += " pedidos.telefono,";
            mSql += " pedidos.cliente,";
            mSql += " sum(pedidosd.valor) venta,";
            mSql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo,";
            mSql += " pedidos.registro,";
            // web is cast to a signed integer, so the model receives its number as text.
            mSql += " CAST(pedidos.web AS SIGNED) AS web ";
            mSql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro ";
            mSql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac ";
            if (cliente == "")
            {
                // GROUP BY 1 is telefono, so all orders sharing a phone combine into one row even
                // under different client names, and the name shown comes from one of them.
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 group by 1 order by 2 asc";
            }
            else
            {
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 and instr(pedidos.cliente,@cliente)>0  group by 1 order by 2 asc";
            }
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(mSql, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@fechai", fechai);
            adapter.SelectCommand.Parameters.AddWithValue("@fechac", fechac);
            adapter.SelectCommand.Parameters.AddWithValue("@cliente", cliente);
            adapter.Fill(dt);
            conexion.cerrar();

            foreach (DataRow row in dt.Rows)
            {
                // A phone group whose orders have no detail lines has a NULL sale and is skipped.
                if (row[2] == DBNull.Value) { continue; }
                objModels.Add(new PedidosMaestroModels
                {
                    telefono = row[0].ToString(),
                    cliente = row[1].ToString(),
                    venta = Convert.ToInt32(row[2]),
                    costo = Convert.ToInt32(row[3]),
                    web = row[5].ToString()
                });
            }
            string miok = "";
            return View(objModels.ToList());
        }

        /// <summary>
        /// Partial view with per-product totals, using the same client filter and order conditions
        /// as partialMargenesClientesResumen.
        /// </summary>
        public ActionResult partialMargenesClientesDetalle(string fechai, string fechac, string cliente)
        {
            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                FormsAuthentication.SignOut();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                return Json(-1, JsonRequestBehavior.AllowGet);
            }
            if (cliente == "" || cliente == "TODOS" || cliente == "Cliente") { cliente = ""; } else { cliente = cliente.Trim(); }
            List<PedidosDetalleModels> objModels = new List<PedidosDetalleModels>();
            string mSql = "";
            int mcosto = 0;
            DataTable dt = new DataTable();
            mSql += " SELECT";
            mSql += " pedidosd.codigo,";
            mSql += " pedidosd.detalle,";
            mSql += " sum(pedidosd.cantidadreal) as cantidad,";
            mSql += " pedidosd.unidad,";
            mSql += " sum(pedidosd.valor) venta,";
            mSql += " sum(round(pedidosd.cantidadreal*pedidosd.costo)) as costo,";
            mSql += " pedidos.registro ";
            mSql += " from pedidos left join pedidosd on pedidos.registro=pedidosd.registro ";
            mSql += " where pedidos.fecha>=@fechai and pedidos.fecha<=@fechac";
            if (cliente == "")
            {
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 group by codigo";
            }
            else
            {
                // The client filter is a substring match on pedidos.cliente, so one search can
                // cover several clients whose names share the text.
                mSql += " and pedidos.ok=1 and pedidos.anulado=0 and instr(pedidos.cliente,@cliente)>0  group by codigo";
            }
            conexion.conectar();
            MySqlDataAdapter adapter = new MySqlDataAdapter(mSql, conexion.con);
            adapter.SelectCommand.Parameters.AddWithValue("@fechai", fechai);
            adapter.SelectCommand.Parameters.AddWithValue("@fechac", fechac);
            adapter.SelectCommand.Parameters.AddWithValue("@cliente", cliente);
            adapter.Fill(dt);
            conexion.cerrar();

            foreach (DataRow row in dt.Rows)
            {
                // Orders with no detail lines group under a NULL code through the LEFT JOIN, and
                // that row is skipped.
                if (row[0] == DBNull.Value) { continue; }
                objModels.Add(new PedidosDetalleModels
                {
                    codigo = row[0].ToString(),
                    detalle = row[1].ToString(),
                    cantidad = Convert.ToDouble(row[2]),
                    unidad = row[3].ToString(),
                    valor = Convert.ToInt32(row[4]),
                    costo = Convert.ToInt32(row[5])
                });
            }
            string miok = "";
            return View(objModels.ToList());
        }
    }
}
