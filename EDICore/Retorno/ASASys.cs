/*
 * Builds a fixed-width reply to an incoming EDI order file and writes it under a name derived from
 * the incoming one. Only orders in divergent or OK status are written. Each such order becomes a
 * 01 order line, a 02 payment line, 03 and 04 complement lines, one 08 line per billed item and a
 * 09 trailer. The lines are collected in memory and handed to Functions.GenerateFile in one call,
 * and a new EDIArquivo describing the written file is returned. Any failure, whether thrown or
 * reported by GenerateFile, yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EDICore.Retorno
{
    public class ASASys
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
                    // Orders in any other status are skipped entirely and produce no lines.
                    if (pedido.PedStatusCod != (long)Status.Eventos.PedidoDivergente && pedido.PedStatusCod != (long)Status.Eventos.PedidoOK)
                        continue;

                    //----ESPECIFICAÇÃO PEDIDO

                    line = "01";

                    //CNPJ LOJA
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);

                    //NUMERO DO PEDIDO
                    line += Functions.PreencheCamposLayout(pedido.PedCodFornecedor.ToString(), 6, '0', true);

                    //INFORMAÇÕES ADICIONAIS OPCIONAIS
                    line += Functions.PreencheCamposLayout("", 4, ' ', true);

                    //INFORMAÇÕES ADICIONAIS OPCIONAIS
                    line += Functions.PreencheCamposLayout("", 4, ' ', true);

                    lines.Add(line);

                    // Net price times billed quantity, summed over every item, so items billed
                    // zero add nothing. Example: 2 × 10.50 plus 1 × 3.25 gives 24.25.
                    decimal valorTotal = 0;
                    foreach (var item in pedido.Itens)
                        valorTotal += item.PrecoLiquido * item.QuantidadeFaturada;

                    //----ESPECIFICAÇÃO CONDIÇÕES PAGAMENTO

                    line = "02";

                    //DATA PEDIDO
                    line += DateTime.Now.ToString("yyyyMMdd");

                    //TIPO PAGAMENTO
                    line += Functions.PreencheCamposLayout("", 6, ' ', true);

                    //VALOR TOTAL PEDIDO
                    line += Functions.PreencheCamposLayout(valorTotal.ToString("0.00").Replace(",", "").Replace(".", ""), 14, '0', true);

                    // The order-date field carries the generation date, not a date from the order.
                    // The total has both ',' and '.' stripped, so the decimals are implied in any
                    // culture: 24.25 becomes "2425" before it is filled to 14 with '0'.
                    lines.Add(line);

                    //----COMPLEMENTO PEDIDO

                    line = "03";

                    //INFORMAÇÕES ADICIONAIS OPCIONAIS
                    line += Functions.PreencheCamposLayout("", 14, '0', true);

                    //INFORMAÇÕES ADICIONAIS OPCIONAIS
                    line += Functions.PreencheCamposLayout("", 14, '0', true);

                    lines.Add(line);

                    //----COMPLEMENTO PEDIDO 2

                    line = "04";

                    //INFORMAÇÕES ADICIONAIS OPCIONAIS
                    line += Functions.PreencheCamposLayout("", 14, '0', true);

                    //INFORMAÇÕES ADICIONAIS OPCIONAIS
                    line += Functions.PreencheCamposLayout("", 14, '0', true);

                    lines.Add(line);

                    //------ITENS

                    foreach (var item in pedido.Itens.Where(x=> x.QuantidadeFaturada > 0))
                    {
                        // Only items with a billed quantity above zero get an 08 line. Price and
                        // discount lose their separator the same way as the total, so 3.25 becomes
                        // "325".
                        line = "08";

                        //CODIGO EAN
                        line += Functions.PreencheCamposLayout(item.ProdCodBI, 10, '0', true);

                        //QUANTIDADE DESPACHADA
                        line += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 5, '0', true);

                        //VALOR MERCADORIA
                        line += Functions.PreencheCamposLayout(item.PrecoLiquido.ToString("0.00").Replace(",", "").Replace(".", ""), 9, '0', true);

                        //DESCONTO
                        line += Functions.PreencheCamposLayout(item.Desconto.ToString("0.00").Replace(",", "").Replace(".", ""), 4, '0', true);

                        lines.Add(line);
                    }

                    // The count uses the same filter as the item loop, so it equals the number of
                    // 08 lines just written for this order.
                    line = "09";

                    //QUANTIDADE DE ITENS
                    line += Functions.PreencheCamposLayout(pedido.Itens.Where(x => x.QuantidadeFaturada > 0).Count().ToString(), 4, '0', true);

                    //NUMERO DO PEDIDO
                    line += Functions.PreencheCamposLayout(pedido.PedCodEDI, 24, '0', true);

                    lines.Add(line);
                }
                #endregion

                #region Arquivo
                // The name is uppercased first so the extension match ignores case, then .TXT or
                // .PED is swapped for a lowercase .ret. For example, pedido.txt becomes
                // PEDIDO.ret. A name with neither extension keeps its uppercased form.
                var filename = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".ret").Replace(".PED", ".ret");
                var filePath = Path.Combine(folder, filename);

                // A false result from GenerateFile skips this return and falls through to null,
                // the same outcome as an exception.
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
                // Only the message is logged, tagged with the EDI code. The exception is not
                // rethrown and the method returns null.
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
    }
}
