/*
 * Builds outgoing files from an imported EDIArquivo and delivers them. Each Gera* method follows
 * the same steps: ensure the per-EDI working folder exists, pick a generator by EDILayoutCod,
 * stamp the result with origin code, timestamp, TipoArqCod and status, then deliver by
 * TipoTransmissao (1 copies to a configured folder, 2 sends by FTP). The methods differ only in
 * the layouts they accept, the TipoArqCod they stamp and the destination folder they use. Any
 * failure before delivery is logged through Functions.SaveException and yields null, while a
 * delivery failure is logged and the generated file is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EDICore.Retorno
{
    /// <summary>
    /// Dispatches generation of each outgoing file type by EDILayoutCod, stamps the metadata, and
    /// delivers the file by transmission type.
    /// </summary>
    public class Retorno
    {
        /// <summary>
        /// Produces the return file for an imported order file. It returns null when the layout has
        /// no case, when the generator returns null, when any step before delivery throws, or when
        /// the layout 33 web-service send fails.
        /// </summary>
        public static EDIArquivo GeraRetorno(EDIArquivo ediarquivo)
        {
            try
            {
                // The working folder is per EDI, under pathFiles\<EDICod>\retorno, and is created
                // on first use.
                string folder = Functions.pathFiles + "/" + ediarquivo.EDI.EDICod.ToString() + "/retorno";
                // CreateDirectory also creates any missing parent folders, such as the <EDICod>
                // level.
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                // retArq stays null unless a matching case assigns it, and every later step
                // depends on that.
                EDIArquivo retArq = null;
                // Several codes share one generator: for example, 8 and 33 both use Nortadex, and
                // 23, 28 and 58 all use Pharmalink.
                switch (ediarquivo.EDI.EDILayoutCod)
                {
                    // A layout code missing from this switch leaves retArq null, so the method
                    // returns null and no file is created.
                    case 8:
                    case 33:
                        retArq = Nortadex.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 13:
                        retArq = ASASys.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 15:
                    case 66:
                        retArq = PDVLink.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 26:
                    case 65:
                        // Layout 26 passes a 1.05 multiplier to Infarma and layout 65 passes 1.00.
                        // Note that new decimal(1.05) converts from a double literal.
                        decimal mult = new decimal(1.05);
                        if (ediarquivo.EDI.EDILayoutCod == 65)
                            mult = 1.00m;
                        retArq = Infarma.GenerateRetFile(ediarquivo, folder, mult);
                        break;
                    case 16:
                    case 20:
                        retArq = Pharmalink_25.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 23:
                    case 28:
                    case 58:
                        retArq = Pharmalink.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 32:
                        retArq = Gestao.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 35:
                        retArq = Softpharma.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 39:
                        retArq = Consys.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 42:
                    case 67:
                    case 71:
                        retArq = TudoFarma.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 50:
                        retArq = MDLog.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 70:
                        retArq = Linx.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 64:
                        retArq = Winner.GenerateRetFile(ediarquivo, folder);
                        break;
                    case 69:
                        retArq = RCA.GenerateRetFile(ediarquivo, folder);
                        break;
                }
                // A null result skips stamping and delivery and falls through to the final return
                // null.
                if(retArq != null)
                {
                    // This assigns the same EDI instance as the input, not a copy, so changes made
                    // through retArq.EDI are also seen through ediarquivo.EDI.
                    retArq.EDI = ediarquivo.EDI;
                    retArq.Data = DateTime.Now;
                    // Links the generated file to the imported file it answers.
                    retArq.EDIArqCodOrigem = ediarquivo.EDIArqCod;                    
                    // TipoArqCod 2 marks a return file; the other Gera* methods stamp 3 to 7.
                    retArq.TipoArqCod = 2;
                    retArq.Status = 3;
                    // Defaults to 2. For layouts 15, 42, 50 and 71 it becomes 3 only when every
                    // order has status 2 or 4; every other layout gets 3 unconditionally. Any
                    // status the generator set is discarded.
                    retArq.StatusArqCodOrigem = 2;
                    switch (ediarquivo.EDI.EDILayoutCod)
                    {
                        // Example: orders with statuses 2, 4 and 4 leave no matches, so the value
                        // becomes 3. Statuses 2 and 1 leave one match, so it stays 2. A null
                        // Pedidos list throws here, inside the outer try, so the method logs
                        // "GeraRetorno - Geral" and returns null even though a file was generated.
                        case 15:
                        case 42:
                        case 50:
                        case 71:
                            // An empty order list also counts as all 2 or 4, so it gives 3.
                            if(ediarquivo.Pedidos.Where(x=>x.PedStatusCod != 2 && x.PedStatusCod != 4).Count() == 0)
                            {
                                retArq.StatusArqCodOrigem = 3;
                            }
                            break;
                        default:
                            retArq.StatusArqCodOrigem = 3;
                            break;
                    }
                    // Delivery failures are logged but still return the generated file, except
                    // where noted below.
                    try
                    {
                        // The FileInfo is built inside the inner try, so a bad CaminhoArquivo is
                        // logged as a delivery error and the file is still returned.
                        System.IO.FileInfo source = new System.IO.FileInfo(retArq.CaminhoArquivo);
                        // TipoTransmissao values other than 1, 2 and 3 deliver nothing, and the
                        // file stays only in the working folder.
                        if (ediarquivo.EDI.TipoTransmissao == 1)
                        {
                            // Copying overwrites an existing file of the same name in the
                            // destination folder.
                            source.CopyTo(System.IO.Path.Combine(ediarquivo.EDI.EnderecoPastaRetorno, retArq.NomeArquivoOriginal), true);
                        }
                        else if(ediarquivo.EDI.TipoTransmissao ==2)
                        {
                            // The whole stamped retArq is handed over, so the EDI and
                            // NomeArquivoOriginal set above must already be in place; any result
                            // of the send is not checked here.
                            Functions.SendFTPFile(retArq);
                        }
                        else if(ediarquivo.EDI.TipoTransmissao ==3)
                        {
                            // For transmission type 3, only layout 33 sends anything. A failed
                            // send returns null, and any other layout returns the file without
                            // delivering it.
                            if (ediarquivo.EDI.EDILayoutCod == 33) //Nortadex
                            {
                                // Only a false result clears retArq. If the send throws, the catch
                                // below logs it and the file is still returned.
                                if(!Functions.SendWSFileNortadex(ediarquivo.EDI, true, retArq.CaminhoArquivo))
                                {
                                    retArq = null;
                                }                                    
                            }                                
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.SaveException(ex.Message, "RealizaLeitura - Mov-File", null, ediarquivo.EDI.EDICod);
                    }
                    // retArq can be null here only through the layout 33 web-service branch.
                    return retArq;
                }
            }
            catch (Exception ex)
            {
                // Reached on errors in folder creation, generation, stamping or the order-status
                // query.
                Functions.SaveException(ex.Message, "GeraRetorno - Geral", null, ediarquivo.EDI.EDICod);
            }
            return null;
        }
        /// <summary>
        /// Invoice files use TipoArqCod 3 and always get StatusArqCodOrigem 3. Only transmission
        /// types 1 and 2 deliver.
        /// </summary>
        public static EDIArquivo GeraNotaFiscal(EDIArquivo ediarquivo)
        {
            try
            {
                // Invoices are written to the same retorno working folder as return files.
                string folder = Functions.pathFiles + "/" + ediarquivo.EDI.EDICod.ToString() + "/retorno";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                EDIArquivo retArq = null;
                // Only layouts 15, 42, 50 and 71 have an invoice generator, the same set that gets
                // the conditional status in GeraRetorno.
                switch (ediarquivo.EDI.EDILayoutCod)
                {
                    case 15:
                        retArq = PDVLink.GenerateNFFile(ediarquivo, folder);
                        break;
                    case 42:
                    case 71:
                        retArq = TudoFarma.GenerateNFFile(ediarquivo, folder);
                        break;
                    case 50:
                        retArq = MDLog.GenerateNFFile(ediarquivo, folder);
                        break;
                }
                if (retArq != null)
                {
                    retArq.EDI = ediarquivo.EDI;
                    retArq.Data = DateTime.Now;
                    retArq.EDIArqCodOrigem = ediarquivo.EDIArqCod;      
                    retArq.TipoArqCod = 3;
                    retArq.Status = 3;
                    retArq.StatusArqCodOrigem = 3;
                    try
                    {
                        System.IO.FileInfo source = new System.IO.FileInfo(retArq.CaminhoArquivo);
                        if (ediarquivo.EDI.TipoTransmissao == 1)
                        {
                            // The invoice is copied into EnderecoPastaRetorno, the same
                            // destination as return files.
                            source.CopyTo(System.IO.Path.Combine(ediarquivo.EDI.EnderecoPastaRetorno, retArq.NomeArquivoOriginal), true);
                        }
                        else if (ediarquivo.EDI.TipoTransmissao == 2)
                        {
                            Functions.SendFTPFile(retArq);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.SaveException(ex.Message, "GeraNotaFiscal - Mov-File", null, ediarquivo.EDI.EDICod);
                    }
                    return retArq;
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GeraNotaFiscal - Geral", null, ediarquivo.EDI.EDICod);
            }
            // Returned when the layout has no invoice generator, the generator returns null, or
            // setup throws.
            return null;
        }
        /// <summary>
        /// Catalogue files use TipoArqCod 4 and come from layouts 26, 65 and 70. StatusArqCodOrigem
        /// is not set here, so it keeps whatever value the generator gave it.
        /// </summary>
        public static EDIArquivo GeraDicionario(EDIArquivo ediarquivo)
        {
            try
            {
                string folder = Functions.pathFiles + "/" + ediarquivo.EDI.EDICod.ToString() + "/retorno";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                EDIArquivo retArq = null;
                switch (ediarquivo.EDI.EDILayoutCod)
                {
                    case 26:
                    case 65:
                        // Layouts 26 and 65 share one catalogue generator with no multiplier,
                        // unlike their return files.
                        retArq = Infarma.GenerateDicFile(ediarquivo, folder);
                        break;
                    case 70:
                        retArq = Linx.GenerateDicFile(ediarquivo, folder);
                        break;
                }
                if (retArq != null)
                {
                    retArq.EDI = ediarquivo.EDI;
                    retArq.Data = DateTime.Now;
                    retArq.EDIArqCodOrigem = ediarquivo.EDIArqCod;
                    retArq.TipoArqCod = 4;
                    retArq.Status = 3;
                    try
                    {
                        System.IO.FileInfo source = new System.IO.FileInfo(retArq.CaminhoArquivo);
                        if (ediarquivo.EDI.TipoTransmissao == 1)
                        {
                            // The catalogue is copied to EnderecoPastaDicionario rather than the
                            // return folder, and any file with the same name is overwritten.
                            source.CopyTo(System.IO.Path.Combine(ediarquivo.EDI.EnderecoPastaDicionario, retArq.NomeArquivoOriginal), true);
                        }
                        else if (ediarquivo.EDI.TipoTransmissao == 2)
                        {
                            // This overwrites PastaRetornoFTP on the shared EDI object, not on a
                            // copy, so later uses of the same EDI instance will see the catalogue
                            // folder.
                            retArq.EDI.PastaRetornoFTP = ediarquivo.EDI.EnderecoPastaDicionario;
                            // The FTP send receives retArq with its EDI just repointed to the
                            // catalogue folder.
                            Functions.SendFTPFile(retArq);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.SaveException(ex.Message, "GeraDicionario - Mov-File", null, ediarquivo.EDI.EDICod);
                    }
                    return retArq;
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GeraDicionario - Geral", null, ediarquivo.EDI.EDICod);
            }
            // Returned when no catalogue generator matched, the generator returned null, or setup
            // threw.
            return null;
        }
        /// <summary>
        /// Stock files use TipoArqCod 5, and only layout 15 produces one.
        /// </summary>
        public static EDIArquivo GeraEstoque(EDIArquivo ediarquivo)
        {
            try
            {
                string folder = Functions.pathFiles + "/" + ediarquivo.EDI.EDICod.ToString() + "/retorno";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                EDIArquivo retArq = null;
                switch (ediarquivo.EDI.EDILayoutCod)
                {
                    case 15:
                        // Unlike GeraRetorno and GeraNotaFiscal, StatusArqCodOrigem is never set
                        // here, so the generator's value stands.
                        retArq = PDVLink.GenerateEstFile(ediarquivo, folder);
                        break;
                }
                if (retArq != null)
                {
                    retArq.EDI = ediarquivo.EDI;
                    retArq.Data = DateTime.Now;
                    retArq.EDIArqCodOrigem = ediarquivo.EDIArqCod;
                    retArq.TipoArqCod = 5;
                    retArq.Status = 3;
                    try
                    {
                        System.IO.FileInfo source = new System.IO.FileInfo(retArq.CaminhoArquivo);
                        if (ediarquivo.EDI.TipoTransmissao == 1)
                        {
                            // Stock files are copied to EnderecoPastaEstoque and overwrite any
                            // file with the same name.
                            source.CopyTo(System.IO.Path.Combine(ediarquivo.EDI.EnderecoPastaEstoque, retArq.NomeArquivoOriginal), true);
                        }
                        else if (ediarquivo.EDI.TipoTransmissao == 2)
                        {
                            // This also changes the shared EDI object's FTP folder.
                            retArq.EDI.PastaRetornoFTP = ediarquivo.EDI.EnderecoPastaEstoque;
                            Functions.SendFTPFile(retArq);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.SaveException(ex.Message, "GeraEstoque - Mov-File", null, ediarquivo.EDI.EDICod);
                    }
                    return retArq;
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GeraEstoque - Geral", null, ediarquivo.EDI.EDICod);
            }
            // Returned when the layout is not 15, the generator returns null, or setup throws.
            return null;
        }
        /// <summary>
        /// Price list files use TipoArqCod 6 and come only from layout 68.
        /// </summary>
        public static EDIArquivo GeraTabelasPreco(EDIArquivo ediarquivo)
        {
            try
            {
                string folder = Functions.pathFiles + "/" + ediarquivo.EDI.EDICod.ToString() + "/retorno";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                EDIArquivo retArq = null;
                switch (ediarquivo.EDI.EDILayoutCod)
                {
                    case 68:
                        // Layout 68 is handled here and in GeraVendas, and both write into the
                        // same retorno folder.
                        retArq = RMFarma.GenerateTPFile(ediarquivo, folder);
                        break;
                }
                if (retArq != null)
                {
                    retArq.EDI = ediarquivo.EDI;
                    retArq.Data = DateTime.Now;
                    retArq.EDIArqCodOrigem = ediarquivo.EDIArqCod;
                    retArq.TipoArqCod = 6;
                    retArq.Status = 3;
                    try
                    {
                        System.IO.FileInfo source = new System.IO.FileInfo(retArq.CaminhoArquivo);
                        if (ediarquivo.EDI.TipoTransmissao == 1)
                        {
                            // Price lists go to EnderecoPastaTabelaPreco, and StatusArqCodOrigem
                            // keeps whatever value the generator set.
                            source.CopyTo(System.IO.Path.Combine(ediarquivo.EDI.EnderecoPastaTabelaPreco, retArq.NomeArquivoOriginal), true);
                        }
                        else if (ediarquivo.EDI.TipoTransmissao == 2)
                        {
                            // This also changes the shared EDI object's FTP folder.
                            retArq.EDI.PastaRetornoFTP = ediarquivo.EDI.EnderecoPastaTabelaPreco;
                            Functions.SendFTPFile(retArq);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.SaveException(ex.Message, "GeraTabelasPreco - Mov-File", null, ediarquivo.EDI.EDICod);
                    }
                    return retArq;
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GeraTabelasPreco - Geral", null, ediarquivo.EDI.EDICod);
            }
            // Returned when the layout is not 68, the generator returns null, or setup throws.
            return null;
        }
        /// <summary>
        /// Sales files use TipoArqCod 7 and come only from layout 68.
        /// </summary>
        public static EDIArquivo GeraVendas(EDIArquivo ediarquivo)
        {
            try
            {
                string folder = Functions.pathFiles + "/" + ediarquivo.EDI.EDICod.ToString() + "/retorno";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                EDIArquivo retArq = null;
                switch (ediarquivo.EDI.EDILayoutCod)
                {
                    case 68:
                        // A second layout 68 generator, this one for sell-out data.
                        retArq = RMFarma.GenerateSellOutFile(ediarquivo, folder);
                        break;
                }
                if (retArq != null)
                {
                    retArq.EDI = ediarquivo.EDI;
                    retArq.Data = DateTime.Now;
                    retArq.EDIArqCodOrigem = ediarquivo.EDIArqCod;
                    retArq.TipoArqCod = 7;
                    retArq.Status = 3;
                    try
                    {
                        System.IO.FileInfo source = new System.IO.FileInfo(retArq.CaminhoArquivo);
                        if (ediarquivo.EDI.TipoTransmissao == 1)
                        {
                            // Sales files go to EnderecoPastaVendas, and StatusArqCodOrigem keeps
                            // the generator's value.
                            source.CopyTo(System.IO.Path.Combine(ediarquivo.EDI.EnderecoPastaVendas, retArq.NomeArquivoOriginal), true);
                        }
                        else if (ediarquivo.EDI.TipoTransmissao == 2)
                        {
                            // This also changes the shared EDI object's FTP folder.
                            retArq.EDI.PastaRetornoFTP = ediarquivo.EDI.EnderecoPastaVendas;
                            Functions.SendFTPFile(retArq);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.SaveException(ex.Message, "GeraVendas - Mov-File", null, ediarquivo.EDI.EDICod);
                    }
                    return retArq;
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(ex.Message, "GeraVendas - Geral", null, ediarquivo.EDI.EDICod);
            }
            // Returned when the layout is not 68, the generator returns null, or setup throws.
            return null;
        }
    }
}
