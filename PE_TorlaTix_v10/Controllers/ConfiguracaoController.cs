/*
 * Moves the local Configuracao settings row between the database and the embedded browser page,
 * and talks to the remote ImportaDados.aspx service. GetConfiguracao reads and normalises the row,
 * and CarregaPagina hands it to the page as JSON. SalvaConfiguracao writes the credential fields
 * back. GetEmpCod works out the company from the install folder name, can repoint the shared
 * service URLs in Functions, and stores the code in the static empCod. EnviaEmailToken sends that
 * code, so it only carries a nonzero value after GetEmpCod has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using System.Configuration;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;

namespace PE_TorlaTix_v10.Controllers
{
    public class ConfiguracaoController
    {
        /// <summary>
        /// Source name passed to Functions.SaveException so logged errors can be traced to this
        /// class.
        /// </summary>
        private static string strArquivo = "ConfiguracaoController";
        /// <summary>
        /// Shared company code, written only by GetEmpCod when the service returns a positive value
        /// and read by EnviaEmailToken; it stays 0 until then.
        /// </summary>
        public static long empCod = 0;

        /// <summary>
        /// Loads the settings and passes them as one JSON string argument to the page's
        /// fnCarregaConfiguracao function; any failure is only logged.
        /// </summary>
        public static void CarregaPagina()
        {
            string nomeMetodo = "CarregaPagina";
            try
            {
                Configuracao configuracao = ConfiguracaoController.GetConfiguracao();
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaConfiguracao", JsonConvert.SerializeObject(configuracao));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, nomeMetodo, ex.Message);
            }
        }

        /// <summary>
        /// Builds the UPDATE text by placeholder replacement and returns the result of
        /// Functions.InsertCommand, or false after logging an exception.
        /// </summary>
        public static bool SalvaConfiguracao(Configuracao configuracao)
        {
            string nomeMetodo = "SalvaConfiguracao";
            try
            {
                //Insere comando para salvar informações da configuração
                string strComandoSQL = @"UPDATE Configuracao SET Token = '@Token', Login = '@Login', Senha = '@Senha', LoginInicial = '@LoginInicial', SenhaInicial = '@SenhaInicial'";
                // Single quotes are stripped because each value is placed inside a quoted SQL
                // literal in the command text.
                strComandoSQL = strComandoSQL.Replace("@Token", configuracao.Token.Replace("'", ""));
                strComandoSQL = strComandoSQL.Replace("@LoginInicial", configuracao.LoginInicial.Replace("'", ""));
                strComandoSQL = strComandoSQL.Replace("@SenhaInicial", configuracao.SenhaInicial.Replace("'", ""));
                // @Login must be replaced after @LoginInicial, because "@Login" is a prefix of
                // "@LoginInicial" and replacing it first would corrupt that placeholder; @Senha
                // and @SenhaInicial follow the same order.
                strComandoSQL = strComandoSQL.Replace("@Login", configuracao.Login.Replace("'", ""));
                if (configuracao.Senha.Equals("#VAZIO#") || string.IsNullOrEmpty(configuracao.Senha))
                {
                    // Replacing the quoted placeholder with the bare column name yields "Senha =
                    // Senha", so the stored password is kept when the page sends "#VAZIO#" or
                    // nothing.
                    strComandoSQL = strComandoSQL.Replace("'@Senha'", "Senha");
                }
                else
                {
                    // The password is stored as an MD5 hash of its own MD5 hash, and the hex
                    // output needs no quote stripping.
                    strComandoSQL = strComandoSQL.Replace("@Senha", Functions.MD5Hash(Functions.MD5Hash(configuracao.Senha)));
                }
                return Functions.InsertCommand(strComandoSQL, strArquivo, nomeMetodo, 0);
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, nomeMetodo, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Always returns an object: an empty one when no row exists, or a partly filled one if an
        /// exception interrupts the mapping.
        /// </summary>
        public static Configuracao GetConfiguracao()
        {
            string nomeMetodo = "GetConfiguracao";
            Configuracao cfg = new Configuracao();
            try
            {
                // The indexes used below follow this column order exactly, so a column added or
                // moved here must be matched in the mapping. IFNULL defaults let the casts below
                // succeed on NULL columns.
                List<object> listResult = Functions.GetArrObject(@"SELECT 
                IFNULL(CFG.CliCod, 0), IFNULL(Token, ''), IFNULL(TokenEmpresa, ''), IFNULL(Login, ''), IFNULL(Senha, ''), IFNULL(LoginInicial, ''), IFNULL(SenhaInicial, ''), UltimaSincronizacao, IFNULL(CLI.RazaoSocial, ''),
                IFNULL(ControlaEstoque, 0), IFNULL(EstoquePorRepresentada, 0), IFNULL(PermiteVendaSemEstoque, 0), IFNULL(CorFundoMenu, ''), IFNULL(CorTextoMenu, ''), IFNULL(CorFundoMenuTopo, ''), IFNULL(CorTextoTopo, ''),
                IFNULL(Logotipo, ''), IFNULL(UltimaVersao, 0), IFNULL(NomeArquivoSetup, ''), IFNULL(EmpCod, 0), IFNULL(PE_TelDDD, ''), IFNULL(PE_TelNumero, ''), IFNULL(LinkChat, ''), IFNULL(CFG.AcessoRep, 0),
                IFNULL(CFG.UsuCod, 0), IFNULL(CFG.UsuNome, ''), IFNULL(URLSistema, ''), IFNULL(URLWebService, ''), IFNULL(UnificaTabelas, 0), IFNULL(QtdEstoqueRisco, 0), IFNULL(ExibirLotes, 0),
                IFNULL(ExibirNivelServico, 0), IFNULL(ExibirEntradas, 0), IFNULL(PrecoFabricaEstado, 0), IFNULL(ExibeQtdEstoque, 0), IFNULL(ExibeMaxQtdEstoque, 0), IFNULL(ERPLayoutCod, 0),
                IFNULL(ListaTodosProdutosPedido, 0), IFNULL(HabilitaSugestaoCaixa, 0), IFNULL(PedidoMinimoImposto, 0), IFNULL(PESincronizaIniciaPedido, 0), IFNULL(PEMinutosMaximoSincronismo, 0), 
                IFNULL(PEObrigaAtualizaUltimaVersao, 0), IFNULL(CPFiltraPrazosValorMinimo, 0), IFNULL(PEExibePrincipioAtivo, 0), IFNULL(PETPCodPadrao, 0), IFNULL(CFG.EmpTipoCod, 0), IFNULL(PEExibeCaixaFechada, 0),
                IFNULL(HabilitaCotacao, 0), IFNULL(UsuToken, ''), IFNULL(PEHabilitaDevolucao, 0)
                FROM Configuracao CFG LEFT JOIN Cliente CLI ON CFG.CliCod = CLI.CliCod");

                //Se nenhum registro é retornado, somente retorna um objeto sem informação preenchida
                if (listResult.Count == 0)
                {
                    // No Configuracao row exists, so every property keeps its default.
                    return cfg;
                }
                // Integer columns arrive as long and text columns as string, so the direct casts
                // rely on those types.
                cfg.CliCod = (long)listResult[0];
                cfg.Token = (string)listResult[1];
                cfg.TokenEmpresa = (string)listResult[2];
                cfg.Login = (string)listResult[3];
                cfg.Senha = (string)listResult[4];
                cfg.LoginInicial = (string)listResult[5];
                cfg.SenhaInicial = (string)listResult[6];
                // UltimaSincronizacao has no IFNULL, so a NULL arrives as null; the string cast
                // then yields null and the date is left unset.
                if (!string.IsNullOrEmpty((string)listResult[7]))
                    cfg.UltimaSincronizacao = Functions.DateTimeTryParse(listResult[7].ToString());
                cfg.CliRazaoSocial = (string)listResult[8];
                // Flag columns become true only when the value is exactly 1, so 2 or -1 gives
                // false.
                cfg.ControlaEstoque = (long)listResult[9] == 1;
                cfg.EstoquePorRepresentada = (long)listResult[10] == 1;
                cfg.PermiteVendaSemEstoque = (long)listResult[11] == 1;
                cfg.CorFundoMenu = (string)listResult[12];
                cfg.CorTextoMenu = (string)listResult[13];
                cfg.CorFundoMenuTopo = (string)listResult[14];
                cfg.CorTextoTopo = (string)listResult[15];
                cfg.Logotipo = (string)listResult[16];
                cfg.UltimaVersao = (long)listResult[17];
                cfg.NomeArquivoSetup = (string)listResult[18];
                cfg.EmpCod = (long)listResult[19];
                cfg.PE_TelDDD = (string)listResult[20];
                cfg.PE_TelNumero = (string)listResult[21];
                cfg.LinkChat = (string)listResult[22];
                cfg.AcessoRep = (long)listResult[23] == 1;
                cfg.UsuCod = (long)listResult[24];
                cfg.UsuNome = listResult[25].ToString();
                cfg.URLSistema = listResult[26].ToString();
                cfg.URLWebService = listResult[27].ToString();
                cfg.UnificaTabelas = (long)listResult[28] == 1;
                cfg.QtdEstoqueRisco = (long)listResult[29];
                cfg.ExibirLotes = (long)listResult[30] == 1;
                cfg.ExibirNivelServico = (long)listResult[31] == 1;
                cfg.ExibirEntradas = (long)listResult[32] == 1;
                cfg.PrecoFabricaEstado = (long)listResult[33] == 1;
                cfg.ExibeQtdEstoque = (long)listResult[34] == 1;
                cfg.ExibeMaxQtdEstoque = (long)listResult[35];
                cfg.ERPLayoutCod = (long)listResult[36];
                cfg.ListaTodosProdutosPedido = (long)listResult[37] == 1;
                cfg.HabilitaSugestaoCaixa = (long)listResult[38] == 1;
                cfg.PedidoMinimoImposto = (long)listResult[39] == 1;
                cfg.PESincronizaIniciaPedido = (long)listResult[40] == 1;
                cfg.PEMinutosMaximoSincronismo = (long)listResult[41];
                cfg.PEObrigaAtualizaUltimaVersao = (long)listResult[42] == 1;
                cfg.CPFiltraPrazosValorMinimo = (long)listResult[43] == 1;
                cfg.PEExibePrincipioAtivo = (long)listResult[44] == 1;
                cfg.PETPCodPadrao = (long)listResult[45];
                cfg.EmpTipoCod = (long)listResult[46];
                cfg.PEExibeCaixaFechada = (long)listResult[47] == 1;
                cfg.HabilitaCotacao = (long)listResult[48] == 1;
                cfg.UsuToken = listResult[49].ToString();
                cfg.HabilitaDevolucao = (long)listResult[50] == 1;
                // Quotation is turned on only when the row enables it, a user token exists and the
                // global Functions.habilitaCotacao switch is on; if any of these fails it is
                // forced off.
                if (string.IsNullOrEmpty(cfg.UsuToken) || !Functions.habilitaCotacao)
                {
                    cfg.HabilitaCotacao = false;
                }
                // A system URL containing this host text is cleared together with the web service
                // URL, so the page gets no address for that host.
                if(!string.IsNullOrEmpty(cfg.URLSistema) && cfg.URLSistema.ToUpper().Contains("LEGACY-HOST.EXAMPLE"))
                {
                    cfg.URLSistema = "";
                    cfg.URLWebService = "";
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, nomeMetodo, ex.Message);
            }
            return cfg;
        }

        /// <summary>
        /// Returns the parsed code even when it is 0 or parsing failed; the static empCod changes
        /// only on a positive value.
        /// </summary>
        public static long GetEmpCod()
        {
            long empGetEmpCod = 0;
            string nomeMetodo = "GetEmpCod";

            try
            {
                //Obtém o nome da pasta do pedido
                string nomePasta = System.IO.Path.GetFileName(Environment.CurrentDirectory).Replace("Pedido Eletrônico ", "").Trim();
                if (!string.IsNullOrEmpty(nomePasta))
                {
                    string url = Functions.urlWService + "ImportaDados.aspx";
                    string data = "PE=1&rmt=1&empNome=" + nomePasta;
                    string retWS = Functions.GetHtmlResponse(url, data);
                    // A successful reply starts with "OK" and is split on "#": part 1 is the
                    // system URL, part 2 the web service URL, part 3 the company code.
                    if (retWS.StartsWith("OK"))
                    {
                        string[] arrRetWS = retWS.Split(new string[] { "#" }, StringSplitOptions.None);
                        // At least four parts are required, otherwise nothing is changed and 0 is
                        // returned.
                        if (arrRetWS.Length > 3)
                        {
                            //Atualizar o servidor para garantir que está lendo do lugar certo
                            if(Functions.urlWService == (ConfigurationManager.AppSettings["urlWService"] + (ConfigurationManager.AppSettings["urlWService"].EndsWith("/") ? "" : "/")))
                            {
                                string urlSistemaTemp = arrRetWS[1];
                                string urlWserviceTemp = arrRetWS[2];
                                if (!string.IsNullOrEmpty(urlSistemaTemp) && !string.IsNullOrEmpty(urlWserviceTemp))
                                {
                                    // Both URLs get a trailing slash because callers append page
                                    // names such as "ImportaDados.aspx" directly.
                                    urlWserviceTemp += (urlWserviceTemp.EndsWith("/") ? "" : "/");
                                    urlSistemaTemp += (urlSistemaTemp.EndsWith("/") ? "" : "/");
                                    Functions.urlWService = urlWserviceTemp;
                                    Functions.urlSistema = urlSistemaTemp;
                                }
                            }
                        
                            // A part that is not a number leaves the result at 0.
                            long.TryParse(arrRetWS[3], out empGetEmpCod);
                            if (empGetEmpCod > 0)
                            {
                                ConfiguracaoController.empCod = empGetEmpCod;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, nomeMetodo, ex.Message);
            }

            return empGetEmpCod;
        }

        /// <summary>
        /// Asks the service to e-mail a token for the CNPJ and reports the outcome to the page
        /// through fnEmailEnviado with a success flag and an italic HTML message.
        /// </summary>
        public static void EnviaEmailToken(string cnpj)
        {
            string nomeMetodo = "EnviaEmailToken";
            try
            {
                string url = Functions.urlWService + "ImportaDados.aspx";
                string data = "PE=1&cnpj=" + cnpj + "&empCod=" + empCod.ToString();
                string retWS = Functions.GetHtmlResponse(url, data);
                bool sucesso = retWS.StartsWith("OK");
                string mensagem = string.Empty;
                if (sucesso)
                {
                    // A reply "OK#name@host" becomes a message quoting "name@host", with the "OK#"
                    // removed and the address lower-cased.
                    mensagem = "Token enviado com sucesso para o e-mail: <b>'" + retWS.Replace("OK#", "").ToLower().Trim() + "'</b>.";
                }
                else
                {
                    // Any other reply is shown as it is; an empty reply is replaced by a fixed
                    // error message.
                    mensagem = "<b>Atenção: </b>" + retWS;
                    if (string.IsNullOrEmpty(retWS))
                    {
                        mensagem = "Erro ao validar CNPJ para envio de token.";
                    }
                }
                
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnEmailEnviado", sucesso, "<i>" + mensagem + "</i>");
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, nomeMetodo, ex.Message);
            }
        }
    }
}
