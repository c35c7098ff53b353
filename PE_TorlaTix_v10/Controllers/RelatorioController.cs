/*
 * Serves the report pages of the embedded Chromium UI. Each Carrega* method loads filter options
 * or report results and pushes them, serialized to JSON, into a named JavaScript function through
 * EvaluateScriptAsync. The Get* methods build SQL text from their filter arguments, run it through
 * Functions.GetListArrObject or GetArrObject, and map each row's cells by position into model
 * objects. Codes of 0 or less and statuses below 0 add no filter, and date ranges run from
 * dtInicial through dtFinal at 23:59. Each method catches exceptions and logs them with
 * Functions.SaveException instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System.Dynamic;

namespace PE_TorlaTix_v10.Controllers
{
    public class RelatorioController
    {
        static string strArquivo = "RelatorioController";
        /// <summary>
        /// Fills the order-report filters with the client list and the represented companies, with
        /// GetRepresentadas called with both arguments 0.
        /// </summary>
        public static void CarregaPaginaPedidos()
        {
            string strMetodo = "CarregaPaginaPedidos";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRepresentadas", JsonConvert.SerializeObject(PedidoNovoController.GetRepresentadas(0, 0)));
            }
            catch(Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Always sends the monthly evolution and the top-products chart for the same filters. The
        /// order list is sent only when tipoRelatorio is 1, with 1000 as the last GetPedidos
        /// argument.
        /// </summary>
        public static void CarregaRelatorioPedidos(long tipoRelatorio, long cliCod, long repEmpCod, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "CarregaRelatorioPedidos";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaEvolucaoMensal", JsonConvert.SerializeObject(GetVendaMes(cliCod, repEmpCod, dtInicial, dtFinal)));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaGraficoProdutos", JsonConvert.SerializeObject(GetTopProdutos(cliCod, repEmpCod, dtInicial, dtFinal)));

                if (tipoRelatorio == 1)
                {
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRelatorioResumido", JsonConvert.SerializeObject(PedidoConsultaController.GetPedidos(0, cliCod, repEmpCod, 0, -1, dtInicial, dtFinal, 1000)));
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaPaginaClientes()
        {
            string strMetodo = "CarregaPaginaClientes";
            try
            {
                // The client report is the full GetClientes list with no filters.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRelatorio", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaPaginaTitulos()
        {
            string strMetodo = "CarregaPaginaTitulos";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaRelatorioTitulos(long cliCod, long status, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "CarregaRelatorioTitulos";
            try
            {
                // status is passed straight through; in GetTitulos any value below 0 leaves the
                // Recebido column unfiltered.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaResultadosRelatorio", JsonConvert.SerializeObject(GetTitulos(cliCod, status, dtInicial, dtFinal)));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaPaginaProdutos()
        {
            string strMetodo = "CarregaPaginaProdutos";
            try
            {
                // Sends the industry and product-group lists used as filters for
                // CarregaRelatorioProdutos.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaIndustrias", JsonConvert.SerializeObject(GetIndustrias()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaProdutosGrupos", JsonConvert.SerializeObject(GetProdutosGrupos()));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaRelatorioProdutos(string filtro, long indCod, long pgCod)
        {
            string strMetodo = "CarregaRelatorioProdutos";
            try
            {
                // fnCarregaResultadosRelatorio is the shared target for the titles, products,
                // documents and entries results.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaResultadosRelatorio", JsonConvert.SerializeObject(GetProdutos(filtro, indCod, pgCod)));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaPaginaDocumentos()
        {
            string strMetodo = "CarregaPaginaDocumentos";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));
                // Sends the client list and the document types used as filters for
                // CarregaRelatorioDocumentos.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaDocumentos", JsonConvert.SerializeObject(GetDocumentos()));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaRelatorioDocumentos(long cliCod, long docCod, long status)
        {
            string strMetodo = "CarregaRelatorioDocumentos";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaResultadosRelatorio", JsonConvert.SerializeObject(GetClienteDocumentos(cliCod, docCod, status)));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        public static void CarregaRelatorioEntradas()
        {
            string strMetodo = "CarregaRelatorioEntradas";
            try
            {
                // Takes no filters; the rows are fixed by the query in GetEntradas.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaResultadosRelatorio", JsonConvert.SerializeObject(GetEntradas()));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Runs a separate aggregate query per month and returns one VendaMes for each.
        /// </summary>
        public static List<VendaMes> GetVendaMes(long cliCod, long repEmpCod, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "GetVendaMes";
            List<VendaMes> lstVendas = new List<VendaMes>();
            try
            {

                // Always produces twelve entries, newest first: index 0 is the current month and
                // index 11 is eleven months back, whatever the date range.
                for (int i = 0; i < 12; i++)
                {
                    DateTime data = DateTime.Now.AddMonths(i * -1);
                    // Each month is limited both to its calendar month and to the chosen range, so
                    // months outside the range still appear with 0 and 0. The end bound gets "
                    // 23:59" appended, so orders on dtFinal up to that minute are included.
                    string strQuery = @"SELECT 
	                    IFNULL(SUM(PedValorTotal), 0), IFNULL(SUM(PedValorTotalFaturado), 0) 
                    FROM Pedido
                    WHERE CAST(STRFTIME('%Y', Data) AS INT) = " + data.Year.ToString() + @"
                    AND CAST(STRFTIME('%m', Data) AS INT) = " + data.Month.ToString() + @"
                    AND Data BETWEEN '" + dtInicial.ToString("yyyy-MM-dd") + "' AND '" + dtFinal.ToString("yyyy-MM-dd") + " 23:59' ";
                    // A code of 0 or less skips the client filter; repEmpCod below follows the
                    // same rule.
                    if (cliCod > 0)
                    {
                        strQuery += " AND CliCod = " + cliCod.ToString();
                    }

                    if (repEmpCod > 0)
                    {
                        strQuery += " AND RepEmpCod = " + repEmpCod.ToString();
                    }
                    List<object> arrMes = Functions.GetArrObject(strQuery);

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

                    // Gives the same label form as the dashboard: month 8 of a year ending in 07
                    // becomes Ago/07.
                    nomeMes += "/" + data.Year.ToString().Substring(2);

                    // arrMes[0] is the ordered total and arrMes[1] the invoiced total; both are 0
                    // when the month has no matching orders.
                    lstVendas.Add(new VendaMes
                    {
                        NomeMes = nomeMes,
                        ValorPedido = Functions.DecimalTryParse(arrMes[0].ToString()),
                        ValorFaturado = Functions.DecimalTryParse(arrMes[1].ToString())
                    });

                }
            }
            catch (Exception ex)
            {

                // After logging, the list built so far is returned, so a failure mid-loop yields a
                // partial list rather than an exception.
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstVendas;
        }

        public static List<VendaAgrupada> GetTopProdutos(long cliCod, long repEmpCod, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "GetVendaMes";
            List<VendaAgrupada> lstVendas = new List<VendaAgrupada>();
            try
            {
                // Sums sold and invoiced value per product. The join to Pedido supplies the date,
                // client and company used by the filters.
                string sqlQuery = @"SELECT 
	                PR.Nome, IFNULL(SUM(IFNULL(ValorTotalVenda, 0)), 0), IFNULL(SUM(IFNULL(ValorTotalFaturado, 0)), 0)
                FROM Pedido_Produto P_P
                INNER JOIN Pedido P ON P_P.PedCod = P.PedCod
                INNER JOIN Produto PR ON P_P.ProdCod = PR.ProdCod
                WHERE Data BETWEEN '" + dtInicial.ToString("yyyy-MM-dd") + "' AND '" + dtFinal.ToString("yyyy-MM-dd") + " 23:59' ";
                if (cliCod > 0)
                {
                    sqlQuery += " AND CliCod = " + cliCod.ToString();
                }

                if (repEmpCod > 0)
                {
                    sqlQuery += " AND RepEmpCod = " + repEmpCod.ToString();
                }
                // Grouping is by product name, so products sharing a name are merged; ORDER BY 3
                // ranks by invoiced sum and LIMIT 7 keeps the top seven.
                sqlQuery += @" GROUP BY PR.Nome
                ORDER BY 3 DESC
                LIMIT 7";

                // Cells are read by position: 0 is the name, 1 the sold total, 2 the invoiced
                // total.
                foreach (List<object> lstVenda in Functions.GetListArrObject(sqlQuery))
                {
                    lstVendas.Add(new VendaAgrupada
                    {
                        Nome = lstVenda[0].ToString(),
                        ValorPedido = Functions.DecimalTryParse(lstVenda[1].ToString()),
                        ValorFaturado = Functions.DecimalTryParse(lstVenda[2].ToString())
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstVendas;
        }

        public static List<Titulo> GetTitulos(long cliCod, long status, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "GetTitulo";
            List<Titulo> lstTitulos = new List<Titulo>();
            try
            {
                // The selected column order must match the positional reads below. The last column
                // is the newest RegistroDownloadBoleto date for the same TITCodBI, formatted
                // dd/mm/yyyy, or an empty string when there is none.
                string strQuery = @"SELECT 
	                TITCod,
	                CLI.CliCod,
	                CLI.RazaoSocial,
	                CLI.CNPJ,
	                T.Descricao,
	                T.Valor,
	                T.Data,
	                T.Recebido,
                    IFNULL(T.Devolvido, 0),
	                IFNULL(CFG.Boleto_TipoLayout, 0),
                    IFNULL(BoletoDisponivel, 0),
                    IFNULL(TITCodBI, ''),
                    IFNULL((SELECT STRFTIME('%d/%m/%Y', Data) FROM RegistroDownloadBoleto WHERE TITCodBI = T.TITCodBI ORDER BY Data DESC LIMIT 1), '')
                FROM Titulo T
                LEFT JOIN Configuracao CFG ON CFG.CliCod > 0
                INNER JOIN Cliente CLI ON T.CliCod = CLI.CliCod
                WHERE Data BETWEEN '" + dtInicial.ToString("yyyy-MM-dd") + "' AND '" + dtFinal.ToString("yyyy-MM-dd") + " 23:59' ";
                if (cliCod > 0)
                {
                    strQuery += " AND T.CliCod = " + cliCod.ToString();
                }

                // A status below 0 returns both states; 0 or 1 is compared directly with
                // T.Recebido.
                if(status > -1)
                {
                    strQuery += " AND T.Recebido = " + status.ToString();
                }
                // Oldest titles first, at most 1000 rows.
                strQuery += " ORDER BY Data LIMIT 1000";

                foreach (List<object> lstTitulo in Functions.GetListArrObject(strQuery))
                {

                    // Recebido and Devolvido are true only for the value 1. BoletoDisponivel is
                    // true when either the configured layout value or the title's own flag is
                    // positive, so layout 0 with flag 1 gives true.
                    lstTitulos.Add(new Titulo
                    {
                        TITCod = (long)lstTitulo[0],
                        Cliente = new Cliente
                        {
                            CliCod = (long)lstTitulo[1],
                            RazaoSocial = lstTitulo[2].ToString(),
                            CNPJ = Functions.FormataCNPJ(lstTitulo[3].ToString())
                        },
                        Descricao = lstTitulo[4].ToString(),
                        Valor = Functions.DecimalTryParse(lstTitulo[5].ToString()),
                        Data = Functions.DateTimeTryParse(lstTitulo[6].ToString()),
                        Recebido = (long)lstTitulo[7] == 1,
                        Devolvido = (long)lstTitulo[8] == 1,
                        BoletoDisponivel = ((long)lstTitulo[9] > 0 || (long)lstTitulo[10] > 0),
                        TITCodBI = lstTitulo[11].ToString(),
                        DataDownloadBoleto = lstTitulo[12].ToString()
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstTitulos;
        }

        public static List<Produto> GetProdutos(string filtro, long indCod, long pgCod)
        {
            string strMetodo = "GetProdutos";
            List<Produto> lstProdutos = new List<Produto>();
            try
            {
                string strQuery = @"SELECT 
	                PR.ProdCod,
	                PR.Nome,
	                PR.EAN,
	                IFNULL(IND.Nome, ''),
	                IFNULL(PG.Nome, ''),
	                PR.CodigoReferencia
                FROM Produto PR
                LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod
                LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod
                WHERE 1 = 1 ";

                // A null or empty filter adds no text condition; otherwise the term may match
                // anywhere in name, EAN, reference code, industry name or group name.
                if (!string.IsNullOrEmpty(filtro))
                {
                    strQuery += @" AND (
                        PR.Nome LIKE '%@FILTRO%' OR
                        PR.EAN LIKE '%@FILTRO%' OR
                        PR.CodigoReferencia LIKE '%@FILTRO%' OR
                        IND.Nome LIKE '%@FILTRO%' OR
                        PG.Nome LIKE '%@FILTRO%'
                    ) ";
                    // @FILTRO is replaced as plain text, not bound as a parameter, after single
                    // quotes are removed, so a search for d'agua looks for dagua.
                    strQuery = strQuery.Replace("@FILTRO", filtro.Replace("'", ""));
                }

                // Industry and group filters apply only for codes above 0 and combine with the
                // text filter by AND.
                if(indCod > 0)
                {
                    strQuery += " AND PR.IndCod = " + indCod.ToString();
                }

                if(pgCod > 0)
                {
                    strQuery += " AND PR.PGCod = " + pgCod.ToString();
                }
                // Sorted by product name, at most 1000 rows.
                strQuery += " ORDER BY PR.Nome LIMIT 1000";

                foreach (List<object> lstPd in Functions.GetListArrObject(strQuery))
                {

                    // Empty EAN, industry, group or reference text is shown as N/D; products
                    // without an industry or group get '' from the LEFT JOINs, which also becomes
                    // N/D.
                    lstProdutos.Add(new Produto
                    {
                        ProdCod = (long)lstPd[0],
                        Nome = lstPd[1].ToString(),
                        EAN = string.IsNullOrEmpty(lstPd[2].ToString()) ? "N/D" : lstPd[2].ToString(),
                        IndNome = string.IsNullOrEmpty(lstPd[3].ToString()) ? "N/D" : lstPd[3].ToString(),
                        PGNome = string.IsNullOrEmpty(lstPd[4].ToString()) ? "N/D" : lstPd[4].ToString(),
                        CodigoReferencia = string.IsNullOrEmpty(lstPd[5].ToString()) ? "N/D" : lstPd[5].ToString()
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstProdutos;
        }

        public static List<Industria> GetIndustrias()
        {
            string strMetodo = "GetIndustrias";
            List<Industria> lstInd = new List<Industria>();
            try
            {
                // ORDER BY 2 sorts by Nome; GetProdutosGrupos and GetDocumentos follow the same
                // pattern.
                string strQuery = "SELECT IndCod, Nome FROM Industria ORDER BY 2";
                foreach (List<object> arrIndustria in Functions.GetListArrObject(strQuery))
                {

                    lstInd.Add(new Industria
                    {
                        IndCod = (long)arrIndustria[0],
                        Nome = arrIndustria[1].ToString()
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstInd;
        }

        public static List<ProdutoGrupo> GetProdutosGrupos()
        {
            string strMetodo = "GetProdutosGrupos";
            List<ProdutoGrupo> lstPG = new List<ProdutoGrupo>();
            try
            {
                string strQuery = "SELECT PGCod, Nome FROM ProdutoGrupo ORDER BY 2";
                foreach (List<object> arrPG in Functions.GetListArrObject(strQuery))
                {

                    lstPG.Add(new ProdutoGrupo
                    {
                        PGCod = (long)arrPG[0],
                        Nome = arrPG[1].ToString()
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstPG;
        }

        public static List<Documento> GetDocumentos()
        {
            string strMetodo = "GetDocumentos";
            List<Documento> lstDoc = new List<Documento>();
            try
            {
                string strQuery = "SELECT DOCCod, Nome FROM Documento ORDER BY 2";
                foreach (List<object> arrDoc in Functions.GetListArrObject(strQuery))
                {

                    lstDoc.Add(new Documento
                    {
                        DOCCod = (long)arrDoc[0],
                        Nome = arrDoc[1].ToString()
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstDoc;
        }

        public static List<Cliente_Documento> GetClienteDocumentos(long cliCod, long docCod, long status)
        {
            string strMetodo = "GetClienteDocumentos";
            List<Cliente_Documento> lstCD = new List<Cliente_Documento>();
            try
            {
                // Recebido here is computed, not stored: it is 1 once today's local date is on or
                // after DataVencimento, else 0, and is mapped to Vencido below. DATE returns
                // yyyy-MM-dd text, so the comparison works as text against DataVencimento.
                string strQuery = @"SELECT 
	                C_D.DOCCod, D.Nome, CLI.CliCod, CLI.NomeFantasia, CLI.RazaoSocial, CNPJ, DataVencimento, 
                    CASE WHEN DATE('NOW', 'LOCALTIME') >= DataVencimento THEN 1 ELSE 0 END AS Recebido,
                    C_D.Numero
                FROM Cliente_Documento C_D
                INNER JOIN Documento D ON C_D.DOCCod = D.DOCCod
                INNER JOIN Cliente CLI ON C_D.CliCod = CLI.CliCod
                WHERE 1 = 1 ";

                if(cliCod > 0)
                {
                    strQuery += " AND C_D.CliCod = " + cliCod.ToString();
                }

                if (docCod > 0)
                {
                    strQuery += " AND C_D.DOCCod = " + docCod.ToString();
                }

                // A status below 0 keeps both states; 0 or 1 is matched against the computed
                // Recebido value.
                if (status > -1)
                {
                    strQuery += " AND Recebido = " + status.ToString();
                }

                // Earliest due date first, at most 1000 rows.
                strQuery += " ORDER BY DataVencimento LIMIT 1000";

                foreach (List<object> arrCD in Functions.GetListArrObject(strQuery))
                {

                    // Cells 0 to 1 fill the document, 2 to 5 the client with a formatted CNPJ, 6
                    // the due date, 7 the overdue flag and 8 the number.
                    lstCD.Add(new Cliente_Documento
                    {
                        Documento = new Documento
                        {
                            DOCCod = (long)arrCD[0],
                            Nome = arrCD[1].ToString()
                        },
                        Cliente = new Cliente
                        {
                            CliCod = (long)arrCD[2],
                            NomeFantasia = arrCD[3].ToString(),
                            RazaoSocial = arrCD[4].ToString(),
                            CNPJ = Functions.FormataCNPJ(arrCD[5].ToString())
                        },
                        DataVencimento = Functions.DateTimeTryParse(arrCD[6].ToString()),
                        Vencido = (long)arrCD[7] == 1,
                        Numero = arrCD[8].ToString()
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstCD;
        }

        public static List<Entrada> GetEntradas()
        {
            string strMetodo = "GetEntradas";
            List<Entrada> lstEntradas = new List<Entrada>();
            try
            {
                // Lists entries only for products with stock above 0, newest DataEntrada first, at
                // most 1000 rows. The inner join drops entries whose product row is absent.
                string strQuery = @"SELECT 
	                PR.ProdCod,
	                PR.Nome,
	                PR.EAN,
	                IFNULL(IND.Nome, ''),
	                IFNULL(PG.Nome, ''),
	                PR.CodigoReferencia,
	                E.DataEntrada,
	                E.AviseMe
                FROM Entradas E
                INNER JOIN Produto PR ON E.ProdCod = PR.ProdCod
                LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod
                LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod
                WHERE PR.Estoque > 0
                ORDER BY E.DataEntrada DESC
                LIMIT 1000";

                foreach (List<object> lstPd in Functions.GetListArrObject(strQuery))
                {

                    // AviseMe is true for any positive value; the product fields get the same N/D
                    // substitution as GetProdutos.
                    lstEntradas.Add(new Entrada
                    {
                        Produto = new Produto
                        {
                            ProdCod = (long)lstPd[0],
                            Nome = lstPd[1].ToString(),
                            EAN = string.IsNullOrEmpty(lstPd[2].ToString()) ? "N/D" : lstPd[2].ToString(),
                            IndNome = string.IsNullOrEmpty(lstPd[3].ToString()) ? "N/D" : lstPd[3].ToString(),
                            PGNome = string.IsNullOrEmpty(lstPd[4].ToString()) ? "N/D" : lstPd[4].ToString(),
                            CodigoReferencia = string.IsNullOrEmpty(lstPd[5].ToString()) ? "N/D" : lstPd[5].ToString()
                        },
                        DataEntrada = Functions.DateTimeTryParse(lstPd[6].ToString()),
                        AviseMe = (long)lstPd[7] > 0
                    });
                }

            }
            catch (Exception ex)
            {

                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstEntradas;
        }

    }
}
