/*
 * Bridges page calls to the static controllers, with one method for each action. Arguments that
 * carry objects arrive as JSON text and are turned into model types with
 * JsonConvert.DeserializeObject before the controller call, so the shape of the JSON must match
 * the model type. Malformed JSON makes DeserializeObject throw, and nothing here catches it, so
 * the exception reaches the caller. The JSON text "null" yields a null object that is passed on
 * unchanged. Methods with a return type hand the controller's result straight back, and void
 * methods give the page no value.
 */
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    /// <summary>
    /// The methods the pages call on "winFrmObject", one for each controller entry point. Objects
    /// arrive from the page as JSON text; results go back to the page as the return value.
    /// </summary>
    public partial class AsyncJSObject
    {
        #region [ CONFIGURAÇÃO / SINCRONIZAÇÃO ]
        public void carregaPaginaConfiguracao() { ConfiguracaoController.CarregaPagina(); }
        /// <summary>
        /// The page's configuration JSON becomes a Configuracao, and the save result comes back as
        /// a bool.
        /// </summary>
        public bool salvaConfiguracao(string configuracao) { return ConfiguracaoController.SalvaConfiguracao(JsonConvert.DeserializeObject<Configuracao>(configuracao)); }
        public long getEmpCod() { return ConfiguracaoController.GetEmpCod(); }
        public void enviaEmailToken(string cnpj) { ConfiguracaoController.EnviaEmailToken(cnpj); }
        /// <summary>
        /// The token goes to the sync controller unchanged.
        /// </summary>
        public bool realizaSincronizacao(string token) { return PrincipalController.RealizaSincronizacao(token); }
        public bool realizaSincronizacaoPedidosPendentes() { return PrincipalController.RealizaSincronizacaoPedidosPendentes(); }
        public void carregaLayout() { PrincipalController.CarregaLayout(); }
        #endregion

        #region [ HOME ]
        public void carregaPaginaHome() { HomeController.CarregaPagina(); }
        public void carregaPedidosHome() { HomeController.CarregaPedidos(); }
        #endregion

        #region [ PEDIDO NOVO ]
        /// <summary>
        /// Only pedido is JSON; the filter codes and the two flags pass through as they are.
        /// </summary>
        public void carregaPaginaPedidoNovo(string pedido, long tpCodFiltro, long prodCodFiltro, bool continuaPedidoEdicao, bool pedidoInteligente) { PedidoNovoController.CarregaPagina(JsonConvert.DeserializeObject<Pedido>(pedido), tpCodFiltro, prodCodFiltro, continuaPedidoEdicao, pedidoInteligente); }
        public void alteraCabecalho(long cliCod, long repEmpCod) { PedidoNovoController.AlteraCabecalho(cliCod, repEmpCod); }
        public void alteraCabecalhoTabela(long cliCod, long tpCod) { PedidoNovoController.AlteraCabecalhoTabela(cliCod, tpCod); }
        public void atualizaEstoqueRepresentada(long tpCod, long repEmpCod) { PedidoNovoController.AtualizaEstoqueRepresentada(tpCod, repEmpCod); }
        public void alteraTabelaPreco(long tpCod, long repEmpCod, long cliCod) { PedidoNovoController.AlteraTabelaPreco(tpCod, repEmpCod, cliCod); }
        public void carregaLotes(long prodCod, long repEmpCod, int index) { PedidoNovoController.CarregaLotes(prodCod, repEmpCod, index); }
        /// <summary>
        /// Tax calculation goes to Impostos rather than PedidoNovoController; index is passed
        /// through with the product, client and price.
        /// </summary>
        public void calculaImpostoItem(long prodCod, long cliCod, double precoVenda, long index) { Impostos.CalculaImpostoItem(prodCod, cliCod, precoVenda, index); }
        /// <summary>
        /// Validation returns a string rather than a bool, unlike the save and send calls below.
        /// </summary>
        public string validaPedido(string pedido) { return PedidoNovoController.ValidaPedido(JsonConvert.DeserializeObject<Pedido>(pedido)); }
        /// <summary>
        /// Validate, save and send each deserialize their own Pedido from the text they receive, so
        /// no object is shared between these calls.
        /// </summary>
        public bool salvaPedido(string pedido) { return PedidoNovoController.SalvaPedido(JsonConvert.DeserializeObject<Pedido>(pedido)); }
        public bool enviaPedido(string pedido) { return PedidoNovoController.EnviaPedido(JsonConvert.DeserializeObject<Pedido>(pedido)); }
        public bool deletaPedido(long pedCod) { return PedidoNovoController.DeletaPedido(pedCod); }
        /// <summary>
        /// Returns a Pedido object, while the methods above receive orders as JSON text.
        /// </summary>
        public Pedido getPedido(long pedCod) { return PedidoNovoController.GetPedido(pedCod); }
        public void alteraClientePedidoInteligente(long cliCod) { PedidoNovoController.AlteraClientePedidoInteligente(cliCod); }
        /// <summary>
        /// Uses the same Pedido JSON as saving, but returns a list of PedidoInteligente results.
        /// </summary>
        public List<PedidoInteligente> separaPedidoInteligente(string pedido) { return PedidoNovoController.SeparaPedidoInteligente(JsonConvert.DeserializeObject<Pedido>(pedido)); }
        public List<RepresentadaEmpresa_Estoque> estoquePedidoInteligente(string pedido) { return PedidoNovoController.EstoquePedidoInteligente(JsonConvert.DeserializeObject<Pedido>(pedido)); }
        public void carregaKits(long cliCod, long repEmpCod, long tpCod) { KitController.CarregaKits(cliCod, repEmpCod, tpCod); }
        public void carregaItensKits(long kitCod, long repEmpCod, long cliCod) { KitController.CarregaItensKits(kitCod, repEmpCod, cliCod); }
        #endregion

        #region [ PEDIDO CONSULTA ]
        public void carregaPaginaPedidoConsulta() { PedidoConsultaController.CarregaPagina(); }
        public void carregaPedidos(long pedCod, long cliCod, long repEmpCod, long tpCod, long pedStatusCod, DateTime dtInicial, DateTime dtFinal) { PedidoConsultaController.CarregaPedidos(pedCod, cliCod, repEmpCod, tpCod, pedStatusCod, dtInicial, dtFinal); }
        /// <summary>
        /// The array is deserialized as List&lt;object&gt;, so its elements reach the controller as
        /// untyped JSON values, not as Pedido objects.
        /// </summary>
        public void geraArquivoFaltas(string arrPedidos, int tipo) { PedidoConsultaController.GeraArquivoFaltas(JsonConvert.DeserializeObject<List<object>>(arrPedidos), tipo); }
        #endregion

        #region [ EDI ]
        public void carregaPaginaPedidoImportar() { PedidoImportarController.CarregaPagina(); }
        public bool salvaEDI(string edi) { return PedidoImportarController.SalvaEDI(JsonConvert.DeserializeObject<EDI>(edi)); }
        public string testaConexaoFTP(string edi) { return PedidoImportarController.TestaConexaoFTP(JsonConvert.DeserializeObject<EDI>(edi)); }
        public void alteraTabelaPrecoImportar(long tpCod, long cliCod) { PedidoImportarController.AlteraTabelaPreco(tpCod, cliCod); }
        /// <summary>
        /// Looks up the EDI through GetEDI and passes null as the second argument.
        /// </summary>
        public void importaPedidos() { PedidoImportarController.ImportaPedidos(PedidoImportarController.GetEDI(), null); }
        public void importaPedidosArquivo(string strImp) { PedidoImportarController.ImportaPedidosArquivo(strImp); }
        /// <summary>
        /// Also takes its EDI from GetEDI instead of receiving one from the page.
        /// </summary>
        public void geraRetornos() { PedidoImportarController.GeraRetornos(PedidoImportarController.GetEDI()); }
        public void carregaPaginaHistorico() { PedidoImportarController.CarregaPaginaHistorico(); }
        public void carregaArquivosHistorico(string nomeArquivoOriginal, long pedCodPDV, string pedCodEDI, long tipoArqCod, long status, DateTime dtInicial, DateTime dtFinal) { PedidoImportarController.CarregaArquivosHistorico(nomeArquivoOriginal, pedCodPDV, pedCodEDI, tipoArqCod, status, dtInicial, dtFinal); }
        public EDIArquivo getEDIArquivo(long ediArqCod) { return PedidoImportarController.GetEDIArquivo(ediArqCod); }
        /// <summary>
        /// Two steps: look up the EDIArquivo by code, then pass that result to SalvaArquivo.
        /// </summary>
        public void salvaArquivo(long ediArqCod) { PedidoImportarController.SalvaArquivo(PedidoImportarController.GetEDIArquivo(ediArqCod)); }
        #endregion

        #region [ DEVOLUÇÃO ]
        public void carregaPaginaDevolucaoNovo(long devPedCod) { DevolucaoNovoController.CarregaPagina(devPedCod); }
        public List<MotivoDevolucao> getMotivosDevolucao(long pedCod, long devPedCodPDV) { return DevolucaoNovoController.GetMotivosDevolucao(pedCod, devPedCodPDV); }
        public string validaDevolucao(string devolucao) { return DevolucaoNovoController.ValidaDevolucao(JsonConvert.DeserializeObject<DevolucaoPedido>(devolucao)); }
        public bool salvaDevolucao(string devolucao) { return DevolucaoNovoController.SalvaDevolucao(JsonConvert.DeserializeObject<DevolucaoPedido>(devolucao)); }
        public bool enviaDevolucao(string devolucao) { return DevolucaoNovoController.EnviaDevolucao(JsonConvert.DeserializeObject<DevolucaoPedido>(devolucao)); }
        /// <summary>
        /// The file path string goes through unchanged, together with the return's code.
        /// </summary>
        public bool enviaNotaFiscalDevolucao(string filePath, long devPedCodPDV) { return DevolucaoNovoController.EnviaNotaFiscalDevolucao(filePath, devPedCodPDV); }
        public void carregaPaginaDevolucaoConsulta() { DevolucaoConsultaController.CarregaPagina(); }
        public void carregaDevolucoes(long devPedCod, long pedCod, long cliCod, DateTime dtInicial, DateTime dtFinal) { DevolucaoConsultaController.CarregaDevolucoes(devPedCod, pedCod, cliCod, dtInicial, dtFinal); }
        public bool deletaDevolucao(long devPedCod) { return DevolucaoConsultaController.DeletaDevolucao(devPedCod); }
        #endregion

        #region [ RELATÓRIOS ]
        public void carregaPaginaRelatorioPedidos() { RelatorioController.CarregaPaginaPedidos(); }
        /// <summary>
        /// The date range and filter codes pass straight through to the report controller.
        /// </summary>
        public void carregaRelatorioPedidos(long tipoRelatorio, long cliCod, long repEmpCod, DateTime dtInicial, DateTime dtFinal) { RelatorioController.CarregaRelatorioPedidos(tipoRelatorio, cliCod, repEmpCod, dtInicial, dtFinal); }
        public void carregaPaginaRelatorioClientes() { RelatorioController.CarregaPaginaClientes(); }
        public void carregaPaginaRelatorioTitulos() { RelatorioController.CarregaPaginaTitulos(); }
        public void carregaRelatorioTitulos(long cliCod, long status, DateTime dtInicial, DateTime dtFinal) { RelatorioController.CarregaRelatorioTitulos(cliCod, status, dtInicial, dtFinal); }
        public void carregaPaginaRelatorioProdutos() { RelatorioController.CarregaPaginaProdutos(); }
        public void carregaRelatorioProdutos(string filtro, long indCod, long pgCod) { RelatorioController.CarregaRelatorioProdutos(filtro, indCod, pgCod); }
        public void carregaPaginaRelatorioDocumentos() { RelatorioController.CarregaPaginaDocumentos(); }
        public void carregaRelatorioDocumentos(long cliCod, long docCod, long status) { RelatorioController.CarregaRelatorioDocumentos(cliCod, docCod, status); }
        public void carregaRelatorioEntradas() { RelatorioController.CarregaRelatorioEntradas(); }
        #endregion

        #region [ NOTIFICAÇÕES / PAINEL / COTAÇÃO ]
        /// <summary>
        /// limit is handed to the controller as is.
        /// </summary>
        public List<Notificacao> getNotificacoes(int limit) { return NotificacaoController.GetNotificacoes(limit); }
        public bool salvaNotificacao(string notificacao) { return NotificacaoController.SalvaNotificacao(JsonConvert.DeserializeObject<Notificacao>(notificacao)); }
        public void carregaPaginaPainelClientes() { Representante_ClientesController.CarregaPagina(); }
        /// <summary>
        /// Passes frmPrincipalObj along with the page's parameter string.
        /// </summary>
        public void carregaModulo(string param) { CotacaoController.CarregaModulo(frmPrincipalObj, param); }
        #endregion
    }
}
