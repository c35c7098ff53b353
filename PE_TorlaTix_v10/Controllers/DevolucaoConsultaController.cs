/*
 * Backs the returns query screen in the main browser. It sends the client list, runs filtered
 * queries over returns in the local SQLite database, and pushes the results to page functions as
 * JSON. It also deletes a return together with its items inside one transaction. Failures are
 * logged through Functions.SaveException instead of being thrown: the page methods then push
 * nothing, and the query yields the rows mapped so far.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Web;
using System.Windows.Forms;

namespace PE_TorlaTix_v10.Controllers
{
    public class DevolucaoConsultaController
    {
        static string strArquivo = "DevolucaoConsultaController";
        /// <summary>
        /// Prepares the page first, then sends the clients from PedidoNovoController to
        /// fnCarregaClientes as JSON.
        /// </summary>
        public static void CarregaPagina()
        {
            string context = "CarregaPagina";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCustomPageConfig()");

                List<Cliente> clientes = PedidoNovoController.GetClientes();

                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaClientes", JsonConvert.SerializeObject(clientes));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, context, e.Message);
            }
        }
        /// <summary>
        /// Always caps the result at 1000 rows. Code filters of zero or less are ignored by
        /// GetDevolucoes.
        /// </summary>
        public static void CarregaDevolucoes(long devPedCod, long pedCod, long cliCod, DateTime dtInicial, DateTime dtFinal)
        {
            string context = "CarregaDevolucoes";
            try
            {
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaDevolucoes", JsonConvert.SerializeObject(GetDevolucoes(devPedCod, pedCod, cliCod, dtInicial, dtFinal, 1000)));
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, context, e.Message);
            }
        }
        /// <summary>
        /// Removes the items first and the header second, inside one transaction. Returns true only
        /// after the commit; any failure is logged and returns false.
        /// </summary>
        public static bool DeletaDevolucao(long devPedCod)
        {
            SQLiteConnection conn = new SQLiteConnection(Functions.strConn);
            // Set to null after the commit, so the finally block rolls back only when the commit
            // was never reached.
            SQLiteTransaction sqlTransaction = null;
            string context = "DeletaDevolucao";
            try
            {
                conn.Open();
                sqlTransaction = conn.BeginTransaction();

                string comando = @"DELETE FROM DevolucaoPedido_Produto WHERE DevPedCod = " + devPedCod;
                // A false result from InsertCommand is turned into an exception so that control
                // reaches the rollback in finally.
                if (!Functions.InsertCommand(comando, strArquivo, context, 0, conn, sqlTransaction))
                {
                    throw new Exception("Erro ao remover itens da devolução.");
                }

                comando = @"DELETE FROM DevolucaoPedido WHERE DevPedCod = " + devPedCod;
                if (!Functions.InsertCommand(comando, strArquivo, context, 0, conn, sqlTransaction))
                {
                    throw new Exception("Erro ao remover devolução.");
                }

                sqlTransaction.Commit();
                sqlTransaction = null;

                return true;
            }
            catch (Exception e)
            {
                Functions.SaveException(strArquivo, context, e.Message);
                return false;
            }
            finally
            {
                if (sqlTransaction != null)
                {
                    sqlTransaction.Rollback();
                }
                if (conn.State != System.Data.ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }
        public static List<DevolucaoPedido> GetDevolucoes(long devPedCod,long pedCod, long cliCod, DateTime dtInicial, DateTime dtFinal, int limit)
        {
            string context = "GetDevolucoes";
            List<DevolucaoPedido> devolucoes = new List<DevolucaoPedido>();
            try
            {
                // The reader below maps columns by position, so their order here must not change.
                // IFNULL supplies defaults so the Int64 casts never meet DBNull. The inner joins
                // drop returns whose order or client is missing. The left join keeps returns that
                // have no reason, mapped to code 0.
                string comando = @"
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
	                IFNULL(DP.DataAprovaNotaFiscal, 0)
                FROM DevolucaoPedido DP
                LEFT JOIN MotivoDevolucao MD ON DP.MDevCod = MD.MDevCod
                INNER JOIN Pedido PED ON DP.PedCodPDV = PED.PedCodPDV
                INNER JOIN Cliente CLI ON PED.CliCod = CLI.CliCod
                WHERE DP.Data BETWEEN '" + dtInicial.ToString("yyyy-MM-dd")+"' AND '"+dtFinal.ToString("yyyy-MM-dd")+" 23:59' ";
                // This filter compares against DevPedCodPDV and the order filter against
                // PedCodPDV, not against the internal codes.
                if (devPedCod > 0)
                {
                    comando += " AND DP.DevPedCodPDV = " + devPedCod;
                }

                if (pedCod > 0)
                {
                    comando += " AND PED.PedCodPDV = " + pedCod;
                }

                if (cliCod > 0)
                {
                    comando += " AND PED.CliCod = " + cliCod;
                }
                // Sorted by newest date first, with ties broken by code. LIMIT is applied after
                // the sort, and a limit of zero or less returns every matching row.
                comando += " ORDER BY DP.Data DESC, DP.DevPedCod DESC ";
                if (limit > 0)
                {
                    comando += " LIMIT " + limit;
                }

                List<List<object>> ret = Functions.GetListArrObject(comando);
                foreach (var r in ret)
                {
                    // The indexes follow the SELECT list. Integers come back from SQLite as Int64,
                    // which is why the direct casts are used. Flags stored as 1 become true.
                    DevolucaoPedido dev = new DevolucaoPedido() {
                        DevPedCod = (Int64)r[0],
                        DevPedCodPDV = (Int64)r[1],
                        Pedido = new Pedido() {
                            PedCod = (Int64)r[2],
                            PedCodPDV = (Int64)r[3],
                            CliCod = (Int64)r[4],
                            CliNome = r[5].ToString(),
                            CliCNPJ = r[6].ToString(),
                            CliCNPJFormatado = Functions.FormataCNPJ(r[6].ToString())
                        },
                        Data = Functions.DateTimeTryParse(r[7].ToString()),
                        Valor = Functions.DecimalTryParse(r[8].ToString()),
                        Status = (Int64)r[9],
                        MotivoDevolucao = new MotivoDevolucao() {
                            MDevCod = (Int64)r[10],
                            Nome = r[11].ToString()
                        },
                        SolicitacaoAprovada = (Int64)r[12] == 1,
                        UsuCodAprovaSolicitacao = (Int64)r[13],
                        MotivoAprovaSolicitacao = r[15].ToString(),
                        NotaFiscalAprovada = (Int64)r[16] == 1,
                        UsuCodAprovaNotaFiscal = (Int64)r[17],
                        Itens = new List<DevolucaoPedido_Produto>()
                    };

                    // A refusal is recognised when an approver is recorded but the approval flag
                    // is false. For example, Status 2 with UsuCodAprovaNotaFiscal 7 and
                    // NotaFiscalAprovada false gives "Pendente de Envio de NF (Recusada)".
                    dev.StatusNome = GetStatusNome(dev.Status);
                    if (dev.Status == 0 && dev.UsuCodAprovaSolicitacao > 0 && !dev.SolicitacaoAprovada)
                    {
                        dev.StatusNome += " (Recusada)";
                    }

                    if (dev.Status == 2 && dev.UsuCodAprovaNotaFiscal > 0 && !dev.NotaFiscalAprovada)
                    {
                        dev.StatusNome += " (Recusada)";
                    }

                    devolucoes.Add(dev);
                }
            }
            catch (Exception e)
            {
                // The error is only logged, and the list built up to the failing row is still
                // returned.
                Functions.SaveException(strArquivo, context, e.Message);
            }

            return devolucoes;
        }
        /// <summary>
        /// Maps status codes 1 to 5 to labels. Code 0 and any unknown code fall back to "Aberta".
        /// </summary>
        public static string GetStatusNome(long statusCod)
        {
            string retorno = "Aberta";
            switch (statusCod)
            {
                case 1:
                    retorno = "Solicitação Em Análise";
                    break;
                case 3:
                    retorno = "Nota Fiscal Em Análise";
                    break;
                case 2:
                    retorno = "Pendente de Envio de NF";
                    break;
                case 4:
                    retorno = "Nota Fiscal Aprovada";
                    break;
                case 5:
                    retorno = "Concluída";
                    break;
            }

            return retorno;
        }
    }
}
