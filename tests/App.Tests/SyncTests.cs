using System.Linq;
using Xunit;

public class SyncTests : IClassFixture<SyncedApp>
{
    readonly SyncedApp synced;
    public SyncTests(SyncedApp synced) { this.synced = synced; }

    [Fact]
    public void FullSyncFillsTheTablesAndTellsThePage()
    {
        Assert.Contains("fnSincronizacaoRealizada", synced.SyncOutput);
        Assert.EndsWith("=> true", synced.SyncOutput.Trim());
        Assert.Equal(3L, synced.App.Query("SELECT COUNT(*) FROM Cliente")[0]);
        Assert.True((long)synced.App.Query("SELECT COUNT(*) FROM Pedido")[0] >= 6);
    }
}
