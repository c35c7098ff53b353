/*
 * Order models: Pedido holds one order's header, parties, totals, billing links and its lists of
 * items, kit items, invoices and resend steps. PedidoInteligente extends it with error and pending
 * messages and a list of payment terms. Pedido_Produto is one ordered line with its price and tax
 * breakdown and its invoiced quantity. NotaFiscal is an invoice tied to an order through
 * PedCodPDV, and PedidoStatus is a code and name pair.
 */
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    public class Pedido
    {
        public Int64 PedCod { get; set; }
        /// <summary>
        /// Invoices match an order on this value (NotaFiscal.PedCodPDV), and the order list in
        /// PedidoConsultaController filters and de-duplicates on it rather than on PedCod.
        /// </summary>
        public Int64 PedCodPDV { get; set; }
        public string PedCodEDI { get; set; }
        public DateTime Data { get; set; }
        public Int64 PedStatusCod { get; set; }
        public string PedStatusNome { get; set; }
        public Int64 CliCod { get; set; }
        public Int64 UsuCod { get; set; }
        public string UsuNome { get; set; }
        public string CliNome { get; set; }
        public string CliCNPJ { get; set; }
        /// <summary>
        /// Filled from CliCNPJ through Functions.FormataCNPJ when orders are listed; CliCNPJ keeps
        /// the raw value.
        /// </summary>
        public string CliCNPJFormatado { get; set; }
        public Int64 RepEmpCod { get; set; }
        public string RepEmpNome { get; set; }
        public string RepEmpCNPJ { get; set; }
        public Int64 TPCod { get; set; }
        public string TPNome { get; set; }
        public Int64 CPCod { get; set; }
        public string CPNome { get; set; }
        public string Observacoes { get; set; }
        public decimal MediaDescontos { get; set; }
        public decimal PedValorTotalMercadoria { get; set; }
        public decimal PedValorTotalST { get; set; }
        public decimal PedValorTotalIPI { get; set; }
        public decimal PedValorTotalVendaItens { get; set; }
        public decimal PedValorTotal { get; set; }
        public decimal PedValorTotalFaturadoItens { get; set; }
        public decimal PedValorTotalFaturado { get; set; }
        public string CobTipo { get; set; }
        public string CobURLCobranca { get; set; }
        public string CobURLBoletoPDF { get; set; }
        public string CobQRCodePixBase64 { get; set; }
        public string CobQRCodePixPayload { get; set; }
        /// <summary>
        /// A bool with the same name as the PedidoInteligente subclass; the property and the class
        /// are separate members.
        /// </summary>
        public bool PedidoInteligente { get; set; }
        public List<Pedido_Produto> Itens { get; set; }
        public List<Kit_Produto> ItensKit { get; set; }
        public List<NotaFiscal> NotasFiscais { get; set; }
        public List<OrdemReenvio> OrdemReenvio { get; set; }
    }

    /// <summary>
    /// Inherits every Pedido member, so it can be passed wherever a Pedido is expected.
    /// </summary>
    public class PedidoInteligente : Pedido
    {
        public string MsgErroPedido { get; set; }
        public string MsgPendenciaPedido { get; set; }
        public List<CondicaoPagamento> PrazosTabela { get; set; }
    }

    /// <summary>
    /// Quantities are whole units (Int64), while every price, percentage and tax figure is decimal.
    /// </summary>
    public class Pedido_Produto
    {

        public Produto Produto { get; set; }
        public Int64 QuantidadePedida { get; set; }
        public decimal ValorUnitarioBruto { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorUnitario { get; set; }

        public decimal PercentualST { get; set; }
        public decimal ValorST { get; set; }
        public decimal PercentualIPI { get; set; }
        public decimal ValorIPI { get; set; }

        public decimal ValorUnitarioTotal { get; set; }
        public decimal ValorTotalMercadoria { get; set; }
        public decimal ValorTotalVenda { get; set; }
        public Int64 TPCod { get; set; }

        public Int64 KitCod { get; set; }
        public string KitNome { get; set; }
        public Int64 MNACod { get; set; }
        public string MNANome { get; set; }

        /// <summary>
        /// The shortage report subtracts this from QuantidadePedida and treats a missing value as
        /// zero.
        /// </summary>
        public Int64 QuantidadeFaturada { get; set; }
        public decimal ValorTotalFaturado { get; set; }
    }

    public class NotaFiscal
    {
        public Int64 NFCod { get; set; }
        public Int64 PedCodPDV { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
        public DateTime DataFaturamento { get; set; }
        public string ChaveAcesso { get; set; }
        public decimal ValorST { get; set; }
        public decimal ValorICMS { get; set; }
        public decimal ValorTotal { get; set; }
        public string XML { get; set; }
    }

    public class PedidoStatus
    {
        public Int64 PedStatusCod { get; set; }
        public string Nome { get; set; }
    }
}
