using System;
using System.Collections.Generic;

namespace EDICore.Retorno
{
    /// <summary>
    /// Builds the return file for the Winner layout: one type 1 and one type 2 record per order,
    /// then one type 3 record per item, all tagged with the order code.
    /// </summary>
    public class Winner
    {
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> linhas = new List<string>();
                string tipoRegistro = string.Empty;
                // Starts at 3 and drops to 2 as soon as any order has a status code above 4; the
                // caller overwrites this value later for this layout.
                int statusArquivo = 3;
                foreach (Pedido p in ediarquivo.Pedidos)
                {
                    // Checked once per order, so a single order above 4 marks the whole file as 2.
                    if (p.PedStatusCod > 4)
                        statusArquivo = 2;
                    /*Cabeçalho*/
                    tipoRegistro = "1";
                    // CNPJ is stripped of formatting and left-padded with zeros to 14 digits.
                    tipoRegistro += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(p.CliCNPJ), 14, '0', true);
                    // The EDI order code and the supplier order code are padded with spaces to 20
                    // characters.
                    tipoRegistro += Functions.PreencheCamposLayout(p.PedCodEDI, 20, ' ', false);
                    tipoRegistro += Functions.PreencheCamposLayout(p.PedCodFornecedor.ToString(), 20, ' ', false);
                    tipoRegistro += Functions.PreencheCamposLayout(p.PedCod.ToString(), 10, '0', true);
                    tipoRegistro += "0";//Tipo de pedido
                    linhas.Add(tipoRegistro);
                    /*Cabeçalho*/
                    tipoRegistro = "2";
                    // Uses the generation date, not the order date, so regenerating a file on
                    // another day changes this field.
                    tipoRegistro += System.DateTime.Now.ToString(@"yyyyMMdd");                    
                    tipoRegistro += "00";//Prioridade de Entrega
                    tipoRegistro += Functions.PreencheCamposLayout(p.PedCod.ToString(), 10, '0', true);
                    linhas.Add(tipoRegistro);
                    /*Itens*/
                    foreach (PedidoItem i in p.Itens)
                    {
                        // Only when the rejection code is 0 is the billed quantity forced to the
                        // ordered quantity; any other code keeps whatever billed quantity the item
                        // already carries.
                        if (i.MNACod == 0)
                        {
                            //Sucesso
                            i.QuantidadeFaturada = i.Quantidade;
                        }
                        /*Itens*/
                        tipoRegistro = "3";
                        tipoRegistro += Functions.PreencheCamposLayout(i.ProdEAN, 14, ' ', false);
                        tipoRegistro += Functions.PreencheCamposLayout(i.QuantidadeFaturada.ToString(), 8, '0', true);
                        // The refused quantity is ordered minus billed. For example, 10 ordered
                        // and 7 billed writes 00000003.
                        tipoRegistro += Functions.PreencheCamposLayout((i.Quantidade - i.QuantidadeFaturada).ToString(), 8, '0', true);
                        // The translated code is stored back on the item as well as written, so
                        // later readers of the item see the layout's code.
                        i.MNACodRet = DeParaMNACod(i.MNACod);
                        tipoRegistro += Functions.PreencheCamposLayout(i.MNACodRet, 2, '0', true);
                        tipoRegistro += Functions.PreencheCamposLayout(p.PedCod.ToString(), 10, '0', true);
                        linhas.Add(tipoRegistro);
                    }
                }
                // Only ".TXT" and ".txt" are swapped for ".ret"; a name in mixed case or with
                // another extension keeps its extension, and the return file would then share the
                // input's name.
                string arquivo = ediarquivo.NomeArquivoOriginal.Replace(".TXT", ".ret").Replace(".txt", ".ret");
                string caminhoArq = System.IO.Path.Combine(folder, arquivo);                
                // Returns null when the file is not written, and also when anything above throws;
                // the exception message is logged against the EDI code.
                if (Functions.GenerateFile(linhas, caminhoArq, ediarquivo.EDI.EDICod))
                {                    
                    return new EDIArquivo { NomeArquivo = arquivo, NomeArquivoOriginal = arquivo, CaminhoArquivo = caminhoArq, StatusArqCodOrigem = statusArquivo };
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }
            return null;
        }
        /// <summary>
        /// Maps an internal rejection code to this layout's two-character return code. Several
        /// internal codes share one return code, and unknown codes become "99".
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
            // This initial value is always replaced, because every path through the switch,
            // default included, assigns a code.
            string codRetorno = mnaCod.ToString();
            switch (mnaCod)
            {
                case 0://Sucesso
                    codRetorno = "00";
                    break;
                case 1: //Ean Inválido
                    codRetorno = "01";
                    break;
                case 2: //Codigo Loja Inválido
                    codRetorno = "02";
                    break;
                case 3: //Cliente sem compras nos últimos 365 dias
                    // Codes 3 and 8 both report "51".
                    codRetorno = "51";
                    break;
                case 4://EAN no desconto seletivo, fora do prazo de venda - Não Atende Política de Desconto
                case 12://aliquota igual a zero - Não Atende Política de Desconto
                case 13://IPI maior que 1 - Não Atende Política de Desconto
                case 14://Produto com desconto seletivo fora da validade - Não Atende Política de Desconto
                case 15://Produto é inativo - Não Atende Política de Desconto
                case 18://EAN no desconto seletivo, fora do prazo de venda - Não Atende Política de Desconto
                    codRetorno = "11";
                    break;
                case 17://Produto sem estoque - Indisponibilidade Comercial
                    // Codes 17 and 30 both report "18".
                    codRetorno = "18";
                    break;
                case 5://CNPJ inativo - Não Atende Política de Crédito
                    codRetorno = "12";
                    break;
                case 7://Cliente sem nenhuma compra - Cliente comercialmente bloqueado                
                case 29://Cliente do grupo, não atendido pelo distribuidor - Cliente comercialmente bloqueado
                    codRetorno = "09";
                    break;
                case 8://Cliente bloqueado para pedidos no EDI - Cliente sem compras nos últimos 365 dias
                    codRetorno = "51";
                    break;
                case 9://Produto sem saldo para estoque flex - Preço Fora da Faixa Limite
                case 19://Produto não disponível ou inativo na tabela de preço - Preço Fora da Faixa Limite
                    codRetorno = "03";
                    break;
                case 10://Produto não disponível na tabela de quantidade - Tabela de Preço não Atualizada
                    codRetorno = "04";
                    break;
                case 11://Preço atual difere do tabelado - Cliente não tem permissão para comprar taxado ativo
                case 16://Cliente não pode pedir produtos em TP - Cliente não tem permissão para comprar taxado ativo
                case 20://Preço Atual do Produto difere do Tabelado - Cliente não tem permissão para comprar taxado ativo
                case 25://Preco atual nao bate com o tabelado de acordo com a quantidade negociada - Cliente não tem permissão para comprar taxado ativo
                case 26://Preco negociado inativo e o preco atual nao bate com o tabelado - Cliente não tem permissão para comprar taxado ativo
                    codRetorno = "13";
                    break;
                case 21://CNPJ sem limite de crédito - Faixa de Quantidade por Cliente Excedida
                case 28://Quantidade incompativel para negociação de faixa acumulativa - Faixa de Quantidade por Cliente Excedida
                    codRetorno = "05";
                    break;
                case 22://Cliente inativo - Faixa de Quantidade por Lote Excedida
                case 27://Quantidade incompativel para negociação de faixa simples - Faixa de Quantidade por Lote Excedida
                    codRetorno = "06";
                    break;
                case 23://Nao tem preco de acordo com a quantidade
                    codRetorno = "10";
                    break;
                case 24://sem preco de acordo com o codSku`s
                case 31://Produto sem preco de acordo com codSkus e cliente
                case 32://Produto sem preco de acordo com codSkus
                    // Codes 24, 31 and 32 report "01", the same value as an invalid EAN.
                    codRetorno = "01";
                    break;
                case 30://sinalizado como produto indisponivel no preco fim
                    codRetorno = "18";
                    break;
                default:
                    codRetorno = "99";//Outro motivo                    
                    break;
            }
            return codRetorno;
        }
    }
}
