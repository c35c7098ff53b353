/*
 * Tests the first sync, which the SyncedApp fixture makes with the demo token, and its output to
 * the page. They also cover how a rejected token is reported, the layout call, and whether a
 * second sync keeps the return items consistent.
 */
using System.IO;
using System.Linq;
using Xunit;

public class SyncTests : IClassFixture<SyncedApp>
{
    readonly SyncedApp synced;
    public SyncTests(SyncedApp synced) { this.synced = synced; }

    [Fact]
    public void FullSyncFillsTheTablesDownloadsTheFilesAndTellsThePage()
    {
        var app = synced.App;
        // SyncOutput is the output of the sync run in the fixture's constructor.
        Assert.Contains("fnAtualizaMsgSincronizacao(", synced.SyncOutput);
        Assert.Contains("fnSincronizacaoRealizada", synced.SyncOutput);
        Assert.EndsWith("=> true", synced.SyncOutput.Trim());
        Assert.Equal(3L, app.Query("SELECT COUNT(*) FROM Cliente")[0]);
        Assert.True((long)app.Query("SELECT COUNT(*) FROM Pedido")[0] >= 6);
        // Logo, banner and return template come from the server's Content folders and are flagged.
        foreach (var file in new[] { "logo/logo_demo.png", "banner/banner_demo.png", "devolucao/modelo_devolucao.txt" })
            Assert.True(File.Exists(Path.Combine(app.Dir, "data", file)), file);
        // UNION ALL returns the configuration flag, then the banner flag, then the template flag,
        // each from a single row.
        Assert.Equal(new object[] { 1L, 1L, 1L }, app.Query(@"SELECT DownloadLogotipoRealizado FROM Configuracao
            UNION ALL SELECT DownloadRealizado FROM Banner UNION ALL SELECT DownloadRealizado FROM ArquivoDevolucaoModelo"));
        // The sample data has an overdue title and an expired document.
        var notes = app.Query("SELECT Descricao FROM Notificacao").Cast<string>().ToList();
        Assert.Contains(notes, n => n.Contains("título vencido"));
        Assert.Contains(notes, n => n.Contains("documento vencido"));
    }

    [Theory]
    [InlineData(false, "fnErrorMsgSync")]
    [InlineData(true, "fnErrorMsg")]
    public void UnknownTokenShowsTheServersTextOnThePageOfTheDay(bool syncedToday, string function)
    {
        // false makes a folder that has never synced, and true reuses the fixture's folder, which
        // synced today. A using block on null skips Dispose.
        using (var fresh = syncedToday ? null : new AppFolder(synced.Server.Url))
        {
            var output = (fresh ?? synced.App).Call("realizaSincronizacao", "NO-SUCH-TOKEN");
            // The same server text goes to fnErrorMsgSync on the never-synced folder and to
            // fnErrorMsg on the one synced today.
            Assert.Contains(function + "(\"Token inválido. Verifique o token informado ou solicite um novo.\")", output);
            Assert.EndsWith("=> false", output.Trim());
        }
    }

    [Fact]
    public void LayoutNamesTheCompanyAndTheClient()
    {
        var output = synced.App.Call("carregaLayout");
        // fnCarregaLayout gets the company name as its first argument and the client's name after
        // it.
        Assert.Contains("fnCarregaLayout(\"Distribuidora Demo\", ", output);
        Assert.Contains(", \"Farmácia Demo Centro LTDA\", ", output);
    }

    [Fact]
    public void NextSyncReplacesTheReturnItemsInsteadOfLeavingTheOldOnes()
    {
        var app = synced.App;
        // The item count taken before the second sync must equal the count after it, so the old
        // items are replaced rather than added to.
        var items = app.Query("SELECT COUNT(*) FROM DevolucaoPedido_Produto")[0];
        Assert.EndsWith("=> true", app.Call("realizaSincronizacao", "DEMO-TOKEN").Trim());
        Assert.Equal(items, app.Query("SELECT COUNT(*) FROM DevolucaoPedido_Produto")[0]);
        // No item row may point at a DevPedCod that no longer exists in DevolucaoPedido.
        Assert.Equal(0L, app.Query("SELECT COUNT(*) FROM DevolucaoPedido_Produto WHERE DevPedCod NOT IN (SELECT DevPedCod FROM DevolucaoPedido)")[0]);
    }
}
