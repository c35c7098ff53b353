/*
 * Imports orders into a local SQLite database, builds return files for them, and feeds the results
 * to a page hosted in frmPrincipal.chromeBrowser by calling named JavaScript functions with JSON
 * or plain arguments. Orders arrive either from EDICore reading, or from delimited spreadsheet
 * text that ImportaPedidosArquivo groups into one in-memory file before calling ImportaPedidos.
 * ImportaPedidos resolves clients and products, prices items from price tables and saves each
 * order through PedidoNovoController. It then stores one history record per file with
 * SalvaEDIArquivo and leaves the results in PedidoConsultaController's static fields. GeraRetornos
 * later picks history files whose linked orders have all reached a final status, builds return
 * files through EDICore.Retorno and saves them as new history records. The single EDI settings
 * row, written by SalvaEDI and read by GetEDI, supplies the defaults that these paths share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CefSharp;
using CefSharp.WinForms;
using PE_TorlaTix_v10.Util;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using FluentFTP;
using System.Net;
using FluentFTP.Exceptions;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;

namespace PE_TorlaTix_v10.Controllers
{
    /// <summary>
    /// Every member is static, and the only field is strArquivo, so calls from different screens
    /// share nothing here except the database and the static fields of the other controllers.
    /// </summary>
    public class PedidoImportarController
    {
        /// <summary>
        /// Passed with each method's strMetodo to Functions.SaveException and to the query helpers,
        /// so a logged error names the method it came from.
        /// </summary>
        static string strArquivo = "PedidoImportarController";
        /// <summary>
        /// Queues four scripts that fill the import page with the EDI settings, layouts, clients
        /// and representadas. EvaluateScriptAsync returns a task that is not awaited, so the catch
        /// only sees exceptions raised while the data is built or serialized, not failures inside
        /// the page.
        /// </summary>
        public static void CarregaPagina()
        {
            string strMetodo = "CarregaPagina";
            try
            {
                // GetEDI returns a default EDI instead of throwing when no row exists or the read
                // fails, so the page still receives an object to bind.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaEDI", JsonConvert.SerializeObject(GetEDI()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaLayouts", JsonConvert.SerializeObject(GetEDILayouts()));
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(PedidoNovoController.GetClientes()));                
                // Both arguments are 0, the same call ImportaPedidosArquivo makes when it looks
                // for a default representada without an EDI row.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaRepresentadas", JsonConvert.SerializeObject(PedidoNovoController.GetRepresentadas(0, 0)));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Fills only the file-type filter of the history page; the file list itself is loaded by a
        /// separate call to CarregaArquivosHistorico.
        /// </summary>
        public static void CarregaPaginaHistorico()
        {
            string strMetodo = "CarregaPaginaHistorico";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaTipoArquivo", JsonConvert.SerializeObject(GetTipoArquivo()));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// The filters pass straight to GetEDIArquivos, where 0 codes, status 0 and empty strings
        /// switch their filters off. The list sent to fnCarregaArquivos is capped there at 1000
        /// rows.
        /// </summary>
        public static void CarregaArquivosHistorico(string nomeArquivoOriginal, long pedCodPDV, string pedCodEDI, long tipoArqCod, long status, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "CarregaArquivosHistorico";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaArquivos", JsonConvert.SerializeObject(GetEDIArquivos(nomeArquivoOriginal, pedCodPDV, pedCodEDI, tipoArqCod, status, dtInicial, dtFinal)));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Reloads the page's payment-term list for the given table and client, using the same
        /// GetPrazos call that picks a default term during import.
        /// </summary>
        public static void AlteraTabelaPreco(long tpCod, long cliCod)
        {
            string strMetodo = "AlteraTabelaPreco";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPrazos", JsonConvert.SerializeObject(PedidoNovoController.GetPrazos(tpCod, cliCod)));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Returns an empty string on success, or the message for a missing folder or connection
        /// error. A port of 0 or less keeps the FluentFTP default. The client is not disconnected
        /// on the early returns.
        /// </summary>
        public static string TestaConexaoFTP(EDI edi)
        {
            try
            {
                // FTPCaminho is passed as the host. Port and credentials are set before Connect,
                // which uses them when it opens the connection.
                FtpClient ftpClient = new FtpClient(edi.FTPCaminho);
                if (edi.FTPPorta > 0)
                    ftpClient.Port = (int)edi.FTPPorta;

                ftpClient.Credentials = new NetworkCredential(edi.FTPLogin, edi.FTPSenha);
                // Connect throws for an unreachable host, a refused port or a rejected login, and
                // the catch below returns that exception's message as the result.
                ftpClient.Connect();

                // Each folder is checked only when it is configured. With both folders empty, a
                // successful login is enough to return an empty string.
                if (!String.IsNullOrEmpty(edi.FTPPastaEnvio))
                {
                    if (!ftpClient.DirectoryExists(edi.FTPPastaEnvio))
                        return "Pasta de Envio não existente no FTP";
                }

                if (!String.IsNullOrEmpty(edi.FTPPastaRetorno))
                {
                    if (!ftpClient.DirectoryExists(edi.FTPPastaRetorno))
                        return "Pasta de Retorno não existente no FTP";
                }

                ftpClient.Disconnect();

                // An empty string is the success signal, because every failure path returns a
                // non-empty message.
                return String.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Imports orders into local orders and records each file in the history. A null
        /// ediArquivos makes it read the files itself through EDICore; a non-null list, such as the
        /// spreadsheet import, is used as given. EDICod 0 marks a non-EDI import: an unknown client
        /// rejects the order, and the codes carried in the EDI order are used.
        /// </summary>
        public static void ImportaPedidos(EDI edi, List<EDICore.EDIArquivo> ediArquivos)
        {
            string strMetodo = "ImportaPedidos";
            try
            {
                // The EDICore copy chooses its path by transmission type: type 1 uses the local
                // send and return folders, and any other value uses the FTP host with an empty
                // local return folder. TipoTransmissao, FTPPorta and TipoLeituraArquivo are
                // narrowed from long to int.
                EDICore.EDI ediCore = new EDICore.EDI()
                {
                    EDICod = edi.EDICod,
                    EDILayoutCod = edi.EDILayoutCod,
                    TipoTransmissao = (int)edi.TipoTransmissao,
                    CaminhoTransmissao = edi.TipoTransmissao == 1 ? edi.PastaEnvio : edi.FTPCaminho,
                    EnderecoPastaRetorno = edi.TipoTransmissao == 1 ? edi.PastaRetorno : string.Empty,
                    PortaFTP = (int)edi.FTPPorta,
                    UsuarioFTP = edi.FTPLogin,
                    SenhaFTP = edi.FTPSenha,
                    PastaEnvioFTP = edi.FTPPastaEnvio,
                    PastaRetornoFTP = edi.FTPPastaRetorno,
                    TipoLeituraArquivo = (int)edi.TipoLeituraArquivo
                };

                // Files are read only when the caller supplied none.
                if (ediArquivos == null)
                    ediArquivos = EDICore.Leitura.RealizaLeitura(ediCore);

                // Collects one history record per processed file. After the loop it supplies the
                // order codes and the file list that PedidoConsultaController and the summary
                // message receive.
                List<EDIArquivo> ediArquivosRecebidos = new List<EDIArquivo>();

                // With no files, only an info message is shown, and PedidoConsultaController's
                // static fields keep the values from the previous import.
                if (ediArquivos.Count == 0)
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalMsgHtml", "Importação Não Realizada", "Nenhum arquivo disponível para importação.", "info");
                else
                {
                    // The check for files already processed applies only to real EDI imports.
                    // Matching is by the original file name against the most recent history date.
                    if (edi.EDICod > 0)
                    {
                        // Filtro para não realizar o processamento de arquivos que já foram processados
                        List<List<string>> processados = new List<List<string>>();
                        foreach (EDICore.EDIArquivo ediArquivo in ediArquivos)
                        {
                            // The file name is embedded with its single quotes doubled, and a null
                            // name becomes an empty string.
                            string data = Functions.ReturnString("SELECT STRFTIME('%d/%m/%Y %H:%M', Data) FROM EDIArquivo WHERE NomeArquivoOriginal = '" + (ediArquivo.NomeArquivoOriginal ?? "").Replace("'", "''") + "' ORDER BY Data DESC LIMIT 1", strArquivo, strMetodo);
                            // An empty result means the name has no history row. Otherwise the
                            // newest date, formatted as day/month/year hour:minute, is listed in
                            // the prompt next to the name.
                            if (!String.IsNullOrEmpty(data))
                                processados.Add(new List<string>() { ediArquivo.NomeArquivoOriginal, data });
                        }

                        // The heading is singular for one file and plural otherwise. For example,
                        // two repeated files give the plural heading, then lines such as "name -
                        // (dd/mm/yyyy hh:mm)", then the question.
                        if (processados.Count > 0)
                        {
                            string msg = "Atenção: os seguintes arquivos já foram processados:\n\n";
                            if (processados.Count == 1)
                                msg = "Atenção: o seguinte arquivo já foi processado:\n\n";

                            foreach (List<string> processado in processados)
                                msg += processado[0] + " - (" + processado[1] + ")\n";

                            msg += "\nImportar novamente?";

                            // Answering No stops the whole import before any file is saved.
                            if (MessageBox.Show(msg, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                            {
                                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalMsgHtml", "Importação Cancelada", "Nenhum pedido importado.", "info");
                                return;
                            }
                        }
                    }

                    // sucesso and erro count orders across all files for the final summary, and
                    // cont is the 1-based file index used for progress.
                    int erro = 0;
                    int sucesso = 0;

                    int cont = 0;
                    // Each file gets its own history record. Orders are counted into sucesso or
                    // erro only after that record is saved.
                    foreach (EDICore.EDIArquivo ediArquivo in ediArquivos)
                    {
                        cont++;
                        // Progress is reported as (current file, total files), for example 2 of 5.
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnAtualizaSwalImportacao", cont, ediArquivos.Count);

                        // Counters for this file only. They are added to the totals after the file
                        // record's save result is known.
                        int errosInterno = 0;
                        int pedidosImportados = 0;

                        // Status 1 with the file's TipoArqCod is what GeraRetornos later selects
                        // on (TipoArqCod 1), so a newly read file waits there until all its orders
                        // reach a final status.
                        EDIArquivo ediArquivoCorrente = new EDIArquivo()
                        {
                            EDICod = edi.EDICod,
                            TipoArqCod = ediArquivo.TipoArqCod,
                            Status = 1,
                            NomeArquivoOriginal = ediArquivo.NomeArquivoOriginal,
                            NomeArquivo = ediArquivo.NomeArquivo,
                            CaminhoArquivo = ediArquivo.CaminhoArquivo,
                            Inconsistencias = new List<EDIArquivo_RetornoInconsistencias>(),
                            Pedidos = new List<Pedido>(),
                            Eventos = new List<EDIArquivo_Eventos>() {
                                    new EDIArquivo_Eventos() {
                                        // The reception time is taken when the record is built.
                                        // SalvaEDIArquivo stores it to the minute, so events in
                                        // the same minute show the same time.
                                        Data = DateTime.Now,
                                        Evento = "Recepção do arquivo."
                                    }
                            }
                        };

                        // Configuration is read again for every file.
                        Configuracao objConfig = ConfiguracaoController.GetConfiguracao();

                        // For a non-EDI import with separate price tables, incoming orders are
                        // regrouped per client and per price table. Each item goes to the table
                        // the query below picks for it.
                        if (edi.EDICod == 0 && !objConfig.UnificaTabelas)
                        {
                            // The regrouped orders replace the file's orders after this loop, so
                            // the per-order loop below sees one order per client CNPJ and price
                            // table instead of the incoming orders.
                            List<EDICore.Pedido> pedidos = new List<EDICore.Pedido>();
                            foreach (EDICore.Pedido pedidoEdi in ediArquivo.Pedidos)
                            {
                                // Filtro para pegar o cliente válido
                                long cliCod = 0;
                                if (!String.IsNullOrEmpty(pedidoEdi.CliCNPJ))
                                {
                                    // Client lookup first tries the CNPJ text exactly. It then
                                    // compares numerically, so stored or incoming leading zeros
                                    // still match. Finally it falls back to the client code given
                                    // in the order.
                                    long.TryParse(Functions.ReturnString("SELECT CliCod FROM Cliente WHERE CNPJ = '" + pedidoEdi.CliCNPJ.Replace("'", "''") + "'", strArquivo, strMetodo), out cliCod);
                                    if (cliCod == 0)
                                    {
                                        long cnpjNumerico;
                                        if (long.TryParse(pedidoEdi.CliCNPJ, out cnpjNumerico))
                                            long.TryParse(Functions.ReturnString("SELECT CliCod FROM Cliente WHERE CAST(CNPJ AS INT) = " + cnpjNumerico.ToString(), strArquivo, strMetodo), out cliCod);
                                    }
                                }
                                // A client code carried in the order is used only if that code
                                // exists in Cliente. A value that is not numeric or not positive
                                // is ignored.
                                if (cliCod == 0 && !String.IsNullOrEmpty(pedidoEdi.CliCodBI))
                                {
                                    long cliCodBi = 0;
                                    long.TryParse(pedidoEdi.CliCodBI, out cliCodBi);
                                    if (cliCodBi > 0)
                                        long.TryParse(Functions.ReturnString("SELECT CliCod FROM Cliente WHERE CliCod = " + cliCodBi.ToString(), strArquivo, strMetodo), out cliCod);
                                }
                                // When no client is found, the EDI default client is used for this
                                // grouping step only.
                                if (cliCod == 0)
                                    cliCod = edi.CliCod;

                                // cliCod is 0 here only when the EDI default client is also 0. In
                                // that case nothing is regrouped, and the order is added unchanged
                                // by the check at the end of this loop unless an order with the
                                // same CNPJ is already in the list.
                                if (cliCod > 0)
                                {
                                    // Called with 0 as its second argument. An empty list skips
                                    // regrouping for this order, so it is kept as received.
                                    List<TabelaPreco> tabelasPreco = PedidoNovoController.GetTabelasPrecos(cliCod, 0);
                                    if (tabelasPreco.Count > 0)
                                    {
                                        // The list starts with "0" so that the IN clause is never
                                        // empty.
                                        string tpCods = "0";
                                        // For example, tables 5 and 8 give "0,5,8", and with a
                                        // single table 5 the clause reads IN (0,5).
                                        foreach (TabelaPreco objTabelaPreco in tabelasPreco)
                                            tpCods += "," + objTabelaPreco.TPCod;

                                        // For each product, the chosen table is the one among the
                                        // client's tables with the highest percentage. Ties go to
                                        // the lower minimum quantity, then to the table with more
                                        // tiered rows. Only products with an EAN are returned.
                                        List<List<object>> produtosTabelaPreco = Functions.GetListArrObject(@"SELECT 
	                                        TP_P.TPCod,
	                                        PR.EAN
                                        FROM TabelaPreco_Produto TP_P 
                                        INNER JOIN Produto PR ON TP_P.ProdCod = PR.ProdCod
                                        WHERE TP_P.TPCod = (
	                                        SELECT 
		                                        TPP_IN.TPCod 
	                                        FROM TabelaPreco_Produto TPP_IN
	                                        INNER JOIN TabelaPreco TP_IN ON TPP_IN.TPCod = TP_IN.TPCod
	                                        WHERE TPP_IN.ProdCod = TP_P.ProdCod
	                                        AND TPP_IN.TPCod IN (" + tpCods + @")
	                                        ORDER BY CAST(TPP_IN.Percentual AS FLOAT) DESC, QtdMinima ASC, (SELECT COUNT(1) FROM TabelaPreco_Produto_Escalonado WHERE TPCod = TPP_IN.TPCod AND ProdCod = TPP_IN.ProdCod) DESC
	                                        LIMIT 1
                                        )");

                                        // Only items with an EAN take part in regrouping, because
                                        // both this filter and the query above work on EANs.
                                        // Reference codes are tried only later, in the per-order
                                        // product lookup.
                                        foreach (EDICore.PedidoItem produto in pedidoEdi.Itens.Where(x => !string.IsNullOrEmpty(x.ProdEAN)))
                                        {
                                            // EANs are compared as numbers, so "0789" and "789"
                                            // match. An EAN that is not numeric or not positive
                                            // never matches.
                                            List<object> arrProduto = produtosTabelaPreco.FirstOrDefault(x => Functions.LongTryParse(x[1].ToString()) == Functions.LongTryParse(produto.ProdEAN) && Functions.LongTryParse(produto.ProdEAN) > 0);
                                            // The first row whose EAN has the same numeric value
                                            // supplies the table code. An item whose product is in
                                            // none of the client's tables is not placed in any
                                            // regrouped order.
                                            if (arrProduto != null && arrProduto.Count > 0)
                                            {
                                                // This is a direct unboxing cast, so the TPCod
                                                // column value must come back as long.
                                                long tpCod = (long)arrProduto[0];

                                                // Orders are grouped by client CNPJ and table. The
                                                // table code is carried in OpLogistCodBI, and the
                                                // distributor code in DistCNPJ, and both are read
                                                // back as numbers below.
                                                EDICore.Pedido objPedido = pedidos.FirstOrDefault(x => x.CliCNPJ == pedidoEdi.CliCNPJ && x.OpLogistCodBI == tpCod.ToString());
                                                // A new group is created per client CNPJ and table
                                                // the first time an item maps to that table. Later
                                                // items for the same pair join it.
                                                if (objPedido == null)
                                                {
                                                    // Tratamento para obter a representada pelo produto
                                                    List<RepresentadaEmpresa> representadasPedido = PedidoNovoController.GetRepresentadas(cliCod, tpCod);
                                                    // The item is skipped when no representada serves
                                                    // this client and table.
                                                    if (representadasPedido.Count == 0)
                                                        continue;

                                                    // Tratamento para obter a forma de pagamento com o menor valor mínimo
                                                    List<CondicaoPagamento> condicaoPagamentos = PedidoNovoController.GetPrazos(tpCod, cliCod);

                                                    // Only the first representada returned is used, and
                                                    // PedCodEDI comes from the incoming order that
                                                    // opened the group. The term with the lowest minimum
                                                    // value is chosen; with no terms CPCodBI stays
                                                    // empty, parses to 0 below, and the EDI default term
                                                    // is used.
                                                    objPedido = new EDICore.Pedido()
                                                    {
                                                        CliCNPJ = pedidoEdi.CliCNPJ,
                                                        PedCodEDI = pedidoEdi.PedCodEDI,
                                                        OpLogistCodBI = tpCod.ToString(),
                                                        DistCNPJ = representadasPedido[0].RepEmpCod.ToString(),
                                                        CPCodBI = condicaoPagamentos.Count > 0 ? condicaoPagamentos.OrderBy(x => x.ValorMinimo).First().CPCod.ToString() : string.Empty,
                                                        Itens = new List<EDICore.PedidoItem>()
                                                    };
                                                    pedidos.Add(objPedido);
                                                }

                                                // Items are matched on the EAN text as given, so
                                                // "0789" and "789" become separate lines here even
                                                // though the table lookup matched them numerically.
                                                EDICore.PedidoItem item = objPedido.Itens.FirstOrDefault(x => x.ProdEAN == produto.ProdEAN);
                                                if (item == null)
                                                {
                                                    item = new EDICore.PedidoItem() { ProdEAN = produto.ProdEAN };
                                                    objPedido.Itens.Add(item);
                                                }

                                                // Repeated EANs within a client and table are merged
                                                // by adding their quantities.
                                                item.Quantidade += produto.Quantidade;
                                            }
                                        }
                                    }
                                }

                                // A client with no item matched to a table still keeps its
                                // original order, so it is validated and reported below.
                                if (pedidos.Where(x => x.CliCNPJ == pedidoEdi.CliCNPJ).Count() == 0)
                                    pedidos.Add(pedidoEdi);
                            }

                            // The incoming orders are dropped here. Only the regrouped orders and
                            // the orders kept whole by the check above reach the saving loop.
                            ediArquivo.Pedidos = pedidos;
                        }

                        // Each order is converted, priced and saved on its own. A failure in one
                        // order does not stop the other orders in the same file.
                        foreach (EDICore.Pedido pedidoEdi in ediArquivo.Pedidos)
                        {
                            // PedStatusCod 0 is the starting status. The rejection step below
                            // moves EDI orders to 2, one of the statuses GeraRetornos treats as
                            // final.
                            Pedido pedido = new Pedido()
                            {
                                PedCodEDI = pedidoEdi.PedCodEDI,
                                PedStatusCod = 0,                                
                                Itens = new List<Pedido_Produto>(),
                                OrdemReenvio = new List<OrdemReenvio>()
                            };

                            // Collected for this order only. They are attached to the file record
                            // only if the order saves, after they receive its code.
                            List<EDIArquivo_RetornoInconsistencias> inconsistencias = new List<EDIArquivo_RetornoInconsistencias>();

                            // Same client lookup as in the regrouping step. It is repeated here
                            // because EDI imports and unified-table imports skip that step, and
                            // regrouped orders carry only the CNPJ.
                            long cliCod = 0;
                            if (!String.IsNullOrEmpty(pedidoEdi.CliCNPJ))
                            {
                                long.TryParse(Functions.ReturnString("SELECT CliCod FROM Cliente WHERE CNPJ = '" + pedidoEdi.CliCNPJ.Replace("'", "''") + "'", strArquivo, strMetodo), out cliCod);
                                if (cliCod == 0)
                                {
                                    long cnpjNumerico;
                                    if (long.TryParse(pedidoEdi.CliCNPJ, out cnpjNumerico))
                                        long.TryParse(Functions.ReturnString("SELECT CliCod FROM Cliente WHERE CAST(CNPJ AS INT) = " + cnpjNumerico.ToString(), strArquivo, strMetodo), out cliCod);
                                }
                            }

                            if (cliCod == 0 && !String.IsNullOrEmpty(pedidoEdi.CliCodBI))
                            {
                                long cliCodBi = 0;
                                long.TryParse(pedidoEdi.CliCodBI, out cliCodBi);
                                if (cliCodBi > 0)
                                    long.TryParse(Functions.ReturnString("SELECT CliCod FROM Cliente WHERE CliCod = " + cliCodBi.ToString(), strArquivo, strMetodo), out cliCod);
                            }

                            // For a non-EDI import an unknown client rejects the order, which
                            // counts as an error. An EDI import falls back to the configured
                            // client.
                            if (cliCod == 0)
                            {
                                if (edi.EDICod == 0)
                                {
                                    // This error goes straight into the global total, not the
                                    // file's counter, so it counts whether or not the file record
                                    // saves, and continue moves to the next order without saving
                                    // anything.
                                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnNotifyMsg", "Importação de Pedidos", "CNPJ <b>" + Functions.FormataCNPJ(pedidoEdi.CliCNPJ) + "</b> inválido e/ou não disponível.", "error", 7000);
                                    erro++;
                                    continue;
                                }
                                else
                                    cliCod = edi.CliCod;
                            }

                            // The order date is the time of import, not a date from the file.
                            pedido.Data = DateTime.Now;
                            pedido.CliCod = cliCod;

                            // Only non-EDI orders carry the table, representada and term as
                            // numeric codes, placed in those reused fields by the grouping step
                            // above.
                            if (edi.EDICod == 0)
                            {
                                long opCliBI = 0;
                                long.TryParse(pedidoEdi.OpLogistCodBI, out opCliBI);
                                if (opCliBI > 0)
                                    pedido.TPCod = opCliBI;

                                long repEmp = 0;
                                long.TryParse(pedidoEdi.DistCNPJ, out repEmp);
                                if (repEmp > 0)
                                    pedido.RepEmpCod = repEmp;

                                long condPagto = 0;
                                long.TryParse(pedidoEdi.CPCodBI, out condPagto);
                                if (condPagto > 0)
                                    pedido.CPCod = condPagto;
                            }

                            // Any value still 0 falls back to the EDI defaults.
                            if (pedido.RepEmpCod == 0)
                                pedido.RepEmpCod = edi.RepEmpCod;
                            if (pedido.TPCod == 0)
                                pedido.TPCod = edi.TPCod;
                            if (pedido.CPCod == 0)
                                pedido.CPCod = edi.CPCod;

                            // A null item list is replaced so the loop below runs zero times. The
                            // order is still passed to SalvaPedido, with zero totals.
                            if (pedidoEdi.Itens == null)
                                pedidoEdi.Itens = new List<EDICore.PedidoItem>();

                            // An item is priced only when its product is in this table, for this
                            // representada and client.
                            List<TabelaPreco_Produto> tpProdutos = PedidoNovoController.GetTabelaPreco_Produtos(pedido.TPCod, pedido.RepEmpCod, pedido.CliCod);

                            foreach (EDICore.PedidoItem produto in pedidoEdi.Itens)
                            {
                                // 0 means not found. Each following lookup runs only while it is
                                // still 0, and any value that does not parse leaves it at 0.
                                long prodCod = 0;

                                // Product lookup tries the EAN as text, then as a number, then the
                                // reference code as text and then as a number. The first non-zero
                                // match wins.
                                if (!String.IsNullOrEmpty(produto.ProdEAN))
                                {
                                    long.TryParse(Functions.ReturnString("SELECT ProdCod FROM Produto WHERE EAN = '" + produto.ProdEAN.Replace("'", "''") + "'", strArquivo, strMetodo), out prodCod);
                                    if (prodCod == 0)
                                    {
                                        long codBarras = 0;
                                        long.TryParse(produto.ProdEAN, out codBarras);
                                        if (codBarras > 0)
                                            long.TryParse(Functions.ReturnString("SELECT ProdCod FROM Produto WHERE CAST(EAN AS INT) = " + codBarras.ToString(), strArquivo, strMetodo), out prodCod);
                                    }
                                }

                                // The reference code is tried only when the EAN found nothing,
                                // which includes lines with no EAN.
                                if (prodCod == 0 && !String.IsNullOrEmpty(produto.ProdCodBI))
                                {
                                    long.TryParse(Functions.ReturnString("SELECT ProdCod FROM Produto WHERE CodigoReferencia = '" + produto.ProdCodBI.Replace("'", "''") + "'", strArquivo, strMetodo), out prodCod);
                                    if (prodCod == 0)
                                    {
                                        long codRef = 0;
                                        long.TryParse(produto.ProdCodBI, out codRef);
                                        if (codRef > 0)
                                            long.TryParse(Functions.ReturnString("SELECT ProdCod FROM Produto WHERE CAST(CodigoReferencia AS INT) = " + codRef.ToString(), strArquivo, strMetodo), out prodCod);
                                    }
                                }

                                // A product that exists must also be in tpProdutos for this
                                // order's table, representada and client. The first matching entry
                                // supplies the prices.
                                if (prodCod > 0)
                                {
                                    TabelaPreco_Produto tpProduto = null;
                                    foreach (TabelaPreco_Produto tpProd in tpProdutos)
                                        if (tpProd.Produto.ProdCod == prodCod)
                                        {
                                            tpProduto = tpProd;
                                            break;
                                        }

                                    // Item prices are copied from the table entry rather than
                                    // computed here. Only taxes and totals are derived below.
                                    if (tpProduto != null)
                                    {
                                        Pedido_Produto produtoPedido = new Pedido_Produto();
                                        produtoPedido.Produto = tpProduto.Produto;
                                        produtoPedido.QuantidadePedida = produto.Quantidade;

                                        produtoPedido.ValorUnitarioBruto = tpProduto.PrecoVenda;
                                        produtoPedido.PercentualDesconto = tpProduto.PercentualDesconto;
                                        // The unit discount, list price minus final price, as the
                                        // dashboard sums it. For example, list 10.00 and final
                                        // 9.00 gives 1.00.
                                        produtoPedido.ValorDesconto = tpProduto.PrecoVenda - tpProduto.PrecoVendaFinal;
                                        produtoPedido.ValorUnitario = tpProduto.PrecoVendaFinal;

                                        produtoPedido.PercentualST = tpProduto.Produto.PercentualST;

                                        // Dividing by 100 turns the stored percentage into a
                                        // fraction. Math.Round rounds a midpoint to even by
                                        // default, so a tax of 0.125 is stored as 0.12.
                                        if (produtoPedido.PercentualST > 0)
                                            produtoPedido.ValorST = Math.Round(tpProduto.PrecoVendaFinal * (tpProduto.Produto.PercentualST / 100), 2);

                                        produtoPedido.PercentualIPI = tpProduto.Produto.PercentualIPI;

                                        // IPI follows the same rule as ST. Both are charged on the
                                        // final unit price, not on the list price.
                                        if (produtoPedido.PercentualIPI > 0)
                                            produtoPedido.ValorIPI = Math.Round(tpProduto.PrecoVendaFinal * (tpProduto.Produto.PercentualIPI / 100), 2);

                                        // The unit total includes taxes. For example, 9.00 + 0.45
                                        // ST + 0.90 IPI = 10.35; at quantity 2 the goods total is
                                        // 18.00 and the sale total is 20.70.
                                        produtoPedido.ValorUnitarioTotal = produtoPedido.ValorUnitario + produtoPedido.ValorST + produtoPedido.ValorIPI;
                                        produtoPedido.ValorTotalMercadoria = produtoPedido.ValorUnitario * produtoPedido.QuantidadePedida;
                                        produtoPedido.ValorTotalVenda = produtoPedido.ValorUnitarioTotal * produtoPedido.QuantidadePedida;

                                        pedido.Itens.Add(produtoPedido);
                                    }
                                    else
                                    {
                                        // Produto fora da tabela de preço
                                        inconsistencias.Add(new EDIArquivo_RetornoInconsistencias()
                                        {
                                            TipoInconsistencia = 3,
                                            Quantidade = produto.Quantidade,
                                            ConteudoRetorno = String.IsNullOrEmpty(produto.ProdEAN) ? produto.ProdCodBI : produto.ProdEAN,
                                            TipoRetorno = String.IsNullOrEmpty(produto.ProdEAN) ? 1 : 0
                                        });
                                    }
                                }
                                else
                                {
                                    // Type 2 marks a line no lookup resolved, and type 3 above a
                                    // product missing from this table. TipoRetorno 0 records that
                                    // ConteudoRetorno holds the EAN and 1 that it holds the
                                    // reference code, which is how GeraRetornos reads it back.
                                    inconsistencias.Add(new EDIArquivo_RetornoInconsistencias()
                                    {
                                        TipoInconsistencia = 2,
                                        Quantidade = produto.Quantidade,
                                        ConteudoRetorno = String.IsNullOrEmpty(produto.ProdEAN) ? produto.ProdCodBI : produto.ProdEAN,
                                        TipoRetorno = String.IsNullOrEmpty(produto.ProdEAN) ? 1 : 0
                                    });
                                }
                            }

                            // For company type 3, the resend order lists the other representadas,
                            // renumbered from 1 in their existing order. This needs a table, a
                            // client and a representada.
                            if (objConfig.EmpTipoCod == 3 && pedido.TPCod > 0 && pedido.CliCod > 0 && pedido.RepEmpCod > 0)
                            {
                                // The chosen representada is filtered out, then the remaining
                                // entries are visited by their current Ordem and renumbered in
                                // place. For example, orders 2, 3 and 5 become 1, 2 and 3.
                                pedido.OrdemReenvio = PedidoNovoController.GetOrdemReenvioTabela(pedido.TPCod, pedido.CliCod, pedido.RepEmpCod).Where(x => x.RepresentadaEmpresa.RepEmpCod != pedido.RepEmpCod).ToList();
                                int cont2 = 1;
                                foreach (OrdemReenvio ordem in pedido.OrdemReenvio.OrderBy(x => x.Ordem))
                                {
                                    ordem.Ordem = cont2;
                                    cont2++;
                                }
                            }

                            // Every imported order gets this note. On rejection the update below
                            // replaces it with the validation message.
                            pedido.Observacoes = "Pedido importado via EDI (Pedido Eletrônico).";

                            // ST and IPI are stored per unit, so they are multiplied by quantity
                            // here, while goods and sale totals are already per line. For example,
                            // ST 0.45 on quantity 2 adds 0.90 to the ST total.
                            decimal percnDescTotal = 0;
                            decimal somaTotalMerc = 0;
                            decimal somaTotalIPI = 0;
                            decimal somaTotalST = 0;
                            decimal somaTotalVenda = 0;
                            foreach (Pedido_Produto produto in pedido.Itens)
                            {
                                percnDescTotal += produto.PercentualDesconto;
                                somaTotalMerc += produto.ValorTotalMercadoria;
                                somaTotalIPI += produto.ValorIPI * produto.QuantidadePedida;
                                somaTotalST += produto.ValorST * produto.QuantidadePedida;
                                somaTotalVenda += produto.ValorTotalVenda;
                            }

                            // The average of item discount percentages is not weighted by quantity
                            // or value, so 10% and 20% give 15.00. The count check avoids dividing
                            // by zero for an order with no priced items.
                            if (pedido.Itens.Count > 0)
                                pedido.MediaDescontos = Math.Round(percnDescTotal / pedido.Itens.Count, 2);

                            pedido.PedValorTotalMercadoria = somaTotalMerc;
                            pedido.PedValorTotalIPI = somaTotalIPI;
                            pedido.PedValorTotalST = somaTotalST;
                            pedido.PedValorTotalVendaItens = somaTotalVenda;
                            // The order total equals the items' sale total. No other charge is
                            // added here.
                            pedido.PedValorTotal = somaTotalVenda;

                            // Non-EDI orders store "0" as their EDI code.
                            if (edi.EDICod == 0)
                                pedido.PedCodEDI = edi.EDICod.ToString();

                            // The order codes used for inconsistencies and for the file's order
                            // links are read from pedido.PedCod after this save.
                            if (PedidoNovoController.SalvaPedido(pedido))
                            {
                                pedidosImportados++;

                                // Inconsistencies are linked only once the order has its code,
                                // which requires a successful save. Lines of an order that failed
                                // to save are dropped.
                                foreach (EDIArquivo_RetornoInconsistencias inconsistencia in inconsistencias)
                                    inconsistencia.PedCod = pedido.PedCod;

                                ediArquivoCorrente.Inconsistencias.AddRange(inconsistencias);

                                // An empty result means the order passed validation. Any text is
                                // kept as the rejection reason, with single quotes removed so it
                                // can go into the update below.
                                string retorno = PedidoNovoController.ValidaPedido(pedido).Replace("'", "");

                                if (String.IsNullOrEmpty(retorno))
                                {
                                    // When stock is controlled and selling without stock is not
                                    // allowed, the order is rejected only if no item can have any
                                    // quantity billed. Billed quantity is capped at stock and
                                    // never goes below 0.
                                    if (objConfig.ControlaEstoque && !objConfig.PermiteVendaSemEstoque)
                                    {
                                        // retorno starts as the rejection text, and the first item
                                        // with a positive billed quantity clears it. Items after
                                        // that item are not visited. For example, ordered 5 with
                                        // stock 3 bills 3, and with stock -2 the billed quantity
                                        // is raised to 0.
                                        retorno = "Itens sem estoque.";

                                        foreach (Pedido_Produto produto in pedido.Itens)
                                        {
                                            produto.QuantidadeFaturada = produto.QuantidadePedida > produto.Produto.Estoque ? produto.Produto.Estoque : produto.QuantidadePedida;
                                            if (produto.QuantidadeFaturada < 0)
                                                produto.QuantidadeFaturada = 0;

                                            if (produto.QuantidadeFaturada > 0)
                                            {
                                                retorno = string.Empty;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!String.IsNullOrEmpty(retorno))
                                {
                                    // Only EDI orders are marked rejected, with status 2. Non-EDI
                                    // orders stay saved with their validation message unused.
                                    if (edi.EDICod > 0) // É EDI - Atualiza o pedido como rejeitado
                                    {
                                        // Single quotes were stripped from retorno above so it can
                                        // be embedded in this SQL.
                                        Functions.InsertCommand("UPDATE Pedido SET PedStatusCod = 2, Observacoes = '" + retorno + "' WHERE PedCod = " + pedido.PedCod.ToString(), strArquivo, strMetodo);
                                        // The in-memory order is updated to match the database, so
                                        // the file list serialized for the summary shows the
                                        // rejection and its reason.
                                        pedido.PedStatusCod = 2;
                                        pedido.Observacoes = retorno;                                        

                                        long cod = 99;
                                        // Every product in a rejected order gets reason 9 when the
                                        // minimum was not reached, and 99 otherwise.
                                        if (retorno.ToLower().Contains("não atingiu o mínimo"))
                                            cod = 9;

                                        if (cod > 0)
                                            Functions.InsertCommand("UPDATE Pedido_Produto SET MNACod = " + cod.ToString() + " WHERE PedCod = " + pedido.PedCod.ToString(), strArquivo, strMetodo);
                                    }
                                }

                                // Only saved orders are added, so the file's order links and the
                                // order codes handed to PedidoConsultaController come only from
                                // saved orders.
                                ediArquivoCorrente.Pedidos.Add(pedido);
                            }
                            else
                            {
                                // Counted per file, so this failure is added to erro once the
                                // file's save result is known.
                                errosInterno++;
                            }
                        }

                        // The reading event is stamped after every order of the file has been
                        // processed, so the gap from the reception event shows how long processing
                        // took.
                        ediArquivoCorrente.Eventos.Add(new EDIArquivo_Eventos()
                        {
                            Data = DateTime.Now,
                            Evento = "Leitura do arquivo."
                        });

                        // If the file record fails to save, the orders of this file count as
                        // errors even though the orders themselves were already saved.
                        if (SalvaEDIArquivo(ediArquivoCorrente))
                        {
                            sucesso += pedidosImportados;
                            erro += errosInterno;
                        }
                        else
                        {
                            erro += errosInterno + pedidosImportados;
                        }

                        // The record is added even when its save failed, so the summary still
                        // lists the file.
                        ediArquivosRecebidos.Add(ediArquivoCorrente);
                    }

                    // The order consult page shows these orders, offers to send them and lists the log.
                    PedidoConsultaController.pedCodImporta = string.Join(",", ediArquivosRecebidos.SelectMany(a => a.Pedidos).Select(p => p.PedCod));
                    // Orders are offered for sending only when at least one order counted as a
                    // success.
                    PedidoConsultaController.enviaPedImporta = sucesso > 0;
                    PedidoConsultaController.ediArquivosImportados = ediArquivosRecebidos;

                    // The summary is: all errors gives an error message; a mix gives a warning
                    // with the file list; no errors gives success.
                    if (erro > 0)
                    {
                        if (sucesso > 0)
                        {
                            // For example, 3 saved and 1 rejected gives "3 pedido(s) importado(s)
                            // com sucesso.<br/>Erro na importação de 1 pedido(s)." with the
                            // warning icon and the file list.
                            string retornoMensagem = (sucesso > 0 ? sucesso.ToString() + " pedido(s) importado(s) com sucesso.<br/>" : "");
                            retornoMensagem += "Erro na importação de " + erro.ToString() + " pedido(s).";

                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalMsgHtmlEDI", "Importação finalizada", retornoMensagem, sucesso > 0 ? "warning" : "error", JsonConvert.SerializeObject(ediArquivosRecebidos));
                        }
                        else
                        {
                            // When no order succeeded, a plain error is shown, without the file
                            // list.
                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnErrorMsg", "Erro na importação de " + erro.ToString() + " pedido(s).");
                        }
                    }
                    else
                    {
                        // Also reached when the files held no orders at all, which gives a success
                        // message for 0 orders.
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalMsgHtmlEDI", "Importação finalizada", sucesso.ToString() + " pedido(s) importado(s) com sucesso.", "success", JsonConvert.SerializeObject(ediArquivosRecebidos));
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining files. Orders and file records already saved
                // stay in the database, and an exception inside the loop happens before
                // PedidoConsultaController's fields are set.
                Functions.SaveException(strArquivo, strMetodo, e.Message);
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnErrorMsg", "Não foi possível finalizar a importação de pedidos EDI (erro geral).");
            }
        }

        /// <summary>
        /// Builds return files for received files (type 1, status 1) only when every linked order
        /// has reached a final status (2, 4, 5 or 6). A file with no linked orders is never
        /// returned.
        /// </summary>
        public static void GeraRetornos(EDI edi)
        {
            string strMetodo = "GeraRetornos";
            try
            {
                // The count of linked orders is compared with the count of linked orders in
                // statuses 2, 4, 5 or 6. A link to a deleted order fails the inner join, so the
                // counts differ and that file is not selected.
                foreach (object ediArqCod in Functions.GetArrObject(@"
                SELECT 
	                EDIA.EDIArqCod
                FROM EDIArquivo EDIA
                WHERE Status = 1
                AND TipoArqCod = 1
                AND (SELECT COUNT(1) FROM EDIArquivo_Pedidos WHERE EDIArqCod = EDIA.EDIArqCod) > 0
                AND (SELECT COUNT(1) FROM EDIArquivo_Pedidos WHERE EDIArqCod = EDIA.EDIArqCod) =
                (
	                SELECT COUNT(1) FROM EDIArquivo_Pedidos EDIA_P
	                INNER JOIN Pedido PED ON EDIA_P.PedCod = PED.PedCod
	                WHERE EDIA_P.EDIArqCod = EDIA.EDIArqCod
	                AND PED.PedStatusCod IN (2,4,5,6)
                )"))
                {
                    // The code arrives as a boxed object and is unboxed to long. GetEDIArquivo
                    // reloads the file with its events, inconsistencies and full orders.
                    EDIArquivo ediArquivo = GetEDIArquivo((long)ediArqCod);

                    if (ediArquivo != null)
                    {
                        // EnderecoPastaRetorno takes the local return folder for every
                        // transmission type, and the rest of the settings match those used by
                        // ImportaPedidos.
                        EDICore.EDIArquivo ediArquivoCore = new EDICore.EDIArquivo()
                        {
                            NomeArquivo = ediArquivo.NomeArquivo,
                            NomeArquivoOriginal = ediArquivo.NomeArquivoOriginal,
                            CaminhoArquivo = ediArquivo.CaminhoArquivo,
                            EDI = new EDICore.EDI()
                            {
                                EDICod = edi.EDICod,
                                EDILayoutCod = edi.EDILayoutCod,
                                TipoTransmissao = (int)edi.TipoTransmissao,
                                EnderecoPastaRetorno = edi.PastaRetorno,
                                CaminhoTransmissao = edi.TipoTransmissao == 1 ? edi.PastaEnvio : edi.FTPCaminho,
                                PortaFTP = (int)edi.FTPPorta,
                                UsuarioFTP = edi.FTPLogin,
                                SenhaFTP = edi.FTPSenha,
                                PastaEnvioFTP = edi.FTPPastaEnvio,
                                PastaRetornoFTP = edi.FTPPastaRetorno
                            },
                            Pedidos = new List<EDICore.Pedido>()
                        };

                        // Each saved order is converted back to the EDICore shape, with the PDV
                        // code as PedCod, the client code as CliCodBI and the representada's CNPJ
                        // as DistCNPJ.
                        foreach (Pedido pedido in ediArquivo.Pedidos)
                        {
                            EDICore.Pedido pedidoEdi = new EDICore.Pedido()
                            {
                                CliCNPJ = pedido.CliCNPJ,
                                CliCodBI = pedido.CliCod.ToString(),
                                DistCNPJ = pedido.RepEmpCNPJ,
                                PedCod = pedido.PedCodPDV,
                                PedCodEDI = pedido.PedCodEDI,
                                PedStatusCod = pedido.PedStatusCod,
                                Itens = new List<EDICore.PedidoItem>()
                            };

                            // Quantities are narrowed to int by casts. MNACod is passed both as
                            // its number and as text, and a missing reference code becomes an
                            // empty string.
                            foreach (Pedido_Produto produto in pedido.Itens)
                            {
                                pedidoEdi.Itens.Add(new EDICore.PedidoItem()
                                {
                                    ProdCodBI = produto.Produto.CodigoReferencia == null ? "" : produto.Produto.CodigoReferencia,
                                    ProdEAN = produto.Produto.EAN,
                                    Quantidade = (int)produto.QuantidadePedida,
                                    QuantidadeFaturada = (int)produto.QuantidadeFaturada,
                                    MNACod = produto.MNACod,
                                    MNACodRet = produto.MNACod.ToString(),
                                    Desconto = produto.PercentualDesconto
                                });
                            }

                            // Items rejected at import as not registered or outside the price
                            // table are added back to their order, so the return reports them.
                            foreach (EDIArquivo_RetornoInconsistencias inconsistencia in ediArquivo.Inconsistencias)
                            {
                                // Only rows linked to this order's code are added. Rows of types
                                // other than 2 and 3 are not sent back.
                                if ((inconsistencia.TipoInconsistencia == 2 || inconsistencia.TipoInconsistencia == 3) && inconsistencia.PedCod == pedido.PedCod)
                                {
                                    pedidoEdi.Itens.Add(new EDICore.PedidoItem()
                                    {
                                        ProdCodBI = inconsistencia.TipoRetorno == 1 ? inconsistencia.ConteudoRetorno : String.Empty,
                                        ProdEAN = inconsistencia.TipoRetorno == 1 ? String.Empty : inconsistencia.ConteudoRetorno,
                                        Quantidade = (int)inconsistencia.Quantidade,
                                        NaoCadastrado = inconsistencia.TipoInconsistencia == 2,
                                        ForaTabelaPreco = inconsistencia.TipoInconsistencia == 3
                                    });
                                }
                            }

                            // An order with neither priced items nor matching inconsistencies is
                            // still added, with an empty item list.
                            ediArquivoCore.Pedidos.Add(pedidoEdi);
                        }

                        // A null result leaves the source file at status 1, so the query above
                        // selects it again on the next run.
                        EDICore.EDIArquivo ediArquivoRetorno = EDICore.Retorno.Retorno.GeraRetorno(ediArquivoCore);
                        if (ediArquivoRetorno != null)
                        {
                            // TipoArqCod 2 and Status 2 keep the return record out of the
                            // selection query above. EDIArqCodOrigem links it back to its source
                            // file.
                            EDIArquivo ediArquivoIncluir = new EDIArquivo()
                            {
                                EDIArqCodOrigem = ediArquivo.EDIArqCod,
                                EDICod = edi.EDICod,
                                TipoArqCod = 2,
                                Status = 2,
                                Data = DateTime.Now,
                                CaminhoArquivo = ediArquivoRetorno.CaminhoArquivo,
                                NomeArquivo = ediArquivoRetorno.NomeArquivo,
                                NomeArquivoOriginal = ediArquivoRetorno.NomeArquivoOriginal,
                                Pedidos = new List<Pedido>(),
                                Inconsistencias = new List<EDIArquivo_RetornoInconsistencias>(),
                                Eventos = new List<EDIArquivo_Eventos>()
                            };

                            ediArquivoIncluir.Eventos.Add(new EDIArquivo_Eventos()
                            {
                                Data = DateTime.Now,
                                Evento = "Geração do arquivo."
                            });

                            if (SalvaEDIArquivo(ediArquivoIncluir))
                            {
                                // The source file is moved to status 2 only after the return
                                // record is saved, so a failed save leaves it to be retried on the
                                // next run.
                                Functions.InsertCommand("UPDATE EDIArquivo SET Status = 2 WHERE EDIArqCod = " + ediArquivo.EDIArqCod.ToString(), strArquivo, strMetodo);
                                // This event uses the database's local time rather than
                                // DateTime.Now, and it is not part of a transaction with the
                                // status update above.
                                Functions.InsertCommand("INSERT INTO EDIArquivo_Eventos (EDIArqCod, Evento, Data) VALUES (" + ediArquivo.EDIArqCod.ToString() + ", 'Disponibilização do retorno.', DATETIME('NOW', 'LOCALTIME'))", strArquivo, strMetodo);

                                // EDIArqCod was assigned by SalvaEDIArquivo during the save, so
                                // the link opens the new return record.
                                Notificacao objNotificacao = new Notificacao()
                                {
                                    Descricao = "Arquivo de retorno '<b>" + ediArquivoIncluir.NomeArquivoOriginal + "</b>' disponibilizado.",
                                    URL = "ediarquivo_consulta.html?ediarqcod=" + ediArquivoIncluir.EDIArqCod.ToString(),
                                    Lida = false,
                                    Icon = "fa fa-file-o"
                                };

                                NotificacaoController.SalvaNotificacao(objNotificacao);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining files. Files handled earlier keep status 2, and
                // the rest are selected again on the next run.
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// The dialog runs on a new STA thread because the common dialogs require STA and this
        /// method may be called from a non-UI thread. The method returns before the user chooses a
        /// file.
        /// </summary>
        public static void SalvaArquivo(EDIArquivo ediArquivo)
        {
            string strMetodo = "SalvaArquivo";
            try
            {
                // The dialog object is created here and used inside the thread. CheckPathExists
                // makes the dialog refuse a path whose folder does not exist.
                SaveFileDialog savefile = new SaveFileDialog();
                savefile.FileName = ediArquivo.NomeArquivoOriginal;
                savefile.CheckPathExists = true;

                // Exceptions inside the thread are caught there, because once Start returns the
                // outer try can no longer see them.
                Thread t1 = new Thread(new ParameterizedThreadStart((object param) =>
                {
                    try
                    {
                        if (savefile.ShowDialog() == DialogResult.OK)
                        {
                            // The file is copied line by line, so the saved copy uses the writer's
                            // default encoding and line endings.
                            string[] arquivoBytes = File.ReadAllLines(ediArquivo.CaminhoArquivo);

                            // The StreamWriter constructor that takes a path overwrites an
                            // existing file, and the using block closes it before the success
                            // message is sent.
                            using (StreamWriter writer = new StreamWriter(savefile.FileName))
                            {
                                foreach (string s in arquivoBytes)
                                {
                                    writer.WriteLine(s);
                                }
                            }

                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalMsgHtml", "Arquivo salvo com sucesso.", "", "success");
                        }
                    }
                    catch (Exception e)
                    {
                        Functions.SaveException(strArquivo, strMetodo, e.Message);
                    }
                }));

                // The apartment state must be set before Start, because it cannot be changed once
                // the thread runs.
                t1.SetApartmentState(ApartmentState.STA);
                t1.Start();
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Input is a list of "cnpj#S!P#ean#S!P#qty" rows separated by "#S!L#". Rows are grouped by
        /// CNPJ and EAN with quantities added, and a quantity that does not parse counts as 0. Each
        /// row must have three parts, or the whole import fails.
        /// </summary>
        public static void ImportaPedidosArquivo(string strImp)
        {
            string strMetodo = "ImportaPedidosArquivo";
            try
            {
                // This in-memory file exists only to carry the orders. ImportaPedidos builds the
                // history record itself with status 1 and takes the name from here.
                EDICore.EDIArquivo ediArquivo = new EDICore.EDIArquivo()
                {
                    NomeArquivo = "IMPPED.xlsx",
                    NomeArquivoOriginal = "IMPPED.xlsx",
                    CaminhoArquivo = string.Empty,
                    Status = 3,
                    Pedidos = new List<EDICore.Pedido>()
                };

                // Empty rows, such as the one after a trailing separator, are skipped. For
                // example, "A#S!P#789#S!P#2#S!L#A#S!P#789#S!P#3" yields one order for A with EAN
                // 789 and quantity 5.
                string[] arrCliProdQtd = strImp.Split(new string[] { "#S!L#" }, StringSplitOptions.None);
                foreach (string s in arrCliProdQtd.Where(x => !string.IsNullOrEmpty(x)))
                {
                    string[] arrItem = s.Split(new string[] { "#S!P#" }, StringSplitOptions.None);
                    string cnpj = arrItem[0];
                    string ean = arrItem[1];
                    int qtd;
                    int.TryParse(arrItem[2], out qtd);

                    // Orders are matched on the exact CNPJ text, so the same client written with
                    // and without punctuation becomes two orders here.
                    EDICore.Pedido pedido = ediArquivo.Pedidos.FirstOrDefault(x => x.CliCNPJ == cnpj);
                    if (pedido == null)
                    {
                        // PedCodEDI starts empty, and ImportaPedidos later stores "0" instead
                        // because EDICod is 0 for this import.
                        pedido = new EDICore.Pedido() { CliCNPJ = cnpj, PedCodEDI = string.Empty, Itens = new List<EDICore.PedidoItem>() };
                        ediArquivo.Pedidos.Add(pedido);
                    }

                    EDICore.PedidoItem item = pedido.Itens.FirstOrDefault(x => x.ProdEAN == ean);
                    if (item == null)
                    {
                        item = new EDICore.PedidoItem() { ProdEAN = ean };
                        pedido.Itens.Add(item);
                    }

                    item.Quantidade += qtd;
                }

                EDI edi = GetEDI();
                // With an EDI row configured, its defaults are kept and EDICod is set to 0 to mark
                // this as a non-EDI import. Otherwise the defaults come from the configured client
                // and the first representada that has a price table.
                if (edi.EDICod > 0)
                {
                    edi.EDICod = 0;
                }
                else
                {
                    // The configured client becomes the default. If no representada has a table
                    // for it, RepEmpCod is left at the last one tried, and TPCod and CPCod keep
                    // the values GetEDI returned.
                    Configuracao objConfig = ConfiguracaoController.GetConfiguracao();
                    edi.CliCod = objConfig.CliCod;

                    foreach (RepresentadaEmpresa representada in PedidoNovoController.GetRepresentadas(0, 0))
                    {
                        edi.RepEmpCod = representada.RepEmpCod;

                        List<TabelaPreco> tabelasPreco = PedidoNovoController.GetTabelasPrecos(edi.CliCod, edi.RepEmpCod);
                        if(tabelasPreco.Count > 0)
                        {
                            // The first table in the returned list is taken, and the term with the
                            // lowest minimum value is chosen, as in the regrouping step of
                            // ImportaPedidos.
                            edi.TPCod = tabelasPreco[0].TPCod;

                            List<CondicaoPagamento> formasPagamentoTabela = PedidoNovoController.GetPrazos(edi.TPCod, edi.CliCod);
                            if (formasPagamentoTabela.Count > 0)
                                edi.CPCod = formasPagamentoTabela.OrderBy(x => x.ValorMinimo).First().CPCod;

                            break;
                        }
                    }
                }

                // The list is non-null, so ImportaPedidos skips EDICore reading. With EDICod 0 it
                // also skips the already-processed prompt and regroups by price table unless
                // tables are unified.
                ImportaPedidos(edi, new List<EDICore.EDIArquivo>() { ediArquivo });
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnErrorMsg", "Não foi possível finalizar a importação de pedidos (erro geral).");
            }
        }

        /// <summary>
        /// Returns an empty EDI, with EDICod 0, when no row exists or reading fails. Callers use
        /// EDICod &gt; 0 to mean EDI is configured.
        /// </summary>
        public static EDI GetEDI()
        {
            string strMetodo = "GetEDI";
            EDI edi = new EDI();
            try
            {
                // Only TipoLeituraArquivo has an IFNULL default. A NULL in another numeric column
                // fails its cast, and the exception is logged while the fields assigned before it
                // are kept.
                List<object> arrEDI = Functions.GetArrObject("SELECT EDICod, EDILayoutCod, CliCod, TPCod, RepEmpCod, CPCod, TipoTransmissao, PastaEnvio, PastaRetorno, FTPCaminho, FTPPorta, FTPLogin, FTPSenha, FTPPastaEnvio, " +
                    "FTPPastaRetorno, DicionarioPeriodo, EstoquePeriodo, IFNULL(TipoLeituraArquivo, 0) FROM EDI");
                if (arrEDI.Count > 0)
                {
                    edi.EDICod = (long)arrEDI[0];
                    edi.EDILayoutCod = (long)arrEDI[1];
                    edi.CliCod = (long)arrEDI[2];
                    edi.TPCod = (long)arrEDI[3];
                    edi.RepEmpCod = (long)arrEDI[4];
                    edi.CPCod = (long)arrEDI[5];
                    edi.TipoTransmissao = (long)arrEDI[6];
                    edi.PastaEnvio = arrEDI[7].ToString();
                    edi.PastaRetorno = arrEDI[8].ToString();
                    edi.FTPCaminho = arrEDI[9].ToString();
                    edi.FTPPorta = (long)arrEDI[10];
                    edi.FTPLogin = arrEDI[11].ToString();
                    edi.FTPSenha = arrEDI[12].ToString();
                    edi.FTPPastaEnvio = arrEDI[13].ToString();
                    edi.FTPPastaRetorno = arrEDI[14].ToString();
                    edi.DicionarioPeriodo = (long)arrEDI[15];
                    edi.EstoquePeriodo = (long)arrEDI[16];
                    edi.TipoLeituraArquivo = (long)arrEDI[17];
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
            return edi;
        }

        /// <summary>
        /// Returns an empty list when the query fails, or the layouts read before a row that fails
        /// its cast.
        /// </summary>
        public static List<EDILayout> GetEDILayouts()
        {
            string strMetodo = "GetEDILayouts";
            List<EDILayout> lstEdiLayout = new List<EDILayout>();
            try
            {
                // Sorted by name, the second selected column.
                List<List<object>> arrLayout = Functions.GetListArrObject("SELECT EDILayoutCod, Nome FROM EDILayout ORDER BY 2");
                foreach (List<object> objLayout in arrLayout)
                {
                    EDILayout ediLayout = new EDILayout()
                    {
                        EDILayoutCod = (long)objLayout[0],
                        Nome = (string)objLayout[1]
                    };
                    lstEdiLayout.Add(ediLayout);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
            return lstEdiLayout;
        }

        /// <summary>
        /// Same pattern as GetEDILayouts: the list built before any failure is returned.
        /// </summary>
        public static List<TipoArquivo> GetTipoArquivo()
        {
            string strMetodo = "GetTipoArquivo";
            List<TipoArquivo> lstTipoArquivo = new List<TipoArquivo>();
            try
            {
                // ConfiguraHorario is stored as an integer, and only 1 maps to true.
                List<List<object>> arrTipoArq = Functions.GetListArrObject("SELECT TipoArqCod, Nome, ConfiguraHorario FROM TipoArquivo ORDER BY 2");
                foreach (List<object> objTipoArq in arrTipoArq)
                {
                    TipoArquivo tipoArquivo = new TipoArquivo()
                    {
                        TipoArqCod = (long)objTipoArq[0],
                        Nome = (string)objTipoArq[1],
                        ConfiguraHorario = (long)objTipoArq[2] == 1
                    };
                    lstTipoArquivo.Add(tipoArquivo);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
            return lstTipoArquivo;
        }

        /// <summary>
        /// Returns the result of InsertCommand, or false after logging an exception.
        /// </summary>
        public static bool SalvaEDI(EDI edi)
        {
            string strMetodo = "SalvaEDI";
            try
            {
                string commandText = "";

                // There is only ever one EDI row. Its code is forced to 1, and the update below
                // targets EDICod = 1.
                edi.EDICod = 1;

                // An empty result means no EDI row exists yet, so the row is inserted; otherwise
                // it is updated in place.
                if (String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM EDI", strArquivo, strMetodo)))
                {
                    // Text values are quoted in the template and have single quotes stripped when
                    // they are substituted. Numbers are inserted through ToString.
                    commandText = @"INSERT INTO EDI (EDICod, EDILayoutCod, CliCod, TPCod, RepEmpCod, CPCod, TipoTransmissao, PastaEnvio, PastaRetorno, FTPCaminho, FTPPorta, FTPLogin, FTPSenha, 
                    FTPPastaEnvio, FTPPastaRetorno, DicionarioPeriodo, EstoquePeriodo, TipoLeituraArquivo)
                    VALUES (@EDICod, @EDILayoutCod, @CliCod, @TPCod, @RepEmpCod, @CPCod, @TipoTransmissao, '@PastaEnvio', '@PastaRetorno', '@FTPCaminho', @FTPPorta, '@FTPLogin', '@FTPSenha', 
                    '@FTPPastaEnvio', '@FTPPastaRetorno', @DicionarioPeriodo, @EstoquePeriodo, @TipoLeituraArquivo)";
                }
                else
                {
                    commandText = @"UPDATE EDI SET EDILayoutCod = @EDILayoutCod, CliCod = @CliCod, TPCod = @TPCod, RepEmpCod = @RepEmpCod, CPCod = @CPCod, TipoTransmissao = @TipoTransmissao, PastaEnvio = '@PastaEnvio', 
                    PastaRetorno = '@PastaRetorno', FTPCaminho = '@FTPCaminho', FTPPorta = @FTPPorta, FTPLogin = '@FTPLogin', FTPSenha = '@FTPSenha', FTPPastaEnvio = '@FTPPastaEnvio', FTPPastaRetorno = '@FTPPastaRetorno', 
                    DicionarioPeriodo = @DicionarioPeriodo, EstoquePeriodo = @EstoquePeriodo, TipoLeituraArquivo = @TipoLeituraArquivo WHERE EDICod = 1";
                }
                // Tokens are replaced by plain text substitution. A longer token that starts with
                // a shorter one must be replaced first: @FTPPastaEnvio and @FTPPastaRetorno do not
                // start with @PastaEnvio or @PastaRetorno, but "@PastaEnvio" is a substring of
                // "@FTPPastaEnvio".
                commandText = commandText.Replace("@EDICod", edi.EDICod.ToString());
                commandText = commandText.Replace("@EDILayoutCod", edi.EDILayoutCod.ToString());
                commandText = commandText.Replace("@CliCod", edi.CliCod.ToString());
                commandText = commandText.Replace("@TPCod", edi.TPCod.ToString());
                commandText = commandText.Replace("@RepEmpCod", edi.RepEmpCod.ToString());
                commandText = commandText.Replace("@CPCod", edi.CPCod.ToString());
                commandText = commandText.Replace("@TipoTransmissao", edi.TipoTransmissao.ToString());
                // This runs before @FTPPastaEnvio, so the "@PastaEnvio" inside "@FTPPastaEnvio" is
                // replaced here too and leaves "FTP<folder>" in the SQL. The same applies to
                // @PastaRetorno and @FTPPastaRetorno. Reordering any of these lines changes the
                // stored values.
                commandText = commandText.Replace("@PastaEnvio", edi.PastaEnvio.Replace("'", ""));
                commandText = commandText.Replace("@PastaRetorno", edi.PastaRetorno.Replace("'", ""));
                commandText = commandText.Replace("@FTPCaminho", edi.FTPCaminho.Replace("'", ""));
                commandText = commandText.Replace("@FTPPorta", edi.FTPPorta.ToString());
                commandText = commandText.Replace("@FTPLogin", edi.FTPLogin.Replace("'", ""));
                commandText = commandText.Replace("@FTPSenha", edi.FTPSenha.Replace("'", ""));
                commandText = commandText.Replace("@FTPPastaEnvio", edi.FTPPastaEnvio.Replace("'", ""));
                commandText = commandText.Replace("@FTPPastaRetorno", edi.FTPPastaRetorno.Replace("'", ""));
                commandText = commandText.Replace("@DicionarioPeriodo", edi.DicionarioPeriodo.ToString());
                commandText = commandText.Replace("@EstoquePeriodo", edi.EstoquePeriodo.ToString());
                commandText = commandText.Replace("@TipoLeituraArquivo", edi.TipoLeituraArquivo.ToString());

                return Functions.InsertCommand(commandText, strArquivo, strMetodo);
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves a file record with its order links, inconsistencies and events in one transaction,
        /// so either all rows exist or none do. Returns false on any failure after logging it, and
        /// the finally block rolls back whenever Commit was not reached.
        /// </summary>
        public static bool SalvaEDIArquivo(EDIArquivo ediArquivo)
        {
            // The connection is opened only for this transaction, and the finally block closes it
            // on every path.
            SQLiteConnection sqlCon = new SQLiteConnection(Functions.strConn);
            SQLiteTransaction sqlTransaction = null;

            string strMetodo = "SalvaEDIArquivo";

            try
            {
                sqlCon.Open();
                sqlTransaction = sqlCon.BeginTransaction();

                // The next code is max + 1, taken from the current EDIArqCod values and starting
                // at 1 when the table is empty. The read goes through Functions.ReturnString, not
                // through the open transaction's connection.
                ediArquivo.EDIArqCod = long.Parse(Functions.ReturnString("SELECT IFNULL((SELECT EDIArqCod FROM EDIArquivo ORDER BY EDIArqCod DESC LIMIT 1), 0) + 1", strArquivo, strMetodo));

                // EDIArqCodOrigem is 0 for imported files and the source code for return files.
                // Data is set by SQLite to local time, so the object's Data property is not
                // stored.
                string commandText = @"INSERT INTO EDIArquivo (EDIArqCod, EDICod, TipoArqCod, Status, EDIArqCodOrigem, NomeArquivo, NomeArquivoOriginal, CaminhoArquivo, Data)
                VALUES (@EDIArqCod, @EDICod, @TipoArqCod, @Status, @EDIArqCodOrigem, '@NomeArquivo', '@NomeArquivoOriginal', '@CaminhoArquivo', DATETIME('NOW', 'LOCALTIME'))";
                // This must run before the @EDIArqCod replacement, because "@EDIArqCod" is a
                // prefix of "@EDIArqCodOrigem". Replacing the shorter token first would leave
                // "<code>Origem" in the SQL.
                commandText = commandText.Replace("@EDIArqCodOrigem", ediArquivo.EDIArqCodOrigem.ToString());
                commandText = commandText.Replace("@EDIArqCod", ediArquivo.EDIArqCod.ToString());
                commandText = commandText.Replace("@EDICod", ediArquivo.EDICod.ToString());
                commandText = commandText.Replace("@TipoArqCod", ediArquivo.TipoArqCod.ToString());
                commandText = commandText.Replace("@Status", ediArquivo.Status.ToString());
                // Same prefix rule: "@NomeArquivo" is contained in "@NomeArquivoOriginal", so the
                // longer token must be replaced first.
                commandText = commandText.Replace("@NomeArquivoOriginal", ediArquivo.NomeArquivoOriginal.Replace("'", ""));
                commandText = commandText.Replace("@NomeArquivo", ediArquivo.NomeArquivo.Replace("'", ""));
                commandText = commandText.Replace("@CaminhoArquivo", ediArquivo.CaminhoArquivo.Replace("'", ""));

                // The connection and transaction are passed so the insert runs inside the open
                // transaction. A false result is turned into an exception, so the catch logs it
                // and the finally rolls back.
                if (!Functions.InsertCommand(commandText, strArquivo, strMetodo, 0, sqlCon, sqlTransaction))
                    throw new Exception("Erro ao inserir registro de arquivo na base de dados.");

                // One link row per saved order. A file with no saved orders gets no links, and
                // GeraRetornos then never selects it.
                foreach (Pedido pedido in ediArquivo.Pedidos)
                {
                    commandText = "INSERT INTO EDIArquivo_Pedidos (EDIArqCod, PedCod) VALUES (@EDIArqCod, @PedCod)";
                    commandText = commandText.Replace("@EDIArqCod", ediArquivo.EDIArqCod.ToString());
                    commandText = commandText.Replace("@PedCod", pedido.PedCod.ToString());

                    if (!Functions.InsertCommand(commandText, strArquivo, strMetodo, 0, sqlCon, sqlTransaction))
                        throw new Exception("Erro ao inserir vínculo de pedido com arquivo EDI.");
                }

                // PedCod here is the code ImportaPedidos set after that order saved, so each row
                // points to an existing order.
                foreach (EDIArquivo_RetornoInconsistencias inconsistencia in ediArquivo.Inconsistencias)
                {
                    commandText = @"INSERT INTO EDIArquivo_RetornoInconsistencias (EDIArqCod, PedCod, TipoInconsistencia, ConteudoRetorno, Quantidade, TipoRetorno) 
                    VALUES (@EDIArqCod, @PedCod, @TipoInconsistencia, '@ConteudoRetorno', @Quantidade, @TipoRetorno)";
                    commandText = commandText.Replace("@EDIArqCod", ediArquivo.EDIArqCod.ToString());
                    commandText = commandText.Replace("@PedCod", inconsistencia.PedCod.ToString());
                    commandText = commandText.Replace("@TipoInconsistencia", inconsistencia.TipoInconsistencia.ToString());
                    // An empty or null content is stored as an empty quoted string.
                    commandText = commandText.Replace("@ConteudoRetorno", String.IsNullOrEmpty(inconsistencia.ConteudoRetorno) ? "" : inconsistencia.ConteudoRetorno.Replace("'", ""));
                    commandText = commandText.Replace("@Quantidade", inconsistencia.Quantidade.ToString());
                    commandText = commandText.Replace("@TipoRetorno", inconsistencia.TipoRetorno.ToString());

                    if (!Functions.InsertCommand(commandText, strArquivo, strMetodo, 0, sqlCon, sqlTransaction))
                        throw new Exception("Erro ao inserir vínculo de inconsistências de arquivo EDI.");
                }

                foreach (EDIArquivo_Eventos evento in ediArquivo.Eventos)
                {
                    commandText = @"INSERT INTO EDIArquivo_Eventos (EDIArqCod, Evento, Data)
                    VALUES (@EDIArqCod, '@Evento', '@Data')";
                    commandText = commandText.Replace("@EDIArqCod", ediArquivo.EDIArqCod.ToString());
                    commandText = commandText.Replace("@Evento", evento.Evento.Replace("'", ""));
                    // Events are stored to the minute, in the same "yyyy-MM-dd HH:mm" form that
                    // the history filter compares as text.
                    commandText = commandText.Replace("@Data", evento.Data.ToString("yyyy-MM-dd HH:mm"));

                    if (!Functions.InsertCommand(commandText, strArquivo, strMetodo, 0, sqlCon, sqlTransaction))
                        throw new Exception("Erro ao inserir vínculo de eventos de arquivo EDI.");
                }

                // Reached only when every insert succeeded, so the record and all its child rows
                // become visible together.
                sqlTransaction.Commit();
                // Clearing the reference after Commit keeps the finally block from calling
                // Rollback on a committed transaction.
                sqlTransaction = null;

                return true;
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
                return false;
            }
            finally
            {
                // Reached here with a non-null transaction only when an exception was thrown
                // before Commit, which undoes any partial inserts.
                if (sqlTransaction != null)
                {
                    sqlTransaction.Rollback();
                }

                if (sqlCon.State != ConnectionState.Closed)
                {
                    sqlCon.Close();
                }
            }
        }

        /// <summary>
        /// Lists history files for the search page, newest first, capped at 1000. The end date
        /// includes times up to 23:59 because Data is compared as text.
        /// </summary>
        public static List<EDIArquivo> GetEDIArquivos(string nomeArquivoOriginal, long pedCodPDV, string pedCodEDI, long tipoArqCod, long status, DateTime dtInicial, DateTime dtFinal)
        {
            string strMetodo = "GetEDIArquivos";
            List<EDIArquivo> lstEDIArquivo = new List<EDIArquivo>();
            try
            {
                // The subquery packs each linked order as "PDV#EDI", joined by commas. For example
                // "12#A1,13#" for two orders, with '' for a file with none. Files with EDICod 0,
                // from non-EDI imports, are excluded.
                string commandText = @"SELECT 
                EDIA.EDIArqCod, EDIA.NomeArquivoOriginal, TA.Nome, Status, Data,
                IFNULL((SELECT GROUP_CONCAT(IFNULL(PED.PedCodPDV, 0) || '#' || IFNULL(PED.PedCodEDI, '')) FROM EDIArquivo_Pedidos EDIA_P INNER JOIN Pedido PED ON EDIA_P.PedCod = PED.PedCod WHERE EDIA_P.EDIArqCod = EDIA.EDIArqCod), ''),
                EDIA.TipoArqCod
                FROM EDIArquivo EDIA
                INNER JOIN TipoArquivo TA ON EDIA.TipoArqCod = TA.TipoArqCod
                WHERE EDIA.EDICod > 0 
                AND EDIA.Data BETWEEN '" + dtInicial.ToString("yyyy-MM-dd") + "' AND '" + dtFinal.ToString("yyyy-MM-dd") + " 23:59' ";

                // The name filter is a substring LIKE match, with single quotes removed from the
                // filter text first.
                if (!String.IsNullOrEmpty(nomeArquivoOriginal))
                    commandText += " AND EDIA.NomeArquivoOriginal LIKE '%" + nomeArquivoOriginal.Replace("'", "") + "%' ";

                // Order filters use EXISTS, so a file matches when any of its orders matches and
                // its row is not repeated.
                if (pedCodPDV > 0)
                {
                    commandText += " AND EXISTS (" +
                        "	                    SELECT 1 FROM EDIArquivo_Pedidos EDIA_P" +
                        "	                    INNER JOIN Pedido PED ON EDIA_P.PedCod = PED.PedCod" +
                        "	                    WHERE EDIA_P.EDIArqCod = EDIA.EDIArqCod" +
                        "	                    AND PED.PedCodPDV = " + pedCodPDV.ToString() +
                        "                    ) ";
                }

                if (!String.IsNullOrEmpty(pedCodEDI))
                {
                    commandText += " AND EXISTS (" +
                        "	                    SELECT 1 FROM EDIArquivo_Pedidos EDIA_P" +
                        "	                    INNER JOIN Pedido PED ON EDIA_P.PedCod = PED.PedCod" +
                        "	                    WHERE EDIA_P.EDIArqCod = EDIA.EDIArqCod" +
                        "	                    AND PED.PedCodEDI LIKE '%" + pedCodEDI.Replace("'", "")  + "%'" +
                        "                    ) ";
                }

                // A value of 0 switches off the type and status filters.
                if (tipoArqCod > 0)
                    commandText += " AND EDIA.TipoArqCod = " + tipoArqCod.ToString();

                if (status > 0)
                    commandText += " AND EDIA.Status = " + status.ToString();

                commandText += " ORDER BY EDIA.Data DESC LIMIT 1000";

                List<List<object>> arrEDIArquivos = Functions.GetListArrObject(commandText);

                foreach (List<object> arrEDIArquivo in arrEDIArquivos)
                {
                    // The order list is filled from the packed string below rather than by loading
                    // full orders, so only PedCodPDV and PedCodEDI are set.
                    EDIArquivo ediArquivo = new EDIArquivo()
                    {
                        EDIArqCod = (long)arrEDIArquivo[0],
                        NomeArquivoOriginal = arrEDIArquivo[1].ToString(),
                        TipoArqNome = arrEDIArquivo[2].ToString(),
                        Status = int.Parse(arrEDIArquivo[3].ToString()),
                        Data = Functions.DateTimeTryParse(arrEDIArquivo[4].ToString()),
                        Pedidos = new List<Pedido>(),
                        Inconsistencias = new List<EDIArquivo_RetornoInconsistencias>(),
                        Eventos = new List<EDIArquivo_Eventos>(),
                        TipoArqCod = (long)arrEDIArquivo[6]
                    };

                    // The packed orders have their own catch. A malformed entry stops adding
                    // orders for this file, keeps those added before it, and keeps the file in the
                    // list.
                    try
                    {
                        string[] arrPeds = arrEDIArquivo[5].ToString().Split(new string[] { "," }, StringSplitOptions.None);

                        foreach (string ped in arrPeds)
                        {
                            string[] peds = ped.ToString().Split(new string[] { "#" }, StringSplitOptions.None);
                            // Entries without "#", such as the single empty string of a file with
                            // no orders, are skipped. For "13#" the split gives two parts and an
                            // empty PedCodEDI.
                            if (peds.Length > 1)
                                ediArquivo.Pedidos.Add(new Pedido() { PedCodPDV = long.Parse(peds[0]), PedCodEDI = peds[1] });
                        }
                    }
                    catch (Exception) { }

                    lstEDIArquivo.Add(ediArquivo);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
            return lstEDIArquivo;
        }

        /// <summary>
        /// Returns null when the code does not exist or reading fails. Links to deleted orders are
        /// skipped.
        /// </summary>
        public static EDIArquivo GetEDIArquivo(long ediArqCod)
        {
            string strMetodo = "GetEDIArquivo";
            try
            {
                string commandText = @"SELECT 
	                EDIArqCod, EDICod, TipoArqCod, Status, EDIArqCodOrigem, NomeArquivo, NomeArquivoOriginal, CaminhoArquivo, Data
                FROM EDIArquivo
                WHERE EDIArqCod = " + ediArqCod.ToString();

                // An empty result skips the block and falls through to return null.
                List<object> arrEDIArquivo = Functions.GetArrObject(commandText);
                if (arrEDIArquivo.Count > 0)
                {
                    EDIArquivo ediArquivo = new EDIArquivo()
                    {
                        EDIArqCod = (long)arrEDIArquivo[0],
                        EDICod = (long)arrEDIArquivo[1],
                        TipoArqCod = (long)arrEDIArquivo[2],
                        Status = int.Parse(arrEDIArquivo[3].ToString()),
                        EDIArqCodOrigem = (long)arrEDIArquivo[4],
                        NomeArquivo = arrEDIArquivo[5].ToString(),
                        NomeArquivoOriginal = arrEDIArquivo[6].ToString(),
                        CaminhoArquivo = arrEDIArquivo[7].ToString(),
                        Data = Functions.DateTimeTryParse(arrEDIArquivo[8].ToString()),
                        Eventos = new List<EDIArquivo_Eventos>(),
                        Inconsistencias = new List<EDIArquivo_RetornoInconsistencias>(),
                        Pedidos = new List<Pedido>()
                    };

                    // The query has no ORDER BY, so events come back in whatever order SQLite
                    // returns them.
                    List<List<object>> arrEventos = Functions.GetListArrObject("SELECT Evento, Data FROM EDIArquivo_Eventos WHERE EDIArqCod = " + ediArqCod.ToString());
                    foreach (List<object> arrEvento in arrEventos)
                    {
                        ediArquivo.Eventos.Add(new EDIArquivo_Eventos()
                        {
                            Evento = arrEvento[0].ToString(),
                            Data = Functions.DateTimeTryParse(arrEvento[1].ToString())
                        });
                    }

                    // A NULL TipoRetorno becomes 0, which ImportaPedidos uses to mean the content
                    // is an EAN.
                    List<List<object>> arrInconsistencias = Functions.GetListArrObject("SELECT PedCod, TipoInconsistencia, ConteudoRetorno, Quantidade, IFNULL(TipoRetorno, 0) FROM EDIArquivo_RetornoInconsistencias WHERE EDIArqCod = " + ediArqCod.ToString());
                    foreach (List<object> arrInconsistencia in arrInconsistencias)
                    {
                        ediArquivo.Inconsistencias.Add(new EDIArquivo_RetornoInconsistencias()
                        {
                            PedCod = (long)arrInconsistencia[0],
                            TipoInconsistencia = int.Parse(arrInconsistencia[1].ToString()),
                            ConteudoRetorno = arrInconsistencia[2].ToString(),
                            Quantidade = (long)arrInconsistencia[3],
                            TipoRetorno = (long)arrInconsistencia[4]
                        });
                    }

                    // The subquery drops links whose order no longer exists. Each remaining order
                    // is loaded in full through PedidoNovoController.GetPedido, one call per
                    // order.
                    foreach (object pedCod in Functions.GetArrObject("SELECT PedCod FROM EDIArquivo_Pedidos WHERE EDIArqCod = " + ediArqCod.ToString() + " AND PedCod IN (SELECT PedCod FROM Pedido)"))
                        ediArquivo.Pedidos.Add(PedidoNovoController.GetPedido((long)pedCod));

                    return ediArquivo;
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }

            return null;
        }
    }
}
