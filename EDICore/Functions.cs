/*
 * Moves EDI order files between local folders and remote partners, over FTP or SFTP, a SOAP order
 * service and a GraphQL HTTP API. The FTP and SFTP download and upload methods are chosen by
 * whether the transmission address starts with "SFTP". Downloads keep only names that stay inside
 * the local folder and match the optional order-file prefix, delete each remote file once a local
 * copy exists, and record non-matching names in the shared static list
 * arrNomenclaturaInconsistente. The SOAP orders become pipe-delimited text files, and a return
 * file is sent back line by line. The API orders become Pedido objects, and the API methods share
 * the token stored on the EDI object, regenerating it and retrying when the server answers HTTP
 * 500 with an invalid-token message. Errors are not thrown to callers: they are written through
 * SaveException into dated folders under pathFiles, and success is reported by return value.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;

using Ionic.Zip;

using FluentFTP;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renci.SshNet;

using System.Collections.Specialized;
using System.Text;

using EDICore.WService_Nortadex;
using EDICore.WService_NortadexEnvio;
using System.ServiceModel;
namespace EDICore
{
    public class Functions
    {
        /// <summary>
        /// Root for all EDI folders, relative to the application base directory; SaveException
        /// builds its log folders beneath it, one subfolder per EDI code.
        /// </summary>
        public static string pathFiles = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files/edi");
        /// <summary>
        /// Static and so shared by every EDI and every call: download methods add each remote name
        /// that fails the prefix test and remove it once a later listing matches it. Add does not
        /// check for an existing entry, so a name that fails twice appears twice.
        /// </summary>
        public static List<string> arrNomenclaturaInconsistente = new List<string>();

        /// <summary>
        /// Never throws, because a failure while logging only goes to Debug output. With no file,
        /// entries are appended to FULL.log in the day folder; with a file, the call gets its own
        /// time-stamped subfolder holding a log and a copy of that file.
        /// </summary>
        public static void SaveException(string exceptionMessage, string method, FileInfo file, long ediCod)
        {
            try
            {
                // For ediCod 15 the folder is pathFiles/15/_error_log/year/month/day, with month
                // and day not zero-padded (3, not 03); an ediCod of 0 or less drops the EDI level.
                var path = Path.Combine(pathFiles + (ediCod > 0 ? "/" + ediCod.ToString() : "") + "/_error_log/" + DateTime.Now.Year.ToString() +
                                                            "/" + DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
                // A per-second subfolder keeps each logged file and its log apart from others of
                // the same day.
                if (file != null)
                    path += "/" + DateTime.Now.ToString("HH_mm_ss");

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // Per-file logs are named by the time down to ten-thousandths of a second; all
                // other entries share one FULL.log per day.
                var fileName = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-ffff") + ".log";
                if (file == null)
                    fileName = "FULL.log";

                // Opened in append mode, so FULL.log gathers every entry of the day.
                using (StreamWriter stream = new StreamWriter(Path.Combine(path, fileName), true))
                {
                    // Only the shared FULL.log needs a separator and timestamp, since per-file
                    // logs are already named by time.
                    if (file == null)
                    {
                        stream.WriteLine(string.Empty);
                        stream.WriteLine("--------------------");
                        stream.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                    }
                    stream.WriteLine(@"BLOCO: " + method);
                    stream.WriteLine(@"DESCRIÇÃO DO ERRO: " + exceptionMessage);
                }

                // CopyTo without overwrite throws if that name already exists in the folder; the
                // catch below turns that into Debug output only.
                if (file != null)
                    file.CopyTo(Path.Combine(path, file.Name));
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);
            }
        }

        /// <summary>
        /// Downloads matching files from the EDI's remote folder into localPath and removes the
        /// downloaded ones from the server. An address starting with SFTP in any case is handed to
        /// GetSFTPFiles instead.
        /// </summary>
        public static void GetFTPFiles(EDI edi, string localPath)
        {
            try
            {
                if (edi.CaminhoTransmissao.ToUpper().StartsWith("SFTP"))
                {
                    GetSFTPFiles(edi, localPath);
                    return;
                }

                // Host is taken from CaminhoTransmissao; the port is changed only when it is
                // positive, otherwise the client default stays.
                var ftp = new FtpClient(edi.CaminhoTransmissao);

                if (edi.PortaFTP > 0)
                    ftp.Port = edi.PortaFTP;

                ftp.Credentials = new NetworkCredential(edi.UsuarioFTP, edi.SenhaFTP);
                ftp.Connect();

                // If a configured folder does not exist, the call ends with nothing downloaded and
                // no log entry.
                if (!string.IsNullOrEmpty(edi.PastaEnvioFTP))
                {
                    if (!ftp.DirectoryExists(edi.PastaEnvioFTP))
                        return;

                    ftp.SetWorkingDirectory(edi.PastaEnvioFTP);
                }

                var list = new List<string>();

                // Each entry of the working directory whose name would resolve outside localPath
                // is skipped before the prefix test.
                foreach (FtpListItem item in ftp.GetListing())
                {
                    if (!IsInsideFolder(localPath, item.Name))
                        continue;

                    // Both the name and the prefix are trimmed and upper-cased first, so a prefix
                    // " ped" matches "PED_001.TXT"; with no prefix configured every listed name is
                    // taken.
                    if (string.IsNullOrEmpty(edi.InicialArquivoPedido) || item.Name.Trim().ToUpper().StartsWith(edi.InicialArquivoPedido.Trim().ToUpper()))
                    {
                        list.Add(item.Name);
                        if (arrNomenclaturaInconsistente.Contains(item.Name))
                            arrNomenclaturaInconsistente.Remove(item.Name);
                    }
                    else
                        arrNomenclaturaInconsistente.Add(item.Name);
                }

                // Existing local copies are overwritten and files are verified by checksum; with
                // FtpError.None a single failed file does not throw, and the existence check below
                // decides what is deleted.
                ftp.DownloadFiles(localPath, list, FtpLocalExists.Overwrite, FtpVerify.OnlyChecksum, FtpError.None);

                // A remote file is deleted only when a local file of that name exists after the
                // download.
                foreach (var fname in list)
                {
                    var file = Path.Combine(localPath, fname);
                    if (File.Exists(file))
                        ftp.DeleteFile(fname);
                }

                ftp.Disconnect();
            }
            catch (Exception e)
            {
                // Any exception, including a failed connection or login, is logged to FULL.log and
                // the method returns normally.
                SaveException(e.Message, "GetFTPFiles", null, edi.EDICod);
            }
        }

        /// <summary>
        /// SFTP counterpart of GetFTPFiles, with the same folder, prefix and delete-after-download
        /// rules, applied file by file rather than in one batch.
        /// </summary>
        public static void GetSFTPFiles(EDI edi, string localPath)
        {
            try
            {
                // The whole address is lower-cased and the scheme removed, leaving the host name
                // for SftpClient; the port defaults to 22 when not positive.
                var hostAddress = edi.CaminhoTransmissao.ToLower().Replace("sftp://", "");

                using (SftpClient conn = new SftpClient(hostAddress,
                                                            edi.PortaFTP > 0 ? edi.PortaFTP : 22,
                                                            edi.UsuarioFTP,
                                                            edi.SenhaFTP))
                {
                    conn.Connect();

                    // A relative folder is taken from the working directory, joined with "/"
                    // whatever the local system.
                    if (!string.IsNullOrEmpty(edi.PastaEnvioFTP))
                        conn.ChangeDirectory(edi.PastaEnvioFTP);

                    // Lists the current directory, which is the login folder or the configured
                    // PastaEnvioFTP.
                    var files = conn.ListDirectory(conn.WorkingDirectory);
                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            // Skips names starting with a dot (including . and ..), directories,
                            // and names that would resolve outside localPath.
                            if (!file.Name.StartsWith(".") && !file.IsDirectory && IsInsideFolder(localPath, file.Name))
                            {
                                var localFile = Path.Combine(localPath, file.Name);
                                if (string.IsNullOrEmpty(edi.InicialArquivoPedido) || file.Name.Trim().ToUpper().StartsWith(edi.InicialArquivoPedido.Trim().ToUpper()))
                                {
                                    // File.Create truncates an older file of the same name.
                                    using (Stream fileStream = File.Create(localFile))
                                        conn.DownloadFile(file.Name, fileStream);

                                    // The remote file is deleted only once the local file exists.
                                    if (File.Exists(localFile))
                                        conn.DeleteFile(file.Name);

                                    if (arrNomenclaturaInconsistente.Contains(file.Name))
                                        arrNomenclaturaInconsistente.Remove(file.Name);
                                }
                                else
                                    arrNomenclaturaInconsistente.Add(file.Name);

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Connection, login and transfer errors all end here; files already handled in
                // this call stay downloaded and deleted.
                SaveException(e.Message, "GetSFTPFiles", null, edi.EDICod);
            }
        }

        /// <summary>
        /// Pulls pending orders from the Nortadex order service and writes them as one
        /// pipe-delimited PED_yyyyMMddHHmmss.txt. Returns true only when the service returned at
        /// least one row. That can still be a file with no lines if every order was already
        /// imported.
        /// </summary>
        public static Boolean GetWSFileNortadex(EDI edi, Boolean isIndustria, string localPath)
        {
            Boolean gerouArquivo = false;

            try
            {
                // The client is built from the named endpoint configuration, with its address
                // replaced by CaminhoTransmissao.
                using (WSDistribuidorPedidoSoapClient client = new WSDistribuidorPedidoSoapClient("WSDistribuidorPedidoSoap", edi.CaminhoTransmissao))
                {
                    // The binding comes from configuration and is used as a BasicHttpBinding for
                    // the security and size settings below.
                    BasicHttpBinding httpBinding = client.ChannelFactory.Endpoint.Binding as BasicHttpBinding;
                    // Transport security is switched on when "HTTPS" appears anywhere in the
                    // address, in any case.
                    if (edi.CaminhoTransmissao.ToUpper().Contains("HTTPS"))
                        httpBinding.Security.Mode = BasicHttpSecurityMode.Transport;

                    // Each service call may take up to two minutes before timing out.
                    client.InnerChannel.OperationTimeout = new TimeSpan(0, 2, 0);
                    // The largest size, so large order lists are not rejected by the default
                    // message size limit.
                    httpBinding.MaxReceivedMessageSize = int.MaxValue;

                    object[] arrItens;
                    // isIndustria picks the provider listing, whose rows carry two extra CNPJ
                    // columns, instead of the distributor listing.
                    if (isIndustria)
                        arrItens = client.ListarPedidoProvedorLista(edi.TokenWebService, edi.WSF_ParametroCNPJ, 1);
                    else
                        arrItens = client.ListarPedidoDistribuidorLista(edi.TokenWebService, edi.WSF_ParametroCNPJ, 1);

                    // A null answer is logged as invalid settings or an unavailable service; an
                    // empty array is neither logged nor written to a file.
                    if (arrItens != null)
                    {
                        if (arrItens.Length > 0)
                        {
                            // The name has one-second resolution, so two runs in the same second
                            // write to the same file, and StreamWriter replaces it.
                            var nomeArquivo = "PED_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
                            localPath = Path.Combine(localPath, nomeArquivo);

                            using (StreamWriter w = new StreamWriter(localPath))
                            {
                                if (isIndustria)
                                {
                                    foreach (clsArquivoListaPedidoProvedor linha in arrItens)
                                    {
                                        // Orders whose IDCampanhaPedido is already in
                                        // WSF_PedCodEDI are skipped, so only new orders produce
                                        // lines.
                                        if (edi.WSF_PedCodEDI.Contains(linha.IDCampanhaPedido))
                                            continue;

                                        // Provider line of twelve fields: IDCampanha,
                                        // IDCampanhaPedido, date as ddMMyyyyHHmm, CNPJ, an
                                        // always-empty field, IdentificacaoCampanhaOfertante,
                                        // IDCampanhaPedidoDetalhe, IDPrazo, EAN, Quantidade,
                                        // CNPJDistribuidor and CNPJCentroDistribuicao.
                                        var str = linha.IDCampanha.ToString() + "|";
                                        str += linha.IDCampanhaPedido.ToString() + "|";
                                        str += linha.DataPedido.ToString("ddMMyyyyHHmm") + "|";
                                        str += linha.CNPJ + "|";
                                        str += string.Empty + "|";
                                        str += linha.IdentificacaoCampanhaOfertante + "|";
                                        str += linha.IDCampanhaPedidoDetalhe.ToString() + "|";
                                        str += linha.IDPrazo.ToString() + "|";
                                        str += linha.CodigoEAN + "|";
                                        str += linha.Quantidade.ToString() + "|";
                                        str += linha.CNPJDistribuidor + "|";
                                        str += linha.CNPJCentroDistribuicao;

                                        w.WriteLine(str);
                                    }
                                }
                                else
                                {
                                    foreach (clsArquivoListaPedidoDistribuidor linha in arrItens)
                                    {
                                        if (edi.WSF_PedCodEDI.Contains(linha.IDCampanhaPedido))
                                            continue;

                                        // Distributor line: the same first ten fields as the
                                        // provider line, without the two trailing CNPJ columns and
                                        // ending at Quantidade.
                                        var str = linha.IDCampanha.ToString() + "|";
                                        str += linha.IDCampanhaPedido.ToString() + "|";
                                        str += linha.DataPedido.ToString("ddMMyyyyHHmm") + "|";
                                        str += linha.CNPJ + "|";
                                        str += string.Empty + "|";
                                        str += linha.IdentificacaoCampanhaOfertante + "|";
                                        str += linha.IDCampanhaPedidoDetalhe.ToString() + "|";
                                        str += linha.IDPrazo.ToString() + "|";
                                        str += linha.CodigoEAN + "|";
                                        str += linha.Quantidade.ToString();

                                        w.WriteLine(str);
                                    }
                                }
                            }

                            // Set only after the writer is closed, so true means the file is
                            // complete on disk.
                            gerouArquivo = true;
                        }
                    }
                    else
                        SaveException("Erro durante busca de arquivos do WebService (Nortadex) - Configurações Inválidas / Serviço Indisponível.", "GetWSFileNortadex", null, edi.EDICod);
                }
            }
            catch (Exception ex)
            {
                SaveException(ex.Message, "GetWSFileNortadex - Erro durante busca de arquivos do WebService (Nortadex).", null, edi.EDICod);
            }

            return gerouArquivo;
        }

        /// <summary>
        /// Sends a pipe-delimited return file to the update service at CaminhoTransmissaoRetorno,
        /// one call per line. Returns true once the whole file was read without an exception,
        /// whatever the service answered for each order.
        /// </summary>
        public static Boolean SendWSFileNortadex(EDI edi, Boolean isIndustria, string filePath)
        {
            Boolean enviouArquivo = false;

            try
            {
                using (WSDistribuidorAtualizacaoSoapClient client = new WSDistribuidorAtualizacaoSoapClient("WSDistribuidorAtualizacaoSoap", edi.CaminhoTransmissaoRetorno))
                {
                    BasicHttpBinding httpBinding = client.ChannelFactory.Endpoint.Binding as BasicHttpBinding;
                    if (edi.CaminhoTransmissaoRetorno.ToUpper().Contains("HTTPS"))
                        httpBinding.Security.Mode = BasicHttpSecurityMode.Transport;

                    httpBinding.MaxReceivedMessageSize = int.MaxValue;

                    // The file is read line by line, and each line starting with a positive order
                    // id becomes one service call.
                    FileInfo fileInfo = new FileInfo(filePath);
                    using (StreamReader reader = fileInfo.OpenText())
                    {
                        string linha = reader.ReadLine();
                        while (linha != null)
                        {
                            if (!string.IsNullOrEmpty(linha))
                            {
                                // A line needs at least three fields: the order id, then two
                                // values passed to the service unchanged.
                                var itens = linha.Split(new string[] { "|" }, StringSplitOptions.None);

                                string retorno = string.Empty;
                                int idCampanhaPedido = 0;
                                // A non-numeric, zero or negative first field leaves
                                // idCampanhaPedido at 0 or below, so such lines, a header for
                                // instance, are skipped without a log entry.
                                int.TryParse(itens[0], out idCampanhaPedido);

                                if (idCampanhaPedido > 0)
                                {
                                    if (isIndustria)
                                        retorno = client.AtualizarPedidoPeloProvedor(edi.TokenWebService, edi.WSF_ParametroCNPJ, idCampanhaPedido, itens[1], itens[2]);
                                    else
                                        retorno = client.AtualizarPedidoPeloDistribuidor(edi.TokenWebService, edi.WSF_ParametroCNPJ, idCampanhaPedido, itens[1], itens[2]);

                                    // Any non-empty service reply is logged per order as
                                    // information, not as an error.
                                    if (!string.IsNullOrEmpty(retorno))
                                        SaveException("Retorno WebService  - Pedido " + idCampanhaPedido.ToString() + " (Essa mensagem não é um erro): " + retorno, "SendWSFileNortadex", null, edi.EDICod);
                                }
                            }

                            linha = reader.ReadLine();
                        }
                    }

                    // Also true for an empty file, since reaching here only means no exception
                    // occurred.
                    enviouArquivo = true;
                }
            }
            catch (Exception ex)
            {
                SaveException(ex.Message, "SendWSFileNortadex - Erro durante envio de arquivos ao WebService (Nortadex).", null, edi.EDICod);
            }

            return enviouArquivo;
        }

        /// <summary>
        /// Fetches the orders not yet imported from the GraphQL API and maps them to Pedido objects
        /// with their items. Orders already known in WSF_PedCodEDI are marked as imported on the
        /// API and left out. An expired token is regenerated and the request repeated, up to ten
        /// refreshes.
        /// </summary>
        public static List<Pedido> GetAPIFilesFidelize(EDI edi, string localPath)
        {
            var pedidos = new List<Pedido>();

            try
            {
                // Counts token refreshes across retries of the request.
                int tentativas = 0;

                while (true)
                {
                    try
                    {
                        using (var wb = new WebClient())
                        {
                            //Headers
                            wb.Headers["Authorization"] = "Bearer " + edi.TokenWebService;

                            // Payload 
                            var postData = new NameValueCollection();
                            // The GraphQL text is sent as the form field "query"; UploadValues
                            // posts it form-urlencoded.
                            postData.Add("query", @"{
	                    orders (imported: false) {
		                    data {
			                    id,
			                    order_code,
			                    customer_code,
                                industry_code,
			                    products {
				                    ean,
				                    amount,
				                    discount_percentage
			                    }
		                    }
	                    }
                    }");

                            //Fazendo a requisão..
                            var responseBytes = wb.UploadValues(edi.CaminhoTransmissao, "POST", postData);

                            //Deserializar..
                            var response = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(wb.Encoding.GetString(responseBytes));

                            // Only the top-level "data" key is read; an "errors" key in the
                            // response is ignored here.
                            foreach (var value in response)
                            {
                                if (value.Key == "data")
                                {
                                    var data = (JObject)value.Value;
                                    // If data or orders is missing this throws, and the outer
                                    // catch logs it and returns the orders gathered so far.
                                    var orders = (JArray)data["orders"]["data"];
                                    long countOrderCode = 0;
                                    foreach (var order in orders)
                                    {
                                        var pedido = (JObject)order;
                                        Pedido _pedido = new Pedido();
                                        // order_code is read as an integer and turned back into a
                                        // string so it can be compared with the integer codes in
                                        // WSF_PedCodEDI.
                                        _pedido.PedCodEDI = ((int)pedido["order_code"]).ToString();
                                        // A known order is marked as imported through
                                        // SendQueryAPIFidelize, which may itself refresh the
                                        // token, and is not added to the result.
                                        if (edi.WSF_PedCodEDI.Contains(int.Parse(_pedido.PedCodEDI)))
                                        {
                                            String Query = String.Format(@"mutation setOrderAsImported {{
                                        setOrderAsImported(id: {0}) {{
                                            id
                                            order_code
                                            customer_code
                                            customer_alternative_code
                                        }}
                                    }}", ((int)pedido["id"]).ToString());
                                            SendQueryAPIFidelize(edi, Query);
                                            continue;
                                        }
                                        // PedCod is a running number within this call that counts
                                        // only new orders: with three orders whose first is
                                        // already known, the other two get 1 and 2.
                                        countOrderCode++;
                                        _pedido.PedCod = countOrderCode;
                                        _pedido.CliCNPJ = (string)pedido["customer_code"];
                                        _pedido.PedCodIndustria = (string)pedido["industry_code"];

                                        // The order is added before its items are read, so an item
                                        // that fails to parse still leaves the order, with the
                                        // items read so far, in the returned list.
                                        pedidos.Add(_pedido);

                                        var produtos = (JArray)pedido["products"];
                                        foreach (var produto in produtos)
                                        {
                                            var item = (JObject)produto;

                                            // Itens stays null for an order with no products.
                                            if (_pedido.Itens == null)
                                                _pedido.Itens = new List<PedidoItem>();

                                            PedidoItem _item = new PedidoItem();
                                            _item.ProdEAN = (string)item["ean"];
                                            _item.Quantidade = (int)item["amount"];
                                            // The discount is a decimal, so a fractional
                                            // discount_percentage such as 7.5 is kept as is.
                                            _item.Desconto = (Decimal)item["discount_percentage"];

                                            _pedido.Itens.Add(_item);
                                        }
                                    }
                                }
                            }
                        }

                        // Leaves the retry loop after one complete pass.
                        break;
                    }
                    catch (WebException wex)
                    {
                        // Only an HTTP 500 whose body mentions an invalid token leads to a retry;
                        // every other WebException is logged and ends the loop.
                        if (wex.Status == WebExceptionStatus.ProtocolError)
                        {
                            HttpWebResponse response = (HttpWebResponse)wex.Response;
                            if (response.StatusCode == HttpStatusCode.InternalServerError)
                            {
                                using (var stream = new StreamReader(response.GetResponseStream()))
                                {
                                    var result = stream.ReadToEnd();

                                    if (result.Contains("Invalid_token") || result.Contains("Invalid token"))
                                    {
                                        var newToken = GenerateBearerTokenAPIFidelize(edi);
                                        if (!string.IsNullOrEmpty(newToken))
                                        {
                                            // The new token is stored on the EDI object, so later
                                            // calls with the same object use it as well.
                                            edi.TokenWebService = newToken;

                                            tentativas++;
                                            // After ten refreshes the method gives up and returns
                                            // what it has, without a log entry.
                                            if (tentativas >= 10)
                                                return pedidos;

                                            // Repeats the whole request with the new token.
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        // Also reached when token generation returned an empty string, so no
                        // further retry is made.
                        SaveException(wex.Message, "GetAPIFilesFidelize (WebException) - Erro durante busca de arquivos da API (Fidelize).", null, edi.EDICod);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                SaveException(ex.Message, "GetAPIFilesFidelize - Erro durante busca de arquivos da API (Fidelize).", null, edi.EDICod);
            }

            return pedidos;
        }

        /// <summary>
        /// Posts a GraphQL query and returns the raw response text. On an HTTP 500 it returns the
        /// error body instead, and otherwise an empty string. An invalid-token answer triggers a
        /// token refresh and a retry, up to ten refreshes.
        /// </summary>
        public static string SendQueryAPIFidelize(EDI edi, string query)
        {
            string result = string.Empty;
            int tentativas = 0;

            while (true)
            {
                try
                {
                    using (var wb = new WebClient())
                    {
                        //Headers
                        wb.Headers["Authorization"] = "Bearer " + edi.TokenWebService;

                        // Payload 
                        var postData = new NameValueCollection();
                        postData.Add("query", query);

                        //Fazendo a requisão..
                        var responseBytes = wb.UploadValues(edi.CaminhoTransmissao, "POST", postData);

                        // The JSON is returned unparsed; the break at the end of the loop ends it
                        // after this success.
                        result = wb.Encoding.GetString(responseBytes);
                    }
                }
                catch (WebException wex)
                {
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse response = (HttpWebResponse)wex.Response;
                        if (response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            using (var stream = new StreamReader(response.GetResponseStream()))
                            {
                                // The HTTP 500 body becomes the result, so a caller may receive an
                                // error document instead of data.
                                result = stream.ReadToEnd();

                                if (result.Contains("Invalid_token") || result.Contains("Invalid token"))
                                {
                                    var newToken = GenerateBearerTokenAPIFidelize(edi);
                                    if (!string.IsNullOrEmpty(newToken))
                                    {
                                        edi.TokenWebService = newToken;

                                        tentativas++;
                                        // On the tenth refresh the error is logged and the last
                                        // error body is returned.
                                        if (tentativas >= 10)
                                        {
                                            SaveException(wex.Message, "SendQueryAPIFidelize (WebException) - Erro durante execução de query (" + query + "). Retorno: " + result, null, edi.EDICod);
                                            return result;
                                        }

                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // Any WebException that is not a token refresh is logged and ends the loop.
                    SaveException(wex.Message, "SendQueryAPIFidelize (WebException) - Erro durante execução de query (" + query + "). Retorno: " + result, null, edi.EDICod);
                    break;
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged and fall through to the break, returning
                    // whatever result holds at that point.
                    SaveException(ex.Message, "SendQueryAPIFidelize - Erro durante execução de query (" + query + ").", null, edi.EDICod);
                }

                break;
            }

            return result;
        }

        /// <summary>
        /// Logs in with UsuarioWS and SenhaWS through the createToken mutation and returns the new
        /// token. On any failure it returns an empty string, which the API methods take as a reason
        /// not to retry.
        /// </summary>
        public static string GenerateBearerTokenAPIFidelize(EDI edi)
        {
            string result = string.Empty;

            try
            {
                try
                {
                    using (var wb = new WebClient())
                    {
                        // Payload 
                        var postData = new NameValueCollection();
                        // JsonConvert.ToString quotes and escapes the login and password, so quote
                        // characters in them stay inside the string literals of the mutation.
                        postData.Add("query", @"mutation 
                    createToken {
                        createToken(
                            login: " + JsonConvert.ToString(edi.UsuarioWS) + @",
                            password: " + JsonConvert.ToString(edi.SenhaWS) + @"
                        ) {
                            token
                        } 
                    }");

                        //Fazendo a requisão..
                        var responseBytes = wb.UploadValues(edi.CaminhoTransmissao, "POST", postData);

                        //Deserializar..
                        var response = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(wb.Encoding.GetString(responseBytes));

                        // Top-level keys are scanned: "data" yields the token and stops the scan;
                        // for "errors" the message of each error object is logged.
                        foreach (var value in response)
                        {
                            if (value.Key == "data")
                            {
                                var data = (JObject)value.Value;

                                // A missing or null createToken makes this throw; the outer catch
                                // logs it and the result stays empty.
                                result = data["createToken"]["token"].Value<string>();

                                break;
                            }
                            else if (value.Key == "errors")
                            {
                                var errors = (JArray)value.Value;
                                foreach (var error in errors.Children<JObject>())
                                {
                                    foreach (JProperty prop in error.Properties())
                                    {
                                        if (prop.Name.Equals("message"))
                                        {
                                            SaveException("Erro na geração de token: " + prop.Value.ToString(), "GenerateBearerTokenAPIFidelize (Retorno API) - Erro durante geração de token da API (Fidelize).", null, edi.EDICod);
                                            // Only the first "message" property of each error
                                            // object is logged.
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                catch (WebException wex)
                {
                    // For an HTTP 500 the response body is logged first; the exception message is
                    // logged in every case afterwards.
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse response = (HttpWebResponse)wex.Response;
                        if (response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            using (var stream = new StreamReader(response.GetResponseStream()))
                            {
                                SaveException(stream.ReadToEnd(), "GenerateBearerTokenAPIFidelize (Retorno API) - Erro durante geração de token da API (Fidelize).", null, edi.EDICod);
                            }
                        }
                    }

                    SaveException(wex.Message, "GenerateBearerTokenAPIFidelize (WebException) - Erro durante geração de token da API (Fidelize).", null, edi.EDICod);
                }
            }
            catch (Exception ex)
            {
                SaveException(ex.Message, "GenerateBearerTokenAPIFidelize - Erro durante geração de token da API (Fidelize).", null, edi.EDICod);
            }

            return result;
        }

        /// <summary>
        /// Keeps remote file names from landing outside the local folder. Returns true only when
        /// folder joined with fileName resolves to a path below folder. For folder "/data/in",
        /// "a.txt" resolves to "/data/in/a.txt" and is accepted, while "../x.txt" resolves to
        /// "/data/x.txt" and is rejected. A rooted name replaces the folder in Path.Combine and so
        /// fails unless it lies inside. Any exception, such as one from invalid path characters,
        /// gives false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            try
            {
                // An empty folder means the current directory; the trailing separator stops
                // "/data/in2/x" from matching the base "/data/in".
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var target = Path.GetFullPath(Path.Combine(folder ?? string.Empty, fileName));
                // Compared without regard to case.
                return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the punctuation of a formatted CNPJ or CPF, so "11.111.111/1111-11" becomes
        /// "11111111111111"; a null argument throws.
        /// </summary>
        public static string RemoveFormatoCNPJ_CPF(string cnpj_cpf)
        {
            return cnpj_cpf.Replace(".", "").Replace("/", "").Replace("-", "").Replace("_", "");
        }

        /// <summary>
        /// Fits a value to a fixed-width layout field: it is trimmed, then cut to tamanho
        /// characters from the left, or padded with caractere on the left when esquerda is true and
        /// on the right otherwise. "42" with 5, '0' and true gives "00042"; "ABCDEFG" with 3 gives
        /// "ABC"; null or empty gives tamanho padding characters.
        /// </summary>
        public static string PreencheCamposLayout(string valor, int tamanho, char caractere, bool esquerda)
        {
            if (string.IsNullOrEmpty(valor))
                valor = string.Empty;

            var result = valor.Trim();

            if (result.Length > tamanho)
            {
                result = result.Substring(0, tamanho);
            }
            else if (result.Length < tamanho)
            {
                if (esquerda)
                    result = new string(caractere, tamanho - result.Length) + result;
                else
                    result += new string(caractere, tamanho - result.Length);
            }

            return result;
        }

        /// <summary>
        /// Writes each line to filePath, replacing any existing file, in StreamWriter's default
        /// UTF-8 encoding; on failure it logs and returns false.
        /// </summary>
        public static Boolean GenerateFile(List<string> arrLinhas, string filePath, long ediCod)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(filePath, false))
                {
                    foreach (string linha in arrLinhas)
                    {
                        w.WriteLine(linha);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                SaveException(ex.Message, "GenerateFile", null, ediCod);

                return false;
            }
        }

        /// <summary>
        /// Same as the overload above, but written in the caller's encoding for layouts that need a
        /// particular one.
        /// </summary>
        public static Boolean GenerateFile(List<string> arrLinhas, string filePath, long ediCod, System.Text.Encoding encoding)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(filePath, false, encoding))
                {
                    foreach (string linha in arrLinhas)
                    {
                        w.WriteLine(linha);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                SaveException(ex.Message, "GenerateFile", null, ediCod);

                return false;
            }
        }

        /// <summary>
        /// Uploads the local file at CaminhoArquivo as NomeArquivo into PastaRetornoFTP; an address
        /// starting with SFTP in any case is handed to SendSFTPFile.
        /// </summary>
        public static Boolean SendFTPFile(EDIArquivo arquivo)
        {
            EDI edi = arquivo.EDI;

            try
            {
                if (edi.CaminhoTransmissao.ToUpper().StartsWith("SFTP"))
                {
                    return SendSFTPFile(arquivo);
                }
                else
                {
                    var ftp = new FtpClient(edi.CaminhoTransmissao);

                    if (edi.PortaFTP > 0)
                        ftp.Port = edi.PortaFTP;

                    ftp.Credentials = new NetworkCredential(edi.UsuarioFTP, edi.SenhaFTP);
                    ftp.Connect();

                    // If the return folder does not exist, false is returned without a log entry.
                    if (!string.IsNullOrEmpty(edi.PastaRetornoFTP))
                    {
                        if (!ftp.DirectoryExists(edi.PastaRetornoFTP))
                            return false;

                        ftp.SetWorkingDirectory(edi.PastaRetornoFTP);
                    }

                    // Replaces a remote file of the same name; false means the remote folder is
                    // not created; FtpVerify.Retry repeats the upload when verification fails.
                    ftp.UploadFile(arquivo.CaminhoArquivo, arquivo.NomeArquivo, FtpRemoteExists.Overwrite, false, FtpVerify.Retry);

                    ftp.Disconnect();

                    return true;
                }
            }
            catch (Exception e)
            {
                SaveException(e.Message, "SendFTPFile", null, edi.EDICod);
                return false;
            }
        }

        /// <summary>
        /// SFTP upload; the local file is closed again when it returns.
        /// </summary>
        public static Boolean SendSFTPFile(EDIArquivo arquivo)
        {
            EDI edi = arquivo.EDI;

            try
            {
                // Host and port are derived as in GetSFTPFiles: scheme removed from the
                // lower-cased address, port 22 unless a positive one is set.
                using (SftpClient conn = new SftpClient(edi.CaminhoTransmissao.ToLower().Replace("sftp://", ""),
                                                            edi.PortaFTP > 0 ? edi.PortaFTP : 22,
                                                            edi.UsuarioFTP,
                                                            edi.SenhaFTP))
                {
                    conn.Connect();

                    if (!string.IsNullOrEmpty(edi.PastaRetornoFTP))
                        conn.ChangeDirectory(edi.PastaRetornoFTP);


                    // FileMode.Open throws if the local file does not exist; that is logged below
                    // and false is returned.
                    using (FileStream sourceFile = new FileStream(arquivo.CaminhoArquivo, FileMode.Open))
                    {
                        if (sourceFile != null)
                        {
                            conn.UploadFile(sourceFile, arquivo.NomeArquivo);

                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SaveException(e.Message, "SendSFTPFile", null, edi.EDICod);
            }

            // Reached only after an exception, which was logged above.
            return false;
        }
    }
}
