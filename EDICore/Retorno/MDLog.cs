/*
 * Writes two pipe-delimited reply files for an incoming order file. GenerateRetFile walks the
 * orders and writes a 01 line per order and a 02 line per item with billed and unbilled
 * quantities. It closes each order with a 03 line of counts and sums over that order's items.
 * GenerateNFFile walks the file's invoices instead, writing a 01 line per invoice with its number,
 * series, key and totals, and a 02 line per invoice item. Both collect lines in memory, pass them
 * to Functions.GenerateFile, and return a new EDIArquivo for the written file. They return null
 * when writing fails or an exception is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EDICore.Retorno
{
    public class MDLog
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
                    line = "01|";

                    //Numero do Pedido do Comprador que o  Fornecedor tem que ter como devolutiva
                    line += pedido.PedCodEDI + "|";

                    //CNPJ com 14 caracteres (somente numérico)
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.DistCNPJ), 14, '0', true) + "|";

                    // These add four empty fields, because each appended pipe closes one. After
                    // the CNPJ the line reads CNPJ|||||1| before the client CNPJ.
                    line += "|";
                    line += "|";
                    line += "|";
                    line += "|";

                    //Número do volume deve sempre iniciar com "1" e devem ser independentes uns dos outros. Exemplo: 2 volumes = 1º volume com 1 e o 2ª volume com 2
                    line += "1|";

                    //Codigo do Cliente na Distribuidora (CNPJ)
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);

                    lines.Add(line);

                    // Reset per order. qntdTotal is bumped before each 02 line is built, so it
                    // also serves as that line's sequence number.
                    int qntdTotal = 0;
                    int qntdItensAtendidos = 0;
                    int qntdItensNaoAtendidos = 0;

                    //ITENS

                    foreach (var item in pedido.Itens)
                    {
                        qntdTotal += 1;

                        // An item counts as attended with any billed quantity above zero, even a
                        // partial one.
                        if (item.QuantidadeFaturada > 0)
                            qntdItensAtendidos += 1;
                        else
                            qntdItensNaoAtendidos += 1;

                        line = "02|";

                        //Sequência do Item do Pedido. Enviar sequencialmente: 1,2,3,4,5....cada pedido no arquivo deve ser iniciado com "1" no campo Sequência
                        line += qntdTotal.ToString() + "|";

                        //Identificação do Item no Pedido de compra
                        line += item.ProdEAN + "|";

                        // The billed quantity is followed by the shortfall, ordered minus billed:
                        // ordered 10 and billed 6 writes 6|4|.
                        line += item.QuantidadeFaturada.ToString() + "|";
                        line += (item.Quantidade - item.QuantidadeFaturada).ToString() + "|";

                        //Se "QuantidadeFaturada" = "QuantidadeSolicitada" = vai vazio
                        if (item.QuantidadeFaturada != item.Quantidade)
                        {
                            // MNANome is added as the last field only when billed differs from
                            // ordered. Otherwise the line ends with an empty field after the
                            // trailing pipe.
                            line += item.MNANome;
                        }

                        lines.Add(line);
                    }

                    // Trailer example: items ordered 10 billed 10 and ordered 5 billed 0 give
                    // 03|1|10|1|5. That is one item attended, 10 units billed, one item not
                    // attended and 5 units short.
                    line = "03|";

                    //TOTAL DE ITENS ATENDIDOS DESTE PEDIDO
                    line += qntdItensAtendidos.ToString() + "|";

                    //TOTAL DE SKUS ATENDIDOS DESTE PEDIDO
                    line += pedido.Itens.Sum(x => x.QuantidadeFaturada).ToString() + "|";

                    //TOTAL DE ITENS NÃO ATENDIDOS DESTE PEDIDO
                    line += qntdItensNaoAtendidos.ToString() + "|";

                    //TOTAL DE PRODUTOS NÃO ATENDIDOS (TODOS PRODUTOS DE TODOS ITENS)
                    line += pedido.Itens.Sum(x => x.Quantidade - x.QuantidadeFaturada).ToString();

                    lines.Add(line);
                }

                #endregion

                #region Arquivo
                // The reply name is the incoming name with Ret in front and the extension
                // unchanged.
                var filename = "Ret" + ediarquivo.NomeArquivoOriginal;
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
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        public static EDIArquivo GenerateNFFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<String> lines = new List<String>();
                string line = string.Empty;

                #region Detalhes

                // One header and item block is written per entry in NotaFiscals; the orders are
                // not read here.
                foreach (var nf in ediarquivo.NotaFiscals)
                {
                    line = "01|";
                    line += nf.PedCodEDI + "|";
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(nf.DistCNPJ), 14, '0', true) + "|";
                    line += nf.Numero + "|";
                    line += nf.Serie + "|";
                    line += DateTime.Now.ToString("ddMMyyyy") + "|";
                    line += "|"; //Data E/S = Retorno padrão
                    line += "1|";
                    // Money fields use two decimals with any ',' turned into '.', so 1234.5 writes
                    // 1234.50 in any culture. The invoice total fills several fields.
                    line += nf.ValorTotal.ToString("0.00").Replace(",", ".") + "|";
                    line += nf.ValorTotal.ToString("0.00").Replace(",", ".") + "|";
                    line += nf.ValorTotal.ToString("0.00").Replace(",", ".") + "|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "|"; //""2 Marketplace" = Retorno padrão
                    line += "F|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += nf.ValorTotal.ToString("0.00").Replace(",", ".") + "|";
                    // The sum of billed quantities over this invoice's items is followed by the
                    // invoice count of the whole file, which repeats unchanged on every 01 line.
                    line += nf.Itens.Sum(x => x.QuantidadeFaturada).ToString() + "|";
                    line += ediarquivo.NotaFiscals.Count.ToString() + "|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "0.00|";
                    line += "55|";
                    line += nf.ChaveNFe + "|";
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(nf.CliCNPJ), 14, '0', true);

                    lines.Add(line);

                    foreach (var item in nf.Itens)
                    {
                        //Sempre inicie do primeiro(1)
                        line = "02|1|";
                        // Every item line carries 1 in its second field rather than a running
                        // sequence, followed by the EAN.
                        line += item.ProdEAN + "|";

                        line += "UN|";
                        line += item.QuantidadeFaturada.ToString() + "|";

                        //QntdFaturada = será sempre igual a Quantidade atual. "Qntd UM sobrescrita" não mais será usado no novo formato (vasio)
                        line += "|";

                        //"Codigo Nao conformidade ERP Opentime " / "% desconto Fornecedor" não serão mais usados (vasio)
                        line += "|";

                        // Unit final price, discount and discount value use the same dot-decimal
                        // formatting as the header totals.
                        line += item.PrecoFinalUn.ToString("0.00").Replace(",", ".") + "|";
                        line += item.Desconto.ToString("0.00").Replace(",", ".") + "|";
                        line += item.ValorDesconto.ToString("0.00").Replace(",", ".") + "|";
                        line += "0.00;";
                        line += "0.00;";
                        line += "0.00;";
                        line += "0.00;";
                        line += "0.00;";
                        line += "0.00;";

                        lines.Add(line);
                    }
                }
                #endregion

                #region Arquivo
                // EspNF is prefixed and PedidoCompra is shortened to Compra anywhere in the name,
                // so PedidoCompra123.txt becomes EspNFCompra123.txt.
                var filename = "EspNF" + ediarquivo.NomeArquivoOriginal.Replace("PedidoCompra", "Compra");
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
                // Logged under the GenerateRetFile tag like the order reply, then null is
                // returned.
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
    }
}
