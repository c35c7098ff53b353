/*
 * Handles return requests (devolução) for sales orders: it shows one in the embedded Chromium
 * page, validates it, stores it in the local SQLite database, sends it to the web service and
 * uploads its invoice file. CarregaPagina feeds the page with the results of GetDevolucaoPedido
 * and GetArquivosDevolucao. SalvaDevolucao rewrites a request by deleting and reinserting its rows
 * in one transaction. EnviaDevolucao runs ValidaDevolucao, posts a delimited text, keeps the
 * server's code and advances Status by one; EnviaNotaFiscalDevolucao later sets Status to 3.
 * Caught exceptions are logged through Functions.SaveException and turned into a fallback return
 * value.
 */
using CefSharp;
using CefSharp.WinForms;
using Ionic.Zip;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace PE_TorlaTix_v10.Controllers
{
    public class DevolucaoNovoController
    {
        /// <summary>
        /// Name under which this class's queries and errors are logged; every Functions call here
        /// passes it.
        /// </summary>
        private static string strArquivo = "DevolucaoNovoController";

        #region CarregaPagina

        /// <summary>
        /// A devPedCod of zero or below opens a blank request dated now; a positive code loads the
        /// stored one. The request and the template file list are each serialized to JSON and
        /// passed to the page's fnCarregaPagina.
        /// </summary>
        public static void CarregaPagina(long devPedCod)
        {
            string strMetodo = "CarregaPagina";

            try
            {
                // The nested objects are created up front so the page always receives Pedido,
                // MotivoDevolucao and Itens as objects rather than null.
                DevolucaoPedido pedido = new DevolucaoPedido()
                {
                    Pedido = new Pedido(),
                    Data = DateTime.Now,
                    MotivoDevolucao = new MotivoDevolucao(),
                    Itens = new List<DevolucaoPedido_Produto>()
                };

                // If loading fails, GetDevolucaoPedido returns its own blank object, which, unlike
                // this default, leaves Data unset.
                if (devPedCod > 0)
                    pedido = GetDevolucaoPedido(devPedCod);

                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPagina", JsonConvert.SerializeObject(pedido), JsonConvert.SerializeObject(GetArquivosDevolucao()));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        #endregion

        #region ValidaDevolucao

        /// <summary>
        /// Returns an empty string when the request is valid, otherwise a message for the first
        /// failed rule: order chosen, reason chosen, at least one item, then no item's product
        /// already present in another request for the same order. On an exception the exception
        /// text is returned, so callers that treat any non-empty result as invalid also reject on
        /// errors.
        /// </summary>
        public static string ValidaDevolucao(DevolucaoPedido devolucao)
        {
            string strMetodo = "ValidaDevolucao";

            try
            {
                if (devolucao.Pedido is null || devolucao.Pedido.PedCod == 0)
                    return "Pedido não selecionado.";

                if (devolucao.MotivoDevolucao is null || devolucao.MotivoDevolucao.MDevCod == 0)
                    return "Motivo de Devolução não selecionado.";

                if (devolucao.Itens is null || devolucao.Itens.Count == 0)
                    return "Nenhuma quantidade adicionada à devolução.";

                foreach (DevolucaoPedido_Produto item in devolucao.Itens)
                {
                    // Looks for another request on the same order (matched by PedCodPDV) that
                    // holds this product. Rows with Status -1 or below are not counted, and
                    // excluding this request's own DevPedCod lets an edited request pass against
                    // its own stored items.
                    string devPedCodOtherRequest = Functions.ReturnString(@"SELECT DVP.DevPedCodPDV 
                    FROM DevolucaoPedido DVP
                    INNER JOIN DevolucaoPedido_Produto DVP_P ON DVP.DevPedCod = DVP_P.DevPedCod
                    WHERE DVP.Status > -1
                    AND DVP.PedCodPDV = " + devolucao.Pedido.PedCodPDV.ToString() + @"
                    AND DVP_P.ProdCod = " + item.Produto.ProdCod.ToString() + @"
                    AND DVP.DevPedCod != " + devolucao.DevPedCod.ToString(), strArquivo, "ValidaDevolucao");

                    if (!String.IsNullOrEmpty(devPedCodOtherRequest))
                    {
                        // The other request's DevPedCodPDV is 0 while it has not been sent,
                        // because only EnviaDevolucao stores that code. In that case the message
                        // uses the generic wording. Example: product code 7 of order #150 found in
                        // request #42 gives "...do pedido #150 já inserido na solicitação de
                        // devolução #42."
                        long.TryParse(devPedCodOtherRequest, out long devPedCodPDV);

                        string result = "Produto '" + Functions.ReturnString("SELECT Nome FROM Produto WHERE ProdCod = " + item.Produto.ProdCod.ToString(), strArquivo, strMetodo).Trim() + "' do pedido #" + devolucao.Pedido.PedCodPDV.ToString() + " já inserido ";
                        result += devPedCodPDV > 0 ? "na solicitação de devolução #" + devPedCodPDV.ToString() + "." : "em outra solicitação de devolução.";

                        return result;
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
                return ex.Message;
            }
        }

        #endregion

        #region SalvaDevolucao

        /// <summary>
        /// Saves by deleting any stored rows for DevPedCod and inserting fresh ones, so an edit
        /// fully replaces the item list. Each save also resets Data to now, Status to 0 and
        /// MotivoAprovaSolicitacao to empty. For a new request (DevPedCod 0) the deletes find
        /// nothing and a new code is assigned. Returns true only after the commit.
        /// </summary>
        public static bool SalvaDevolucao(DevolucaoPedido devolucao)
        {
            SQLiteConnection connection = new SQLiteConnection(Functions.strConn);
            // Stays null until the transaction begins and is cleared after the commit; the finally
            // block rolls back only while it is non-null.
            SQLiteTransaction transaction = null;
            string strMetodo = "SalvaDevolucao";

            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                // Items are deleted before their parent row, and all statements share the same
                // connection and transaction so a failure undoes every step.
                string command = @"DELETE FROM DevolucaoPedido_Produto WHERE DevPedCod = " + devolucao.DevPedCod.ToString();

                if (!Functions.InsertCommand(command, strArquivo, strMetodo, 0, connection, transaction))
                    throw new Exception("Erro ao remover itens da devolução em edição para atualização.");

                command = @"DELETE FROM DevolucaoPedido WHERE DevPedCod = " + devolucao.DevPedCod.ToString();

                if (!Functions.InsertCommand(command, strArquivo, strMetodo, 0, connection, transaction))
                    throw new Exception("Erro ao remover devolução em edição para atualização.");

                if (devolucao.DevPedCod == 0)
                    devolucao.DevPedCod = long.Parse(Functions.ReturnString("SELECT IFNULL((SELECT DevPedCod FROM DevolucaoPedido ORDER BY DevPedCod DESC LIMIT 1), 0) + 1", strArquivo, strMetodo));

                command = @"INSERT INTO DevolucaoPedido (DevPedCod, DevPedCodPDV, MDevCod, PedCodPDV, Data, Valor, Status, MotivoAprovaSolicitacao) 
                VALUES (@DevPedCod, @DevPedCodPDV, @MDevCod, @PedCodPDV, DATETIME('NOW', 'LOCALTIME'), @Valor, 0, '')";

                // @DevPedCodPDV must be replaced before @DevPedCod, because the shorter
                // placeholder is a prefix of the longer one. Reversing the order would turn
                // @DevPedCodPDV into the local code followed by "PDV".
                command = command.Replace("@DevPedCodPDV", devolucao.DevPedCodPDV.ToString());
                command = command.Replace("@DevPedCod", devolucao.DevPedCod.ToString());
                command = command.Replace("@MDevCod", devolucao.MotivoDevolucao.MDevCod.ToString());
                command = command.Replace("@PedCodPDV", devolucao.Pedido.PedCodPDV.ToString());
                // The decimal is formatted in the current culture, so a comma separator is swapped
                // for a dot for SQLite. Example: 12,50 becomes 12.50.
                command = command.Replace("@Valor", devolucao.Valor.ToString().Replace(",", "."));

                if (!Functions.InsertCommand(command, strArquivo, strMetodo, 0, connection, transaction))
                    throw new Exception("Erro ao inserir devolução na base de dados.");

                foreach (DevolucaoPedido_Produto item in devolucao.Itens)
                {
                    command = @"INSERT INTO DevolucaoPedido_Produto (DevPedCod, ProdCod, ValorUn, Quantidade, ValorTotal) 
                    VALUES (@DevPedCod, @ProdCod, @ValorUn, @Quantidade, @ValorTotal)";

                    command = command.Replace("@DevPedCod", devolucao.DevPedCod.ToString());
                    command = command.Replace("@ProdCod", item.Produto.ProdCod.ToString());
                    command = command.Replace("@ValorUn", item.ValorUn.ToString().Replace(",", "."));
                    command = command.Replace("@Quantidade", item.Quantidade.ToString());
                    command = command.Replace("@ValorTotal", item.ValorTotal.ToString().Replace(",", "."));

                    if (!Functions.InsertCommand(command, strArquivo, strMetodo, 0, connection, transaction))
                        throw new Exception("Erro ao inserir item de devolução na base de dados.");
                }

                transaction.Commit();
                // Cleared so the finally block does not roll back a transaction that has already
                // been committed.
                transaction = null;

                return true;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);

                return false;
            }
            finally
            {
                // Reached after any thrown check above, undoing every delete and insert made so
                // far.
                if (!(transaction is null))
                    transaction.Rollback();

                if (!(connection.State == System.Data.ConnectionState.Closed))
                    connection.Close();
            }
        }

        #endregion

        #region EnviaDevolucao

        /// <summary>
        /// Validates the request, then builds a text payload in which fields end with ";s;;" and
        /// records end with ";p;;". The header record starts with 0 and each item record starts
        /// with 1. The payload is posted to SincronizaPedido.aspx, and a numeric reply is the
        /// server's code for the request. On success the local row keeps that code and the advanced
        /// status.
        /// </summary>
        public static bool EnviaDevolucao(DevolucaoPedido devolucao)
        {
            string strMetodo = "EnviaDevolucao";

            try
            {
                string validation = ValidaDevolucao(devolucao);

                if (!String.IsNullOrEmpty(validation))
                    throw new Exception(validation);

                // Example header for request code 0, reason 3, order 150, total 1234.5 and Status
                // 0: "0;s;;0;s;;3;s;;150;s;;dd/MM/yyyy HH:mm;s;;1234.50;s;;1;p;;", with the date
                // filled in.
                string strEnvPedDev = "0;s;;";

                strEnvPedDev += devolucao.DevPedCodPDV.ToString() + ";s;;";
                strEnvPedDev += devolucao.MotivoDevolucao.MDevCod.ToString() + ";s;;";
                strEnvPedDev += devolucao.Pedido.PedCodPDV.ToString() + ";s;;";
                strEnvPedDev += devolucao.Data.ToString("dd/MM/yyyy HH:mm") + ";s;;";
                // The "0.00" format has no group separators, so the only comma is the pt-BR
                // decimal one; swapping it yields "1234.50".
                strEnvPedDev += devolucao.Valor.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + ";s;;";
                // The status sent is the current one plus one, and the same value is stored
                // locally after a successful reply.
                strEnvPedDev += (devolucao.Status + 1).ToString() + ";p;;";

                foreach (DevolucaoPedido_Produto item in devolucao.Itens)
                {
                    strEnvPedDev += "1;s;;";
                    strEnvPedDev += item.Produto.ProdCod.ToString() + ";s;;";
                    strEnvPedDev += item.ValorUn.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + ";s;;";
                    strEnvPedDev += item.Quantidade.ToString() + ";s;;";
                    strEnvPedDev += item.ValorTotal.ToString("0.00", Functions.cultureInfoPtBr).Replace(",", ".") + ";p;;";
                }

                // Prefers the token of the client linked to the configuration row with AcessoRep =
                // 1, and falls back to the token on Configuracao itself.
                string tkn = Functions.ReturnString(@"SELECT CLI.Token FROM Configuracao CFG INNER JOIN PainelCliente CLI ON CFG.CliCod = CLI.CliCod WHERE CFG.AcessoRep = 1", strArquivo, "sync");

                if (String.IsNullOrEmpty(tkn))
                    tkn = Functions.ReturnString("SELECT IFNULL(Token, '') FROM Configuracao", strArquivo, "sync");

                string url = Functions.urlWService + "SincronizaPedido.aspx";
                string strParam = "PE=1&tkn=" + tkn;
                strParam += "&strEnvPedDev=" + strEnvPedDev;

                string htmlResposta = Functions.GetHtmlResponse(url, strParam);

                // A non-numeric or empty reply leaves the code at 0. That case is treated as a
                // failure, and the reply text becomes the logged message.
                long.TryParse(htmlResposta, out long devPedCodPDV);

                devolucao.DevPedCodPDV = devPedCodPDV;

                if (devolucao.DevPedCodPDV == 0)
                    throw new Exception(String.IsNullOrEmpty(htmlResposta) ? "Erro genérico de envio de devolução." : htmlResposta);

                // The row is matched by the local DevPedCod, which SalvaDevolucao must have
                // assigned before sending.
                Functions.InsertCommand("UPDATE DevolucaoPedido SET DevPedCodPDV = " + devolucao.DevPedCodPDV.ToString() + ", Status = " + (devolucao.Status + 1).ToString() + " WHERE DevPedCod = " + devolucao.DevPedCod.ToString(), strArquivo, strMetodo, 0);

                return true;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);

                return false;
            }
        }

        #endregion

        #region EnviaNotaFiscalDevolucao

        /// <summary>
        /// Uploads a file from the data/devolucao folder under the process's working directory. The
        /// query string carries the server request code and the token. A positive integer reply
        /// sets Status to 3 on the rows with that server code, and the method returns that update's
        /// result; any other reply or an exception returns false.
        /// </summary>
        public static bool EnviaNotaFiscalDevolucao(string filePath, long devPedCodPDV)
        {
            try
            {
                string tkn = Functions.ReturnString(@"SELECT CLI.Token FROM Configuracao CFG INNER JOIN PainelCliente CLI ON CFG.CliCod = CLI.CliCod WHERE CFG.AcessoRep = 1", strArquivo, "EnviaNotaFiscalDevolucao");

                if (String.IsNullOrEmpty(tkn))
                    tkn = Functions.ReturnString("SELECT IFNULL(Token, '') FROM Configuracao", strArquivo, "EnviaNotaFiscalDevolucao");

                string url = Functions.urlWService + "SincronizaPedido.aspx";

                string urlArquivo = url + "?PE=1&strEnvPedDevNF=1&devPedCod=" + devPedCodPDV.ToString() + "&tkn=" + tkn;

                using (WebClient client = new WebClient())
                {
                    // filePath is combined under data/devolucao; a rooted filePath would make
                    // Path.Combine drop the folder prefix.
                    string executablePath = Environment.CurrentDirectory;
                    string dataPath = Path.Combine(executablePath, "data");
                    string devolucaoPath = Path.Combine(dataPath, "devolucao");

                    // UploadFile posts the file and returns the response body as bytes, which are
                    // read as ASCII and trimmed before parsing; a non-numeric reply parses to 0.
                    int.TryParse(Encoding.ASCII.GetString(client.UploadFile(urlArquivo, Path.Combine(devolucaoPath, filePath))).Trim(), out int devPedCod);

                    if (devPedCod > 0)
                        return Functions.InsertCommand("UPDATE DevolucaoPedido SET Status = 3 WHERE DevPedCodPDV = " + devPedCodPDV.ToString(), strArquivo, "EnviaNotaFiscalDevolucao", 0);
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, "enviaNotaFiscalDevolucao", ex.Message);
            }

            return false;
        }

        #endregion

        #region GetMotivosDevolucao

        /// <summary>
        /// Lists the return reasons ordered by name. With pedCod &gt; 0, only reasons whose
        /// DiasSolicitacao is 0 (no limit) or is at least the number of days since the order are
        /// kept. Example: an order placed 10 days ago keeps a 30-day reason and drops a 7-day one.
        /// If the order has no date, IFNULL substitutes today, so the age is 0 and every reason
        /// passes.
        /// </summary>
        public static List<MotivoDevolucao> GetMotivosDevolucao(long pedCod, long devPedCodPDV)
        {
            string strMetodo = "GetMotivosDevolucao";

            List<MotivoDevolucao> motivos = new List<MotivoDevolucao>();

            try
            {
                string where = "";

                // The age uses whole Julian day numbers of both dates, so a day boundary counts as
                // a full day.
                if (pedCod > 0)
                {
                    where += @" AND (
                        CAST(JULIANDAY(DATETIME('NOW', 'LOCALTIME')) AS INT) - IFNULL(CAST(JULIANDAY((SELECT Data FROM Pedido WHERE PedCod = " + pedCod.ToString() + @")) AS INT), CAST(JULIANDAY(DATETIME('NOW', 'LOCALTIME')) AS INT)) <= MD.DiasSolicitacao
                        OR MD.DiasSolicitacao = 0
                    ) ";
                }

                // When editing a sent request, its current reason is added back through an OR so
                // it still appears after its deadline. Because AND binds tighter, "1 = 1 AND (...)
                // OR MDevCod = x" keeps rows matching either condition.
                if (devPedCodPDV > 0)
                {
                    long.TryParse(Functions.ReturnString("SELECT MDevCod FROM DevolucaoPedido WHERE DevPedCodPDV = " + devPedCodPDV.ToString(), strArquivo, strMetodo), out long mDevCod);

                    if (mDevCod > 0)
                        where += " OR MDevCod = " + mDevCod.ToString();
                }

                List<List<object>> dadosRetorno = Functions.GetListArrObject("SELECT MDevCod, Nome, DiasSolicitacao FROM MotivoDevolucao MD WHERE 1 = 1 " + where + " ORDER BY 2");

                foreach (List<object> item in dadosRetorno)
                {
                    // Names are lowercased and then title-cased in the current culture, with " De
                    // " turned back to lowercase. Example: "TROCA DE PRODUTO" becomes "Troca de
                    // Produto".
                    MotivoDevolucao motivo = new MotivoDevolucao()
                    {
                        MDevCod = (long)item[0],
                        Nome = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(((string)item[1]).ToLower()).Replace(" De ", " de "),
                        DiasSolicitacao = Functions.LongTryParse(item[2].ToString())
                    };

                    motivos.Add(motivo);
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }

            return motivos;
        }

        #endregion

        #region GetDevolucaoPedido

        /// <summary>
        /// Loads one request with its order, client, reason and approval fields, then its items.
        /// The reason is LEFT JOINed, giving code 0 and an empty name when it is missing, while
        /// order and client are INNER JOINed. On an exception the blank object built first is
        /// returned, or the header without items if the item query fails.
        /// </summary>
        public static DevolucaoPedido GetDevolucaoPedido(long devPedCod)
        {
            string strMetodo = "GetDevolucaoPedido";

            DevolucaoPedido devolucao = new DevolucaoPedido()
            {
                Pedido = new Pedido(),
                MotivoDevolucao = new MotivoDevolucao(),
                Itens = new List<DevolucaoPedido_Produto>()
            };

            try
            {
                string command = @"
                SELECT 
	                DP.DevPedCod,
	                DP.DevPedCodPDV,
	                PED.PedCod,
	                PED.PedCodPDV,
	                PED.CliCod,
	                CLI.RazaoSocial,
	                CLI.CNPJ,
	                DP.Data,
	                DP.Valor,
	                DP.Status,
                    IFNULL(MD.MDevCod, 0),
                    IFNULL(MD.Nome, ''),
	                IFNULL(DP.SolicitacaoAprovada, 0),
	                IFNULL(DP.UsuCodAprovaSolicitacao, 0),
	                IFNULL(DP.DataAprovaSolicitacao, ''),
	                IFNULL(DP.MotivoAprovaSolicitacao, ''),
	                IFNULL(DP.NotaFiscalAprovada, 0),
	                IFNULL(DP.UsuCodAprovaNotaFiscal, 0),
	                IFNULL(DP.DataAprovaNotaFiscal, 0),
                    IFNULL(DP.MotivoAprovaNotaFiscal, '')
                FROM DevolucaoPedido DP
                LEFT JOIN MotivoDevolucao MD ON DP.MDevCod = MD.MDevCod
                INNER JOIN Pedido PED ON DP.PedCodPDV = PED.PedCodPDV
                INNER JOIN Cliente CLI ON PED.CliCod = CLI.CliCod
                WHERE DP.DevPedCod = " + devPedCod.ToString();

                List<object> dadosDevolucao = Functions.GetArrObject(command);

                devolucao = new DevolucaoPedido()
                {
                    DevPedCod = (long)dadosDevolucao[0],
                    DevPedCodPDV = (long)dadosDevolucao[1],
                    Pedido = new Pedido()
                    {
                        PedCod = (long)dadosDevolucao[2],
                        PedCodPDV = (long)dadosDevolucao[3],
                        CliCod = (long)dadosDevolucao[4],
                        CliNome = dadosDevolucao[5].ToString(),
                        CliCNPJ = dadosDevolucao[6].ToString(),
                        CliCNPJFormatado = Functions.FormataCNPJ(dadosDevolucao[6].ToString())
                    },
                    Data = Functions.DateTimeTryParse(dadosDevolucao[7].ToString()),
                    Valor = Functions.DecimalTryParse(dadosDevolucao[8].ToString()),
                    Status = (long)dadosDevolucao[9],
                    MotivoDevolucao = new MotivoDevolucao()
                    {
                        MDevCod = (long)dadosDevolucao[10],
                        Nome = dadosDevolucao[11].ToString()
                    },
                    SolicitacaoAprovada = (long)dadosDevolucao[12] == 1,
                    UsuCodAprovaSolicitacao = (long)dadosDevolucao[13],
                    MotivoAprovaSolicitacao = dadosDevolucao[15].ToString(),
                    NotaFiscalAprovada = (long)dadosDevolucao[16] == 1,
                    UsuCodAprovaNotaFiscal = (long)dadosDevolucao[17],
                    MotivoAprovaNotaFiscal = dadosDevolucao[19].ToString(),
                    Itens = new List<DevolucaoPedido_Produto>()
                };

                // Approval dates are parsed only when an approver code is set, so unapproved
                // requests keep the default DateTime.
                if (devolucao.UsuCodAprovaSolicitacao > 0)
                    devolucao.DataAprovaSolicitacao = Functions.DateTimeTryParse(dadosDevolucao[14].ToString());

                if (devolucao.UsuCodAprovaNotaFiscal > 0)
                    devolucao.DataAprovaNotaFiscal = Functions.DateTimeTryParse(dadosDevolucao[18].ToString());

                // Items whose product row is missing from Produto are left out by the inner join.
                List<List<object>> dadosItens = Functions.GetListArrObject(@"SELECT 
	                PR.ProdCod,
	                PR.Nome,
	                DP_P.ValorUn,
	                DP_P.Quantidade,
	                DP_P.ValorTotal
                FROM DevolucaoPedido_Produto DP_P
                INNER JOIN Produto PR ON DP_P.ProdCod = PR.ProdCod
                WHERE DP_P.DevPedCod = " + devPedCod.ToString());

                foreach (List<object> item in dadosItens)
                {
                    DevolucaoPedido_Produto itemDev = new DevolucaoPedido_Produto()
                    {
                        Produto = new Produto()
                        {
                            ProdCod = (long)item[0],
                            Nome = item[1].ToString()
                        },
                        ValorUn = Functions.DecimalTryParse(item[2].ToString()),
                        Quantidade = (long)item[3],
                        ValorTotal = Functions.DecimalTryParse(item[4].ToString())
                    };

                    devolucao.Itens.Add(itemDev);
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }

            return devolucao;
        }

        #endregion

        #region GetArquivosDevolucao

        /// <summary>
        /// Returns only the template files whose download has completed (DownloadRealizado = 1). On
        /// an exception, the files read so far are returned.
        /// </summary>
        public static List<ArquivoDevolucaoModelo> GetArquivosDevolucao()
        {
            string strMetodo = "GetArquivosDevolucao";

            List<ArquivoDevolucaoModelo> arquivos = new List<ArquivoDevolucaoModelo>();

            try
            {
                string command = @"SELECT Titulo, Arquivo, Tipo FROM ArquivoDevolucaoModelo WHERE DownloadRealizado = 1";

                List<List<object>> list = Functions.GetListArrObject(command);

                foreach (List<object> item in list)
                {
                    ArquivoDevolucaoModelo arquivo = new ArquivoDevolucaoModelo()
                    {
                        Titulo = item[0].ToString(),
                        Arquivo = item[1].ToString(),
                        Tipo = (long)item[2]
                    };

                    arquivos.Add(arquivo);
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }

            return arquivos;
        }

        #endregion
    }
}
