/*
 * Produces two fixed-width files for an EDI exchange. GenerateRetFile answers an incoming order
 * file with a 01 header per order and a 02 line per item giving EAN and billed quantity, with no
 * filter on status or quantity. GenerateDicFile lists the products of the file's price table, one
 * line each. Its file name is built from the first represented company's CNPJ. Both hand their
 * lines to Functions.GenerateFile and return a new EDIArquivo for the written file, or null on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EDICore.Retorno
{
    public class Linx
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
                    // Header fields: client CNPJ with formatting removed, client code, the
                    // client's order code in 8 positions, the supplier's order number from PedCod
                    // in 8, then the date and time at generation.
                    line = "01";

                    //CNPJ DO CLIENTE
                    line += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true);

                    //COD. DO CLIENTE
                    line += Functions.PreencheCamposLayout(pedido.CliCodBI, 10, '0', true);

                    //PEDIDO DO CLIENTE
                    line += Functions.PreencheCamposLayout(pedido.PedCodEDI, 8, '0', true);

                    //PEDIDO DA FORNECEDORA
                    line += Functions.PreencheCamposLayout(pedido.PedCod.ToString(), 8, '0', true);

                    //DATA DO RETORNO
                    line += DateTime.Now.ToString("ddMMyyyy");

                    //HORA DO RETORNO
                    line += DateTime.Now.ToString("HHmm");

                    lines.Add(line);

                    //PRODUTOS

                    foreach (var item in pedido.Itens)
                    {
                        // Every item gets a line, including items billed zero.
                        line = "02";

                        //CODIGO EAN
                        line += Functions.PreencheCamposLayout(item.ProdEAN, 13, '0', true);

                        //QUANTIDADE ATENDIDA
                        line += Functions.PreencheCamposLayout(item.QuantidadeFaturada.ToString(), 6, '0', true);

                        lines.Add(line);
                    }
                }
                #endregion

                #region Arquivo
                // The name is uppercased, then .TXT or .PED becomes a lowercase .ret, so
                // pedido.txt becomes PEDIDO.ret.
                var filename = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".ret").Replace(".PED", ".ret");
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

        public static EDIArquivo GenerateDicFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<String> lines = new List<String>();
                string line = string.Empty;

                #region Detalhes
                // Lines carry no record type, only EAN, product code and name. The name uses ' '
                // fill and the false flag, unlike the numeric fields.
                foreach (var produto in ediarquivo.TabelaPreco.Produtos)
                {
                    //CODIGO EAN
                    line = Functions.PreencheCamposLayout(produto.Produto.EAN, 13, '0', true);

                    //COD PRODUTO
                    line += Functions.PreencheCamposLayout(produto.Produto.ProdCod.ToString(), 6, '0', true);

                    //NOME PRODUTO
                    line += Functions.PreencheCamposLayout(produto.Produto.Nome, 50, ' ', false);

                    lines.Add(line);
                }
                #endregion

                #region Arquivo

                //CNPJ DISTRIBUIDOR
                var filename = Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(ediarquivo.TabelaPreco.Representadas[0].CNPJ), 14, '0', true) + "_" + DateTime.Now.ToString("ddMM");

                //UF DO CLIENTE
                if (!string.IsNullOrEmpty(ediarquivo.TabelaPreco.Representadas[0].UF))
                    filename += "_" + ediarquivo.TabelaPreco.Representadas[0].UF;

                // The name is the first represented company's CNPJ, '_' and the day and month of
                // generation, plus '_' and the UF when one is set, then .txt, e.g.
                // 00111222000133_ddMM_SP.txt. An empty Representadas list throws when the name is
                // built and ends in the catch.
                filename += ".txt";

                var filePath = Path.Combine(folder, filename);

                // The returned EDIArquivo leaves StatusArqCodOrigem unset, unlike the order
                // replies, which mark it 3.
                if (Functions.GenerateFile(lines, filePath, ediarquivo.EDI.EDICod))
                    return new EDIArquivo()
                    {
                        NomeArquivo = filename,
                        NomeArquivoOriginal = filename,
                        CaminhoArquivo = filePath
                    };
                #endregion
            }
            catch (Exception ex)
            {
                // Logged under the GenerateDicFile tag, and the method then returns null.
                Functions.SaveException(ex.Message, "GenerateDicFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
    }
}
