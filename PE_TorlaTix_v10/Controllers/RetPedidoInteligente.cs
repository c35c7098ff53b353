using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    /// <summary>
    /// Result of a smart order: tables, products, and item rows as positional object lists whose
    /// order is listed below.
    /// </summary>
    public class RetPedidoInteligente
    {
        public List<TabelaPreco> Tabelas { get; set; }
        public List<Produto> Produtos { get; set; }

        /// <summary>
        /// [0] ProdCod
        /// [1] TabelaCod
        /// [2] PrecoVenda
        /// [3] Percentual
        /// [4] ValorST
        /// [5] PercentualST
        /// [6] PercentualIPI
        /// [7] Fidelidade
        /// [8] Repasse
        /// [9] Bonificacao
        /// [10] TodosProdPedido
        /// [11] TbPMM
        /// [12] TbSistema
        /// [13] TbFidelidade
        /// [14] TbEspPreco
        /// [15] DataValidade
        /// [16] Lote
        /// [17] Complementos
        /// [18] TPDestaque
        /// [19] TPDestaqueMedio
        /// [20] Quantidade
        /// </summary>
        public List<List<object>> Itens { get; set; }
    }
}
