/*
 * Writes a fixed-width return file for received orders. For each order it emits a "1" header with
 * user, client CNPJ, EDI order code, timestamp and an order-level reason, one "2" line per item
 * keyed by ProdCodBI with billed and pending quantities, and a "3" trailer with counts and totals;
 * each line ends in a space filler. Reason codes come from this file's own DeParaMNACod table. The
 * lines go to Functions.GenerateFile, and the method returns a new EDIArquivo, or null after a
 * failed write or a logged exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EDICore.Retorno
{
    public class Softpharma
    {
        #region Retorno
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
                    // The user field is the first six characters of the received file name,
                    // trimmed and filled back to 6; a name shorter than six characters makes
                    // Substring throw, and the catch returns null.
                    string user = ediarquivo.NomeArquivoOriginal.Substring(0, 6).Trim();
                    lineData += Functions.PreencheCamposLayout(user, 6, '0', true);
                    lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);
                    lineData += Functions.PreencheCamposLayout(pedido.PedCodEDI, 12, '0', true);
                    lineData += DateTime.Now.ToString("ddMMyyyyHHmmss");
                    lineData += "00";
                    // The order's own MNACod is mapped as well, so an order with code 0 reports
                    // "01".
                    lineData += Functions.PreencheCamposLayout(DeParaMNACod(pedido.MNACod).ToString(), 2, '0', true);
                    lineData += Functions.PreencheCamposLayout(string.Empty, 30, ' ', true);
                    retItems.Add(lineData);

                    int ItensEntregues = 0;
                    int ItensPendentes = 0;

                    //itens retorno
                    foreach (var item in pedido.Itens)
                    {
                        //Detalhe
                        lineData = "2";
                        lineData += Functions.PreencheCamposLayout(item.ProdCodBI, 14, '0', true);
                        lineData += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 5, '0', true);
                        // Pending is ordered minus billed: ordered 8 and billed 5 give "00005"
                        // then "00003".
                        lineData += Functions.PreencheCamposLayout((item.Quantidade - item.QuantidadeFaturada).ToString(), 5, '0', true);
                        
                        if (item.NaoCadastrado)
                        {
                            // Unregistered items report "01", the same value the mapping gives to
                            // code 0.
                            item.MNACodRet = ("01");
                        }
                        else
                        {
                            item.MNACodRet = DeParaMNACod(item.MNACod);
                        }

                        lineData += Functions.PreencheCamposLayout(item.MNACodRet, 2, '0', true);

                        lineData += Functions.PreencheCamposLayout(string.Empty, 30, ' ', true);

                        retItems.Add(lineData);

                        ItensEntregues += item.QuantidadeFaturada;
                        ItensPendentes += (item.Quantidade - item.QuantidadeFaturada);
                    }


                    //Trailler
                    lineData = "3";
                    // Trailer repeats the 12-character EDI code, then item count, billed total and
                    // pending total in 5 characters each, followed by 29 spaces.
                    lineData += Functions.PreencheCamposLayout(pedido.PedCodEDI, 12, '0', true);
                    lineData += Functions.PreencheCamposLayout(pedido.Itens.Count.ToString(), 5, '0', true);
                    lineData += Functions.PreencheCamposLayout(ItensEntregues.ToString(), 5, '0', true);
                    lineData += Functions.PreencheCamposLayout(ItensPendentes.ToString(), 5, '0', true);
                    lineData += Functions.PreencheCamposLayout(string.Empty, 29, ' ', true);
                    retItems.Add(lineData);
                }

                //cria o arquivo de retorno
                string fileName = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".ret").Replace(".PED", ".ret");

                // Upper-casing first lets any case of .txt or .ped match; the new extension is
                // lowercase ".ret".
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
        /// Smaller table than the other layouts: 0 gives "01", 1 and 13 give "02", 2 gives "03", 5
        /// gives "04", 7 and 29 give "05", 9 and 19 give "06"; every other code, such as 3 or 4,
        /// gives "00".
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
            string motivoCodigo = mnaCod.ToString();

            switch (mnaCod)
            {
                case 0:
                    motivoCodigo = "01";
                    break;
                case 1:
                    motivoCodigo = "02";
                    break;
                case 2:
                    motivoCodigo = "03";
                    break;
                case 13:
                    motivoCodigo = "02";
                    break;
                case 5:
                    motivoCodigo = "04";
                    break;
                case 7:
                case 29:
                    motivoCodigo = "05";
                    break;
                case 9:
                case 19:
                    motivoCodigo = "06";
                    break;
                default:
                    motivoCodigo = "00";
                    break;
            }

            return motivoCodigo;
        }
        #endregion
    }
}
