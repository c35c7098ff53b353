using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The app's other screens on data from a sync: configuration (A2), returns (A14, A15), reports
/// (A16), notifications (A17), the client panel (A18) and the quotation module (A19).
/// </summary>
public class OtherScreensTests : IClassFixture<SyncedApp>
{
    readonly SyncedApp synced;
    AppFolder App => synced.App;
    public OtherScreensTests(SyncedApp synced) { this.synced = synced; }

    static string Config(string login, string senha) =>
        "{\"Token\":\"DEMO-TOKEN\",\"Login\":\"" + login + "\",\"Senha\":\"" + senha + "\",\"LoginInicial\":\"" + login + "\",\"SenhaInicial\":\"\"}";

    static string Hex(byte[] hash) => string.Concat(hash.Select(b => b.ToString("x2")));

    // The lines of one page function, in call order, with the JSON quotes unescaped.
    static string[] Lines(string output, string fn) =>
        output.Split('\n').Where(l => l.StartsWith(fn + "(")).Select(l => l.Replace("\\\"", "\"")).ToArray();

    static string[] Results(string output) => output.Split('\n').Where(l => l.StartsWith("=> ")).Select(l => l.Trim()).ToArray();

    long PedCod(long pedCodPDV) => (long)App.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV = ?", pedCodPDV)[0];

    string Devolucao(long pedCodPDV, long mDevCod, long prodCod, string valor) =>
        "{\"Pedido\":{\"PedCod\":" + PedCod(pedCodPDV) + ",\"PedCodPDV\":" + pedCodPDV + "},\"MotivoDevolucao\":{\"MDevCod\":" + mDevCod + "},\"Valor\":" + valor +
        ",\"Itens\":[{\"Produto\":{\"ProdCod\":" + prodCod + "},\"ValorUn\":" + valor + ",\"Quantidade\":1,\"ValorTotal\":" + valor + "}]}";

    // A2: the page gets the synced configuration; the password is stored hashed (MD5 of its MD5)
    // and kept when the page sends "#VAZIO#".
    [Fact]
    public void ConfigurationLoadsAndSavesKeepingThePasswordOnVazio()
    {
        var output = App.Call("carregaPaginaConfiguracao", "--then", "salvaConfiguracao", Config("maria", "s3nha"), "--then", "salvaConfiguracao", Config("joao", "#VAZIO#"));

        Assert.Contains("\"CliRazaoSocial\":\"Farmácia Demo Centro LTDA\",\"Token\":\"DEMO-TOKEN\"", Lines(output, "fnCarregaConfiguracao").Single());
        Assert.Equal(new[] { "=> true", "=> true" }, Results(output));
        var md5 = MD5.Create();
        Assert.Equal(Hex(md5.ComputeHash(Encoding.ASCII.GetBytes(Hex(md5.ComputeHash(Encoding.ASCII.GetBytes("s3nha")))))), App.Query("SELECT Senha FROM Configuracao").Single());
        Assert.Equal("joao", App.Query("SELECT Login FROM Configuracao").Single());
    }

    // A17: the sync raised notifications (an overdue title, an expired document); they are listed
    // only while someone is logged in; a saved one gets the info style by default.
    [Fact]
    public void NotificationsFromTheSyncAreListedOnceLoggedInAndSaved()
    {
        var output = App.Call("salvaConfiguracao", Config("", "#VAZIO#"), "--then", "getNotificacoes", 10,
            "--then", "salvaConfiguracao", Config("maria", "#VAZIO#"), "--then", "salvaNotificacao", "{\"Descricao\":\"Pedido #5006 faturado\",\"URL\":\"pedido_consulta.html\"}",
            "--then", "getNotificacoes", 10, "--then", "salvaNotificacao", "{\"Descricao\":\"Sem link\"}");

        var results = Results(output);
        Assert.Equal("=> []", results[1]);
        Assert.Equal("=> true", results[3]);
        Assert.Equal("=> true", results[5]);
        Assert.Contains("título vencido pendente", results[4]);
        Assert.Contains("documento vencido pendente", results[4]);
        Assert.Contains("\"Descricao\":\"Pedido #5006 faturado\",\"URL\":\"pedido_consulta.html\",\"ClassName\":\"info\",\"Icon\":\"fa fa-info\"", results[4]);
    }

    // A14: a new return opens blank dated now; a synced one (server 801) opens with its order, reason
    // and items; both with the downloaded return templates.
    [Fact]
    public void NewReturnPageOpensBlankOrTheSavedReturn()
    {
        var devPedCod = App.Query("SELECT DevPedCod FROM DevolucaoPedido WHERE DevPedCodPDV = 801").Single();
        var pages = Lines(App.Call("carregaPaginaDevolucaoNovo", 0, "--then", "carregaPaginaDevolucaoNovo", devPedCod), "fnCarregaPagina");

        Assert.Equal(2, pages.Length);
        Assert.Contains("{\"DevPedCod\":0,", pages[0]);
        Assert.Contains("\"Data\":\"" + DateTime.Now.ToString("yyyy-MM-dd"), pages[0]);
        Assert.Matches("\"DevPedCodPDV\":801,\"Pedido\":\\{\"PedCod\":\\d+,\"PedCodPDV\":5001.*\"MDevCod\":1,\"Nome\":\"Produto avariado\".*\"ProdCod\":101", pages[1]);
        Assert.All(pages, p => Assert.EndsWith(", \"[{\"Titulo\":\"Modelo de declaração de devolução\",\"Arquivo\":\"modelo_devolucao.txt\",\"Tipo\":1}]\")", p.TrimEnd()));
    }

    // A14: reason 3 (30 days) is offered for the order of two days ago, not for the one of five
    // months ago; reasons without a limit always are.
    [Fact]
    public void ReturnReasonsFollowTheirDayLimit()
    {
        var results = Results(App.Call("getMotivosDevolucao", PedCod(5001), 0, "--then", "getMotivosDevolucao", PedCod(5006), 0));

        Assert.Equal("=> [{\"MDevCod\":1,\"Nome\":\"Produto Avariado\",\"DiasSolicitacao\":0},{\"MDevCod\":2,\"Nome\":\"Produto Vencido\",\"DiasSolicitacao\":0}]", results[0]);
        Assert.StartsWith("=> [{\"MDevCod\":3,\"Nome\":\"Pedido Em Duplicidade\",\"DiasSolicitacao\":30},{\"MDevCod\":1,", results[1]);
    }

    // A14: a valid return is accepted and saved (open, status 0, reopened by its new code); the
    // same product of that order is then refused, as is a product already in the synced return 801.
    [Fact]
    public void ReturnIsValidatedSavedAndAProductCannotBeReturnedTwice()
    {
        var nova = Devolucao(5003, 1, 105, "16.10");
        var next = (long)App.Query("SELECT MAX(DevPedCod) + 1 FROM DevolucaoPedido").Single();
        var output = App.Call("validaDevolucao", nova, "--then", "salvaDevolucao", nova, "--then", "validaDevolucao", nova,
            "--then", "validaDevolucao", Devolucao(5001, 1, 101, "8.07"), "--then", "carregaPaginaDevolucaoNovo", next);

        Assert.Equal(new[] { "=> \"\"", "=> true",
            "=> \"Produto 'OMEPRAZOL 20MG 28 CAPS' do pedido #5003 já inserido em outra solicitação de devolução.\"",
            "=> \"Produto 'DIPIRONA SODICA 500MG 10 CPR' do pedido #5001 já inserido na solicitação de devolução #801.\"" }, Results(output));
        Assert.Matches("^fnCarregaPagina\\(\"\\{\"DevPedCod\":" + next + ",\"DevPedCodPDV\":0,\"Pedido\":\\{\"PedCod\":\\d+,\"PedCodPDV\":5003,.*\"MDevCod\":1,.*\"Valor\":16.1,\"Status\":0,.*\"ProdCod\":105,\"Nome\":\"OMEPRAZOL",
            Lines(output, "fnCarregaPagina").Single());
    }

    // A15: the consult page lists clients; returns are filtered by return code, order and client,
    // and by date.
    [Fact]
    public void ReturnConsultListsClientsAndFiltersReturns()
    {
        string far = DateTime.Today.AddDays(-400).ToString("yyyy-MM-dd"), month = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd"), end = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        var output = App.Call("carregaPaginaDevolucaoConsulta", "--then", "carregaDevolucoes", 801, 0, 0, far, end, "--then", "carregaDevolucoes", 0, 5001, 1, far, end,
            "--then", "carregaDevolucoes", 0, 0, 2, far, end, "--then", "carregaDevolucoes", 0, 0, 0, month, end);

        Assert.Contains("fnCustomPageConfig()", output);
        Assert.Contains("Farmácia Modelo do Sul EIRELI", Lines(output, "fnCarregaClientes").Single());
        var lists = Lines(output, "fnCarregaDevolucoes");
        Assert.Matches("^fnCarregaDevolucoes\\(\"\\[\\{\"DevPedCod\":\\d+,\"DevPedCodPDV\":801,.*\"StatusNome\":\"Concluída\"", lists[0]);
        Assert.Contains("\"DevPedCodPDV\":801,", lists[1]);
        Assert.DoesNotContain("\"DevPedCodPDV\":801,", lists[2]);
        Assert.DoesNotContain("\"DevPedCodPDV\":801,", lists[3]);
    }

    // A15: a saved return is deleted with its items and leaves the list.
    [Fact]
    public void ReturnIsDeletedWithItsItems()
    {
        // The next local code, which the consult page would have listed after the save.
        var next = (long)App.Query("SELECT MAX(DevPedCod) + 1 FROM DevolucaoPedido").Single();
        var output = App.Call("salvaDevolucao", Devolucao(5005, 2, 104, "14.35"), "--then", "deletaDevolucao", next,
            "--then", "carregaDevolucoes", 0, 5005, 0, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));

        Assert.Equal(new[] { "=> true", "=> true" }, Results(output));
        Assert.Equal("fnCarregaDevolucoes(\"[]\")", Lines(output, "fnCarregaDevolucoes").Single().Trim());
        Assert.Equal(0L, App.Query("SELECT COUNT(*) FROM DevolucaoPedido_Produto WHERE DevPedCod = ?", next).Single());
    }

    // A16: each report sends its page function; dates are {d±N} days from today, args split on '|'.
    [Theory]
    [InlineData("carregaPaginaRelatorioPedidos", "", "fnCarregaRepresentadas", "CD Campinas.*CD São Paulo", null)]
    [InlineData("carregaRelatorioPedidos", "0|0|0|{d-400}|{d+1}", "fnCarregaGraficoProdutos", "DIPIRONA.*AMOXICILINA.*OMEPRAZOL.*PARACETAMOL.*LOSARTANA", "fnCarregaRelatorioResumido")]
    [InlineData("carregaRelatorioPedidos", "0|3|0|{d-400}|{d+1}", "fnCarregaEvolucaoMensal", "\"ValorPedido\":55.8,", "\"ValorPedido\":(403.1|273.0),")]
    [InlineData("carregaRelatorioPedidos", "1|2|0|{d-400}|{d+1}", "fnCarregaRelatorioResumido", "\"PedCodPDV\":5006,.*\"PedCodPDV\":5002,", "\"PedCodPDV\":500[1345],")]
    [InlineData("carregaPaginaRelatorioClientes", "", "fnCarregaRelatorio", "Drogaria Exemplo Norte LTDA.*Farmácia Demo Centro LTDA.*Farmácia Modelo do Sul EIRELI", null)]
    [InlineData("carregaRelatorioTitulos", "1|0|{d-10}|{d+15}", "fnCarregaResultadosRelatorio", "Duplicata 123456/2", "123456/1|123460/1|123470/1")]
    [InlineData("carregaRelatorioProdutos", "dip|0|0", "fnCarregaResultadosRelatorio", "DIPIRONA", "PARACETAMOL|AMOXICILINA")]
    [InlineData("carregaRelatorioProdutos", "|2|1", "fnCarregaResultadosRelatorio", "AMOXICILINA", "DIPIRONA|PARACETAMOL|OMEPRAZOL")]
    [InlineData("carregaRelatorioDocumentos", "0|0|1", "fnCarregaResultadosRelatorio", "LS-556677.*\"Vencido\":true", "ALV-2024-001|AFE-123456")]
    [InlineData("carregaRelatorioEntradas", "", "fnCarregaResultadosRelatorio", "DIPIRONA", "VITAMINA C")]
    public void ReportsSendTheirPageFunction(string method, string args, string fn, string present, string absent)
    {
        var values = args.Length == 0 ? new object[0] : args.Split('|')
            .Select(a => (object)Regex.Replace(a, @"\{d([+-]\d+)\}", m => DateTime.Today.AddDays(int.Parse(m.Groups[1].Value)).ToString("yyyy-MM-dd"))).ToArray();
        var output = App.Call(method, values);

        Assert.Matches(present, Lines(output, fn).Single());
        if (absent != null)
            Assert.DoesNotMatch(absent, output.Replace("\\\"", "\""));
    }

    // A18: the sync's client panel (block 0) turns on representative access and fills the panel.
    [Fact]
    public void ClientPanelShowsThePanelClients()
    {
        var panel = Lines(App.Call("carregaPaginaPainelClientes"), "fnCarregaPainel").Single();

        Assert.Contains("\"CliCod\":3,\"RazaoSocial\":\"Farmácia Modelo do Sul EIRELI\",\"NomeFantasia\":\"Farmácia Modelo\",\"CNPJ\":\"11.222.333/0001-81\",\"Endereco\":\"Rua XV de Novembro, 45, Centro, CEP: 80020310, Curitiba, Paraná\"", panel);
        Assert.Contains("\"DisponivelPedidoEletronico\":true,\"Token\":\"DEMO-TOKEN\"", panel);
        Assert.Equal("1|Representante Demo", App.Query("SELECT AcessoRep || '|' || UsuNome FROM Configuracao").Single());
    }

    // A19: the module opens the second browser on urlSistema's Cotacao/Redirect; the loaded page
    // closes the page's loading message, an error status reaches fnSwalError instead.
    [Fact]
    public void QuotationModuleOpensTheServerPageOrReportsItsError()
    {
        var output = App.Call("carregaModulo", "abc");
        Assert.Contains("fnIniciaLoadingCotacao()", output);
        Assert.Contains("fnCloseSwal()", output);
        Assert.DoesNotContain("fnSwalError", output);

        using (var elsewhere = new AppFolder(synced.Server.Url + "nao-existe/"))
        {
            output = elsewhere.Call("carregaModulo", "abc");
            Assert.Contains("fnSwalError(404)", output);
            Assert.DoesNotContain("fnCloseSwal", output);
        }
    }

    // A19: what the quotation browser's popups become: the import model saved where the user picks,
    // an address that is no web page is dropped, a window whose page fails closes with a message.
    [Theory]
    [InlineData("Content/xls/Modelo%20de%20Importa%C3%A7%C3%A3o%20de%20Pedidos.txt", "FileDialog: ")]
    [InlineData("mailto:compras@farmaciademo.example", null)]
    [InlineData("Cotacao/Nao-Existe", "MessageBox: Erro durante ação de consulta externa do módulo de cotação.")]
    public void QuotationPopupsAreHandled(string target, string shown)
    {
        var saved = Path.Combine(App.Dir, "modelo-" + Guid.NewGuid().ToString("N") + ".txt");
        var output = App.Call("--save-as", saved, "--popup", target.StartsWith("mailto:") ? target : synced.Server.Url + target, "carregaModulo", "p");

        Assert.Contains("popup => true", output);
        Assert.DoesNotMatch(shown == null ? "FileDialog|MessageBox" : "error:", output);
        if (shown != null)
            Assert.Contains(shown, output);
        if (target.StartsWith("Content/xls/"))
            Assert.Equal(File.ReadAllText(Path.Combine(App.Dir, "data", "content", "xls", "Modelo de Importação de Pedidos.txt")), File.ReadAllText(saved));
    }

    // A19: the quotation page's text file is written (ISO-8859-1) where the save dialog points.
    [Fact]
    public void GeraArquivoTextoWritesThroughTheSaveDialog()
    {
        var saved = Path.Combine(App.Dir, "cotacao.txt");
        var output = App.Call("--save-as", saved, "geraArquivoTexto", "Cotação nº 12", "cotacao.txt");

        Assert.Contains("FileDialog: " + saved, output);
        Assert.Equal(Encoding.GetEncoding("ISO-8859-1").GetBytes("Cotação nº 12"), File.ReadAllBytes(saved));
    }
}
