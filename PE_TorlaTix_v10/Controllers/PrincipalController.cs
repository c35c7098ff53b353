/*
 * Synchronises a local SQLite database with a remote service and reports each step to the embedded
 * Chromium page through JavaScript calls. RealizaSincronizacao can refresh the service URLs, then
 * downloads and unpacks a package and passes each of its text lines to ExecutaBulkSql.
 * ExecutaBulkSql replaces one table's rows in its own transaction, queues notifications and
 * fetches the files those rows name. RealizaSincronizacaoPedidosPendentes reuses ExecutaBulkSql
 * for a shorter reply that carries its blocks inline. Static fields carry state between these
 * calls: the key offsets and the order snapshot are set before any block runs, and pedCodIn
 * chooses between full and filtered order deletes. CaminhoDentroDaPasta keeps server-named files
 * inside a given folder, and CarregaLayout sends the stored configuration to the page.
 */
using CefSharp;
using CefSharp.WinForms;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using Ionic.Zip;
using System.IO;
using Newtonsoft.Json;

namespace PE_TorlaTix_v10.Controllers
{
    /// <summary>
    /// Drives the data sync for the embedded web interface. It downloads the sync package, loads
    /// each block into SQLite, rebuilds derived price data, and reports progress and errors through
    /// JavaScript functions in the Chromium browser.
    /// </summary>
    public class PrincipalController
    {
        /// <summary>
        /// Source name passed to Functions logging and query helpers so saved exceptions can be
        /// traced to this class.
        /// </summary>
        private static string strArquivo = "PrincipalController";
        /// <summary>
        /// Offset added to server order keys to build local PedCod values for orders that are not
        /// yet known locally. It holds the highest local PedCod plus one and is recomputed before
        /// each batch.
        /// </summary>
        private static long maxPedCod = 0;
        /// <summary>
        /// Same offset scheme for return orders: the highest local DevPedCod plus one, added to the
        /// server's return key.
        /// </summary>
        private static long maxDevPedCod = 0;
        /// <summary>
        /// Snapshot of orders that already came from the server. Each entry is [PedCod, PedCodPDV,
        /// PedStatusCod]. It lets reimported orders keep their local PedCod and lets status changes
        /// raise notifications.
        /// </summary>
        private static List<List<long>> arrPedCodPDV = new List<List<long>>();
        /// <summary>
        /// Notifications collected while blocks are imported. ExecutaBulkSql saves and clears them
        /// after each block, so they never carry over between blocks.
        /// </summary>
        private static List<Notificacao> arrNotificacoes = new List<Notificacao>();
        /// <summary>
        /// Text placed verbatim inside SQL "IN (...)" lists and sent to the server as strUpdPed.
        /// When empty, order, item and invoice blocks replace every server-originated row.
        /// Otherwise only the listed PedCodPDV values are replaced.
        /// </summary>
        public static string pedCodIn = "";
        /// <summary>
        /// Set when at least one banner file was newly downloaded during the current sync, so
        /// callers can tell the banner list needs redrawing.
        /// </summary>
        public static bool bannerAtualizado = false;
        //Realiza a sincronização dos dados
        public static bool RealizaSincronizacao(string token)
        {
            // Any exception in the steps below is logged, and the method returns false. The
            // finally block always clears the running flag.
            try
            {
                // Drops notifications left over from an earlier run so each run only saves its
                // own.
                PrincipalController.arrNotificacoes.Clear();
                // Marks a sync as running. The outer finally block resets it on every exit path,
                // including early returns.
                frmPrincipal.runningSincroniza = true;
                // Reset at the start so the flag describes only this run. In this class only the
                // banner step that follows block 29 in ExecutaBulkSql sets it back to true, and
                // only when a file was actually fetched.
                PrincipalController.bannerAtualizado = false;

                //Inicia o processo de sincronização dos dados
                if (Functions.urlWService == System.Configuration.ConfigurationManager.AppSettings["urlWService"] + (System.Configuration.ConfigurationManager.AppSettings["urlWService"].EndsWith("/") ? "" : "/"))
                {
                    // The rmt=1 request asks the server which system and service URLs this token
                    // should use. It does not download any data.
                    string sincronizaUrlResponse = Functions.GetHtmlResponse(Functions.urlWService + "ImportaDados.aspx", "PE=1&rmt=1&tkn=" + token);
                    // The lookup request above is only made while Functions.urlWService still
                    // equals the configured urlWService setting with a trailing slash, so once
                    // another URL is active the lookup is skipped. Only a reply starting with OK
                    // is parsed. Any other reply, including an empty one, leaves both URLs
                    // unchanged, and the data request below goes ahead anyway.
                    if (sincronizaUrlResponse.StartsWith("OK"))
                    {
                        // Expected answer: "OK#<system url>#<service url>". With fewer than three
                        // fields, or with either URL empty, the current URLs are kept.
                        string[] colunaSincronizaUrlResponse = sincronizaUrlResponse.Split(new string[] { "#" }, StringSplitOptions.None);
                        // Example: a reply of the form "OK#A#B" splits into three fields, so index
                        // 1 is A and index 2 is B. A bare "OK" gives one field and skips the whole
                        // block, with no error shown.
                        if (colunaSincronizaUrlResponse.Length > 2)
                        {
                            // Field 1 becomes the system URL. Later in this class it is the base
                            // for logos, banners and return-form files under its Content folder.
                            string url_sistema = colunaSincronizaUrlResponse[1];
                            // Field 2 becomes the service URL. It is the base for
                            // ImportaDados.aspx, SincronizaPedido.aspx and the sync_files package
                            // download.
                            string url_webservice = colunaSincronizaUrlResponse[2];
                            if (!String.IsNullOrEmpty(url_sistema) && !String.IsNullOrEmpty(url_webservice))
                            {
                                // Both URLs are normalised to end with "/" because every later
                                // request appends a page or folder name directly.
                                url_webservice += (url_webservice.EndsWith("/") ? "" : "/");
                                url_sistema += (url_sistema.EndsWith("/") ? "" : "/");

                                // The database is updated first, and the in-memory URLs change
                                // only if that write succeeded. This keeps the stored and active
                                // URLs the same across restarts.
                                if (Functions.InsertCommand("UPDATE Configuracao SET URLWebService = '" + url_webservice.Replace("'", "''") + "', URLSistema = '" + url_sistema.Replace("'", "''") + "'", PrincipalController.strArquivo, "RealizaSincronizacao"))
                                {
                                    // Functions.urlWService is reassigned here, so the data
                                    // request built right below already goes to the new service
                                    // address in this same run.
                                    Functions.urlWService = url_webservice;
                                    Functions.urlSistema = url_sistema;
                                }
                            }
                        }
                    }
                }

                // The URL lookup above and the data request here go to the same page. The lookup
                // sends rmt=1, and this request sends the version instead.
                var urlPedidoEletronicoWebservice = Functions.urlWService + "ImportaDados.aspx";
                // Only the major version number is sent, so the server can decide on package
                // layout or forced updates by major release.
                var pedElectronicVersion = Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
                // The token is appended to the form string as it is. Example: an entry assembly
                // with version 10.2.0 sends vs=10.
                var paramPedidoEletronicoWebservice = "PE=1&tkn=" + token + "&vs=" + pedElectronicVersion;
                // An empty result is treated below as a connection failure. An "OK" result carries
                // the package name, and anything else is shown as the server's message.
                var htmlResponsePedidoEletronicoWebservice = Functions.GetHtmlResponse(urlPedidoEletronicoWebservice, paramPedidoEletronicoWebservice);
                // Name of the page-side JavaScript function that receives error text. Only the
                // no-connection, empty-package and server-error paths use it. Exceptions and
                // failed blocks call fnCloseSwal instead and send no text.
                string evaluateScriptError = "fnErrorMsg";
                // If no sync has completed today, errors go to fnErrorMsgSync instead of
                // fnErrorMsg. This lets the page treat the first sync of the day differently. An
                // empty Configuracao table also counts as "not today".
                if (String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM Configuracao WHERE DATE(UltimaSincronizacao) = DATE('NOW', 'LOCALTIME')", PrincipalController.strArquivo, "sync")))
                {
                    evaluateScriptError = "fnErrorMsgSync";
                }

                // An empty response is treated as no connection, and the user is told to check the
                // internet link.
                if (String.IsNullOrEmpty(htmlResponsePedidoEletronicoWebservice))
                {
                    // EvaluateScriptAsync is not awaited, so the method returns false without
                    // waiting for the page to show the message. The outer finally still clears
                    // runningSincroniza.
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync(evaluateScriptError, "Não foi possível estabelecer conexão com o servidor. Por favor, verifique sua conexão com a internet e tente novamente.");
                    return false;
                }
                else if (htmlResponsePedidoEletronicoWebservice.StartsWith("OK"))
                {
                    // Success format is "OK#...#<zip name>#...". The file name is field 2. A
                    // shorter answer throws IndexOutOfRange, and the outer catch turns that into a
                    // false return.
                    string[] col = htmlResponsePedidoEletronicoWebservice.Split(new string[] { "#" }, StringSplitOptions.None);
                    string zippedFile = col[2];
                    // The package and its extracted text file are placed under the data folder of
                    // the process's current working directory, which is not necessarily the
                    // executable's folder.
                    string zippedLocalFile = Path.Combine(Environment.CurrentDirectory, "data/" + zippedFile);
                    // This folder is both the extraction target and the reference folder for the
                    // path checks that follow.
                    string dataDir = Path.Combine(Environment.CurrentDirectory, "data");
                    // The server-supplied name is combined into a local path. It is rejected if it
                    // resolves outside the data folder, for example "..\\x.zip". This happens
                    // before any file is written.
                    if (!CaminhoDentroDaPasta(dataDir, zippedLocalFile))
                        throw new Exception("Nome de arquivo de sincronização inválido.");

                    // The WebClient is disposed after the download. A failed download throws and
                    // ends the sync through the outer catch, before any block has been loaded.
                    using (var client = new WebClient())
                    {
                        // The file is fetched from the sync_files folder under the service URL,
                        // using the name the server returned, and is written to the checked local
                        // path.
                        client.DownloadFile(Functions.urlWService + "sync_files/" + zippedFile, zippedLocalFile);
                    }

                    // Only the first archive entry is extracted. An empty archive makes First()
                    // throw, which ends the sync as a failure.
                    using (var zip = new ZipFile(zippedLocalFile))
                    {
                        ZipEntry entrada = zip.Entries.First();
                        // The entry name is checked the same way, because DotNetZip would
                        // otherwise write wherever the stored path points.
                        if (!CaminhoDentroDaPasta(dataDir, Path.Combine(dataDir, entrada.FileName)))
                            throw new Exception("Nome de arquivo de sincronização inválido.");
                        // Extract receives only the folder. The entry is written under dataDir at
                        // its stored relative path, which the check just above has confined to
                        // that folder.
                        entrada.Extract(dataDir);
                    }

                    // The extracted text file must have the zip's name with ".txt" in place of
                    // ".zip". Replace changes every ".zip" in the full path, not only the
                    // extension. Each line holds one data block.
                    string[] arrSql = File.ReadAllLines(zippedLocalFile.Replace(".zip", ".txt"));

                    // The temporary files are deleted once their lines are in memory. A failed
                    // delete is ignored, so a locked file never aborts the sync.
                    try
                    {
                        // Both deletes share one try. If deleting the zip throws, the text file
                        // delete is skipped and the file is left in the data folder.
                        File.Delete(zippedLocalFile);
                        File.Delete(zippedLocalFile.Replace(".zip", ".txt"));
                    }
                    catch (Exception) { }

                    // An empty package is reported as corrupted data rather than as a successful
                    // empty sync, so local data is left untouched.
                    if (arrSql.Length == 0)
                    {
                        // This early return also skips the dpFile acknowledgement further down, so
                        // the server is not told that this package was used.
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync(evaluateScriptError, "Não foi possível receber os dados de sincronização de maneira íntegra. Por favor, tente novamente mais tarde.");
                        return false;
                    }

                    // Many later statements update Configuracao without a WHERE clause. With no
                    // row present, they would silently change nothing, so a single row holding the
                    // token is created first. Quotes are stripped from the token rather than
                    // doubled.
                    if (String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM Configuracao", PrincipalController.strArquivo, "ExecutaBulkSql")))
                    {
                        if (!Functions.InsertCommand("INSERT INTO Configuracao (Token) VALUES ('" + token.Replace("'", "") + "')", PrincipalController.strArquivo, "ExecutaBulkSql"))
                            throw new Exception("Erro ao iniciar configuração do banco de dados.");
                    }

                    // The reset before TryParse makes the fallback explicit. With an offset of 0,
                    // a new server order's PedCod equals its raw server key.
                    PrincipalController.maxPedCod = 0;
                    // Example: if the highest local PedCod is 40, maxPedCod becomes 41, and a new
                    // server order with key 3 is stored as PedCod 44. With no orders, IFNULL makes
                    // it 1. If parsing fails, the value stays at 0.
                    long.TryParse(Functions.ReturnString("SELECT IFNULL((SELECT PedCod FROM Pedido ORDER BY PedCod DESC LIMIT 1), 0) + 1", PrincipalController.strArquivo, "ExecutaBulkSql"), out PrincipalController.maxPedCod);

                    // Blocks 44 and 45 both add this same offset. It is set once here for the
                    // whole package, so a return and its items resolve to the same DevPedCod.
                    PrincipalController.maxDevPedCod = 0;
                    // Same rule for returns: the highest DevPedCod plus one, or 1 when the table
                    // is empty.
                    long.TryParse(Functions.ReturnString("SELECT IFNULL((SELECT DevPedCod FROM DevolucaoPedido ORDER BY DevPedCod DESC LIMIT 1), 0) + 1", PrincipalController.strArquivo, "ExecutaBulkSql"), out PrincipalController.maxDevPedCod);

                    // A full sync always replaces every server-originated order. Clearing the list
                    // makes blocks 24, 25 and 32 use their delete-all branch.
                    PrincipalController.pedCodIn = String.Empty;
                    // Cleared before it is refilled, so entries from an earlier run, whose PedCod
                    // or status may be stale, are never matched in block 24 or 25.
                    PrincipalController.arrPedCodPDV.Clear();
                    // Snapshot taken before block 24 deletes these rows. The (long) casts rely on
                    // SQLite returning Int64 for these integer columns. Any other type throws, and
                    // the sync ends as a failure.
                    foreach (List<object> arrCampos in Functions.GetListArrObject("SELECT PedCod, PedCodPDV, PedStatusCod FROM Pedido WHERE PedCodPDV > 0"))
                    {
                        // Example: the local row (48, 7, 3) means local PedCod 48 holds server
                        // order 7, last seen in status 3. An incoming order 7 in status 5 reuses
                        // 48 and raises a notification.
                        PrincipalController.arrPedCodPDV.Add(new List<long>() { (long)arrCampos[0], (long)arrCampos[1], (long)arrCampos[2] });
                    }

                    // Set when the package contains block 0, the customer panel. It decides below
                    // whether AcessoRep is switched on or reset.
                    bool fromPainelClientes = false;
                    // Lines are handled in the order they appear in the file. The progress share
                    // comes from each line's type number, not from its position in the file.
                    foreach (string sql in arrSql)
                    {
                        // Each line is "<block type>#S!T#<rows>". Lines without the separator are
                        // skipped silently.
                        string[] col2 = sql.Split(new string[] { "#S!T#" }, StringSplitOptions.None);
                        if (col2.Length > 1)
                        {
                            // A non-numeric block type throws FormatException, which aborts the
                            // whole sync through the outer catch.
                            int tipo = int.Parse(col2[0]);
                            // Progress is the block type's share of the line count. Example: block
                            // 12 in a 48-line package gives (12 / 48) * 100 = 25. It can exceed
                            // 100 if type numbers run past the line count.
                            int percentageSyncronized = (int)(((double)tipo / (double)arrSql.Length) * 100);

                            // The label counts out of lines plus one. Block 0 overrides it below
                            // with "1/<lines>".
                            string mensagem = "Importando Dados (" + tipo.ToString() + "/" + (arrSql.Length + 1).ToString() + ")<br/>";

                            // The switch only adds a caption to the message. A type it does not
                            // list, such as 48, keeps the bare counter and still reaches
                            // ExecutaBulkSql, which returns true without loading anything.
                            switch (tipo)
                            {
                                // Block 0 loads the customer panel. Its presence marks the package
                                // as a representative package.
                                case 0:
                                    fromPainelClientes = true;
                                    // Example: in a 48-line package this reads "Importando Dados
                                    // (1/48)". Other blocks read, for example, "(3/49)" for type
                                    // 3, because their label counts out of lines plus one.
                                    mensagem = "Importando Dados (1/" + (arrSql.Length).ToString() + ")<br/>Painel de Clientes";
                                    break;
                                // The configuration block also starts the logo download in
                                // ExecutaBulkSql after its rows are committed.
                                case 1:
                                    mensagem += "Configurações";
                                    break;
                                case 2:
                                    mensagem += "Estados";
                                    break;
                                case 3:
                                    mensagem += "Clientes";
                                    break;
                                case 4:
                                    mensagem += "Indústrias";
                                    break;
                                case 5:
                                    mensagem += "Grupo de Produtos";
                                    break;
                                // The product block also snapshots stock before the reload and
                                // records newly stocked products after its commit.
                                case 6:
                                    mensagem += "Produtos";
                                    break;
                                case 7:
                                    mensagem += "Imagens";
                                    break;
                                case 8:
                                    mensagem += "Filiais";
                                    break;
                                case 9:
                                    mensagem += "Prazos";
                                    break;
                                case 10:
                                    mensagem += "Motivos de Atendimento";
                                    break;
                                // After the title block commits, ExecutaBulkSql counts overdue
                                // titles and may queue a notification.
                                case 11:
                                    mensagem += "Títulos";
                                    break;
                                case 12:
                                    mensagem += "Tabelas de Preços";
                                    break;
                                case 13:
                                    mensagem += "Tabelas de Preços (Descontos)";
                                    break;
                                case 14:
                                    mensagem += "Tabelas de Preços (Escalonado)";
                                    break;
                                case 15:
                                    mensagem += "Tabelas de Preços (Clientes)";
                                    break;
                                case 16:
                                    mensagem += "Tabelas de Preços (Representadas)";
                                    break;
                                case 17:
                                    mensagem += "Tabelas de Preços (Prazos)";
                                    break;
                                case 18:
                                    mensagem += "Status de Pedidos";
                                    break;
                                case 19:
                                    mensagem += "Kits Promocionais";
                                    break;
                                case 20:
                                    mensagem += "Kits Promocionais (Descontos)";
                                    break;
                                case 21:
                                    mensagem += "Kits Promocionais (Clientes)";
                                    break;
                                case 22:
                                    mensagem += "Kits Promocionais (Representadas)";
                                    break;
                                case 23:
                                    mensagem += "Kits Promocionais (Prazos)";
                                    break;
                                // Order headers reuse local PedCod values for orders already known
                                // and raise status-change notifications.
                                case 24:
                                    mensagem += "Pedidos (Cabeçalho)";
                                    break;
                                case 25:
                                    mensagem += "Pedidos (Itens)";
                                    break;
                                case 26:
                                    mensagem += "Estoque";
                                    break;
                                case 27:
                                    mensagem += "Prazos (Vencimentos)";
                                    break;
                                case 28:
                                    mensagem += "Prazos (Clientes)";
                                    break;
                                // After the banner block commits, ExecutaBulkSql fetches any
                                // banner files missing from data\banner.
                                case 29:
                                    mensagem += "Banners";
                                    break;
                                case 30:
                                    mensagem += "Documentos";
                                    break;
                                // Blocks 30 and 31 share one caption. Only 31, client documents,
                                // runs the expired-document check after its commit.
                                case 31:
                                    mensagem += "Documentos";
                                    break;
                                // With pedCodIn empty, as a full sync always sets it, this block
                                // empties the whole invoice table before inserting.
                                case 32:
                                    mensagem += "Notas Fiscais";
                                    break;
                                case 33:
                                    mensagem += "Lotes";
                                    break;
                                case 34:
                                    mensagem += "Preços (UF)";
                                    break;
                                case 35:
                                    mensagem += "Impostos (Clientes)";
                                    break;
                                case 36:
                                    mensagem += "Impostos (Produtos)";
                                    break;
                                case 37:
                                    mensagem += "Desconto Adicional";
                                    break;
                                case 38:
                                    mensagem += "Tabelas de Preços (Estados)";
                                    break;
                                case 39:
                                    mensagem += "Usuários";
                                    break;
                                case 40:
                                    mensagem += "Tributação";
                                    break;
                                case 41:
                                    mensagem += "Looping";
                                    break;
                                case 42:
                                    mensagem += "Regiões";
                                    break;
                                case 43:
                                    mensagem += "Devoluções (Motivos)";
                                    break;
                                // Return headers compare each row's status with the values stored
                                // before the reload, to decide on notifications.
                                case 44:
                                    mensagem += "Devoluções (Pedidos)";
                                    break;
                                case 45:
                                    mensagem += "Devoluções (Itens)";
                                    break;
                                // After this block commits, ExecutaBulkSql fetches the named
                                // return-form files into data\devolucao.
                                case 46:
                                    mensagem += "Devoluções (Arquivos)";
                                    break;
                                case 47:
                                    mensagem += "Produtos (Tags)";
                                    break;

                            }

                            // Progress is sent before the block runs, so the page shows which
                            // block is in progress when a failure happens.
                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnAtualizaMsgSincronizacao", new object[] { percentageSyncronized, mensagem });
                            // Each block commits in its own transaction inside ExecutaBulkSql. A
                            // failure stops the loop but leaves the blocks already loaded in
                            // place. Later steps, including the UltimaSincronizacao stamp, are
                            // skipped.
                            if (!ExecutaBulkSql(tipo, col2[1]))
                            {
                                // No error text reaches the page here. The cause is only in the
                                // exception log that ExecutaBulkSql wrote under the
                                // RealizaSincronizacao name.
                                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCloseSwal", new object[0]);
                                return false;
                            }
                        }
                    }

                    urlPedidoEletronicoWebservice = Functions.urlWService + "ImportaDados.aspx";
                    // Tells the server the package file was consumed. The reply is ignored, so a
                    // failure here does not affect the result.
                    paramPedidoEletronicoWebservice = "dpFile=" + zippedFile;
                    // The acknowledgement sends only dpFile, without the token or version, and
                    // goes to the same ImportaDados.aspx page.
                    Functions.GetHtmlResponse(urlPedidoEletronicoWebservice, paramPedidoEletronicoWebservice);

                    // The timestamp is written only after every block loaded. The "synced today"
                    // check above depends on it.
                    Functions.InsertCommand("UPDATE Configuracao SET UltimaSincronizacao = DATETIME('NOW', 'LOCALTIME')", PrincipalController.strArquivo, "RealizaSincronizacao");

                    // Packages with the customer panel enable representative access. Otherwise the
                    // stored user is cleared, but only when the stored token matches the token
                    // just used, so a different token's session is not reset.
                    if (fromPainelClientes)
                    {
                        Functions.InsertCommand("UPDATE Configuracao SET AcessoRep = 1", PrincipalController.strArquivo, "RealizaSincronizacao");
                    }
                    else
                    {
                        // Both sides are trimmed before comparing, so stray spaces in the stored
                        // or supplied token do not count as a difference.
                        if (Functions.ReturnString("SELECT Token FROM Configuracao", PrincipalController.strArquivo, "RealizaSincronizacao").Trim().Equals(token.Trim()))
                        {
                            // UsuCod goes back to 0 and UsuNome to an empty string. This clears
                            // any user that an earlier panel package stored after its block 0.
                            Functions.InsertCommand("UPDATE Configuracao SET AcessoRep = 0, UsuCod = 0, UsuNome = ''", PrincipalController.strArquivo, "RealizaSincronizacao");
                        }
                    }

                    // The best-price rebuild runs in its own transaction. On any error it is
                    // rolled back and logged, but the method still continues and reports success.
                    SQLiteConnection objSQLiteConn = new SQLiteConnection(Functions.strConn);
                    // Stays null until BeginTransaction succeeds. If Open throws, the finally
                    // block therefore has no transaction to roll back and only checks the
                    // connection state.
                    SQLiteTransaction transaction = null;
                    try
                    {
                        // This is a fresh connection, separate from the per-block ones in
                        // ExecutaBulkSql. Every statement in this try passes it and the
                        // transaction explicitly, so they all commit or roll back together.
                        objSQLiteConn.Open();
                        transaction = objSQLiteConn.BeginTransaction();

                        // Best-price rows are always cleared. When UnificaTabelas is off they are
                        // not rebuilt, so the table stays empty.
                        Functions.InsertCommand("DELETE FROM TabelaPreco_Produto_MelhorPreco", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);

                        // With unified tables, every price table is collapsed into one synthetic
                        // table (TPCod 1). The best price per product is computed first, because
                        // the source tables are deleted right after.
                        if (!String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM Configuracao WHERE UnificaTabelas = 1", PrincipalController.strArquivo, "RealizaSincronizacao", objSQLiteConn, transaction)))
                        {
                            // Sets the bar to 100 while the rebuild runs. With per-customer rows,
                            // the loop below sends its own lower percentages starting from the
                            // first customer.
                            frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnAtualizaMsgSincronizacao", new object[] { 100, "Finalizando Transações..." });
                            // GetClients runs outside this transaction, so it reads data committed
                            // by the earlier blocks.
                            List<Cliente> clientes = PedidoNovoController.GetClientes();
                            // Per-customer rows are only built when there is more than one
                            // customer and some price table is limited to specific customers.
                            // Otherwise one shared set with CliCod 0 is enough.
                            if (clientes.Count > 1 && !String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM TabelaPreco_Cliente", PrincipalController.strArquivo, "RealizaSincronizacao", objSQLiteConn, transaction)))
                            {
                                // x is a 1-based counter that is used only for the progress value
                                // and text.
                                int x = 0;
                                foreach (Cliente cliente in clientes)
                                {
                                    x++;
                                    // Example: the 3rd of 12 customers shows (3 / 12) * 100 = 25
                                    // percent.
                                    int percentageSyncronized = (int)(((double)x / (double)clientes.Count) * 100);
                                    // One page call is made per customer, so a list of several
                                    // hundred customers sends that many progress updates while the
                                    // rows are inserted.
                                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnAtualizaMsgSincronizacao", new object[] { percentageSyncronized, "Finalizando Transações (Cliente " + x.ToString() + " de " + clientes.Count.ToString() + ")" });

                                    // For each product, choose one active price table. Tables with
                                    // no customer list, or that list this customer, qualify.
                                    // Ranking is: highest Percentual, then lowest PrecoVenda, then
                                    // smallest QtdMinima, then most tiered-price rows. The CAST to
                                    // FLOAT makes text-stored numbers compare numerically.
                                    Functions.InsertCommand(@"INSERT INTO TabelaPreco_Produto_MelhorPreco (CliCod, TPCod, ProdCod, PrecoVenda, Percentual, Multiplo, Obrigatorio, QtdMinima, QtdMaxima, ValorST)
                                    SELECT 
	                                    " + cliente.CliCod + @" CliCod,
	                                    TP_P.TPCod,
	                                    TP_P.ProdCod,
	                                    TP_P.PrecoVenda,
	                                    TP_P.Percentual,
	                                    TP_P.Multiplo,
	                                    TP_P.Obrigatorio,
	                                    TP_P.QtdMinima,
	                                    TP_P.QtdMaxima,
	                                    TP_P.ValorST
                                    FROM Produto PR
                                    INNER JOIN TabelaPreco_Produto TP_P ON TP_P.ProdCod = PR.ProdCod AND TP_P.TPCod = (
	                                    SELECT 
		                                    TPP_IN.TPCod 
	                                    FROM TabelaPreco_Produto TPP_IN
	                                    INNER JOIN TabelaPreco TP_IN ON TPP_IN.TPCod = TP_IN.TPCod
                                        WHERE TPP_IN.ProdCod = PR.ProdCod
                                        AND DATETIME('NOW', 'LOCALTIME') BETWEEN TP_IN.DataInicial AND TP_IN.DataFinal
	                                    AND (
		                                    (SELECT COUNT(1) FROM TabelaPreco_Cliente WHERE TPCod = TPP_IN.TPCod) = 0
		                                    OR EXISTS (SELECT 1 FROM TabelaPreco_Cliente WHERE TPCod = TPP_IN.TPCod AND CliCod = " + cliente.CliCod + @")
	                                    )
	                                    ORDER BY CAST(TPP_IN.Percentual AS FLOAT) DESC, CAST(TPP_IN.PrecoVenda AS FLOAT), QtdMinima ASC,
	                                    (SELECT COUNT(1) FROM TabelaPreco_Produto_Escalonado WHERE TPCod = TPP_IN.TPCod AND ProdCod = TPP_IN.ProdCod) DESC
	                                    LIMIT 1
                                    )", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                                }
                            }
                            else
                            {
                                // Same ranking, without the customer filter, stored under CliCod 0
                                // for all customers.
                                Functions.InsertCommand(@"INSERT INTO TabelaPreco_Produto_MelhorPreco (CliCod, TPCod, ProdCod, PrecoVenda, Percentual, Multiplo, Obrigatorio, QtdMinima, QtdMaxima, ValorST)
                                SELECT 
	                                0,
	                                TP_P.TPCod,
	                                TP_P.ProdCod,
	                                TP_P.PrecoVenda,
	                                TP_P.Percentual,
	                                TP_P.Multiplo,
	                                TP_P.Obrigatorio,
	                                TP_P.QtdMinima,
	                                TP_P.QtdMaxima,
	                                TP_P.ValorST
                                FROM Produto PR
                                INNER JOIN TabelaPreco_Produto TP_P ON TP_P.ProdCod = PR.ProdCod AND TP_P.TPCod = (
	                                SELECT 
		                                TPP_IN.TPCod 
	                                FROM TabelaPreco_Produto TPP_IN
                                    INNER JOIN TabelaPreco TP_IN ON TPP_IN.TPCod = TP_IN.TPCod
	                                WHERE TPP_IN.ProdCod = PR.ProdCod
                                    AND DATETIME('NOW', 'LOCALTIME') BETWEEN TP_IN.DataInicial AND TP_IN.DataFinal
	                                ORDER BY CAST(TPP_IN.Percentual AS FLOAT) DESC, CAST(TPP_IN.PrecoVenda AS FLOAT), QtdMinima ASC,
	                                (SELECT COUNT(1) FROM TabelaPreco_Produto_Escalonado WHERE TPCod = TPP_IN.TPCod AND ProdCod = TPP_IN.ProdCod) DESC
	                                LIMIT 1
                                )", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                            }

                            //Deleta as antigas para atualizar as tabelas para tabela única
                            Functions.InsertCommand("DELETE FROM TabelaPreco_CondicaoPagamento", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                            // Child tables are emptied before TabelaPreco, and only after the
                            // best-price rows were copied from them.
                            Functions.InsertCommand("DELETE FROM TabelaPreco_RepresentadaEmpresa", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                            // After this delete the per-table product prices survive only as
                            // copies in TabelaPreco_Produto_MelhorPreco, where each row keeps the
                            // TPCod of the table it won from.
                            Functions.InsertCommand("DELETE FROM TabelaPreco_Produto", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                            // The customer restriction now lives only in the CliCod carried by
                            // each best-price row, 0 for shared rows or a specific customer code.
                            Functions.InsertCommand("DELETE FROM TabelaPreco_Cliente", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                            // Price tables are removed last among these. Synthetic table 1 is then
                            // inserted into an empty table, so its TPCod 1 cannot collide with a
                            // server table.
                            Functions.InsertCommand("DELETE FROM TabelaPreco", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);

                            // A purely numeric configured name, such as "5", is treated as no name
                            // and replaced by the default label. An empty name gets the same
                            // default.
                            string nomeTabelaUnica = Functions.ReturnString("SELECT IFNULL(NomeTabelaMelhoresPrecos, '') FROM Configuracao", PrincipalController.strArquivo, "RealizaSincronizacao", objSQLiteConn, transaction);
                            // Example: "Tabela 5" fails int.TryParse and is kept as the name,
                            // while "5" parses to 5 and is discarded. "0" or "-3" parse to values
                            // not above 0 and are kept as written.
                            int numTemp = 0;
                            int.TryParse(nomeTabelaUnica, out numTemp);
                            if (numTemp > 0) nomeTabelaUnica = string.Empty;

                            if (String.IsNullOrEmpty(nomeTabelaUnica))
                                nomeTabelaUnica = "Pedido Eletrônico";

                            // The synthetic table is valid from today through tomorrow, so it
                            // stays current for the whole day after the sync.
                            Functions.InsertCommand(@"INSERT INTO TabelaPreco (TPCod, Nome, DataInicial, DataFinal, Principal, Tipo, Percentual, Exclusiva, TodosProdutos)
                            VALUES (1, '" + nomeTabelaUnica.Replace("'", "''") + "', DATE('NOW', 'LOCALTIME'), DATE('NOW', 'LOCALTIME', '1 DAY'), 0, 4, 0, 0, 0)", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                            // All local orders, including unsent ones, are repointed to the single
                            // table because their original tables no longer exist.
                            Functions.InsertCommand("UPDATE Pedido SET TPCod = 1", PrincipalController.strArquivo, "RealizaSincronizacao", 0, objSQLiteConn, transaction);
                        }

                        // Clearing the variable after Commit stops the finally block from rolling
                        // back a committed transaction.
                        transaction.Commit();
                        transaction = null;
                    }
                    catch (Exception error)
                    {
                        // Only the message is logged. Nothing is sent to the page, and execution
                        // goes on to the BloqueiaVendaTabelaPrincipal step and the success call.
                        Functions.SaveException(PrincipalController.strArquivo, "RealizaSincronizacao", error.Message);
                    }
                    finally
                    {
                        // A live transaction remains only when an exception skipped the commit.
                        // The rollback then undoes the best-price delete together with any table
                        // swap already done.
                        if (transaction != null)
                            transaction.Rollback();

                        // The connection is closed on both paths, committed or failed, before the
                        // follow-up steps open their own.
                        if (objSQLiteConn.State != System.Data.ConnectionState.Closed)
                            objSQLiteConn.Close();
                    }

                    // BloqueiaVendaTabelaPrincipal moves table 1's validity to yesterday, so any
                    // "now BETWEEN DataInicial AND DataFinal" check excludes it. This runs after
                    // the commit, on its own connection.
                    if (!String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM Configuracao WHERE BloqueiaVendaTabelaPrincipal = 1", PrincipalController.strArquivo, "RealizaSincronizacao")))
                    {
                        // Both dates become the same moment one day back. Example: a sync at 10:00
                        // stores yesterday at 10:00 for both, so no later moment lies between them
                        // and table 1 stops being current.
                        Functions.InsertCommand("UPDATE TabelaPreco SET DataInicial = DATETIME('NOW', 'LOCALTIME', '-1 DAY'), DataFinal = DATETIME('NOW', 'LOCALTIME', '-1 DAY') WHERE TPCod = 1", PrincipalController.strArquivo, "RealizaSincronizacao");
                    }

                    // Success is announced only after the best-price step, even if that step
                    // failed and was only logged.
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSincronizacaoRealizada", new object[0]);
                    // True means the package loaded and its timestamp was written. It does not
                    // show whether the best-price rebuild committed.
                    return true;
                }
                else
                {
                    // Any other reply is the server's error text, shown to the user as is.
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync(evaluateScriptError, htmlResponsePedidoEletronicoWebservice);
                    return false;
                }
            }
            catch (Exception error)
            {
                // This catch covers every step above that throws: download, extraction, path
                // checks, a non-numeric block type and the snapshot casts.
                Functions.SaveException(PrincipalController.strArquivo, "RealizaSincronizacao", error.Message);
                // On exceptions no error text is sent to the page. The page is only told to run
                // fnCloseSwal.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCloseSwal", new object[0]);
                return false;
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so a failed sync
                // never leaves the flag stuck.
                frmPrincipal.runningSincroniza = false;
            }
        }

        //Atualiza pedidos pendentes
        public static bool RealizaSincronizacaoPedidosPendentes()
        {
            // Used as the log source name when this method saves an exception.
            string strFunctionName = "RealizaSincronizacaoPedidosPendentes";
            try
            {
                // Clears anything left in the list, because ExecutaBulkSql saves whatever the list
                // holds after each block it loads.
                PrincipalController.arrNotificacoes.Clear();
                // This refresh uses SincronizaPedido.aspx and gets its blocks inline in the reply
                // body, with no zip or file download.
                var urlPedidoEletronicoWebservice = Functions.urlWService + "SincronizaPedido.aspx";
                // The token is read from Configuracao, the row the full sync creates when missing.
                // If no token is stored, whatever ReturnString returns is sent.
                string token = Functions.ReturnString("SELECT Token FROM Configuracao", PrincipalController.strArquivo, strFunctionName);
                // pedCodIn is sent unencoded. When it is empty the server decides which orders to
                // return.
                var paramPedidoEletronicoWebservice = "PE=1&tkn=" + token + "&strUpdPed=" + PrincipalController.pedCodIn;
                // Unlike the full sync, this method makes no page calls in any outcome. Callers
                // only see the boolean result.
                string htmlResponsePedidoEletronicoWebservice = Functions.GetHtmlResponse(urlPedidoEletronicoWebservice, paramPedidoEletronicoWebservice);

                if (String.IsNullOrEmpty(htmlResponsePedidoEletronicoWebservice))
                {
                    return false;
                }
                else if (htmlResponsePedidoEletronicoWebservice.StartsWith("OK"))
                {
                    // Blocks are separated by "#S!L#" here, not by file lines. A reply with no
                    // separator at all is treated as failure.
                    string[] col = htmlResponsePedidoEletronicoWebservice.Split(new string[] { "#S!L#" }, StringSplitOptions.None);
                    // Example: a bare "OK" splits into one piece and fails. "OK#S!L#24#S!T#..."
                    // gives two pieces, and the leading "OK" piece has no block separator, so it
                    // is skipped in the loop.
                    if (col.Length <= 1)
                        return false;

                    // Recomputed because local orders may have been created since the last sync.
                    // Without it, new server orders could get PedCod values that collide.
                    PrincipalController.maxPedCod = 0;
                    long.TryParse(Functions.ReturnString("SELECT IFNULL((SELECT PedCod FROM Pedido ORDER BY PedCod DESC LIMIT 1), 0) + 1", PrincipalController.strArquivo, "ExecutaBulkSql"), out PrincipalController.maxPedCod);

                    // Refreshed for the same reason, so reimported orders keep their current local
                    // PedCod and status comparisons use current values.
                    PrincipalController.arrPedCodPDV.Clear();
                    foreach (List<object> arrCampos in Functions.GetListArrObject("SELECT PedCod, PedCodPDV, PedStatusCod FROM Pedido WHERE PedCodPDV > 0"))
                    {
                        PrincipalController.arrPedCodPDV.Add(new List<long>() { (long)arrCampos[0], (long)arrCampos[1], (long)arrCampos[2] });
                    }

                    // maxDevPedCod is not recomputed here. Return blocks in this reply use the
                    // value from the last full sync.
                    foreach (string sql in col)
                    {
                        string[] col2 = sql.Split(new string[] { "#S!T#" }, StringSplitOptions.None);
                        if (col2.Length > 1)
                        {
                            // The same block loader as the full sync is used. Any block type it
                            // does not handle is skipped and counts as success.
                            int tipo = int.Parse(col2[0]);
                            // A failing block ends the method at once. Blocks already loaded stay
                            // committed, and the TPCod repoint below does not run.
                            if (!ExecutaBulkSql(tipo, col2[1]))
                            {
                                return false;
                            }
                        }
                    }

                    // Read from Configuracao after the blocks, so a configuration block in this
                    // reply would already have changed the flag.
                    if (!String.IsNullOrEmpty(Functions.ReturnString("SELECT 1 FROM Configuracao WHERE UnificaTabelas = 1", PrincipalController.strArquivo, "RealizaSincronizacao")))
                    {
                        // Under unified tables, imported orders can arrive with their original
                        // table codes. They are repointed to the synthetic table 1. Orders already
                        // at 0 or 1 are left alone.
                        Functions.InsertCommand("UPDATE Pedido SET TPCod = 1 WHERE TPCod > 1", PrincipalController.strArquivo, "RealizaSincronizacao");
                    }

                    // pedCodIn is left as it is. Only a full sync empties it, so later calls keep
                    // the same filter until one runs.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception error)
            {
                // Typical causes are a non-numeric block type or a snapshot value that is not an
                // Int64 for the (long) casts.
                Functions.SaveException(PrincipalController.strArquivo, strFunctionName, error.Message);
                return false;
            }
        }

        //Executa a inserção dos dados no banco
        private static bool ExecutaBulkSql(int tipo, string sql)
        {
            // Each call opens its own connection, so each block is one independent transaction.
            // Earlier blocks stay committed when a later one fails.
            SQLiteConnection objSQLiteConn = new SQLiteConnection(Functions.strConn);
            // Null until BeginTransaction and set back to null right after Commit. The finally
            // block uses this to decide whether to roll back.
            SQLiteTransaction transaction = null;
            // Passed to the Functions helpers as the caller name for logging.
            string strFunctionName = "ExecutaBulkSql";
            try
            {
                // If Open throws, the catch logs the error and returns false, which stops
                // whichever sync called this method.
                objSQLiteConn.Open();
                // Every DELETE below passes this connection and transaction, so the old rows only
                // disappear if all new rows insert successfully.
                transaction = objSQLiteConn.BeginTransaction();

                //Aponta os parâmetros de acordo com a coluna/tabela
                string strSql = "";
                // Stays null only for types that return from the default branch, so the row loop
                // never runs with a null command.
                SQLiteCommand objCommand = null;
                // Holds [UsuCod, UsuNome] from the first customer-panel row. It is applied to
                // Configuracao after the commit.
                List<string> usuario = new List<string>();
                // Return statuses before the reload, used by block 44 to detect status changes.
                List<DevolucaoPedido> arrDevolucaoPedido = new List<DevolucaoPedido>();
                // Each case empties its target table, or the server-owned part of it, inside the
                // transaction and prepares one parameterised statement. The second switch below
                // fills the parameter values for each row.
                switch (tipo)
                {
                    case 1:
                        // Configuracao has a single row and no key, so the UPDATE carries no
                        // WHERE. If the block has several rows, the last one wins.
                        strSql = @"UPDATE Configuracao SET CliCod = @CliCod, EmpCod = @EmpCod, TokenEmpresa = @TokenEmpresa, ControlaEstoque = @ControlaEstoque, 
                        EstoquePorRepresentada = @EstoquePorRepresentada, PermiteVendaSemEstoque = @PermiteVendaSemEstoque, QtdBannersExibidos = @QtdBannersExibidos, 
                        NomeEmpresa = @NomeEmpresa, RazaoEmpresa = @RazaoEmpresa, CorFundoMenu = @CorFundoMenu, CorTextoMenu = @CorTextoMenu, 
                        CorFundoMenuTopo = @CorFundoMenuTopo, CorTextoTopo = @CorTextoTopo, Logotipo = @Logotipo, DownloadLogotipoRealizado = 0, 
                        UltimaVersao = @UltimaVersao, NomeArquivoSetup = @NomeArquivoSetup, PE_TelDDD = @PE_TelDDD, PE_TelNumero = @PE_TelNumero, 
                        LinkChat = @LinkChat, UnificaTabelas = @UnificaTabelas, QtdEstoqueRisco = @QtdEstoqueRisco, ExibirLotes = @ExibirLotes,
                        ExibirNivelServico = @ExibirNivelServico, ExibirEntradas = @ExibirEntradas, PrecoFabricaEstado = @PrecoFabricaEstado,
                        ExibeQtdEstoque = @ExibeQtdEstoque, ExibeMaxQtdEstoque = @ExibeMaxQtdEstoque, ERPLayoutCod = @ERPLayoutCod,
                        BloqueiaVendaTabelaPrincipal = @BloqueiaVendaTabelaPrincipal, ListaTodosProdutosPedido = @ListaTodosProdutosPedido,
                        Boleto_TipoLayout = @Boleto_TipoLayout, HabilitaSugestaoCaixa = @HabilitaSugestaoCaixa, PedidoMinimoImposto = @PedidoMinimoImposto,
                        PESincronizaIniciaPedido = @PESincronizaIniciaPedido, PEMinutosMaximoSincronismo = @PEMinutosMaximoSincronismo, 
                        PEObrigaAtualizaUltimaVersao = @PEObrigaAtualizaUltimaVersao, CPFiltraPrazosValorMinimo = @CPFiltraPrazosValorMinimo,
                        NomeTabelaMelhoresPrecos = @NomeTabelaMelhoresPrecos, PEExibePrincipioAtivo = @PEExibePrincipioAtivo,
                        PETPCodPadrao = @PETPCodPadrao, EmpTipoCod = @EmpTipoCod, PEExibeCaixaFechada = @PEExibeCaixaFechada,
                        HabilitaCotacao = @HabilitaCotacao, UsuToken = @UsuToken, PEHabilitaDevolucao = @PEHabilitaDevolucao";

                        // Parameters are declared once with a DbType, and only their Value changes
                        // for each row.
                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EmpCod", System.Data.DbType.Int64));
                        // Text columns in this method are all declared as AnsiString, and numbers
                        // as Int64, Int32 or Decimal.
                        objCommand.Parameters.Add(new SQLiteParameter("@TokenEmpresa", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@ControlaEstoque", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstoquePorRepresentada", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PermiteVendaSemEstoque", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QtdBannersExibidos", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@NomeEmpresa", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@RazaoEmpresa", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CorFundoMenu", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CorTextoMenu", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CorFundoMenuTopo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CorTextoTopo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Logotipo", System.Data.DbType.AnsiString));
                        // UltimaVersao is declared as an integer, and its value is read with
                        // long.Parse from column 14, so that column must hold a whole number.
                        objCommand.Parameters.Add(new SQLiteParameter("@UltimaVersao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@NomeArquivoSetup", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PE_TelDDD", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PE_TelNumero", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@LinkChat", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@UnificaTabelas", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QtdEstoqueRisco", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ExibirLotes", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ExibirNivelServico", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ExibirEntradas", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrecoFabricaEstado", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ExibeQtdEstoque", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ExibeMaxQtdEstoque", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ERPLayoutCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@BloqueiaVendaTabelaPrincipal", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ListaTodosProdutosPedido", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Boleto_TipoLayout", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@HabilitaSugestaoCaixa", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedidoMinimoImposto", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PESincronizaIniciaPedido", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PEMinutosMaximoSincronismo", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PEObrigaAtualizaUltimaVersao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@NomeTabelaMelhoresPrecos", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PEExibePrincipioAtivo", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CPFiltraPrazosValorMinimo", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PETPCodPadrao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EmpTipoCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PEExibeCaixaFechada", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@HabilitaCotacao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@UsuToken", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PEHabilitaDevolucao", System.Data.DbType.Int64));
                        break;

                    // Reference tables like this one are replaced wholesale. The whole table is
                    // deleted, then every row of the block is inserted.
                    case 2:
                        Functions.InsertCommand("DELETE FROM Estado", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Estado (EstCod, Nome) VALUES (@EstCod, @Nome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        break;

                    case 3:
                        // All customers are replaced. No local customer row survives this block.
                        Functions.InsertCommand("DELETE FROM Cliente", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Cliente (CliCod, RazaoSocial, NomeFantasia, CNPJ, Logradouro, Numero, Complemento, Bairro, Cidade, EstCod, CEP, Email, LimiteCredito, CreditoDisponivel, PrazoMedioMaximo, ValorMinimo,
                        LimiteCreditoGrupo, CreditoDisponivelGrupo) 
                        VALUES (@CliCod, @RazaoSocial, @NomeFantasia, @CNPJ, @Logradouro, @Numero, @Complemento, @Bairro, @Cidade, @EstCod, @CEP, @Email, @LimiteCredito, @CreditoDisponivel, @PrazoMedioMaximo, @ValorMinimo,
                        @LimiteCreditoGrupo, @CreditoDisponivelGrupo)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RazaoSocial", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@NomeFantasia", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CNPJ", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Logradouro", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Numero", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Complemento", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Bairro", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Cidade", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CEP", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Email", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@LimiteCredito", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@CreditoDisponivel", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrazoMedioMaximo", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorMinimo", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@LimiteCreditoGrupo", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@CreditoDisponivelGrupo", System.Data.DbType.Decimal));
                        break;

                    // Case 0 is placed after case 3, which does not matter in a switch. It fills
                    // PainelCliente, and its rows also supply the user stored after the commit.
                    case 0:
                        Functions.InsertCommand("DELETE FROM PainelCliente", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO PainelCliente (CliCod, RazaoSocial, NomeFantasia, CNPJ, Logradouro, Numero, Complemento, Bairro, Cidade, EstCod, CEP, Email, LimiteCredito, CreditoDisponivel, DisponivelPedidoEletronico, Token) 
                        VALUES (@CliCod, @RazaoSocial, @NomeFantasia, @CNPJ, @Logradouro, @Numero, @Complemento, @Bairro, @Cidade, @EstCod, @CEP, @Email, @LimiteCredito, @CreditoDisponivel, @DisponivelPedidoEletronico, @Token)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RazaoSocial", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@NomeFantasia", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CNPJ", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Logradouro", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Numero", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Complemento", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Bairro", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Cidade", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CEP", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Email", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@LimiteCredito", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@CreditoDisponivel", System.Data.DbType.Decimal));

                        // DisponivelPedidoEletronico and Token are the two columns PainelCliente
                        // has beyond the fourteen it shares, by position, with case 3.
                        objCommand.Parameters.Add(new SQLiteParameter("@DisponivelPedidoEletronico", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Token", System.Data.DbType.AnsiString));
                        break;

                    // Manufacturers are replaced wholesale. IndCodBI is optional in the row
                    // layout.
                    case 4:
                        Functions.InsertCommand("DELETE FROM Industria", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Industria (IndCod, Nome, IndCodBI) VALUES (@IndCod, @Nome, @IndCodBI)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@IndCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@IndCodBI", System.Data.DbType.AnsiString));
                        break;

                    // Product groups are replaced wholesale.
                    case 5:
                        Functions.InsertCommand("DELETE FROM ProdutoGrupo", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO ProdutoGrupo (PGCod, Nome) VALUES (@PGCod, @Nome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@PGCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        break;

                    case 6:
                        // Snapshot of products that had stock before the reload. After the commit
                        // it tells which products just came into stock.
                        Functions.InsertCommand("DELETE FROM BkpEstoque", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        // RepEmpCod is stored as 0 because Produto.Estoque is the global figure,
                        // not a per-company one.
                        Functions.InsertCommand(@"INSERT INTO BkpEstoque (RepEmpCod, ProdCod, Estoque) SELECT 0, ProdCod, Estoque FROM Produto WHERE Estoque > 0", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        // Order matters here: the copy into BkpEstoque reads Produto before this
                        // delete empties it. All three steps share the block's transaction.
                        Functions.InsertCommand("DELETE FROM Produto", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        strSql = @"INSERT INTO Produto (ProdCod, Nome, PGCod, IndCod, CodigoReferencia, EAN, PercentualIPI, PercentualST, Estoque, FarmaciaPopular, Psicotropico, PrincipioAtivo, Observacoes, 
                        GrupoICMS, PrecoRefFarmaciaPopular, PMPF, CaixaFechada, PR_MobileQtdEstoqueRisco, PR_MobileQtdEstoqueIndisponivel, ProdutoReferencia, Volume, PMCPadrao, PercentualRepasse, ProdTagCod)
                        VALUES (@ProdCod, @Nome, @PGCod, @IndCod, @CodigoReferencia, @EAN, @PercentualIPI, @PercentualST, @Estoque, @FarmaciaPopular, @Psicotropico, @PrincipioAtivo, @Observacoes,
                        @GrupoICMS, @PrecoRefFarmaciaPopular, @PMPF, @CaixaFechada, @PR_MobileQtdEstoqueRisco, @PR_MobileQtdEstoqueIndisponivel, @ProdutoReferencia, @Volume, @PMCPadrao, @PercentualRepasse, @ProdTagCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PGCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@IndCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodigoReferencia", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@EAN", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualIPI", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualST", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Estoque", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@FarmaciaPopular", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Psicotropico", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrincipioAtivo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Observacoes", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@GrupoICMS", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrecoRefFarmaciaPopular", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMPF", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@CaixaFechada", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PR_MobileQtdEstoqueRisco", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PR_MobileQtdEstoqueIndisponivel", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdutoReferencia", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Volume", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMCPadrao", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualRepasse", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdTagCod", System.Data.DbType.Int64));
                        break;

                    // Image rows link products to file names only. Unlike banners, no image file
                    // is downloaded in this class.
                    case 7:
                        Functions.InsertCommand("DELETE FROM Produto_Imagem", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Produto_Imagem (ProdCod, Arquivo) VALUES (@ProdCod, @Arquivo)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Arquivo", System.Data.DbType.AnsiString));
                        break;

                    // Company rows are replaced wholesale. Stock per company comes separately in
                    // block 26.
                    case 8:
                        Functions.InsertCommand("DELETE FROM RepresentadaEmpresa", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO RepresentadaEmpresa (RepEmpCod, Nome) VALUES (@RepEmpCod, @Nome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        break;

                    // Payment terms are replaced wholesale. The number of days per term comes in
                    // block 27.
                    case 9:
                        Functions.InsertCommand("DELETE FROM CondicaoPagamento", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO CondicaoPagamento (CPCod, Nome, ValorMinimo, PrazoMedio, TipoPagamento) VALUES (@CPCod, @Nome, @ValorMinimo, @PrazoMedio, @TipoPagamento)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorMinimo", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrazoMedio", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoPagamento", System.Data.DbType.Int64));
                        break;

                    case 10:
                        Functions.InsertCommand("DELETE FROM MotivoNaoAtendimento", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO MotivoNaoAtendimento (MNACod, Nome) VALUES (@MNACod, @Nome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@MNACod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        break;

                    // Titles also feed the overdue-title count that runs after this block commits.
                    case 11:
                        Functions.InsertCommand("DELETE FROM Titulo", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Titulo (TITCod, CliCod, Descricao, Valor, Data, Recebido, Devolvido, TITCodBI, BoletoDisponivel) 
                        VALUES (@TITCod, @CliCod, @Descricao, @Valor, @Data, @Recebido, @Devolvido, @TITCodBI, @BoletoDisponivel)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TITCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Descricao", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Valor", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Data", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Recebido", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@Devolvido", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@TITCodBI", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@BoletoDisponivel", System.Data.DbType.Int32));
                        break;

                    // Price tables are replaced wholesale. When UnificaTabelas is on,
                    // RealizaSincronizacao later collapses them into table 1 once all blocks have
                    // loaded.
                    case 12:
                        Functions.InsertCommand("DELETE FROM TabelaPreco", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO TabelaPreco (TPCod, Nome, DataInicial, DataFinal, Principal, Tipo, Percentual, Exclusiva, TodosProdutos, ValorMinimo, PrazoAbsoluto, QtdMinimaPedido, PermiteReenvio, 
                        OrdemReenvioFixa, OrdemReenvioPreDefinida, ExibeDescontoRepasseSoma) 
                        VALUES (@TPCod, @Nome, @DataInicial, @DataFinal, @Principal, @Tipo, @Percentual, @Exclusiva, @TodosProdutos, @ValorMinimo, @PrazoAbsoluto, @QtdMinimaPedido, @PermiteReenvio, 
                        @OrdemReenvioFixa, @OrdemReenvioPreDefinida, @ExibeDescontoRepasseSoma)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        // DataInicial and DataFinal are stored as the server's text. The ranking
                        // query compares them with DATETIME('NOW','LOCALTIME') through BETWEEN, so
                        // they need a form that sorts as YYYY-MM-DD text.
                        objCommand.Parameters.Add(new SQLiteParameter("@DataInicial", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataFinal", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Principal", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@Tipo", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@Percentual", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Exclusiva", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@TodosProdutos", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorMinimo", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrazoAbsoluto", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@QtdMinimaPedido", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@PermiteReenvio", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@OrdemReenvioFixa", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@OrdemReenvioPreDefinida", System.Data.DbType.Int32));
                        objCommand.Parameters.Add(new SQLiteParameter("@ExibeDescontoRepasseSoma", System.Data.DbType.Int32));
                        break;

                    // These rows are the source that the best-price rebuild ranks and copies from.
                    case 13:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_Produto", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO TabelaPreco_Produto (TPCod, ProdCod, PrecoVenda, Percentual, Multiplo, Obrigatorio, QtdMinima, QtdMaxima, ValorST) 
                        VALUES (@TPCod, @ProdCod, @PrecoVenda, @Percentual, @Multiplo, @Obrigatorio, @QtdMinima, @QtdMaxima, @ValorST)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrecoVenda", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Percentual", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Multiplo", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Obrigatorio", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QtdMinima", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QtdMaxima", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorST", System.Data.DbType.Decimal));
                        break;

                    // The number of tier rows per table and product is the last tie-breaker in the
                    // best-price ranking.
                    case 14:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_Produto_Escalonado", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO TabelaPreco_Produto_Escalonado (TPCod, ProdCod, QtdMinima, PrecoVenda, Percentual) VALUES (@TPCod, @ProdCod, @QtdMinima, @PrecoVenda, @Percentual)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QtdMinima", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrecoVenda", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Percentual", System.Data.DbType.Decimal));
                        break;

                    // Whether this table has any rows decides if best prices are built per
                    // customer or once, under CliCod 0.
                    case 15:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_Cliente", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO TabelaPreco_Cliente (TPCod, CliCod) VALUES (@TPCod, @CliCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        break;

                    case 16:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_RepresentadaEmpresa", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO TabelaPreco_RepresentadaEmpresa (TPCod, RepEmpCod) VALUES (@TPCod, @RepEmpCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        break;

                    // When UnificaTabelas is on, this table is emptied again during the best-price
                    // rebuild.
                    case 17:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_CondicaoPagamento", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO TabelaPreco_CondicaoPagamento (TPCod, CPCod) VALUES (@TPCod, @CPCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CPCod", System.Data.DbType.Int64));
                        break;

                    // Status names only. The status codes on orders come in block 24.
                    case 18:
                        Functions.InsertCommand("DELETE FROM PedidoStatus", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO PedidoStatus (PedStatusCod, Nome) VALUES (@PedStatusCod, @Nome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@PedStatusCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        break;

                    // Kit headers, with date range and type, are replaced wholesale. Contents and
                    // restrictions come in blocks 20 to 23.
                    case 19:
                        Functions.InsertCommand("DELETE FROM Kit", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Kit (KitCod, Nome, DataInicial, DataFinal, Tipo) VALUES (@KitCod, @Nome, @DataInicial, @DataFinal, @Tipo)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@KitCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataInicial", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataFinal", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Tipo", System.Data.DbType.Int32));
                        break;

                    case 20:
                        Functions.InsertCommand("DELETE FROM Kit_Produto", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Kit_Produto (KitCod, ProdCod, Quantidade, PrecoVenda, Percentual, ValorST) VALUES (@KitCod, @ProdCod, @Quantidade, @PrecoVenda, @Percentual, @ValorST)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@KitCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Quantidade", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PrecoVenda", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Percentual", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorST", System.Data.DbType.Decimal));
                        break;

                    case 21:
                        Functions.InsertCommand("DELETE FROM Kit_Cliente", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Kit_Cliente (KitCod, CliCod) VALUES (@KitCod, @CliCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@KitCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        break;

                    case 22:
                        Functions.InsertCommand("DELETE FROM Kit_RepresentadaEmpresa", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Kit_RepresentadaEmpresa (KitCod, RepEmpCod) VALUES (@KitCod, @RepEmpCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@KitCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        break;

                    case 23:
                        Functions.InsertCommand("DELETE FROM Kit_TabelaPreco", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Kit_TabelaPreco (KitCod, TPCod) VALUES (@KitCod, @TPCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@KitCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        break;

                    case 24:
                        // With no filter, every server-originated order (PedCodPDV > 0) is
                        // replaced. Local unsent orders have no PedCodPDV and survive.
                        if (String.IsNullOrEmpty(PrincipalController.pedCodIn))
                        {
                            Functions.InsertCommand("DELETE FROM Pedido WHERE PedCodPDV > 0", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        }
                        else
                        {
                            // Filtered reload: only the listed server orders are replaced.
                            // pedCodIn must be a comma-separated list of integers for the IN
                            // clause to parse.
                            Functions.InsertCommand("DELETE FROM Pedido WHERE PedCodPDV IN (" + PrincipalController.pedCodIn + ")", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        }

                        // PedCod is computed in the row loop, either a reused local key or the
                        // server key plus maxPedCod, rather than taken straight from a column.
                        strSql = @"INSERT INTO Pedido (PedCod, PedCodPDV, Data, PedStatusCod, CliCod, RepEmpCod, TPCod, CPCod, Observacoes, MediaDescontos, PedValorTotalMercadoria, 
                        PedValorTotalST, PedValorTotalIPI, PedValorTotalVendaItens, PedValorTotal, PedValorTotalFaturadoItens, PedValorTotalFaturado, PedCodEDI, UsuCod, CobTipo,
                        CobURLCobranca, CobURLBoletoPDF, CobQRCodePixBase64, CobQRCodePixPayload) 
                        VALUES (@PedCod, @PedCodPDV, @Data, @PedStatusCod, @CliCod, @RepEmpCod, @TPCod, @CPCod, @Observacoes, @MediaDescontos, @PedValorTotalMercadoria, 
                        @PedValorTotalST, @PedValorTotalIPI, @PedValorTotalVendaItens, @PedValorTotal, @PedValorTotalFaturadoItens, @PedValorTotalFaturado, @PedCodEDI, @UsuCod, @CobTipo,
                        @CobURLCobranca, @CobURLBoletoPDF, @CobQRCodePixBase64, @CobQRCodePixPayload)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@PedCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedCodPDV", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Data", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedStatusCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Observacoes", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@MediaDescontos", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotalMercadoria", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotalST", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotalIPI", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotalVendaItens", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotal", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotalFaturadoItens", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedValorTotalFaturado", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedCodEDI", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@UsuCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CobTipo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CobURLCobranca", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CobURLBoletoPDF", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CobQRCodePixBase64", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CobQRCodePixPayload", System.Data.DbType.AnsiString));
                        break;

                    case 25:
                        if (String.IsNullOrEmpty(PrincipalController.pedCodIn))
                        {
                            // The order-item delete looks up orders through Pedido. It selects the
                            // same set of server orders as block 24, so it must use the same
                            // filter.
                            Functions.InsertCommand("DELETE FROM Pedido_Produto WHERE PedCod IN (SELECT PedCod FROM Pedido WHERE PedCodPDV > 0)", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        }
                        else
                        {
                            // Uses the same pedCodIn list as block 24, matched on PedCodPDV
                            // through the Pedido rows.
                            Functions.InsertCommand("DELETE FROM Pedido_Produto WHERE PedCod IN (SELECT PedCod FROM Pedido WHERE PedCodPDV IN (" + PrincipalController.pedCodIn + "))", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        }

                        strSql = @"INSERT INTO Pedido_Produto (PedCod, ProdCod, QuantidadePedida, ValorUnitarioBruto, PercentualDesconto, ValorDesconto, ValorUnitario, PercentualST, ValorST,
                        PercentualIPI, ValorIPI, ValorUnitarioTotal, ValorTotalMercadoria, ValorTotalVenda, KitCod, MNACod, QuantidadeFaturada, ValorTotalFaturado) VALUES (@PedCod, @ProdCod, 
                        @QuantidadePedida, @ValorUnitarioBruto, @PercentualDesconto, @ValorDesconto, @ValorUnitario, @PercentualST, @ValorST, @PercentualIPI, @ValorIPI, @ValorUnitarioTotal, 
                        @ValorTotalMercadoria, @ValorTotalVenda, @KitCod, @MNACod, @QuantidadeFaturada, @ValorTotalFaturado)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@PedCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QuantidadePedida", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorUnitarioBruto", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualDesconto", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorDesconto", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorUnitario", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualST", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorST", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualIPI", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorIPI", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorUnitarioTotal", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorTotalMercadoria", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorTotalVenda", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@KitCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@MNACod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@QuantidadeFaturada", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorTotalFaturado", System.Data.DbType.Decimal));
                        break;

                    // Stock per company. Unlike Produto.Estoque, it is not compared against
                    // BkpEstoque.
                    case 26:
                        Functions.InsertCommand("DELETE FROM RepresentadaEmpresa_Estoque", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO RepresentadaEmpresa_Estoque (RepEmpCod, ProdCod, Estoque) VALUES (@RepEmpCod, @ProdCod, @Estoque)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Estoque", System.Data.DbType.Int64));
                        break;

                    case 27:
                        Functions.InsertCommand("DELETE FROM CondicaoPagamento_Dias", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO CondicaoPagamento_Dias (CPCod, Dias) VALUES (@CPCod, @Dias)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Dias", System.Data.DbType.Int64));
                        break;

                    case 28:
                        Functions.InsertCommand("DELETE FROM Cliente_CondicaoPagamento", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Cliente_CondicaoPagamento (CliCod, CPCod) VALUES (@CliCod, @CPCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CPCod", System.Data.DbType.Int64));
                        break;

                    // Banner rows are replaced here, and the files they name are checked and
                    // fetched after the commit.
                    case 29:
                        // DownloadRealizado is not in this INSERT. The post-commit banner step
                        // sets it to 1 for every banner whose file exists locally.
                        Functions.InsertCommand("DELETE FROM Banner", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Banner (Id, Arquivo, TPCod, ProdCod) VALUES (@Id, @Arquivo, @TPCod, @ProdCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@Id", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Arquivo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        break;

                    // Document types are replaced wholesale. Client documents reference them by
                    // DOCCod in block 31.
                    case 30:
                        Functions.InsertCommand("DELETE FROM Documento", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Documento (DOCCod, Nome) VALUES (@DOCCod, @Nome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@DOCCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        break;

                    // All client documents are replaced. The expired-document check after commit
                    // joins them with Cliente and Documento.
                    case 31:
                        Functions.InsertCommand("DELETE FROM Cliente_Documento", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO Cliente_Documento (CliCod, DOCCod, Numero, DataVencimento) VALUES (@CliCod, @DOCCod, @Numero, @DataVencimento)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DOCCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Numero", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataVencimento", System.Data.DbType.AnsiString));
                        break;

                    // Invoices are linked to orders by PedCodPDV, the server order number, not by
                    // the local PedCod.
                    case 32:
                        if (String.IsNullOrEmpty(PrincipalController.pedCodIn))
                        {
                            // With no filter the whole table is emptied, unlike Pedido, where
                            // local unsent rows survive.
                            Functions.InsertCommand("DELETE FROM NotaFiscal", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        }
                        else
                        {
                            Functions.InsertCommand("DELETE FROM NotaFiscal WHERE PedCodPDV IN (" + PrincipalController.pedCodIn + ")", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);
                        }

                        strSql = @"INSERT INTO NotaFiscal (NFCod, PedCodPDV, Numero, Serie, DataFaturamento, ChaveAcesso, ValorST, ValorICMS, ValorTotal, XML)
                        VALUES (@NFCod, @PedCodPDV, @Numero, @Serie, @DataFaturamento, @ChaveAcesso, @ValorST, @ValorICMS, @ValorTotal, @XML)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@NFCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedCodPDV", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Numero", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Serie", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataFaturamento", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@ChaveAcesso", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorST", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorICMS", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorTotal", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@XML", System.Data.DbType.AnsiString));
                        break;

                    // Lots per product and company are replaced wholesale.
                    case 33:
                        Functions.InsertCommand("DELETE FROM Produto_Lote", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Produto_Lote (ProdCod, RepEmpCod, Lote, Quantidade, DataValidade) 
                        VALUES (@ProdCod, @RepEmpCod, @Lote, @Quantidade, @DataValidade)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Lote", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Quantidade", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataValidade", System.Data.DbType.AnsiString));
                        break;

                    // Prices per product and state are replaced wholesale.
                    case 34:
                        Functions.InsertCommand("DELETE FROM Produto_Estado", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Produto_Estado (ProdCod, EstCod, Preco, PMC) 
                        VALUES (@ProdCod, @EstCod, @Preco, @PMC)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Preco", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMC", System.Data.DbType.Decimal));
                        break;

                    // Customer tax data is replaced wholesale. GrupoICMS and SomaRepasse are
                    // optional in the row layout.
                    case 35:
                        Functions.InsertCommand("DELETE FROM Cliente_Auxiliar", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Cliente_Auxiliar (CliCod, Tributacao, EstCod, CodIn, DescRep, GrupoICMS, SomaRepasse) 
                        VALUES (@CliCod, @Tributacao, @EstCod, @CodIn, @DescRep, @GrupoICMS, @SomaRepasse)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Tributacao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodIn", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DescRep", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@GrupoICMS", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@SomaRepasse", System.Data.DbType.Int64));
                        break;

                    // Tax data per product. In the row layout, columns 0 to 18 are mandatory and
                    // every column after CST is optional.
                    case 36:
                        Functions.InsertCommand("DELETE FROM Produto_Auxiliar", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Produto_Auxiliar (ProdCod, ProdutoEtico, ProdutoGenerico, Tipo, ValorDescontoPadrao, PMCCat169, BitCat169, DescIVA, BitCat1113, IVA, ICMSFora, 
                        AliquotaInterna, PMPF, EstCod, RedICMS, RedST, PMC, DescPMC, CST, CodTributacao, TipoRestricao, CodRestricao, TipoRestricao2, CodRestricao2, Prioridade,
                        AliquotaSubstituicao, CodOrigem, CodDestino, TravaPMPF, PMC_12, PMC_17, PMC_18, PMC_20, RedCodIn, TipoPisCofins, TipoGenerico)
                        VALUES (@ProdCod, @ProdutoEtico, @ProdutoGenerico, @Tipo, @ValorDescontoPadrao, @PMCCat169, @BitCat169, @DescIVA, @BitCat1113, @IVA, @ICMSFora, 
                        @AliquotaInterna, @PMPF, @EstCod, @RedICMS, @RedST, @PMC, @DescPMC, @CST, @CodTributacao, @TipoRestricao, @CodRestricao, @TipoRestricao2, @CodRestricao2, @Prioridade,
                        @AliquotaSubstituicao, @CodOrigem, @CodDestino, @TravaPMPF, @PMC_12, @PMC_17, @PMC_18, @PMC_20, @RedCodIn, @TipoPisCofins, @TipoGenerico)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdutoEtico", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdutoGenerico", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Tipo", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorDescontoPadrao", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMCCat169", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@BitCat169", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DescIVA", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@BitCat1113", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@IVA", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@ICMSFora", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@AliquotaInterna", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMPF", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RedICMS", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@RedST", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMC", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@DescPMC", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@CST", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodTributacao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoRestricao", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodRestricao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoRestricao2", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodRestricao2", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Prioridade", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@AliquotaSubstituicao", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodOrigem", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodDestino", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TravaPMPF", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMC_12", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMC_17", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMC_18", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@PMC_20", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@RedCodIn", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoPisCofins", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoGenerico", System.Data.DbType.Int64));

                        break;

                    // Extra discounts per price table and company are replaced wholesale.
                    case 37:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_RepresentadaEmpresa_DescontoAdicional", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO TabelaPreco_RepresentadaEmpresa_DescontoAdicional (TPCod, RepEmpCod, Desconto) 
                        VALUES (@TPCod, @RepEmpCod, @Desconto)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Desconto", System.Data.DbType.Decimal));
                        break;

                    // State restrictions for price tables are replaced wholesale.
                    case 38:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_Estado", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO TabelaPreco_Estado (TPCod, EstCod) VALUES (@TPCod, @EstCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        break;

                    // User and customer links are replaced wholesale.
                    case 39:
                        Functions.InsertCommand("DELETE FROM Usuario_Cliente", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO Usuario_Cliente (UsuCod, CliCod, UsuNome) VALUES(@UsuCod, @CliCod, @UsuNome)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@UsuCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@UsuNome", System.Data.DbType.AnsiString));
                        break;

                    // Tax rules per company are replaced wholesale. All four columns are
                    // mandatory.
                    case 40:
                        Functions.InsertCommand("DELETE FROM RepresentadaEmpresa_Tributacao", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO RepresentadaEmpresa_Tributacao (RepEmpCod, CodIn, PercentualRed, IdRegra) VALUES (@RepEmpCod, @CodIn, @PercentualRed, @IdRegra)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodIn", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PercentualRed", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@IdRegra", System.Data.DbType.Int64));
                        break;

                    // Resend rules are replaced wholesale. All nine columns in the row layout are
                    // mandatory.
                    case 41:
                        Functions.InsertCommand("DELETE FROM TabelaPreco_Reenvio", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = @"INSERT INTO TabelaPreco_Reenvio (TPCod, CliCod, Ordem, RepEmpCod, CodigoApontador, TipoDesconto, DescontoAdicional, OrdemFixa, CPCod)
                        VALUES (@TPCod, @CliCod, @Ordem, @RepEmpCod, @CodigoApontador, @TipoDesconto, @DescontoAdicional, @OrdemFixa, @CPCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@TPCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CliCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Ordem", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CodigoApontador", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoDesconto", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DescontoAdicional", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@OrdemFixa", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@CPCod", System.Data.DbType.Int64));
                        break;

                    // Company and state links are replaced wholesale.
                    case 42:
                        Functions.InsertCommand("DELETE FROM RepresentadaEmpresa_Estado", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO RepresentadaEmpresa_Estado (RepEmpCod, EstCod) VALUES (@RepEmpCod, @EstCod)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@RepEmpCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@EstCod", System.Data.DbType.Int64));
                        break;

                    // Return reasons are replaced wholesale, including DiasSolicitacao.
                    case 43:
                        Functions.InsertCommand("DELETE FROM MotivoDevolucao", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO MotivoDevolucao (MDevCod, Nome, DiasSolicitacao) VALUES (@MDevCod, @Nome, @DiasSolicitacao)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@MDevCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@DiasSolicitacao", System.Data.DbType.Int64));
                        break;

                    case 44:
                        // Read through Functions on another connection, before this transaction's
                        // delete, so the old statuses are still visible. The (long) casts expect
                        // integer values.
                        foreach (List<object> arrCampos in Functions.GetListArrObject("SELECT DevPedCodPDV, Status FROM DevolucaoPedido WHERE DevPedCodPDV > 0"))
                        {
                            // Example: a stored return with DevPedCodPDV 12 and Status 2 becomes
                            // {12, 2}. If the new row for 12 carries Status 3, a notification is
                            // queued.
                            arrDevolucaoPedido.Add(new DevolucaoPedido() { DevPedCodPDV = (long)arrCampos[0], Status = (long)arrCampos[1] });
                        }

                        // Only server-originated returns are replaced. Local returns keep their
                        // rows.
                        Functions.InsertCommand("DELETE FROM DevolucaoPedido WHERE DevPedCodPDV > 0", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        // DevPedCod comes from the row loop as the server key plus maxDevPedCod,
                        // never straight from a column.
                        strSql = @"INSERT INTO DevolucaoPedido (DevPedCod, DevPedCodPDV, PedCodPDV, MDevCod, Data, Valor, Status, SolicitacaoAprovada, UsuCodAprovaSolicitacao, DataAprovaSolicitacao, MotivoAprovaSolicitacao, NotaFiscalAprovada, UsuCodAprovaNotaFiscal, DataAprovaNotaFiscal, MotivoAprovaNotaFiscal) 
                        VALUES (@DevPedCod, @DevPedCodPDV, @PedCodPDV, @MDevCod, @Data, @Valor, @Status, @SolicitacaoAprovada, @UsuCodAprovaSolicitacao, @DataAprovaSolicitacao, @MotivoAprovaSolicitacao, @NotaFiscalAprovada, @UsuCodAprovaNotaFiscal, @DataAprovaNotaFiscal, @MotivoAprovaNotaFiscal)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@DevPedCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DevPedCodPDV", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@PedCodPDV", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@MDevCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Data", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Valor", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Status", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@SolicitacaoAprovada", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@UsuCodAprovaSolicitacao", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataAprovaSolicitacao", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@MotivoAprovaSolicitacao", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@NotaFiscalAprovada", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@UsuCodAprovaNotaFiscal", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@DataAprovaNotaFiscal", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@MotivoAprovaNotaFiscal", System.Data.DbType.AnsiString));
                        break;

                    case 45:
                        // Block 44 gave the server returns new DevPedCod values, so their old
                        // items are found as those of no local (unsent) return.
                        Functions.InsertCommand("DELETE FROM DevolucaoPedido_Produto WHERE DevPedCod NOT IN (SELECT DevPedCod FROM DevolucaoPedido WHERE IFNULL(DevPedCodPDV, 0) <= 0)", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO DevolucaoPedido_Produto (DevPedCod, ProdCod, ValorUn, Quantidade, ValorTotal) VALUES (@DevPedCod, @ProdCod, @ValorUn, @Quantidade, @ValorTotal)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@DevPedCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorUn", System.Data.DbType.Decimal));
                        objCommand.Parameters.Add(new SQLiteParameter("@Quantidade", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@ValorTotal", System.Data.DbType.Decimal));
                        break;

                    // Return-form templates. After the commit their files are fetched into
                    // data\devolucao when missing.
                    case 46:
                        Functions.InsertCommand("DELETE FROM ArquivoDevolucaoModelo", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO ArquivoDevolucaoModelo (ADMCod, Titulo, Arquivo, Tipo) VALUES (@ADMCod, @Titulo, @Arquivo, @Tipo)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ADMCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Titulo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Arquivo", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@Tipo", System.Data.DbType.Int64));
                        break;

                    // Tags are replaced wholesale. Products point to them through ProdTagCod from
                    // block 6.
                    case 47:
                        Functions.InsertCommand("DELETE FROM ProdutoTag", PrincipalController.strArquivo, strFunctionName, 0, objSQLiteConn, transaction);

                        strSql = "INSERT INTO ProdutoTag (ProdTagCod, Nome, TipoCor, Ordem) VALUES (@ProdTagCod, @Nome, @TipoCor, @Ordem)";

                        objCommand = new SQLiteCommand(strSql, objSQLiteConn, transaction);
                        objCommand.Parameters.Add(new SQLiteParameter("@ProdTagCod", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Nome", System.Data.DbType.AnsiString));
                        objCommand.Parameters.Add(new SQLiteParameter("@TipoCor", System.Data.DbType.Int64));
                        objCommand.Parameters.Add(new SQLiteParameter("@Ordem", System.Data.DbType.Int64));
                        break;

                    // Unknown block types are ignored and reported as success. This allows the
                    // server to send blocks this version does not understand.
                    default:
                        // Returning here skips the commit, so the finally block rolls back the
                        // empty transaction and closes the connection.
                        return true;
                }

                //Realizar as devidas conversões* e quebras
                string[] colunas = sql.Split(new string[] { "#S!P#" }, StringSplitOptions.None);
                // Rows are separated by "#S!P#". Empty pieces, such as the one after a trailing
                // separator, are skipped without error.
                foreach (string linhas in colunas)
                {
                    if (!String.IsNullOrEmpty(linhas))
                    {
                        // The positional layout of each block must match the server. A missing
                        // mandatory column throws IndexOutOfRange, and the block rolls back.
                        string[] colunas2 = linhas.Split(new string[] { "#S!C#" }, StringSplitOptions.None);
                        // The same tipo drives both switches, so each case here fills the command
                        // prepared by the matching case above.
                        switch (tipo)
                        {
                            case 1:
                                // Columns 0 to 18 are mandatory in this block. long.Parse throws
                                // on empty or non-numeric text, which rolls the whole
                                // configuration update back.
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@EmpCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@TokenEmpresa"].Value = colunas2[2];
                                objCommand.Parameters["@ControlaEstoque"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@EstoquePorRepresentada"].Value = long.Parse(colunas2[4]);
                                objCommand.Parameters["@PermiteVendaSemEstoque"].Value = long.Parse(colunas2[5]);
                                objCommand.Parameters["@QtdBannersExibidos"].Value = long.Parse(colunas2[6]);
                                objCommand.Parameters["@NomeEmpresa"].Value = colunas2[7];
                                objCommand.Parameters["@RazaoEmpresa"].Value = colunas2[8];
                                objCommand.Parameters["@CorFundoMenu"].Value = colunas2[9];
                                objCommand.Parameters["@CorTextoMenu"].Value = colunas2[10];
                                objCommand.Parameters["@CorFundoMenuTopo"].Value = colunas2[11];
                                objCommand.Parameters["@CorTextoTopo"].Value = colunas2[12];
                                // Logotipo holds a file name. After the commit it is fetched from
                                // Content/produtos/logos/ under the system URL.
                                objCommand.Parameters["@Logotipo"].Value = colunas2[13];
                                objCommand.Parameters["@UltimaVersao"].Value = long.Parse(colunas2[14]);
                                objCommand.Parameters["@NomeArquivoSetup"].Value = colunas2[15];
                                objCommand.Parameters["@PE_TelDDD"].Value = colunas2[16];
                                objCommand.Parameters["@PE_TelNumero"].Value = colunas2[17];
                                objCommand.Parameters["@LinkChat"].Value = colunas2[18];
                                // Columns from here on are optional and default to 0 or an empty
                                // string when absent. This lets shorter rows from older server
                                // layouts still load.
                                objCommand.Parameters["@UnificaTabelas"].Value = colunas2.Length > 19 ? long.Parse(colunas2[19]) : 0;
                                objCommand.Parameters["@QtdEstoqueRisco"].Value = colunas2.Length > 20 ? long.Parse(colunas2[20]) : 0;
                                objCommand.Parameters["@ExibirLotes"].Value = colunas2.Length > 21 ? long.Parse(colunas2[21]) : 0;
                                objCommand.Parameters["@ExibirNivelServico"].Value = colunas2.Length > 22 ? long.Parse(colunas2[22]) : 0;
                                objCommand.Parameters["@ExibirEntradas"].Value = colunas2.Length > 23 ? long.Parse(colunas2[23]) : 0;
                                objCommand.Parameters["@PrecoFabricaEstado"].Value = colunas2.Length > 24 ? long.Parse(colunas2[24]) : 0;
                                objCommand.Parameters["@ExibeQtdEstoque"].Value = colunas2.Length > 25 ? long.Parse(colunas2[25]) : 0;
                                objCommand.Parameters["@ExibeMaxQtdEstoque"].Value = colunas2.Length > 26 ? long.Parse(colunas2[26]) : 0;
                                objCommand.Parameters["@ERPLayoutCod"].Value = colunas2.Length > 27 ? long.Parse(colunas2[27]) : 0;
                                objCommand.Parameters["@BloqueiaVendaTabelaPrincipal"].Value = colunas2.Length > 28 ? long.Parse(colunas2[28]) : 0;
                                objCommand.Parameters["@ListaTodosProdutosPedido"].Value = colunas2.Length > 29 ? long.Parse(colunas2[29]) : 0;
                                objCommand.Parameters["@Boleto_TipoLayout"].Value = colunas2.Length > 31 ? long.Parse(colunas2[31]) : 0;
                                objCommand.Parameters["@HabilitaSugestaoCaixa"].Value = colunas2.Length > 32 ? long.Parse(colunas2[32]) : 0;
                                objCommand.Parameters["@PedidoMinimoImposto"].Value = colunas2.Length > 33 ? long.Parse(colunas2[33]) : 0;
                                objCommand.Parameters["@PESincronizaIniciaPedido"].Value = colunas2.Length > 34 ? long.Parse(colunas2[34]) : 0;
                                objCommand.Parameters["@PEMinutosMaximoSincronismo"].Value = colunas2.Length > 35 ? long.Parse(colunas2[35]) : 0;
                                objCommand.Parameters["@PEObrigaAtualizaUltimaVersao"].Value = colunas2.Length > 36 ? long.Parse(colunas2[36]) : 0;
                                // Optional text columns default to an empty string instead of 0.
                                objCommand.Parameters["@NomeTabelaMelhoresPrecos"].Value = colunas2.Length > 37 ? colunas2[37] : "";
                                objCommand.Parameters["@PEExibePrincipioAtivo"].Value = colunas2.Length > 38 ? long.Parse(colunas2[38]) : 0;
                                objCommand.Parameters["@CPFiltraPrazosValorMinimo"].Value = colunas2.Length > 39 ? long.Parse(colunas2[39]) : 0;
                                objCommand.Parameters["@PETPCodPadrao"].Value = colunas2.Length > 40 ? long.Parse(colunas2[40]) : 0;
                                objCommand.Parameters["@EmpTipoCod"].Value = colunas2.Length > 41 ? long.Parse(colunas2[41]) : 0;
                                objCommand.Parameters["@PEExibeCaixaFechada"].Value = colunas2.Length > 42 ? long.Parse(colunas2[42]) : 0;
                                objCommand.Parameters["@HabilitaCotacao"].Value = colunas2.Length > 43 ? long.Parse(colunas2[43]) : 0;
                                objCommand.Parameters["@UsuToken"].Value = colunas2.Length > 44 ? colunas2[44] : "";
                                objCommand.Parameters["@PEHabilitaDevolucao"].Value = colunas2.Length > 45 ? long.Parse(colunas2[45]) : 0;
                                break;

                            case 2:
                                // Both state columns are mandatory.
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                break;

                            case 3:
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@RazaoSocial"].Value = colunas2[1];
                                objCommand.Parameters["@NomeFantasia"].Value = colunas2[2];
                                objCommand.Parameters["@CNPJ"].Value = colunas2[3];
                                objCommand.Parameters["@Logradouro"].Value = colunas2[4];
                                objCommand.Parameters["@Numero"].Value = colunas2[5];
                                objCommand.Parameters["@Complemento"].Value = colunas2[6];
                                objCommand.Parameters["@Bairro"].Value = colunas2[7];
                                objCommand.Parameters["@Cidade"].Value = colunas2[8];
                                // EstCod, column 9, is parsed as an integer. The surrounding
                                // columns are stored as the server sent them.
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[9]);
                                objCommand.Parameters["@CEP"].Value = colunas2[10];
                                objCommand.Parameters["@Email"].Value = colunas2[11];
                                // Decimals are sent with a dot. Swapping it for a comma and
                                // parsing with pt-BR reads them correctly regardless of the
                                // machine's culture. Example: "1234.56" becomes "1234,56", which
                                // parses as 1234.56.
                                objCommand.Parameters["@LimiteCredito"].Value = decimal.Parse(colunas2[12].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@CreditoDisponivel"].Value = decimal.Parse(colunas2[13].Replace(".", ","), Functions.cultureInfoPtBr);
                                // Example: a row with 14 columns stores PrazoMedioMaximo,
                                // ValorMinimo and both group credit values as 0.
                                objCommand.Parameters["@PrazoMedioMaximo"].Value = colunas2.Length > 14 ? long.Parse(colunas2[14]) : 0;
                                objCommand.Parameters["@ValorMinimo"].Value = colunas2.Length > 15 ? decimal.Parse(colunas2[15].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@LimiteCreditoGrupo"].Value = colunas2.Length > 16 ? decimal.Parse(colunas2[16].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@CreditoDisponivelGrupo"].Value = colunas2.Length > 17 ? decimal.Parse(colunas2[17].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                break;

                            case 0:
                                // Columns 0 to 13 use the same positions and parsing as case 3.
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@RazaoSocial"].Value = colunas2[1];
                                objCommand.Parameters["@NomeFantasia"].Value = colunas2[2];
                                objCommand.Parameters["@CNPJ"].Value = colunas2[3];
                                objCommand.Parameters["@Logradouro"].Value = colunas2[4];
                                objCommand.Parameters["@Numero"].Value = colunas2[5];
                                objCommand.Parameters["@Complemento"].Value = colunas2[6];
                                objCommand.Parameters["@Bairro"].Value = colunas2[7];
                                objCommand.Parameters["@Cidade"].Value = colunas2[8];
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[9]);
                                objCommand.Parameters["@CEP"].Value = colunas2[10];
                                objCommand.Parameters["@Email"].Value = colunas2[11];
                                objCommand.Parameters["@LimiteCredito"].Value = decimal.Parse(colunas2[12].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@CreditoDisponivel"].Value = decimal.Parse(colunas2[13].Replace(".", ","), Functions.cultureInfoPtBr);
                                // Column 14 is mandatory here, whereas in case 3 position 14 is an
                                // optional field.
                                objCommand.Parameters["@DisponivelPedidoEletronico"].Value = long.Parse(colunas2[14]);
                                objCommand.Parameters["@Token"].Value = colunas2[15];
                                // Only the first panel row's user is kept. The 16th and 17th
                                // columns are mandatory, so a shorter row throws.
                                if (usuario.Count == 0)
                                {
                                    usuario.Add(colunas2[16]);//UsuCod
                                    usuario.Add(colunas2[17]);//UsuNome
                                }
                                break;

                            case 4:
                                objCommand.Parameters["@IndCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                // IndCodBI defaults to an empty string for two-column rows.
                                objCommand.Parameters["@IndCodBI"].Value = colunas2.Length > 2 ? colunas2[2] : "";
                                break;

                            case 5:
                                objCommand.Parameters["@PGCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                break;

                            case 6:
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                objCommand.Parameters["@PGCod"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@IndCod"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@CodigoReferencia"].Value = colunas2[4];
                                objCommand.Parameters["@EAN"].Value = colunas2[5];
                                objCommand.Parameters["@PercentualIPI"].Value = decimal.Parse(colunas2[6].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PercentualST"].Value = decimal.Parse(colunas2[7].Replace(".", ","), Functions.cultureInfoPtBr);
                                // This new Estoque value is what the post-commit check compares
                                // with the BkpEstoque snapshot to detect products that just came
                                // into stock.
                                objCommand.Parameters["@Estoque"].Value = long.Parse(colunas2[8]);
                                objCommand.Parameters["@FarmaciaPopular"].Value = long.Parse(colunas2[12]);
                                objCommand.Parameters["@Psicotropico"].Value = long.Parse(colunas2[13]);
                                objCommand.Parameters["@PrincipioAtivo"].Value = colunas2[14];
                                objCommand.Parameters["@Observacoes"].Value = colunas2[15];
                                // Columns 16 onward are optional, with 0 or an empty string for
                                // missing values.
                                objCommand.Parameters["@GrupoICMS"].Value = colunas2.Length > 16 ? colunas2[16] : "";
                                objCommand.Parameters["@PrecoRefFarmaciaPopular"].Value = colunas2.Length > 17 ? decimal.Parse(colunas2[17].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PMPF"].Value = colunas2.Length > 18 ? decimal.Parse(colunas2[18].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                // These are integers, parsed with the same dot-to-comma swap as
                                // decimals. A value containing a fraction would fail int.Parse.
                                objCommand.Parameters["@CaixaFechada"].Value = colunas2.Length > 20 ? int.Parse(colunas2[20].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PR_MobileQtdEstoqueRisco"].Value = colunas2.Length > 21 ? int.Parse(colunas2[21].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PR_MobileQtdEstoqueIndisponivel"].Value = colunas2.Length > 22 ? int.Parse(colunas2[22].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@ProdutoReferencia"].Value = colunas2.Length > 23 ? colunas2[23] : "";
                                objCommand.Parameters["@Volume"].Value = colunas2.Length > 24 ? colunas2[24] : "";
                                objCommand.Parameters["@PMCPadrao"].Value = colunas2.Length > 25 ? decimal.Parse(colunas2[25].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PercentualRepasse"].Value = colunas2.Length > 26 ? decimal.Parse(colunas2[26].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                // ProdTagCod defaults to 0 when the row has no column 27.
                                objCommand.Parameters["@ProdTagCod"].Value = colunas2.Length > 27 ? long.Parse(colunas2[27]) : 0;
                                break;

                            case 7:
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Arquivo"].Value = colunas2[1];
                                break;

                            case 8:
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                break;

                            case 9:
                                objCommand.Parameters["@CPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                // ValorMinimo, column 2, is mandatory. PrazoMedio and
                                // TipoPagamento default to 0.
                                objCommand.Parameters["@ValorMinimo"].Value = decimal.Parse(colunas2[2].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PrazoMedio"].Value = colunas2.Length > 3 ? long.Parse(colunas2[3]) : 0;
                                objCommand.Parameters["@TipoPagamento"].Value = colunas2.Length > 4 ? long.Parse(colunas2[4]) : 0;
                                break;

                            case 10:
                                objCommand.Parameters["@MNACod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                break;

                            case 11:
                                objCommand.Parameters["@TITCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Descricao"].Value = colunas2[2];
                                objCommand.Parameters["@Valor"].Value = decimal.Parse(colunas2[3].Replace(".", ","), Functions.cultureInfoPtBr);
                                // Data is stored as text and later passed to DATE() in the overdue
                                // check, so it must be in a form SQLite's date functions accept.
                                objCommand.Parameters["@Data"].Value = colunas2[4];
                                // Recebido is mandatory and Devolvido is optional. The
                                // overdue-title count treats a 0 or NULL in both as still open.
                                objCommand.Parameters["@Recebido"].Value = int.Parse(colunas2[5]);
                                objCommand.Parameters["@Devolvido"].Value = colunas2.Length > 6 ? int.Parse(colunas2[6]) : 0;
                                objCommand.Parameters["@TITCodBI"].Value = colunas2.Length > 7 ? colunas2[7] : "";
                                objCommand.Parameters["@BoletoDisponivel"].Value = colunas2.Length > 8 ? int.Parse(colunas2[8]) : 0;
                                break;

                            case 12:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                objCommand.Parameters["@DataInicial"].Value = colunas2[2];
                                objCommand.Parameters["@DataFinal"].Value = colunas2[3];
                                objCommand.Parameters["@Principal"].Value = int.Parse(colunas2[4]);
                                objCommand.Parameters["@Tipo"].Value = int.Parse(colunas2[5]);
                                objCommand.Parameters["@Percentual"].Value = decimal.Parse(colunas2[6].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@Exclusiva"].Value = int.Parse(colunas2[7]);
                                objCommand.Parameters["@TodosProdutos"].Value = int.Parse(colunas2[8]);
                                // Columns 9 onward are optional and default to 0.
                                objCommand.Parameters["@ValorMinimo"].Value = colunas2.Length > 9 ? decimal.Parse(colunas2[9].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PrazoAbsoluto"].Value = colunas2.Length > 10 ? int.Parse(colunas2[10]) : 0;
                                objCommand.Parameters["@QtdMinimaPedido"].Value = colunas2.Length > 11 ? int.Parse(colunas2[11]) : 0;
                                objCommand.Parameters["@PermiteReenvio"].Value = colunas2.Length > 12 ? int.Parse(colunas2[12]) : 0;
                                objCommand.Parameters["@OrdemReenvioFixa"].Value = colunas2.Length > 13 ? int.Parse(colunas2[13]) : 0;
                                objCommand.Parameters["@OrdemReenvioPreDefinida"].Value = colunas2.Length > 14 ? int.Parse(colunas2[14]) : 0;
                                objCommand.Parameters["@ExibeDescontoRepasseSoma"].Value = colunas2.Length > 16 ? int.Parse(colunas2[16]) : 0;
                                break;

                            case 13:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@PrecoVenda"].Value = decimal.Parse(colunas2[2].Replace(".", ","), Functions.cultureInfoPtBr);
                                // Percentual is the first ranking key in the best-price query,
                                // with the highest value winning.
                                objCommand.Parameters["@Percentual"].Value = decimal.Parse(colunas2[3].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@Multiplo"].Value = long.Parse(colunas2[4]);
                                // Obrigatorio, QtdMinima and QtdMaxima default to 0. QtdMinima is
                                // the third ranking key, with the smallest value winning.
                                objCommand.Parameters["@Obrigatorio"].Value = colunas2.Length > 5 ? long.Parse(colunas2[5]) : 0;
                                objCommand.Parameters["@QtdMinima"].Value = colunas2.Length > 6 ? long.Parse(colunas2[6]) : 0;
                                objCommand.Parameters["@QtdMaxima"].Value = colunas2.Length > 7 ? long.Parse(colunas2[7]) : 0;
                                objCommand.Parameters["@ValorST"].Value = colunas2.Length > 8 ? decimal.Parse(colunas2[8].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                break;

                            case 14:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@QtdMinima"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@PrecoVenda"].Value = decimal.Parse(colunas2[3].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@Percentual"].Value = decimal.Parse(colunas2[4].Replace(".", ","), Functions.cultureInfoPtBr);
                                break;

                            case 15:
                                // Link rows like this one carry two mandatory integer keys and
                                // nothing else.
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 16:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 17:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CPCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 18:
                                objCommand.Parameters["@PedStatusCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                break;

                            case 19:
                                objCommand.Parameters["@KitCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                objCommand.Parameters["@DataInicial"].Value = colunas2[2];
                                objCommand.Parameters["@DataFinal"].Value = colunas2[3];
                                objCommand.Parameters["@Tipo"].Value = int.Parse(colunas2[4]);
                                break;

                            case 20:
                                objCommand.Parameters["@KitCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Quantidade"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@PrecoVenda"].Value = decimal.Parse(colunas2[3].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@Percentual"].Value = decimal.Parse(colunas2[4].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorST"].Value = colunas2.Length > 5 ? decimal.Parse(colunas2[5].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                break;

                            case 21:
                                objCommand.Parameters["@KitCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 22:
                                objCommand.Parameters["@KitCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 23:
                                objCommand.Parameters["@KitCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 24:
                                // Default for a new order: server key plus offset. Example: key 7
                                // with maxPedCod 41 gives PedCod 48. The loop below replaces it
                                // with the existing local PedCod when the server order is already
                                // known.
                                long pedCod = long.Parse(colunas2[0]) + PrincipalController.maxPedCod;
                                // The snapshot is scanned linearly for every incoming row, so the
                                // work grows with known orders times incoming rows.
                                foreach (List<long> arr in PrincipalController.arrPedCodPDV)
                                {
                                    // The match compares column 0 with the stored PedCodPDV, while
                                    // column 1 is what gets stored as PedCodPDV. The two columns
                                    // must carry the same value for known orders to keep their
                                    // PedCod.
                                    if (long.Parse(colunas2[0]) == arr[1])
                                    {
                                        // Reusing the local key keeps block 25's items and the
                                        // notification link pointing at the same PedCod across
                                        // syncs.
                                        pedCod = arr[0];
                                        // A notification is raised only when the status differs
                                        // from the snapshot taken before the reload.
                                        if (arr[2] != long.Parse(colunas2[3]))
                                        {
                                            // Statuses 7 and 9 raise no notification. The continue
                                            // also skips the break, so the scan goes on through
                                            // the remaining entries with pedCod already set.
                                            if (long.Parse(colunas2[3]) == 7
                                                || long.Parse(colunas2[3]) == 9)
                                                continue;

                                            // Badge style by status. 1 and 3 show as pending, 2
                                            // and 4 as refused, 5 as warning, and any other value
                                            // as success.
                                            string className = "success";
                                            // Example: a change to status 4 gets "danger" with "fa
                                            // fa-ban", while a change to status 6 falls through
                                            // and keeps "success" with "fa fa-check".
                                            string icon = "fa fa-check";
                                            switch (long.Parse(colunas2[3]))
                                            {
                                                case 1:
                                                case 3:
                                                    className = "primary";
                                                    icon = "fa fa-clock-o";
                                                    break;

                                                case 2:
                                                case 4:
                                                    className = "danger";
                                                    icon = "fa fa-ban";
                                                    break;

                                                // Status 5 changes only the class. Its icon stays
                                                // "fa fa-check".
                                                case 5:
                                                    className = "warning";
                                                    break;
                                            }

                                            // The link carries the local PedCod, so it opens the
                                            // order even though the server key differs.
                                            arrNotificacoes.Add(new Notificacao
                                            {
                                                Descricao = "Retorno do pedido '<b>" + colunas2[1] + "</b>' atualizado.",
                                                URL = "pedido_consulta.html?pedcod=" + pedCod.ToString(),
                                                Lida = false,
                                                ClassName = className,
                                                Icon = icon,
                                            });
                                        }
                                        // Stops at the first match. PedCodPDV values are assumed
                                        // unique among local orders.
                                        break;
                                    }
                                }

                                objCommand.Parameters["@PedCod"].Value = pedCod;
                                // Column 1 is stored as PedCodPDV. Later snapshots match that
                                // stored value against column 0 of incoming rows.
                                objCommand.Parameters["@PedCodPDV"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Data"].Value = colunas2[2];
                                objCommand.Parameters["@PedStatusCod"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[4]);
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[5]);
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[6]);
                                objCommand.Parameters["@CPCod"].Value = long.Parse(colunas2[7]);
                                // Observacoes is stored as the server sent it. Only the numeric
                                // columns are parsed.
                                objCommand.Parameters["@Observacoes"].Value = colunas2[8];
                                objCommand.Parameters["@MediaDescontos"].Value = decimal.Parse(colunas2[9].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PedValorTotalMercadoria"].Value = decimal.Parse(colunas2[10].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PedValorTotalST"].Value = decimal.Parse(colunas2[11].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PedValorTotalIPI"].Value = decimal.Parse(colunas2[12].Replace(".", ","), Functions.cultureInfoPtBr);

                                // Kept in a local variable so that it can cap the invoiced item
                                // total below.
                                decimal PedValorTotalVendaItens = decimal.Parse(colunas2[13].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PedValorTotalVendaItens"].Value = PedValorTotalVendaItens;

                                decimal PedValorTotal = decimal.Parse(colunas2[14].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PedValorTotal"].Value = PedValorTotal;

                                decimal PedValorTotalFaturadoItens = decimal.Parse(colunas2[15].Replace(".", ","), Functions.cultureInfoPtBr);
                                // Invoiced totals are capped at the ordered totals. Example: 120
                                // invoiced against 100 ordered is stored as 100.
                                if (PedValorTotalFaturadoItens > PedValorTotalVendaItens)
                                    PedValorTotalFaturadoItens = PedValorTotalVendaItens;
                                objCommand.Parameters["@PedValorTotalFaturadoItens"].Value = PedValorTotalFaturadoItens;

                                // Same cap for the order total. Example: 250.00 invoiced against a
                                // total of 240.00 is stored as 240.00.
                                decimal PedValorTotalFaturado = decimal.Parse(colunas2[16].Replace(".", ","), Functions.cultureInfoPtBr);
                                if (PedValorTotalFaturado > PedValorTotal)
                                    PedValorTotalFaturado = PedValorTotal;
                                objCommand.Parameters["@PedValorTotalFaturado"].Value = PedValorTotalFaturado;

                                // PedCodEDI, column 17, is the last mandatory column. Columns 18
                                // to 23 are optional and default to 0 or an empty string.
                                objCommand.Parameters["@PedCodEDI"].Value = colunas2[17];
                                objCommand.Parameters["@UsuCod"].Value = colunas2.Length > 18 ? long.Parse(colunas2[18]) : 0;
                                objCommand.Parameters["@CobTipo"].Value = colunas2.Length > 19 ? colunas2[19] : "";
                                objCommand.Parameters["@CobURLCobranca"].Value = colunas2.Length > 20 ? colunas2[20] : "";
                                objCommand.Parameters["@CobURLBoletoPDF"].Value = colunas2.Length > 21 ? colunas2[21] : "";
                                objCommand.Parameters["@CobQRCodePixBase64"].Value = colunas2.Length > 22 ? colunas2[22] : "";
                                objCommand.Parameters["@CobQRCodePixPayload"].Value = colunas2.Length > 23 ? colunas2[23] : "";
                                break;

                            case 25:
                                // Items use the same key mapping as block 24, so they must resolve
                                // to the PedCod their order header received.
                                long pedCod2 = long.Parse(colunas2[0]) + PrincipalController.maxPedCod;
                                // Only the key is looked up here. Item rows raise no
                                // notifications.
                                foreach (List<long> arr in PrincipalController.arrPedCodPDV)
                                {
                                    if (long.Parse(colunas2[0]) == arr[1])
                                    {
                                        pedCod2 = arr[0];
                                        break;
                                    }
                                }

                                objCommand.Parameters["@PedCod"].Value = pedCod2;
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[1]);

                                // Kept in a local variable to cap the invoiced quantity below.
                                long Quantidade = long.Parse(colunas2[2]);
                                objCommand.Parameters["@QuantidadePedida"].Value = Quantidade;

                                objCommand.Parameters["@ValorUnitarioBruto"].Value = decimal.Parse(colunas2[3].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PercentualDesconto"].Value = decimal.Parse(colunas2[4].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorDesconto"].Value = decimal.Parse(colunas2[5].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorUnitario"].Value = decimal.Parse(colunas2[6].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PercentualST"].Value = decimal.Parse(colunas2[7].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorST"].Value = decimal.Parse(colunas2[8].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PercentualIPI"].Value = decimal.Parse(colunas2[9].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorIPI"].Value = decimal.Parse(colunas2[10].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorUnitarioTotal"].Value = decimal.Parse(colunas2[11].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorTotalMercadoria"].Value = decimal.Parse(colunas2[12].Replace(".", ","), Functions.cultureInfoPtBr);

                                decimal ValorTotalVenda = decimal.Parse(colunas2[13].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorTotalVenda"].Value = ValorTotalVenda;

                                // KitCod and MNACod are mandatory integers, so rows with no kit or
                                // reason must still send a number.
                                objCommand.Parameters["@KitCod"].Value = long.Parse(colunas2[14]);
                                objCommand.Parameters["@MNACod"].Value = long.Parse(colunas2[15]);

                                long QuantidadeFaturada = long.Parse(colunas2[16]);
                                // Invoiced quantity is capped at the ordered quantity, and the
                                // invoiced value at the sale value, as in the header.
                                if (QuantidadeFaturada > Quantidade)
                                    QuantidadeFaturada = Quantidade;
                                // Example: 10 ordered and 12 invoiced stores a QuantidadeFaturada
                                // of 10.
                                objCommand.Parameters["@QuantidadeFaturada"].Value = QuantidadeFaturada;

                                decimal ValorTotalFaturado = decimal.Parse(colunas2[17].Replace(".", ","), Functions.cultureInfoPtBr);
                                if (ValorTotalFaturado > ValorTotalVenda)
                                    ValorTotalFaturado = ValorTotalVenda;
                                objCommand.Parameters["@ValorTotalFaturado"].Value = ValorTotalFaturado;
                                break;

                            case 26:
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Estoque"].Value = long.Parse(colunas2[2]);
                                break;

                            case 27:
                                objCommand.Parameters["@CPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Dias"].Value = long.Parse(colunas2[1]);
                                break;

                            case 28:
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CPCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 29:
                                // Id is the key the post-commit step uses to mark this banner as
                                // downloaded.
                                objCommand.Parameters["@Id"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Arquivo"].Value = colunas2[1];
                                // TPCod and ProdCod default to 0 for two-column rows.
                                objCommand.Parameters["@TPCod"].Value = colunas2.Length > 2 ? long.Parse(colunas2[2]) : 0;
                                objCommand.Parameters["@ProdCod"].Value = colunas2.Length > 3 ? long.Parse(colunas2[3]) : 0;
                                break;

                            case 30:
                                objCommand.Parameters["@DOCCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                break;

                            case 31:
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@DOCCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Numero"].Value = colunas2[2];
                                // DataVencimento is stored as text and later passed to DATE() in
                                // the expired-document check.
                                objCommand.Parameters["@DataVencimento"].Value = colunas2[3];
                                break;

                            case 32:
                                objCommand.Parameters["@NFCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@PedCodPDV"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Numero"].Value = colunas2[2];
                                objCommand.Parameters["@Serie"].Value = colunas2[3];
                                objCommand.Parameters["@DataFaturamento"].Value = colunas2[4];
                                objCommand.Parameters["@ChaveAcesso"].Value = colunas2[5];
                                objCommand.Parameters["@ValorST"].Value = decimal.Parse(colunas2[6].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorICMS"].Value = decimal.Parse(colunas2[7].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ValorTotal"].Value = decimal.Parse(colunas2[8].Replace(".", ","), Functions.cultureInfoPtBr);
                                // The XML column is stored as the server's text, with no parsing.
                                objCommand.Parameters["@XML"].Value = colunas2[9];
                                break;

                            case 33:
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Lote"].Value = colunas2[2];
                                objCommand.Parameters["@Quantidade"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@DataValidade"].Value = colunas2[4];
                                break;

                            case 34:
                                // Preco and PMC use the same dot-to-comma decimal parsing as the
                                // other blocks.
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Preco"].Value = decimal.Parse(colunas2[2].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PMC"].Value = decimal.Parse(colunas2[3].Replace(".", ","), Functions.cultureInfoPtBr);
                                break;

                            case 35:
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Tributacao"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@CodIn"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@DescRep"].Value = long.Parse(colunas2[4]);
                                objCommand.Parameters["@GrupoICMS"].Value = colunas2.Length > 5 ? colunas2[5] : "";
                                objCommand.Parameters["@SomaRepasse"].Value = colunas2.Length > 6 ? long.Parse(colunas2[6]) : 0;
                                break;

                            case 36:
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@ProdutoEtico"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@ProdutoGenerico"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@Tipo"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@ValorDescontoPadrao"].Value = decimal.Parse(colunas2[4].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PMCCat169"].Value = decimal.Parse(colunas2[5].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@BitCat169"].Value = long.Parse(colunas2[6]);
                                objCommand.Parameters["@DescIVA"].Value = decimal.Parse(colunas2[7].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@BitCat1113"].Value = long.Parse(colunas2[8]);
                                objCommand.Parameters["@IVA"].Value = decimal.Parse(colunas2[9].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@ICMSFora"].Value = decimal.Parse(colunas2[10].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@AliquotaInterna"].Value = decimal.Parse(colunas2[11].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PMPF"].Value = decimal.Parse(colunas2[12].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[13]);
                                objCommand.Parameters["@RedICMS"].Value = decimal.Parse(colunas2[14].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@RedST"].Value = decimal.Parse(colunas2[15].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@PMC"].Value = decimal.Parse(colunas2[16].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@DescPMC"].Value = decimal.Parse(colunas2[17].Replace(".", ","), Functions.cultureInfoPtBr);
                                // CST, column 18, is the last mandatory column in this block.
                                objCommand.Parameters["@CST"].Value = colunas2[18];
                                objCommand.Parameters["@CodTributacao"].Value = colunas2.Length > 19 ? long.Parse(colunas2[19]) : 0;
                                objCommand.Parameters["@TipoRestricao"].Value = colunas2.Length > 20 ? colunas2[20] : "";
                                objCommand.Parameters["@CodRestricao"].Value = colunas2.Length > 21 ? long.Parse(colunas2[21]) : 0;
                                objCommand.Parameters["@TipoRestricao2"].Value = colunas2.Length > 22 ? colunas2[22] : "";
                                objCommand.Parameters["@CodRestricao2"].Value = colunas2.Length > 23 ? long.Parse(colunas2[23]) : 0;
                                objCommand.Parameters["@Prioridade"].Value = colunas2.Length > 24 ? long.Parse(colunas2[24]) : 0;
                                objCommand.Parameters["@AliquotaSubstituicao"].Value = colunas2.Length > 25 ? decimal.Parse(colunas2[25].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@CodOrigem"].Value = colunas2.Length > 26 ? long.Parse(colunas2[26]) : 0;
                                objCommand.Parameters["@CodDestino"].Value = colunas2.Length > 27 ? long.Parse(colunas2[27]) : 0;
                                objCommand.Parameters["@TravaPMPF"].Value = colunas2.Length > 28 ? decimal.Parse(colunas2[28].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PMC_12"].Value = colunas2.Length > 29 ? decimal.Parse(colunas2[29].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PMC_17"].Value = colunas2.Length > 30 ? decimal.Parse(colunas2[30].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PMC_18"].Value = colunas2.Length > 31 ? decimal.Parse(colunas2[31].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@PMC_20"].Value = colunas2.Length > 32 ? decimal.Parse(colunas2[32].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@RedCodIn"].Value = colunas2.Length > 33 ? decimal.Parse(colunas2[33].Replace(".", ","), Functions.cultureInfoPtBr) : 0;
                                objCommand.Parameters["@TipoPisCofins"].Value = colunas2.Length > 34 ? long.Parse(colunas2[34]) : 0;
                                objCommand.Parameters["@TipoGenerico"].Value = colunas2.Length > 35 ? long.Parse(colunas2[35]) : 0;
                                break;

                            case 37:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Desconto"].Value = decimal.Parse(colunas2[2].Replace(".", ","), Functions.cultureInfoPtBr);
                                break;

                            case 38:
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 39:
                                objCommand.Parameters["@UsuCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@UsuNome"].Value = colunas2[2];
                                break;

                            case 40:
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CodIn"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@PercentualRed"].Value = decimal.Parse(colunas2[2].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@IdRegra"].Value = long.Parse(colunas2[3]);
                                break;

                            case 41:
                                // All nine columns are read by position, and none has a default.
                                objCommand.Parameters["@TPCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@CliCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@Ordem"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@CodigoApontador"].Value = colunas2[4];
                                objCommand.Parameters["@TipoDesconto"].Value = long.Parse(colunas2[5]);
                                objCommand.Parameters["@DescontoAdicional"].Value = decimal.Parse(colunas2[6].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@OrdemFixa"].Value = long.Parse(colunas2[7]);
                                objCommand.Parameters["@CPCod"].Value = long.Parse(colunas2[8]);
                                break;

                            case 42:
                                objCommand.Parameters["@RepEmpCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@EstCod"].Value = long.Parse(colunas2[1]);
                                break;

                            case 43:
                                objCommand.Parameters["@MDevCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                objCommand.Parameters["@DiasSolicitacao"].Value = long.Parse(colunas2[2]);
                                break;

                            case 44:
                                // Returns always use the offset. Unlike orders, there is no lookup
                                // of an existing local key, so keys depend on maxDevPedCod at the
                                // time of loading.
                                long devPedCod = long.Parse(colunas2[0]) + PrincipalController.maxDevPedCod;
                                // Example: server return 5 with maxDevPedCod 30 is stored as
                                // DevPedCod 35 with DevPedCodPDV 5.
                                objCommand.Parameters["@DevPedCod"].Value = devPedCod;
                                objCommand.Parameters["@DevPedCodPDV"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@MDevCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@PedCodPDV"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@Data"].Value = colunas2[3];
                                objCommand.Parameters["@Valor"].Value = decimal.Parse(colunas2[4].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@Status"].Value = long.Parse(colunas2[5]);
                                objCommand.Parameters["@SolicitacaoAprovada"].Value = long.Parse(colunas2[6]);
                                objCommand.Parameters["@UsuCodAprovaSolicitacao"].Value = long.Parse(colunas2[7]);
                                objCommand.Parameters["@DataAprovaSolicitacao"].Value = colunas2[8];
                                objCommand.Parameters["@MotivoAprovaSolicitacao"].Value = colunas2[9];
                                objCommand.Parameters["@NotaFiscalAprovada"].Value = long.Parse(colunas2[10]);
                                objCommand.Parameters["@UsuCodAprovaNotaFiscal"].Value = long.Parse(colunas2[11]);
                                objCommand.Parameters["@DataAprovaNotaFiscal"].Value = colunas2[12];
                                objCommand.Parameters["@MotivoAprovaNotaFiscal"].Value = colunas2[13];

                                // Uses the snapshot taken before the delete, so only returns that
                                // already existed locally can trigger a status-change
                                // notification.
                                DevolucaoPedido dp = arrDevolucaoPedido.FirstOrDefault(x => x.DevPedCodPDV == long.Parse(colunas2[0]));
                                if (dp != null)
                                {
                                    if (dp.Status != long.Parse(colunas2[5]))
                                    {
                                        // The text names the new status through
                                        // DevolucaoConsultaController.GetStatusNome and links to
                                        // the returns list page, not to a single return.
                                        arrNotificacoes.Add(new Notificacao
                                        {
                                            Descricao = "Atualização de status da <b>Devolução #" + dp.DevPedCodPDV.ToString() + ".<br/>Novo status:</b> " + DevolucaoConsultaController.GetStatusNome(long.Parse(colunas2[5])),
                                            URL = "devolucao_consulta.html",
                                            Lida = false,
                                            ClassName = "info",
                                            Icon = "fa fa-info",
                                        });
                                    }
                                }
                                break;

                            case 45:
                                // Must match the offset used for the parent return in block 44, or
                                // items attach to the wrong return.
                                long devPedCod2 = long.Parse(colunas2[0]) + PrincipalController.maxDevPedCod;
                                // Example: an item of server return 5 with maxDevPedCod 30 goes to
                                // DevPedCod 35, matching its header from block 44.
                                objCommand.Parameters["@DevPedCod"].Value = devPedCod2;
                                objCommand.Parameters["@ProdCod"].Value = long.Parse(colunas2[1]);
                                objCommand.Parameters["@ValorUn"].Value = decimal.Parse(colunas2[2].Replace(".", ","), Functions.cultureInfoPtBr);
                                objCommand.Parameters["@Quantidade"].Value = long.Parse(colunas2[3]);
                                objCommand.Parameters["@ValorTotal"].Value = decimal.Parse(colunas2[4].Replace(".", ","), Functions.cultureInfoPtBr);
                                break;

                            case 46:
                                // All four template columns are mandatory. The Arquivo name is
                                // later checked against data\devolucao before any download.
                                objCommand.Parameters["@ADMCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Titulo"].Value = colunas2[1];
                                objCommand.Parameters["@Arquivo"].Value = colunas2[2];
                                objCommand.Parameters["@Tipo"].Value = long.Parse(colunas2[3]);
                                break;

                            case 47:
                                // All four tag columns are mandatory.
                                objCommand.Parameters["@ProdTagCod"].Value = long.Parse(colunas2[0]);
                                objCommand.Parameters["@Nome"].Value = colunas2[1];
                                objCommand.Parameters["@TipoCor"].Value = long.Parse(colunas2[2]);
                                objCommand.Parameters["@Ordem"].Value = long.Parse(colunas2[3]);
                                break;
                        }

                        // One insert per row, reusing the prepared command with new parameter
                        // values.
                        objCommand.ExecuteNonQuery();
                    }
                }

                // Commits before the follow-up queries below, because those run on other
                // connections and must see the new rows.
                transaction.Commit();
                // A null here tells the finally block the work is committed, so no rollback
                // follows even if a later post-commit step throws.
                transaction = null;

                // The stock-entry check reads Produto and BkpEstoque after the commit, so it only
                // makes sense for block 6, which fills both.
                if (tipo == 6)
                {
                    // Counts products on the wish list that now have stock but had none in the
                    // snapshot, meaning they just came into stock.
                    int existeEstoqueDesejado = 0;
                    // If the query returns nothing that parses, TryParse leaves 0 and no wish-list
                    // notification follows.
                    int.TryParse(Functions.ReturnString(@"SELECT COUNT(1)
                    FROM Produto PR
                    INNER JOIN AviseMe AV ON PR.ProdCod = AV.ProdCod
                    WHERE Estoque > 0
                    AND NOT EXISTS (SELECT 1 FROM BkpEstoque WHERE ProdCod = PR.ProdCod)", PrincipalController.strArquivo, strFunctionName), out existeEstoqueDesejado);

                    // Older "wished" entry flags are cleared only when there is a new wished entry
                    // to highlight.
                    if (existeEstoqueDesejado > 0)
                        Functions.InsertCommand("UPDATE Entradas SET AviseMe = 0", PrincipalController.strArquivo, strFunctionName);

                    // Every product that just came into stock is logged as an entry. AviseMe holds
                    // the product code when it was on the wish list, otherwise 0.
                    Functions.InsertCommand(@"INSERT INTO Entradas (RepEmpCod, ProdCod, DataEntrada, AviseMe)
                    SELECT 0, PR.ProdCod, DATETIME('NOW', 'LOCALTIME'), IFNULL(AV.ProdCod, 0)
                    FROM Produto PR
                    LEFT JOIN AviseMe AV ON PR.ProdCod = AV.ProdCod
                    WHERE Estoque > 0
                    AND NOT EXISTS (SELECT 1 FROM BkpEstoque WHERE ProdCod = PR.ProdCod)", PrincipalController.strArquivo, strFunctionName);

                    // Uses the same count as above. The wish-list cleanup and notification happen
                    // only when at least one wished product arrived.
                    if (existeEstoqueDesejado > 0)
                    {
                        // Wish-list items that were fulfilled are removed, so the next sync does
                        // not count them again.
                        Functions.InsertCommand("DELETE FROM AviseMe WHERE ProdCod IN (SELECT ProdCod FROM Entradas WHERE AviseMe > 0)", PrincipalController.strArquivo, strFunctionName);
                        // The link target depends on ExibirEntradas as returned by
                        // ConfiguracaoController.GetConfiguracao, a value that block 1 writes.
                        PrincipalController.arrNotificacoes.Add(new Notificacao
                        {
                            Descricao = "<b>" + existeEstoqueDesejado.ToString() + "</b> " + (existeEstoqueDesejado > 1 ? "produtos desejados entraram em estoque" : "produto desejado entrou em estoque") + ".",
                            URL = "relatorio_" + (ConfiguracaoController.GetConfiguracao().ExibirEntradas ? "entradas" : "produtos") + ".html",
                            Lida = false,
                            ClassName = "info",
                            Icon = "fa fa-check",
                        });
                    }
                }

                // Expired client documents produce at most one notification per day. The NOT
                // EXISTS looks for one already saved today whose text contains "documento" and
                // "vencido", so the wording below must keep both words.
                if (tipo == 31)
                {
                    // Example: three documents due on or before today, with no matching
                    // notification saved today, give 3 and the text "3 documentos vencidos
                    // pendentes de regularização".
                    int temDocumentoVencido = 0;
                    int.TryParse(Functions.ReturnString(@"SELECT COUNT(1)
                    FROM Cliente_Documento C_D
                    INNER JOIN Cliente CLI ON C_D.CliCod = CLI.CliCod
                    INNER JOIN Documento D ON C_D.DOCCod = D.DOCCod
                    WHERE DATE('NOW', 'LOCALTIME') >= DATE(DataVencimento)
                    AND NOT EXISTS (SELECT 1 FROM Notificacao WHERE DATE('NOW', 'LOCALTIME') = DATE(Data) AND Descricao LIKE '%documento%' AND Descricao LIKE '%vencido%')", PrincipalController.strArquivo, strFunctionName), out temDocumentoVencido);

                    if (temDocumentoVencido > 0)
                    {
                        Functions.InsertCommand("DELETE FROM AviseMe WHERE ProdCod IN (SELECT ProdCod FROM Entradas WHERE AviseMe > 0)", PrincipalController.strArquivo, strFunctionName);
                        PrincipalController.arrNotificacoes.Add(new Notificacao
                        {
                            Descricao = "<b>" + temDocumentoVencido.ToString() + "</b> " + (temDocumentoVencido > 1 ? "documentos vencidos pendentes" : "documento vencido pendente") + " de regularização.",
                            URL = "relatorio_documentos.html",
                            Lida = false,
                            ClassName = "danger",
                            Icon = "fa fa-file-text-o",
                        });
                    }
                }

                if (tipo == 11)
                {
                    // Example: titles dated yesterday or earlier count, while a title dated today
                    // does not, because the comparison is strictly greater.
                    int temDocumentoVencido = 0;
                    // Overdue titles are those dated before today that are neither received nor
                    // returned. NULL flags count as 0. There is no once-per-day guard, so every
                    // load of block 11 adds a notification.
                    int.TryParse(Functions.ReturnString(@"SELECT COUNT(1) FROM Titulo
                    WHERE DATE('NOW', 'LOCALTIME') > DATE(Data)
                    AND IFNULL(Recebido, 0) = 0
                    AND IFNULL(Devolvido, 0) = 0", PrincipalController.strArquivo, strFunctionName), out temDocumentoVencido);

                    if (temDocumentoVencido > 0)
                    {
                        PrincipalController.arrNotificacoes.Add(new Notificacao
                        {
                            Descricao = "<b>" + temDocumentoVencido.ToString() + "</b> " + (temDocumentoVencido > 1 ? "títulos vencidos pendentes" : "título vencido pendente") + " de regularização.",
                            URL = "relatorio_titulos.html",
                            Lida = false,
                            ClassName = "danger",
                            Icon = "fa fa-file-text-o",
                        });
                    }
                }

                // Notifications from this block, including those collected for orders and returns
                // in the loop above, are saved here and cleared so no later block saves them
                // twice.
                if (PrincipalController.arrNotificacoes.Count > 0)
                {
                    // Saved one at a time through NotificacaoController. If a save throws, this
                    // already committed block still reports false and the sync stops.
                    foreach (Notificacao notificacao in PrincipalController.arrNotificacoes)
                    {
                        NotificacaoController.SalvaNotificacao(notificacao);
                    }
                    PrincipalController.arrNotificacoes.Clear();
                }

                // The logo step runs only for the configuration block, whose UPDATE has just reset
                // DownloadLogotipoRealizado to 0.
                if (tipo == 1)
                {
                    //Download logotipo
                    try
                    {
                        // The logo download runs after the block commits, so it uses the name just
                        // stored. Any error is swallowed, and the block still reports success.
                        string logotipo = Functions.GetArrObject("SELECT IFNULL(Logotipo, '') FROM Configuracao")[0].ToString();
                        // An empty Logotipo means no logo, and DownloadLogotipoRealizado stays at
                        // the 0 that block 1 wrote.
                        if (!String.IsNullOrEmpty(logotipo))
                        {
                            string local = System.IO.Path.Combine(System.Environment.CurrentDirectory, "data");
                            // Logos are stored in data\logo, which is created on first use.
                            string logotipoPathLocal = System.IO.Path.Combine(local, "logo");
                            if (!System.IO.Directory.Exists(logotipoPathLocal))
                            {
                                System.IO.Directory.CreateDirectory(logotipoPathLocal);
                            }

                            // The logo comes from Content/produtos/logos/ under the system URL,
                            // not the service URL.
                            string url_arquivo1 = Functions.urlSistema + "Content/produtos/logos/" + logotipo;
                            string local_arquivo = System.IO.Path.Combine(logotipoPathLocal, logotipo);

                            // A logo name that would land outside data\logo is not downloaded, and
                            // the method returns success.
                            if (!CaminhoDentroDaPasta(logotipoPathLocal, local_arquivo))
                                return true;

                            // An existing file counts as downloaded. A changed logo with the same
                            // file name is not fetched again.
                            bool download = System.IO.File.Exists(local_arquivo);
                            // The boolean from Functions.DownloadFile decides whether the flag is
                            // set. A failed download leaves it at 0 until a later sync.
                            if (!download && Functions.DownloadFile(url_arquivo1, local_arquivo))
                                download = true;

                            if (download)
                                Functions.InsertCommand("UPDATE Configuracao SET DownloadLogotipoRealizado = 1", PrincipalController.strArquivo, strFunctionName);
                        }
                    }
                    catch (Exception) { }
                }

                // Files are checked for every Banner row after the commit, not only for rows that
                // are new in this block.
                if (tipo == 29)
                {
                    //Download banners
                    try
                    {
                        string sDir = System.IO.Path.Combine(System.Environment.CurrentDirectory, "data");
                        string bannerPathLocal = System.IO.Path.Combine(sDir, "banner");
                        if (!System.IO.Directory.Exists(bannerPathLocal))
                        {
                            System.IO.Directory.CreateDirectory(bannerPathLocal);
                        }

                        foreach (List<object> banner in Functions.GetListArrObject("SELECT Id, Arquivo FROM Banner"))
                        {
                            // Files are fetched only if missing. bannerAtualizado becomes true
                            // only when something was actually downloaded.
                            string url_arquivo1 = Functions.urlSistema + "Content/banners/" + banner[1]?.ToString();
                            // The local file keeps the server's file name, so a later sync finds
                            // it by that name and skips the download.
                            string local_arquivo = System.IO.Path.Combine(bannerPathLocal, banner[1].ToString());

                            // Banner names that resolve outside data\banner are skipped, but the
                            // other banners are still processed.
                            if (!CaminhoDentroDaPasta(bannerPathLocal, local_arquivo))
                                continue;

                            bool download = System.IO.File.Exists(local_arquivo);
                            if (!download && Functions.DownloadFile(url_arquivo1, local_arquivo))
                            {
                                download = true;
                                PrincipalController.bannerAtualizado = true;
                            }

                            // Marks each banner whose file exists locally, whether it was
                            // downloaded now or in an earlier sync.
                            if (download)
                                Functions.InsertCommand("UPDATE Banner SET DownloadRealizado = 1 WHERE Id = " + banner[0]?.ToString(), PrincipalController.strArquivo, strFunctionName);
                        }
                    }
                    catch (Exception) { }
                }

                // Follows the same fetch-if-missing pattern as banners, into data\devolucao, but
                // never sets bannerAtualizado.
                if (tipo == 46)
                {
                    //Download arquivo de devolução
                    try
                    {
                        string sDir = System.IO.Path.Combine(System.Environment.CurrentDirectory, "data");
                        string bannerPathLocal = System.IO.Path.Combine(sDir, "devolucao");
                        if (!System.IO.Directory.Exists(bannerPathLocal))
                        {
                            System.IO.Directory.CreateDirectory(bannerPathLocal);
                        }

                        foreach (List<object> arquivo in Functions.GetListArrObject("SELECT ADMCod, Arquivo FROM ArquivoDevolucaoModelo"))
                        {
                            string url_arquivo1 = Functions.urlSistema + "Content/devolucao/" + arquivo[1]?.ToString();
                            string local_arquivo = System.IO.Path.Combine(bannerPathLocal, arquivo[1].ToString());

                            // Return-form file names that resolve outside data\devolucao are
                            // skipped one by one.
                            if (!CaminhoDentroDaPasta(bannerPathLocal, local_arquivo))
                                continue;

                            bool download = System.IO.File.Exists(local_arquivo);
                            if (!download && Functions.DownloadFile(url_arquivo1, local_arquivo))
                            {
                                download = true;
                            }

                            // The DownloadRealizado flag is set per template row, keyed by ADMCod.
                            if (download)
                                Functions.InsertCommand("UPDATE ArquivoDevolucaoModelo SET DownloadRealizado = 1 WHERE ADMCod = " + arquivo[0]?.ToString(), PrincipalController.strArquivo, strFunctionName);
                        }
                    }
                    catch (Exception) { }
                }

                // Applied after the commit, so the panel data is stored even if this update fails.
                // UsuCod is inserted as raw text and must be numeric.
                if (tipo == 0 && usuario.Count > 0)
                    Functions.InsertCommand("UPDATE Configuracao SET UsuCod = " + usuario[0] + ", UsuNome = '" + usuario[1].Replace("'", "") + "'", PrincipalController.strArquivo, "ExecutaBulkSql");

                // Errors in the logo, banner and return-file steps are swallowed, so they never
                // turn this result into false.
                return true;
            }
            catch (Exception error)
            {
                // Errors are logged under the RealizaSincronizacao name, since this helper only
                // runs as part of a sync.
                Functions.SaveException(PrincipalController.strArquivo, "RealizaSincronizacao", error.Message);
                // A false return makes either caller stop processing further blocks at once.
                return false;
            }
            finally
            {
                // A non-null transaction here means the commit was not reached, so the block's
                // delete and inserts are undone.
                if (transaction != null)
                    transaction.Rollback();

                if (objSQLiteConn.State != System.Data.ConnectionState.Closed)
                    objSQLiteConn.Close();
            }
        }

        //Verifica se o caminho permanece dentro da pasta informada
        private static bool CaminhoDentroDaPasta(string pasta, string caminho)
        {
            // A trailing separator is appended so a sibling such as "C:\\app\\data2\\x" does not
            // count as inside "C:\\app\\data".
            string pastaCompleta = Path.GetFullPath(pasta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments. For example, "data\..\x.zip" resolves to a path
            // beside data and fails the prefix test below.
            string caminhoCompleto = Path.GetFullPath(caminho);
            // Case is ignored, as Windows paths compare. The folder path on its own does not pass,
            // because the prefix ends with a separator.
            return caminhoCompleto.StartsWith(pastaCompleta, StringComparison.OrdinalIgnoreCase);
        }

        //Carrega o layout
        public static void CarregaLayout()
        {
            // Used as the log source name when this method saves an exception.
            string strFunctionName = "CarregaLayout";
            try
            {
                // Only the major version is passed to the page, the same value the sync request
                // sends as vs.
                var vs = Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
                // Configuracao is read as a single row. If it is empty, the company name is
                // whatever ReturnString returns for no rows.
                string nomeDist = Functions.ReturnString("SELECT NomeEmpresa FROM Configuracao", PrincipalController.strArquivo, strFunctionName);
                // The customer name comes from the Cliente row matching the configured CliCod. If
                // there is no match, an empty value is passed.
                string razao = Functions.ReturnString("SELECT RazaoSocial FROM Configuracao CFG INNER JOIN Cliente CLI ON CFG.CliCod = CLI.CliCod", PrincipalController.strArquivo, strFunctionName);

                // The configuration object is serialised to JSON for the page. The other three
                // arguments are passed as plain strings.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaLayout", new object[] {
                    nomeDist,
                    vs,
                    razao,
                    JsonConvert.SerializeObject(ConfiguracaoController.GetConfiguracao())
                });

                // The title is changed through BeginInvoke because this can run off the UI thread.
                // It is skipped when no form is active, such as when the app is in the background.
                Form formAtivo = Form.ActiveForm;
                // The title is changed only when a company name was found and some form is active.
                if (!String.IsNullOrEmpty(nomeDist) && formAtivo != null)
                {
                    formAtivo.BeginInvoke((MethodInvoker)delegate ()
                    {
                        // Example: a stored NomeEmpresa of "X" gives the window title "Pedido
                        // Eletrônico X".
                        formAtivo.Text = "Pedido Eletrônico " + nomeDist;
                    });
                }
            }
            catch (Exception error)
            {
                // Errors here are only logged. The page receives no message.
                Functions.SaveException(PrincipalController.strArquivo, strFunctionName, error.Message);
            }
        }
    }
}
