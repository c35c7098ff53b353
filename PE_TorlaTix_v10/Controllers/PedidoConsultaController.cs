/*
 * Backs the order lookup screen shown in an embedded Chromium browser (CefSharp). It queries the
 * local database, serializes the results with Json.NET and passes them to named JavaScript
 * functions through EvaluateScriptAsync. CarregaPagina fills the filter lists, CarregaPedidos
 * pushes the filtered order grid followed by any pending import notices, and GeraArquivoFaltas
 * writes a shortage report for selected orders. Three static fields hold state between calls:
 * pedCodImporta narrows the next GetPedidos query once, and enviaPedImporta and
 * ediArquivosImportados queue notices that CarregaPedidos delivers once and then resets. Each
 * method catches its own exceptions and logs them through Functions.SaveException without
 * rethrowing.
 */
using CefSharp;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PE_TorlaTix_v10.Controllers
{
    public class PedidoConsultaController
    {
        /// <summary>
        /// Label passed to Functions.SaveException so a logged error can be traced to this class.
        /// </summary>
        public static string strArquivo = "PedidoConsultaController";
        /// <summary>
        /// Comma-separated PedCod list. When non-empty, the next GetPedidos call adds it as an IN
        /// filter and then empties it, so it applies to exactly one query.
        /// </summary>
        public static string pedCodImporta = "";
        /// <summary>
        /// One-shot flag: CarregaPedidos calls ret_fnEnviaPedImporta when it is true and then sets
        /// it back to false.
        /// </summary>
        public static bool enviaPedImporta = false;
        /// <summary>
        /// Queue of imported EDI file records. CarregaPedidos sends the whole list to the page once
        /// and then clears it.
        /// </summary>
        public static List<EDIArquivo> ediArquivosImportados = new List<EDIArquivo>();

        /// <summary>
        /// Sends clients, represented companies (GetRepresentadas with both arguments 0), price
        /// tables and statuses to the page's loader functions. The calls are not awaited, and if
        /// building any list throws, the lists after it are not sent.
        /// </summary>
        public static void CarregaPagina()
        {
            string strMetodo = "CarregaPagina";

            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRepresentadas", JsonConvert.SerializeObject(PedidoNovoController.GetRepresentadas(0, 0)));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaTabelasPrecos", JsonConvert.SerializeObject(GetTabelasPrecos()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaStatus", JsonConvert.SerializeObject(GetPedidosStatus()));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Pushes up to 1000 orders matching the filters to the grid. GetPedidos runs first, so a
        /// pending pedCodImporta is used by this same refresh. The import notices are sent only
        /// afterwards, each one once.
        /// </summary>
        public static void CarregaPedidos(long pedCod, long cliCod, long repEmpCod, long tpCod, long pedStatusCod, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "CarregaPedidos";

            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPedidos", JsonConvert.SerializeObject(GetPedidos(pedCod, cliCod, repEmpCod, tpCod, pedStatusCod, dtInicial, dtFinal, 1000)));

                if (PedidoConsultaController.enviaPedImporta == true)
                {
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("ret_fnEnviaPedImporta", new object[0]);
                    PedidoConsultaController.enviaPedImporta = false;
                }

                if (ediArquivosImportados.Count > 0)
                {
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("ret_fnLogImportacao", JsonConvert.SerializeObject(ediArquivosImportados));
                    // Cleared after sending so the next refresh does not show the same log again.
                    ediArquivosImportados.Clear();
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Asks the user for a save path, then writes the shortage report for the orders in
        /// arrPedidos: tipo 0 writes a semicolon-delimited .txt and tipo 1 writes an .xlsx. The
        /// dialog and all the work run on a new thread, so this method returns before the file
        /// exists. Completion is reported to the page through fnSwalMsgHtml and
        /// fnFinalizaAcaoMassa.
        /// </summary>
        public static void GeraArquivoFaltas(List<object> arrPedidos, int tipo)
        {
            string strMetodo = "GeraArquivoFaltas";

            try
            {
                // Configura os arquivos
                SaveFileDialog savefile = new SaveFileDialog();
                // This is only the default name, and the user can change it in the dialog. Hyphens
                // replace the slash and colon in the timestamp because Windows file names cannot
                // contain those characters.
                savefile.FileName = "PE - Arquivo de Faltas (" + DateTime.Now.ToString("dd-MM-yyyy HH-mm") + ")." + (tipo == 0 ? "txt" : "xlsx");
                savefile.CheckPathExists = true;

                // The SaveFileDialog is shown from this new thread, which is set to STA below
                // before Start, as WinForms dialogs require.
                Thread t = new Thread((param) =>
                {
                    try
                    {
                        DialogResult dialogResult = savefile.ShowDialog();

                        if (dialogResult == DialogResult.OK)
                        {
                            // Starts with 0 so the IN list is never empty. Each entry that parses
                            // as a long is appended and all others are skipped. Example: [12, "x",
                            // 15] gives "0,12,15".
                            string arrCod = "0";
                            foreach (var item in arrPedidos)
                            {
                                long pedCodItem;
                                if (item != null && long.TryParse(item.ToString(), out pedCodItem))
                                {
                                    arrCod += "," + pedCodItem.ToString();
                                }
                            }

                            // The first SELECT totals, per client and product, the quantity
                            // ordered but not invoiced (a missing QuantidadeFaturada counts as 0).
                            // It keeps only positive totals and formats the lowest unit price to
                            // two decimals. The second SELECT adds EDI return inconsistencies as
                            // NÃO CADASTRADO rows priced 0.00. Semicolons are stripped from text
                            // so they cannot split the .txt columns. ORDER BY 1 sorts by CNPJ,
                            // which the .txt writer needs to keep each client's lines together.
                            List<List<object>> arrItens = Functions.GetListArrObject(@"SELECT 
	                            CLI.CNPJ,
	                            REPLACE(CLI.RazaoSocial, ';', ''),
	                            PR.EAN,
	                            REPLACE(PR.Nome, ';', ''),
	                            REPLACE(IFNULL(PR.CodigoReferencia, ''), ';', ''),
	                            REPLACE(IFNULL(IND.Nome, ''), ';', ''),
	                            SUM(P_PR.QuantidadePedida - IFNULL(P_PR.QuantidadeFaturada, 0)),
	                            PRINTF('%.2f', IFNULL(MIN(P_PR.ValorUnitario), 0))
                            FROM Pedido PED
                            INNER JOIN Cliente CLI ON CLI.CliCod = PED.CliCod
                            INNER JOIN Pedido_Produto P_PR ON P_PR.PedCod = PED.PedCod
                            INNER JOIN Produto PR ON PR.ProdCod = P_PR.ProdCod
                            LEFT JOIN Industria IND ON IND.IndCod = PR.IndCod
                            WHERE PED.PedCod IN (" + arrCod + @")
                            GROUP BY CLI.CNPJ, CLI.RazaoSocial, PR.EAN, PR.Nome, IFNULL(PR.CodigoReferencia, ''), IFNULL(IND.Nome, '')
                            HAVING SUM(P_PR.QuantidadePedida - IFNULL(P_PR.QuantidadeFaturada, 0)) > 0

                            UNION

                            SELECT 
	                            CLI.CNPJ,
	                            REPLACE(CLI.RazaoSocial, ';', ''),
	                            EDIA_R.ConteudoRetorno,
	                            'NÃO CADASTRADO',
	                            'NÃO CADASTRADO',
	                            'NÃO CADASTRADO',
	                            EDIA_R.Quantidade,
	                            PRINTF('%.2f', 0)
                            FROM Pedido PED
                            INNER JOIN EDIArquivo_RetornoInconsistencias EDIA_R ON EDIA_R.PedCod = PED.PedCod
                            INNER JOIN Cliente CLI ON CLI.CliCod = PED.CliCod
                            WHERE PED.PedCod IN (" + arrCod + @")
                            ORDER BY 1");

                            // Arquivo .txt
                            if (tipo == 0)
                            {
                                // Writes one block per client: a '1;CNPJ;3.0' header, then one
                                // '2;EAN;quantity;reference;product;industry;price' line per row,
                                // then a '9;total quantity' trailer. Example: client A with
                                // quantities 3 and 2, followed by client B with 5, gives 1;A, two
                                // 2-lines, 9;5, then 1;B, one 2-line, 9;5.
                                using (StreamWriter sw = new StreamWriter(savefile.FileName))
                                {
                                    string strCNPJRegistro = "";
                                    long qtdTotalItens = 0;

                                    foreach (var item in arrItens)
                                    {
                                        if (strCNPJRegistro != item[0].ToString())
                                        {
                                            strCNPJRegistro = item[0].ToString();

                                            // Closes the previous client's block before a new one
                                            // opens. On the first row the running total is still
                                            // 0, so no trailer is written.
                                            if (qtdTotalItens > 0)
                                            {
                                                sw.WriteLine("9;" + qtdTotalItens.ToString());
                                                qtdTotalItens = 0;
                                            }

                                            sw.WriteLine("1;" + strCNPJRegistro + ";3.0");
                                        }

                                        sw.WriteLine("2;" + item[2] + ";" + item[6] + ";" + item[4] + ";" + item[3] + ";" + item[5] + ";" + item[7]);
                                        // The cast needs the sum column to come back as a boxed
                                        // Int64; any other type throws and is logged by the catch
                                        // below.
                                        qtdTotalItens += (long)item[6];
                                    }

                                    // Trailer for the last client, since the loop closes a block
                                    // only when the CNPJ changes.
                                    if (qtdTotalItens > 0)
                                    {
                                        sw.WriteLine("9;" + qtdTotalItens.ToString());
                                    }
                                }
                            }

                            // Arquivo .xlsx
                            if (tipo == 1)
                            {
                                // Six named columns are filled in order. The reference code
                                // (item[4]) and the price (item[7]) that the .txt includes are
                                // left out.
                                using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
                                {
                                    using (DataTable dt = new DataTable())
                                    {
                                        dt.Columns.Add("CNPJ");
                                        dt.Columns.Add("Razão Social");
                                        dt.Columns.Add("EAN");
                                        dt.Columns.Add("Produto");
                                        dt.Columns.Add("Indústria");
                                        dt.Columns.Add("Quantidade");

                                        foreach (var item in arrItens)
                                        {
                                            dt.Rows.Add(new object[] {
                                                item[0],
                                                item[1],
                                                item[2],
                                                item[3],
                                                item[5],
                                                item[6]
                                            });
                                        }

                                        wb.Worksheets.Add(dt, "Falteiro PE");
                                    }
                                    wb.SaveAs(savefile.FileName);
                                }
                            }

                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalMsgHtml", "Arquivo de faltas gerado com sucesso.", "", "success");
                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnFinalizaAcaoMassa", new object[0]);

                            Process.Start(savefile.FileName);
                        }
                    }
                    catch (Exception e)
                    {
                        Functions.SaveException(strArquivo, strMetodo, e.Message);
                    }
                });

                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Builds the order list query from the filters and maps each row to a Pedido. A value of 0
        /// turns off the pedCod, cliCod, repEmpCod and tpCod filters, while pedStatusCod uses -1
        /// for all statuses because 0 is itself a status filter. A positive limit adds LIMIT. If
        /// anything fails, the orders mapped so far are returned and the error is logged.
        /// </summary>
        public static List<Pedido> GetPedidos(long pedCod, long cliCod, long repEmpCod, long tpCod, long pedStatusCod, DateTime dtInicial, DateTime dtFinal, int limit)
        {
            string strMetodo = "GetPedidos";
            List<Pedido> arrRetorno = new List<Pedido>();

            try
            {
                // ' 23:59' is appended to the end date so that orders from that day fall inside
                // BETWEEN. The last column counts the invoices that share the order's PedCodPDV.
                string sSQL = @"
                SELECT 
	                PED.PedCod,
	                PED.PedCodPDV,
	                PED.CliCod,
	                CLI.RazaoSocial,
	                CLI.CNPJ,
	                REPEMP.Nome,
	                PED.Data,
	                PED.PedStatusCod,
	                PS.Nome,
	                PED.PedValorTotal,
                    IFNULL(TP.Nome, 'N/D'),
                    IFNULL(PED.PedValorTotalFaturado, 0),
	                (SELECT COUNT(1) FROM NotaFiscal WHERE PedCodPDV = PED.PedCodPDV)
                FROM Pedido PED
                INNER JOIN Cliente CLI ON PED.CliCod = CLI.CliCod
                INNER JOIN RepresentadaEmpresa REPEMP ON PED.RepEmpCod = REPEMP.RepEmpCod
                LEFT JOIN TabelaPreco TP ON PED.TPCod = TP.TPCod
                LEFT JOIN CondicaoPagamento CP ON PED.CPCod = CP.CPCod
                INNER JOIN PedidoStatus PS ON PED.PedStatusCod = PS.PedStatusCod
                WHERE PED.Data BETWEEN '" + dtInicial.ToString("yyyy-MM-dd") + "' AND '" + dtFinal.ToString("yyyy-MM-dd") + " 23:59' ";

                if (pedCod > 0)
                {
                    // pedCod is matched against PedCodPDV here, not against PED.PedCod.
                    sSQL += " AND PED.PedCodPDV = " + pedCod.ToString();
                }

                if (cliCod > 0)
                {
                    sSQL += " AND PED.CliCod = " + cliCod.ToString();
                }

                if (repEmpCod > 0)
                {
                    sSQL += " AND PED.RepEmpCod = " + repEmpCod.ToString();
                }

                if (tpCod > 0)
                {
                    sSQL += " AND PED.TPCod = " + tpCod.ToString();
                }

                if (pedStatusCod > -1)
                {
                    sSQL += " AND PED.PedStatusCod = " + pedStatusCod.ToString();
                }

                if (!string.IsNullOrEmpty(PedidoConsultaController.pedCodImporta))
                {
                    sSQL += " AND PED.PedCod IN (" + PedidoConsultaController.pedCodImporta + ") ";
                    // Cleared right after use so the import filter narrows only this one query.
                    PedidoConsultaController.pedCodImporta = "";
                }

                // Newest first. This sort also decides which row survives the PedCodPDV
                // de-duplication below.
                sSQL += " ORDER BY PED.Data DESC, PED.PedCod DESC ";

                if (limit > 0)
                {
                    sSQL += " LIMIT " + limit.ToString();
                }

                var arrPedidos = Functions.GetListArrObject(sSQL);

                foreach (List<object> p in arrPedidos)
                {
                    Pedido pedido = new Pedido
                    {
                        PedCod = (long)p[0],
                        PedCodPDV = (long)p[1],
                        CliCod = (long)p[2],
                        CliNome = p[3].ToString(),
                        CliCNPJ = p[4].ToString(),
                        CliCNPJFormatado = Functions.FormataCNPJ(p[4].ToString()),
                        RepEmpNome = p[5].ToString(),
                        Data = Functions.DateTimeTryParse(p[6].ToString()),
                        PedStatusCod = (long)p[7],
                        PedStatusNome = p[8].ToString(),
                        PedValorTotal = Functions.DecimalTryParse(p[9].ToString()),
                        TPNome = p[10].ToString(),
                        PedValorTotalFaturado = Functions.DecimalTryParse(p[11].ToString())
                    };

                    // An order with at least one matching invoice shows 'Faturado' in place of
                    // 'Atendido' in its status name; other names stay unchanged.
                    if ((long)p[12] > 0)
                    {
                        pedido.PedStatusNome = pedido.PedStatusNome.Replace("Atendido", "Faturado");
                    }

                    // Keeps only the first row for each non-zero PedCodPDV, which the sort makes
                    // the newest, and keeps every row with PedCodPDV 0. De-duplication runs after
                    // LIMIT, so fewer than limit orders can come back. Example: rows with
                    // PedCodPDV 7, 7, 0, 0 give three orders.
                    if (pedido.PedCodPDV == 0 || arrRetorno.Where(x => x.PedCodPDV == pedido.PedCodPDV).Count() == 0)
                    {
                        arrRetorno.Add(pedido);
                    }
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }

            return arrRetorno;
        }

        public static List<TabelaPreco> GetTabelasPrecos()
        {
            string strMetodo = "GetTabelasPrecos";
            List<TabelaPreco> arrRetorno = new List<TabelaPreco>();

            try
            {
                List<List<object>> arrTP = Functions.GetListArrObject(@"
                SELECT 
                    TPCod, Nome, Principal, Tipo, Percentual, Exclusiva, TodosProdutos
                FROM TabelaPreco TP
                ORDER BY 2");

                foreach (var item in arrTP)
                {
                    TabelaPreco ret = new TabelaPreco
                    {
                        TPCod = (long)item[0],
                        Nome = (string)item[1],
                        Principal = (long)item[2] == 1,
                        Tipo = (long)item[3],
                        Percentual = Functions.DecimalTryParse(item[4].ToString()),
                        Exclusiva = (long)item[5] == 1,
                        TodosProdutos = (long)item[6] == 1
                    };

                    arrRetorno.Add(ret);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }

            return arrRetorno;
        }

        /// <summary>
        /// Loads every status ordered by name for the page's status filter.
        /// </summary>
        public static List<PedidoStatus> GetPedidosStatus()
        {
            string strMetodo = "GetPedidosStatus";
            List<PedidoStatus> arrRetorno = new List<PedidoStatus>();

            try
            {
                List<List<object>> arrPS = Functions.GetListArrObject("SELECT PedStatusCod, Nome FROM PedidoStatus ORDER BY 2");

                foreach (var item in arrPS)
                {
                    PedidoStatus ret = new PedidoStatus
                    {
                        PedStatusCod = (long)item[0],
                        Nome = (string)item[1]
                    };

                    arrRetorno.Add(ret);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }

            return arrRetorno;
        }
    }
}
