/*
 * Holds one settings record: client and company codes with their tokens and logins, the last sync
 * time, stock rules, menu colours and logo, contact data and URLs, version data, the current user
 * and many feature switches. It has no logic of its own; other code reads it, as KitController
 * does when it picks per-company stock through EstoquePorRepresentada and picks an ST calculation
 * for ERPLayoutCod 7 or 9.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class Configuracao
    {
        public long CliCod { get; set; }
        public string CliRazaoSocial { get; set; }
        public string Token { get; set; }

        public long EmpCod { get; set; }
        public string TokenEmpresa { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        public string LoginInicial { get; set; }
        public string SenhaInicial { get; set; }
        public DateTime UltimaSincronizacao { get; set; }
        public bool ControlaEstoque { get; set; }
        /// <summary>
        /// When true, KitController takes kit item stock from the company's own stock row, using 0
        /// where no row exists, instead of the product's stock.
        /// </summary>
        public bool EstoquePorRepresentada { get; set; }
        public bool PermiteVendaSemEstoque { get; set; }
        public string CorFundoMenu { get; set; }
        public string CorTextoMenu { get; set; }
        public string CorFundoMenuTopo { get; set; }
        public string CorTextoTopo { get; set; }
        public string Logotipo { get; set; }
        public string PE_TelDDD { get; set; }
        public string PE_TelNumero { get; set; }
        public string LinkChat { get; set; }
        public long UltimaVersao { get; set; }
        public string NomeArquivoSetup { get; set; }
        public bool AcessoRep { get; set; }
        public long UsuCod { get; set; }
        public string UsuNome { get; set; }

        public string URLSistema { get; set; }
        public string URLWebService { get; set; }
        public bool UnificaTabelas { get; set; }
        public long QtdEstoqueRisco { get; set; }
        public bool ExibirLotes { get; set; }
        public bool ExibirNivelServico { get; set; }
        public bool ExibirEntradas { get; set; }
        public bool PrecoFabricaEstado { get; set; }
        public bool ExibeQtdEstoque { get; set; }
        public long ExibeMaxQtdEstoque { get; set; }

        /// <summary>
        /// 1: Margis
        /// 2: Elumini
        /// 3: Consinco
        /// 4: Antiga
        /// 5: Robustus
        /// 6: Interato
        /// 7: Gewinfoods
        /// 8: Safran
        /// 9: Sankhya
        /// 10: Datacom
        /// 11: Alterdata
        /// 12: DBA
        /// </summary>
        public long ERPLayoutCod { get; set; }
        public bool ListaTodosProdutosPedido { get; set; }
        public bool HabilitaSugestaoCaixa { get; set; }
        public bool PedidoMinimoImposto { get; set; }
        public bool PESincronizaIniciaPedido { get; set; }
        public long PEMinutosMaximoSincronismo { get; set; }
        public bool PEObrigaAtualizaUltimaVersao { get; set; }
        public bool CPFiltraPrazosValorMinimo { get; set; }
        public bool PEExibePrincipioAtivo { get; set; }

        public long PETPCodPadrao { get; set; }
        public long EmpTipoCod { get; set; }
        public bool PEExibeCaixaFechada { get; set; }
        public bool HabilitaCotacao { get; set; }
        public string UsuToken { get; set; }
        public bool HabilitaDevolucao { get; set; }
    }
}
