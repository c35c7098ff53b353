/*
 * Exports two comma-separated reports, each a header row followed by data rows. One lists
 * price-table campaigns from TabelasAtivas and the other lists sold order items from Vendas.
 * Commas are removed from most text fields, and decimals are written with a dot, because the
 * separator is a comma and no quoting is used. Both methods write through Functions.GenerateFile
 * in code page 1252, to a time-stamped name in the given folder. Each returns a new EDIArquivo for
 * that file, or null after a failed write or a caught and logged exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EDICore.Retorno
{
    /// <summary>
    /// Classe responsável por criar os arquivos para o distribuidor RM Farma.
    /// </summary>
    public class RMFarma
    {
        /// <summary>
        /// Cria o arquivo .csv com a tabela de preço.
        /// </summary>
        /// <param name="ediarquivo"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static EDIArquivo GenerateTPFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> lines = new List<string>();

                string line = string.Empty;
                string separador = ",";

                line = "Ean" + separador;
                line += "Campanha" + separador;
                line += "UF" + separador;
                line += "Data Inicial" + separador;
                line += "Data Final" + separador;
                line += "Preço" + separador;
                line += "OL" + separador;
                line += "Qtd Mínima" + separador;
                line += "Qtd Máxima" + separador;
                line += "Preço Fábrica" + separador;
                line += "% Desconto" + separador;
                line += "Preço Final";
                lines.Add(line);

                foreach (var tabela in ediarquivo.TabelasAtivas)
                {
                    foreach (var item in tabela.Produtos)
                    {
                        // A product gets one row per matching state only when the table's Tipo is
                        // 3 or more; otherwise the query is empty and the single fallback row
                        // below is written instead. An item whose Estado.EstCod is 0 matches every
                        // state listed for its product, while any other value matches only that
                        // state.
                        var estados = tabela.Produtos_Estados.Where(x => tabela.Tipo >= 3 && x.ProdCod == item.Produto.ProdCod && (item.Estado.EstCod == 0 || item.Estado.EstCod == x.EstCod));

                        foreach (var produto_estado in estados)
                        {
                            // Removing the separator from each text value keeps it inside one
                            // column.
                            line = item.Produto.EAN.Replace(separador, "") + separador;
                            line += tabela.Nome.Replace(separador, "") + separador;
                            line += produto_estado.EstNome.Replace(separador, "") + separador;
                            line += tabela.DataInicial.ToString("dd/MM/yyyy HH:mm") + separador;
                            line += tabela.DataFinal.ToString("dd/MM/yyyy HH:mm") + separador;
                            // ToString("0.00") follows the current culture, which may use a comma
                            // as the decimal mark, so every number is switched to a dot before it
                            // is written.
                            line += item.PrecoVenda.ToString("0.00").Replace(",", ".") + separador;
                            line += ((tabela.EDIEnvCod > 0) ? "S" : "N") + separador;
                            line += item.QtdMinimaObrigatoria.ToString() + separador;
                            line += item.QtdMaxima.ToString() + separador;
                            line += produto_estado.Preco.ToString("0.00").Replace(",", ".") + separador;
                            line += item.PercentualDesconto.ToString("0.00").Replace(",", ".") + separador;

                            // The final price starts from PrecoVenda, falls back to the state's
                            // price when PrecoVenda is zero, then has the discount taken off,
                            // rounded to cents. For example, 20.00 at 15% gives 20.00 − 3.00 =
                            // 17.00, and 19.99 at 12.5% gives 19.99 − 2.50 = 17.49.
                            decimal preco = item.PrecoVenda;
                            if (preco == 0)
                                preco = produto_estado.Preco;

                            if (preco > 0 && item.PercentualDesconto > 0)
                                preco -= Math.Round(preco * (item.PercentualDesconto / 100.00m), 2);

                            line += preco.ToString("0.00").Replace(",", ".");

                            lines.Add(line);
                        }

                        // estados is a deferred query, so Count() runs the filter again. The count
                        // is zero exactly when the loop above wrote no row for this product.
                        if (estados.Count() == 0)
                        {
                            // In the fallback row the state name comes from the item, the factory
                            // price is fixed at 0.00, and the final price uses PrecoVenda only, so
                            // a zero PrecoVenda stays 0.00.
                            line = item.Produto.EAN.Replace(separador, "") + separador;
                            line += tabela.Nome.Replace(separador, "") + separador;
                            line += item.Estado.Nome.Replace(separador, "") + separador;
                            line += tabela.DataInicial.ToString("dd/MM/yyyy HH:mm") + separador;
                            line += tabela.DataFinal.ToString("dd/MM/yyyy HH:mm") + separador;
                            line += item.PrecoVenda.ToString("0.00").Replace(",", ".") + separador;
                            line += ((tabela.EDIEnvCod > 0) ? "S" : "N") + separador;
                            line += item.QtdMinimaObrigatoria.ToString() + separador;
                            line += item.QtdMaxima.ToString() + separador;
                            line += "0.00" + separador;
                            line += item.PercentualDesconto.ToString("0.00").Replace(",", ".") + separador;

                            decimal preco = item.PrecoVenda;

                            if (preco > 0 && item.PercentualDesconto > 0)
                                preco -= Math.Round(preco * (item.PercentualDesconto / 100.00m), 2);

                            line += preco.ToString("0.00").Replace(",", ".");

                            lines.Add(line);
                        }
                    }
                }

                // The stamp ends in hundredths of a second, so two files created within the same
                // second get different names.
                var fileName = "campanhas_" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".csv";
                var filePath = System.IO.Path.Combine(folder, fileName);

                // Code page 1252 stores accented header texts such as "Preço" and "Mínima" as
                // single bytes.
                if (Functions.GenerateFile(lines, filePath, ediarquivo.EDI.EDICod, Encoding.GetEncoding(1252)))
                {
                    // No StatusArqCodOrigem is set on this descriptor, unlike the return files.
                    return new EDIArquivo()
                    {
                        NomeArquivo = fileName,
                        NomeArquivoOriginal = fileName,
                        CaminhoArquivo = filePath
                    };
                }

            }
            catch (Exception e)
            {
                Functions.SaveException(e.Message, "GenerateTPFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }

        /// <summary>
        /// Cria o arquivo .csv com o resultado dos pedidos.
        /// </summary>
        /// <param name="ediarquivo"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static EDIArquivo GenerateSellOutFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> lines = new List<string>();

                string line = string.Empty;
                string separador = ",";

                line = "Cód. Pedido" + separador;
                line += "Status" + separador;
                line += "Ean" + separador;
                line += "Campanha" + separador;
                line += "Quantidade" + separador;
                line += "UF" + separador;
                line += "CNPJ" + separador;
                line += "Data Pedido" + separador;
                line += "OL" + separador;
                line += "Preço Fábrica" + separador;
                line += "Desconto" + separador;
                line += "Preço Final" + separador;
                line += "Valor Total";
                lines.Add(line);

                // There is one row per sold item, and each row repeats its order's fields. An
                // order without items adds no rows.
                foreach (PedidoSellOut item in ediarquivo.Vendas)
                {
                    foreach (var produto in item.Itens)
                    {
                        line = item.PedCod.ToString() + separador;
                        line += item.PedStatusNome + separador;
                        line += produto.ProdEAN.Replace(separador, "") + separador;
                        line += item.TPNome.Replace(separador, "") + separador;
                        line += produto.Quantidade.ToString() + separador;
                        line += item.CliUF.Replace(separador, "") + separador;
                        line += item.CliCNPJ.Replace(separador, "") + separador;
                        line += item.Data.ToString("dd/MM/yyyy HH:mm") + separador;
                        line += ((item.EDIEnvCod > 0) ? "S" : "N") + separador;
                        line += produto.PrecoFabrica.ToString("0.00").Replace(",", ".") + separador;
                        line += produto.Desconto.ToString("0.00").Replace(",", ".") + separador;
                        line += produto.PrecoLiquido.ToString("0.00").Replace(",", ".") + separador;
                        // Valor Total is quantity times net price, e.g. 3 × 12.50 = 37.50,
                        // formatted like the other decimals.
                        line += (produto.Quantidade * produto.PrecoLiquido).ToString("0.00").Replace(",", ".");

                        lines.Add(line);
                    }
                }

                // Same timestamp pattern as the price-table file, but with the prefix "pedidos_".
                var fileName = "pedidos_" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".csv";
                var filePath = System.IO.Path.Combine(folder, fileName);

                if (Functions.GenerateFile(lines, filePath, ediarquivo.EDI.EDICod, Encoding.GetEncoding(1252)))
                {
                    return new EDIArquivo()
                    {
                        NomeArquivo = fileName,
                        NomeArquivoOriginal = fileName,
                        CaminhoArquivo = filePath
                    };
                }
            }
            catch (Exception e)
            {
                Functions.SaveException(e.Message, "GenerateSellOutFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
    }
}
