/*
 * Product and pricing models: Produto is the catalog record with stock, tax rates and flags.
 * ProdutoTag, Produto_Lote and Entrada attach a tag, a batch with an expiry date, and an arrival
 * date. TabelaPreco_Produto is a product's price in one table, with quantity rules and tiered
 * prices (Escalonado). Kit and Kit_Produto describe kits and their priced members, and
 * OrdemReenvio is one resend step for a represented company.
 */
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    public class Produto
    {
        public Int64 ProdCod { get; set; }
        public string Nome { get; set; }
        public string CodigoReferencia { get; set; }
        public string EAN { get; set; }
        public Int64 IndCod { get; set; }
        public string IndNome { get; set; }
        public Int64 PGCod { get; set; }
        public string PGNome { get; set; }
        public Int64 Estoque { get; set; }
        public string Imagens { get; set; }
        public bool FarmaciaPopular { get; set; }
        public bool Psicotropico { get; set; }
        public decimal PercentualST { get; set; }
        public decimal PercentualIPI { get; set; }
        public decimal PMC { get; set; }
        public string PrincipioAtivo { get; set; }
        public string Observacoes { get; set; }
        public Int64 CaixaFechada { get; set; }
        public Int64 PR_MobileQtdEstoqueRisco { get; set; }
        public Int64 PR_MobileQtdEstoqueIndisponivel { get; set; }
        public string ProdutoReferencia { get; set; }
        public string Volume { get; set; }
        public bool AviseMe { get; set; }
        public decimal PercentualRepasse { get; set; }
        /// <summary>
        /// Refers to ProdutoTag.ProdTagCod; the tag's TipoCor and Ordem are kept on the tag, not on
        /// the product.
        /// </summary>
        public Int64 ProdTagCod { get; set; }
    }

    public class ProdutoTag
    {
        public Int64 ProdTagCod { get; set; }
        public string Nome { get; set; }
        public Int64 TipoCor { get; set; }
        public Int64 Ordem { get; set; }
    }

    public class Produto_Lote
    {
        public Int64 ProdCod { get; set; }
        public Int64 RepEmpCod { get; set; }
        public string Lote { get; set; }
        public Int64 Quantidade { get; set; }
        public DateTime DataValidade { get; set; }
    }

    public class Entrada
    {
        public Produto Produto { get; set; }
        public DateTime DataEntrada { get; set; }
        public bool AviseMe { get; set; }
    }

    /// <summary>
    /// Holds the whole RepresentadaEmpresa object, not just its code, together with the step's
    /// position, discount settings and payment condition.
    /// </summary>
    public class OrdemReenvio
    {
        public Int64 Ordem { get; set; }
        public RepresentadaEmpresa RepresentadaEmpresa { get; set; }
        public string CodigoApontador { get; set; }
        public Int64 TipoDesconto { get; set; }
        public decimal DescontoAdicional { get; set; }
        public Boolean OrdemFixa { get; set; }
        public Int64 CPCod { get; set; }
    }

    /// <summary>
    /// PrecoVenda, PrecoVendaInicial, PercentualDesconto and PrecoVendaFinal are independent fields
    /// that nothing here derives from one another, so whatever fills them must keep them
    /// consistent.
    /// </summary>
    public class TabelaPreco_Produto
    {
        public Produto Produto { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PrecoVendaInicial { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal PrecoVendaFinal { get; set; }
        public List<Escalonado> Escalonado { get; set; }
        public Int64 TPCodMelhorPreco { get; set; }

        public Int64 Multiplo { get; set; }
        public Boolean Obrigatorio { get; set; }
        public Int64 QtdMinima { get; set; }
        public Int64 QtdMaxima { get; set; }

        public decimal ValorST { get; set; }
        public Int64 KitCod { get; set; }
        public string KitNome { get; set; }

        /// <summary>
        /// A plain int, unlike the Int64 quantities elsewhere in this class.
        /// </summary>
        public int QtdAdicionada { get; set; }

        public bool STCalculada { get; set; }
        public Int64 TPCod { get; set; }
        public string TPNome { get; set; }
    }

    /// <summary>
    /// One price tier: QtdMinima is an int threshold paired with its price and percentage.
    /// </summary>
    public class Escalonado
    {
        public int QtdMinima { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal Percentual { get; set; }
    }

    public class Kit
    {
        public Int64 KitCod { get; set; }
        public string Nome { get; set; }
        public Int64 Tipo { get; set; }
    }

    /// <summary>
    /// KitCod ties the member to a Kit, and Pedido.ItensKit holds a list of these.
    /// </summary>
    public class Kit_Produto
    {
        public Int64 KitCod { get; set; }
        public Produto Produto { get; set; }
        public Int64 Quantidade { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal PrecoVendaFinal { get; set; }
        public decimal ValorST { get; set; }
    }
}
