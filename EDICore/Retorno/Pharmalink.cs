using System;
using System.Collections.Generic;

namespace EDICore.Retorno
{
    /// <summary>
    /// Builds the Pharmalink return file: records 01 to 05 per order, one 06 per item, then a
    /// closing 07.
    /// </summary>
    public class Pharmalink
    {
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> linhas = new List<string>();
                string tipoRegistro = string.Empty;
                foreach (Pedido p in ediarquivo.Pedidos)
                {
                    //Cabeçalho
                    tipoRegistro = "01";
                    tipoRegistro += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(p.CliCNPJ), 14, '0', true);
                    // The EDI order code fills both 8-digit fields with the same value,
                    // zero-padded on the left.
                    tipoRegistro += Functions.PreencheCamposLayout(p.PedCodEDI, 8, '0', true);
                    tipoRegistro += Functions.PreencheCamposLayout(p.PedCodEDI, 8, '0', true);
                    tipoRegistro += "0";//Tipo de pedido
                    linhas.Add(tipoRegistro);
                    //Segundo registro
                    tipoRegistro = "02";
                    // Date is written day first (ddMMyyyy), unlike the Winner layout's yyyyMMdd,
                    // and it is the generation date.
                    tipoRegistro += System.DateTime.Now.ToString(@"ddMMyyyy");
                    // The filler fields pad each record to a fixed width: 2 + 8 + 23 gives 33
                    // characters, the same as records 04, 05 and 07 (2 + 31).
                    tipoRegistro += Functions.PreencheCamposLayout("", 23, '0', true);
                    linhas.Add(tipoRegistro);
                    //Terceiro registro
                    tipoRegistro = "03";
                    tipoRegistro += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(p.DistCNPJ), 14, '0', true);
                    tipoRegistro += Functions.PreencheCamposLayout("", 17, '0', true);
                    linhas.Add(tipoRegistro);
                    //Quarto registro
                    tipoRegistro = "04";
                    tipoRegistro += Functions.PreencheCamposLayout("", 31, '0', true);
                    linhas.Add(tipoRegistro);
                    //Quinto registro
                    tipoRegistro = "05";
                    tipoRegistro += Functions.PreencheCamposLayout("", 31, '0', true);
                    linhas.Add(tipoRegistro);
                    /*Itens*/
                    foreach (PedidoItem i in p.Itens)
                    {
                        //Registros de itens
                        tipoRegistro = "06";
                        tipoRegistro += Functions.PreencheCamposLayout(i.ProdEAN, 13, '0', true);
                        // Billed quantity gets only 4 digits.
                        tipoRegistro += Functions.PreencheCamposLayout(i.QuantidadeFaturada.ToString(), 4, '0', true);
                        tipoRegistro += Functions.PreencheCamposLayout("", 11, '0', true);
                        // Items flagged as not registered bypass the code mapping. Layout 20
                        // reports "21" and every other layout reports "11".
                        if (i.NaoCadastrado)
                        {
                            i.MNACodRet = ediarquivo.EDI.EDILayoutCod == 20 ? "21" : "11";
                        }
                        else
                        {
                            i.MNACodRet = DeParaMNACod(i.MNACod);
                        }
                        tipoRegistro += Functions.PreencheCamposLayout(i.MNACodRet, 2, '0', true);
                        // Status is 1 when billed equals ordered, 2 when some but not all was
                        // billed, and 3 when nothing was billed. For example, 5 of 10 gives 2.
                        if (i.QuantidadeFaturada > 0)
                        {
                            if (i.QuantidadeFaturada == i.Quantidade)
                            {
                                tipoRegistro += "1";//Atendido
                            }
                            else
                            {
                                tipoRegistro += "2";//Atendido Parcialmente
                            }
                        }
                        else
                        {
                            tipoRegistro += "3";//Não Atendido
                        }
                        linhas.Add(tipoRegistro);
                    }

                    /*Sexto registro*/
                    tipoRegistro = "07";
                    tipoRegistro += Functions.PreencheCamposLayout("", 31, '0', true);
                    linhas.Add(tipoRegistro);
                }
                // The name is uppercased before replacement, so both ".txt" and ".ped" become
                // ".ret", and the rest of the name ends up uppercase.
                string arquivo = ediarquivo.NomeArquivoOriginal.ToUpper().Replace(".TXT", ".ret").Replace(".PED", ".ret");
                string caminhoArq = System.IO.Path.Combine(folder, arquivo);
                if (Functions.GenerateFile(linhas, caminhoArq, ediarquivo.EDI.EDICod))
                {
                    // The status is always 3 here, whatever the order statuses are.
                    return new EDIArquivo { NomeArquivo = arquivo, NomeArquivoOriginal = arquivo, CaminhoArquivo = caminhoArq, StatusArqCodOrigem = 3 };
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }
            return null;
        }

        /// <summary>
        /// Same idea as the Winner mapping, but the tables differ: here 17 reports "11" instead of
        /// "18", and 30 reports "01".
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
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
                    codRetorno = "51";
                    break;
                case 4://EAN no desconto seletivo, fora do prazo de venda
                case 12://aliquota igual a zero
                case 13://IPI maior que 1
                case 14://Produto com desconto seletivo fora da validade
                case 15://Produto é inativo
                case 17:
                case 18://EAN no desconto seletivo, fora do prazo de venda
                    codRetorno = "11";
                    break;
                case 5://CNPJ inativo
                    codRetorno = "12";
                    break;
                case 7://Cliente sem nenhuma compra
                case 29://Cliente do grupo, não atendido pelo distribuidor
                    codRetorno = "09";
                    break;
                case 8://Cliente bloqueado para pedidos no EDI
                    codRetorno = "51";
                    break;
                case 9://Produto sem saldo para estoque flex
                case 19://Produto não disponível ou inativo na tabela de preço
                    codRetorno = "03";
                    break;
                case 10://Produto não disponível na tabela de quantidade
                    codRetorno = "04";
                    break;
                case 11://Preço atual difere do tabelado
                case 16://Cliente não pode pedir produtos em TP
                case 20://Preço Atual do Produto difere do Tabelado
                case 25://Preco atual nao bate com o tabelado de acordo com a quantidade negociada
                case 26://Preco negociado inativo e o preco atual nao bate com o tabelado
                    codRetorno = "13";
                    break;
                case 21://CNPJ sem limite de crédito
                case 28://Quantidade incompativel para negociação de faixa acumulativa
                    codRetorno = "05";
                    break;
                case 22://Cliente inativo
                case 27://Quantidade incompativel para negociação de faixa simples
                    codRetorno = "06";
                    break;
                case 23://Nao tem preco de acordo com a quantidade
                    codRetorno = "10";
                    break;
                case 24://sem preco de acordo com o codSku`s
                case 30://Produto sem preco de acordo com codSkus e cliente
                case 31://Produto sem preco de acordo com codSkus
                case 32://Produto sem preco de acordo com codSkus
                    codRetorno = "01";//Esse ean deve estar com outra codificação
                    break;
                default:
                    codRetorno = "99";//Outro motivo
                    break;
            }
            return codRetorno;
        }
    }
}
