/*
 * Writes a fixed-width return file answering each received order. For each order it emits a "1"
 * header, a "2" line with the processing timestamp, one "3" line per item with billed and pending
 * quantities, a reason code and a status, and a "4" trailer with totals. Reason codes go through
 * DeParaMNACod, except under layout code 20, which writes its own values. The lines are written by
 * Functions.GenerateFile, and the method returns a new EDIArquivo, or null after a failed write or
 * a logged exception.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace EDICore.Retorno
{
    public class Pharmalink_25
    {
        #region Retorno

        /// <summary>
        /// Sets MNACodRet on every item it writes.
        /// </summary>
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> retItems = new List<string>();
                string lineData = string.Empty;
                foreach (var pedido in ediarquivo.Pedidos)
                {
                    //Header
                    lineData = "1";
                    lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);
                    lineData += "D";
                    lineData += Functions.PreencheCamposLayout(pedido.PedCodEDI, 7, '0', true);
                    lineData += "00";
                    retItems.Add(lineData);

                    //Header2
                    lineData = "2";
                    lineData += DateTime.Now.ToString("ddMMyyyyHHmmss");
                    // A 10-character filler made from an empty string with '0' fill.
                    lineData += Functions.PreencheCamposLayout(string.Empty, 10, '0', true);
                    retItems.Add(lineData);

                    int ItensEntregues = 0;
                    int ItensPendentes = 0;

                    //itens retorno
                    foreach (var item in pedido.Itens)
                    {
                        //Detalhe
                        lineData = "3";
                        lineData += Functions.PreencheCamposLayout(item.ProdEAN, 13, '0', true);
                        lineData += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 4, '0', true);
                        // Pending is ordered minus billed: ordered 10 and billed 6 give "0006"
                        // then "0004".
                        lineData += Functions.PreencheCamposLayout((item.Quantidade - item.QuantidadeFaturada).ToString(), 4, '0', true);

                        if (item.NaoCadastrado)
                        {
                            // Unregistered items get "21" under layout 20 and "11" under any other
                            // layout.
                            item.MNACodRet = (ediarquivo.EDI.EDILayoutCod == 20 ? "21" : "11");
                        }
                        else
                        {
                            if (ediarquivo.EDI.EDILayoutCod == 20)
                            {
                                // Layout 20 writes the internal code as it is, without mapping, so
                                // a code of 3 reaches the 2-character field as "3" instead of
                                // "51".
                                item.MNACodRet = item.MNACod.ToString();
                            }
                            else
                            {
                                item.MNACodRet = DeParaMNACod(item.MNACod);
                            }
                        }

                        lineData += Functions.PreencheCamposLayout(item.MNACodRet, 2, '0', true);

                        // Status: nothing billed gives 3, fully billed gives 1, anything else
                        // gives 2; the 10 and 6 example gives 2.
                        if (item.QuantidadeFaturada > 0)
                        {
                            if (item.QuantidadeFaturada == item.Quantidade)
                            {
                                lineData += "1";
                            }
                            else
                            {
                                lineData += "2";
                            }
                        }
                        else
                        {
                            lineData += "3";
                        }

                        retItems.Add(lineData);

                        ItensEntregues += item.QuantidadeFaturada;
                        ItensPendentes += (item.Quantidade - item.QuantidadeFaturada);
                    }


                    //Trailler
                    lineData = "4";
                    // Billed total, pending total and item count in 4 characters each, then a
                    // 12-character '0' filler; the single item above gives "0006", "0004", "0001".
                    lineData += Functions.PreencheCamposLayout(ItensEntregues.ToString(), 4, '0', true);
                    lineData += Functions.PreencheCamposLayout(ItensPendentes.ToString(), 4, '0', true);
                    lineData += Functions.PreencheCamposLayout(pedido.Itens.Count.ToString(), 4, '0', true);
                    lineData += Functions.PreencheCamposLayout(string.Empty, 12, '0', true);
                    retItems.Add(lineData);
                }

                //cria o arquivo de retorno
                string fileName = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".ret").Replace(".PED", ".ret");

                // The received name is upper-cased before replacing, so any case of .txt or .ped
                // matches, while the new extension stays lowercase: "pedido.txt" becomes
                // "PEDIDO.ret".
                string filePath = System.IO.Path.Combine(folder, fileName);
                if (Functions.GenerateFile(retItems, filePath, ediarquivo.EDI.EDICod))
                {
                    return new EDIArquivo { NomeArquivo = fileName, NomeArquivoOriginal = fileName, CaminhoArquivo = filePath, StatusArqCodOrigem = (long)Files.StatusEventos.Pendente_Envio };
                }

            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        #endregion

        #region "Motivos de Não Aceitação"
        /// <summary>
        /// Several internal codes share a target, for instance 3 and 8 both give "51"; any code not
        /// listed, including 6 and anything above 32, falls to "99".
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
            string motivoCodigo;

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
