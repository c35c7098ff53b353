/*
 * Loads client and product tax rows from the local SQLite database and uses them to compute an ST
 * value for one sale item at a given price. CalculaImpostoItem reads the configuration and picks
 * one of three calculators by ERP layout code. It rounds the result and, when it is positive,
 * passes a percentage and the value to a script function in the embedded browser, together with
 * the item index. Each calculator reads its own rows: GetProduto_Auxiliar, GetCliente_Auxiliar or
 * a single rule query. Each returns 0 when nothing matches or when an error is caught and logged
 * through Functions.SaveException, and each clamps its result at zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using PE_TorlaTix_v10.Controllers;

namespace PE_TorlaTix_v10.Util
{
    public class Impostos
    {
        /// <summary>
        /// File tag passed with the method tag to Functions.SaveException and
        /// Functions.ReturnString, so logged entries can be traced to this class.
        /// </summary>
        static string strArquivo = "Impostos";

        #region Carregamento dos Impostos
        /// <summary>
        /// Returns every Cliente_Auxiliar row for the client. Columns are unboxed straight to long,
        /// so a NULL or non-integer value throws InvalidCastException. The exception is caught and
        /// logged, and the list is returned with only the rows added before the failure.
        /// </summary>
        public static List<Controllers.Cliente_Auxiliar> GetCliente_Auxiliar(long cliCod)
        {
            string strMetodo = "GetCliente_Auxiliar";
            List<Controllers.Cliente_Auxiliar> lstClienteAuxiliar = new List<Controllers.Cliente_Auxiliar>();
            try
            {
                // The column order in this SELECT fixes the item indexes read below.
                foreach (var item in Functions.GetListArrObject("SELECT CliCod, Tributacao, EstCod, CodIn, DescRep FROM Cliente_Auxiliar WHERE CliCod = " + cliCod.ToString()))
                {
                    lstClienteAuxiliar.Add(new Controllers.Cliente_Auxiliar()
                    {
                        CliCod = (long)item[0],
                        Tributacao = (long)item[1],
                        EstCod = (long)item[2],
                        CodIn = (long)item[3],
                        DescRep = (long)item[4]
                    });
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstClienteAuxiliar;
        }
        /// <summary>
        /// Returns every Produto_Auxiliar row for the product, one per stored combination; callers
        /// then filter by EstCod, and GeWeb also by Tipo. Flag columns become bools by comparing
        /// with 1, so any other value is false. Decimal columns go through
        /// Functions.DecimalTryParse on their string form. Nullable columns are wrapped in IFNULL,
        /// so CST becomes an empty string and the long casts of items 23 to 25 see 0 rather than
        /// DBNull.
        /// </summary>
        public static List<Controllers.Produto_Auxiliar> GetProduto_Auxiliar(long prodCod)
        {
            string strMetodo = "CarregaVariaveis";
            List<Controllers.Produto_Auxiliar> lstProdutoAuxiliar = new List<Controllers.Produto_Auxiliar>();
            try
            {
                foreach (var item in Functions.GetListArrObject(@"SELECT 
                    ProdCod, 
                    ProdutoEtico, 
                    ProdutoGenerico, 
                    Tipo, 
                    ValorDescontoPadrao, 
                    PMCCat169, 
                    BitCat169, 
                    DescIVA, 
                    BitCat1113, 
                    IVA, 
                    ICMSFora, 
                    AliquotaInterna, 
                    PMPF, 
                    EstCod, RedICMS, RedST, PMC, 
                    DescPMC, IFNULL(CST, ''), 
                    IFNULL(PMC_12, 0), 
                    IFNULL(PMC_17, 0), 
                    IFNULL(PMC_18, 0), 
                    IFNULL(PMC_20, 0), 
                    IFNULL(TipoPisCofins, 0), 
                    IFNULL(TipoGenerico, 0), 
                    IFNULL(CodTributacao, 0), 
                    IFNULL(AliquotaSubstituicao, 0) 
                FROM Produto_Auxiliar 
                WHERE ProdCod = " + prodCod.ToString()))
                {
                    lstProdutoAuxiliar.Add(new Controllers.Produto_Auxiliar()
                    {
                        ProdCod = (long)item[0],
                        ProdutoEtico = ((long)item[1] == 1),
                        ProdutoGenerico = ((long)item[2] == 1),
                        Tipo = (long)item[3],
                        ValorDescontoPadrao = Functions.DecimalTryParse(item[4].ToString()),
                        PMCCat169 = Functions.DecimalTryParse(item[5].ToString()),
                        BitCat169 = ((long)item[6] == 1),
                        DescIVA = Functions.DecimalTryParse(item[7].ToString()),
                        BitCat1113 = ((long)item[8] == 1),
                        IVA = Functions.DecimalTryParse(item[9].ToString()),
                        ICMSFora = Functions.DecimalTryParse(item[10].ToString()),
                        AliquotaInterna = Functions.DecimalTryParse(item[11].ToString()),
                        PMPF = Functions.DecimalTryParse(item[12].ToString()),
                        EstCod = (long)item[13],
                        RedICMS = Functions.DecimalTryParse(item[14].ToString()),
                        RedST = Functions.DecimalTryParse(item[15].ToString()),
                        PMC = Functions.DecimalTryParse(item[16].ToString()),
                        DescPMC = Functions.DecimalTryParse(item[17].ToString()),
                        CST = item[18].ToString(),
                        PMC_12 = Functions.DecimalTryParse(item[19].ToString()),
                        PMC_17 = Functions.DecimalTryParse(item[20].ToString()),
                        PMC_18 = Functions.DecimalTryParse(item[21].ToString()),
                        PMC_20 = Functions.DecimalTryParse(item[22].ToString()),
                        TipoPisCofins = (long)item[23],
                        TipoGenerico = (long)item[24],
                        CodTributacao = (long)item[25],
                        AliquotaSubstituicao = Functions.DecimalTryParse(item[26].ToString())
                    });
                }
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return lstProdutoAuxiliar;
        }
        #endregion

        #region Calculo de ST
        /// <summary>
        /// Output goes only to the browser; nothing is returned. index identifies the row on the
        /// page. If the price is zero and ST is positive, the percentage division throws
        /// DivideByZeroException, and the catch logs it.
        /// </summary>
        public static void CalculaImpostoItem(long prodCod, long cliCod, double precoVenda, long index)
        {
            string strMetodo = "CarregaImpostoProdutos";

            try
            {
                // The configuration is read again on every call, so a layout change applies to the
                // next item.
                Configuracao configuracao = ConfiguracaoController.GetConfiguracao();
                decimal ValorST = 0;

                // Any layout code other than 3, 7 or 9 leaves ValorST at 0, so no script call is
                // made.
                if (configuracao.ERPLayoutCod == 3)
                {
                    ValorST = CalculaValorST_WinThor(cliCod, prodCod, (decimal)precoVenda);
                }
                else if (configuracao.ERPLayoutCod == 7)
                {
                    ValorST = CalculaValorST_GeWeb(cliCod, prodCod, (decimal)precoVenda);
                }
                else if (configuracao.ERPLayoutCod == 9)
                {
                    ValorST = CalculaValorST_Sankhya(cliCod, prodCod, (decimal)precoVenda);
                }

                if (ValorST > 0)
                {
                    // Math.Round uses banker's rounding by default: 12.345 becomes 12.34 and
                    // 12.3456 becomes 12.35. With a price of 100, 12.35 gives PercentualST
                    // 12.3500.
                    ValorST = Math.Round(ValorST, 2);
                    decimal PercentualST = Math.Round(100 * ValorST / (decimal)precoVenda, 4);
                    // A percentage outside 0 to 100 (an ST above the price, or a negative price)
                    // is sent as 0, while the rounded ValorST is still sent.
                    if (PercentualST < 0 || PercentualST > 100)
                        PercentualST = 0;

                    // Calls the page function fnCarregaPercentualST with percentage, value and
                    // index, in that order. The returned task is not awaited, so the script's
                    // result or failure is not observed here.
                    CefSharp.WebBrowserExtensions.EvaluateScriptAsync(frmPrincipal.chromeBrowser, "fnCarregaPercentualST", PercentualST, ValorST, index);
                }
            }
            catch (Exception ex)
            {
                // The exception is matched by its message text, and while the browser is starting
                // the item is dropped without logging.
                if (ex.Message.Contains("Browser is not yet initialized"))
                    return;
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
        }
        /// <summary>
        /// Uses the product row for the client's state. BaseST marks the price up by IVA, ICMS is
        /// taken on that base at AliquotaInterna, and the price times AliquotaSubstituicao is
        /// subtracted. Example: price 100, IVA 40, rate 18, AliquotaSubstituicao 12 gives BaseST
        /// 140, ICMS 25.2 and a deduction of 12, so ST is 13.2.
        /// </summary>
        public static decimal CalculaValorST_WinThor(long cliCod, long prodCod, decimal valor)
        {
            string strMetodo = "CalculaValorST_WinThor";

            try
            {
                long estCod;
                // The state is the given client's. A missing or non-numeric value leaves estCod
                // at 0, which then matches only rows with EstCod 0.
                using (var sqlConn = new SQLiteConnection(Functions.strConn))
                using (var sqlCmd = new SQLiteCommand("SELECT EstCod FROM Cliente WHERE CliCod = @CliCod", sqlConn))
                {
                    sqlCmd.Parameters.AddWithValue("@CliCod", cliCod);
                    sqlConn.Open();
                    long.TryParse(Convert.ToString(sqlCmd.ExecuteScalar()), out estCod);
                }

                // If several rows match, the first in query order is used; the query has no ORDER
                // BY, so that order is the database's.
                IEnumerable<Controllers.Produto_Auxiliar> lstProdutoAuxiliar = GetProduto_Auxiliar(prodCod).Where(x => x.ProdCod == prodCod && x.EstCod == estCod);
                if (lstProdutoAuxiliar.Count() == 0)
                    return 0;

                Controllers.Produto_Auxiliar prod = lstProdutoAuxiliar.ElementAt(0);
                decimal BaseST = valor * (((100 + prod.IVA) / 100));
                decimal ValorICMS = BaseST * (prod.AliquotaInterna / 100);
                decimal ValorSubstituicao = valor * (prod.AliquotaSubstituicao / 100);

                decimal ValorST = ValorICMS - ValorSubstituicao;
                if (ValorST < 0)
                    ValorST = 0;

                return ValorST;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return 0;
        }
        /// <summary>
        /// Uses the client's first Cliente_Auxiliar row. Its EstCod picks the product row and the
        /// branch, Tributacao must equal the product's Tipo, and CodIn and DescRep feed the special
        /// cases. The product object comes fresh from GetProduto_Auxiliar on each call, so
        /// overwriting its PMC, PMPF and RedICMS below affects only this calculation.
        /// </summary>
        public static decimal CalculaValorST_GeWeb(long cliCod, long prodCod, decimal valor)
        {
            string strMetodo = "CalculaValorST_GeWeb";

            try
            {
                List<Controllers.Cliente_Auxiliar> lstClienteAuxiliar = GetCliente_Auxiliar(cliCod);
                if (lstClienteAuxiliar.Count() == 0)
                    return 0;

                Controllers.Cliente_Auxiliar clienteAuxiliar = lstClienteAuxiliar.ElementAt(0);
                IEnumerable<Controllers.Produto_Auxiliar> lstProdutoAuxiliar = GetProduto_Auxiliar(prodCod).Where(x => x.ProdCod == prodCod && x.EstCod == clienteAuxiliar.EstCod && x.Tipo == clienteAuxiliar.Tributacao);
                if (lstProdutoAuxiliar.Count() == 0)
                    return 0;

                // Clients with DescRep 0 in EstCod 11 or 26 get no ST. The check comes after the
                // product match, so both paths return 0.
                if ((clienteAuxiliar.DescRep == 0) && (clienteAuxiliar.EstCod == 11 || clienteAuxiliar.EstCod == 26))
                    return 0;

                Controllers.Produto_Auxiliar produtoAuxiliar = lstProdutoAuxiliar.ElementAt(0);
                decimal ReducaoST = produtoAuxiliar.RedST;
                decimal PMCFinal = 0;
                decimal BaseST = 0;
                decimal BaseSTAux = 0;

                // In this branch BaseST already holds a tax amount, because the internal rate is
                // multiplied in. The subtraction after the branches treats it that way.
                if (clienteAuxiliar.EstCod == 19)
                {
                    if (produtoAuxiliar.CST != "10" && produtoAuxiliar.CST != "70")
                        return 0;

                    decimal DescPMC = produtoAuxiliar.DescPMC;
                    // For Tributacao 7 or 8, a reduction looked up by the client's CodIn and the
                    // product's CodTributacao replaces RedST, but only when the lookup returns a
                    // non-empty string.
                    if ((clienteAuxiliar.Tributacao == 7 || clienteAuxiliar.Tributacao == 8))
                    {
                        string red = Functions.ReturnString("SELECT PercentualRed FROM RepresentadaEmpresa_Tributacao WHERE CodIn = " + clienteAuxiliar.CodIn + " AND IdRegra = " + produtoAuxiliar.CodTributacao, strArquivo, strMetodo);
                        if (!string.IsNullOrEmpty(red))
                            ReducaoST = Functions.DecimalTryParse(red);
                    }

                    // DescPMC exactly 0.01 counts as no discount. Example: PMC 50, DescPMC 10,
                    // RedST 0, rate 17 gives PMCFinal 45 and BaseST 45 × 0.17 = 7.65.
                    if (produtoAuxiliar.PMC > 0 && produtoAuxiliar.DescPMC > 0)
                    {
                        if (produtoAuxiliar.DescPMC == 0.01M)
                            DescPMC = 0;
                        PMCFinal = produtoAuxiliar.PMC * ((100 - DescPMC) / 100);
                        BaseST = PMCFinal * ((100 - ReducaoST) / 100) * (produtoAuxiliar.AliquotaInterna / 100);
                    }
                    else
                    {
                        // Without a discounted PMC, the price is marked up by IVA and capped at
                        // PMC whenever PMC is positive.
                        BaseSTAux = valor * ((100 + produtoAuxiliar.IVA) / 100);

                        if (produtoAuxiliar.PMC > 0)
                            if (BaseSTAux > produtoAuxiliar.PMC)
                                BaseSTAux = produtoAuxiliar.PMC;

                        BaseST = BaseSTAux * ((100 - ReducaoST) / 100) * (produtoAuxiliar.AliquotaInterna / 100);
                    }
                }
                else
                {
                    // All other states accept CST 10, 60 or 70 only.
                    if (produtoAuxiliar.CST != "10" && produtoAuxiliar.CST != "60" && produtoAuxiliar.CST != "70")
                        return 0;

                    // The PMPF path runs only when the product row's EstCod is 8 or 26. The
                    // threshold factor starts at 0.9, becomes 0.8 for TipoGenerico 1, and 0.95
                    // when both TipoGenerico and TipoPisCofins are 0. For EstCod 8 it becomes 1.0
                    // and RedICMS is cleared. Later checks override earlier ones, so this order
                    // decides the factor.
                    if (produtoAuxiliar.PMPF > 0 && (produtoAuxiliar.EstCod == 8 || produtoAuxiliar.EstCod == 26))
                    {
                        decimal PercentualValidacaoPMPF = 0.9M;

                        if (produtoAuxiliar.TipoGenerico == 1)
                        {
                            decimal p = 0.8M;
                            PercentualValidacaoPMPF = p;

                        }
                        if (produtoAuxiliar.TipoGenerico == 0 && produtoAuxiliar.TipoPisCofins == 0)
                        {
                            PercentualValidacaoPMPF = 0.95M;
                        }
                        if (produtoAuxiliar.EstCod == 8)
                        {
                            PercentualValidacaoPMPF = 1.0M;
                            produtoAuxiliar.RedICMS = 0;
                        }

                        // PMC is replaced by the column named after the internal rate when the
                        // rate is exactly 12, 17, 18 or 20. Any other rate keeps the stored PMC.
                        switch (produtoAuxiliar.AliquotaInterna)
                        {
                            case 12:
                                produtoAuxiliar.PMC = produtoAuxiliar.PMC_12;
                                break;
                            case 17:
                                produtoAuxiliar.PMC = produtoAuxiliar.PMC_17;
                                break;
                            case 18:
                                produtoAuxiliar.PMC = produtoAuxiliar.PMC_18;
                                break;
                            case 20:
                                produtoAuxiliar.PMC = produtoAuxiliar.PMC_20;
                                break;
                        }

                        // A positive PMC below PMPF lowers PMPF to it, so the threshold and the
                        // fallback base both use the smaller price.
                        if (produtoAuxiliar.PMC > 0 && produtoAuxiliar.PMC < produtoAuxiliar.PMPF)
                            produtoAuxiliar.PMPF = produtoAuxiliar.PMC;

                        // Example: PMPF 100 and factor 0.9 give a threshold of 90. A price of 95
                        // is marked up by IVA 30 to 123.5, then capped at a positive PMC. A price
                        // of 80 uses PMPF 100 as the base.
                        if (valor > produtoAuxiliar.PMPF * PercentualValidacaoPMPF)
                        {
                            BaseSTAux = valor * ((100 + produtoAuxiliar.IVA) / 100);
                            if (produtoAuxiliar.PMC > 0)
                                if (BaseSTAux > produtoAuxiliar.PMC)
                                    BaseSTAux = produtoAuxiliar.PMC;
                        }
                        else
                        {
                            BaseSTAux = produtoAuxiliar.PMPF;
                        }

                        // For EstCod 8 clients, any positive PMPF becomes the base, whichever of
                        // the two paths above ran.
                        if (clienteAuxiliar.EstCod == 8 && produtoAuxiliar.PMPF > 0)
                            BaseSTAux = produtoAuxiliar.PMPF;

                        BaseST = BaseSTAux * ((100 - ReducaoST) / 100) * (produtoAuxiliar.AliquotaInterna / 100);

                        // A RedICMS of 100 is reset to 0, so the ICMS deduction below is taken at
                        // the full rate instead of vanishing.
                        if (produtoAuxiliar.RedICMS == 100)
                            produtoAuxiliar.RedICMS = 0;
                    }
                    else
                    {
                        BaseSTAux = valor * ((100 + produtoAuxiliar.IVA) / 100);

                        if (produtoAuxiliar.PMC > 0)
                            if (BaseSTAux > produtoAuxiliar.PMC)
                                BaseSTAux = produtoAuxiliar.PMC;

                        // For EstCod 11 with CodTributacao 259 and Tipo 7, the PMC for the
                        // internal rate replaces the marked-up base when it is positive, and
                        // RedICMS is cleared. If the rate is not one of the four listed, the
                        // stored PMC is used.
                        if (clienteAuxiliar.EstCod == 11 && produtoAuxiliar.CodTributacao == 259 && produtoAuxiliar.Tipo == 7)
                        {
                            switch (produtoAuxiliar.AliquotaInterna)
                            {
                                case 12:
                                    produtoAuxiliar.PMC = produtoAuxiliar.PMC_12;
                                    break;
                                case 17:
                                    produtoAuxiliar.PMC = produtoAuxiliar.PMC_17;
                                    break;
                                case 18:
                                    produtoAuxiliar.PMC = produtoAuxiliar.PMC_18;
                                    break;
                                case 20:
                                    produtoAuxiliar.PMC = produtoAuxiliar.PMC_20;
                                    break;
                            }
                            if (produtoAuxiliar.PMC > 0)
                            {
                                BaseSTAux = produtoAuxiliar.PMC;
                                produtoAuxiliar.RedICMS = 0;
                            }
                        }

                        BaseST = BaseSTAux * ((100 - ReducaoST) / 100) * (produtoAuxiliar.AliquotaInterna / 100);
                    }
                }

                // ICMS is always taken on the actual price, reduced by RedICMS, at the internal
                // rate. Example: price 100, RedICMS 0, rate 18 gives 18, which is subtracted from
                // BaseST.
                decimal ValorICMS = valor * ((100 - produtoAuxiliar.RedICMS) / 100) * (produtoAuxiliar.AliquotaInterna / 100);

                decimal ValorST = BaseST - ValorICMS;
                if (ValorST < 0)
                    ValorST = 0;

                return ValorST;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return 0;
        }
        public static decimal CalculaValorST_Sankhya(long cliCod, long prodCod, decimal valor)
        {
            string strMetodo = "CalculaValorST_Sankhya";
            try
            {
                // Produto and Cliente_Auxiliar are tied to the ids only through their join
                // conditions, so a Produto_Auxiliar row is chosen by its restriction pairs, not by
                // its own ProdCod.
                List<object> arrRegra = Functions.GetArrObject(@"SELECT 
                    P_AL.AliquotaInterna, 
                    P_AL.RedST, 
                    P_AL.IVA, 
                    P_AL.AliquotaSubstituicao, 
                    P_AL.Tipo, 
                    IFNULL(PR.PMPF, 0), 
                    IFNULL(PR.PrecoRefFarmaciaPopular, 0), 
                    IFNULL(P_AL.TravaPMPF, 0), 
                    IFNULL(P_AL.RedICMS, 0) 
                FROM Produto_Auxiliar P_AL 
                INNER JOIN Produto PR ON PR.ProdCod = " + prodCod.ToString() + @"
                LEFT JOIN Cliente_Auxiliar CLI ON CLI.CliCod = " + cliCod.ToString() + @"
                LEFT JOIN Industria IND ON IND.IndCod = PR.IndCod 
                WHERE P_AL.CodOrigem = 1 
                AND P_AL.CodDestino = 1 
                AND ( 
	                (P_AL.TipoRestricao = 'P' AND CAST(P_AL.CodRestricao AS INT) = PR.CodigoReferencia) OR 
	                (P_AL.TipoRestricao = 'G' AND CAST(P_AL.CodRestricao AS INT) = IND.IndCodBI) OR 
	                (P_AL.TipoRestricao = 'T' AND CAST(P_AL.CodRestricao AS INT) = 0) OR 
	                (P_AL.TipoRestricao = 'O' AND CAST(P_AL.CodRestricao AS INT) = 0) OR 
	                (P_AL.TipoRestricao = 'C' AND CAST(P_AL.CodRestricao AS INT) = 0) OR 
	                (P_AL.TipoRestricao = 'D' AND CAST(P_AL.CodRestricao AS INT) = 0) OR 
	                (P_AL.TipoRestricao = 'I' AND CAST(P_AL.CodRestricao AS INT) = PR.GrupoICMS) OR 
	                (P_AL.TipoRestricao = 'J' AND CAST(P_AL.CodRestricao AS INT) = 0) OR 
	                (P_AL.TipoRestricao = 'R' AND CAST(P_AL.CodRestricao AS INT) = 0) OR 
	                (P_AL.TipoRestricao = 'E' AND CAST(P_AL.CodRestricao AS INT) = IFNULL(CLI.GrupoICMS, '')) OR 
	                (P_AL.TipoRestricao = 'S') 
                ) 
                AND
                (
	                (P_AL.TipoRestricao2 = 'P' AND CAST(P_AL.CodRestricao2 AS INT) = PR.CodigoReferencia) OR 
	                (P_AL.TipoRestricao2 = 'G' AND CAST(P_AL.CodRestricao2 AS INT) = IND.IndCodBI) OR 
	                (P_AL.TipoRestricao2 = 'T' AND CAST(P_AL.CodRestricao2 AS INT) = 0) OR 
	                (P_AL.TipoRestricao2 = 'O' AND CAST(P_AL.CodRestricao2 AS INT) = 0) OR 
	                (P_AL.TipoRestricao2 = 'C' AND CAST(P_AL.CodRestricao2 AS INT) = 0) OR 
	                (P_AL.TipoRestricao2 = 'D' AND CAST(P_AL.CodRestricao2 AS INT) = 0) OR 
	                (P_AL.TipoRestricao2 = 'I' AND CAST(P_AL.CodRestricao2 AS INT) = PR.GrupoICMS) OR 
	                (P_AL.TipoRestricao2 = 'J' AND CAST(P_AL.CodRestricao2 AS INT) = 0) OR 
	                (P_AL.TipoRestricao2 = 'R' AND CAST(P_AL.CodRestricao2 AS INT) = 0) OR 
	                (P_AL.TipoRestricao2 = 'S')  
                ) 
                ORDER BY P_AL.Prioridade 
                LIMIT 1");

                // An empty result means no rule matched, and no ST applies.
                if (arrRegra.Count == 0)
                    return 0;

                decimal aliquotaInterna = Functions.DecimalTryParse(arrRegra[0].ToString());
                decimal reducaoST = Functions.DecimalTryParse(arrRegra[1].ToString());
                decimal iva = Functions.DecimalTryParse(arrRegra[2].ToString());
                decimal aliquotaSubstituicao = Functions.DecimalTryParse(arrRegra[3].ToString());
                long Tipo = (long)arrRegra[4];
                decimal PMPF = Functions.DecimalTryParse(arrRegra[5].ToString());
                decimal PMCFarmaciaPopular = Functions.DecimalTryParse(arrRegra[6].ToString());
                decimal TravaPMPF = Functions.DecimalTryParse(arrRegra[7].ToString());
                decimal RedICMS = Functions.DecimalTryParse(arrRegra[8].ToString());

                decimal valorFinalComDesconto = valor;

                // For rule Tipo 1 with a positive PMPF, the IVA markup is dropped.
                if (Tipo == 1 && PMPF > 0)
                    iva = 0;

                decimal DescontoAbaixoPMPF = 0;

                // DescontoAbaixoPMPF is a floor given as a percentage of PMPF: PMPF 100 and
                // TravaPMPF 80 give 80. Otherwise it stays 0, so any positive price passes the
                // comparison against it below.
                if (PMPF > 0 && TravaPMPF > 0)
                {
                    DescontoAbaixoPMPF = PMPF * (TravaPMPF / 100);
                    if (valor < DescontoAbaixoPMPF)
                        iva = DescontoAbaixoPMPF;
                }

                decimal PMCFinal = 0;
                // With a PMPF, PMPF is the base, and RedST is applied to both rates instead of the
                // base, with RedICMS cleared. Example: rates of 18 and RedST 20 give 14.4 each.
                if (PMPF > 0)
                {
                    PMCFinal = PMPF;
                    if (reducaoST > 0)
                    {
                        aliquotaInterna = aliquotaInterna * ((100 - reducaoST) / 100);
                        aliquotaSubstituicao = aliquotaSubstituicao * ((100 - reducaoST) / 100);
                        RedICMS = 0;
                    }
                }
                else
                {
                    // Without a PMPF, a positive PrecoRefFarmaciaPopular replaces the price. The
                    // base is then reduced by RedST and marked up by IVA. Example: 100, RedST 10
                    // and IVA 30 give 90 and then 117.
                    if (PMCFarmaciaPopular > 0)
                        valorFinalComDesconto = PMCFarmaciaPopular;

                    PMCFinal = valorFinalComDesconto * ((100 - reducaoST) / 100);
                    PMCFinal = PMCFinal * (1 + (iva / 100));
                }

                // This lookup filters Produto_Estado by ProdCod alone. An empty or unparsable
                // result gives 0, which turns off both adjustments below.
                decimal PMCParaTela = Functions.DecimalTryParse(Functions.ReturnString(@"SELECT PMC 
                    FROM Produto_Estado 
                    WHERE ProdCod = " + prodCod, strArquivo, strMetodo));

                // A positive PMC lower than the computed base caps it. Otherwise, with a PMPF and
                // the price above the floor, PMC replaces the base; when TravaPMPF is set and the
                // price exceeds PMPF, the price marked up by IVA is used instead.
                if (PMCParaTela > 0 && PMCParaTela < PMCFinal)
                {
                    PMCFinal = PMCParaTela;
                }
                else if (PMCParaTela > 0 && PMPF > 0 && valor > DescontoAbaixoPMPF)
                {
                    PMCFinal = PMCParaTela;

                    if (TravaPMPF > 0 && valor > PMPF)
                        PMCFinal = valor * (1 + (iva / 100));
                }

                // ICMS is taken on the sale price at the rule's rate, which may already be
                // reduced, and is then reduced by RedICMS if present.
                decimal ValorICMS = valor * (aliquotaInterna / 100);

                if (RedICMS > 0)
                    ValorICMS = ValorICMS * ((100 - RedICMS) / 100);

                // Continuing the example with no PMPF: PMCFinal 117 at AliquotaSubstituicao 18
                // gives 21.06. ICMS on 100 at 18 is 18, so ST is 3.06.
                decimal BaseST = PMCFinal * (aliquotaSubstituicao / 100);

                decimal ValorST = BaseST - ValorICMS;

                if (ValorST < 0)
                    ValorST = 0;

                return ValorST;
            }
            catch (Exception ex)
            {
                Functions.SaveException(strArquivo, strMetodo, ex.Message);
            }
            return 0;
        }
        #endregion
    }
}
