/*
 * Reads kits and their items from the local SQLite database and hands them to the embedded
 * Chromium page as JSON. CarregaKits and CarregaItensKits are the page-facing entry points: they
 * call GetKits or GetKits_Produtos, serialize the list with Newtonsoft and invoke a named
 * JavaScript function with it. GetKits filters by date window and by optional client, company and
 * price-table links; GetKits_Produtos picks each item's price through a fallback chain, applies
 * discount and repasse, and may recompute ST by ERP layout. Exceptions inside each try block are
 * logged through Functions.SaveException and the caller gets whatever list was built so far.
 */
using CefSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PE_TorlaTix_v10.Util;

namespace PE_TorlaTix_v10.Controllers
{
    public class KitController
    {
        /// <summary>
        /// Label sent with the method name to Functions.SaveException so logged errors point to
        /// this class.
        /// </summary>
        private static string strArquivo = "KitController";

        /// <summary>
        /// Sends the matching kits to fnCarregaKits and then the configuration to
        /// fnCarregaConfiguracao, each as one JSON string argument. The tasks from
        /// EvaluateScriptAsync are not awaited, so this catch only sees errors raised before each
        /// call returns.
        /// </summary>
        public static void CarregaKits(long cliCod, long repEmpCod, long tpCod)
        {
            string strMetodo = "CarregaKits";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaKits", JsonConvert.SerializeObject(GetKits(cliCod, repEmpCod, tpCod)));

                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaConfiguracao", JsonConvert.SerializeObject(ConfiguracaoController.GetConfiguracao()));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Sends one kit's priced items to fnCarregaItensKits; its parameter order is kit, company,
        /// client, which differs from CarregaKits.
        /// </summary>
        public static void CarregaItensKits(long kitCod, long repEmpCod, long cliCod)
        {
            string strMetodo = "CarregaItensKits";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaItensKits", JsonConvert.SerializeObject(GetKits_Produtos(kitCod, repEmpCod, cliCod)));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }
        }

        /// <summary>
        /// Returns kits whose DataInicial to DataFinal window holds the current local time, sorted
        /// by name. The list is never null; on failure it holds the kits read before the error, so
        /// an empty list may mean no match or a logged error.
        /// </summary>
        public static List<Kit> GetKits(long cliCod, long repEmpCod, long tpCod)
        {
            string strMetodo = "GetKits";
            List<Kit> list = new List<Kit>();
            try
            {
                // Each link table restricts a kit only when it has rows for that kit: a kit linked
                // to clients 5 and 8 shows for client 5 but not client 9, and a kit with no
                // Kit_Cliente rows shows for every client. Company and price table work the same
                // way, and all three must pass.
                List<List<Object>> retorno = Functions.GetListArrObject(@"
                SELECT 
                    KitCod, Nome, Tipo
                FROM Kit KIT
                WHERE DATETIME('NOW', 'LOCALTIME') BETWEEN DataInicial AND DataFinal
                AND (
                    EXISTS (SELECT 1 FROM Kit_Cliente WHERE KitCod = KIT.KitCod AND CliCod = " + cliCod.ToString() + @")
                    OR (SELECT COUNT(1) FROM Kit_Cliente WHERE KitCod = KIT.KitCod) = 0
                )
                AND (
                    EXISTS (SELECT 1 FROM Kit_RepresentadaEmpresa WHERE KitCod = KIT.KitCod AND RepEmpCod = " + repEmpCod.ToString() + @")
                    OR (SELECT COUNT(1) FROM Kit_RepresentadaEmpresa WHERE KitCod = KIT.KitCod) = 0
                )
                AND (
                    EXISTS (SELECT 1 FROM Kit_TabelaPreco WHERE KitCod = KIT.KitCod AND TPCod = " + tpCod.ToString() + @")
                    OR (SELECT COUNT(1) FROM Kit_TabelaPreco WHERE KitCod = KIT.KitCod) = 0
                )
                ORDER BY 2");

                // Columns are read by position and cast directly, so KitCod and Tipo must come
                // back as 64-bit integers; any other type throws and stops the loop.
                foreach (List<Object> objeto in retorno)
                {
                    Kit kit = new Kit()
                    {
                        KitCod = (long)objeto[0],
                        Nome = (string)objeto[1],
                        Tipo = (long)objeto[2]
                    };
                    list.Add(kit);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }

            return list;
        }

        /// <summary>
        /// Returns one kit's items priced for the given client and company. The configuration is
        /// read outside the try block, so a failure there reaches the caller instead of being
        /// logged.
        /// </summary>
        public static List<Kit_Produto> GetKits_Produtos(long kitCod, long repEmpCod, long cliCod)
        {
            var configuracao = ConfiguracaoController.GetConfiguracao();
            string strMetodo = "GetKits_Produtos";
            List<Kit_Produto> kit_produtos = new List<Kit_Produto>();
            try
            {
                // Positions read below: 0 ProdCod, 1 to 4 product texts and image, 5 to 8 industry
                // and group code and name, 9 product stock, 10 company stock or 0, 11 and 12 ST
                // and IPI percent, 13 quantity, 14 kit price, 15 price in the table with Principal
                // = 1, 16 kit discount, 17 and 18 texts, 19 stored ST, 20 PMC, 21 state price for
                // the client's EstCod, 22 repasse percent. Adding or moving a column shifts them.
                List<List<Object>> retorno = Functions.GetListArrObject(@"
                SELECT 
                    PR.ProdCod,
                    PR.Nome,  
                    PR.CodigoReferencia,  
                    PR.EAN,  
                    IFNULL((SELECT Arquivo FROM Produto_Imagem WHERE ProdCod = PR.ProdCod LIMIT 1), '') Imagem,  
                    IFNULL(IND.IndCod, 0) IndCod,
                    IFNULL(IND.Nome, 'N/D') IndNome,  
                    IFNULL(PG.PGCod, 0) PGCod,
                    IFNULL(PG.Nome, 'N/D') PGNome,  
                    PR.Estoque,  
                    IFNULL((SELECT Estoque FROM RepresentadaEmpresa_Estoque WHERE RepEmpCod = " + repEmpCod.ToString() + @" AND ProdCod = PR.ProdCod LIMIT 1), 0) EstoqueRepEmp,  

                    /*IMPOSTO*/
                    PR.PercentualST,  
                    PR.PercentualIPI,

                    KP.Quantidade,
                    KP.PrecoVenda,
                    IFNULL(TPP_P.PrecoVenda, 0),
                    KP.Percentual,
                    IFNULL(PR.PrincipioAtivo, ''),
                    IFNULL(PR.Observacoes, ''),
                    IFNULL(KP.ValorST, 0),
                    IFNULL(P_E.PMC, 0),
                    IFNULL(P_E.Preco, 0),
                    IFNULL(CASE WHEN EXISTS (SELECT 1 FROM Cliente_Auxiliar WHERE CliCod = CLI.CliCod AND DescRep = 1 AND CLI.EstCod = 19) THEN PR.PercentualRepasse ELSE 0 END, 0)
                FROM Kit_Produto KP
                INNER JOIN Kit K ON KP.KitCod = K.KitCod
                INNER JOIN Produto PR ON KP.ProdCod = PR.ProdCod
                LEFT JOIN TabelaPreco TPP ON TPP.Principal = 1
                LEFT JOIN TabelaPreco_Produto TPP_P ON TPP_P.TPCod = TPP.TPCod AND TPP_P.ProdCod = PR.ProdCod
                LEFT JOIN Industria IND ON PR.IndCod = IND.IndCod  
                LEFT JOIN ProdutoGrupo PG ON PR.PGCod = PG.PGCod 
                LEFT JOIN Cliente CLI ON CLI.CliCod = " + cliCod.ToString() + @"
                LEFT JOIN Produto_Estado P_E ON P_E.EstCod = CLI.EstCod AND P_E.ProdCod = KP.ProdCod 
                WHERE KP.KitCod = " + kitCod.ToString() + @"
                ORDER BY 2");

                foreach (List<Object> objeto in retorno)
                {
                    // Zero means unset: the price falls back from the kit price to the principal
                    // table price and then to the state price, so a kit item priced at exactly 0
                    // takes the next source.
                    decimal precoVendaFinal = Functions.DecimalTryParse(objeto[14].ToString());
                    decimal precoVenda = 0;

                    if(precoVendaFinal == 0)
                    {
                        precoVendaFinal = Functions.DecimalTryParse(objeto[15].ToString());            
                        
                        if(precoVendaFinal == 0)
                        {
                            precoVendaFinal = Functions.DecimalTryParse(objeto[21].ToString());
                        }                        
                    }

                    decimal percDesconto = Functions.DecimalTryParse(objeto[16].ToString());
                    // The discount applies to whichever price won; 88.00 at 10 percent gives
                    // 79.20. Math.Round on decimal rounds halves to even, so 0.125 gives 0.12.
                    precoVenda = Math.Round(precoVendaFinal * ((100 - percDesconto) / 100), 2);

                    // PrecoVenda keeps the chosen undiscounted price and PrecoVendaFinal the
                    // discounted one; stock comes from column 10 when EstoquePorRepresentada is
                    // set, otherwise from column 9.
                    Kit_Produto kit_produto = new Kit_Produto()
                    {
                        KitCod = kitCod,
                        Produto = new Produto()
                        {
                            ProdCod = (long)objeto[0],
                            Nome = objeto[1].ToString(),
                            CodigoReferencia = objeto[2].ToString(),
                            EAN = objeto[3].ToString(),
                            Imagens = objeto[4].ToString(),
                            IndCod = (long)objeto[5],
                            IndNome = objeto[6].ToString(),
                            PGCod = (long)objeto[7],
                            PGNome = objeto[8].ToString(),
                            Estoque = (configuracao.EstoquePorRepresentada == true) ? (long)objeto[10] : (long)objeto[9],
                            PercentualST = Functions.DecimalTryParse(objeto[11].ToString()),
                            PercentualIPI = Functions.DecimalTryParse(objeto[12].ToString()),
                            PrincipioAtivo = objeto[17].ToString(),
                            Observacoes = objeto[18].ToString(),
                            PMC = Functions.DecimalTryParse(objeto[20].ToString()),
                            PercentualRepasse = Functions.DecimalTryParse(objeto[22].ToString())
                        },
                        Quantidade = (long)objeto[13],
                        PrecoVenda = precoVendaFinal,
                        PercentualDesconto = percDesconto,
                        PrecoVendaFinal = precoVenda,
                        ValorST = Functions.DecimalTryParse(objeto[19].ToString())
                    };

                    //Apaga o valor do ICMS do repasse
                    if(kit_produto.PrecoVendaFinal > 0 && kit_produto.Produto.PercentualRepasse > 0)
                    {
                        // Column 22 is nonzero only when the client has a Cliente_Auxiliar row
                        // with DescRep = 1 and the client's EstCod is 19; then 79.20 with 12
                        // percent repasse becomes 69.70.
                        kit_produto.PrecoVendaFinal = Math.Round(kit_produto.PrecoVendaFinal * ((100 - kit_produto.Produto.PercentualRepasse) / 100), 2);
                    }
                    

                    //Se for GeWeb e Sankhya calcula o Valor do ST
                    if (configuracao.ERPLayoutCod == 7)
                    {
                        // Only layouts 7 and 9 recompute ST, and both use precoVenda, the
                        // discounted price before the repasse cut; other layouts keep the stored
                        // column 19 value.
                        kit_produto.ValorST = Impostos.CalculaValorST_GeWeb(cliCod, kit_produto.Produto.ProdCod, precoVenda);
                    }
                    else if (configuracao.ERPLayoutCod == 9)
                    {
                        kit_produto.ValorST = Impostos.CalculaValorST_Sankhya(cliCod, kit_produto.Produto.ProdCod, precoVenda);
                    }

                    //Se o valor ST for maior que zero recalcula o percentual
                    //Isso vai ser feito quando o ST estiver embutido no preço, e então deve ser exibido
                    if (kit_produto.ValorST > 0 && kit_produto.PrecoVendaFinal > 0)
                    {
                        // Percentage is worked out against the final price after rebate; for
                        // example, 7.92 of ST on 79.20 gives 10.0000. A value outside 0 to 100 is
                        // reset to 0; a zero final price keeps the stored percentage.
                        decimal percST = Math.Round((100 * kit_produto.ValorST) / kit_produto.PrecoVendaFinal, 4);

                        if (percST < 0 || percST > 100)
                            percST = 0;

                        kit_produto.Produto.PercentualST = percST;
                    }


                    // An exception on any row ends the loop; items added before it are still
                    // returned after the error is logged.
                    kit_produtos.Add(kit_produto);
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, strMetodo, e.Message);
            }

            return kit_produtos;
        }
    }
}
