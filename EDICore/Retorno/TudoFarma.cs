/*
 * Writes fixed-width return files for one incoming order file. GenerateRetFile answers each order
 * with four record types: a "0" header, a "1" order record carrying a reason code, one "2" record
 * per item with billed and missing quantities and a status, and a "3" trailer with counts.
 * GenerateNFFile writes the same record sequence for invoices, adding the invoice number and
 * access key. Both collect lines in a list and write them through Functions.GenerateFile, under a
 * name derived from the original file. They return a new EDIArquivo, or null after a failed write
 * or a caught and logged exception. DeParaMNACod turns internal reason codes into the two-digit
 * values used in the order record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EDICore.Retorno
{
    /// <summary>
    /// Classe responsável por criar os arquivos para o distribuidor Tudo Farma.
    /// </summary>
    public class TudoFarma
    {
        /// <summary>
        /// Cria o arquivo de retorno do pedido.
        /// </summary>
        /// <param name="ediarquivo"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                var lines = new List<string>();
                var line = string.Empty;

                foreach (var item in ediarquivo.Pedidos)
                {
                    line = "0";
                    line += "RETORNO PED OL ";
                    // Each CNPJ is passed through Functions.RemoveFormatoCNPJ_CPF, then requested
                    // as a 15-character field filled with '0'.
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.DistCNPJ), 15, '0', true);
                    line += DateTime.Now.ToString("ddMMyyyyHHmmss");
                    line += "00";

                    lines.Add(line);

                    line = "1";
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.CliCNPJ), 15, '0', true);
                    line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                    line += DateTime.Now.ToString("ddMMyyyyHHmmss");
                    line += "00";
                    line += Functions.PreencheCamposLayout(item.PedCod.ToString(), 12, '0', true);

                    // The reason stays 0, written as "00", unless PedStatusCod is 2 or 4. In that
                    // case the first item with an MNACod above zero is translated by DeParaMNACod,
                    // so MNACod 5 gives "12" and then 12. The value 3 is used when no such item
                    // exists.
                    long motivo = 0;
                    if (item.PedStatusCod == 2 || item.PedStatusCod == 4)
                    {
                        var pedItemMotivo = item.Itens.FirstOrDefault(x => x.MNACod > 0);

                        if (pedItemMotivo != null)
                            long.TryParse(DeParaMNACod(pedItemMotivo.MNACod), out motivo);

                        if (motivo == 0)
                            motivo = 3;
                    }

                    line += Functions.PreencheCamposLayout(motivo.ToString(), 2, '0', true); //Motivo

                    lines.Add(line);

                    foreach (var itemItens in item.Itens)
                    {
                        line = "2";
                        // Layout 71 takes a 14-character EAN; every other layout takes 13.
                        line += Functions.PreencheCamposLayout(itemItens.ProdEAN, ediarquivo.EDI.EDILayoutCod == 71 ? 14 : 13, '0', true);
                        line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                        line += (" ");
                        line += Functions.PreencheCamposLayout(itemItens.QuantidadeFaturada.ToString(), 5, '0', true);
                        // The discount is written in hundredths with no decimal mark. For example,
                        // 12.5 becomes "12.50", then "1250", and is requested as 5 characters
                        // filled with '0'. Both '.' and ',' are stripped, so the culture's decimal
                        // mark does not matter.
                        line += Functions.PreencheCamposLayout(itemItens.Desconto.ToString("0.00").Replace(".", "").Replace(",", ""), 5, '0', true);
                        line += "000";
                        line += Functions.PreencheCamposLayout((itemItens.Quantidade - itemItens.QuantidadeFaturada).ToString(), 5, '0', true);

                        // The return code and name are stored on the item itself. The checks run
                        // in order: a not-registered item gets "04" whatever its quantities;
                        // otherwise a fully billed item gets "13", a partly billed item gets "14",
                        // and an item with nothing billed gets "06".
                        if (itemItens.NaoCadastrado)
                        {
                            itemItens.MNACodRet = "04";
                            itemItens.MNANome = "PRODUTO NAO CADASTRADO/DESATIVADO";
                        }
                        else if (itemItens.QuantidadeFaturada > 0)
                        {
                            if (itemItens.QuantidadeFaturada == itemItens.Quantidade)
                            {
                                itemItens.MNACodRet = "13";
                                itemItens.MNANome = "PRODUTO OK";
                            }
                            else
                            {
                                itemItens.MNACodRet = "14";
                                itemItens.MNANome = "PRODUTO ATENDIDO PARCIALMENTE";
                            }
                        }
                        else
                        {
                            itemItens.MNACodRet = "06";
                            itemItens.MNANome = "FALTA DE ESTOQUE";
                        }

                        line += Functions.PreencheCamposLayout(itemItens.MNACodRet, 2, '0', true);
                        // The name is a 50-character field filled with spaces. Here the last
                        // argument is false, unlike on the other fields.
                        line += Functions.PreencheCamposLayout(itemItens.MNANome, 50, ' ', false);

                        // Layout 42 appends a status digit, the factory and net prices in
                        // hundredths, and a fixed "999". The digit depends only on the quantities:
                        // 1 for fully billed, 2 for partly billed, 3 for nothing billed. So a
                        // not-registered item with nothing billed also gets 3.
                        if (ediarquivo.EDI.EDILayoutCod == 42)
                        {
                            if (itemItens.QuantidadeFaturada > 0)
                            {
                                if (itemItens.QuantidadeFaturada == itemItens.Quantidade)
                                    line += "1";
                                else
                                    line += "2";
                            }
                            else
                                line += "3";

                            // Prices are converted the same way as the discount: 7.90 becomes
                            // "790", requested as 8 characters filled with '0'.
                            line += Functions.PreencheCamposLayout(itemItens.PrecoFabrica.ToString("0.00").Replace(".", "").Replace(",", ""), 8, '0', true);
                            line += Functions.PreencheCamposLayout(itemItens.PrecoLiquido.ToString("0.00").Replace(".", "").Replace(",", ""), 8, '0', true);
                            line += "999";
                        }

                        lines.Add(line);

                    }

                    line = "3";
                    line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                    // The first count is the item count plus two, so 4 items give "00006". The
                    // next two fields count the items with something billed and the items with
                    // nothing billed.
                    line += Functions.PreencheCamposLayout((item.Itens.Count + 2).ToString(), 5, '0', true);
                    line += Functions.PreencheCamposLayout(item.Itens.Where(x => x.QuantidadeFaturada > 0).Count().ToString(), 5, '0', true);
                    line += Functions.PreencheCamposLayout(item.Itens.Where(x => x.QuantidadeFaturada == 0).Count().ToString(), 5, '0', true);

                    lines.Add(line);
                }


                // Every "PED" in the upper-cased name is replaced, not only a prefix:
                // "ped_pedido.txt" becomes "RET_RETIDO.TXT".
                var fileName = ediarquivo.NomeArquivoOriginal.ToUpper().Replace("PED", "RET");
                var filePath = System.IO.Path.Combine(folder, fileName);

                if (Functions.GenerateFile(lines, filePath, ediarquivo.EDI.EDICod))
                {
                    return new EDIArquivo()
                    {
                        NomeArquivo = fileName,
                        NomeArquivoOriginal = fileName,
                        CaminhoArquivo = filePath,
                        StatusArqCodOrigem = 3
                    };
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(e.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        /// <summary>
        /// Cria o arquivo de retorno da nota fiscal.
        /// </summary>
        /// <param name="ediarquivo"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static EDIArquivo GenerateNFFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                var lines = new List<string>();
                var line = string.Empty;

                // Reads NotaFiscals instead of Pedidos and writes no reason code, status or
                // missing quantity.
                foreach (var item in ediarquivo.NotaFiscals)
                {
                    line = "0";
                    line += "NOTA FISCAL OL ";
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.DistCNPJ), 15, '0', true);
                    line += DateTime.Now.ToString("ddMMyyyyHHmmss");
                    line += "00";

                    lines.Add(line);

                    line = "1";
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.CliCNPJ), 15, '0', true);
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.DistCNPJ), 15, '0', true);
                    // The invoice Numero goes through the same digit clean-up as the CNPJs and is
                    // requested as 8 characters filled with '0'. The 44-character access key and
                    // the client's 15-character order code, filled with spaces, end the record.
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.Numero), 8, '0', true);
                    line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                    line += DateTime.Now.ToString("ddMMyyyyHHmmss");
                    line += ("00");
                    line += Functions.PreencheCamposLayout(item.PedCod.ToString(), 12, '0', true);
                    line += Functions.PreencheCamposLayout(item.ChaveNFe, 44, '0', true);
                    line += Functions.PreencheCamposLayout(item.PedCodCliente, 15, ' ', true);

                    lines.Add(line);

                    foreach (var itemItens in item.Itens)
                    {
                        // Each item record repeats the distributor CNPJ, invoice number and EDI
                        // order number. The EAN width and discount follow the same rules as in the
                        // order return.
                        line = "2";
                        line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.DistCNPJ), 15, '0', true);
                        line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.Numero), 8, '0', true);
                        line += (" ");
                        line += Functions.PreencheCamposLayout(itemItens.ProdEAN, ediarquivo.EDI.EDILayoutCod == 71 ? 14 : 13, '0', true);
                        line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                        line += (" ");
                        line += Functions.PreencheCamposLayout(itemItens.QuantidadeFaturada.ToString(), 5, '0', true);
                        line += Functions.PreencheCamposLayout(itemItens.Desconto.ToString("0.00").Replace(".", "").Replace(",", ""), 5, '0', true);
                        line += "000";

                        lines.Add(line);
                    }

                    line = "3";
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.DistCNPJ), 15, '0', true);
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(item.Numero), 8, '0', true);
                    line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                    // Both count fields hold the number of items.
                    line += Functions.PreencheCamposLayout(item.Itens.Count.ToString(), 5, '0', true);
                    line += Functions.PreencheCamposLayout(item.Itens.Count.ToString(), 5, '0', true);

                    lines.Add(line);
                }

                // The name is built as in GenerateRetFile, but every "PED" is replaced with "NOT".
                var fileName = ediarquivo.NomeArquivoOriginal.ToUpper().Replace("PED", "NOT");
                var filePath = System.IO.Path.Combine(folder, fileName);

                if (Functions.GenerateFile(lines, filePath, ediarquivo.EDI.EDICod))
                {
                    return new EDIArquivo()
                    {
                        NomeArquivo = fileName,
                        NomeArquivoOriginal = fileName,
                        CaminhoArquivo = filePath,
                        StatusArqCodOrigem = 3
                    };
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(e.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        /// <summary>
        /// Translates an internal reason code into a two-digit return code, and several inputs
        /// share an output: for example, 3 and 8 both give "51". Any value not listed, such as 6 or
        /// a negative number, gives "99". The initial ToString value is never returned, because
        /// every path through the switch assigns returnCod.
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
            string returnCod = mnaCod.ToString();

            switch (mnaCod)
            {
                case 0:
                    returnCod = "00";
                    break;
                case 1:
                    returnCod = "01";
                    break;
                case 2:
                    returnCod = "02";
                    break;
                case 3:
                    returnCod = "51";
                    break;
                case 4:
                case 12:
                case 13:
                case 14:
                case 15:
                case 17:
                case 18:
                    returnCod = "11";
                    break;
                case 5:
                    returnCod = "12";
                    break;
                case 7:
                case 29:
                    returnCod = "09";
                    break;
                case 8:
                    returnCod = "51";
                    break;
                case 9:
                case 19:
                    returnCod = "03";
                    break;
                case 10:
                    returnCod = "04";
                    break;
                case 11:
                case 16:
                case 20:
                case 25:
                case 26:
                    returnCod = "13";
                    break;
                case 21:
                case 28:
                    returnCod = "05";
                    break;
                case 22:
                case 27:
                    returnCod = "06";
                    break;
                case 23:
                    returnCod = "10";
                    break;
                case 24:
                case 30:
                case 31:
                case 32:
                    returnCod = "01";
                    break;
                default:
                    returnCod = "99";
                    break;
            }

            return returnCod;
        }
    }
}
