/*
 * Plain data classes with public auto-properties and no behaviour, describing an EDI setup, the
 * files it exchanges and the orders, invoices, sell-out sales and price tables those files carry.
 * EDIArquivo is the root object: it points to its EDI settings and holds lists of Pedido,
 * NotaFiscal, PedidoSellOut, inconsistencies, read errors and price tables. A Pedido owns its
 * PedidoItem entries, and each item owns per-distributor product codes. TabelaPreco nests
 * representadas with their stock, priced products, per-state prices and payment terms. No member
 * here validates, links or initialises anything, so every list property is null until it is
 * assigned.
 */
using System;
using System.Collections.Generic;


namespace EDICore
{
    #region Classe EDI
    /// <summary>
    /// Settings holder with no constructor logic; TipoTransmissao and TipoLeituraArquivo are bare
    /// ints, so no enum or range check limits their values in this class.
    /// </summary>
    public class EDI
    {
        public long EDICod { get; set; }
        public string Nome { get; set; }
        public long EDILayoutCod { get; set; }
        public int TipoTransmissao { get; set; }
        public string CaminhoTransmissao { get; set; }
        public string CaminhoTransmissaoRetorno { get; set; }
        public string EnderecoPastaRetorno { get; set; }
        public string EnderecoPastaDicionario { get; set; }
        public string EnderecoPastaEstoque { get; set; }
        public string EnderecoPastaTabelaPreco { get; set; }
        public string EnderecoPastaVendas { get; set; }
        public string UsuarioFTP { get; set; }
        public string SenhaFTP { get; set; }
        public int PortaFTP { get; set; }
        public string PastaEnvioFTP { get; set; }
        public string PastaRetornoFTP { get; set; }
        public string TokenWebService { get; set; }
        public string InicialArquivoPedido { get; set; }
        public bool PriorizarPrecoImportado { get; set; }
        public bool SellOut { get; set; }
        public bool RetornoPorPedido { get; set; }
        public int TipoLeituraArquivo { get; set; }
        public string WSF_ParametroCNPJ { get; set; }
        /// <summary>
        /// These codes are longs, while Pedido.PedCodEDI is a string, so matching one against the
        /// other needs a conversion.
        /// </summary>
        public List<long> WSF_PedCodEDI { get; set; }
        public string UsuarioWS { get; set; }
        public string SenhaWS { get; set; }

    }
    #endregion

    #region Classe NotaFiscal
    /// <summary>
    /// Inherits every Pedido member, including Itens and ValorTotal, and only adds invoice
    /// identifiers; being a Pedido, an instance can also be stored in a List&lt;Pedido&gt;.
    /// </summary>
    public class NotaFiscal : Pedido
    {
        public long NFCod { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
    }
    #endregion

    #region Classe PedidoSellOut
    /// <summary>
    /// Also a Pedido subclass: its numeric CliCod and CPCod sit beside the inherited string
    /// CliCodBI and CPCodBI, and nothing here keeps the two sets consistent.
    /// </summary>
    public class PedidoSellOut : Pedido
    {
        public long TPCod { get; set; }
        public string TPNome { get; set; }
        public long CPCod { get; set; }
        public long EDIEnvCod { get; set; }
        public long CliCod { get; set; }
        public long RepEmpCod { get; set; }
        public string RepEmpNome { get; set; }
        /// <summary>
        /// This date is a DateTime and reads as DateTime.MinValue when unset, whereas the inherited
        /// DataPedido is plain text.
        /// </summary>
        public DateTime Data { get; set; }
    }
    #endregion

    #region Classe Pedido
    public class Pedido
    {
        public long PedCod { get; set; }
        public string CliCodBI { get; set; }
        public string CliCNPJ { get; set; }
        public string CliRazaoSocial { get; set; }
        public string CliNomeFantasia { get; set; }
        public string CliCEP { get; set; }
        public string CliLogradouro { get; set; }
        public string CliNumero { get; set; }
        public string CliBairro { get; set; }
        public string CliCidade { get; set; }
        public string CliUF { get; set; }
        public string CliEmail { get; set; }
        public string DistCNPJ { get; set; }
        public string DistCNPJ2 { get; set; }
        public string DistNome { get; set; }
        public string CPCodBI { get; set; }
        public string CPCodBI2 { get; set; }
        public string CPNome { get; set; }
        public string EmpNome { get; set; }
        public string EmpCNPJ { get; set; }
        public long PedStatusCod { get; set; }
        public string PedStatusNome { get; set; }
        public string OpLogistCodBI { get; set; }
        public string PedCodCliente { get; set; }
        public string PedCodEDI { get; set; }
        public string PedCodIndustria { get; set; }
        public long PedCodFornecedor { get; set; }
        public string PedObservacoes { get; set; }
        public string PedObservacoesNF { get; set; }
        public string PedObservacoesCredito { get; set; }
        public string ChaveNFe { get; set; }
        /// <summary>
        /// Kept as a string; this class neither parses it nor enforces a format.
        /// </summary>
        public string DataPedido { get; set; }
        /// <summary>
        /// Stored, not computed: nothing keeps it equal to the sum of the item totals, so changing
        /// Itens does not update it.
        /// </summary>
        public decimal ValorTotal { get; set; }
        public bool Espelho { get; set; }
        public long MNACod { get; set; }
        public string MNATitulo { get; set; }
        public string TipoPedCodBI { get; set; }
        /// <summary>
        /// Null until assigned, so code reading an unfilled order must allow for a missing list
        /// rather than an empty one.
        /// </summary>
        public List<PedidoItem> Itens { get; set; }
        public List<string> DistribuidoresReenvio { get; set; }
    }
    #endregion

    #region Classe PedidoItem
    public class PedidoItem
    {
        public string ProdEAN { get; set; }
        public string ProdCodBI { get; set; }
        public string ConteudoRetorno2 { get; set; }
        public string ConteudoRetorno3 { get; set; }
        public string ProdCodBI_Retorno { get; set; }
        /// <summary>
        /// Quantidade and QuantidadeFaturada are independent ints; nothing caps the invoiced amount
        /// at the ordered one or rejects negative values.
        /// </summary>
        public int Quantidade { get; set; }
        public int QuantidadeFaturada { get; set; }
        public decimal Desconto { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal PrecoFabrica { get; set; }
        public decimal PrecoLiquido { get; set; }
        public decimal PrecoFinalUn { get; set; }
        /// <summary>
        /// Also stored rather than derived: setting Quantidade to 3 and PrecoFinalUn to 10.00
        /// leaves this at 0 until it is assigned 30.00.
        /// </summary>
        public decimal ValorTotal { get; set; }
        public long PICodEDI { get; set; }
        public string MNACodRet { get; set; }
        public bool NaoCadastrado { get; set; }
        public bool ForaTabelaPreco { get; set; }
        public long MNACod { get; set; }
        public string MNANome { get; set; }
        public string LoteMedicamento { get; set; }
        /// <summary>
        /// One entry per distributor; each carries its own ProdCodBI_Retorno, separate from the
        /// item-level field of the same name.
        /// </summary>
        public List<PedidoItemDistribuidoraProduto> ItensProdutoDistribuidora { get; set; }
    }
    #endregion

    #region Classe PedidoItemDistribuidoraProduto
    public class PedidoItemDistribuidoraProduto
    {
        public string DistCodBI { get; set; }
        public string DistCNPJ { get; set; }
        public string ProdCodBI_Retorno { get; set; }
    }
    #endregion

    #region Classe EDIArquivo
    public class EDIArquivo
    {
        public long EDIArqCod { get; set; }
        /// <summary>
        /// Holds the full EDI settings object, so a file carries its configuration with it instead
        /// of only the EDILayoutCod or EDICod key.
        /// </summary>
        public EDI EDI { get; set; }
        public long TipoArqCod { get; set; }
        public int Status { get; set; }
        public long StatusArqCodOrigem { get; set; }
        public long EDIArqCodOrigem { get; set; }
        public string NomeArquivo { get; set; }
        public string NomeArquivoOriginal { get; set; }
        public string CaminhoArquivo { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue when not set.
        /// </summary>
        public DateTime Data { get; set; }
        public List<Pedido> Pedidos { get; set; }
        public List<NotaFiscal> NotaFiscals { get; set; }
        public List<EDIArquivo_RetornoInconsistencias> Inconsistencias { get; set; }
        public List<string> ErrosLeitura { get; set; }
        /// <summary>
        /// A single table sits beside the TabelasAtivas list; the two are not linked, so one can be
        /// filled while the other stays null.
        /// </summary>
        public TabelaPreco TabelaPreco { get; set; }
        public List<TabelaPreco> TabelasAtivas { get; set; }
        public List<PedidoSellOut> Vendas { get; set; }
    }
    #endregion

    #region Classe EDIArquivo_RetornoInconsistencias
    /// <summary>
    /// Linked to an order only by the PedCod value, not by a reference, so the matching Pedido has
    /// to be found by that key.
    /// </summary>
    public class EDIArquivo_RetornoInconsistencias
    {
        public long PedCod { get; set; }
        public int TipoInconsistencia { get; set; }
        public string ConteudoRetorno { get; set; }
        public int Quantidade { get; set; }
    }
    #endregion

    #region Classe TabelaPreco
    public class TabelaPreco
    {
        public long EDIEnvCod { get; set; }
        public long RepEmpCod { get; set; }
        public long TPCod { get; set; }
        public int Tipo { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// No check ensures DataInicial is on or before DataFinal.
        /// </summary>
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public decimal ValorMinimo { get; set; }
        public List<RepresentadaEmpresa> Representadas { get; set; }
        public List<TabelaPreco_Produto> Produtos { get; set; }
        public List<Produto_Estado> Produtos_Estados { get; set; }
        public List<CondicaoPagamento> Prazos { get; set; }
    }
    #endregion

    #region Classe Produto_Estado
    /// <summary>
    /// Refers to product and state by the ProdCod and EstCod values, while TabelaPreco_Produto
    /// holds Produto and Estado objects, so the two price forms are joined by key.
    /// </summary>
    public class Produto_Estado
    {
        public long ProdCod { get; set; }
        public long EstCod { get; set; }
        public string EstNome { get; set; }
        public decimal Preco { get; set; }
        public decimal PMC { get; set; }
    }
    #endregion

    #region Classe CondicaoPagamento
    public class CondicaoPagamento
    {
        public long CPCod { get; set; }
        public string Nome { get; set; }
        public int PrazoMedio { get; set; }
    }
    #endregion

    #region Classe RepresentadaEmpresa
    public class RepresentadaEmpresa
    {
        public long RepEmpCod { get; set; }
        public string Nome { get; set; }
        public string CNPJ { get; set; }
        public string UF { get; set; }
        public List<Produto> Estoque { get; set; }
    }
    #endregion

    #region Classe TabelaPreco_Produto
    public class TabelaPreco_Produto
    {
        /// <summary>
        /// Holds the Produto itself, so a product shared by several tables can be the same object
        /// in each.
        /// </summary>
        public Produto Produto { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal ValorST { get; set; }
        public int QtdMinimaObrigatoria { get; set; }
        public int QtdMaxima { get; set; }
        public int Multiplo { get; set; }
        public bool ProdutoObrigatorio { get; set; }
        public Estado Estado { get; set; }
    }
    #endregion

    #region Classe Produto
    public class Produto
    {
        public long ProdCod { get; set; }
        public string EAN { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Here Estoque is a numeric quantity, unlike RepresentadaEmpresa.Estoque, which is a list
        /// of Produto.
        /// </summary>
        public long Estoque { get; set; }
        public int DemandaMes { get; set; }
        public int DemandaMes1 { get; set; }
    }
    #endregion

    #region Classe Estado
    public class Estado
    {
        public long EstCod { get; set; }
        public string Nome { get; set; }
    }
    #endregion

}
