/*
 * Builds the home dashboard data and pushes it into the embedded Chromium page. CarregaPagina
 * reads the banner settings and the downloaded banners. It then reads all-time ordered, invoiced
 * and discount totals, plus ordered and invoiced totals for the current month and the five months
 * before it. It fills one HomeModel and passes it as JSON, together with the configuration, to the
 * page function fnCarregaDados. CarregaPedidos sends a short order list to fnCarregaPedidos, and
 * both methods log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;

namespace PE_TorlaTix_v10.Controllers
{
    public class HomeController
    {
        static string strArquivo = "HomeController";
        public static void CarregaPagina()
        {
            string strMetodo = "CarregaPagina";
            try
            {
                HomeModel hmPag = new HomeModel();
                hmPag.Banners = new List<Banner>();
                // int.Parse throws if the returned text is not an integer, which sends the whole
                // load to the catch before anything reaches the page.
                hmPag.QtdBannersExibidos = int.Parse(Functions.ReturnString("SELECT IFNULL(QtdBannersExibidos, 0) FROM Configuracao", strArquivo, strMetodo));
                // Only banners whose file has been downloaded are listed; null TPCod and ProdCod
                // come back as 0.
                foreach (List<object> lstBanner in Functions.GetListArrObject("SELECT Arquivo, IFNULL(TPCod, 0), IFNULL(ProdCod, 0) FROM Banner WHERE DownloadRealizado = 1"))
                {
                    // The unboxing casts need each cell to be a boxed long; any other type throws
                    // InvalidCastException and aborts the page load.
                    hmPag.Banners.Add(new Banner { Arquivo = lstBanner[0].ToString(), TPCod = (long)lstBanner[1], ProdCod = (long)lstBanner[2] });
                }

                // Discount is summed per line as unit discount times quantity ordered, across
                // every order with no date limit; an empty table yields 0.
                hmPag.totalDesconto = Functions.DecimalTryParse(Functions.ReturnString("SELECT IFNULL(SUM(IFNULL(ValorDesconto, 0) * IFNULL(QuantidadePedida, 0)), 0) FROM Pedido_Produto", strArquivo, strMetodo));
                hmPag.totalPedido = Functions.DecimalTryParse(Functions.ReturnString("SELECT IFNULL(SUM(PedValorTotal), 0) FROM Pedido", strArquivo, strMetodo));
                hmPag.totalFaturado = Functions.DecimalTryParse(Functions.ReturnString("SELECT IFNULL(SUM(PedValorTotalFaturado), 0) FROM Pedido", strArquivo, strMetodo));

                // i is the offset in months back from today: 0 is the current month and 5 is five
                // months earlier.
                for (int i = 0; i < 6; i++)
                {
                    // AddMonths clamps the day to the target month's length, so data.Month is
                    // always the intended month even on the 31st.
                    DateTime data = DateTime.Now.AddMonths(i * -1);
                    // Year and month are compared as integers taken from Data, so each row covers
                    // a whole calendar month; with no orders the IFNULLs still return 0 and 0.
                    List<object> arrMes = Functions.GetArrObject(@"SELECT 
	                    IFNULL(SUM(PedValorTotal), 0), IFNULL(SUM(PedValorTotalFaturado), 0) 
                    FROM Pedido
                    WHERE CAST(STRFTIME('%Y', Data) AS INT) = " + data.Year.ToString() + @"
                    AND CAST(STRFTIME('%m', Data) AS INT) = " + data.Month.ToString());

                    string nomeMes = "";
                    switch (data.Month)
                    {
                        case 1:
                            nomeMes = "Jan";
                            break;
                        case 2:
                            nomeMes = "Fev";
                            break;
                        case 3:
                            nomeMes = "Mar";
                            break;
                        case 4:
                            nomeMes = "Abr";
                            break;
                        case 5:
                            nomeMes = "Mai";
                            break;
                        case 6:
                            nomeMes = "Jun";
                            break;
                        case 7:
                            nomeMes = "Jul";
                            break;
                        case 8:
                            nomeMes = "Ago";
                            break;
                        case 9:
                            nomeMes = "Set";
                            break;
                        case 10:
                            nomeMes = "Out";
                            break;
                        case 11:
                            nomeMes = "Nov";
                            break;
                        case 12:
                            nomeMes = "Dez";
                            break;
                    }

                    // Substring(2) keeps the last two digits of the year, so month 8 of a year
                    // ending in 07 becomes Ago/07.
                    nomeMes += "/" + data.Year.ToString().Substring(2);

                    decimal valorPedido = Functions.DecimalTryParse(arrMes[0].ToString());
                    decimal valorFaturado = Functions.DecimalTryParse(arrMes[1].ToString());
                    decimal perNivelServico = 0;

                    if (valorPedido > 0)
                    {
                        // Invoiced as a whole-number percentage of ordered, using decimal's
                        // default banker's rounding: 150 of 200 gives 75, 1 of 3 gives 33, and
                        // exactly 62.5 gives 62.
                        perNivelServico = Math.Round(((valorFaturado / valorPedido) * 100.00m));
                    }

                    // The model has fixed fields rather than a list, so the month offset i selects
                    // which group receives the label, totals and percentage.
                    switch (i)
                    {
                        case 0:
                            hmPag.strMesM = nomeMes;
                            hmPag.totalPedidoM = valorPedido;
                            hmPag.totalFaturadoM = valorFaturado;
                            hmPag.nivelServicoM = perNivelServico;
                            break;
                        case 1:
                            hmPag.strMesM1 = nomeMes;
                            hmPag.totalPedidoM1 = valorPedido;
                            hmPag.totalFaturadoM1 = valorFaturado;
                            hmPag.nivelServicoM1 = perNivelServico;
                            break;
                        case 2:
                            hmPag.strMesM2 = nomeMes;
                            hmPag.totalPedidoM2 = valorPedido;
                            hmPag.totalFaturadoM2 = valorFaturado;
                            hmPag.nivelServicoM2 = perNivelServico;
                            break;
                        case 3:
                            hmPag.strMesM3 = nomeMes;
                            hmPag.totalPedidoM3 = valorPedido;
                            hmPag.totalFaturadoM3 = valorFaturado;
                            hmPag.nivelServicoM3 = perNivelServico;
                            break;
                        case 4:
                            hmPag.strMesM4 = nomeMes;
                            hmPag.totalPedidoM4 = valorPedido;
                            hmPag.totalFaturadoM4 = valorFaturado;
                            hmPag.nivelServicoM4 = perNivelServico;
                            break;
                        case 5:
                            hmPag.strMesM5 = nomeMes;
                            hmPag.totalPedidoM5 = valorPedido;
                            hmPag.totalFaturadoM5 = valorFaturado;
                            hmPag.nivelServicoM5 = perNivelServico;
                            break;
                    }
                }

                // Both arguments reach the page as JSON strings; the task is not awaited, so the
                // catch covers building and serializing but not errors raised inside the script.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaDados", JsonConvert.SerializeObject(hmPag), JsonConvert.SerializeObject(ConfiguracaoController.GetConfiguracao()));

            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaPedidos()
        {
            string strMetodo = "CarregaPedidos";
            try
            {
                // Passes DateTime.MinValue and MaxValue as the date range and 5 as the last
                // argument, where the order report passes a chosen range and 1000.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPedidos", JsonConvert.SerializeObject(PedidoConsultaController.GetPedidos(0, 0, 0, 0, -1, DateTime.MinValue, DateTime.MaxValue, 5)));
            }
            catch(Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }
    }
}
