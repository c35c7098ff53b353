/*
 * Builds the representative's customer list and hands it to the embedded browser page as JSON.
 * CarregaPagina calls GetPainelClientes, which reads the PainelCliente rows with their state
 * names, formats each CNPJ, joins the address parts into one string, and returns the list. That
 * list is then passed as the single argument of the page script fnCarregaPainel. Errors are logged
 * rather than thrown, so after a failed read the page may receive an empty or partial list.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    /// <summary>
    /// Feeds the representative's customer panel page with customer, address and credit data.
    /// </summary>
    public class Representante_ClientesController
    {
        private static string strArquivo = "Representante_ClientesController";

        #region CarregaPagina

        public static void CarregaPagina()
        {
            string strMetodo = "CarregaPagina";

            try
            {
                List<Cliente> clientes = GetPainelClientes();

                // The script call is not awaited, so an error raised inside the page script does
                // not reach this catch block.
                frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCarregaPainel", JsonConvert.SerializeObject(clientes));
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }

        #endregion

        #region GetPainelClientes

        public static List<Cliente> GetPainelClientes()
        {
            string strMetodo = "GetPainelClientes";
            List<Cliente> clientes = new List<Cliente>();

            // ORDER BY 2 sorts the customers by RazaoSocial. IFNULL makes a missing state name
            // empty, a missing electronic-order flag 0 and a missing token empty.
            try
            {
                // Columns are read by position below; Email (11) is selected but not used.
                List<List<object>> dadosClientes = Functions.GetListArrObject(@"SELECT 
	                CliCod, RazaoSocial, NomeFantasia, CNPJ, Logradouro, Numero, Complemento, Bairro, CEP, Cidade, IFNULL(ES.Nome, ''), Email, LimiteCredito, CreditoDisponivel, IFNULL(DisponivelPedidoEletronico, 0), IFNULL(Token, '')
                FROM PainelCliente CLI
                LEFT JOIN Estado ES ON CLI.EstCod = ES.EstCod
                ORDER BY 2");

                foreach (List<object> item in dadosClientes)
                {
                    // The address is built as street, number, complement, district, "CEP: " postal
                    // code, city and state, skipping empty parts; a missing street shows as "N/D".
                    string endereco = item[4].ToString();

                    // A NULL street comes back as DBNull, and its ToString is empty, so it also
                    // shows as "N/D".
                    if (String.IsNullOrEmpty(endereco))
                        endereco = "N/D";

                    // Example: street "Rua A", number "10", empty complement and district, CEP
                    // "01000-000" and city "X" give "Rua A, 10, CEP: 01000-000, X".
                    if (!String.IsNullOrEmpty(item[5].ToString()))
                        endereco += ", " + item[5]?.ToString();

                    if (!String.IsNullOrEmpty(item[6].ToString()))
                        endereco += ", " + item[6]?.ToString();

                    if (!String.IsNullOrEmpty(item[7].ToString()))
                        endereco += ", " + item[7]?.ToString();

                    if (!String.IsNullOrEmpty(item[8].ToString()))
                        endereco += ", CEP: " + item[8]?.ToString();

                    if (!String.IsNullOrEmpty(item[9].ToString()))
                        endereco += ", " + item[9]?.ToString();

                    if (!String.IsNullOrEmpty(item[10].ToString()))
                        endereco += ", " + item[10]?.ToString();

                    // Credit values are parsed from their text form. A flag of anything other than
                    // 1, including the IFNULL default, means the customer is not available for
                    // electronic orders.
                    Cliente cliente = new Cliente()
                    {
                        CliCod = (long)item[0],
                        RazaoSocial = (string)item[1],
                        NomeFantasia = (string)item[2],
                        CNPJ = Functions.FormataCNPJ((string)item[3]),
                        Endereco = endereco,
                        LimiteCredito = Functions.DecimalTryParse(item[12].ToString()),
                        CreditoDisponivel = Functions.DecimalTryParse(item[13].ToString()),
                        DisponivelPedidoEletronico = (long)item[14] == 1,
                        Token = item[15].ToString()
                    };

                    clientes.Add(cliente);
                }
            }
            catch (Exception ex)
            {
                // If a row fails partway through the loop, the customers already added are still
                // returned.
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }

            return clientes;
        }

        #endregion
    }
}
