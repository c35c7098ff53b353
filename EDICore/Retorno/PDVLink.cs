/*
 * Writes three semicolon-separated text files: an order return, an invoice file and a stock file.
 * Each block opens with a "00" line holding a CNPJ, the current date as ddMMyyyy and the time as
 * HHmmss. GenerateRetFile adds, per order, a "03" line and one "04" line per item, with extra
 * columns and a different file name for the Phoenix_v66 layout. GenerateNFFile adds, per invoice,
 * a "05" line and one "06" line per item, and GenerateEstFile writes one header plus one "09" line
 * per stock item. Each passes its lines to Functions.GenerateFile and returns a new EDIArquivo for
 * the written file, or null after a failed write or a logged exception.
 */
using System;
using System.Collections.Generic;

namespace EDICore.Retorno
{
    public class PDVLink
    {
        #region Retorno
        /// <summary>
        /// Changes the items it writes: MNACodRet is set on every item, and under Phoenix_v66
        /// QuantidadeFaturada may be overwritten with Quantidade.
        /// </summary>
        public static EDIArquivo GenerateRetFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> retItems = new List<string>();
                string lineData = string.Empty;
                // Holds the trimmed EDI code of the last order seen; it ends up in the file name
                // and stays empty when there are no orders.
                string CustCodEDI = string.Empty;
                foreach (var pedido in ediarquivo.Pedidos)
                {
                    //PEDIDO VENDAS
                    CustCodEDI = pedido.PedCodEDI.Trim();

                    // Every order gets its own "00" line, so a file with two orders contains two
                    // header lines.
                    lineData = "00;";
                    //CNPJ DIST
                    lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.DistCNPJ), 14, '0', true) + ";";
                    //DTPROCESSA
                    lineData += DateTime.Now.ToString("ddMMyyyy") + ";";
                    //HRPROCESSA
                    lineData += DateTime.Now.ToString("HHmmss") + ";";

                    retItems.Add(lineData);


                    //CNPJPED
                    lineData = "03;";
                    // Only the CNPJ is padded to a fixed 14 characters; the other fields are
                    // written as they are, and the EDI order code is not trimmed here. The total
                    // has two decimals with ',' turned into '.', so a culture that yields
                    // "1234,50" still writes 1234.50.
                    lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true) + ";";
                    //NUMEDIPED
                    lineData += pedido.PedCodEDI + ";";
                    //CODPED
                    lineData += pedido.PedCod + ";";
                    //DTPROCESSA
                    lineData += DateTime.Now.ToString("ddMMyyyy") + ";";
                    //HRPROCESSA
                    lineData += DateTime.Now.ToString("HHmmss") + ";";
                    //VLTOT
                    lineData += pedido.ValorTotal.ToString("0.00").Replace(",", ".") + ";";
                    //STATUS

                    switch (pedido.PedStatusCod)
                    {
                        // Order status 2 or 4 is written as 3, status 5 as 2, and any other
                        // status, 0 included, as 1.
                        case 2:
                        case 4:
                            lineData += "3";
                            break;
                        case 5:
                            lineData += "2";
                            break;
                        default:
                            lineData += "1";
                            break;
                    }
                    lineData += ";";
                    //ERROCOD
                    switch (pedido.PedStatusCod)
                    {
                        // The error field gets "0" only for statuses 1, 3, 5 and 6; for any other
                        // status it stays empty, so a status-2 order ends in "3;;".
                        case 1:
                        case 3:
                        case 5:
                        case 6:
                            lineData += "0";
                            break;
                    }
                    lineData += ";";

                    retItems.Add(lineData);

                    // Item numbers restart at 1 for each order because the counter is declared
                    // inside the order loop.
                    int item = 0;
                    foreach (var ped_item in pedido.Itens)
                    {
                        //QUANTIDADES
                        //Armazena antes as quantidades originais
                        if (ediarquivo.EDI.EDILayoutCod == (long)Layout.Eventos.Phoenix_v66 && (pedido.PedStatusCod == (long)Status.Eventos.PedidoOK || pedido.PedStatusCod == (long)Status.Eventos.PedidoDivergente) && ped_item.NaoCadastrado == false && ped_item.MNACod == 0)
                        {
                            // Under Phoenix_v66, an order that is OK or divergent reports each
                            // registered item with no reason code as fully billed: the ordered
                            // quantity is copied into QuantidadeFaturada on the item itself, which
                            // then also drives the item status below.
                            ped_item.QuantidadeFaturada = ped_item.Quantidade;
                        }

                        //ITEM

                        item += 1;
                        //CNPJPED
                        lineData = "04;";
                        lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(pedido.CliCNPJ), 14, '0', true) + ";";
                        //NUMEDIPED
                        lineData += pedido.PedCodEDI + ";";
                        //CODITEM
                        lineData += item + ";";
                        //EAN
                        lineData += ped_item.ProdEAN + ";";
                        //QTD
                        lineData += ped_item.QuantidadeFaturada + ";";
                        //STATUS
                        if (ped_item.QuantidadeFaturada == 0)
                        {
                            // Status from billed against ordered: nothing billed gives 3, exactly
                            // the ordered amount gives 1, any other amount gives 2; ordered 10 and
                            // billed 4 gives 2.
                            lineData += "3;";
                        }
                        else if (ped_item.QuantidadeFaturada == ped_item.Quantidade)
                        {
                            lineData += "1;";
                        }
                        else
                        {
                            lineData += "2;";
                        }

                        //MNACOD
                        if (ped_item.NaoCadastrado)
                        {
                            // Unregistered items always report "21", whatever MNACod holds.
                            ped_item.MNACodRet = "21";
                        }
                        else
                        {
                            // The internal code is written as the network's two-digit code.
                            ped_item.MNACodRet = DeParaMNACod(ped_item.MNACod);
                        }
                        lineData += ped_item.MNACodRet + ";";

                        // Phoenix_v66 appends two columns, the net unit price with '.' as decimal
                        // mark and ProdCodBI_Retorno; other layouts end after the reason code.
                        if (ediarquivo.EDI.EDILayoutCod == (long)Layout.Eventos.Phoenix_v66)
                        {
                            //VLUNIREG
                            lineData += ped_item.PrecoLiquido.ToString("0.00").Replace(",",".") + ";";
                            //COD BI
                            lineData += ped_item.ProdCodBI_Retorno + ";";
                        }
                        retItems.Add(lineData);
                    }
                }

                // Default name is "OLRETPED", the current ddMMyyyyHHmmss and the last order's
                // trimmed EDI code; with no orders the code part is empty.
                string fileName = "OLRETPED" + DateTime.Now.ToString("ddMMyyyyHHmmss") + CustCodEDI + ".txt";

                if (ediarquivo.EDI.EDILayoutCod == (long)Layout.Eventos.Phoenix_v66 && ediarquivo.Pedidos.Count > 0)
                {
                    // Under Phoenix_v66 the name joins the first order's unformatted CNPJ with the
                    // last order's code; the count check keeps Pedidos[0] from being read on an
                    // empty list.
                    fileName = Functions.RemoveFormatoCNPJ_CPF(ediarquivo.Pedidos[0].CliCNPJ) + "_" + CustCodEDI + ".txt";
                }

                string filePath = System.IO.Path.Combine(folder, fileName);
                if (Functions.GenerateFile(retItems, filePath, ediarquivo.EDI.EDICod))
                {
                    // Only a successful write produces a result, marked Pendente_Envio; otherwise
                    // the method returns null.
                    return new EDIArquivo { NomeArquivo = fileName, NomeArquivoOriginal = fileName, CaminhoArquivo = filePath, StatusArqCodOrigem = (long)Files.StatusEventos.Pendente_Envio };
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the method name and EDI code, and null is returned.
                Functions.SaveException(ex.Message, "GenerateRetFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
        #endregion
        #region Nota Fiscal
        /// <summary>
        /// CustCodEDI again keeps the trimmed EDI code of the last invoice, used in the file name.
        /// </summary>
        public static EDIArquivo GenerateNFFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> retItems = new List<string>();
                string lineData = string.Empty;
                string CustCodEDI = string.Empty;
                int item;

                foreach (var nota in ediarquivo.NotaFiscals)
                {

                    CustCodEDI = nota.PedCodEDI.Trim();

                    lineData = "00;";
                    //CNPJ DIST
                    lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(nota.DistCNPJ), 14, '0', true) + ";";
                    //DTPROCESSA
                    lineData += DateTime.Now.ToString("ddMMyyyy") + ";";
                    //HRPROCESSA
                    lineData += DateTime.Now.ToString("HHmmss") + ";";

                    retItems.Add(lineData);

                    //CNPJPED
                    lineData = "05;";
                    // The invoice line always carries status 1, and after the total come five
                    // fields that are always "0.00".
                    lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(nota.CliCNPJ), 14, '0', true) + ";";
                    //NUMNFE
                    lineData += nota.Numero + ";";
                    //SERIE
                    lineData += nota.Serie + ";";
                    //NUMEDIPED
                    lineData += nota.PedCodEDI + ";";
                    //CODPED
                    lineData += nota.PedCod + ";";
                    //DTPROCESSA
                    lineData += DateTime.Now.ToString("ddMMyyyy") + ";";
                    //HRPROCESSA
                    lineData += DateTime.Now.ToString("HHmmss") + ";";
                    //STATUS
                    lineData += "1;";
                    //VLTOT
                    lineData += nota.ValorTotal.ToString("0.00").Replace(",", ".") + ";";
                    //VLTOT_ICMSSUBTI
                    lineData += "0.00;";
                    //VLTOT_IPI
                    lineData += "0.00;";
                    //VLTOT_FRETE
                    lineData += "0.00;";
                    //VLTOT_DESCBONIF
                    lineData += "0.00;";
                    lineData += "0.00;";

                    retItems.Add(lineData);

                    // Reset for every invoice, so "06" lines number items from 1 within each
                    // invoice.
                    item = 0;
                    foreach (var nota_item in nota.Itens)
                    {
                        item += 1;
                        // Each item line repeats the invoice's CNPJ, number, series, EDI code and
                        // order code, then quantity, unit and total values with '.' decimals, five
                        // fixed "0.00" fields, the lot, the invoice's ChaveNFe and the discount.
                        lineData = "06;";
                        //CNPJPED
                        lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(nota.CliCNPJ), 14, '0', true) + ";";
                        //NUMNFE
                        lineData += nota.Numero + ";";
                        //SERIE
                        lineData += nota.Serie + ";";
                        //NUMEDIPED
                        lineData += nota.PedCodEDI + ";";
                        //CODPED
                        lineData += nota.PedCod + ";";
                        //NUMITEM
                        lineData += item + ";";
                        //EAN
                        lineData += nota_item.ProdEAN + ";";
                        //QTD
                        lineData += nota_item.QuantidadeFaturada + ";";
                        //VLUNIITEM
                        lineData += nota_item.PrecoFinalUn.ToString("0.00").Replace(",", ".") + ";";
                        //VLTOTITEM
                        lineData += nota_item.ValorTotal.ToString("0.00").Replace(",", ".") + ";";
                        //VLTOT_ICMSSUBTI
                        lineData += "0.00;";
                        //VLTOT_IPI
                        lineData += "0.00;";
                        //VLTOT_FRETE
                        lineData += "0.00;";
                        //VLTOT_DESCBONIF
                        lineData += "0.00;";
                        lineData += "0.00;";
                        //LOTEMED
                        lineData += nota_item.LoteMedicamento + ";";
                        //CHAVE NFE
                        lineData += nota.ChaveNFe + ";";
                        //VLDESC
                        lineData += nota_item.Desconto.ToString("0.00").Replace(",", ".") + ";";

                        retItems.Add(lineData);
                    }
                }

                //cria arquivo

                string fileName = "NF" + DateTime.Now.ToString("ddMMyyyyHHmmss") + CustCodEDI + ".txt";

                // Name is "NF", the current ddMMyyyyHHmmss and the last invoice's trimmed EDI
                // code.
                string filePath = System.IO.Path.Combine(folder, fileName);
                if (Functions.GenerateFile(retItems, filePath, ediarquivo.EDI.EDICod))
                {
                    return new EDIArquivo { NomeArquivo = fileName, NomeArquivoOriginal = fileName, CaminhoArquivo = filePath, StatusArqCodOrigem = (long)Files.StatusEventos.Pendente_Envio };
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateNFFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
        #endregion
        #region Estoque
        /// <summary>
        /// Uses only the first Representada's CNPJ and stock list; an empty Representadas list
        /// throws and the catch returns null. Unlike the other two files, the header and "09" lines
        /// end without a trailing semicolon.
        /// </summary>
        public static EDIArquivo GenerateEstFile(EDIArquivo ediarquivo, string folder)
        {
            try
            {
                List<string> retItems = new List<string>();
                string lineData = string.Empty;

                //cabeçalho
                lineData = "00;";

                lineData += Functions.PreencheCamposLayout(Functions.RemoveFormatoCNPJ_CPF(ediarquivo.TabelaPreco.Representadas[0].CNPJ), 14, '0', true) + ";";

                lineData += DateTime.Now.ToString("ddMMyyyy") + ";";

                lineData += DateTime.Now.ToString("HHmmss");

                retItems.Add(lineData);

                //produtos
                foreach (var item in ediarquivo.TabelaPreco.Representadas[0].Estoque)
                {
                    // Fields are EAN, stock, a fixed 0, DemandaMes and DemandaMes1, all written
                    // without padding.
                    lineData = "09;";

                    //item.EAN

                    lineData += item.EAN + ";";

                    //item.Estoque

                    lineData += item.Estoque + ";";

                    //padrao
                    lineData += "0;";

                    lineData += item.DemandaMes + ";";

                    lineData += item.DemandaMes1;

                    retItems.Add(lineData);
                }//item list

                //cria arquivo

                string fileName = "EST_" + DateTime.Now.ToString("yyyyMMddHHmmssss") + ".txt";

                string filePath = System.IO.Path.Combine(folder, fileName);
                if (Functions.GenerateFile(retItems, filePath, ediarquivo.EDI.EDICod))
                {
                    // Unlike the other two results, this one sets no StatusArqCodOrigem.
                    return new EDIArquivo { NomeArquivo = fileName, NomeArquivoOriginal = fileName, CaminhoArquivo = filePath };
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GenerateEstFile", null, ediarquivo.EDI.EDICod);
            }

            return null;
        }
        #endregion
        #region "Motivos de Não Aceitação"
        /// <summary>
        /// Applied to item codes only when the item is registered. Code 0 gives "00"; any code not
        /// listed, such as 6 or anything above 32, gives "99".
        /// </summary>
        public static string DeParaMNACod(long mnaCod)
        {
            string motivoCodigo = mnaCod.ToString();

            switch (mnaCod)
            {
                case 0:
                    motivoCodigo = "00";
                    break;
                case 1:
                    motivoCodigo = "01";
                    break;
                case 2:
                    motivoCodigo = "02";
                    break;
                case 3:
                    motivoCodigo = "51";
                    break;
                case 4:
                case 12:
                case 13:
                case 14:
                case 15:
                case 17:
                case 18:
                    motivoCodigo = "11";
                    break;
                case 5:
                    motivoCodigo = "12";
                    break;
                case 7:
                case 29:
                    motivoCodigo = "09";
                    break;
                case 8:
                    motivoCodigo = "51";
                    break;
                case 9:
                case 19:
                    motivoCodigo = "03";
                    break;
                case 10:
                    motivoCodigo = "04";
                    break;
                case 11:
                case 16:
                case 20:
                case 25:
                case 26:
                    motivoCodigo = "13";
                    break;
                case 21:
                case 28:
                    motivoCodigo = "05";
                    break;
                case 22:
                case 27:
                    motivoCodigo = "06";
                    break;
                case 23:
                    motivoCodigo = "10";
                    break;
                case 24:
                case 30:
                case 31:
                case 32:
                    motivoCodigo = "01";
                    break;
                default:
                    motivoCodigo = "99";
                    break;
            }

            return motivoCodigo;
        }
        #endregion
    }
}
