/*
 * Stores and reads notifications in the local Notificacao table. SalvaNotificacao fills in default
 * styling, takes the next code, builds the INSERT by placeholder replacement with single quotes
 * stripped, and sets NTFCod on the passed object only if the insert succeeds. GetNotificacoes
 * returns the newest notifications, but only when a login is configured.
 */
using System;
using System.Collections.Generic;
using PE_TorlaTix_v10.Util;

namespace PE_TorlaTix_v10.Controllers
{
    public class NotificacaoController
    {
        private static string strArquivo = "NotificacaoController";

        #region SalvaNotificacao

        public static bool SalvaNotificacao(Notificacao notificacao)
        {
            string strMetodo = "SalvaNotificacao";

            try
            {
                // Empty style fields default to the "info" class and the "fa fa-info" icon, so
                // stored rows always have both.
                if (String.IsNullOrEmpty(notificacao.ClassName))
                    notificacao.ClassName = "info";

                if (String.IsNullOrEmpty(notificacao.Icon))
                    notificacao.Icon = "fa fa-info";

                string command = @"INSERT INTO Notificacao (NTFCod, Descricao, URL, Data, Lida, ClassName, Icon, Popup)
                VALUES (@NTFCod, '@Descricao', '@URL', DATETIME('NOW', 'LOCALTIME'), @Lida, '@ClassName', '@Icon', @Popup)";

                // Next code is the highest stored NTFCod plus one. Example: highest 9 gives 10; an
                // empty table gives 1.
                long ntfCod = long.Parse(Functions.ReturnString("SELECT IFNULL((SELECT NTFCod FROM Notificacao ORDER BY NTFCod DESC LIMIT 1), 0) + 1", strArquivo, strMetodo));

                command = command.Replace("@NTFCod", ntfCod.ToString());
                // Text values sit inside single-quoted SQL literals, so quotes are removed rather
                // than escaped. Example: "it's" is stored as "its".
                command = command.Replace("@URL", (notificacao.URL ?? "").Replace("'", ""));
                command = command.Replace("@Lida", notificacao.Lida ? "1" : "0");
                command = command.Replace("@ClassName", notificacao.ClassName.Replace("'", ""));
                command = command.Replace("@Icon", notificacao.Icon.Replace("'", ""));
                command = command.Replace("@Popup", notificacao.Popup ? "1" : "0");
                // The description goes in last, so no later placeholder is looked for in its text.
                command = command.Replace("@Descricao", notificacao.Descricao.Replace("'", ""));

                if (Functions.InsertCommand(command, strArquivo, strMetodo, 0))
                {
                    // The code reaches the caller only when the insert succeeded.
                    notificacao.NTFCod = ntfCod;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);

                return false;
            }
        }

        #endregion

        #region GetNotificacoes

        /// <summary>
        /// Returns up to limit notifications, newest first. The EXISTS condition yields no rows
        /// unless some Configuracao row has a non-empty Login. In SQLite a negative LIMIT returns
        /// every row.
        /// </summary>
        public static List<Notificacao> GetNotificacoes(int limit)
        {
            string strMetodo = "GetNotificacoes";

            List<Notificacao> Itens = new List<Notificacao>();

            try
            {
                List<List<object>> lista = Functions.GetListArrObject("SELECT NTFCod, Descricao, URL, Data, Lida, ClassName, Icon, Popup FROM Notificacao WHERE EXISTS (SELECT 1 FROM Configuracao WHERE IFNULL(Login, '') != '') ORDER BY Data DESC LIMIT " + limit.ToString());

                foreach (List<object> item in lista)
                {
                    Itens.Add(new Notificacao()
                    {
                        NTFCod = (long)item[0],
                        Descricao = item[1].ToString(),
                        URL = item[2].ToString(),
                        Data = Functions.DateTimeTryParse(item[3].ToString()),
                        Lida = (long)item[4] == 1,
                        ClassName = item[5].ToString(),
                        Icon = item[6].ToString(),
                        Popup = (long)item[7] == 1
                    });
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }

            return Itens;
        }

        #endregion
    }
}
