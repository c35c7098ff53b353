/*
 * Builds two fixed-width text files for one EDI exchange: a return file answering each received
 * order, and a price-table file to be sent out. GenerateRetFile writes, for each order, a "01"
 * header, one "02" line per item and a "09" trailer. It picks field widths by the requested layout
 * version and turns internal refusal codes into this layout's two-digit codes through
 * DeParaMNACod. GenerateDicFile writes a "1" header, one "2" line per product carrying a running
 * sequence number, and a "3" trailer. Both collect lines in a list, pass it to
 * Functions.GenerateFile and return a new EDIArquivo for the written file, or null after a failed
 * write or a logged exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace EDICore.Retorno
{
    public class Infarma
    {
        #region Retorno
        /// <summary>
        /// Writes back into the items it reads: MNACodRet is set on every item, and MNACod becomes
        /// 99 for a registered, in-table item with nothing billed and no code, so callers that
        /// reuse the items see these values.
        /// </summary>
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder, decimal versao)
        {
            try
            {
                List<string> retItems = new List<string>();
                string lineData = string.Empty;
                foreach (var pedido in ediarquivo.Pedidos)
                {
                    //header
                    lineData = "01";

                    // Only exactly 1.00 selects this header; every other value, 1.05 or not, takes
                    // the else branch. The two layouts differ only in the order-number widths: EDI
                    // order 10 and internal order 6 here, against 9 and 10 below.
                    if (versao == 1.00M)
                    {
                        lineData += "1.00  ";

                        lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);

                        lineData += Functions.PreencheCamposLayout(pedido.PedCodEDI, 10, '0', true);

                        lineData += Functions.PreencheCamposLayout(pedido.PedCod.ToString(), 6, '0', true);

                        // Only order codes below 14 go through DeParaMNACod; any other order code
                        // is written as "01". Code 3 becomes "51", but code 20 is written "01"
                        // rather than the "13" the mapping would give.
                        if (pedido.MNACod < 14)
                        {
                            lineData += Functions.PreencheCamposLayout(DeParaMNACod(pedido.MNACod).ToString(), 2, '0', true);
                        }
                        else
                        {
                            lineData += "01";
                        }
                    }//if layout
                    else
                    {
                        lineData += "1.05  ";

                        lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);

                        lineData += Functions.PreencheCamposLayout(pedido.PedCodEDI, 9, '0', true);

                        lineData += Functions.PreencheCamposLayout(pedido.PedCod.ToString(), 10, '0', true);

                        if (pedido.MNACod < 14)
                        {
                            lineData += Functions.PreencheCamposLayout(DeParaMNACod(pedido.MNACod).ToString(), 2, '0', true);
                        }
                        else
                        {
                            lineData += "01";
                        }
                    }//if layout

                    retItems.Add(lineData);

                    // Sum of billed quantities over the order's items, written in the trailer;
                    // items billed 2, 0 and 5 leave it at 7.
                    int qtdItensTotal = 0;
                    //itens
                    foreach (var item in pedido.Itens)
                    {
                        //item
                        lineData = "02";

                        //status
                        lineData += "2";

                        //ean
                        lineData += Functions.PreencheCamposLayout(item.ProdEAN, 13, '0', true);

                        //qtd
                        lineData += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 7, '0', true);

                        //ver se a NAO FOI CADASTRAROU
                        //codigo motivo 

                        if (item.NaoCadastrado || item.ForaTabelaPreco)
                        {
                            // Unregistered items and items outside the price table always report
                            // "11", whatever their own MNACod holds.
                            item.MNACodRet = "11";
                        }
                        else
                        {
                            // A registered item with nothing billed and no reason code is given
                            // internal code 99, which DeParaMNACod sends to its default "99", so
                            // such a line never reports "00".
                            if (item.QuantidadeFaturada == 0 && item.MNACod == 0)
                            {
                                item.MNACod = 99;
                            }
                            
                            item.MNACodRet = DeParaMNACod(item.MNACod);
                        }
                        lineData += Functions.PreencheCamposLayout(item.MNACodRet, 2, '0', true);

                        retItems.Add(lineData);

                        qtdItensTotal += item.QuantidadeFaturada;
                    }


                    //trailler
                    lineData = "09";

                    // Trailer: item line count in 4 characters, billed total in 8, then a fixed
                    // "00"; three items billed 2, 0 and 5 give "0003" and "00000007".
                    lineData += Functions.PreencheCamposLayout(pedido.Itens.Count.ToString(), 4, '0', true);

                    lineData += Functions.PreencheCamposLayout(qtdItensTotal.ToString(), 8, '0', true);

                    //padrao
                    lineData += "00";

                    retItems.Add(lineData);
                }

                //cria o arquivo de retorno
                string fileName = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".RET").Replace(".PED",".RET");

                // The received name is upper-cased before replacing, so ".txt" or ".Txt" match
                // ".TXT" as well; "pedido.ped" becomes "PEDIDO.RET", placed in folder.
                string filePath = System.IO.Path.Combine(folder, fileName);
                // Only a successful write produces a result, marked Pendente_Envio; otherwise
                // execution falls through to the null return.
                if (Functions.GenerateFile(retItems, filePath, ediarquivo.EDI.EDICod))
                {
                    return new EDIArquivo { NomeArquivo = fileName, NomeArquivoOriginal = fileName, CaminhoArquivo = filePath, StatusArqCodOrigem = (long)Files.StatusEventos.Pendente_Envio };
                }

            }
            catch (Exception ex)
            {
                // Any exception, for example from a null order list, is logged with the method
                // name and EDI code, and the method returns null.
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        #endregion

        #region Envio Tabela Preco

        /// <summary>
        /// Reads only the first Representada (CNPJ and UF) and the first Prazo; an empty list makes
        /// the indexing throw and the catch returns null. A product with PrecoVenda 0 gets a price
        /// written back from the per-state table when one matches.
        /// </summary>
        public static EDIArquivo GenerateDicFile(EDIArquivo ediarquivo, string folder)
        {

            try
            {
                List<string> retItems = new List<string>();
                string lineData = string.Empty;

                //cabecalho
                lineData = "1";

                //nro item
                lineData += Functions.PreencheCamposLayout((retItems.Count + 1).ToString(), 5, '0', true);

                //tabela
                lineData += "PRE";

                //cnpj
                lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(ediarquivo.TabelaPreco.Representadas[0].CNPJ), 14, '0', true);

                //UF
                lineData += Functions.PreencheCamposLayout(ediarquivo.TabelaPreco.Representadas[0].UF, 2, ' ', true);

                retItems.Add(lineData);

                //itens

                foreach (var item in ediarquivo.TabelaPreco.Produtos)
                {
                    lineData = "2";

                    //cod item
                    if (item.PrecoVenda == 0)
                    {
                        // For a product with no sale price, the first per-state row for the same
                        // product is used; an item state code of 0 accepts any state, otherwise
                        // the state must match. With no match the price stays 0.
                        var estado = from x in ediarquivo.TabelaPreco.Produtos_Estados
                                     where x.ProdCod == item.Produto.ProdCod
                                            && (item.Estado.EstCod == 0 || item.Estado.EstCod == x.EstCod)
                                     select x;
                        if (estado.Count() > 0)
                            item.PrecoVenda = estado.ElementAt(0).Preco;
                    }

                    lineData += Functions.PreencheCamposLayout((retItems.Count + 1).ToString(), 5, '0', true);


                    //cod produto
                    lineData += Functions.PreencheCamposLayout(item.Produto.ProdCod.ToString(), 8, '0', true);

                    //preco
                    lineData += Functions.PreencheCamposLayout(item.PrecoVenda.ToString("0.00").Replace(",", "").Replace(".", ""), 7, '0', true);

                    //desconto
                    lineData += Functions.PreencheCamposLayout(item.PercentualDesconto.ToString("0.00").Replace(",", "").Replace(".", ""), 5, '0', true);

                    //desconto nivel 1
                    lineData += Functions.PreencheCamposLayout((0).ToString(), 5, '0', true);

                    //desconto nivel 2
                    lineData += Functions.PreencheCamposLayout((0).ToString(), 5, '0', true);

                    //desconto nivel 3
                    lineData += Functions.PreencheCamposLayout((0).ToString(), 5, '0', true);

                    //comissao
                    lineData += Functions.PreencheCamposLayout((0).ToString(), 7, '0', true);

                    //st
                    lineData += Functions.PreencheCamposLayout(item.ValorST.ToString("0.00").Replace(",", "").Replace(".", ""), 7, '0', true);

                    //prazo
                    lineData += Functions.PreencheCamposLayout(ediarquivo.TabelaPreco.Prazos[0].PrazoMedio.ToString(), 3, '0', true);

                    //EAN
                    lineData += Functions.PreencheCamposLayout(item.Produto.EAN, 13, '0', true);

                    // Money fields are formatted with two decimals and stripped of both '.' and
                    // ',', so the current culture's separator does not matter: a price of 12.5
                    // becomes 1250 in 7 characters, a 10.5 discount 1050 in 5. The three discount
                    // levels and the commission are always zero, and the term comes from the first
                    // Prazo.
                    retItems.Add(lineData);
                }

                //trailler
                lineData = "3";

                // Trailer: its own sequence number, then the product count; three products give
                // "3", "00005", "00003".
                lineData += Functions.PreencheCamposLayout((retItems.Count + 1).ToString(), 5, '0', true);

                lineData += Functions.PreencheCamposLayout(ediarquivo.TabelaPreco.Produtos.Count.ToString(), 5, '0', true);

                retItems.Add(lineData);

                // Name is the padded CNPJ, "_", the current day and month as ddMM, then "_" and
                // the UF only when the UF is not empty, and ".txt".
                string fileName = Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(ediarquivo.TabelaPreco.Representadas[0].CNPJ), 14, '0', true) + "_" + DateTime.Now.ToString("ddMM");
                if (!string.IsNullOrEmpty(ediarquivo.TabelaPreco.Representadas[0].UF))
                {
                    fileName += "_" + ediarquivo.TabelaPreco.Representadas[0].UF;
                }
                fileName += ".txt";

                string filePath = System.IO.Path.Combine(folder, fileName);
                if (Functions.GenerateFile(retItems, filePath, ediarquivo.EDI.EDICod))
                {
                    return new EDIArquivo { NomeArquivo = fileName, NomeArquivoOriginal = fileName, CaminhoArquivo = filePath };
                }

            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateDicFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        #endregion

        #region "Motivos de Não Aceitação"
        /// <summary>
        /// Several internal codes share a target: 3 and 8 both give "51", and 4, 12 to 15, 17 and
        /// 18 give "11". Any code not listed, such as 6, 33 or a negative value, gives "99".
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
            string motivoCodigo = mnaCod.ToString();

            switch (mnaCod)
            {
                case 0:
                    motivoCodigo = "00";
                    break;
                case 1:
                    motivoCodigo = "01";
                    break;
                case 2:
                    motivoCodigo = "02";
                    break;
                case 3:
                    motivoCodigo = "51";
                    break;
                case 4:
                case 12:
                case 13:
                case 14:
                case 15:
                case 17:
                case 18:
                    motivoCodigo = "11";
                    break;
                case 5:
                    motivoCodigo = "12";
                    break;
                case 7:
                case 29:
                    motivoCodigo = "09";
                    break;
                case 8:
                    motivoCodigo = "51";
                    break;
                case 9:
                case 19:
                    motivoCodigo = "03";
                    break;
                case 10:
                    motivoCodigo = "04";
                    break;
                case 11:
                case 16:
                case 20:
                case 25:
                case 26:
                    motivoCodigo = "13";
                    break;
                case 21:
                case 28:
                    motivoCodigo = "05";
                    break;
                case 22:
                case 27:
                    motivoCodigo = "06";
                    break;
                case 23:
                    motivoCodigo = "10";
                    break;
                case 24:
                case 30:
                case 31:
                case 32:
                    motivoCodigo = "01";
                    break;
                default:
                    motivoCodigo = "99";
                    break;
            }

            return motivoCodigo;
        }
        #endregion
    }
}
