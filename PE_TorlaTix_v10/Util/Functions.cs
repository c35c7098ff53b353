/*
 * Static helpers for a local SQLite database, an error log with message boxes, HTTP requests,
 * hashing and lenient text parsers. The database lives at data/db.sqlite under the working
 * directory. CreateUpdateDatabase builds or upgrades its schema through CriaColunaTabela,
 * CriaLayoutEDI, ReturnString and InsertCommand. Each of those helpers opens its own connection
 * from strConn, unless the caller passes an open connection and transaction. The database helpers
 * catch their own errors and pass them to SaveException, then return an empty string, false or a
 * partial list instead of throwing. SaveException appends a dated log entry, then shows a dialog
 * unless the shared preventMsgException flag is set, and it clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PE_TorlaTix_v10.Util
{
    /// <summary>
    /// Has only static members. Its state is the static fields below, shared by every caller in the
    /// process.
    /// </summary>
    public class Functions
    {
        #region [ ATRIBUTOS COMUNS ]

        //Propriedades do Sistema PedidoEletronico (BD e WS)
        public static string pathErrorFiles = Path.Combine(Environment.CurrentDirectory, "error_log");
        /// <summary>
        /// Resolved against Environment.CurrentDirectory, which is the process working directory
        /// and not necessarily the executable's folder. Starting the program from elsewhere points
        /// it at a different database and error_log folder.
        /// </summary>
        public static string dbPath = Path.Combine(Environment.CurrentDirectory, "data/db.sqlite");
        /// <summary>
        /// Built once when the class is initialised, so assigning dbPath later does not change the
        /// connection string that the database helpers use.
        /// </summary>
        public static string strConn = "Data Source=" + dbPath + "; Version=3;";
        /// <summary>
        /// Passed as the file name to SaveException by the schema helpers in this class, so their
        /// log entries name this file.
        /// </summary>
        public static string strArquivo = "Functions.cs";
        /// <summary>
        /// A slash is appended only when the value lacks one, so a setting ending in "ws" or in
        /// "ws/" both become "ws/". The setting must exist: EndsWith runs on it while the class
        /// initialises, and a null value there stops the whole class from initialising.
        /// </summary>
        public static string urlWService = ConfigurationManager.AppSettings["urlWService"] + (ConfigurationManager.AppSettings["urlWService"].EndsWith("/") ? "" : "/");
        /// <summary>
        /// Same trailing-slash rule and the same requirement that the setting exist in the
        /// application configuration.
        /// </summary>
        public static string urlSistema = ConfigurationManager.AppSettings["urlSistema"] + (ConfigurationManager.AppSettings["urlSistema"].EndsWith("/") ? "" : "/");
        /// <summary>
        /// Keeps only the major part of the entry assembly version, as text: a version a.b.c.d
        /// yields just a.
        /// </summary>
        public static string versao = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
        /// <summary>
        /// Used by DecimalTryParse. In this culture the comma is the decimal separator and the dot
        /// is the group separator.
        /// </summary>
        public static System.Globalization.CultureInfo cultureInfoPtBr = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
        /// <summary>
        /// One-shot switch read by SaveException. A caller sets it to true before an operation
        /// whose error should be logged without a dialog. SaveException clears it on its next call,
        /// so only one message is suppressed even when several errors follow.
        /// </summary>
        public static bool preventMsgException = false;
        public static bool habilitaCotacao = true;
        #endregion

        #region [ MÉTODOS COMUNS ]

        /// <summary>
        /// Método utilizado para gravar um erro no arquivo full.log
        /// </summary>
        /// <param name="arquivo">Arquivo em que ocorreu o erro</param>
        /// <param name="metodo">Método em que ocorreu o erro</param>
        /// <param name="exception">Descrição do erro</param>
        public static void SaveException(string arquivo, string metodo, string exception)
        {
            // The log entry is written before the dialog decision, so suppressing the message
            // never suppresses the log.
            try
            {
                //Cria diretório
                string path = Path.Combine(pathErrorFiles + "/" + DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
                // Month and day have no zero padding: day 5 of month 3 goes under
                // error_log/<year>/3/5, not 03/05. CreateDirectory builds the whole chain of
                // folders in one call.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }


                //Salva dados no arquivo
                string strFile = "FULL.log";
                // Opened in append mode, so each call adds an entry to that day's FULL.log and the
                // first error of the day creates the file. The using block closes the file before
                // any dialog appears, so it is not held open while the modal box waits.
                using (StreamWriter sw = new StreamWriter(Path.Combine(path, strFile), true))
                {
                    // Each entry starts with a blank line and a dashed line, so consecutive errors
                    // stay visually apart.
                    sw.WriteLine(string.Empty);
                    sw.WriteLine("--------------------");
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                    sw.WriteLine("ARQUIVO: " + arquivo);
                    sw.WriteLine("BLOCO: " + metodo);
                    sw.WriteLine("DESCRIÇÃO DO ERRO: " + exception);
                }

                //Exibe mensagem de erro
                if (preventMsgException)
                {
                    // Cleared before returning, so the flag covers only this one error.
                    preventMsgException = false;
                    return;
                }
                // MessageBox.Show is modal and blocks the calling thread until dismissed. The
                // database helpers call this method on every failure, so a run of failing
                // statements shows one dialog per statement.
                MessageBox.Show("Erro identificado no método '" + metodo + "'\n\nDescrição do Erro: " + exception, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // Reached when the log itself cannot be written, for example when the folder is
                // not writable. The flag still suppresses the dialog and is cleared here as well.
                if (preventMsgException)
                {
                    preventMsgException = false;
                    return;
                }
                // Shows both the error being reported and the reason the log write failed, since
                // nothing was recorded on disk.
                MessageBox.Show("Erro identificado no método '" + metodo + "'\n\nDescrição do Erro Externo: " + exception + "\n\nDescrição do Erro Interno: " + ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Debug.Write is compiled only into DEBUG builds, so release builds keep no trace
                // beyond the dialog.
                Debug.Write(ex.Message);
            }
        }

        /// <summary>
        /// Cria o banco de dados caso o mesmo não exista e cria as tabelas caso elas não existam.
        /// </summary>
        public static void CreateUpdateDatabase()
        {
            // Passed to every helper call below, so their log entries name this method.
            string metodo = "CreateUpdateDatabase";
            // The helpers called below catch and log their own errors, so one failing statement
            // does not stop the rest. This catch only sees errors raised directly in this method,
            // such as SQLiteConnection.CreateFile failing.
            try
            {
                #region [ TABELAS ]

                //CRIA BD CASO O MESMO NAO EXISTA
                if (!File.Exists(dbPath))
                {
                    // The missing file is the only trigger for this block. Once the file exists,
                    // the base tables and the two TipoArquivo rows are never written again, even
                    // if a table is missing. CreateFile writes an empty file and does not create
                    // the data folder.
                    SQLiteConnection.CreateFile(dbPath);

                    //TABELAS PADRAO
                    InsertCommand("CREATE TABLE IF NOT EXISTS Configuracao (CliCod, Token, EmpCod, TokenEmpresa, ControlaEstoque, EstoquePorRepresentada, PermiteVendaSemEstoque, Login, Senha, LoginInicial, SenhaInicial, UltimaSincronizacao, QtdBannersExibidos, NomeEmpresa, RazaoEmpresa, CorFundoMenu, CorTextoMenu, CorFundoMenuTopo, CorTextoTopo, Logotipo, DownloadLogotipoRealizado, UltimaVersao, NomeArquivoSetup, PE_TelDDD, PE_TelNumero, LinkChat)", strArquivo, metodo, 0);
                    // Columns are declared without types. SQLite accepts this and stores each
                    // value with the type it was given.
                    InsertCommand("CREATE TABLE IF NOT EXISTS Estado (EstCod, Nome)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Cliente (CliCod, RazaoSocial, NomeFantasia, CNPJ, Logradouro, Numero, Complemento, Bairro, Cidade, EstCod, CEP, Email, LimiteCredito, CreditoDisponivel)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Industria (IndCod, Nome)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS ProdutoGrupo (PGCod, Nome)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Produto (ProdCod, Nome, PGCod, IndCod, CodigoReferencia, EAN, PercentualIPI, PercentualST, Estoque, FarmaciaPopular, Psicotropico)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Produto_Imagem (ProdCod, Arquivo)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS RepresentadaEmpresa (RepEmpCod, Nome)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS CondicaoPagamento (CPCod, Nome, ValorMinimo)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS MotivoNaoAtendimento (MNACod, Nome)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Titulo (TITCod, CliCod, Descricao, Valor, Data, Recebido)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco (TPCod, Nome, DataInicial, DataFinal, Principal, Tipo, Percentual, Exclusiva, TodosProdutos)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_Produto (TPCod, ProdCod, PrecoVenda, Percentual, Multiplo)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_Produto_Escalonado (TPCod, ProdCod, QtdMinima, PrecoVenda, Percentual)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_Cliente (TPCod, CliCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_RepresentadaEmpresa (TPCod, RepEmpCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_CondicaoPagamento (TPCod, CPCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS PedidoStatus (PedStatusCod, Nome)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Kit (KitCod, Nome, DataInicial, DataFinal, Tipo)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Kit_Produto (KitCod, ProdCod, Quantidade, PrecoVenda, Percentual)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Kit_Cliente (KitCod, CliCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Kit_RepresentadaEmpresa (KitCod, RepEmpCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Kit_TabelaPreco (KitCod, TPCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Pedido (PedCod, PedCodPDV, PedCodEDI, Data, PedStatusCod, CliCod, RepEmpCod, TPCod, CPCod, Observacoes, MediaDescontos, PedValorTotalMercadoria, \r\n                    PedValorTotalST, PedValorTotalIPI, PedValorTotalVendaItens, PedValorTotal, PedValorTotalFaturadoItens, PedValorTotalFaturado)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Pedido_Produto (PedCod, ProdCod, QuantidadePedida, ValorUnitarioBruto, PercentualDesconto, ValorDesconto, ValorUnitario, PercentualST, ValorST,\r\n                    PercentualIPI, ValorIPI, ValorUnitarioTotal, ValorTotalMercadoria, ValorTotalVenda, KitCod, MNACod, QuantidadeFaturada, ValorTotalFaturado)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS RepresentadaEmpresa_Estoque (RepEmpCod, ProdCod, Estoque)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS CondicaoPagamento_Dias (CPCod, Dias)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS Cliente_CondicaoPagamento (CliCod, CPCod)", strArquivo, metodo, 0);

                    //EDI
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDILayout (EDILayoutCod, Nome, Ativo)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDI (EDICod, EDILayoutCod, CliCod, TPCod, RepEmpCod, CPCod, TipoTransmissao, PastaEnvio, PastaRetorno, FTPCaminho, FTPPorta, FTPLogin, FTPSenha, \r\n                    FTPPastaEnvio, FTPPastaRetorno, DicionarioPeriodo, EstoquePeriodo)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS TipoArquivo (TipoArqCod, Nome, ConfiguraHorario)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDILayout_TipoArquivo (EDILayoutCod, TipoArqCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDIArquivo (EDIArqCod, EDICod, TipoArqCod, Status, EDIArqCodOrigem, NomeArquivo, NomeArquivoOriginal, CaminhoArquivo, Data)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDIArquivo_Eventos (EDIArqCod, Evento, Data)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDIArquivo_Pedidos (EDIArqCod, PedCod)", strArquivo, metodo, 0);
                    InsertCommand("CREATE TABLE IF NOT EXISTS EDIArquivo_RetornoInconsistencias (EDIArqCod, PedCod, TipoInconsistencia, ConteudoRetorno, Quantidade)", strArquivo, metodo, 0);

                    //NOTIFICAÇÕES
                    InsertCommand("CREATE TABLE IF NOT EXISTS Notificacao (NTFCod, Descricao, URL, Data, Lida, ClassName, Icon, Popup)", strArquivo, metodo, 0);

                    //BANNERS
                    InsertCommand("CREATE TABLE IF NOT EXISTS Banner (Id, Arquivo, DownloadRealizado)", strArquivo, metodo, 0);

                    //CARGAS INICIAIS
                    InsertCommand("INSERT INTO TipoArquivo (TipoArqCod, Nome, ConfiguraHorario) VALUES (1, 'Pedido', 0)", strArquivo, metodo, 0);
                    // These rows are written only inside the fresh-file block. The table has no
                    // key, so running these INSERTs again would add duplicate rows.
                    InsertCommand("INSERT INTO TipoArquivo (TipoArqCod, Nome, ConfiguraHorario) VALUES (2, 'Retorno de Pedido', 0)", strArquivo, metodo, 0);
                }

                //LAYOUTS EDI
                CriaLayoutEDI(8, "Nortadex v1.0");
                // Runs on every start, whether the database is fresh or old. CriaLayoutEDI adds a
                // layout only when its code is absent, so these lines fill in layouts missing from
                // older databases. They leave existing rows, including their names, unchanged, and
                // rely on EDILayout having been created by the block above.
                CriaLayoutEDI(13, "ASASYS");
                CriaLayoutEDI(15, "PDVLink");
                CriaLayoutEDI(16, "Pharmalink v2.5");
                CriaLayoutEDI(23, "Pharmalink v2.0");
                CriaLayoutEDI(26, "Infarma (ProcFit) v1.05");
                CriaLayoutEDI(35, "Softpharma v1.0");
                CriaLayoutEDI(39, "Consys v1.0 - Padrão 8");
                CriaLayoutEDI(58, "Pharmalink v2.1");
                CriaLayoutEDI(69, "RCA v1.0");

                //OUTRAS TABELAS
                InsertCommand("CREATE TABLE IF NOT EXISTS Documento (DOCCod, Nome)", strArquivo, metodo, 0);
                // IF NOT EXISTS lets these statements run on every start without effect once the
                // tables exist. They must stay ahead of the CriaColunaTabela calls below, which
                // extend tables created here such as Cliente_Auxiliar, Produto_Auxiliar,
                // TabelaPreco_Reenvio and TabelaPreco_Produto_MelhorPreco.
                InsertCommand("CREATE TABLE IF NOT EXISTS Cliente_Documento (CliCod, DOCCod, Numero, DataVencimento)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS PainelCliente (CliCod, RazaoSocial, NomeFantasia, CNPJ, Logradouro, Numero, Complemento, Bairro, Cidade, EstCod, CEP, Email, LimiteCredito, CreditoDisponivel, DisponivelPedidoEletronico, Token)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS NotaFiscal (NFCod, PedCodPDV, Numero, Serie, DataFaturamento, ChaveAcesso, ValorST, ValorICMS, ValorTotal, XML)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS AviseMe (ProdCod)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Estoque (RepEmpCod, ProdCod, Estoque)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS BkpEstoque (RepEmpCod, ProdCod, Estoque)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Entradas (RepEmpCod, ProdCod, DataEntrada, AviseMe)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_Produto_MelhorPreco (CliCod, TPCod, ProdCod, PrecoVenda, Percentual, Multiplo)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Produto_Lote (ProdCod, RepEmpCod, Lote, Quantidade, DataValidade)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Produto_Estado (ProdCod, EstCod, Preco, PMC)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Cliente_Auxiliar (CliCod, Tributacao, EstCod, CodIn, DescRep)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Produto_Auxiliar (ProdCod, ProdutoEtico, ProdutoGenerico, Tipo, ValorDescontoPadrao, PMCCat169, BitCat169, DescIVA, BitCat1113, IVA, ICMSFora, \r\n                    AliquotaInterna, PMPF, EstCod, RedICMS, RedST, PMC, DescPMC, CST)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_RepresentadaEmpresa_DescontoAdicional (TPCod, RepEmpCod, Desconto)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_Estado (TPCod, EstCod)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Usuario_Cliente (UsuCod, CliCod, UsuNome)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS RepresentadaEmpresa_Tributacao (RepEmpCod, CodIn, PercentualRed, IdRegra)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS TabelaPreco_Reenvio (TPCod, CliCod, Ordem, RepEmpCod, CodigoApontador, TipoDesconto, DescontoAdicional, OrdemFixa)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS RepresentadaEmpresa_Estado (RepEmpCod, EstCod)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS Pedido_RepresentadaEmpresa (PedCod, RepEmpCod, Ordem, CodigoApontador, DescontoAdicional, TipoDesconto, CPCod)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS MotivoDevolucao (MDevCod, Nome, DiasSolicitacao)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS DevolucaoPedido (DevPedCod, DevPedCodPDV, MDevCod, PedCodPDV, Data, Valor, Status, SolicitacaoAprovada, UsuCodAprovaSolicitacao, DataAprovaSolicitacao, MotivoAprovaSolicitacao, NotaFiscalAprovada, UsuCodAprovaNotaFiscal, DataAprovaNotaFiscal, MotivoAprovaNotaFiscal)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS DevolucaoPedido_Produto (DevPedCod, ProdCod, ValorUn, Quantidade, ValorTotal)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS ArquivoDevolucaoModelo (ADMCod, Titulo, Arquivo, Tipo, DownloadRealizado)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS RegistroDownloadBoleto (TITCodBI, Data)", strArquivo, metodo, 0);
                InsertCommand("CREATE TABLE IF NOT EXISTS ProdutoTag (ProdTagCod, Nome, TipoCor, Ordem)", strArquivo, metodo, 0);

                #endregion

                #region [ CAMPOS ]

                //TABELAS PADRÃO
                CriaColunaTabela("Configuracao", "AcessoRep");
                // Each call adds the named column only when it is missing, so new columns can be
                // added by appending calls. Existing rows get NULL in the new column, which is
                // untyped like the ones created above.
                CriaColunaTabela("Configuracao", "UsuCod");
                CriaColunaTabela("Configuracao", "UsuNome");
                CriaColunaTabela("Configuracao", "URLSistema");
                CriaColunaTabela("Configuracao", "URLWebService");
                CriaColunaTabela("Configuracao", "UnificaTabelas");
                CriaColunaTabela("Configuracao", "QtdEstoqueRisco");
                CriaColunaTabela("Configuracao", "ExibirLotes");
                CriaColunaTabela("Configuracao", "ExibirNivelServico");
                CriaColunaTabela("Configuracao", "ExibirEntradas");
                CriaColunaTabela("Configuracao", "PrecoFabricaEstado");
                CriaColunaTabela("Configuracao", "ExibeQtdEstoque");
                CriaColunaTabela("Configuracao", "ExibeMaxQtdEstoque");
                CriaColunaTabela("Configuracao", "ERPLayoutCod");
                CriaColunaTabela("Configuracao", "BloqueiaVendaTabelaPrincipal");
                CriaColunaTabela("Configuracao", "ListaTodosProdutosPedido");
                CriaColunaTabela("Configuracao", "Boleto_TipoLayout");
                CriaColunaTabela("Configuracao", "HabilitaSugestaoCaixa");
                CriaColunaTabela("Configuracao", "PedidoMinimoImposto");
                CriaColunaTabela("Configuracao", "PESincronizaIniciaPedido");
                CriaColunaTabela("Configuracao", "PEMinutosMaximoSincronismo");
                CriaColunaTabela("Configuracao", "PEObrigaAtualizaUltimaVersao");
                CriaColunaTabela("Configuracao", "NomeTabelaMelhoresPrecos");
                CriaColunaTabela("Configuracao", "PEExibePrincipioAtivo");
                CriaColunaTabela("Configuracao", "PEExibeCaixaFechada");
                CriaColunaTabela("Configuracao", "CPFiltraPrazosValorMinimo");
                CriaColunaTabela("Configuracao", "PETPCodPadrao");
                CriaColunaTabela("Configuracao", "JsonPedidoEdicao");
                CriaColunaTabela("Configuracao", "EmpTipoCod");
                CriaColunaTabela("Configuracao", "HabilitaCotacao");
                CriaColunaTabela("Configuracao", "UsuToken");
                CriaColunaTabela("Configuracao", "PEHabilitaDevolucao");

                // Columns for other tables. Each table must already exist; otherwise the ALTER
                // fails and is logged with a dialog, and the remaining calls still run.
                CriaColunaTabela("Pedido_Produto", "TPCod");
                CriaColunaTabela("Cliente", "PrazoMedioMaximo");
                CriaColunaTabela("Cliente", "ValorMinimo");
                CriaColunaTabela("Cliente", "LimiteCreditoGrupo");
                CriaColunaTabela("Cliente", "CreditoDisponivelGrupo");
                CriaColunaTabela("Cliente_Auxiliar", "GrupoICMS");
                CriaColunaTabela("Cliente_Auxiliar", "SomaRepasse");
                CriaColunaTabela("CondicaoPagamento", "PrazoMedio");
                CriaColunaTabela("Industria", "IndCodBI");
                CriaColunaTabela("Produto", "PrincipioAtivo");
                CriaColunaTabela("Produto", "Observacoes");
                CriaColunaTabela("Produto", "GrupoICMS");
                CriaColunaTabela("Produto", "PrecoRefFarmaciaPopular");
                CriaColunaTabela("Produto", "PMPF");
                CriaColunaTabela("Produto", "CaixaFechada");
                CriaColunaTabela("Produto", "PR_MobileQtdEstoqueRisco");
                CriaColunaTabela("Produto", "PR_MobileQtdEstoqueIndisponivel");
                CriaColunaTabela("Produto", "ProdutoReferencia");
                CriaColunaTabela("Produto", "Volume");
                CriaColunaTabela("Produto", "PMCPadrao");
                CriaColunaTabela("Produto", "PercentualRepasse");
                CriaColunaTabela("Produto", "ProdTagCod");
                CriaColunaTabela("Produto_Auxiliar", "CodTributacao");
                CriaColunaTabela("Produto_Auxiliar", "TipoRestricao");
                CriaColunaTabela("Produto_Auxiliar", "CodRestricao");
                CriaColunaTabela("Produto_Auxiliar", "TipoRestricao2");
                CriaColunaTabela("Produto_Auxiliar", "CodRestricao2");
                CriaColunaTabela("Produto_Auxiliar", "Prioridade");
                CriaColunaTabela("Produto_Auxiliar", "AliquotaSubstituicao");
                CriaColunaTabela("Produto_Auxiliar", "CodOrigem");
                CriaColunaTabela("Produto_Auxiliar", "CodDestino");
                CriaColunaTabela("Produto_Auxiliar", "TravaPMPF");
                CriaColunaTabela("Produto_Auxiliar", "PMC_12");
                CriaColunaTabela("Produto_Auxiliar", "PMC_17");
                CriaColunaTabela("Produto_Auxiliar", "PMC_18");
                CriaColunaTabela("Produto_Auxiliar", "PMC_20");
                CriaColunaTabela("Produto_Auxiliar", "RedCodIn");
                CriaColunaTabela("Produto_Auxiliar", "TipoPisCofins");
                CriaColunaTabela("Produto_Auxiliar", "TipoGenerico");
                CriaColunaTabela("TabelaPreco", "ValorMinimo");
                CriaColunaTabela("TabelaPreco", "PrazoAbsoluto");
                CriaColunaTabela("TabelaPreco", "QtdMinimaPedido");
                CriaColunaTabela("TabelaPreco", "PermiteReenvio");
                CriaColunaTabela("TabelaPreco", "OrdemReenvioFixa");
                CriaColunaTabela("TabelaPreco", "OrdemReenvioPreDefinida");
                CriaColunaTabela("TabelaPreco", "ExibeDescontoRepasseSoma");
                CriaColunaTabela("TabelaPreco_Produto", "Obrigatorio");
                CriaColunaTabela("TabelaPreco_Produto", "QtdMinima");
                CriaColunaTabela("TabelaPreco_Produto", "QtdMaxima");
                CriaColunaTabela("TabelaPreco_Produto", "ValorST");
                CriaColunaTabela("Kit_Produto", "ValorST");
                CriaColunaTabela("TabelaPreco_Produto_MelhorPreco", "Obrigatorio");
                CriaColunaTabela("TabelaPreco_Produto_MelhorPreco", "QtdMinima");
                CriaColunaTabela("TabelaPreco_Produto_MelhorPreco", "QtdMaxima");
                CriaColunaTabela("TabelaPreco_Produto_MelhorPreco", "ValorST");
                CriaColunaTabela("EDIArquivo_RetornoInconsistencias", "TipoRetorno");
                CriaColunaTabela("Banner", "TPCod");
                CriaColunaTabela("Banner", "ProdCod");
                CriaColunaTabela("Titulo", "Devolvido");
                CriaColunaTabela("Pedido", "UsuCod");
                CriaColunaTabela("Titulo", "TITCodBI");
                CriaColunaTabela("Titulo", "BoletoDisponivel");
                CriaColunaTabela("EDI", "TipoLeituraArquivo");
                CriaColunaTabela("TabelaPreco_Reenvio", "CPCod");
                CriaColunaTabela("CondicaoPagamento", "TipoPagamento");
                CriaColunaTabela("Pedido", "CobTipo");
                CriaColunaTabela("Pedido", "CobURLCobranca");
                CriaColunaTabela("Pedido", "CobURLBoletoPDF");
                CriaColunaTabela("Pedido", "CobQRCodePixBase64");
                CriaColunaTabela("Pedido", "CobQRCodePixPayload");

                #endregion

                #region [ INDEXIS ]

                //IndexBkpEstoqueProdCod
                if (string.IsNullOrEmpty(ReturnString("PRAGMA Index_info(IndexBkpEstoqueProdCod)", strArquivo, metodo)))
                {
                    InsertCommand("CREATE INDEX IndexBkpEstoqueProdCod ON BkpEstoque (ProdCod)", strArquivo, metodo, 0);
                }

                //IndexTabelaPrecoProduto_ProdCod
                if (string.IsNullOrEmpty(ReturnString("PRAGMA Index_info(IndexTabelaPrecoProduto_ProdCod)", strArquivo, metodo)))
                {
                    InsertCommand("CREATE INDEX IndexTabelaPrecoProduto_ProdCod ON TabelaPreco_Produto (ProdCod)", strArquivo, metodo, 0);
                }

                //IndexRepresentadaEmpresa_Estoque_ProdCod
                if (string.IsNullOrEmpty(ReturnString("PRAGMA Index_info(IndexRepresentadaEmpresa_Estoque_ProdCod)", strArquivo, metodo)))
                {
                    InsertCommand("CREATE INDEX IndexRepresentadaEmpresa_Estoque_ProdCod ON RepresentadaEmpresa_Estoque (ProdCod)", strArquivo, metodo, 0);
                }

                //IndexProduto_Imagem_ProdCod
                if (string.IsNullOrEmpty(ReturnString("PRAGMA Index_info(IndexProduto_Imagem_ProdCod)", strArquivo, metodo)))
                {
                    InsertCommand("CREATE INDEX IndexProduto_Imagem_ProdCod ON Produto_Imagem (ProdCod)", strArquivo, metodo, 0);
                }

                //IndexTabelaPreco_Cliente_TPCod
                if (string.IsNullOrEmpty(ReturnString("PRAGMA Index_info(IndexTabelaPreco_Cliente_TPCod)", strArquivo, metodo)))
                {
                    InsertCommand("CREATE INDEX IndexTabelaPreco_Cliente_TPCod ON TabelaPreco_Cliente (TPCod)", strArquivo, metodo, 0);
                }

                //IndexTabelaPrecoProduto_ProdCodTPCod
                if (string.IsNullOrEmpty(ReturnString("PRAGMA Index_info(IndexTabelaPrecoProduto_ProdCodTPCod)", strArquivo, metodo)))
                {
                    // Composite index on ProdCod then TPCod. It is created in addition to the
                    // single-column ProdCod index on the same table.
                    InsertCommand("CREATE INDEX IndexTabelaPrecoProduto_ProdCodTPCod ON TabelaPreco_Produto (ProdCod, TPCod)", strArquivo, metodo, 0);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Logged under this method's name. Statements after the one that threw are not
                // run.
                SaveException(Functions.strArquivo, metodo, ex.Message);
            }
        }

        /// <summary>
        /// Cria uma coluna em uma tabela caso a mesma ainda nao exista
        /// </summary>
        /// <param name="tabela">Nome da tabela</param>
        /// <param name="coluna">Nome da coluna</param>
        public static void CriaColunaTabela(string tabela, string coluna)
        {
            if (string.IsNullOrEmpty(ReturnString("SELECT 1 FROM pragma_table_info('" + tabela + "') WHERE name = '" + coluna + "'", strArquivo, "CriaColunaTabela")))
            {
                // If the table is missing, this ALTER fails. InsertCommand then logs the error and
                // shows the dialog, and this method still returns normally.
                InsertCommand("ALTER TABLE " + tabela + " ADD " + coluna, strArquivo, "CriaColunaTabela", 0);
            }
        }

        /// <summary>
        /// Cria o layout de EDI caso o mesmo não exista
        /// </summary>
        public static void CriaLayoutEDI(int ediLayoutCod, string nome)
        {
            // Checks by code only. An existing row with the same code keeps its stored name and
            // its Ativo value.
            if (string.IsNullOrEmpty(ReturnString("SELECT 1 FROM EDILayout WHERE EDILayoutCod = " + ediLayoutCod.ToString(), strArquivo, "CriaLayoutEDI")))
            {
                // The name is placed between single quotes in the SQL text, so it must not contain
                // an apostrophe. New layouts start with Ativo set to 1.
                InsertCommand("INSERT INTO EDILayout (EDILayoutCod, Nome, Ativo) VALUES (" + ediLayoutCod.ToString() + ", '" + nome + "', 1)", strArquivo, "CriaLayoutEDI", 0);
            }
        }

        /// <summary>
        /// Retorna um string a partir de um sql
        /// </summary>
        /// <param name="sql">SQL em que será baseado</param>
        /// <param name="arquivo">Arquivo que realizou a busca</param>
        /// <param name="metodo">Método que realizou a busca</param>
        /// <returns>String de retorno</returns>
        public static string ReturnString(string sql, string arquivo, string metodo)
        {
            string valorRetorno = string.Empty;
            // Each call uses a new connection, which finally closes whether the query succeeds or
            // fails.
            SQLiteConnection sqlConn = new SQLiteConnection(strConn);

            try
            {
                sqlConn.Open();
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql.ToString(), sqlConn))
                {
                    using (SQLiteDataReader dr = sqlCmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // Only the first column of the first row is read, and further rows are
                            // ignored. DBNull.ToString() gives an empty string, so to the caller a
                            // NULL value looks the same as no row.
                            valorRetorno = dr[0].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SaveException(arquivo, metodo, "SQL: " + sql + " - Exception: " + ex.Message);
                // A failure also yields an empty string. Callers that test for emptiness, like the
                // existence checks above, treat a failed query as not found.
                valorRetorno = string.Empty;
            }
            finally
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
            }
            return valorRetorno;
        }

        /// <summary>
        /// Retorna um string a partir de um sql
        /// </summary>
        /// <param name="sql">SQL em que será baseado</param>
        /// <param name="arquivo">Arquivo que realizou a busca</param>
        /// <param name="metodo">Método que realizou a busca</param>
        /// <returns>String de retorno</returns>
        public static string ReturnString(string sql, string arquivo, string metodo, SQLiteConnection sqlConn, SQLiteTransaction transaction)
        {
            string valorRetorno = string.Empty;

            try
            {
                // Runs on the caller's connection and transaction and neither opens nor closes the
                // connection, which must already be open. The query sees changes made earlier in
                // that transaction.
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql.ToString(), sqlConn, transaction))
                {
                    using (SQLiteDataReader dr = sqlCmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            valorRetorno = dr[0].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, and the transaction is left as it is. The
                // caller decides whether to roll back, knowing only that an empty string came
                // back.
                SaveException(arquivo, metodo, "SQL: " + sql + " - Exception: " + ex.Message);
                valorRetorno = string.Empty;
            }
            return valorRetorno;
        }

        /// <summary>
        /// Insere um registro no banco de dados
        /// </summary>
        /// <param name="sql">SQL em que será efetuado o insert</param>
        /// <param name="arquivo">Arquivo que realizou o insert</param>
        /// <param name="metodo">Método que realizou o insert</param>
        /// <param name="timeout">Timeout do insert (segundos)</param>
        /// <returns>Retorna bool</returns>
        public static bool InsertCommand(string sql, string arquivo, string metodo, int timeout = 0)
        {
            // Opens its own connection per statement, so a series of calls here is not atomic. The
            // command is disposed once it has run; the connection is closed in finally.
            SQLiteConnection sqlConn = new SQLiteConnection(strConn);
            try
            {
                sqlConn.Open();
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql.ToString(), sqlConn))
                {
                    // A timeout of zero or less leaves the command's default timeout in place.
                    if (timeout > 0)
                    {
                        sqlCmd.CommandTimeout = timeout;
                    }
                    sqlCmd.ExecuteNonQuery();
                }
                // True means only that no exception was raised. A statement that touches no rows,
                // such as an UPDATE matching nothing, also returns true. Despite the name, this
                // runs any non-query statement, including the CREATE and ALTER statements above.
                return true;
            }
            catch (Exception ex)
            {
                SaveException(arquivo, metodo, "SQL: " + sql + " - Exception: " + ex.Message);
                // Errors are logged and shown through SaveException, never rethrown, so callers
                // must check this result.
                return false;
            }
            finally
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Insere um registro no banco de dados
        /// </summary>
        /// <param name="sql">SQL em que será efetuado o insert</param>
        /// <param name="arquivo">Arquivo que realizou o insert</param>
        /// <param name="metodo">Método que realizou o insert</param>
        /// <param name="timeout">Timeout do insert (segundos)</param>
        /// <returns>Retorna bool</returns>
        public static bool InsertCommand(string sql, string arquivo, string metodo, int timeout, SQLiteConnection sqlConn, SQLiteTransaction transaction)
        {
            try
            {
                // Runs on the caller's open connection inside its transaction, so a series of
                // calls can be committed or rolled back together. This method never opens, closes,
                // commits or rolls back.
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql.ToString(), sqlConn, transaction))
                {
                    if (timeout > 0)
                    {
                        sqlCmd.CommandTimeout = timeout;
                    }
                    sqlCmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                SaveException(arquivo, metodo, "SQL: " + sql + " - Exception: " + ex.Message);
                // On failure the transaction stays open and uncommitted. The caller has to act on
                // this false value and roll back; otherwise later statements carry on in the same
                // transaction.
                return false;
            }
        }

        /// <summary>
        /// Retorna List de object a partir de um sql
        /// </summary>
        public static List<object> GetArrObject(string sql)
        {
            List<object> listRetorno = new List<object>();
            SQLiteConnection sqlConn = new SQLiteConnection(strConn);
            try
            {
                sqlConn.Open();
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql, sqlConn))
                {
                    using (SQLiteDataReader dr = sqlCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                // All rows are flattened into one list in row order. For example,
                                // two rows of three columns give six items, the first three from
                                // row one. The caller must know the column count to split them.
                                // NULL becomes null here, unlike in GetListArrObject.
                                listRetorno.Add(dr[i] == DBNull.Value ? null : dr[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Items read before the failure stay in the list and are returned. An empty list
                // can mean either no rows or an early failure.
                SaveException("Functions.cs", "GetArrObject", ex.Message + " - SQL: " + sql);
            }
            finally
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
            }
            return listRetorno;
        }

        /// <summary>
        /// Retorna List de List de object a partir de um sql
        /// </summary>
        public static List<List<object>> GetListArrObject(string sql)
        {
            List<List<object>> listRetorno = new List<List<object>>();
            SQLiteConnection sqlConn = new SQLiteConnection(strConn);
            try
            {
                sqlConn.Open();
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql, sqlConn))
                {
                    using (SQLiteDataReader dr = sqlCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            List<object> listValores = new List<object>();
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                // One inner list per row. NULL becomes string.Empty rather than
                                // null, so a caller can call ToString() on every value without a
                                // null check.
                                listValores.Add(dr[i] == DBNull.Value ? string.Empty : dr[i]);
                            }
                            listRetorno.Add(listValores);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the error stay in the returned list, so a partial result is
                // possible.
                SaveException("Functions.cs", "GetListArrObject", ex.Message + " - SQL: " + sql);
            }
            finally
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
            }
            return listRetorno;
        }

        /// <summary>
        /// Retorna o conteúdo da resposta de uma requisição à URL informada
        /// </summary>
        public static string GetHtmlResponse(string url, string postData)
        {
            // No try/catch here, unlike the database helpers. Connection errors and error
            // statuses, for which GetResponse throws WebException, reach the caller.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // A null or empty postData sends a GET, the request's default method. Any other value
            // sends a POST.
            if (!string.IsNullOrEmpty(postData))
            {
                // postData must already be form-encoded. ContentLength is the byte count, not the
                // character count: "a=ç" has 3 characters but 4 UTF-8 bytes.
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // The body is decoded with the charset the server reports. Encoding.GetEncoding
                // throws for a name it does not recognise, and that exception also reaches the
                // caller.
                Encoding encoding = Encoding.GetEncoding(response.CharacterSet);
                // Leading and trailing whitespace of the body is removed before it is returned.
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream, encoding))
                    return reader.ReadToEnd().Trim();
            }
        }

        /// <summary>
        /// Cria MD5 a partir do texto informado
        /// </summary>
        /// <param name="input">Texto original para encriptografar</param>
        /// <returns>Texto em MD5</returns>
        public static string MD5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            // Encoding.Default depends on the runtime and system settings, so text with accented
            // characters can produce different bytes, and a different hash, on machines with
            // different defaults.
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes each of the 16 hash bytes as two lowercase hex digits with a leading
                // zero. For example, byte 10 becomes "0a", so the result is always 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converte string em Decimal, caso não consiga converte, retorna 0
        /// </summary>
        public static decimal DecimalTryParse(string strRet)
        {
            // An English-style value such as "1,234.5" takes the comma branch below. There, a dot
            // after the decimal comma is not accepted, so the value ends in the catch and gives 0.
            try
            {
                // A value with a decimal comma, such as "1.234,56", is read as it is. Otherwise
                // picks the smaller of two readings: with pt-BR rules, "1.5" parsed as-is reads
                // the dot as a thousands separator (15), while after Replace it reads as a decimal
                // comma (1,5 = 1.5). For a non-negative input the smaller value wins, so "1.5"
                // gives 1.5. A value containing "-" always takes the replaced form. Any parse
                // failure, including null input, falls to the catch and returns 0.
                if (strRet.Contains(","))
                    return decimal.Parse(strRet, cultureInfoPtBr);
                // Both parses in the condition are evaluated, so both must succeed. "1.000.000"
                // parses as-is to 1000000, but the replaced "1,000,000" has two decimal commas and
                // throws, so 0 is returned. "100" gives 100 both ways, and since neither is
                // smaller, the replaced reading is returned.
                return decimal.Parse(strRet, cultureInfoPtBr) < decimal.Parse(strRet.Replace(".", ","), cultureInfoPtBr) && !strRet.Contains("-") ? decimal.Parse(strRet, cultureInfoPtBr) : decimal.Parse(strRet.Replace(".", ","), cultureInfoPtBr);
            }
            catch (Exception)
            {
                // Zero is also a valid parse result, so callers cannot tell the text "0" from
                // unreadable input.
                return 0;
            }
        }

        /// <summary>
        /// Converte string em Long, caso não consiga converte, retorna 0
        /// </summary>
        public static long LongTryParse(string strRet)
        {
            try
            {
                // Uses the current culture and integer-only rules. "12.5", null, empty text and
                // values beyond the long range all end in the catch and give 0, the same result as
                // a real "0".
                return long.Parse(strRet);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converte string em DateTime, caso não consiga converte, retorna DateTime.MinValue
        /// </summary>
        public static DateTime DateTimeTryParse(string strRet)
        {
            try
            {
                // Uses the current culture, so the order of day and month in numeric dates follows
                // the machine's settings. Failure returns DateTime.MinValue, which callers can
                // test for.
                return DateTime.Parse(strRet);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Formata um texto em padrao de CNPJ
        /// </summary>
        public static string FormataCNPJ(string CNPJ)
        {
            try
            {
                // Convert.ToUInt64 returns 0 for null. Text with punctuation or a minus sign
                // throws and goes to the catch. Both paths end with the all-zero mask.
                ulong integerValue = Convert.ToUInt64(CNPJ);
                // The 14 digit placeholders pad with leading zeros: 1234567000189, which has 13
                // digits, becomes "01.234.567/0001-89".
                return integerValue.ToString(@"00\.000\.000\/0000\-00");
            }
            catch (Exception)
            {
                // Invalid input is not reported. It returns the all-zero mask, the same text an
                // input of 0 produces.
                return "00.000.000/0000-00";
            }
        }

        /// <summary>
        /// Baixa um arquivo através da URL informada
        /// </summary>
        /// <param name="url">URL do arquivo a ser baixado</param>
        /// <param name="path">Caminho em que será salvo o arquivo</param>
        /// <returns>TRUE = Sucesso; FALSE = falha</returns>
        public static bool DownloadFile(string url, string path)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Writes to path, replacing any existing file there. The target folder must
                    // already exist.
                    client.DownloadFile(url, path);
                }
                return true;
            }
            catch (Exception)
            {
                // Unlike the database helpers, failures here are neither logged nor shown. False
                // is the only signal, and the exception's reason is discarded.
                return false;
            }
        }

        #endregion
    }
}
