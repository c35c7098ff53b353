/*
 * Drives the EDI screens of the app by running its page methods in a separate process against a
 * database that the shared fixture has already synced, then checks both the printed page calls and
 * the rows the app writes. Edi resets the single EDI configuration row and creates per-test send
 * and return folders. Order files for each layout are written into those folders before
 * importaPedidos runs, and geraRetornos later writes its answers into the return folder. Fx builds
 * the fixed-width sample records. Because every test in the class shares one app folder and one
 * database, any test that needs a known EDI row calls Edi first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// A10-A13: the EDI setup, import, return and history screens, through winFrmObject on a synced app.
public class EdiScreensTests : IClassFixture<SyncedApp>
{
    // Sample client 1, product 101 (table 10, 5% off) and a distributor CNPJ the files carry.
    const string C = "12345678000190", E = "7890000000101", E14 = "0" + E, D = "44555666000172";
    /// <summary>
    /// Only lines that contain '=' and do not start with '#' are kept, and each is split at its
    /// first '=' so a value can itself contain '='. A repeated key makes ToDictionary throw, and a
    /// missing file makes the type initializer fail, which stops every test in the class.
    /// </summary>
    static readonly Dictionary<string, string> Conf = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers.conf"))
        .Where(l => l.Contains("=") && !l.StartsWith("#")).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);

    /// <summary>
    /// This is the fixture's folder, so it is shared by all tests in the class: rows and files left
    /// by one test are still there for the next.
    /// </summary>
    readonly AppFolder app;
    /// <summary>
    /// The synced folder comes from the class fixture rather than being built per test, so the sync
    /// is not repeated for every test.
    /// </summary>
    public EdiScreensTests(SyncedApp synced) { app = synced.App; }

    // The one EDI row, as the setup screen saves it (the A10 test saves it through salvaEDI):
    // reading from a folder, client 1, distributor 1, table 10; the orders' files go in "envio".
    (string envio, string retorno) Edi(long layout, long cpCod, string name)
    {
        // CreateDirectory also returns an existing folder, so a rerun with the same name reuses
        // it; FullName stores an absolute path in the row.
        string envio = Directory.CreateDirectory(Path.Combine(app.Dir, name, "envio")).FullName;
        string retorno = Directory.CreateDirectory(Path.Combine(app.Dir, name, "retorno")).FullName;
        // Clearing the table first ensures that the row inserted next, EDICod 1, is the only
        // configuration the import sees, whatever an earlier test saved.
        app.Query("DELETE FROM EDI");
        // The four ? placeholders are bound in order to layout, cpCod, envio and retorno, and
        // every FTP column is left empty or zero.
        app.Query("INSERT INTO EDI (EDICod, EDILayoutCod, CliCod, TPCod, RepEmpCod, CPCod, TipoTransmissao, PastaEnvio, PastaRetorno, FTPCaminho, FTPPorta, FTPLogin, FTPSenha, " +
            "FTPPastaEnvio, FTPPastaRetorno, DicionarioPeriodo, EstoquePeriodo, TipoLeituraArquivo) VALUES (1, ?, 1, 10, 1, ?, 1, ?, ?, '', 0, '', '', '', '', 0, 0, 0)", layout, cpCod, envio, retorno);
        return (envio, retorno);
    }

    /// <summary>
    /// This escapes text the way it appears when JSON is sent to the page as the contents of a JSON
    /// string. For example, "Nome":"X" becomes \"Nome\":\"X\" in the output.
    /// </summary>
    string Json(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");

    [Fact]
    public void A10_SetupPageSavesTheEdiAndListsTermsOfATable()
    {
        var page = app.Call("carregaPaginaPedidoImportar");
        Assert.Contains("fnCarregaEDI(", page);
        // Each of the ten layouts offered must appear by name in the layout list passed to
        // fnCarregaEDI.
        foreach (var layout in new[] { "Nortadex v1.0", "ASASYS", "PDVLink", "Pharmalink v2.5", "Pharmalink v2.0", "Infarma (ProcFit) v1.05", "Softpharma v1.0", "Consys v1.0 - Padrão 8", "Pharmalink v2.1", "RCA v1.0" })
            Assert.Contains(Json("\"Nome\":\"" + layout + "\""), page);
        Assert.Contains("fnCarregaClientes(", page);
        // The client's CNPJ is shown with its mask; it is the constant C formatted as
        // 12.345.678/0001-90.
        Assert.Contains("12.345.678/0001-90", page);
        Assert.Matches("fnCarregaRepresentadas\\(.*CD Campinas", page);

        var edi = "{\"EDILayoutCod\":15,\"CliCod\":1,\"RepEmpCod\":2,\"TPCod\":10,\"CPCod\":3,\"TipoTransmissao\":2,\"PastaEnvio\":\"/in\",\"PastaRetorno\":\"/out\"," +
            "\"FTPCaminho\":\"ftp.example\",\"FTPPorta\":21,\"FTPLogin\":\"u\",\"FTPSenha\":\"s\",\"FTPPastaEnvio\":\"pedidos\",\"FTPPastaRetorno\":\"retornos\",\"DicionarioPeriodo\":1,\"EstoquePeriodo\":2,\"TipoLeituraArquivo\":1}";
        // A call prints its return value last, as "=> value", so the trimmed output ends with the
        // method's true.
        Assert.EndsWith("=> true", app.Call("salvaEDI", edi).Trim());
        // The concatenated columns follow the order of the JSON fields, and Single requires
        // exactly one EDI row after the save.
        Assert.Equal("1|15|1|2|10|3|2|/in|/out|ftp.example|21|u|s|pedidos|retornos|1|2|1", Assert.Single(app.Query(
            "SELECT EDICod||'|'||EDILayoutCod||'|'||CliCod||'|'||RepEmpCod||'|'||TPCod||'|'||CPCod||'|'||TipoTransmissao||'|'||PastaEnvio||'|'||PastaRetorno||'|'||FTPCaminho||'|'||FTPPorta||'|'||" +
            "FTPLogin||'|'||FTPSenha||'|'||FTPPastaEnvio||'|'||FTPPastaRetorno||'|'||DicionarioPeriodo||'|'||EstoquePeriodo||'|'||TipoLeituraArquivo FROM EDI")));

        // Terms of table 10 for client 1: the 120-day term is over the client's 90-day limit.
        var prazos = Regex.Match(app.Call("alteraTabelaPrecoImportar", 10, 1), @"fnCarregaPrazos\((.*)\)").Groups[1].Value;
        // Only the terms the client may use are passed to fnCarregaPrazos.
        Assert.Contains("28 dias", prazos);
        Assert.DoesNotContain("120 dias", prazos);
    }

    [Theory]
    [InlineData("envio", "")]
    [InlineData("nao-existe", "Pasta de Envio não existente no FTP")]
    public void A10_TestsTheFtpConnectionAndItsFolders(string envio, string message)
    {
        // The doubled braces in the interpolated string produce literal JSON braces; the host,
        // port, login and password all come from servers.conf.
        var edi = $"{{\"FTPCaminho\":\"{Conf["EDI_HOST"]}\",\"FTPPorta\":{Conf["EDI_FTP_PORT"]},\"FTPLogin\":\"{Conf["EDI_USER"]}\",\"FTPSenha\":\"{Conf["EDI_PASSWORD"]}\",\"FTPPastaEnvio\":\"{envio}\",\"FTPPastaRetorno\":\"retorno\"}}";
        // FluentFTP 33 under Mono now and then kills the process at random (its reads close an
        // AsyncWaitHandle that Mono still signals: FluentFTP issues #634/#648), so a run that
        // printed nothing is made again.
        string output = "";
        // The loop makes at most three attempts and stops at the first run that printed anything.
        for (int i = 0; i < 3 && output == ""; i++)
            output = app.Call("testaConexaoFTP", edi).Trim();
        // Only the last line carries the result: an empty message means the connection and both
        // folders were found.
        Assert.Equal("=> \"" + message + "\"", output.Split('\n').Last());
    }

    // One order of 5 units of product 101 for client 1 per layout the app offers, in the file
    // format EDICore reads (the EDICore tests' samples). Layout 13 names products by an internal
    // code the sample products do not have, so its item is not registered.
    public static IEnumerable<object[]> Layouts => new[]
    {
        new object[] { 8, "P8.TXT", "808", new[] { $"1|808|0|{C}|1013|0|77|0|{E}|5|0|{D}" } },
        new object[] { 13, "P13.TXT", "0000013", new[] { "1000001", "20000013", "7000000131300005" } },
        new object[] { 15, "OLPED15.TXT", "1515", new[] { "00;" + D, $"01;{C};1515;01012024;30;CLI15", $"02;;;;{E};5;0" } },
        new object[] { 16, "P16.TXT", "0001616", new[] { "1" + C, Fx(24, 0, "2", 2, "0001616", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") } },
        new object[] { 23, "P23.TXT", "0002323", new[] { "1" + C, Fx(24, 0, "2", 2, "0002323", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") } },
        new object[] { 26, "P26.PED", "000002626", new[] { Fx(40, 0, "01", 2, "1.05", 8, C, 31, "000002626"), Fx(23, 0, "032", 3, E, 16, "0000005") } },
        new object[] { 35, "P35ORD.PED", "000000003535", new[] { Fx(33, 0, "1001013", 7, C, 21, "000000003535"), "2" + E14 + "00005" } },
        new object[] { 39, "P39.PED", "0000003939", new[] { "1", "20000003939", "3" + C, "7" + E + "00005" } },
        new object[] { 58, "P58.TXT", "0005858", new[] { "1" + C, Fx(24, 0, "2", 2, "0005858", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") } },
        new object[] { 69, "P69.TXT", "000000006969", new[] { "1000001000000006969", "2" + E14 + "00005" } },
    };

    /// <summary>
    /// Each layout gets its own folder name, "a11-" plus the layout code, so a file written for one
    /// case is never in the envio folder of another.
    /// </summary>
    [Theory]
    [MemberData(nameof(Layouts))]
    public void A11_ImportsAnOrderFileOfEachLayoutFromTheFolder(int layout, string file, string pedCodEDI, string[] lines)
    {
        File.WriteAllLines(Path.Combine(Edi(layout, 1, "a11-" + layout).envio, file), lines);

        // importaPedidos reads the envio folder named in the single EDI row, so only this case's
        // file is imported.
        var output = app.Call("importaPedidos");

        Assert.Contains("fnSwalMsgHtmlEDI(\"Importação finalizada\", \"1 pedido(s) importado(s) com sucesso.\", \"success\"", output);
        // The file must be recorded exactly once, under EDI 1, with TipoArqCod 1 and Status 1.
        var arq = Assert.Single(app.Query("SELECT EDIArqCod FROM EDIArquivo WHERE NomeArquivoOriginal = ? AND EDICod = 1 AND TipoArqCod = 1 AND Status = 1", file));
        var ped = Assert.Single(app.Query("SELECT PedCod FROM EDIArquivo_Pedidos WHERE EDIArqCod = ?", arq));
        // TRIM compares the order code without any padding it was stored with.
        Assert.Equal("1|" + pedCodEDI, Assert.Single(app.Query("SELECT CliCod||'|'||TRIM(PedCodEDI) FROM Pedido WHERE PedCod = ?", ped)));
        var itens = app.Query("SELECT ProdCod||'|'||QuantidadePedida||'|'||ValorUnitarioBruto||'|'||ValorDesconto||'|'||ValorUnitario FROM Pedido_Produto WHERE PedCod = ?", ped);
        // In layout 13 the item's code is unknown, so the order is kept with no items and the item
        // is recorded as an inconsistency.
        if (layout == 13)
        {
            Assert.Empty(itens);
            // Expected row: type 2, the internal product code, and the 5 units ordered.
            Assert.Equal("2|0000001313|5", Assert.Single(app.Query("SELECT TipoInconsistencia||'|'||ConteudoRetorno||'|'||Quantidade FROM EDIArquivo_RetornoInconsistencias WHERE EDIArqCod = ? AND PedCod = ?", arq, ped)));
            Assert.Equal("2|Nenhum item adicionado ao pedido.", Assert.Single(app.Query("SELECT PedStatusCod||'|'||Observacoes FROM Pedido WHERE PedCod = ?", ped)));
            return;
        }
        // The columns are split in the order selected: product, quantity, list price, unit
        // discount and final price.
        var item = ((string)Assert.Single(itens)).Split('|');
        Assert.Equal(new[] { "101", "5" }, item.Take(2));
        // The unit discount is stored as the dashboard sums it: list price minus final price.
        var v = item.Skip(2).Select(s => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        Assert.True(v[1] > 0, "ValorDesconto " + v[1]);
        // This must hold exactly: a list price of 8.50 with a final price of 8.075 requires a
        // stored discount of 0.425.
        Assert.Equal(v[0] - v[1], v[2]);
    }

    [Fact]
    public void A11_ImportsASpreadsheetAndReportsAnUnknownClient()
    {
        // Cells are separated by "#S!P#" and rows by "#S!L#". There are three rows: client C with
        // 3 and then 2 of product 102, and an unregistered CNPJ with 4 of product 101.
        var output = app.Call("importaPedidosArquivo", $"{C}#S!P#7890000000102#S!P#3#S!L#{C}#S!P#7890000000102#S!P#2#S!L#99999999000199#S!P#{E}#S!P#4");

        // The unknown CNPJ is reported with its mask and counted as one failed order.
        Assert.Contains("fnNotifyMsg(\"Importação de Pedidos\", \"CNPJ <b>99.999.999/0001-99</b> inválido e/ou não disponível.\", \"error\"", output);
        Assert.Contains("fnSwalMsgHtmlEDI(\"Importação finalizada\", \"1 pedido(s) importado(s) com sucesso.<br/>Erro na importação de 1 pedido(s).\", \"warning\"", output);
        var arq = Assert.Single(app.Query("SELECT EDIArqCod FROM EDIArquivo WHERE NomeArquivoOriginal = 'IMPPED.xlsx' AND EDICod = 0"));
        var ped = Assert.Single(app.Query("SELECT PedCod FROM EDIArquivo_Pedidos WHERE EDIArqCod = ?", arq));
        // Both rows for client C and product 102 end up as one item of 5 units (3 + 2), on table
        // 10, with no EDI order code.
        Assert.Equal("1|0|10|102|5", Assert.Single(app.Query("SELECT P.CliCod||'|'||P.PedCodEDI||'|'||P.TPCod||'|'||I.ProdCod||'|'||I.QuantidadePedida FROM Pedido P JOIN Pedido_Produto I ON I.PedCod = P.PedCod WHERE P.PedCod = ?", ped)));
    }

    [Fact]
    public void A12_WritesTheReturnOfARejectedOrderAndUpdatesTheHistory()
    {
        // The 1000.00 minimum of term 4 rejects the order at import (status 2), so it can be returned.
        var (envio, retorno) = Edi(15, 4, "a12");
        // The OLPED file holds a header with the distributor, an order line with order code 1212
        // and one item line of 5 units.
        File.WriteAllLines(Path.Combine(envio, "OLPED12.TXT"), new[] { "00;" + D, $"01;{C};1212;01012024;30;CLI12", $"02;;;;{E};5;0" });
        app.Call("importaPedidos");
        var arq = Assert.Single(app.Query("SELECT EDIArqCod FROM EDIArquivo WHERE NomeArquivoOriginal = 'OLPED12.TXT'"));

        // geraRetornos writes the answers for the imported files into the retorno folder of the
        // EDI row.
        app.Call("geraRetornos");

        // Only the start and the end of the return file's name are fixed, so the name is found
        // with a wildcard.
        var nome = Path.GetFileName(Assert.Single(Directory.GetFiles(retorno, "OLRETPED*1212.txt")));
        // Removing "\r" lets the (?m) anchors match whether the file ends its lines in CRLF or LF.
        var texto = File.ReadAllText(Path.Combine(retorno, nome)).Replace("\r", "");
        // Line 03 reports the order as refused (3), as its status 2 in the app says; item 04 as not billed, reason 9
        // as the network's code 03.
        Assert.Matches($@"(?m)^03;{C};1212;0;\d{{8}};\d{{6}};[\d.]+;3;;$", texto);
        Assert.Matches($@"(?m)^04;{C};1212;1;{E};0;3;03;$", texto);
        // After the return is written, the imported file's Status goes from 1 to 2.
        Assert.Equal("2", app.Query("SELECT Status FROM EDIArquivo WHERE EDIArqCod = ?", arq)[0].ToString());
        // The return file is recorded as a new EDIArquivo row (TipoArqCod 2) whose EDIArqCodOrigem
        // points back to the imported file.
        Assert.Equal($"2|{nome}", Assert.Single(app.Query("SELECT TipoArqCod||'|'||NomeArquivoOriginal FROM EDIArquivo WHERE EDIArqCodOrigem = ?", arq)));
        Assert.Contains("Disponibilização do retorno.", app.Query("SELECT Evento FROM EDIArquivo_Eventos WHERE EDIArqCod = ?", arq));
    }

    [Fact]
    public void A13_HistoryListsFiltersShowsAndSavesAFileImportedTwice()
    {
        // Layout 8 reads one pipe-separated line per item, here 2 units under order code 1313.
        var envio = Edi(8, 1, "a13").envio;
        string linha = $"1|1313|0|{C}|1013|0|77|0|{E}|2|0|{D}";
        File.WriteAllLines(Path.Combine(envio, "H13.TXT"), new[] { linha });
        app.Call("importaPedidos");
        File.WriteAllLines(Path.Combine(envio, "H13.TXT"), new[] { linha });
        // A file already processed asks first; the default answer (Yes) imports it again.
        var again = app.Call("importaPedidos");
        // The printed MessageBox text shows the date and time of the first processing, so those
        // parts are matched by pattern.
        Assert.Matches(@"MessageBox: Atenção: o seguinte arquivo já foi processado:  H13\.TXT - \(\d\d/\d\d/\d{4} \d\d:\d\d\)  Importar novamente\?", again);
        Assert.Contains("fnSwalMsgHtmlEDI(\"Importação finalizada\", \"1 pedido(s) importado(s) com sucesso.\"", again);
        // The second import adds a second file row; ORDER BY EDIArqCod puts the newer one last.
        var arqs = app.Query("SELECT EDIArqCod FROM EDIArquivo WHERE NomeArquivoOriginal = 'H13.TXT' ORDER BY EDIArqCod");
        Assert.Equal(2, arqs.Length);

        Assert.Matches(@"fnCarregaTipoArquivo\(.*Pedido.*Retorno de Pedido", app.Call("carregaPaginaHistorico"));

        var hoje = DateTime.Today;
        // The filters are name, order code and two date bounds; Call prints the dates as
        // yyyy-MM-dd, and the range from yesterday to today includes both imports.
        var lista = app.Call("carregaArquivosHistorico", "H13", 0, "1313", 1, 1, hoje.AddDays(-1), hoje);
        // Both imports are listed, and each file name appears in escaped JSON.
        Assert.Equal(2, Regex.Matches(lista, Regex.Escape(Json("\"NomeArquivoOriginal\":\"H13.TXT\""))).Count);
        Assert.Contains(Json("\"PedCodEDI\":\"1313\""), lista);
        // A range that ends yesterday leaves out both of today's imports, so the list is the empty
        // array.
        Assert.Contains("fnCarregaArquivos(\"[]\")", app.Call("carregaArquivosHistorico", "H13", 0, "1313", 1, 1, hoje.AddDays(-9), hoje.AddDays(-1)));

        // arqs[1] is the second import, because the query sorted by EDIArqCod.
        var arq = app.Call("getEDIArquivo", arqs[1]);
        Assert.Contains("\"NomeArquivoOriginal\":\"H13.TXT\"", arq);
        Assert.Contains("Recepção do arquivo.", arq);
        Assert.Contains("\"PedCodEDI\":\"1313\"", arq);

        var destino = Path.Combine(app.Dir, "salvo.txt");
        // "--save-as" is passed ahead of the method name, and the save dialog the method opens is
        // answered with destino.
        var salvo = app.Call("--save-as", destino, "salvaArquivo", arqs[1]);
        Assert.Contains("FileDialog: " + destino, salvo);
        Assert.Contains("fnSwalMsgHtml(\"Arquivo salvo com sucesso.\"", salvo);
        // The saved file must hold exactly the single line that was imported.
        Assert.Equal(new[] { linha }, File.ReadAllLines(destino));
    }

    // A fixed-width record: text placed at each (position, text) pair, padded with spaces to len.
    static string Fx(int len, params object[] at)
    {
        // The builder's length is the next free column; each pair moves to its position with
        // spaces.
        var sb = new StringBuilder();
        for (int i = 0; i < at.Length; i += 2)
            sb.Append(' ', (int)at[i] - sb.Length).Append((string)at[i + 1]);
        // The last text must end at or before len; PadRight fills the rest with spaces and never
        // cuts a longer record.
        return sb.ToString().PadRight(len);
    }
}
