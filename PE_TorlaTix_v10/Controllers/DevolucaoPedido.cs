/*
 * Data shapes for a return request on an order: the request itself with its reason, value, numeric
 * status and two approval stages, first the request and then the invoice, each with approver code,
 * date and remark; the returned items with unit price, quantity and total; the reason list with a
 * day count; and a titled template file with a type code. No values are computed here.
 */
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    public class DevolucaoPedido
    {
        public long DevPedCod { get; set; }
        public long DevPedCodPDV { get; set; }
        public Pedido Pedido { get; set; }
        public DateTime Data { get; set; }
        public MotivoDevolucao MotivoDevolucao { get; set; }
        public decimal Valor { get; set; }

        /// <summary>
        /// 0 - Aguardando aprovação da solicitação
        /// 1 - Solicitação Aprovada - Aguardando envio da NF
        /// 2 - NF aprovada - Devolução Aprovada
        /// 8 - Recusada Solicitação - Exibe Motivo
        /// 9 - NF Recusada - Exibe Motivo - Aguarda um novo envio da NF
        /// </summary>
        public long Status { get; set; }
        public string StatusNome { get; set; }

        /// <summary>
        /// These flags sit beside Status and are not derived from it; nothing in this class keeps
        /// the two in step.
        /// </summary>
        public bool SolicitacaoAprovada { get; set; }
        public long UsuCodAprovaSolicitacao { get; set; }
        public DateTime DataAprovaSolicitacao { get; set; }
        public string MotivoAprovaSolicitacao { get; set; }

        public bool NotaFiscalAprovada { get; set; }        
        public long UsuCodAprovaNotaFiscal { get; set; }
        public DateTime DataAprovaNotaFiscal { get; set; }
        public string MotivoAprovaNotaFiscal { get; set; }

        public List<DevolucaoPedido_Produto> Itens { get; set; }
    }

    public class DevolucaoPedido_Produto
    {
        public Produto Produto { get; set; }
        public decimal ValorUn { get; set; }
        public long Quantidade { get; set; }
        /// <summary>
        /// Stored as given; it is not computed from ValorUn and Quantidade here.
        /// </summary>
        public decimal ValorTotal { get; set; }
    }

    public class MotivoDevolucao
    {
        public long MDevCod { get; set; }
        public string Nome { get; set; }
        public long DiasSolicitacao { get; set; }
    }

    public class ArquivoDevolucaoModelo
    {
        public string Titulo { get; set; }
        public string Arquivo { get; set; }
        public long Tipo { get; set; }
    }
}
