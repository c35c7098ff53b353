/*
 * Tests for the jobs that call the replacement server, sharing one SyncedApp fixture that has
 * already made its first sync. Each test either rewinds the local database or saves a new record,
 * then runs the job through App.Call. It checks the job's result line, the rows left in SQLite
 * and, where the server keeps something, the files in the server's state folder. All tests in the
 * class work on the same app folder and server, so any rows or files a test adds stay there for
 * the tests that run after it.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The jobs that talk to the maker's web service (its replacement in stubs/server).</summary>
public class ServerJobsTests : IClassFixture<SyncedApp>
{
    /// <summary>
    /// One SyncedApp per test class: its app folder and server live for the whole class.
    /// </summary>
    readonly SyncedApp synced;
    public ServerJobsTests(SyncedApp synced) { this.synced = synced; }

    /// <summary>
    /// A CNPJ the server knows gets true plus the e-mail text; an unknown one gets false plus the
    /// server's notice, both passed to fnEmailEnviado.
    /// </summary>
    [Theory]
    [InlineData("12345678000190", "true, \"<i>Token enviado com sucesso para o e-mail: <b>'compras@farmaciademo.example'</b>.</i>\"")]
    [InlineData("55555555000155", "false, \"<i><b>Atenção: </b>CNPJ não cadastrado.</i>\"")]
    public void TokenEmailIsAskedWithTheCompanyCodeFromTheServer(string cnpj, string page)
    {
        // The login page asks for the company code first; the e-mail request carries it.
        var output = synced.App.Call("getEmpCod", "--then", "enviaEmailToken", cnpj);
        // The result line of getEmpCod carries the company code the server answered.
        Assert.Contains("=> 7", output);
        Assert.Contains("fnEmailEnviado(" + page + ")", output);
    }

    [Fact]
    public void PendingOrdersSyncBringsBackTheServersOrdersItemsAndInvoices()
    {
        // The order, its items and the invoices are made stale by hand, so the job has something
        // to bring back.
        var app = synced.App;
        // The local copy fell behind the server: another status, items and the invoice missing.
        var pedCod = app.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV = 5006")[0];
        app.Query("UPDATE Pedido SET PedStatusCod = 0 WHERE PedCodPDV = 5006");
        app.Query("DELETE FROM Pedido_Produto WHERE PedCod = (SELECT PedCod FROM Pedido WHERE PedCodPDV = 5001)");
        app.Query("DELETE FROM NotaFiscal");

        Assert.EndsWith("=> true", app.Call("realizaSincronizacaoPedidosPendentes").Trim());
        // UNION ALL yields the PedCod first and then the status: the order keeps its local code,
        // so it is updated in place, and its status becomes 1 again.
        Assert.Equal(new object[] { pedCod, 1L }, app.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV = 5006 UNION ALL SELECT PedStatusCod FROM Pedido WHERE PedCodPDV = 5006"));
        Assert.Equal(2L, app.Query("SELECT COUNT(*) FROM Pedido_Produto WHERE PedCod = (SELECT PedCod FROM Pedido WHERE PedCodPDV = 5001)")[0]);
        // Only order 5001's invoice comes back after all NotaFiscal rows were deleted.
        Assert.Equal(new object[] { 5001L }, app.Query("SELECT PedCodPDV FROM NotaFiscal"));
        Assert.Contains("Retorno do pedido <b>5006</b> atualizado.", app.Query("SELECT Descricao FROM Notificacao"));
    }

    [Fact]
    public void SentOrderGetsTheServersCodeAndStaysAfterTheNextSync()
    {
        var app = synced.App;
        // PedCod 0 makes a new order. Its one item is priced at 8.5 less 5%, which is 0.425
        // rounded to 0.43, giving 8.07; 10 units at 8.07 make 80.7.
        Func<object, string> pedido = pedCod => "{\"PedCod\":" + pedCod + ",\"Data\":\"" + DateTime.Now.ToString("s") + "\",\"CliCod\":1,\"RepEmpCod\":1,\"TPCod\":10,\"CPCod\":1,"
            + "\"MediaDescontos\":5,\"PedValorTotalMercadoria\":80.7,\"PedValorTotalVendaItens\":80.7,\"PedValorTotal\":80.7,\"Itens\":[{\"Produto\":{\"ProdCod\":101,\"Nome\":\"DIPIRONA\",\"Estoque\":500},"
            + "\"TPCod\":10,\"QuantidadePedida\":10,\"ValorUnitarioBruto\":8.5,\"PercentualDesconto\":5,\"ValorDesconto\":0.43,\"ValorUnitario\":8.07,\"ValorUnitarioTotal\":8.07,\"ValorTotalMercadoria\":80.7,\"ValorTotalVenda\":80.7}]}";
        Assert.EndsWith("=> true", app.Call("salvaPedido", pedido(0)).Trim());
        // PedCodPDV 0 marks an order not yet sent, and MAX picks the one just saved as the highest
        // local code.
        var saved = app.Query("SELECT MAX(PedCod) FROM Pedido WHERE PedCodPDV = 0")[0];

        var output = app.Call("enviaPedido", pedido(saved));
        Assert.EndsWith("=> true", output.Trim());
        // Server code, status and item count are joined into one string, so a single comparison
        // checks all three.
        const string sent = "SELECT PedCodPDV || ' ' || PedStatusCod || ' ' || (SELECT COUNT(*) FROM Pedido_Produto PP WHERE PP.PedCod = P.PedCod) FROM Pedido P WHERE PedCod = ?";
        Assert.Equal(new object[] { "5007 1 1" }, app.Query(sent, saved));
        // The server writes each order it receives to pedidos/<code>.txt.
        Assert.Contains("5007", synced.Server.State("pedidos/5007.txt"));

        // A full sync afterwards must leave the sent order with the same code, status and single
        // item.
        Assert.EndsWith("=> true", app.Call("realizaSincronizacao", "DEMO-TOKEN").Trim());
        Assert.Equal(new object[] { "5007 1 1" }, app.Query(sent, saved));
    }

    [Fact]
    public void ReturnIsSentAndItsInvoiceUploaded()
    {
        var app = synced.App;
        var pedCod = app.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV = 5003")[0];
        // Two units at 16.1 make the 32.2 total; DevPedCod 0 means a new return.
        Func<object, string> devolucao = devPedCod => "{\"DevPedCod\":" + devPedCod + ",\"Pedido\":{\"PedCod\":" + pedCod + ",\"PedCodPDV\":5003},\"Data\":\"" + DateTime.Now.ToString("s")
            + "\",\"MotivoDevolucao\":{\"MDevCod\":1},\"Valor\":32.2,\"Itens\":[{\"Produto\":{\"ProdCod\":105},\"ValorUn\":16.1,\"Quantidade\":2,\"ValorTotal\":32.2}]}";
        Assert.EndsWith("=> true", app.Call("salvaDevolucao", devolucao(0)).Trim());
        var saved = app.Query("SELECT MAX(DevPedCod) FROM DevolucaoPedido WHERE DevPedCodPDV = 0")[0];

        Assert.EndsWith("=> true", app.Call("enviaDevolucao", devolucao(saved)).Trim());
        // Sending gives the return server code 802 and status 1.
        Assert.Equal(new object[] { "802 1" }, app.Query("SELECT DevPedCodPDV || ' ' || Status FROM DevolucaoPedido WHERE DevPedCod = ?", saved));

        // The invoice is picked from data/devolucao in the app folder.
        File.WriteAllText(Path.Combine(app.Dir, "data", "devolucao", "nf-802.xml"), "<nfe>802</nfe>");
        // The job takes the file name and the return's server code.
        Assert.EndsWith("=> true", app.Call("enviaNotaFiscalDevolucao", "nf-802.xml", 802).Trim());
        Assert.Equal(new object[] { 3L }, app.Query("SELECT Status FROM DevolucaoPedido WHERE DevPedCodPDV = 802"));
        Assert.Equal("<nfe>802</nfe>", synced.Server.State("devolucoes/802_nf_nf-802.xml"));
    }
}
