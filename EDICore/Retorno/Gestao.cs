/*
 * Writes a fixed-width reply for every order of an incoming EDI file. Each line opens with a
 * four-digit running line number followed by its record type. An order produces a 01 header, one
 * 02 line per item, and a 03 trailer with merchandise and discount totals summed over that order's
 * items. The lines go to Functions.GenerateFile in one call. A new EDIArquivo for the written file
 * is returned, or null if writing fails or anything throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EDICore.Retorno
{
    public class Gestao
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
                    // The sequence number is the count of lines already collected plus one, so it
                    // runs across the whole file rather than restarting per order. An order with
                    // two items takes 0001 to 0004, and the next header gets 0005.
                    line = Functions.PreencheCamposLayout((lines.Count + 1).ToString(), 4, '0', true);

                    //CODIGO TIPO DE REGISTRO
                    line += "01";

                    //CNPJ FARMACIA
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCodBI), 14, '0', true);

                    //DATA HORA EMISSÃO
                    line += DateTime.Now.ToString("ddMMyyyyHHmm");

                    //NUMERO DA REQUISIÇÃO DA DROGARIA
                    line += Functions.PreencheCamposLayout(pedido.PedCodEDI, 6, '0', true);

                    //TIPO PEDIDO
                    line += "1";

                    //NUMERO PEDIDO DE COMPRA DA DISTRIBUIDORA
                    line += Functions.PreencheCamposLayout(pedido.PedCod.ToString(), 10, '0', true);

                    // The header's CNPJ field comes from CliCodBI, the request number from
                    // PedCodEDI in 6 positions, and the purchase order number from PedCod in 10.
                    // The order type is always 1.
                    lines.Add(line);

                    // Per-order accumulators, reset before each order's items are summed.
                    int quantidadePedidos = 0;
                    decimal valorTotalPedidos = 0;
                    decimal valorTotalDescontos = 0;

                    //ITEM
                    foreach (var item in pedido.Itens)
                    {
                        // Each item line takes the next running number, continuing from the header
                        // just added.
                        line = Functions.PreencheCamposLayout((lines.Count + 1).ToString(), 4, '0', true);

                        //CODIGO TIPO DE REGISTRO
                        line += "02";

                        //CODIGO ANTIGO DE FORNECIMENTO DE PRODUTO/EAN13
                        line += Functions.PreencheCamposLayout(item.ProdCodBI, 13, '0', true);

                        //PREÇO UNITÁRIO
                        line += Functions.PreencheCamposLayout(item.PrecoFabrica.ToString("0.00").Replace(".", ","), 13, '0', true);

                        //QUANTIDADE ENVIADA
                        line += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 4, '0', true);

                        //VALOR DOS DESCONTOS
                        line += Functions.PreencheCamposLayout(item.Desconto.ToString("0.00").Replace(".", ","), 9, '0', true);

                        // Price and discount keep two decimals with a comma separator. Any '.' is
                        // turned into ',', so 12.5 becomes "12,50" whether the culture prints a
                        // dot or a comma.
                        lines.Add(line);

                        quantidadePedidos += item.QuantidadeFaturada;
                        // The merchandise total is factory price times billed quantity, so 12.50 ×
                        // 3 adds 37.50. The discount total uses ValorDesconto times quantity,
                        // while the 02 line shows Desconto.
                        valorTotalPedidos += (item.PrecoFabrica * item.QuantidadeFaturada);
                        valorTotalDescontos += (item.ValorDesconto * item.QuantidadeFaturada);
                    }

                    // The trailer takes the next running number. Its client field is CliCodBI in
                    // 10 positions, and its totals use the same comma-decimal form as the item
                    // lines.
                    line = Functions.PreencheCamposLayout((lines.Count + 1).ToString(), 4, '0', true);

                    //CODIGO TIPO DE REGISTRO
                    line += "03";

                    //CÓDIGO DE CLIENTE NA DISTRIBUIDORA/CNPJ
                    line += Functions.PreencheCamposLayout(pedido.CliCodBI, 10, '0', true);

                    //VALOR TOTAL DA MERCADORIA
                    line += Functions.PreencheCamposLayout(valorTotalPedidos.ToString("0.00").Replace(".", ","), 10, '0', true);

                    //VALOR TOTAL DOS DESCONTOS
                    line += Functions.PreencheCamposLayout(valorTotalDescontos.ToString("0.00").Replace(".", ","), 10, '0', true);

                    //PERCENTUAL MÉDIO GERAL
                    line += Functions.PreencheCamposLayout("", 4, '0', true); //porcentagem de desconto [não está implementado]

                    lines.Add(line);
                }
                #endregion

                #region Arquivo
                // The uppercased name has .TXT or .PED swapped for .RET, so pedido.txt becomes
                // PEDIDO.RET.
                var filename = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".RET").Replace(".PED", ".RET");
                var filePath = Path.Combine(folder, filename);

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
                // Any exception is logged by message only, and the method returns null.
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
    }
}
