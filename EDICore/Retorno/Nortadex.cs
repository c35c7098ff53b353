/*
 * Writes one pipe-delimited line per order, holding either the order's MNA title or a list of its
 * items with billed quantity and an attendance status. The file is named from the generation
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EDICore.Retorno
{
    /// <summary>
    /// Writes the Nortadex reply: one pipe-delimited line per order, starting with the order's EDI
    /// code and ending in a pipe.
    /// </summary>
    public class Nortadex
    {
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<String> lines = new List<String>();
                string linha = string.Empty;

                #region Detalhes
                foreach (var pedido in ediarquivo.Pedidos)
                {
                    linha = pedido.PedCodEDI + "|";

                    #region Itens
                    // An order with MNACod above zero gets its code, an empty field and MNATitulo,
                    // with no item list and no closing pipe.
                    if (pedido.MNACod > 0)
                    {
                        linha += "|" + pedido.MNATitulo;
                    }
                    else
                    {
                        for (int i = 0; i < pedido.Itens.Count; i++)
                        {
                            var item = pedido.Itens[i];

                            // Items are joined by ';' inside a single field, and each item's own
                            // parts are also ';'-separated.
                            if (i > 0)
                                linha += ";";

                            string status = "ATENDIMENTO PARCIAL";
                            // The tests run in order: billed at or above ordered is ATENDIDO, then
                            // zero billed is NÃO ATENDIDO, otherwise the item is partial. Ordered
                            // 5 billed 2 is partial, and ordered 0 billed 0 is ATENDIDO because
                            // the first test wins.
                            if (item.QuantidadeFaturada >= item.Quantidade)
                                status = "ATENDIDO";
                            else if (item.QuantidadeFaturada == 0)
                                status = "NÃO ATENDIDO";

                            linha += item.PICodEDI.ToString() + ";" + item.QuantidadeFaturada.ToString() + ";" + pedido.DistCNPJ + ";" + status;
                        }
                        // An order with no items still gets this closing pipe, giving code||.
                        linha += "|";
                    }
                    #endregion

                    lines.Add(linha);
                }
                #endregion

                #region Arquivo
                // The name comes only from the clock, to the second, not from the incoming file.
                var filename = "FEBF_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + ".txt";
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
    }
}
