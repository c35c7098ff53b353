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
                string clean = ",";

                line = "Ean" + clean;
                line += "Campanha" + clean;
                line += "UF" + clean;
                line += "Data Inicial" + clean;
                // Deleting the trailing comma or reordering the header columns misaligns every
                // data row, which append values in the same order.
                line += "Data Final" + clean;
                line += "Preço" + clean;
                line += "OL" + clean;
                line += "Qtd Mínima" + clean;
                line += "Qtd Máxima" + clean;
                line += "Preço Fábrica" + clean;
                line += "% Desconto" + clean;
                line += "Preço Final";
                lines.Add(line);

                foreach (var tabela in ediarquivo.TabelasAtivas)
                {
                    foreach (var item in tabela.Produtos)
                    {
                        // Per-state rows are only produced when the table Tipo is 3 or higher; an
                        // item with EstCod 0 matches every state of its product, otherwise only
                        // its own state.
                        var estados = tabela.Produtos_Estados.Where(x => tabela.Tipo >= 3 && x.ProdCod == item.Produto.ProdCod && (item.Estado.EstCod == 0 || item.Estado.EstCod == x.EstCod));

                        foreach (var produto_estado in estados)
                        {
                            // Commas are stripped from text fields so that no value splits into an
                            // extra CSV column.
                            line = item.Produto.EAN.Replace(clean, "") + clean;
                            line += tabela.Nome.Replace(clean, "") + clean;
                            line += produto_estado.EstNome.Replace(clean, "") + clean;
                            line += tabela.DataInicial.ToString("dd/MM/yyyy HH:mm") + clean;
                            line += tabela.DataFinal.ToString("dd/MM/yyyy HH:mm") + clean;
                            // The "0.00" format follows the current culture, so a comma decimal
                            // separator is replaced by a point for the file.
                            line += item.PrecoVenda.ToString("0.00").Replace(",", ".") + clean;
                            line += ((tabela.EDIEnvCod > 0) ? "S" : "N") + clean;
                            line += item.QtdMinimaObrigatoria.ToString() + clean;
                            line += item.QtdMaxima.ToString() + clean;
                            line += produto_estado.Preco.ToString("0.00").Replace(",", ".") + clean;
                            line += item.PercentualDesconto.ToString("0.00").Replace(",", ".") + clean;

                            // A zero sale price falls back to the state factory price before the
                            // discount is applied.
                            decimal preco = item.PrecoVenda;
                            if (preco == 0)
                                preco = produto_estado.Preco;

                            if (preco > 0 && item.PercentualDesconto > 0)
                                preco -= Math.Round(preco * (item.PercentualDesconto / 100.00m), 2);

                            line += preco.ToString("0.00").Replace(",", ".");

                            lines.Add(line);
                        }

                        // When no state row matched, exactly one row is still written for the
                        // item, using the item's own state name and a factory price of 0.00.
                        if (estados.Count() == 0)
                        {
                            line = item.Produto.EAN.Replace(clean, "") + clean;
                            line += tabela.Nome.Replace(clean, "") + clean;
                            line += item.Estado.Nome.Replace(clean, "") + clean;
                            line += tabela.DataInicial.ToString("dd/MM/yyyy HH:mm") + clean;
                            line += tabela.DataFinal.ToString("dd/MM/yyyy HH:mm") + clean;
                            line += item.PrecoVenda.ToString("0.00").Replace(",", ".") + clean;
                            line += ((tabela.EDIEnvCod > 0) ? "S" : "N") + clean;
                            line += item.QtdMinimaObrigatoria.ToString() + clean;
                            line += item.QtdMaxima.ToString() + clean;
                            line += "0.00" + clean;
                            line += item.PercentualDesconto.ToString("0.00").Replace(",", ".") + clean;

                            decimal preco = item.PrecoVenda;

                            // There is no factory price to fall back on here, so a zero sale price
                            // stays zero.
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

                // Code page 1252 keeps accented header text like "Preço" readable; a null return
                // here means the write failed or an exception was logged.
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
                string clean = ",";

                line = "Cód. Pedido" + clean;
                line += "Status" + clean;
                line += "Ean" + clean;
                line += "Campanha" + clean;
                line += "Quantidade" + clean;
                line += "UF" + clean;
                line += "CNPJ" + clean;
                line += "Data Pedido" + clean;
                line += "OL" + clean;
                line += "Preço Fábrica" + clean;
                line += "Desconto" + clean;
                line += "Preço Final" + clean;
                line += "Valor Total";
                lines.Add(line);

                foreach (PedidoSellOut item in ediarquivo.Vendas)
                {
                    foreach (var produto in item.Itens)
                    {
                        line = item.PedCod.ToString() + clean;
                        line += item.PedStatusNome + clean;
                        line += produto.ProdEAN.Replace(clean, "") + clean;
                        line += item.TPNome.Replace(clean, "") + clean;
                        line += produto.Quantidade.ToString() + clean;
                        line += item.CliUF.Replace(clean, "") + clean;
                        line += item.CliCNPJ.Replace(clean, "") + clean;
                        line += item.Data.ToString("dd/MM/yyyy HH:mm") + clean;
                        line += ((item.EDIEnvCod > 0) ? "S" : "N") + clean;
                        line += produto.PrecoFabrica.ToString("0.00").Replace(",", ".") + clean;
                        line += produto.Desconto.ToString("0.00").Replace(",", ".") + clean;
                        line += produto.PrecoLiquido.ToString("0.00").Replace(",", ".") + clean;
                        // Line total is the quantity times the net unit price, e.g. 3 x 12.50 =
                        // 37.50.
                        line += ((decimal)produto.Quantidade * produto.PrecoLiquido).ToString("0.00").Replace(",", ".");

                        lines.Add(line);
                    }
                }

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
