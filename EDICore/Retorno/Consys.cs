/*
 * Writes a fixed-width dispatch notice for every order of an incoming EDI file, with no filter on
 * order status. Each order yields a 01 header with distributor and client CNPJ, the client UF and
 * timestamps taken at generation. It then yields 02 and 03 lines holding only their type code and
 * one 04 line per item. Closing 05, 06 and 08 lines also carry just their code. The collected
 * lines go to Functions.GenerateFile, and the result is a new EDIArquivo, or null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EDICore.Retorno
{
    public class Consys
    {
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<String> lines = new List<String>();
                string line = string.Empty;

                #region Detalhes
                foreach (var pedido in ediarquivo.Pedidos)
                {
                    //----HEADER

                    line = "01";

                    //CODIGO CNPJ MATRIZ FARMACIA
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.DistCNPJ), 14, '0', true);

                    //CODIGO CNPJ MATRIZ FARMACIA
                    line += Functions.PreencheCamposLayout("", 14, '0', true);

                    //UF EMISSÃO DA NOTA
                    line += Functions.PreencheCamposLayout(pedido.CliUF, 2, ' ', false);

                    //NUMERO DA NOTA
                    line += Functions.PreencheCamposLayout(pedido.PedCodEDI, 10, '0', true);

                    //HORA EMISSÃO DA NOTA
                    line += DateTime.Now.ToString("ddMMyyyyHHmmss");

                    //DATA EMISSÃO DA NOTA
                    line += DateTime.Now.ToString("ddMMyyyy");

                    //CÓDIGO CNPJ DA MATRIZ
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);

                    // Header fields in order: distributor CNPJ, a 14-position '0' field, the UF
                    // with ' ' fill and the false flag, the order's EDI code, a ddMMyyyyHHmmss
                    // stamp, a ddMMyyyy date, and the client CNPJ with formatting removed.
                    lines.Add(line);

                    //----IDENTIFICAÇÃO

                    line = "02";

                    lines.Add(line);

                    //----CONDIÇÕES DE PAGAMENTO

                    line = "03";

                    lines.Add(line);

                    //----PRODUTOS DESPACHOS

                    foreach (var item in pedido.Itens)
                    {
                        // Items are not filtered, so an item billed zero still gets a 04 line with
                        // quantity 0. Both value fields are written as '0'-filled blanks.
                        line = "04";

                        //EAN DO PRODUTO OU PICODEDI NO FORMATO NUMERICO
                        line += Functions.PreencheCamposLayout(item.ProdCodBI, 10, '0', true);

                        //EAN
                        line += Functions.PreencheCamposLayout(item.ProdEAN, 13, '0', true);

                        //QUANTIDADE ENVIADA
                        line += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 5, '0', true);

                        //VALOR ATE O VENCIMENTO SEM ST(0.00)
                        line += Functions.PreencheCamposLayout("", 9, '0', true);

                        //VALOR ATE O VENCIMENTO COM ST(0.00)
                        line += Functions.PreencheCamposLayout("", 9, '0', true);

                        lines.Add(line);
                    }

                    //----FINAL DE OPERAÇÃO

                    line = "05";

                    lines.Add(line);

                    //---DADOS DA NF-e

                    line = "06";

                    lines.Add(line);

                    //---FINAL DE OPERAÇÃO

                    line = "08";

                    lines.Add(line);
                }
                #endregion


                #region Arquivo
                // The uppercased name has .TXT or .PED swapped for .NOT, so pedido.ped becomes
                // PEDIDO.NOT.
                var filename = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".NOT").Replace(".PED", ".NOT");
                var filePath = Path.Combine(folder, filename);

                // Returns null when GenerateFile reports failure. Exceptions are logged by message
                // below and also end in null.
                if (Functions.GenerateFile(lines, filePath, ediarquivo.EDI.EDICod))
                    return new EDIArquivo()
                    {
                        NomeArquivo = filename,
                        NomeArquivoOriginal = filename,
                        CaminhoArquivo = filePath,
                        StatusArqCodOrigem = 3 //RETORNO
                    };
                #endregion
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
    }
}
