/*
 * Plain data holders for a client record and for a link between a user and a client, joined
 * through the shared CliCod value.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class Cliente
    {
        public Int64 CliCod { get; set; }
        public string RazaoSocial { get; set; }
        public string NomeFantasia { get; set; }
        public string CNPJ { get; set; }
        public string Endereco { get; set; }
        public string Telefone { get; set; }
        public decimal LimiteCredito { get; set; }
        /// <summary>
        /// Kept next to LimiteCredito as a separate figure; nothing here derives one from the
        /// other.
        /// </summary>
        public decimal CreditoDisponivel { get; set; }
        public bool DisponivelPedidoEletronico { get; set; }
        public string Token { get; set; }
    }

    public class Usuario_Cliente
    {
        public Int64 UsuCod { get; set; }
        public Int64 CliCod { get; set; }
        public string UsuNome { get; set; }
    }
}
