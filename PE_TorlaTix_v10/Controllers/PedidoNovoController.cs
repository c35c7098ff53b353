/*
 * Drives the order-entry screen of an embedded Chromium page and the local SQLite store behind it.
 * Page-facing methods gather data through the Get* helpers, serialize it to JSON and call named
 * page functions with EvaluateScriptAsync. The Get* helpers build SQL text, map result rows by
 * column position and, on error, log and return whatever they had collected. ValidaPedido guards
 * EnviaPedido and also runs on each group that SeparaPedidoInteligente builds, while SalvaPedido,
 * DeletaPedido and GetPedido write, remove and rebuild an order. EnviaPedido posts the order to
 * the web service, records the returned number, and leaves the last failure reason in the static
 * errorMsgPedido.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace PE_TorlaTix_v10.Controllers
{
    /// <summary>
    /// Holds only static members, so every caller shares the same browser target, log tag and
    /// errorMsgPedido. Most methods wrap their work in try/catch and log through
    /// Functions.SaveException. SeparaPedidoInteligente and EstoquePedidoInteligente have no
    /// handler of their own, and GetTabelaPreco_Produtos reads the configuration before its try
    /// block.
    /// </summary>
    public class PedidoNovoController
    {
        /// <summary>
        /// Tag passed as the file argument to every Functions.SaveException and
        /// Functions.ReturnString call here, together with a per-method name, so log entries can be
        /// traced back to this controller's methods.
        /// </summary>
        static string strArquivo = "PedidoNovoController";
        /// <summary>
        /// Set to empty at the start of each EnviaPedido call. It is filled only when that call
        /// fails validation (with a "Validação: " prefix) or gets a reply that does not parse to a
        /// non-zero number (with the raw reply text). Other exceptions inside EnviaPedido leave it
        /// empty. Being static, it holds the outcome of the most recent send only, so read it right
        /// after EnviaPedido returns false.
        /// </summary>
        public static string errorMsgPedido= string.Empty;
        /// <summary>
        /// Fills the page in a fixed sequence: configuration, customers, the unfiltered distributor
        /// list, users, tags, then the order. The EvaluateScriptAsync tasks are not awaited, so
        /// errors raised inside the page scripts do not reach the catch block. Only failures while
        /// building the arguments are logged, and any calls already issued stay in effect. The
        /// filter values are only forwarded in the non-edit path, and pedidoInteligente is only
        /// applied when a new order is created here.
        /// </summary>
        public static void CarregaPagina(Pedido pedido, long tpCodFiltro, long prodCodFiltro, bool continuaPedidoEdicao, bool pedidoInteligente)
        {
            string strNomeMetodo = "CarregaPagina";
            try
            {
                Configuracao configuracao = ConfiguracaoController.GetConfiguracao();
                // EvaluateScriptAsync with a method name and arguments calls that page function,
                // passing each JSON string as a string argument, so the page function receives
                // JSON text. The same configuration object is reused below for the EmpTipoCod
                // checks.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaConfiguracao", JsonConvert.SerializeObject(configuracao));

                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));

                // For company type 3, the customer header is loaded as soon as an existing order
                // is opened.
                if (configuracao.EmpTipoCod == 3 && pedido != null)
                {
                    PedidoNovoController.AlteraCabecalho(pedido.CliCod, 0);
                }

                // Passing 0 for both the customer and the price list skips every filter in
                // GetRepresentadas, so this first load sends all distributors sorted by name.
                // AlteraCabecalhoTabela sends a filtered list to the same page function.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRepresentadas", JsonConvert.SerializeObject(PedidoNovoController.GetRepresentadas(0, 0)));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaUsuarios", JsonConvert.SerializeObject(PedidoNovoController.GetUsuarios()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaTags", JsonConvert.SerializeObject(PedidoNovoController.GetTags()));
                // A fresh order gets the current time and empty item and resend lists, so the page
                // receives empty JSON arrays instead of null for those two properties. An order
                // passed in by the caller is sent as it is.
                if (pedido == null)
                {
                    pedido = new Pedido();
                    pedido.Data = DateTime.Now;
                    pedido.PedidoInteligente = pedidoInteligente;
                    pedido.Itens = new List<Pedido_Produto>();
                    pedido.OrdemReenvio = new List<OrdemReenvio>();
                }

                // Caso continuação de pedido em modo de edição
                if (continuaPedidoEdicao)
                {
                    // The query text is kept in strNomeArquivo, a name used for SQL text
                    // throughout this class. In this branch the pedido argument is discarded,
                    // including any order the caller passed or the one just created, and only the
                    // stored JSON is used.
                    string strNomeArquivo = "SELECT IFNULL(JsonPedidoEdicao, '') FROM Configuracao";
                    string strArquivoPedido = Functions.ReturnString(strNomeArquivo, strArquivo, strNomeMetodo);
                    // An order being edited is restored from the JSON saved in Configuracao. If
                    // that JSON is empty, pedido becomes null and the page receives null.
                    pedido = JsonConvert.DeserializeObject<Pedido>(strArquivoPedido);
                    if (configuracao.EmpTipoCod == 3 && pedido != null)
                    {
                        PedidoNovoController.AlteraCabecalho(pedido.CliCod, 0);
                    }
                    // The edit path calls a different page function than the normal path and never
                    // sends the banner filter, even when tpCodFiltro is set.
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPedidoEdicao", JsonConvert.SerializeObject(pedido));
                }
                else
                {
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPedido", JsonConvert.SerializeObject(pedido));
                    // Caso filtro selecionado no HOME
                    if (tpCodFiltro > 0)
                    {
                        // Both filter values are passed as plain numbers rather than JSON.
                        // prodCodFiltro is forwarded even when it is 0, because the check is only
                        // on tpCodFiltro.
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaFiltroBanner", tpCodFiltro, prodCodFiltro);
                    }
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Sends the price lists the customer may use for the given distributor, then the
        /// customer's four credit figures. With repEmpCod 0, the distributor condition in
        /// GetTabelasPrecos is always true, so every list valid for the customer is sent.
        /// CarregaPagina uses that form for company type 3.
        /// </summary>
        public static void AlteraCabecalho(long cliCod, long repEmpCod)
        {
            string strNomeMetodo = "AlteraCabecalho";

            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaTabelasPrecos", JsonConvert.SerializeObject(GetTabelasPrecos(cliCod, repEmpCod)));
                
                decimal ClienteLimiteCredito = 0, ClienteCreditoDisponivel = 0;
                decimal ClienteLimiteCreditoGrupo = 0, ClienteCreditoDisponivelGrupo = 0;
                // The result is indexed by column position in the select order. cliCod is
                // concatenated into the SQL as digits. A customer with no row gives an empty list,
                // all four values stay 0, and the page still receives those zeros.
                List<object> arrCliente = Functions.GetArrObject(@"SELECT IFNULL(LimiteCredito, 0), IFNULL(CreditoDisponivel, 0),
                IFNULL(LimiteCreditoGrupo, 0), IFNULL(CreditoDisponivelGrupo, 0) 
                FROM Cliente WHERE CliCod = " + cliCod.ToString());
                if (arrCliente.Count > 0)
                {
                    ClienteLimiteCredito = Functions.DecimalTryParse(arrCliente[0].ToString());
                    ClienteCreditoDisponivel = Functions.DecimalTryParse(arrCliente[1].ToString());
                    ClienteLimiteCreditoGrupo = Functions.DecimalTryParse(arrCliente[2].ToString());
                    ClienteCreditoDisponivelGrupo = Functions.DecimalTryParse(arrCliente[3].ToString());
                }
                // The four decimals are passed directly as arguments, not serialized to JSON, in
                // the order limit, available, group limit, group available.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaLimiteCredito", ClienteLimiteCredito, ClienteCreditoDisponivel, ClienteLimiteCreditoGrupo, ClienteCreditoDisponivelGrupo);
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Filters distributors by the customer's state, by the chosen price list and by the
        /// customer's resend rule for that list. GetRepresentadas holds the conditions and the
        /// ordering.
        /// </summary>
        public static void AlteraCabecalhoTabela(long cliCod, long tpCod)
        {
            string strNomeMetodo = "AlteraCabecalhoTabela";

            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRepresentadas", JsonConvert.SerializeObject(GetRepresentadas(cliCod, tpCod)));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// GetRepresentadaEstoqueTabela only returns rows with stock above 0, so products with zero
        /// or no stock at this distributor are missing from the array rather than listed with 0.
        /// </summary>
        public static void AtualizaEstoqueRepresentada(long tpCod, long repEmpCod)
        {
            string strNomeMetodo = "AtualizaEstoqueRepresentada";

            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaEstoque", JsonConvert.SerializeObject(GetRepresentadaEstoqueTabela(tpCod, repEmpCod)));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Sends in one page call everything that depends on the selected list: payment terms,
        /// products with prices, the extra distributor discount, the customer's resend order with
        /// repEmpCod first, and a flag. The flag is true only when the list has
        /// ExibeDescontoRepasseSoma = 1 and the customer has SomaRepasse = 1. A non-empty
        /// ReturnString result is taken to mean that the row was found.
        /// </summary>
        public static void AlteraTabelaPreco(long tpCod, long repEmpCod, long cliCod)
        {
            string strNomeMetodo = "AlteraTabelaPreco";

            try
            {
                // Starts at 0, which is kept when no discount row exists for this list and
                // distributor.
                decimal repDescontoAdicional = 0;
                foreach (object s in Functions.GetArrObject(@"SELECT IFNULL(Desconto, 0) FROM TabelaPreco_RepresentadaEmpresa_DescontoAdicional WHERE TPCod = " + tpCod.ToString() + " AND RepEmpCod = " + repEmpCod.ToString()))
                {
                    // If several rows match, the last value read is used.
                    repDescontoAdicional = Functions.DecimalTryParse(s.ToString());
                }

                // The five arguments are positional and must match the page function.
                // AlteraClientePedidoInteligente calls the same function with the same shape, so a
                // change here needs the same change there.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaDadosTabelaSelecionada",
                    JsonConvert.SerializeObject(GetPrazos(tpCod, cliCod)),
                    JsonConvert.SerializeObject(GetTabelaPreco_Produtos(tpCod, repEmpCod, cliCod)),
                    repDescontoAdicional,
                    JsonConvert.SerializeObject(GetOrdemReenvioTabela(tpCod, cliCod, repEmpCod)),
                    !string.IsNullOrEmpty(Functions.ReturnString(@"SELECT 1 FROM TabelaPreco WHERE ExibeDescontoRepasseSoma = 1 AND TPCod = " + tpCod.ToString(), strArquivo, strNomeMetodo))
                    && !string.IsNullOrEmpty(Functions.ReturnString(@"SELECT 1 FROM Cliente_Auxiliar WHERE SomaRepasse = 1 AND CliCod = " + cliCod.ToString(), strArquivo, strNomeMetodo))
                    );

            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when the order passes, and otherwise the message of the first
        /// failing rule. The rules run in this order: header fields, minimum value, stock, per-item
        /// quantity limits, total unit minimum. Nothing is written, but several queries run against
        /// the local database. EnviaPedido and SeparaPedidoInteligente rely on the empty result
        /// meaning valid.
        /// </summary>
        public static string ValidaPedido(Pedido pedido)
        {
            string strNomeMetodo = "ValidaPedido";
            try
            {
                // A zero code counts as not selected for every header field below. The codes are
                // not checked against the database here.
                if (pedido.CliCod == 0)
                    return "Cliente não selecionado.";
                // A seller is only required when at least one user is registered.
                if (PedidoNovoController.GetUsuarios().Count > 0 && pedido.UsuCod == 0)
                    return "Vendedor não selecionado.";
                if (pedido.RepEmpCod == 0)
                    return "Distribuidora não selecionada.";
                if (pedido.TPCod == 0)
                    return "Tabela de Preço não selecionada.";
                if (pedido.CPCod == 0)
                    return "Prazo de Pagamento não selecionado.";
                // A null or empty item list stops validation here, so the loops below can iterate
                // pedido.Itens without a null check.
                if (pedido.Itens == null || pedido.Itens.Count == 0)
                    return "Nenhum item adicionado ao pedido.";

                // Validação de valor mínimo
                Configuracao configuracao = ConfiguracaoController.GetConfiguracao();

                decimal DecPedidoMinimo = Functions.DecimalTryParse(Functions.ReturnString(@"SELECT IFNULL(ValorMinimo, 0) FROM CondicaoPagamento WHERE CPCod = " + pedido.CPCod.ToString(), strArquivo, strNomeMetodo));
                decimal DecPedidoMinimoCliente = Functions.DecimalTryParse(Functions.ReturnString(@"SELECT IFNULL(ValorMinimo, 0) FROM Cliente WHERE CliCod = " + pedido.CliCod.ToString(), strArquivo, strNomeMetodo));
                decimal DecPedidoMinimoTabela = Functions.DecimalTryParse(Functions.ReturnString(@"SELECT IFNULL(ValorMinimo, 0) FROM TabelaPreco WHERE TPCod = " + pedido.TPCod.ToString(), strArquivo, strNomeMetodo));
                // The minimum value used is the largest of the payment term's, the customer's and
                // the price list's minimums. Example: 300, 500 and 0 give 500.
                if (DecPedidoMinimoCliente > DecPedidoMinimo)
                    DecPedidoMinimo = DecPedidoMinimoCliente;
                if (DecPedidoMinimoTabela > DecPedidoMinimo)
                    DecPedidoMinimo = DecPedidoMinimoTabela;

                // When the flag is set, the minimum is compared with the total including taxes.
                // Otherwise it is compared with the net merchandise total.
                if (!string.IsNullOrEmpty(Functions.ReturnString(@"SELECT 1 FROM Configuracao WHERE PedidoMinimoImposto = 1", strArquivo, strNomeMetodo)))
                {
                    // The comparison is strict, so a total equal to the minimum passes. Example: a
                    // minimum of 500.00 and a total of 499.99 fail. Both values are shown in pt-BR
                    // format, such as 1.234,50 for larger amounts.
                    if (DecPedidoMinimo > pedido.PedValorTotal)
                        return "Valor total do pedido (R$" + pedido.PedValorTotal.ToString("#,##0.00", Functions.cultureInfoPtBr) + ") não atingiu o mínimo para finalização (R$" + DecPedidoMinimo.ToString("#,##0.00", Functions.cultureInfoPtBr) + ").";
                }
                else
                {
                    if (DecPedidoMinimo > pedido.PedValorTotalMercadoria)
                        return "Valor total líquido do pedido (R$" + pedido.PedValorTotalMercadoria.ToString("#,##0.00", Functions.cultureInfoPtBr) + ") não atingiu o mínimo para finalização (R$" + DecPedidoMinimo.ToString("#,##0.00", Functions.cultureInfoPtBr) + ").";
                }

                // The stock check only applies when PedCodEDI is empty. SeparaPedidoInteligente
                // sets it to "1" on purpose to skip this check.
                if (string.IsNullOrEmpty(pedido.PedCodEDI))
                {
                    // Stock is enforced only when the configuration controls stock and forbids
                    // selling without it. A quantity equal to Produto.Estoque passes. The value
                    // compared is whatever Estoque the item's Produto holds, and an item whose
                    // Produto is null throws, which the catch turns into the returned message.
                    if (configuracao.ControlaEstoque && !configuracao.PermiteVendaSemEstoque)
                    {
                        foreach (Pedido_Produto item in pedido.Itens)
                        {
                            if (item.QuantidadePedida > item.Produto.Estoque)
                                return "Quantidade pedida do item '" + item.Produto.Nome + "' maior que o disponível em estoque: " + item.Produto.Estoque.ToString() + " UN(s).";
                        }
                    }
                }

                long pedidoPedidoMinimoUN = 0;
                long pedidoTotalUN = 0;
                // A value that does not parse leaves the minimum at 0, which the final check can
                // only fail for a negative total.
                long.TryParse(Functions.ReturnString(@"SELECT IFNULL(QtdMinimaPedido, 0) FROM TabelaPreco WHERE TPCod = " + pedido.TPCod.ToString(), strArquivo, strNomeMetodo), out pedidoPedidoMinimoUN);

                foreach (Pedido_Produto item in pedido.Itens)
                {
                    // An item from another price list is checked against that list's limits, and
                    // falls back to the order's list when its own code is 0.
                    long TPCodProduto = item.TPCod > 0 ? item.TPCod : pedido.TPCod;
                    // The limits are looked up per item with the item's effective list code and
                    // the product code, and the query text is rebuilt for every item.
                    string strNomeArquivoProdutoTabelaPreco = "SELECT IFNULL(QtdMinima, 0), IFNULL(QtdMaxima, 0), IFNULL(Multiplo, 0) FROM TabelaPreco_Produto WHERE TPCod = " + TPCodProduto.ToString() + " AND ProdCod = " + item.Produto.ProdCod.ToString();
                    if (configuracao.UnificaTabelas)
                    {
                        // With unified lists the limits come from the best-price table, which
                        // accepts rows for this customer or for CliCod 0.
                        strNomeArquivoProdutoTabelaPreco = "SELECT IFNULL(QtdMinima, 0), IFNULL(QtdMaxima, 0), IFNULL(Multiplo, 0) FROM TabelaPreco_Produto_MelhorPreco WHERE TPCod = " + TPCodProduto.ToString() + " AND ProdCod = " + item.Produto.ProdCod.ToString() + " AND (CliCod = 0 OR CliCod = " + pedido.CliCod.ToString() + ")";
                    }

                    List<object> arrProduto = Functions.GetArrObject(strNomeArquivoProdutoTabelaPreco);

                    if (arrProduto.Count > 2)
                    {
                        // These casts only work when SQLite returns the three columns as integers.
                        // If the row is missing, the Count check skips the per-product limits and
                        // the item still counts toward the total quantity.
                        long produtoPedidoMinimo = (long)arrProduto[0];
                        long produtoPedidoMaximo = (long)arrProduto[1];
                        long produtoPedidoMultiplo = (long)arrProduto[2];

                        // A minimum of 0 always passes. A maximum of 0 or a multiple of 0 switches
                        // that check off in the lines below.
                        if (produtoPedidoMinimo > item.QuantidadePedida)
                            return "Quantidade pedida do item '" + item.Produto.Nome + "' menor que a quantidade mínima requerida: " + produtoPedidoMinimo.ToString() + " UN(s).";
                        if (produtoPedidoMaximo > 0 && item.QuantidadePedida > produtoPedidoMaximo)
                            return "Quantidade pedida do item '" + item.Produto.Nome + "' maior que a quantidade máxima permitida: " + produtoPedidoMaximo.ToString() + " UN(s).";
                        if (produtoPedidoMultiplo > 0)
                        {
                            // Example: with a multiple of 12, quantities 12, 24 and 36 pass, and
                            // 30 is refused.
                            if (item.QuantidadePedida % produtoPedidoMultiplo != 0)
                                return "Venda fracionada não permitida para o item '" + item.Produto.Nome + "'. Utilize UNs múltiplas da caixa fechada (" + produtoPedidoMultiplo.ToString() + ") definida.\n\nEx.: " + produtoPedidoMultiplo.ToString() + ", " + (produtoPedidoMultiplo * 2).ToString() + ", " + (produtoPedidoMultiplo * 3).ToString() + ", etc.";
                        }
                    }
                    pedidoTotalUN += item.QuantidadePedida;
                }

                // Example: a list minimum of 50 with items of 20 and 28 units gives a total of 48
                // and fails, while a total of 50 or more passes.
                if (pedidoPedidoMinimoUN > pedidoTotalUN)
                    return "Quantidade total de UNs do pedido (" + pedidoTotalUN.ToString() + ") não atingiu o mínimo para finalização (" + pedidoPedidoMinimoUN.ToString() + ").";

                return "";
            }
            catch (Exception ex)
            {
                // On an exception the message itself is returned, so callers treat any failure as
                // a failed validation.
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Rewrites the whole order inside one transaction. It removes the items, resend rows and
        /// header stored under pedido.PedCod, then inserts the header, items and resend rows again.
        /// For a new order (PedCod 0) the deletes match nothing, and a number is assigned before
        /// the inserts. Returns true only after commit. Any failure is logged, rolled back in
        /// finally and reported as false, and pedido.PedCod may already hold the assigned number in
        /// that case.
        /// </summary>
        public static bool SalvaPedido(Pedido pedido)
        {
            SQLiteConnection conn = new SQLiteConnection(Functions.strConn);
            SQLiteTransaction transaction = null;

            string strNomeMetodo = "SalvaPedido";
            try
            {
                Configuracao configuracao = ConfiguracaoController.GetConfiguracao();
                string strNomeArquivo;
                // The connection is opened inside try, so a failure to open is also logged. The
                // finally block closes it on every path.
                conn.Open();
                transaction = conn.BeginTransaction();

                // Carrega dados pedido em edição caso necessário atualizar o mesmo
                strNomeArquivo = @"DELETE FROM Pedido_Produto WHERE PedCod = " + pedido.PedCod.ToString();
                // Each command runs on conn within the transaction. A false result is turned into
                // an exception, so the catch and the rollback in finally handle it like any other
                // failure.
                if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                    throw new Exception("Erro ao remover itens do pedido em edição para atualização.");

                strNomeArquivo = @"DELETE FROM Pedido_RepresentadaEmpresa WHERE PedCod = " + pedido.PedCod.ToString();
                if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                    throw new Exception("Erro ao remover ordem de reenvio do pedido em edição para atualização.");

                // Caso pedido em edição, pega a hora cadastrada inicialmente ao invés de pegar a data atual
                string strPedidoData = Functions.ReturnString(@"SELECT Data FROM Pedido WHERE PedCod = " + pedido.PedCod.ToString(), strArquivo, strNomeMetodo, conn, transaction);
                if (!string.IsNullOrEmpty(strPedidoData))
                {
                    DateTime nPedidoData = Functions.DateTimeTryParse(strPedidoData);
                    // A date that cannot be parsed comes back as MinValue. In that case the text
                    // is cleared so that the SQL expression for the current local time is used.
                    if (nPedidoData > DateTime.MinValue)
                        strPedidoData = "'" + nPedidoData.ToString("yyyy-MM-dd HH:mm") + "'";
                    else
                        strPedidoData = "";
                }

                // strPedidoData is SQL text inserted verbatim into the INSERT, not a bound value.
                // It is either a quoted 'yyyy-MM-dd HH:mm' literal, which drops the seconds, or
                // SQLite's DATETIME('NOW', 'LOCALTIME') call.
                if (string.IsNullOrEmpty(strPedidoData))
                    strPedidoData = "DATETIME('NOW', 'LOCALTIME')";

                // The header is deleted only after its Data was read above. Deleting it first
                // would make that read find nothing and stamp an edited order with the current
                // time.
                strNomeArquivo = @"DELETE FROM Pedido WHERE PedCod = " + pedido.PedCod.ToString();
                if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                    throw new Exception("Erro ao remover pedido em edição para atualização.");

                // A new number is taken as the highest PedCod plus one. With an empty table this
                // gives 1. The read is made without the open transaction.
                if (pedido.PedCod == 0)
                    pedido.PedCod = long.Parse(Functions.ReturnString("SELECT IFNULL((SELECT PedCod FROM Pedido ORDER BY PedCod DESC LIMIT 1), 0) + 1", strArquivo, strNomeMetodo));

                // Values are spliced into the SQL by string replacement rather than bound
                // parameters, so each placeholder becomes literal text. The text columns PedCodEDI
                // and Observacoes are quoted in the template itself, and the numeric ones are not.
                strNomeArquivo = @"INSERT INTO Pedido (PedCod, PedCodPDV, PedCodEDI, Data, PedStatusCod, CliCod, RepEmpCod, TPCod, CPCod, Observacoes, MediaDescontos, PedValorTotalMercadoria, 
                PedValorTotalST, PedValorTotalIPI, PedValorTotalVendaItens, PedValorTotal, PedValorTotalFaturadoItens, PedValorTotalFaturado, UsuCod) VALUES (@PedCod, @PedCodPDV, '@PedCodEDI', " + strPedidoData + @", 
                @PedStatusCod, @CliCod, @RepEmpCod, @TPCod, @CPCod, '@Observacoes', @MediaDescontos, @PedValorTotalMercadoria, 
                @PedValorTotalST, @PedValorTotalIPI, @PedValorTotalVendaItens, @PedValorTotal, @PedValorTotalFaturadoItens, @PedValorTotalFaturado, @UsuCod)";

                strNomeArquivo = strNomeArquivo.Replace("@PedCodPDV", pedido.PedCodPDV.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@PedCodEDI", string.IsNullOrEmpty(pedido.PedCodEDI) ? "" : pedido.PedCodEDI.Replace("'", ""));
                // The bare "@PedCod" placeholder is also a prefix of "@PedCodPDV" and
                // "@PedCodEDI", so those two must be replaced first. If this line ran earlier, it
                // would turn "@PedCodPDV" into the order number followed by "PDV".
                strNomeArquivo = strNomeArquivo.Replace("@PedCod", pedido.PedCod.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@PedStatusCod", pedido.PedStatusCod.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@CliCod", pedido.CliCod.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@RepEmpCod", pedido.RepEmpCod.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@TPCod", pedido.TPCod.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@CPCod", pedido.CPCod.ToString());
                strNomeArquivo = strNomeArquivo.Replace("@UsuCod", pedido.UsuCod.ToString()); 
                // Observacoes is always written as an empty string, whatever pedido.Observacoes
                // holds.
                strNomeArquivo = strNomeArquivo.Replace("@Observacoes", "");
                // decimal.ToString uses the current culture, so under pt-BR a value like 12,50 is
                // written as 12.50 for SQLite. There are no thousand separators here, so only the
                // decimal comma needs changing.
                strNomeArquivo = strNomeArquivo.Replace("@MediaDescontos", pedido.MediaDescontos.ToString().Replace(",", "."));
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotalMercadoria", pedido.PedValorTotalMercadoria.ToString().Replace(",", "."));
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotalST", pedido.PedValorTotalST.ToString().Replace(",", "."));
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotalIPI", pedido.PedValorTotalIPI.ToString().Replace(",", "."));
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotalVendaItens", pedido.PedValorTotalVendaItens.ToString().Replace(",", "."));
                // "@PedValorTotalFaturado", replaced on the next line, is a prefix of this
                // placeholder, so this longer one has to be replaced first.
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotalFaturadoItens", pedido.PedValorTotalFaturadoItens.ToString().Replace(",", "."));
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotalFaturado", pedido.PedValorTotalFaturado.ToString().Replace(",", "."));
                // "@PedValorTotal" is a prefix of the other four total placeholders, so it must be
                // replaced after all of them. Swapping the order would corrupt those columns.
                strNomeArquivo = strNomeArquivo.Replace("@PedValorTotal", pedido.PedValorTotal.ToString().Replace(",", "."));

                if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                    throw new Exception("Erro ao inserir pedido na base de dados.");

                // pedido.Itens and each item's Produto must be non-null here. A null throws inside
                // try, so the deletes above are rolled back as well and the previously stored
                // order stays as it was.
                foreach (Pedido_Produto itemPedido in pedido.Itens)
                {
                    strNomeArquivo = @"INSERT INTO Pedido_Produto (PedCod, ProdCod, QuantidadePedida, ValorUnitarioBruto, PercentualDesconto, ValorDesconto, ValorUnitario, PercentualST, ValorST,
                    PercentualIPI, ValorIPI, ValorUnitarioTotal, ValorTotalMercadoria, ValorTotalVenda, KitCod, MNACod, QuantidadeFaturada, ValorTotalFaturado, TPCod) VALUES (@PedCod, @ProdCod, 
                    @QuantidadePedida, @ValorUnitarioBruto, @PercentualDesconto, @ValorDesconto, @ValorUnitario, @PercentualST, @ValorST,
                    @PercentualIPI, @ValorIPI, @ValorUnitarioTotal, @ValorTotalMercadoria, @ValorTotalVenda, @KitCod, @MNACod, @QuantidadeFaturada, @ValorTotalFaturado, @TPCod)";
                    strNomeArquivo = strNomeArquivo.Replace("@PedCod", pedido.PedCod.ToString());
                    strNomeArquivo = strNomeArquivo.Replace("@ProdCod", itemPedido.Produto.ProdCod.ToString());
                    strNomeArquivo = strNomeArquivo.Replace("@QuantidadePedida", itemPedido.QuantidadePedida.ToString());
                    strNomeArquivo = strNomeArquivo.Replace("@ValorUnitarioBruto", itemPedido.ValorUnitarioBruto.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@PercentualDesconto", itemPedido.PercentualDesconto.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@ValorDesconto", itemPedido.ValorDesconto.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@PercentualST", itemPedido.PercentualST.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@ValorST", itemPedido.ValorST.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@PercentualIPI", itemPedido.PercentualIPI.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@ValorIPI", itemPedido.ValorIPI.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@ValorUnitarioTotal", itemPedido.ValorUnitarioTotal.ToString().Replace(",", "."));
                    // "@ValorUnitario" is a prefix of "@ValorUnitarioTotal" and
                    // "@ValorUnitarioBruto", so it must come after both are replaced. The same
                    // prefix rule means "@ValorST" must come after "@PercentualST"'s own token,
                    // which is a distinct name, and "@PedCod" must come before nothing longer that
                    // starts with it here.
                    strNomeArquivo = strNomeArquivo.Replace("@ValorUnitario", itemPedido.ValorUnitario.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@ValorTotalMercadoria", itemPedido.ValorTotalMercadoria.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@ValorTotalVenda", itemPedido.ValorTotalVenda.ToString().Replace(",", "."));
                    strNomeArquivo = strNomeArquivo.Replace("@KitCod", itemPedido.KitCod.ToString());
                    strNomeArquivo = strNomeArquivo.Replace("@MNACod", itemPedido.MNACod.ToString());
                    strNomeArquivo = strNomeArquivo.Replace("@QuantidadeFaturada", itemPedido.QuantidadeFaturada.ToString());
                    strNomeArquivo = strNomeArquivo.Replace("@ValorTotalFaturado", itemPedido.ValorTotalFaturado.ToString().Replace(",", "."));
                    // The item's own list code is stored as given, including 0. ValidaPedido and
                    // EnviaPedido fall back to the order's list for 0, but the stored row keeps 0.
                    strNomeArquivo = strNomeArquivo.Replace("@TPCod", itemPedido.TPCod.ToString());

                    if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                        throw new Exception("Erro ao inserir item de pedido na base de dados.");
                }

                // Stored positions are renumbered from 1 in Ordem order after the main distributor
                // is removed. Example: entries with Ordem 1 (the order's own distributor), 3 and 5
                // are stored as 1 and 2. GetPedido puts the main distributor back in front when
                // reading.
                if (pedido.OrdemReenvio != null)
                {
                    int ordem = 1;
                    // Não salva o passo do principal para primeiro reenvio
                    foreach (OrdemReenvio ordemReenvio in pedido.OrdemReenvio.Where(x => x.RepresentadaEmpresa.RepEmpCod != pedido.RepEmpCod).OrderBy(y => y.Ordem))
                    {
                        strNomeArquivo = @"INSERT INTO Pedido_RepresentadaEmpresa (PedCod, RepEmpCod, Ordem, CodigoApontador, DescontoAdicional, TipoDesconto, CPCod)
                        VALUES (@PedCod, @RepEmpCod, @Ordem, '@CodigoApontador', @DescontoAdicional, @TipoDesconto, @CPCod)";
                        strNomeArquivo = strNomeArquivo.Replace("@PedCod", pedido.PedCod.ToString());
                        strNomeArquivo = strNomeArquivo.Replace("@RepEmpCod", ordemReenvio.RepresentadaEmpresa.RepEmpCod.ToString());
                        strNomeArquivo = strNomeArquivo.Replace("@Ordem", ordem.ToString());
                        // Single quotes are doubled for the quoted SQL literal. A null
                        // CodigoApontador makes Replace drop the placeholder, so an empty string
                        // is stored.
                        strNomeArquivo = strNomeArquivo.Replace("@CodigoApontador", ordemReenvio.CodigoApontador?.Replace("'", "''"));
                        strNomeArquivo = strNomeArquivo.Replace("@DescontoAdicional", ordemReenvio.DescontoAdicional.ToString().Replace(",", "."));
                        strNomeArquivo = strNomeArquivo.Replace("@TipoDesconto", ordemReenvio.TipoDesconto.ToString());
                        strNomeArquivo = strNomeArquivo.Replace("@CPCod", ordemReenvio.CPCod.ToString());

                        if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                            throw new Exception("Erro ao inserir ordem de reenvio de pedido na base de dados.");
                        ordem++;
                    }
                }

                // Setting the transaction to null after commit tells the finally block not to roll
                // it back. Any earlier throw leaves it set, so the rollback there undoes every
                // delete and insert.
                transaction.Commit();
                transaction = null;
                return true;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return false;
            }
            finally
            {
                if (transaction != null)
                    transaction.Rollback();
                // The connection is closed on success and failure alike. When the commit was not
                // reached, the rollback above runs first.
                if (conn.State != System.Data.ConnectionState.Closed) conn.Close();
            }
        }

        /// <summary>
        /// Validates the order and builds a positional text payload of header, item and resend
        /// records. It posts that payload to SincronizaPedido.aspx and, when the reply parses to a
        /// number other than 0, stores it as PedCodPDV on pedido and in the local Pedido row with
        /// status 1. It does not save the order itself: the final UPDATE only changes a row already
        /// stored under pedido.PedCod, which SalvaPedido creates. Returns true only on that success
        /// path.
        /// </summary>
        public static bool EnviaPedido(Pedido pedido, bool exceptionMessage = true)
        {
            string strNomeMetodo = "EnviaPedido";
            errorMsgPedido = string.Empty;
            try
            {
                // Validation runs before any text is built. Its message is kept in errorMsgPedido
                // with a prefix, so the caller can show why the order was not sent.
                string strMensagem = ValidaPedido(pedido);
                if (!string.IsNullOrEmpty(strMensagem))
                {
                    errorMsgPedido = "Validação: " + strMensagem;
                    // Throwing here sends validation failures to the catch, so they are logged and
                    // return false whatever exceptionMessage says. That flag only affects the
                    // rejected-reply path.
                    throw new Exception(strMensagem);
                }

                string strDados;
                long TPCodPedido = pedido.TPCod;
                Configuracao configuracao = ConfiguracaoController.GetConfiguracao();
                // With unified price lists, the header is sent with the list code that appears
                // most often among the items. Items with code 0 count as a group, and if that
                // group wins, the order's own list is used.
                if (configuracao.UnificaTabelas && pedido.Itens.Count > 0)
                {
                    // Example: items with list codes 5, 5, 7 and 0 send 5. Items with codes 0, 0
                    // and 5 make 0 the most frequent, so the order's own TPCod is sent instead.
                    List<long> listaTPCods = new List<long>();
                    foreach (Pedido_Produto item in pedido.Itens)
                    {
                        listaTPCods.Add(item.TPCod);
                    }
                    // On a tie, GroupBy keeps first-appearance order and OrderByDescending is
                    // stable, so the list that appears first among the tied items wins.
                    TPCodPedido = listaTPCods.GroupBy(i => i).OrderByDescending(grp => grp.Count()).Select(grp => grp.Key).First();
                    if (TPCodPedido == 0)
                        TPCodPedido = pedido.TPCod;
                }

                // Each record starts with a type field (0 for header, 1 for item, 2 for resend).
                // Fields end with ";s;;" and records end with ";p;;". Field order is positional,
                // so adding or moving a field shifts every later one.
                strDados = @"0;s;;";
                strDados += pedido.PedCodPDV.ToString() + @";s;;";
                strDados += pedido.CliCod.ToString() + @";s;;";
                strDados += pedido.RepEmpCod.ToString() + @";s;;";
                strDados += TPCodPedido.ToString() + @";s;;";
                // This literal zero and the later zero fields are fixed values in the header
                // layout that keep every following field in its position.
                strDados += 0.ToString() + @";s;;";
                // The order date is written twice in dd/MM/yyyy HH:mm, filling two consecutive
                // header fields.
                strDados += pedido.Data.ToString("dd/MM/yyyy HH:mm") + @";s;;";
                strDados += pedido.Data.ToString("dd/MM/yyyy HH:mm") + @";s;;";
                strDados += 0.ToString() + @";s;;";
                strDados += pedido.CPCod.ToString() + @";s;;";
                // An always-empty field. Removing it would shift every later header field by one.
                strDados += @";s;;";
                // The pt-BR format with "0.00" gives, for example, "1234,50", which becomes
                // "1234.50". No group separator appears, because the format has no comma.
                strDados += pedido.MediaDescontos.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                strDados += pedido.PedValorTotalMercadoria.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                strDados += pedido.PedValorTotalST.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                strDados += pedido.PedValorTotalIPI.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                strDados += pedido.PedValorTotalVendaItens.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                strDados += 0.ToString() + @";s;;";
                strDados += 0.ToString() + @";s;;";
                strDados += pedido.PedValorTotal.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                if (pedido.PedCodEDI == null)
                    pedido.PedCodEDI = string.Empty;
                // PedCodEDI is made non-null above because it is URL-encoded here. This also
                // leaves the object with an empty string afterwards.
                strDados += System.Web.HttpUtility.UrlEncode(pedido.PedCodEDI).Replace("'", "") + @";s;;";
                strDados += pedido.UsuCod.ToString() + @";s;;";
                // The last header field is the EDI layout code found through the order's EDI file
                // link. The header record ends with ";p;;" instead of the field separator.
                strDados += Functions.ReturnString(@"SELECT EDI.EDILayoutCod FROM EDIArquivo_Pedidos EDIA_P
                INNER JOIN EDIArquivo EDIA ON EDIA_P.EDIArqCod = EDIA.EDIArqCod
                INNER JOIN EDI EDI ON EDIA.EDICod = EDI.EDICod
                WHERE EDIA_P.PedCod = " + pedido.PedCod.ToString(), strArquivo, strNomeMetodo) + @";p;;";

                // One item record is written per item, in list order. The last value is followed
                // directly by ";p;;" with no ";s;;", as in the header.
                foreach (Pedido_Produto itemPedido in pedido.Itens)
                {
                    strDados += @"1;s;;";
                    strDados += itemPedido.Produto.ProdCod.ToString() + @";s;;";
                    // Items with list code 0 send the order's TPCod, the same fallback
                    // ValidaPedido uses for the quantity limits.
                    strDados += (itemPedido.TPCod > 0 ? itemPedido.TPCod : pedido.TPCod).ToString() + @";s;;";
                    strDados += itemPedido.KitCod.ToString() + @";s;;";
                    strDados += itemPedido.QuantidadePedida.ToString() + @";s;;";
                    strDados += itemPedido.ValorUnitarioBruto.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.PercentualDesconto.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorDesconto.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorUnitario.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorTotalMercadoria.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.PercentualST.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorST.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.PercentualIPI.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorIPI.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorUnitarioTotal.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                    strDados += itemPedido.ValorTotalVenda.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".");
                    strDados += @";p;;";
                }

                // The resend positions sent start at 1 and count only the entries left after the
                // order's own distributor is excluded.
                int reenvioRelacionamentoCaminho = 1;
                if (pedido.OrdemReenvio != null)
                {
                    // This uses the same filter and ordering as SalvaPedido, so the positions sent
                    // match the Ordem values stored locally.
                    foreach (OrdemReenvio ordemReenvio in pedido.OrdemReenvio.Where(x => x.RepresentadaEmpresa.RepEmpCod != pedido.RepEmpCod).OrderBy(y => y.Ordem))
                    {
                        strDados += @"2;s;;";
                        strDados += ordemReenvio.RepresentadaEmpresa.RepEmpCod.ToString() + @";s;;";
                        strDados += reenvioRelacionamentoCaminho.ToString() + @";s;;";
                        strDados += ordemReenvio.CodigoApontador + @";s;;";
                        strDados += ordemReenvio.DescontoAdicional.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + @";s;;";
                        strDados += ordemReenvio.CPCod.ToString() + @";s;;";
                        strDados += ordemReenvio.TipoDesconto.ToString();
                        strDados += @";p;;";
                        reenvioRelacionamentoCaminho++;
                    }
                }

                // The token of the linked customer panel is preferred. The configuration's own
                // token is used only when no such link exists.
                string strUrlIntegracao = Functions.ReturnString(@"SELECT CLI.Token FROM Configuracao CFG INNER JOIN PainelCliente CLI ON CFG.CliCod = CLI.CliCod WHERE CFG.AcessoRep = 1", strArquivo, "sync");
                // Both token queries pass "sync" as the method name for logging.
                if (string.IsNullOrEmpty(strUrlIntegracao))
                    strUrlIntegracao = Functions.ReturnString(@"SELECT IFNULL(Token, '') FROM Configuracao", strArquivo, "sync");

                string url = Functions.urlWService + "SincronizaPedido.aspx";
                // The body carries PE=1, the token as tkn and the full record text as strEnvPed,
                // in that order.
                String postData = "PE=1&tkn=" + strUrlIntegracao;
                
                postData += "&strEnvPed=" + strDados;
                string strRetorno = Functions.GetHtmlResponse(url, postData);

                long nRetorno = 0;
                // Any reply that is not a number leaves PedCodPDV at 0, and the reply text is then
                // treated as the error message.
                long.TryParse(strRetorno, out nRetorno);
                // pedido.PedCodPDV is overwritten on every reply, so a rejected send leaves it at
                // 0 on the object even if it held a number before. The local row is only changed
                // on success.
                pedido.PedCodPDV = nRetorno;

                if (pedido.PedCodPDV == 0)
                {
                    errorMsgPedido = strRetorno;

                    // When exceptionMessage is false, a rejected send returns false without
                    // logging. The reason is left only in errorMsgPedido.
                    if (!exceptionMessage)
                        return false;

                    throw new Exception(string.IsNullOrEmpty(strRetorno) ? "Erro genérico de envio de pedido." : strRetorno);
                }

                // The local row is marked as sent with the server's number. This update runs
                // outside any transaction and its result is not checked.
                Functions.InsertCommand(@"UPDATE Pedido SET PedCodPDV = " + pedido.PedCodPDV.ToString() + ", PedStatusCod = 1 WHERE PedCod = " + pedido.PedCod.ToString(), strArquivo, strNomeMetodo, 0);
                return true;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes an order's items and header in one transaction, items first. If either command
        /// reports failure, the exception rolls back both, so a failure leaves both tables as they
        /// were. Returns false on any error after logging it.
        /// </summary>
        public static bool DeletaPedido(long pedCod)
        {
            SQLiteConnection conn = new SQLiteConnection(Functions.strConn);
            SQLiteTransaction transaction = null;

            string strNomeMetodo = "DeletaPedido";
            try
            {
                string strNomeArquivo;
                conn.Open();
                transaction = conn.BeginTransaction();

                // Resend rows in Pedido_RepresentadaEmpresa are not removed here; only the items
                // and the header are.
                strNomeArquivo = @"DELETE FROM Pedido_Produto WHERE PedCod = " + pedCod.ToString();
                if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                    throw new Exception("Erro ao remover itens do pedido.");

                strNomeArquivo = @"DELETE FROM Pedido WHERE PedCod = " + pedCod.ToString();
                if (!Functions.InsertCommand(strNomeArquivo, strArquivo, strNomeMetodo, 0, conn, transaction))
                    throw new Exception("Erro ao remover pedido.");

                transaction.Commit();
                transaction = null;

                return true;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return false;
            }
            finally
            {
                if (transaction != null)
                    transaction.Rollback();
                if (conn.State != System.Data.ConnectionState.Closed) conn.Close();
            }
        }

        /// <summary>
        /// index is passed back unchanged as the second page argument. The lots arrive sorted by
        /// DataValidade, earliest first.
        /// </summary>
        public static void CarregaLotes(long prodCod, long repEmpCod, int index)
        {
            string strNomeMetodo = "CarregaLotes";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaLotes", JsonConvert.SerializeObject(GetProdutosLotes(prodCod, repEmpCod)), index);
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }
        
        /// <summary>
        /// Prepares the smart-order screen for one customer across every price list the customer
        /// may use, with no distributor filter. It builds the list codes and a per-list stock
        /// expression, reads raw price rows for every product in those lists and then the product
        /// details separately. It sends both inside one RetPedidoInteligente object.
        /// </summary>
        public static void AlteraClientePedidoInteligente(long cliCod)
        {
            string strNomeMetodo = "AlteraClientePedidoInteligente";
            try
            {
                // The "0" seed keeps the IN lists and the CASE valid when there are no lists. In
                // that case the stock column becomes the constant 0.
                string strTabelas = "0";
                string strCaseEstoque = " CASE TP_P.TPCod ";

                List<TabelaPreco> listaTabelaPreco = GetTabelasPrecos(cliCod, 0);
                // Example: lists 3 and 8 give strTabelas "0,3,8" and a CASE with WHEN 3 and WHEN 8
                // branches. Each branch sums stock over its own distributor codes, such as
                // "0,2,4".
                foreach (TabelaPreco tabela in listaTabelaPreco)
                {
                    string strRepsTabela = "0";
                    // With repEmpCod 0 the resend rows keep their stored order. Only their
                    // distributor codes are used here.
                    List<OrdemReenvio> listaReenvio = GetOrdemReenvioTabela(tabela.TPCod, cliCod, 0);
                    if (listaReenvio.Count > 0)
                    {
                        foreach (OrdemReenvio reenvio in listaReenvio)
                        {
                            strRepsTabela += "," + reenvio.RepresentadaEmpresa.RepEmpCod.ToString();
                        }
                    }
                    else
                    {
                        foreach (RepresentadaEmpresa rep in GetRepresentadas(cliCod, tabela.TPCod))
                        {
                            strRepsTabela += "," + rep.RepEmpCod.ToString();
                        }
                    }
                    strTabelas += "," + tabela.TPCod.ToString();
                    // Stock for each list is summed over its resend distributors. If there are
                    // none, the distributors allowed for that list are used instead.
                    strCaseEstoque += " WHEN " + tabela.TPCod.ToString() + " THEN IFNULL((SELECT SUM(Estoque) FROM RepresentadaEmpresa_Estoque WHERE RepEmpCod IN (" + strRepsTabela + ") AND ProdCod = PR.ProdCod), 0) ";
                }
                // With no lists the stock expression is the constant 0 with no EstoqueRepEmp
                // alias, and both IN lists then hold only 0.
                if (strTabelas.Equals("0"))
                    strCaseEstoque = "0";
                else
                    strCaseEstoque += " ELSE 0 END EstoqueRepEmp ";

                RetPedidoInteligente ret = new RetPedidoInteligente();
                ret.Tabelas = listaTabelaPreco;
                ret.Produtos = new List<Produto>();

                // Itens is kept as raw rows, one per product and list, because TabelaPreco_Produto
                // is inner-joined on each list. Columns: product, price, discount, list code, tier
                // text, stock. Price by list type: 1 is the list price; 2 is the state price
                // raised by the list percentage; 3 is the state price; 4 is the list price, unless
                // its integer part is 0, then the state price. Example for type 2: a state price
                // of 10.00 with 20% gives 12.00. Tiers are "qty#price#percent" entries joined by
                // GROUP_CONCAT.
                ret.Itens = Functions.GetListArrObject(@"SELECT 
	                    PR.ProdCod,  
	                    CASE TP.Tipo  
		                    WHEN 1 THEN IFNULL(TP_P.PrecoVenda, 0) 
		                    WHEN 2 THEN IFNULL(P_E.Preco, 0) + (IFNULL(P_E.Preco, 0) * (IFNULL(NULL, TP.Percentual) / 100.00))  
		                    WHEN 3 THEN IFNULL(P_E.Preco, 0)  
		                    WHEN 4 THEN CASE WHEN CAST(IFNULL(TP_P.PrecoVenda, 0) AS INT) = 0 THEN IFNULL(P_E.Preco, 0) ELSE TP_P.PrecoVenda END
		                    ELSE 0  
	                    END PrecoVenda,  
	                    IFNULL(TP_P.Percentual, CASE WHEN TP.Tipo = 3 THEN IFNULL(TP.Percentual, 0) ELSE 0 END) PercentualDesconto,  
	                    IFNULL(TP_P.TPCod, 0),
                        IFNULL((SELECT GROUP_CONCAT(CAST(QtdMinima AS TEXT) || '#' || CAST(PrecoVenda AS TEXT) || '#' || CAST (Percentual AS TEXT)) FROM TabelaPreco_Produto_Escalonado WHERE TPCod = TP_P.TPCod AND ProdCod = PR.ProdCod ORDER BY QtdMinima), ''), " + strCaseEstoque + @"
                    FROM Produto PR 
                    LEFT JOIN Cliente CLI ON CLI.CliCod = " + cliCod.ToString() + @"
                    LEFT JOIN Produto_Estado P_E ON P_E.EstCod = CLI.EstCod AND P_E.ProdCod = PR.ProdCod  
                    LEFT JOIN TabelaPreco TP ON TP.TPCod IN (" + strTabelas + @")
                    INNER JOIN TabelaPreco_Produto TP_P ON TP_P.ProdCod = PR.ProdCod AND TP_P.TPCod = TP.TPCod
                    LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod  
                    LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod  
                    LEFT JOIN AviseMe AV ON AV.ProdCod = PR.ProdCod ");

                // Product details are read once per product that appears in any of the lists, then
                // sorted by name in memory by the OrderBy on the returned rows.
                foreach (List<object> arrProduto in Functions.GetListArrObject(@"SELECT 
	                PR.ProdCod,  
	                PR.Nome,  
	                PR.CodigoReferencia,  
	                PR.EAN,  
	                IFNULL((SELECT Arquivo FROM Produto_Imagem WHERE ProdCod = PR.ProdCod LIMIT 1), '') Imagem,  
	                IFNULL(IND.IndCod, 0) IndCod,
	                IFNULL(IND.Nome, 'N/D') IndNome,  
	                IFNULL(PG.PGCod, 0) PGCod,
	                IFNULL(PG.Nome, 'N/D') PGNome,  
	                IFNULL(PR.PrincipioAtivo, '')
                FROM Produto PR 
                LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod  
                LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod  
                LEFT JOIN AviseMe AV ON AV.ProdCod = PR.ProdCod
                WHERE EXISTS (SELECT 1 FROM TabelaPreco_Produto WHERE ProdCod = PR.ProdCod AND TPCod IN (" + strTabelas + "))").OrderBy(x => x[1]))
                {
                    // The direct (long) casts need integer values in columns 0, 5 and 7. IFNULL
                    // gives 0 for a missing industry or group.
                    ret.Produtos.Add(new Produto
                    {
                        ProdCod = (long)arrProduto[0],
                        Nome = arrProduto[1].ToString(),
                        CodigoReferencia = arrProduto[2].ToString(),
                        EAN = arrProduto[3].ToString(),
                        Imagens = arrProduto[4].ToString(),
                        IndCod = (long)arrProduto[5],
                        IndNome = arrProduto[6].ToString(),
                        PGCod = (long)arrProduto[7],
                        PGNome = arrProduto[8].ToString(),
                        PrincipioAtivo = arrProduto[9].ToString(),
                    });
                }

                // The page receives the smart-order data through the same function as one normal
                // list, with empty terms and resend list and no extra discount.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaDadosTabelaSelecionada",
                    JsonConvert.SerializeObject(new List<CondicaoPagamento>()),
                    JsonConvert.SerializeObject(ret),
                    0,
                    JsonConvert.SerializeObject(new List<OrdemReenvio>()),
                    false
                    );
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds a stored order with display names, items, resend order, kit contents and
        /// invoices. Any exception, including a PedCod with no row, is logged and turns into a null
        /// result, so callers must handle null.
        /// </summary>
        public static Pedido GetPedido(long pedCod)
        {
            string strNomeMetodo = "GetPedido";
            try
            {
                Pedido pedido = new Pedido();
                // Columns are read by position below. Inserting a column in the middle of this
                // select shifts every later index.
                List<object> arrPedido = Functions.GetArrObject(@"SELECT PedCod, PedCodPDV, Data, PED.PedStatusCod, PED.CliCod, PED.RepEmpCod, PED.TPCod, PED.CPCod, IFNULL(Observacoes, ''), MediaDescontos, PedValorTotalMercadoria, 
                PedValorTotalST, PedValorTotalIPI, PedValorTotalVendaItens, PedValorTotal, PedValorTotalFaturadoItens, PedValorTotalFaturado, IFNULL(CLI.RazaoSocial, ''), IFNULL(REPEMP.Nome, ''), IFNULL(TP.Nome, ''), 
                IFNULL(CP.Nome, ''), IFNULL(PS.Nome, ''), IFNULL(PED.PedCodEDI, ''), IFNULL(CLI.CNPJ, ''), IFNULL(PED.UsuCod, 0), IFNULL(PED.CobTipo, ''), IFNULL(PED.CobURLCobranca, ''), IFNULL(PED.CobURLBoletoPDF, ''), 
                IFNULL(PED.CobQRCodePixBase64, ''), IFNULL(PED.CobQRCodePixPayload, '')
                FROM Pedido PED
                LEFT JOIN Cliente CLI ON PED.CliCod = CLI.CliCod
                LEFT JOIN PedidoStatus PS ON PED.PedStatusCod = PS.PedStatusCod
                LEFT JOIN RepresentadaEmpresa REPEMP ON PED.RepEmpCod = REPEMP.RepEmpCod
                LEFT JOIN TabelaPreco TP ON PED.TPCod = TP.TPCod
                LEFT JOIN CondicaoPagamento CP ON PED.CPCod = CP.CPCod
                WHERE PedCod = " + pedCod.ToString());
                // With no matching row, the list is empty and this index throws. The method then
                // returns null.
                pedido.PedCod = (long)arrPedido[0];
                pedido.PedCodPDV = (long)arrPedido[1];
                pedido.Data = Functions.DateTimeTryParse(arrPedido[2].ToString());
                pedido.PedStatusCod = (long)arrPedido[3];
                pedido.CliCod = (long)arrPedido[4];
                pedido.RepEmpCod = (long)arrPedido[5];
                pedido.TPCod = (long)arrPedido[6];
                pedido.CPCod = (long)arrPedido[7];
                pedido.Observacoes = arrPedido[8].ToString();
                pedido.MediaDescontos = Functions.DecimalTryParse(arrPedido[9].ToString());
                pedido.PedValorTotalMercadoria = Functions.DecimalTryParse(arrPedido[10].ToString());
                pedido.PedValorTotalST = Functions.DecimalTryParse(arrPedido[11].ToString());
                pedido.PedValorTotalIPI = Functions.DecimalTryParse(arrPedido[12].ToString());
                pedido.PedValorTotalVendaItens = Functions.DecimalTryParse(arrPedido[13].ToString());
                pedido.PedValorTotal = Functions.DecimalTryParse(arrPedido[14].ToString());
                pedido.PedValorTotalFaturadoItens = Functions.DecimalTryParse(arrPedido[15].ToString());
                pedido.PedValorTotalFaturado = Functions.DecimalTryParse(arrPedido[16].ToString());
                pedido.CliNome = arrPedido[17].ToString();
                pedido.RepEmpNome = arrPedido[18].ToString();
                pedido.TPNome = arrPedido[19].ToString();
                pedido.CPNome = arrPedido[20].ToString();
                pedido.PedStatusNome = arrPedido[21].ToString();
                pedido.PedCodEDI = arrPedido[22].ToString();
                pedido.CliCNPJ = arrPedido[23].ToString();
                pedido.CliCNPJFormatado = Functions.FormataCNPJ(arrPedido[23].ToString());
                pedido.UsuCod = (long)arrPedido[24];
                pedido.CobTipo = arrPedido[25].ToString();
                pedido.CobURLCobranca = arrPedido[26].ToString();
                pedido.CobURLBoletoPDF = arrPedido[27].ToString();
                pedido.CobQRCodePixBase64 = arrPedido[28].ToString();
                pedido.CobQRCodePixPayload = arrPedido[29].ToString();
                // RepEmpCNPJ is always left empty by this method. UsuNome stays empty unless the
                // user row is found.
                pedido.RepEmpCNPJ = string.Empty;
                pedido.UsuNome = string.Empty;
                if (pedido.UsuCod > 0)
                {
                    List<object> arrUsu = Functions.GetArrObject(@"SELECT UsuNome FROM Usuario_Cliente WHERE UsuCod = " + pedido.UsuCod.ToString());
                    if (arrUsu.Count > 0)
                        pedido.UsuNome = arrUsu[0].ToString().Trim();
                }

                List<Pedido_Produto> listaPedidoItens = new List<Pedido_Produto>();
                // The item query inner-joins Pedido and Cliente, so items come back only when the
                // order's customer row exists. The PMC comes from the customer's state.
                foreach (List<object> arrItens in Functions.GetListArrObject(@"SELECT PP.ProdCod, QuantidadePedida, ValorUnitarioBruto, PercentualDesconto, ValorDesconto, ValorUnitario, PP.PercentualST, ValorST, PP.PercentualIPI, ValorIPI, 
                ValorUnitarioTotal, ValorTotalMercadoria, ValorTotalVenda, IFNULL(PP.KitCod, 0), IFNULL(PP.MNACod, 0), IFNULL(QuantidadeFaturada, 0), IFNULL(ValorTotalFaturado, 0), IFNULL(PR.Nome, ''), IFNULL(MNA.Nome, ''), 
                IFNULL(IND.Nome, 'N/D'), IFNULL(PR.IndCod, 0), IFNULL(PR.PGCod, 0), IFNULL(PG.Nome, 'N/D'), IFNULL(KIT.Nome, 'N/D'), IFNULL((SELECT Arquivo FROM Produto_Imagem WHERE ProdCod = PR.ProdCod LIMIT 1), '') Imagem, 
                IFNULL(PR.Estoque, 0), IFNULL((SELECT Estoque FROM RepresentadaEmpresa_Estoque WHERE RepEmpCod = PED.RepEmpCod AND ProdCod = PR.ProdCod LIMIT 1), 0) EstoqueRepEmp, IFNULL(PR.EAN, ''),
                IFNULL(PP.TPCod, 0), IFNULL((SELECT PMC FROM Produto_Estado WHERE ProdCod = PP.ProdCod AND EstCod = CLI.EstCod LIMIT 1), 0)
                FROM Pedido_Produto PP
                INNER JOIN Pedido PED ON PP.PedCod = PED.PedCod
                INNER JOIN Cliente CLI ON PED.CliCod = CLI.CliCod
                LEFT JOIN Kit KIT ON PP.KitCod = KIT.KitCod
                LEFT JOIN Produto PR ON PP.ProdCod = PR.ProdCod
                LEFT JOIN MotivoNaoAtendimento MNA ON PP.MNACod = MNA.MNACod
                LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod
                LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod
                WHERE PP.PedCod = " + pedCod.ToString()))
                {
                    Pedido_Produto pedidosProduto = new Pedido_Produto();
                    pedidosProduto.Produto = new Produto
                    {
                        ProdCod = (long)arrItens[0],
                        Nome = arrItens[17].ToString(),
                        IndNome = arrItens[19].ToString(),
                        IndCod = (long)arrItens[20],
                        PGCod = (long)arrItens[21],
                        PGNome = arrItens[22].ToString(),
                        Imagens = arrItens[24].ToString(),
                        Estoque = (long)arrItens[25],
                        EAN = arrItens[27].ToString(),
                        PMC = Functions.DecimalTryParse(arrItens[29].ToString())
                    };
                    pedidosProduto.QuantidadePedida = (long)arrItens[1];
                    pedidosProduto.ValorUnitarioBruto = Functions.DecimalTryParse(arrItens[2].ToString());
                    pedidosProduto.PercentualDesconto = Functions.DecimalTryParse(arrItens[3].ToString());
                    pedidosProduto.ValorDesconto = Functions.DecimalTryParse(arrItens[4].ToString());
                    pedidosProduto.ValorUnitario = Functions.DecimalTryParse(arrItens[5].ToString());
                    pedidosProduto.PercentualST = Functions.DecimalTryParse(arrItens[6].ToString());
                    pedidosProduto.ValorST = Functions.DecimalTryParse(arrItens[7].ToString());
                    pedidosProduto.PercentualIPI = Functions.DecimalTryParse(arrItens[8].ToString());
                    pedidosProduto.ValorIPI = Functions.DecimalTryParse(arrItens[9].ToString());
                    pedidosProduto.ValorUnitarioTotal = Functions.DecimalTryParse(arrItens[10].ToString());
                    pedidosProduto.ValorTotalMercadoria = Functions.DecimalTryParse(arrItens[11].ToString());
                    pedidosProduto.ValorTotalVenda = Functions.DecimalTryParse(arrItens[12].ToString());
                    pedidosProduto.KitCod = (long)arrItens[13];
                    pedidosProduto.MNACod = (long)arrItens[14];
                    pedidosProduto.QuantidadeFaturada = (long)arrItens[15];
                    pedidosProduto.ValorTotalFaturado = Functions.DecimalTryParse(arrItens[16].ToString());
                    // A fully billed item shows as served. Otherwise, for statuses 2, 4 and 5, the
                    // item shows the stored reason, or "Não Especificado" if none is stored. Other
                    // statuses show the order's status name.
                    if (pedidosProduto.QuantidadeFaturada >= pedidosProduto.QuantidadePedida)
                    {
                        pedidosProduto.MNANome = "Atendido";
                    }
                    else
                    {
                        switch (pedido.PedStatusCod)
                        {
                            case 2:
                            case 4:
                            case 5:
                                if (pedidosProduto.QuantidadeFaturada < pedidosProduto.QuantidadePedida)
                                {
                                    pedidosProduto.MNANome = arrItens[18].ToString();
                                    if (string.IsNullOrEmpty(pedidosProduto.MNANome))
                                        pedidosProduto.MNANome = "Não Especificado";
                                }
                                break;
                            default:
                                pedidosProduto.MNANome = pedido.PedStatusNome;
                                break;
                        }
                    }
                    pedidosProduto.KitNome = arrItens[23].ToString();
                    pedidosProduto.TPCod = (long)arrItens[28];

                    listaPedidoItens.Add(pedidosProduto);
                }
                pedido.Itens = listaPedidoItens;

                pedido.OrdemReenvio = new List<OrdemReenvio>();
                // Resend rows come back in stored Ordem, with the name breaking ties. Rows for
                // distributors missing from RepresentadaEmpresa are dropped by the inner join.
                foreach (List<object> arrItens in Functions.GetListArrObject(@"SELECT 
	                P_RE.Ordem,
	                RE.RepEmpCod,
	                RE.Nome,
	                P_RE.CodigoApontador, 
	                P_RE.DescontoAdicional, 
	                P_RE.TipoDesconto, 
	                P_RE.CPCod
                FROM Pedido_RepresentadaEmpresa P_RE
                INNER JOIN RepresentadaEmpresa RE ON P_RE.RepEmpCod = RE.RepEmpCod
                WHERE P_RE.PedCod = " + pedCod.ToString() + @"
                ORDER BY P_RE.Ordem, RE.Nome"))
                {
                    pedido.OrdemReenvio.Add(new OrdemReenvio()
                    {
                        Ordem = (long)arrItens[0],
                        RepresentadaEmpresa = new RepresentadaEmpresa()
                        {
                            RepEmpCod = (long)arrItens[1],
                            Nome = arrItens[2].ToString()
                        },
                        CodigoApontador = arrItens[3].ToString(),
                        DescontoAdicional = Functions.DecimalTryParse(arrItens[4].ToString()),
                        TipoDesconto = (long)arrItens[5],
                        CPCod = (long)arrItens[6]
                    });
                }
                // Caso o primeiro indice seja diferente da representada de origem do pedido (bug migração precodois -> PE)
                if (pedido.OrdemReenvio.Count > 0 && pedido.OrdemReenvio.Where(x => x.RepresentadaEmpresa.RepEmpCod == pedido.RepEmpCod).Count() == 0)
                {
                    // Example: stored rows 1 and 2 become 2 and 3, and the order's own distributor
                    // is added as 1 with the order's payment term. An order with no stored resend
                    // rows keeps an empty list.
                    pedido.OrdemReenvio.Add(new OrdemReenvio() { Ordem = 0, RepresentadaEmpresa = new RepresentadaEmpresa() { RepEmpCod = pedido.RepEmpCod, Nome = pedido.RepEmpNome }, CodigoApontador = string.Empty, DescontoAdicional = 0, TipoDesconto = 0, CPCod = pedido.CPCod });
                    foreach (OrdemReenvio reenvio in pedido.OrdemReenvio)
                        reenvio.Ordem += 1;
                }

                List<Kit_Produto> listaPromocao = new List<Kit_Produto>();
                // Kit contents are fetched once per distinct kit code used by the items, with the
                // order's distributor and customer.
                foreach (long item in pedido.Itens.Where(x => x.KitCod > 0).Select(y => y.KitCod).Distinct())
                {
                    listaPromocao.AddRange(KitController.GetKits_Produtos(item, pedido.RepEmpCod, pedido.CliCod));
                }
                pedido.ItensKit = listaPromocao;

                List<NotaFiscal> listaNotas = new List<NotaFiscal>();
                // Invoices are matched on the server number PedCodPDV, not on the local PedCod.
                foreach (List<object> arrNota in Functions.GetListArrObject(@"SELECT NFCod, Numero, Serie, DataFaturamento, ChaveAcesso, ValorST, ValorICMS, ValorTotal, XML FROM NotaFiscal WHERE PedCodPDV = " + pedido.PedCodPDV.ToString()))
                {
                    listaNotas.Add(new NotaFiscal()
                    {
                        NFCod = (long)arrNota[0],
                        PedCodPDV = pedido.PedCodPDV,
                        Numero = arrNota[1].ToString(),
                        Serie = arrNota[2].ToString(),
                        DataFaturamento = Functions.DateTimeTryParse(arrNota[3].ToString()),
                        ChaveAcesso = arrNota[4].ToString(),
                        ValorST = Functions.DecimalTryParse(arrNota[5].ToString()),
                        ValorICMS = Functions.DecimalTryParse(arrNota[6].ToString()),
                        ValorTotal = Functions.DecimalTryParse(arrNota[7].ToString()),
                        XML = arrNota[8].ToString()
                    });
                }
                pedido.NotasFiscais = listaNotas;
                // When any invoice exists, "Atendido" in the status name is shown as "Faturado".
                // The stored status is not changed.
                if (pedido.NotasFiscais.Count > 0)
                {
                    // Força status Faturado
                    pedido.PedStatusNome = pedido.PedStatusNome.Replace("Atendido", "Faturado");
                }

                return pedido;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads every customer sorted by company name and joins the address parts into one text.
        /// An empty street becomes "N/D". Each later non-empty part is appended after ", ", and the
        /// postal code gets a "CEP: " prefix. Example: with only street, number and city filled,
        /// the text is "street, number, city".
        /// </summary>
        public static List<Cliente> GetClientes()
        {
            string strNomeMetodo = "GetClientes";
            List<Cliente> clientes = new List<Cliente>();
            try
            {
                // Cliente 
                foreach (List<object> arrCliente in Functions.GetListArrObject(@"SELECT 
	                CliCod, RazaoSocial, NomeFantasia, CNPJ, Logradouro, Numero, Complemento, Bairro, CEP, Cidade, IFNULL(ES.Nome, ''), Email, LimiteCredito, CreditoDisponivel
                FROM Cliente CLI
                LEFT JOIN Estado ES ON CLI.EstCod = ES.EstCod
                ORDER BY 2"))
                {
                    string strEnderecoCliente = arrCliente[4].ToString();
                    if (string.IsNullOrEmpty(strEnderecoCliente))
                        strEnderecoCliente = "N/D";
                    if (!string.IsNullOrEmpty(arrCliente[5].ToString()))
                        strEnderecoCliente += ", " + arrCliente[5]?.ToString();
                    if (!string.IsNullOrEmpty(arrCliente[6].ToString()))
                        strEnderecoCliente += ", " + arrCliente[6]?.ToString();
                    if (!string.IsNullOrEmpty(arrCliente[7].ToString()))
                        strEnderecoCliente += ", " + arrCliente[7]?.ToString();
                    if (!string.IsNullOrEmpty(arrCliente[8].ToString()))
                        strEnderecoCliente += ", CEP: " + arrCliente[8]?.ToString();
                    if (!string.IsNullOrEmpty(arrCliente[9].ToString()))
                        strEnderecoCliente += ", " + arrCliente[9]?.ToString();
                    if (!string.IsNullOrEmpty(arrCliente[10].ToString()))
                        strEnderecoCliente += ", " + arrCliente[10]?.ToString();

                    // The name and CNPJ are cast directly to string, so they must be text. The
                    // CNPJ is stored as formatted by Functions.FormataCNPJ.
                    Cliente cliente = new Cliente
                    {
                        CliCod = (long)arrCliente[0],
                        RazaoSocial = (string)arrCliente[1],
                        NomeFantasia = (string)arrCliente[2],
                        CNPJ = Functions.FormataCNPJ((string)arrCliente[3]),
                        Endereco = strEnderecoCliente,
                        LimiteCredito = Functions.DecimalTryParse(arrCliente[12].ToString()),
                        CreditoDisponivel = Functions.DecimalTryParse(arrCliente[13].ToString())
                    };
                    clientes.Add(cliente);
                }

                return clientes;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                // On failure the customers read so far are returned, so the list may be partial
                // rather than empty. Every Get* list method below follows the same rule.
                return clientes;
            }
        }

        /// <summary>
        /// Returns distributors sorted by name, with optional filters. A cliCod above 0 keeps those
        /// with no state restriction or one covering the customer's state. A tpCod above 0 keeps
        /// those the list allows, or all of them when the list names none. With both set, the
        /// customer's resend rule for that list, if any, restricts the set further.
        /// </summary>
        public static List<RepresentadaEmpresa> GetRepresentadas(long cliCod, long tpCod)
        {
            string strNomeMetodo = "GetRepresentadas";
            List<RepresentadaEmpresa> RepresentadaEmpresas = new List<RepresentadaEmpresa>();
            try
            {
                // "WHERE 1 = 1" lets each optional filter start with AND. The customer join stays
                // in the SQL even for cliCod 0, where the CLI columns come back NULL unless a
                // customer has code 0.
                string strWhereCliente = "SELECT RepEmpCod, Nome FROM RepresentadaEmpresa RE LEFT JOIN Cliente CLI ON CLI.CliCod = " + cliCod.ToString() + " WHERE 1 = 1 ";
                if (cliCod > 0)
                    strWhereCliente += @"
                    AND (
	                    NOT EXISTS (SELECT 1 FROM RepresentadaEmpresa_Estado WHERE RepEmpCod = RE.RepEmpCod)
	                    OR EXISTS (SELECT 1 FROM RepresentadaEmpresa_Estado WHERE RepEmpCod = RE.RepEmpCod AND EstCod = CLI.EstCod)
                    ) ";

                if (tpCod > 0)
                    strWhereCliente += @" 
                    AND (
	                    NOT EXISTS (SELECT 1 FROM TabelaPreco_RepresentadaEmpresa WHERE TPCod = " + tpCod.ToString() + @")
	                    OR EXISTS (SELECT 1 FROM TabelaPreco_RepresentadaEmpresa WHERE TPCod = " + tpCod.ToString() + @" AND RepEmpCod = RE.RepEmpCod)
                    ) ";

                // With both a customer and a list set, distributors with a resend rule follow that
                // rule's order. Those without one sort first, since NULL sorts before numbers, and
                // then by name.
                if (cliCod > 0 && tpCod > 0)
                {
                    strWhereCliente += @" 
                    AND (
                        NOT EXISTS (SELECT 1 FROM TabelaPreco_Reenvio WHERE TPCod = " + tpCod.ToString() + @" AND CliCod = CLI.CliCod)
                        OR EXISTS (SELECT 1 FROM TabelaPreco_Reenvio WHERE TPCod = " + tpCod.ToString() + @" AND CliCod = CLI.CliCod AND RepEmpCod = RE.RepEmpCod)
                    )
                    
                    ORDER BY (SELECT Ordem FROM TabelaPreco_Reenvio WHERE TPCod = " + tpCod.ToString() + @" AND CliCod = CLI.CliCod AND RepEmpCod = RE.RepEmpCod LIMIT 1), 2";
                }
                else
                {
                    strWhereCliente += " ORDER BY 2";
                }

                //Representadas Empresa
                foreach (List<object> arrRepEmp in Functions.GetListArrObject(strWhereCliente))
                {
                    RepresentadaEmpresa RepEmp = new RepresentadaEmpresa
                    {
                        RepEmpCod = (long)arrRepEmp[0],
                        Nome = (string)arrRepEmp[1]
                    };
                    RepresentadaEmpresas.Add(RepEmp);
                }

                return RepresentadaEmpresas;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return RepresentadaEmpresas;
            }
        }

        /// <summary>
        /// Returns all users sorted by name, with no filter. ValidaPedido only checks whether this
        /// list is empty.
        /// </summary>
        public static List<Usuario_Cliente> GetUsuarios()
        {
            string strNomeMetodo = "GetUsuarios";
            List<Usuario_Cliente> usuarios = new List<Usuario_Cliente>();
            try
            {
                // Usuários 
                foreach (List<object> arrUsuario in Functions.GetListArrObject(@"SELECT UsuCod, CliCod, UsuNome FROM Usuario_Cliente ORDER BY 3"))
                {
                    Usuario_Cliente usuario = new Usuario_Cliente
                    {
                        UsuCod = (long)arrUsuario[0],
                        CliCod = (long)arrUsuario[1],
                        UsuNome = (string)arrUsuario[2]
                    };
                    usuarios.Add(usuario);
                }

                return usuarios;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return usuarios;
            }
        }
        /// <summary>
        /// Returns every product tag sorted by name. TipoCor and Ordem are copied as stored.
        /// </summary>
        public static List<ProdutoTag> GetTags()
        {
            string strNomeMetodo = "GetTags";
            List<ProdutoTag> tags = new List<ProdutoTag>();
            try
            {
                foreach (List<object> arrUsuario in Functions.GetListArrObject(@"SELECT ProdTagCod, Nome, TipoCor, Ordem FROM ProdutoTag ORDER BY 2"))
                {
                    ProdutoTag usuario = new ProdutoTag
                    {
                        ProdTagCod = (long)arrUsuario[0],
                        Nome = arrUsuario[1].ToString(),
                        TipoCor = (long)arrUsuario[2],
                        Ordem = (long)arrUsuario[3]
                    };
                    tags.Add(usuario);
                }

                return tags;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return tags;
            }
        }
        
        /// <summary>
        /// Returns the price lists valid at the current local time for a customer, sorted by name.
        /// A list passes each restriction (customer, state, distributor) when it names that
        /// customer, state or distributor, or has no rows for that restriction at all. A repEmpCod
        /// of 0 turns the distributor restriction off. The customer join is inner, so a customer
        /// code with no row gives an empty list.
        /// </summary>
        public static List<TabelaPreco> GetTabelasPrecos(long cliCod, long repEmpCod)
        {
            string strNomeMetodo = "GetTabelasPrecos";
            List<TabelaPreco> TabelaPrecos = new List<TabelaPreco>();
            try
            {
                // Tabelas de Preço
                foreach (List<object> arrTabelaPreco in Functions.GetListArrObject(@"
                SELECT 
                    TPCod, Nome, Principal, Tipo, Percentual, Exclusiva, TodosProdutos, IFNULL(CLI.ValorMinimo, 0), IFNULL(TP.ValorMinimo, 0),
                    IFNULL(PermiteReenvio, 0), IFNULL(OrdemReenvioFixa, 0), IFNULL(OrdemReenvioPreDefinida, 0)
                FROM TabelaPreco TP
                INNER JOIN Cliente CLI ON CLI.CliCod = " + cliCod.ToString() + @"
                WHERE DATETIME('NOW', 'LOCALTIME') BETWEEN DataInicial AND DataFinal
                AND (
                    EXISTS (SELECT 1 FROM TabelaPreco_Cliente WHERE TPCod = TP.TPCod AND CliCod = CLI.CliCod)
                    OR (SELECT COUNT(1) FROM TabelaPreco_Cliente WHERE TPCod = TP.TPCod) = 0
                )
                AND (
                    EXISTS (SELECT 1 FROM TabelaPreco_Estado WHERE TPCod = TP.TPCod AND EstCod = CLI.EstCod)
                    OR (SELECT COUNT(1) FROM TabelaPreco_Estado WHERE TPCod = TP.TPCod) = 0
                )
                AND (
                    EXISTS (SELECT 1 FROM TabelaPreco_RepresentadaEmpresa WHERE TPCod = TP.TPCod AND RepEmpCod = " + repEmpCod.ToString() + @")
                    OR (SELECT COUNT(1) FROM TabelaPreco_RepresentadaEmpresa WHERE TPCod = TP.TPCod) = 0
                    OR " + repEmpCod.ToString() + @" = 0
                )
                ORDER BY 2"))
                {
                    // The price list shown carries the larger of the customer's and the list's
                    // minimum value.
                    decimal decCliValorMinimo = Functions.DecimalTryParse(arrTabelaPreco[7].ToString());
                    decimal decTPValorMinimo = Functions.DecimalTryParse(arrTabelaPreco[8].ToString());
                    if (decCliValorMinimo > decTPValorMinimo)
                        decTPValorMinimo = decCliValorMinimo;

                    // Flag columns count as true only when they are exactly 1.
                    TabelaPreco TabelaPreco = new TabelaPreco
                    {
                        TPCod = (long)arrTabelaPreco[0],
                        Nome = (string)arrTabelaPreco[1],
                        Principal = (long)arrTabelaPreco[2] == 1,
                        Tipo = (long)arrTabelaPreco[3],
                        Percentual = Functions.DecimalTryParse(arrTabelaPreco[4].ToString()),
                        Exclusiva = (long)arrTabelaPreco[5] == 1,
                        TodosProdutos = (long)arrTabelaPreco[6] == 1,
                        ValorMinimo = decTPValorMinimo,
                        PermiteReenvio = (long)arrTabelaPreco[9] == 1,
                        OrdemReenvioFixa = (long)arrTabelaPreco[10] == 1,
                        OrdemReenvioPreDefinida = (long)arrTabelaPreco[11] == 1
                    };
                    TabelaPrecos.Add(TabelaPreco);
                }

                return TabelaPrecos;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return TabelaPrecos;
            }
        }

        /// <summary>
        /// Returns payment terms for a list and customer, sorted by name, each with an adjusted
        /// minimum. A term passes when the list allows it or names no terms. Unless the list has
        /// PrazoAbsoluto = 1, the customer must also allow it or name none, and its average term
        /// must be within the customer's maximum.
        /// </summary>
        public static List<CondicaoPagamento> GetPrazos(long tpCod, long cliCod)
        {
            string strNomeMetodo = "GetPrazos";
            List<CondicaoPagamento> prazos = new List<CondicaoPagamento>();
            try
            {
                // Because AND binds tighter than OR, PrazoAbsoluto = 1 bypasses both customer
                // conditions but not the list condition. A customer whose PrazoMedioMaximo is NULL
                // is treated as 0, so only terms with an average of 0 or NULL pass. With no
                // customer row, the average check is skipped.
                string strWherePrazoCliente = @"SELECT CPCod, CP.Nome, IFNULL(CP.ValorMinimo, 0), IFNULL(CLI.ValorMinimo, 0), IFNULL(TP.ValorMinimo, 0) FROM CondicaoPagamento CP 
                LEFT JOIN Cliente CLI ON CLI.CliCod = " + cliCod.ToString() + @"
                LEFT JOIN TabelaPreco TP ON TP.TPCod = " + tpCod.ToString() + @"
                WHERE (
                    EXISTS (SELECT 1 FROM TabelaPreco_CondicaoPagamento WHERE CPCod = CP.CPCod AND TPCod = " + tpCod.ToString() + @")
                    OR (SELECT COUNT(1) FROM TabelaPreco_CondicaoPagamento WHERE TPCod = " + tpCod.ToString() + @") = 0
                )
                AND 
                (
                    (
                        EXISTS (SELECT 1 FROM Cliente_CondicaoPagamento WHERE CliCod = CLI.CliCod AND CPCod = CP.CPCod)
                        OR (SELECT COUNT(1) FROM Cliente_CondicaoPagamento WHERE CliCod = CLI.CliCod) = 0
                    )
                    AND (
                        IFNULL(CLI.CliCod, 0) = 0 
                        OR IFNULL(CP.PrazoMedio, 0) <= IFNULL(CLI.PrazoMedioMaximo, 0)
                    )
                    OR TP.PrazoAbsoluto = 1
                )
                ORDER BY 2";
                foreach (List<object> arrPrazo in Functions.GetListArrObject(strWherePrazoCliente))
                {
                    decimal decValorMinimoPrazo = Functions.DecimalTryParse(arrPrazo[2].ToString());
                    decimal decValorMinimoCliente = Functions.DecimalTryParse(arrPrazo[3].ToString());
                    decimal decValorMinimoTP = Functions.DecimalTryParse(arrPrazo[4].ToString());
                    // Worked cases for the rule below. A term minimum of 300, customer 500 and
                    // list 0 gives 500, which is kept. Term 300, customer 0 and list 400 gives
                    // 400, which equals the list minimum and is reported as 0. All three at 0 give
                    // 0.
                    if (decValorMinimoCliente > decValorMinimoPrazo)
                        decValorMinimoPrazo = decValorMinimoCliente;
                    if (decValorMinimoTP > decValorMinimoPrazo)
                        decValorMinimoPrazo = decValorMinimoTP;
                    // Regra para que se mínimo do prazo seja menor que o mínimo do cliente/tabela ele trave da mesma forma
                    if (decValorMinimoPrazo <= decValorMinimoTP)
                        decValorMinimoPrazo = 0;
                    CondicaoPagamento prazo = new CondicaoPagamento
                    {
                        CPCod = (long)arrPrazo[0],
                        Nome = (string)arrPrazo[1],
                        ValorMinimo = decValorMinimoPrazo
                    };
                    prazos.Add(prazo);
                }

                return prazos;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return prazos;
            }
        }
        
        /// <summary>
        /// Builds the product offer for one list, distributor and customer as SQL text adjusted by
        /// the configuration. It then maps each row with a non-zero price, once per product.
        /// GetConfiguracao runs before the try block, so a failure there is not caught here.
        /// </summary>
        public static List<TabelaPreco_Produto> GetTabelaPreco_Produtos(long tpCod, long repEmpCod, long cliCod)
        {
            string strNomeMetodo = "GetTabelaPreco_Produtos";
            Configuracao configuracao = ConfiguracaoController.GetConfiguracao();
            List<TabelaPreco_Produto> Tabelas_Produtos = new List<TabelaPreco_Produto>();
            try
            {
                // Columns are read by index below, from 0 (product code) through 36 (tag), so
                // their order must not change. Price by list type: 1 and 4 use this list's price;
                // 2 uses the main list's price raised by the item's main-list percentage, or else
                // the list percentage; 3 uses the main list's price. PrecoFinal applies the
                // discount. Example: type 2 with a main price of 10.00 and 20% gives 12.00, and a
                // 10% discount then gives 10.80.
                string strArquivoQuery = @"
                SELECT 
	                PR.ProdCod,  
	                PR.Nome,  
	                PR.CodigoReferencia,  
	                PR.EAN,  
	                IFNULL((SELECT Arquivo FROM Produto_Imagem WHERE ProdCod = PR.ProdCod LIMIT 1), '') Imagem,  
	                IFNULL(IND.IndCod, 0) IndCod,
	                IFNULL(IND.Nome, 'N/D') IndNome,  
	                IFNULL(PG.PGCod, 0) PGCod,
	                IFNULL(PG.Nome, 'N/D') PGNome,  
	                PR.Estoque,  
	                IFNULL((SELECT Estoque FROM RepresentadaEmpresa_Estoque WHERE RepEmpCod = " + repEmpCod.ToString() + @" AND ProdCod = PR.ProdCod LIMIT 1), 0) EstoqueRepEmp,  

	                /*IMPOSTO*/
	                PR.PercentualST,  
	                PR.PercentualIPI,

	                CASE TP.Tipo  
	                    WHEN 1 THEN IFNULL(TP_P.PrecoVenda, 0) 
	                    WHEN 2 THEN IFNULL(TP_P_PRINCIPAL.PrecoVenda, 0) + (IFNULL(TP_P_PRINCIPAL.PrecoVenda, 0) * (IFNULL(TP_P_PRINCIPAL.Percentual, TP.Percentual) / 100.00))  
	                    WHEN 3 THEN IFNULL(TP_P_PRINCIPAL.PrecoVenda, 0)  
    	                WHEN 4 THEN IFNULL(TP_P.PrecoVenda, 0)  
	                    ELSE 0  
	                END PrecoVenda,  
	                IFNULL(TP_P.Percentual, CASE WHEN TP.Tipo = 3 THEN IFNULL(TP.Percentual, 0) ELSE 0 END) PercentualDesconto,  
	
	                /*PREÇO FINAL*/
	                CASE TP.Tipo  
	                    WHEN 1 THEN IFNULL(TP_P.PrecoVenda, 0)  
	                    WHEN 2 THEN IFNULL(TP_P_PRINCIPAL.PrecoVenda, 0) + (IFNULL(TP_P_PRINCIPAL.PrecoVenda, 0) * (IFNULL(TP_P_PRINCIPAL.Percentual, TP.Percentual) / 100.00))  
    	                WHEN 3 THEN IFNULL(TP_P_PRINCIPAL.PrecoVenda, 0)  
	                    WHEN 4 THEN IFNULL(TP_P.PrecoVenda, 0)  
	                    ELSE 0  
	                END * ((100 - IFNULL(TP_P.Percentual, CASE WHEN TP.Tipo = 3 THEN IFNULL(TP.Percentual, 0) ELSE 0 END)) / 100.0) PrecoFinal,
                    IFNULL(FarmaciaPopular, 0),
                    IFNULL(Psicotropico, 0),
                    IFNULL((SELECT GROUP_CONCAT(CAST(QtdMinima AS TEXT) || '#' || CAST(PrecoVenda AS TEXT) || '#' || CAST (Percentual AS TEXT)) FROM TabelaPreco_Produto_Escalonado WHERE TPCod = TP_P.TPCod AND ProdCod = PR.ProdCod ORDER BY QtdMinima), ''),
                    IFNULL(AV.ProdCod, 0),
                    IFNULL(TP_P.TPCod, 0),
                    IFNULL(PR.PrincipioAtivo, ''),
                    IFNULL(PR.Observacoes, ''),
                    IFNULL(TP_P.Multiplo, 0),
                    IFNULL(TP_P.Obrigatorio, 0),
                    IFNULL(TP_P.QtdMinima, 0),
                    IFNULL(TP_P.QtdMaxima, 0),
                    IFNULL(TP_P.ValorST, 0), 
                    @PMC,
                    IFNULL(PR.CaixaFechada, 0),
                    IFNULL(PR.PR_MobileQtdEstoqueRisco, 0),
                    IFNULL(PR.PR_MobileQtdEstoqueIndisponivel, 0),
                    IFNULL(PR.ProdutoReferencia, ''),
                    IFNULL(PR.Volume, ''),
                    IFNULL(CASE WHEN EXISTS (SELECT 1 FROM Cliente_Auxiliar WHERE CliCod = CLI.CliCod AND DescRep = 1 AND CLI.EstCod = 19) THEN PR.PercentualRepasse ELSE 0 END, 0),
                    IFNULL(TP.Nome, ''),
                    IFNULL(PR.ProdTagCod, 0)
                FROM Produto PR 
                LEFT JOIN Cliente CLI ON CLI.CliCod = " + cliCod.ToString() + @" ";

                // The Replace calls below match exact SQL substrings, spacing included, in the
                // text above. Editing that text without updating them makes the replacements do
                // nothing, with no error.
                if (configuracao.PrecoFabricaEstado)
                {
                    strArquivoQuery += @" LEFT JOIN Produto_Estado P_E ON P_E.EstCod = CLI.EstCod AND P_E.ProdCod = PR.ProdCod ";
                    // When prices come by state, type 4 uses the state factory price if the list
                    // price rounds down to 0 as an integer. Note that a price below 1.00 also
                    // counts as zero.
                    strArquivoQuery = strArquivoQuery.Replace("WHEN 4 THEN IFNULL(TP_P.PrecoVenda, 0)", "WHEN 4 THEN CASE WHEN CAST(IFNULL(TP_P.PrecoVenda, 0) AS INT) = 0 THEN IFNULL(P_E.Preco, 0) ELSE TP_P.PrecoVenda END");
                    // Under state pricing, every reference to the main list price is swapped for
                    // the state price, falling back to this list's own price.
                    strArquivoQuery = strArquivoQuery.Replace("TP_P_PRINCIPAL.PrecoVenda", "IFNULL(P_E.Preco, TP_P.PrecoVenda) ");
                    strArquivoQuery = strArquivoQuery.Replace("@PMC", "IFNULL(P_E.PMC, 0)");
                }
                else
                {
                    strArquivoQuery = strArquivoQuery.Replace("@PMC", "IFNULL(PR.PMCPadrao, 0)");
                }

                // The main list is joined on Principal = 1. If more than one list is marked main,
                // a product can produce several rows, and only the first with a non-zero price
                // survives the loop below. A product is included when the list has it, when the
                // list takes all products and a main list has it, or always under
                // ListaTodosProdutosPedido.
                strArquivoQuery += @" LEFT JOIN TabelaPreco TP ON TP.TPCod = " + tpCod.ToString() + @"
                LEFT JOIN TabelaPreco_Produto TP_P ON TP_P.ProdCod = PR.ProdCod AND TP_P.TPCod = TP.TPCod
                LEFT JOIN TabelaPreco TP_PRINCIPAL ON TP_Principal.Principal = 1  
                LEFT JOIN TabelaPreco_Produto TP_P_PRINCIPAL ON TP_P_PRINCIPAL.TPCod = TP_PRINCIPAL.TPCod AND TP_P_PRINCIPAL.ProdCod = PR.ProdCod  
                LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod  
                LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod  
                LEFT JOIN AviseMe AV ON AV.ProdCod = PR.ProdCod
                WHERE (
                    TP_P.ProdCod IS NOT NULL 
                    OR 
	                ( 
		                TP.TodosProdutos = 1 
		                AND EXISTS (SELECT 1 FROM TabelaPreco_Produto TP_P_PRINCIPAL_IN 
		                INNER JOIN TabelaPreco TP_PRINCIPAL_IN ON TP_PRINCIPAL_IN.TPCod = TP_P_PRINCIPAL_IN.TPCod 
		                WHERE TP_PRINCIPAL_IN.Principal = 1 
		                AND TP_P_PRINCIPAL_IN.ProdCod = PR.ProdCod) 
	                ) " + (configuracao.ListaTodosProdutosPedido ? " OR 1 = 1 " : "") + @"
                )";

                // Unified lists join the best-price table for this customer or for all customers.
                // This can give several rows per product, and only the first one with a non-zero
                // price is kept below.
                if (configuracao.UnificaTabelas)
                {
                    strArquivoQuery = strArquivoQuery.Replace("LEFT JOIN TabelaPreco_Produto TP_P ON TP_P.ProdCod = PR.ProdCod AND TP_P.TPCod = TP.TPCod", @"LEFT JOIN TabelaPreco_Produto_MelhorPreco TP_P ON TP_P.ProdCod = PR.ProdCod AND (TP_P.CliCod = " + cliCod.ToString() + @" OR TP_P.CliCod = 0)");
                    // With unified lists and state pricing, every price formula is forced to type
                    // 3. This replaces every "TP.Tipo" text in the query, including the one inside
                    // the discount expression.
                    if (configuracao.PrecoFabricaEstado)
                        strArquivoQuery = strArquivoQuery.Replace("TP.Tipo", "3");
                }

                List<long> listaProdCods = new List<long>();
                foreach (List<object> arrProduto in Functions.GetListArrObject(strArquivoQuery))
                {
                    decimal decPrecoVenda = Functions.DecimalTryParse(arrProduto[13].ToString());
                    // Products with no price are never offered, even when ListaTodosProdutosPedido
                    // adds every product to the query.
                    if (decPrecoVenda == 0)
                        continue;

                    long prodCod = (long)arrProduto[0];
                    if (listaProdCods.Contains(prodCod))
                        continue;
                    listaProdCods.Add(prodCod);

                    // Stock takes the distributor's column when EstoquePorRepresentada is set, and
                    // the product's own column otherwise. TPCod is always the requested tpCod. The
                    // list a unified row came from goes in TPCodMelhorPreco, which stays 0 without
                    // unified lists.
                    TabelaPreco_Produto tabela_Produto = new TabelaPreco_Produto
                    {
                        Produto = new Produto
                        {
                            ProdCod = prodCod,
                            Nome = arrProduto[1].ToString(),
                            CodigoReferencia = arrProduto[2].ToString(),
                            EAN = arrProduto[3].ToString(),
                            Imagens = arrProduto[4].ToString(),
                            IndCod = (long)arrProduto[5],
                            IndNome = arrProduto[6].ToString(),
                            PGCod = (long)arrProduto[7],
                            PGNome = arrProduto[8].ToString(),
                            Estoque = configuracao.EstoquePorRepresentada ? (long)arrProduto[10] : (long)arrProduto[9],
                            PercentualST = Functions.DecimalTryParse(arrProduto[11].ToString()),
                            PercentualIPI = Functions.DecimalTryParse(arrProduto[12].ToString()),
                            FarmaciaPopular = (long)arrProduto[16] == 1,
                            Psicotropico = (long)arrProduto[17] == 1,
                            AviseMe = (long)arrProduto[19] > 0,
                            PrincipioAtivo = arrProduto[21].ToString().Replace("'", "").Replace("\"", ""),
                            Observacoes = arrProduto[22].ToString(),
                            PMC = Functions.DecimalTryParse(arrProduto[28].ToString()),
                            CaixaFechada = (long)arrProduto[29],
                            PR_MobileQtdEstoqueRisco = (long)arrProduto[30],
                            PR_MobileQtdEstoqueIndisponivel = (long)arrProduto[31],
                            ProdutoReferencia = arrProduto[32].ToString(),
                            Volume = arrProduto[33].ToString(),
                            PercentualRepasse = Functions.DecimalTryParse(arrProduto[34].ToString()),
                            ProdTagCod = (long)arrProduto[36]
                        },
                        PrecoVenda = decPrecoVenda,
                        PercentualDesconto = Functions.DecimalTryParse(arrProduto[14].ToString()),
                        PrecoVendaFinal = Functions.DecimalTryParse(arrProduto[15].ToString()),
                        Escalonado = new List<Escalonado>(),
                        TPCodMelhorPreco = configuracao.UnificaTabelas ? (long)arrProduto[20] : 0,
                        Multiplo = (long)arrProduto[23],
                        Obrigatorio = (long)arrProduto[24] == 1,
                        QtdMinima = (long)arrProduto[25],
                        QtdMaxima = (long)arrProduto[26],
                        ValorST = Functions.DecimalTryParse(arrProduto[27].ToString()),
                        TPCod = tpCod,
                        TPNome = arrProduto[35].ToString()
                    };
                    // GROUP_CONCAT joins the tiers with commas. Example: "10#9.5#5,20#9#10" gives
                    // a base tier at quantity 0 with this row's price and discount, then tiers at
                    // 10 and 20. Entries with fewer than two parts are skipped.
                    List<string> arrEscalonado = arrProduto[18].ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    foreach (string item in arrEscalonado)
                    {
                        List<string> arrEscalonadoItem = item.ToString().Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (arrEscalonadoItem.Count > 1)
                        {
                            // The first tier is a quantity-0 step holding the base price and
                            // discount, added only when at least one real tier exists. Parts
                            // missing from a tier entry make index 2 or int.Parse throw, which
                            // aborts the whole list.
                            if (tabela_Produto.Escalonado.Count == 0)
                                tabela_Produto.Escalonado.Add(new Escalonado() { QtdMinima = 0, PrecoVenda = tabela_Produto.PrecoVenda, Percentual = tabela_Produto.PercentualDesconto });
                            tabela_Produto.Escalonado.Add(new Escalonado() { QtdMinima = int.Parse(arrEscalonadoItem[0]), PrecoVenda = Functions.DecimalTryParse(arrEscalonadoItem[1]), Percentual = Functions.DecimalTryParse(arrEscalonadoItem[2]) });
                        }
                    }
                    if (configuracao.ERPLayoutCod == 7)
                    {
                        // For this ERP layout, ST is cleared before the derivation below, which
                        // then never runs.
                        tabela_Produto.ValorST = 0;
                        tabela_Produto.Produto.PercentualST = 0;
                    }

                    if (tabela_Produto.PrecoVendaFinal > 0 && tabela_Produto.Produto.PercentualRepasse > 0)
                    {
                        // The pass-through discount is applied to the final price. Example: 100.00
                        // with a 10% pass-through gives 90.00.
                        tabela_Produto.PrecoVendaFinal = Math.Round(tabela_Produto.PrecoVendaFinal * ((100.0M - tabela_Produto.Produto.PercentualRepasse) / 100.0M), 2);
                    }

                    if (tabela_Produto.ValorST > 0 && tabela_Produto.PrecoVendaFinal > 0)
                    {
                        // The ST percentage is derived from the fixed ST value over the final
                        // price. Example: 9.00 over 90.00 gives 10.0000%. It runs after the
                        // pass-through step, so it uses the reduced price.
                        decimal percST = Math.Round(100.00M * tabela_Produto.ValorST / tabela_Produto.PrecoVendaFinal, 4);
                        if (percST < 0)
                            percST = 0;
                        tabela_Produto.Produto.PercentualST = percST;
                    }

                    Tabelas_Produtos.Add(tabela_Produto);
                }

                return Tabelas_Produtos;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return Tabelas_Produtos;
            }
        }

        /// <summary>
        /// Returns the lots of a product at one distributor, earliest DataValidade first. The lot
        /// code is cast directly to string.
        /// </summary>
        public static List<Produto_Lote> GetProdutosLotes(long prodCod, long repEmpCod)
        {
            string strNomeMetodo = "GetProdutosLotes";
            List<Produto_Lote> Produtos_Lote = new List<Produto_Lote>();
            try
            {
                foreach (List<object> arrProduto in Functions.GetListArrObject(@"SELECT ProdCod, RepEmpCod, Lote, Quantidade, DataValidade 
                FROM Produto_Lote WHERE ProdCod = " + prodCod.ToString() + @" AND RepEmpCod = " + repEmpCod.ToString() + @" ORDER BY DataValidade"))
                {

                    Produto_Lote produto_Lote = new Produto_Lote
                    {
                        ProdCod = (long)arrProduto[0],
                        RepEmpCod = (long)arrProduto[1],
                        Lote = (string)arrProduto[2],
                        Quantidade = (long)arrProduto[3],
                        DataValidade = Functions.DateTimeTryParse(arrProduto[4].ToString())
                    };

                    Produtos_Lote.Add(produto_Lote);
                }

                return Produtos_Lote;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return Produtos_Lote;
            }
        }

        /// <summary>
        /// Returns, for one list and distributor, the products with stock above 0. The distributor
        /// code is copied from the argument, not read from the row.
        /// </summary>
        public static List<RepresentadaEmpresa_Estoque> GetRepresentadaEstoqueTabela(long tpCod, long repEmpCod)
        {
            string strNomeMetodo = "GetRepresentadaEstoqueTabela";
            List<RepresentadaEmpresa_Estoque> Produtos_Estoque = new List<RepresentadaEmpresa_Estoque>();
            try
            {
                foreach (List<object> arrProduto in Functions.GetListArrObject(@"SELECT RE_E.ProdCod, Estoque FROM TabelaPreco_Produto TP_P
                INNER JOIN RepresentadaEmpresa_Estoque RE_E ON RE_E.RepEmpCod = " + repEmpCod.ToString() + @" AND RE_E.ProdCod = TP_P.ProdCod
                WHERE Estoque > 0 AND TPCod = " + tpCod.ToString()))
                {
                    RepresentadaEmpresa_Estoque repEstoque = new RepresentadaEmpresa_Estoque
                    {
                        RepEmpCod = repEmpCod,
                        ProdCod = (long)arrProduto[0],
                        Estoque = (long)arrProduto[1]
                    };
                    Produtos_Estoque.Add(repEstoque);
                }

                return Produtos_Estoque;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return Produtos_Estoque;
            }
        }
        
        /// <summary>
        /// Returns the customer's resend distributors for a list, with the given distributor moved
        /// to the front and the rest in stored Ordem. Ordem is then renumbered from 1 in that
        /// sequence. Example: stored A at 1 and B at 2, with repEmpCod B, gives B 1 and A 2. With
        /// repEmpCod 0 the stored order is kept, unless a row has distributor 0.
        /// </summary>
        public static List<OrdemReenvio> GetOrdemReenvioTabela(long tpCod, long cliCod, long repEmpCod)
        {
            string strNomeMetodo = "GetOrdemReenvioTabela";
            List<OrdemReenvio> OrdemReenvio = new List<OrdemReenvio>();
            try
            {
                int ordem = 1;
                foreach (List<object> arrReenvio in Functions.GetListArrObject(@"SELECT 
	                Ordem,
	                RE.RepEmpCod,
	                RE.Nome,
	                TP_R.CodigoApontador,
	                TP_R.TipoDesconto,
	                TP_R.DescontoAdicional,
	                TP_R.OrdemFixa,
	                TP_R.CPCod
                FROM TabelaPreco_Reenvio TP_R
                INNER JOIN RepresentadaEmpresa RE ON TP_R.RepEmpCod = RE.RepEmpCod
                WHERE TPCod = " + tpCod.ToString() + @"
                AND CliCod = " + cliCod.ToString() + @"
                ORDER BY CASE WHEN TP_R.RepEmpCod = " + repEmpCod.ToString() + @" THEN 0 ELSE 1 END, Ordem"))
                {
                    OrdemReenvio.Add(new OrdemReenvio()
                    {
                        Ordem = ordem,
                        RepresentadaEmpresa = new RepresentadaEmpresa()
                        {
                            RepEmpCod = (long)arrReenvio[1],
                            Nome = arrReenvio[2].ToString()
                        },
                        CodigoApontador = arrReenvio[3].ToString(),
                        TipoDesconto = (long)arrReenvio[4],
                        DescontoAdicional = Functions.DecimalTryParse(arrReenvio[5].ToString()),
                        OrdemFixa = (long)arrReenvio[6] == 1,
                        CPCod = (long)arrReenvio[7]
                    });
                    ordem++;
                }

                return OrdemReenvio;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strNomeMetodo, ex.Message);
                return OrdemReenvio;
            }
        }

        #region Pedido_Inteligente

        /// <summary>
        /// Splits a smart order into one PedidoInteligente per item list code and copies the
        /// customer and user to each group. It totals the item values, fills a resend order and
        /// payment terms per group, validates each group, and returns the groups sorted by list
        /// name. There is no try/catch here, so an exception from this method's own code reaches
        /// the caller.
        /// </summary>
        public static List<PedidoInteligente> SeparaPedidoInteligente(Pedido pedidoLista)
        {
            List<PedidoInteligente> lstPedidosInteligentes = new List<PedidoInteligente>();

            string strArquivoMetodo = "SeparaPedidoInteligente";
            foreach (Pedido_Produto item in pedidoLista.Itens)
            {
                // Items are grouped by their own list code. Items with code 0 form one group with
                // list code 0.
                PedidoInteligente pedidoAuxiliar = lstPedidosInteligentes.FirstOrDefault(x => x.TPCod == item.TPCod);
                if (pedidoAuxiliar == null)
                {
                    pedidoAuxiliar = new PedidoInteligente();
                    pedidoAuxiliar.CliCod = pedidoLista.CliCod;
                    pedidoAuxiliar.UsuCod = pedidoLista.UsuCod;
                    pedidoAuxiliar.TPCod = item.TPCod;
                    pedidoAuxiliar.TPNome = Functions.ReturnString(@"SELECT Nome FROM TabelaPreco WHERE TPCod = " + item.TPCod.ToString(), strArquivo, strArquivoMetodo);
                    // These fixed codes only fill the required fields so that ValidaPedido's
                    // header checks pass for each group.
                    pedidoAuxiliar.RepEmpCod = 1;
                    pedidoAuxiliar.CPCod = 1;
                    pedidoAuxiliar.MsgErroPedido = string.Empty;
                    pedidoAuxiliar.MsgPendenciaPedido = string.Empty;
                    pedidoAuxiliar.Itens = new List<Pedido_Produto>();
                    // The resend order starts from the customer's rules for that list, in stored
                    // order.
                    pedidoAuxiliar.OrdemReenvio = GetOrdemReenvioTabela(item.TPCod, pedidoLista.CliCod, 0);

                    pedidoAuxiliar.PrazosTabela = GetPrazos(item.TPCod, pedidoLista.CliCod);

                    // Preenche ordem de reenvio OrdemReenvio com representadas caso vazio :. pq causar inconsistência em validação backEnd a seguir
                    if (pedidoAuxiliar.OrdemReenvio.Count == 0 || !pedidoAuxiliar.OrdemReenvio[0].OrdemFixa)
                    {
                        // When there is no rule, or the first rule is not fixed, every allowed
                        // distributor not already present is appended with Ordem 999, after the
                        // rule entries.
                        foreach (RepresentadaEmpresa representada in GetRepresentadas(pedidoAuxiliar.CliCod, pedidoAuxiliar.TPCod))
                        {
                            if (pedidoAuxiliar.OrdemReenvio.Where(x => x.RepresentadaEmpresa.RepEmpCod == representada.RepEmpCod).Count() == 0)
                                pedidoAuxiliar.OrdemReenvio.Add(new OrdemReenvio() { Ordem = 999, RepresentadaEmpresa = representada });
                        }
                    }

                    lstPedidosInteligentes.Add(pedidoAuxiliar);
                }
                // Example: items with sale totals of 100.00 and 50.00 give 150.00 in both
                // PedValorTotalVendaItens and PedValorTotal.
                pedidoAuxiliar.PedValorTotalMercadoria += item.ValorTotalMercadoria;
                pedidoAuxiliar.PedValorTotalVendaItens += item.ValorTotalVenda;
                pedidoAuxiliar.PedValorTotal += item.ValorTotalVenda;
                pedidoAuxiliar.Itens.Add(item);
            }

            foreach (PedidoInteligente item in lstPedidosInteligentes)
            {
                // Como o passo do 1º reenvio n é salvo em base pois pode ser substituído, gambiarra p execução de valida na tela
                item.PedCodEDI = "1";
                // An empty MsgErroPedido marks a group that passed. The header checks use the
                // fixed RepEmpCod and CPCod set above, so the minimum-value check reads payment
                // term 1.
                item.MsgErroPedido = PedidoNovoController.ValidaPedido(item);
                item.PedCodEDI = "";
            }

            // OrderBy is stable, so groups with the same list name keep the order in which their
            // first item appeared.
            List<PedidoInteligente> listaOrdenada = lstPedidosInteligentes.OrderBy(x => x.TPNome).ToList();

            return listaOrdenada;
        }

        /// <summary>
        /// Collects the distinct products of a smart order and every distributor allowed for any
        /// item's list and the customer. It then returns each distributor and product pair with
        /// stock above 0. Like SeparaPedidoInteligente, it has no try/catch of its own.
        /// </summary>
        public static List<RepresentadaEmpresa_Estoque> EstoquePedidoInteligente(Pedido pedidoLista)
        {
            List<RepresentadaEmpresa_Estoque> lstEstoques = new List<RepresentadaEmpresa_Estoque>();

            List<long> lstTabelas = new List<long>();
            List<long> lstProdutos = new List<long>();
            List<long> lstRepresentadas = new List<long>();


            foreach (Pedido_Produto item in pedidoLista.Itens)
            {
                // lstTabelas is never filled, so the allowed distributors are looked up again for
                // every item.
                if (!lstTabelas.Contains(item.TPCod))
                {
                    foreach (RepresentadaEmpresa item2 in GetRepresentadas(pedidoLista.CliCod, item.TPCod))
                    {
                        if (!lstRepresentadas.Contains(item2.RepEmpCod))
                            lstRepresentadas.Add(item2.RepEmpCod);
                    }
                }
                if (!lstProdutos.Contains(item.Produto.ProdCod))
                    lstProdutos.Add(item.Produto.ProdCod);
            }

            // The "0" seed keeps each IN list valid when there are no items.
            string strWhereProduto = "0";
            string strWhereRepresentada = "0";

            foreach (long item in lstProdutos)
            {
                strWhereProduto += "," + item.ToString();
            }
            foreach (long item in lstRepresentadas)
            {
                strWhereRepresentada += "," + item.ToString();
            }

            // Rows for all distributor and product combinations come back together, so a product
            // can appear once for each distributor holding it.
            foreach (List<object> arrProduto in Functions.GetListArrObject(@"SELECT 
	        RepEmpCod, ProdCod, Estoque 
            FROM RepresentadaEmpresa_Estoque
            WHERE RepEmpCod IN (" + strWhereRepresentada + @")
            AND ProdCod IN (" + strWhereProduto + ")" + @"
            AND Estoque > 0"))
            {
                lstEstoques.Add(new RepresentadaEmpresa_Estoque()
                {
                    RepEmpCod = (long)arrProduto[0],
                    ProdCod = (long)arrProduto[1],
                    Estoque = (long)arrProduto[2]
                });
            }

            return lstEstoques;
        }

        #endregion

    }
}
