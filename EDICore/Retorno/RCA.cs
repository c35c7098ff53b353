/*
 * Builds a fixed-width return file for one incoming order file. Each order gets a "1" header
 * record, then one "2" record per item, then a "3" record with totals. All the lines are collected
 * in one list and written by Functions.GenerateFile into the given folder, under a name taken from
 * the original file name. The method returns a new EDIArquivo for the written file. It returns
 * null when the write fails, or when an exception is caught and logged through
 * Functions.SaveException.
 */
using System;
using System.Collections.Generic;

namespace EDICore.Retorno
{
    /// <summary>
    /// Classe responsável por criar os arquivos para o distribuidor RCA.
    /// </summary>
    public class RCA
    {
        /// <summary>
        /// Cria o arquivo de retorno.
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
                    line = "1";

                    long codigoCliente = 0;
                    // The client code comes from the first six characters of the original file
                    // name when the name has at least six, so "001234PEDIDO.TXT" gives 1234. If
                    // those characters don't parse, or parse to zero, the order's CliCodBI is
                    // tried. If that also fails, 0 is written.
                    if (ediarquivo.NomeArquivoOriginal.Length > 5)
                        long.TryParse(ediarquivo.NomeArquivoOriginal.Substring(0, 6).Trim(), out codigoCliente);

                    if (codigoCliente == 0)
                        long.TryParse(item.CliCodBI, out codigoCliente);

                    // Header layout: "1", the client code as a 6-character field filled with '0',
                    // the EDI order number, the current date, a fixed "0", the current time
                    // followed by "00", the internal order number and a closing "00".
                    line += Functions.PreencheCamposLayout(codigoCliente.ToString(), 6, '0', true);
                    line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                    line += DateTime.Now.ToString("ddMMyyyy");
                    line += "0";
                    line += DateTime.Now.ToString("HHmmss") + "00";
                    line += Functions.PreencheCamposLayout(item.PedCod.ToString(), 12, '0', true);
                    line += "00";

                    lines.Add(line);

                    int totalPedidos = 0;
                    int totalFaltas = 0;

                    foreach (var itemItens in item.Itens)
                    {
                        line = "2";

                        string codbi = itemItens.ProdCodBI;

                        // An item without a ProdCodBI is identified by its EAN instead.
                        if (string.IsNullOrEmpty(codbi))
                            codbi = itemItens.ProdEAN;

                        line += Functions.PreencheCamposLayout(codbi, 14, '0', true);
                        line += Functions.PreencheCamposLayout(itemItens.QuantidadeFaturada.ToString(), 5, '0', true);
                        line += Functions.PreencheCamposLayout((itemItens.Quantidade - itemItens.QuantidadeFaturada).ToString(), 5, '0', true);
                        // MNANome is overwritten on the item itself. A not-registered item gets
                        // the fixed text. Otherwise the order's MNATitulo is used when the order's
                        // MNACod is above zero. In any other case the existing name is kept.
                        if (itemItens.NaoCadastrado)
                            itemItens.MNANome = "Produto Não Cadastrado";
                        else if (item.MNACod > 0)
                            itemItens.MNANome = item.MNATitulo;

                        line += Functions.PreencheCamposLayout(itemItens.MNANome, 32, ' ', true);

                        lines.Add(line);

                        // Example: an item with 10 ordered and 8 billed plus an item with 5
                        // ordered and 5 billed put 13 billed and 2 missing in the "3" record.
                        totalPedidos += itemItens.QuantidadeFaturada;
                        totalFaltas += (itemItens.Quantidade - itemItens.QuantidadeFaturada);
                    }


                    line = "3";
                    line += Functions.PreencheCamposLayout(item.PedCodEDI, 12, '0', true);
                    line += Functions.PreencheCamposLayout(item.Itens.Count.ToString(), 5, '0', true);
                    line += Functions.PreencheCamposLayout(totalPedidos.ToString(), 5, '0', true);
                    line += Functions.PreencheCamposLayout(totalFaltas.ToString(), 5, '0', true);

                    lines.Add(line);
                }

                // The name is upper-cased before the replacements, so "abc.txt" becomes "ABC.ret".
                // A name with neither extension is only upper-cased.
                var fileName = (ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".ret").Replace(".PED", ".ret"));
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
    }
}
