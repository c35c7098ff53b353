/*
 * Price table and payment condition models, each with a code, a name and a minimum value. The
 * price table adds a kind, a percentage, and flags for main, exclusive, all-products and resend
 * behaviour.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class TabelaPreco
    {
        public Int64 TPCod { get; set; }
        public string Nome { get; set; }
        public bool Principal { get; set; }
        public Int64 Tipo { get; set; }
        public decimal Percentual { get; set; }
        public bool Exclusiva { get; set; }
        public bool TodosProdutos { get; set; }
        public decimal ValorMinimo { get; set; }
        public bool PermiteReenvio { get; set; }
        public bool OrdemReenvioFixa { get; set; }
        public bool OrdemReenvioPreDefinida { get; set; }
    }

    public class CondicaoPagamento
    {
        public Int64 CPCod { get; set; }
        public string Nome { get; set; }
        public decimal ValorMinimo { get; set; }

    }
}
