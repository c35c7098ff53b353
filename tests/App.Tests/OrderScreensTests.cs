/*
 * Checks the order screens by running page methods of the synced app in a separate process and
 * reading what they print. Page finds the first call of a named page function, turns its arguments
 * into XML through the JSON reader, and parses string arguments that hold JSON a second time.
 * Returned and the "=> " lines give each method's return value the same way. Several tests chain
 * calls with "--then" so that one run produces the output of all of them. Tests that change the
 * shared database either undo the change or touch only data that later tests do not read.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;

// A5-A9: the home dashboard, new order, smart order, kits and order consult screens, through
// winFrmObject on a synced app. Synced orders: PedCodPDV 5001-5006 (local PedCod 5002-5007),
// 5001..5005 in months -5..-1 and 5006 two days ago; the test that saves an order deletes it.
public class OrderScreensTests : IClassFixture<SyncedApp>
{
    /// <summary>
    /// This folder is shared with every other test in the class through the fixture, so the
    /// database changes of one test are seen by the others.
    /// </summary>
    readonly AppFolder app;
    public OrderScreensTests(SyncedApp synced) { app = synced.App; }

    /// <summary>
    /// The JSON reader maps each object or array to an element whose "type" attribute is, for
    /// example, "object", "array" or "string". Keys become element names and array entries become
    /// item elements, so values are read back as element text.
    /// </summary>
    static XElement Json(string json)
    {
        using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            return XElement.Load(reader);
    }

    // The arguments of the page function fn in a call's output; JSON text arguments are parsed.
    static XElement[] Page(string output, string fn)
    {
        // Only the first line calling fn is read; trimming '\r' handles CRLF output.
        var line = output.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(fn + "("));
        Assert.True(line != null, fn + " not called: " + output);
        // Removing "fn(" and the closing ")" and wrapping the rest in brackets turns the argument
        // list into a JSON array. String arguments that begin with { or [ are JSON text and are
        // parsed again; for example, fnCarregaClientes("[{...}]") yields the client array itself.
        return Json("[" + line.Substring(fn.Length + 1, line.Length - fn.Length - 2) + "]").Elements()
            .Select(a => a.Attribute("type").Value == "string" && (a.Value.StartsWith("{") || a.Value.StartsWith("[")) ? Json(a.Value) : a).ToArray();
    }

    /// <summary>
    /// The last "=&gt; " line holds the return value of the last call in the run.
    /// </summary>
    static XElement Returned(string output) => Json(output.Split('\n').Last(l => l.StartsWith("=> ")).Substring(3));

    static decimal D(XElement e) => decimal.Parse(e.Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// This reads the named field of each element in the order the page received them, so callers
    /// also check the order of the list.
    /// </summary>
    static long[] Codes(XElement list, string field) => list.Elements().Select(e => long.Parse(e.Element(field).Value)).ToArray();

    // An order of 10 units of product 101 (8.50 less 5%) for client 1, distributor 1, table 10.
    static string Order(long cpCod) => "{\"CliCod\":1,\"RepEmpCod\":1,\"TPCod\":10,\"CPCod\":" + cpCod + ",\"MediaDescontos\":5,\"PedValorTotalMercadoria\":80.75," +
        "\"PedValorTotalVendaItens\":80.75,\"PedValorTotal\":80.75,\"Itens\":[{\"Produto\":{\"ProdCod\":101,\"Nome\":\"DIPIRONA\",\"Estoque\":500},\"TPCod\":10,\"QuantidadePedida\":10," +
        "\"ValorUnitarioBruto\":8.5,\"PercentualDesconto\":5,\"ValorDesconto\":0.43,\"ValorUnitario\":8.075,\"ValorUnitarioTotal\":8.075,\"ValorTotalMercadoria\":80.75,\"ValorTotalVenda\":80.75}]}";

    [Fact]
    public void A5_HomeShowsTotalsSixMonthsWithServiceLevelBannersAndTheFiveLatestOrders()
    {
        // "--then" makes the second method run in the same process after the first, so both page
        // calls appear in one output.
        var output = app.Call("carregaPaginaHome", "--then", "carregaPedidosHome");
        // A MessageBox line would mean an error was shown to the user.
        Assert.DoesNotContain("MessageBox:", output);
        var home = Page(output, "fnCarregaDados")[0];
        Assert.Equal(1445.2m, D(home.Element("totalPedido")));
        Assert.Equal(1011.2m, D(home.Element("totalFaturado")));
        // Unit discount times quantity over all items.
        Assert.Equal(104.6m, D(home.Element("totalDesconto")));
        var names = new[] { "Jan", "Fev", "Mar", "Abr", "Mai", "Jun", "Jul", "Ago", "Set", "Out", "Nov", "Dez" };
        var suffix = new[] { "", "1", "2", "3", "4", "5" };
        // Month i back goes in strMesM followed by the suffix (none for the current month), as the
        // month's short name, "/" and a two-digit year: a March gives "Mar/" plus the year.
        for (int i = 0; i < 6; i++)
        {
            var month = DateTime.Now.AddMonths(-i);
            Assert.Equal(names[month.Month - 1] + "/" + month.ToString("yy"), home.Element("strMesM" + suffix[i]).Value);
        }
        // Months -5..-2: 273/273, 335.10 of 421.20, 403.10/403.10, nothing invoiced of 55.80.
        Assert.Equal(new[] { 100m, 80m, 100m, 0m }, new[] { 5, 4, 3, 2 }.Select(i => D(home.Element("nivelServicoM" + i))));
        Assert.Equal(421.2m, D(home.Element("totalPedidoM4")));
        Assert.Equal("2", home.Element("QtdBannersExibidos").Value);
        Assert.Equal("banner_demo.png", home.Element("Banners").Elements().Single().Element("Arquivo").Value);

        // Five orders, newest first; 5001, the oldest, is left out.
        Assert.Equal(new[] { 5006L, 5005, 5004, 5003, 5002 }, Codes(Page(output, "fnCarregaPedidos")[0], "PedCodPDV"));
    }

    [Fact]
    public void A6_NewOrderPageListsAndHeaderChanges()
    {
        // The three arguments after "null" are passed as text: zeros and "False", because Call
        // formats each with the invariant culture.
        var output = app.Call("carregaPaginaPedidoNovo", "null", 0, 0, false, false, "--then", "alteraCabecalho", 1, 0, "--then", "alteraCabecalhoTabela", 3, 10);
        Assert.DoesNotContain("MessageBox:", output);
        // The client list comes in this order, so ElementAt(1) below is client 1.
        Assert.Equal(new[] { 2L, 1, 3 }, Codes(Page(output, "fnCarregaClientes")[0], "CliCod"));
        Assert.Equal("12.345.678/0001-90", Page(output, "fnCarregaClientes")[0].Elements().ElementAt(1).Element("CNPJ").Value);
        Assert.Equal(new[] { 2L, 1 }, Codes(Page(output, "fnCarregaRepresentadas")[0], "RepEmpCod"));
        // No sellers are registered; A7 adds one only inside a try block and removes it again.
        Assert.Empty(Page(output, "fnCarregaUsuarios")[0].Elements());
        Assert.Equal(new[] { "Lançamento", "Promoção" }, Page(output, "fnCarregaTags")[0].Elements().Select(e => e.Element("Nome").Value));
        Assert.Equal("0", Page(output, "fnCarregaPedido")[0].Element("PedCod").Value);

        // Client 1: table 10 carries the client's minimum (50.00, above the table's 0); its credit.
        var tabela = Page(output, "fnCarregaTabelasPrecos")[0].Elements().Single();
        // The displayed minimum is the larger of the client's and the table's values, both stored
        // as text with two decimals.
        Assert.Equal(new[] { "10", "50.00" }, new[] { tabela.Element("TPCod").Value, tabela.Element("ValorMinimo").Value });
        // The credit data arrives as four separate arguments, not as one JSON value.
        Assert.Equal(new[] { "50000.00", "42000.00", "0", "0" }, Page(output, "fnCarregaLimiteCredito").Select(a => a.Value));
        // A limit kept in the local form, with a thousands dot and a decimal comma.
        app.Query("UPDATE Cliente SET LimiteCredito = ? WHERE CliCod = ?", "1.234,56", 3);
        Assert.Equal("1234.56", Page(app.Call("alteraCabecalho", 3, 0), "fnCarregaLimiteCredito")[0].Value);
        // The table's distributors for client 3 (no distributor is limited to a state or table).
        Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("fnCarregaRepresentadas(\"[{\\\"RepEmpCod\\\":2,")));
    }

    [Fact]
    public void A6_PriceTableWithProductsPricesTermsStockAndLots()
    {
        // In one run this loads table 10, then distributor 2's stock for the table, then the lots
        // of product 101.
        var output = app.Call("alteraTabelaPreco", 10, 1, 1, "--then", "atualizaEstoqueRepresentada", 10, 2, "--then", "carregaLotes", 101, 1, 3);
        Assert.DoesNotContain("MessageBox:", output);
        var tabela = Page(output, "fnCarregaDadosTabelaSelecionada");
        // The 120-day term is over client 1's 90-day limit.
        Assert.Equal(new[] { 2L, 3, 1 }, Codes(tabela[0], "CPCod"));
        var produtos = tabela[1].Elements().ToList();
        // Sorting the product codes makes the check independent of the list order.
        Assert.Equal(new[] { 101L, 102, 103, 104, 105, 106 }, produtos.Select(p => long.Parse(p.Element("Produto").Element("ProdCod").Value)).OrderBy(c => c));
        var dipirona = produtos.Single(p => p.Element("Produto").Element("ProdCod").Value == "101");
        // 8.50 less 5% gives 8.075.
        Assert.Equal(new[] { 8.5m, 5m, 8.075m }, new[] { "PrecoVenda", "PercentualDesconto", "PrecoVendaFinal" }.Select(f => D(dipirona.Element(f))));

        // Distributor 2's stock of the table's products; product 106 has none and is left out.
        var estoque = Page(output, "fnCarregaEstoque")[0].Elements();
        Assert.Equal(new[] { "101:166", "102:106", "103:50", "104:86", "105:30" }, estoque.Select(e => e.Element("ProdCod").Value + ":" + e.Element("Estoque").Value));

        var lotes = Page(output, "fnCarregaLotes");
        Assert.Equal(new[] { "L2401A", "L2402B" }, lotes[0].Elements().Select(e => e.Element("Lote").Value));
        // The second argument of fnCarregaLots is the 3 passed as the last argument of
        // carregaLotes.
        Assert.Equal("3", lotes[1].Value);
    }

    // WinThor tax data (ERP layout 3) exists for product 101 in state 35 only: client 1 is in
    // 35 (100.00 -> base 130, ICMS 23.40 less 12.00 own = 11.40); client 3 is in 41, no tax.
    [Theory]
    [InlineData(1, "11.40,11.40,2")]
    [InlineData(3, null)]
    public void A6_TaxOfAnItemFollowsTheClientsState(long cliCod, string st)
    {
        // Call prints 100.0 in the invariant culture, so the app receives "100".
        var output = app.Call("calculaImpostoItem", 101, cliCod, 100.0, 2);
        Assert.DoesNotContain("MessageBox:", output);
        if (st == null)
            Assert.DoesNotContain("fnCarregaPercentualST", output);
        else
            Assert.Equal(st, string.Join(",", Page(output, "fnCarregaPercentualST").Select(a => a.Value)));
    }

    // Minimum value: the largest of the term's, the client's and the table's (term 3: 300.00).
    [Theory]
    [InlineData(2, "")]
    [InlineData(3, "Valor total líquido do pedido (R$80,75) não atingiu o mínimo para finalização (R$300,00).")]
    public void A6_ValidaPedidoChecksTheMinimumValue(long cpCod, string message)
    {
        // With term 2 the minimum is met, so the message is empty. With term 3 the 300.00 minimum
        // is more than 80.75, so the order is refused.
        Assert.Equal(message, Returned(app.Call("validaPedido", Order(cpCod))).Value);
    }

    [Fact]
    public void A6_SaveGetAndDeleteAnOrder()
    {
        // A saved order that has not been sent has PedCodPDV 0, which is how it is found next.
        Assert.Equal("true", Returned(app.Call("salvaPedido", Order(2))).Value);
        // Single requires that client 1 have no other unsent order, which is why this test deletes
        // its order at the end.
        var pedCod = (long)app.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV = 0 AND CliCod = 1").Single();
        Assert.Equal(new object[] { "101|10|8.075|80.75" }, app.Query("SELECT ProdCod||'|'||QuantidadePedida||'|'||ValorUnitario||'|'||ValorTotalMercadoria FROM Pedido_Produto WHERE PedCod = ?", pedCod));

        var invoiced = app.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV = 5001").Single();
        var output = app.Call("getPedido", pedCod, "--then", "getPedido", invoiced, "--then", "deletaPedido", pedCod);
        // One "=> " line is printed per chained call, in call order: the new order, the invoiced
        // order, then the delete result.
        var returns = output.Split('\n').Where(l => l.StartsWith("=> ")).Select(l => Json(l.Substring(3))).ToList();
        Assert.Equal(new[] { "0", "Não Enviado", "Farmácia Demo Centro LTDA", "CD São Paulo", "Tabela Padrão", "28 dias", "80.75" },
            new[] { "PedStatusCod", "PedStatusNome", "CliNome", "RepEmpNome", "TPNome", "CPNome", "PedValorTotal" }.Select(f => returns[0].Element(f).Value));
        var item = returns[0].Element("Itens").Elements().Single();
        Assert.Equal(new[] { "DIPIRONA SODICA 500MG 10 CPR", "10", "0.43" }, new[] { item.Element("Produto").Element("Nome").Value, item.Element("QuantidadePedida").Value, item.Element("ValorDesconto").Value });
        // An order with an invoice shows it, and its "Atendido" as "Faturado".
        Assert.Equal("Faturado", returns[1].Element("PedStatusNome").Value);
        Assert.Equal("000123456", returns[1].Element("NotasFiscais").Elements().Single().Element("Numero").Value);

        Assert.Equal("true", returns[2].Value);
        // UNION ALL returns one count per table; both must be 0 after the delete.
        Assert.Equal(new object[] { 0L, 0L }, app.Query("SELECT COUNT(*) FROM Pedido WHERE PedCod = ? UNION ALL SELECT COUNT(*) FROM Pedido_Produto WHERE PedCod = ?", pedCod, pedCod));
    }

    [Fact]
    public void A7_SmartOrderPricesAndSplitsByTableAndDistributorStock()
    {
        // The order gives only items and a table, and leaves the distributor open; 10 of product
        // 101 and 40 of product 105 total 724.75.
        var order = "{\"CliCod\":1,\"Itens\":[{\"Produto\":{\"ProdCod\":101,\"Nome\":\"DIPIRONA\",\"Estoque\":500},\"TPCod\":10,\"QuantidadePedida\":10,\"ValorTotalMercadoria\":80.75,\"ValorTotalVenda\":80.75}," +
            "{\"Produto\":{\"ProdCod\":105,\"Nome\":\"OMEPRAZOL\",\"Estoque\":90},\"TPCod\":10,\"QuantidadePedida\":40,\"ValorTotalMercadoria\":644,\"ValorTotalVenda\":644}]}";
        var output = app.Call("alteraClientePedidoInteligente", 1, "--then", "separaPedidoInteligente", order, "--then", "estoquePedidoInteligente", order);
        Assert.DoesNotContain("MessageBox:", output);

        // Items: code, price, discount, table, tiers, stock summed over the table's distributors.
        var smart = Page(output, "fnCarregaDadosTabelaSelecionada")[1];
        Assert.Equal("10", smart.Element("Tabelas").Elements().Single().Element("TPCod").Value);
        // Each item's child values are joined in element order, and the empty field is the tiers.
        // The stock value 499 is 333 + 166 from the two distributors of product 101.
        var itens = smart.Element("Itens").Elements().Select(i => string.Join("|", i.Elements().Select(c => c.Value))).ToList();
        Assert.Contains("101|8.50|5.00|10||499", itens);
        Assert.Contains("106|9.90|0.00|10||0", itens);
        Assert.Equal(6, smart.Element("Produtos").Elements().Count());

        var returns = output.Split('\n').Where(l => l.StartsWith("=> ")).Select(l => Json(l.Substring(3))).ToList();
        var pedido = returns[0].Elements().Single();
        // The total is 80.75 + 644 = 724.75, and an empty MsgErroPedido means the order was split
        // without error.
        Assert.Equal(new[] { "10", "Tabela Padrão", "", "724.75" }, new[] { "TPCod", "TPNome", "MsgErroPedido", "PedValorTotal" }.Select(f => pedido.Element(f).Value));
        Assert.Equal(new[] { 2L, 1 }, pedido.Element("OrdemReenvio").Elements().Select(o => long.Parse(o.Element("RepresentadaEmpresa").Element("RepEmpCod").Value)));
        // The stock of each distributor for each item, with distributor 1 listed before
        // distributor 2 for each product.
        Assert.Equal(new[] { "1:101:333", "2:101:166", "1:105:60", "2:105:30" }, returns[1].Elements().Select(e => e.Element("RepEmpCod").Value + ":" + e.Element("ProdCod").Value + ":" + e.Element("Estoque").Value));

        // Once a seller is registered, each group keeps the order's seller.
        app.Query("INSERT INTO Usuario_Cliente (UsuCod, CliCod, UsuNome) VALUES (?, ?, ?)", 7L, 1L, "Vendedor Demo");
        // The finally block removes the seller even when the assertion fails, so that A6 can still
        // expect an empty seller list.
        try
        {
            Assert.Equal("", Returned(app.Call("separaPedidoInteligente", order.Replace("{\"CliCod\":1,", "{\"CliCod\":1,\"UsuCod\":7,"))).Elements().Single().Element("MsgErroPedido").Value);
        }
        finally
        {
            app.Query("DELETE FROM Usuario_Cliente");
        }
    }

    [Fact]
    public void A8_KitsAndTheirItemsWithKitPrices()
    {
        // carregaKits loads the kits of table 10, and carregaItensKits loads the items of kit 7.
        var output = app.Call("carregaKits", 1, 1, 10, "--then", "carregaItensKits", 7, 1, 1);
        Assert.DoesNotContain("MessageBox:", output);
        Assert.Equal("Kit Gripe", Page(output, "fnCarregaKits")[0].Elements().Single().Element("Nome").Value);
        Assert.Contains("fnCarregaConfiguracao(", output);
        // Kit prices less the kit's discount: 8.50 - 10% and 12.40 - 12%.
        Assert.Equal(new[] { "101|10|8.50|7.65", "102|10|12.40|10.91" }, Page(output, "fnCarregaItensKits")[0].Elements()
            .Select(k => string.Join("|", k.Element("Produto").Element("ProdCod").Value, k.Element("Quantidade").Value, k.Element("PrecoVenda").Value, k.Element("PrecoVendaFinal").Value)));
    }

    [Fact]
    public void A9_ConsultPageLoadsItsFilters()
    {
        var output = app.Call("carregaPaginaPedidoConsulta");
        Assert.DoesNotContain("MessageBox:", output);
        Assert.Equal(new[] { 2L, 1, 3 }, Codes(Page(output, "fnCarregaClientes")[0], "CliCod"));
        Assert.Equal(new[] { 2L, 1 }, Codes(Page(output, "fnCarregaRepresentadas")[0], "RepEmpCod"));
        Assert.Equal(new[] { 10L }, Codes(Page(output, "fnCarregaTabelasPrecos")[0], "TPCod"));
        // The statuses come in this order, which is not sorted by code.
        Assert.Equal(new[] { 6L, 5, 4, 3, 1, 0, 2 }, Codes(Page(output, "fnCarregaStatus")[0], "PedStatusCod"));
    }

    // Client 1's orders; status 6 (Atendido) within months -3..-1 (5001 is earlier, at -5).
    [Theory]
    [InlineData(1, -1, -6, 0, new[] { 5005L, 5003, 5001 })]
    [InlineData(0, 6, -3, -1, new[] { 5003L })]
    public void A9_CarregaPedidosFiltersByClientStatusAndDates(long cliCod, long status, int fromMonths, int toMonths, long[] pdvs)
    {
        // The zeros leave those filters open, and status -1 accepts every status; Call prints the
        // two dates as yyyy-MM-dd.
        var output = app.Call("carregaPedidos", 0, cliCod, 0, 0, status, DateTime.Today.AddMonths(fromMonths), DateTime.Today.AddMonths(toMonths));
        var pedidos = Page(output, "fnCarregaPedidos")[0];
        // Codes of 0 are orders saved locally and not sent, so they are dropped before the
        // comparison.
        Assert.Equal(pdvs, Codes(pedidos, "PedCodPDV").Where(c => c > 0));
        // 5001 has an invoice: its "Atendido" shows as "Faturado".
        if (pdvs.Contains(5001))
            Assert.Equal("Faturado", pedidos.Elements().Single(p => p.Element("PedCodPDV").Value == "5001").Element("PedStatusNome").Value);
    }

    // Unfilled quantities of orders 5002 (6 of product 104), 5004 (5 of 102) and 5005 (8 of 104,
    // 6 of 105), grouped by client CNPJ; the app then opens the file, which under Mono here
    // ends in an "Access denied" message box.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void A9_GeraArquivoFaltasWritesTheFileChosenInTheSaveDialog(int tipo)
    {
        var path = Path.Combine(app.Dir, "faltas" + (tipo == 0 ? ".txt" : ".xlsx"));
        // The local codes are joined with commas into a JSON array of numbers.
        var codes = string.Join(",", app.Query("SELECT PedCod FROM Pedido WHERE PedCodPDV IN (5002, 5004, 5005)"));
        // "--save-as" answers the save dialog with path, so the file is written where the test
        // reads it.
        var output = app.Call("--save-as", path, "geraArquivoFaltas", "[" + codes + "]", tipo);
        Assert.Contains("FileDialog: " + path, output);
        Assert.Contains("fnSwalMsgHtml(\"Arquivo de faltas gerado com sucesso.\", \"\", \"success\")", output);
        if (tipo == 0)
        {
            // Each client gets a header line "1;CNPJ;3.0", one "2;" line per missing product, and
            // a "9;" line with the total quantity: 8 + 6 = 14 for the client of order 5005.
            Assert.Equal(new[]
            {
                "1;11222333000181;3.0", "2;7890000000102;5;PAR750;PARACETAMOL 750MG 20 CPR;Laboratório Beta;11.16", "9;5",
                "1;12345678000190;3.0", "2;7890000000104;8;LOS50;LOSARTANA POTASSICA 50MG 30 CPR;Laboratório Alfa;14.35", "2;7890000000105;6;OME20;OMEPRAZOL 20MG 28 CAPS;Indústria Gama;16.10", "9;14",
                "1;98765432000110;3.0", "2;7890000000104;6;LOS50;LOSARTANA POTASSICA 50MG 30 CPR;Laboratório Alfa;14.35", "9;6",
            }, File.ReadAllLines(path));
            return;
        }
        // An xlsx file is a zip package, so its parts are read as zip entries.
        using (var zip = ZipFile.OpenRead(path))
        {
            // GetEntry returns null for a missing part, so Open throws and the test fails.
            string Entry(string name) { using (var r = new StreamReader(zip.GetEntry(name).Open())) return r.ReadToEnd(); }
            // The workbook must name its sheet "Falteiro PE".
            Assert.Contains("name=\"Falteiro PE\"", Entry("xl/workbook.xml"));
            // Cell text is kept in the shared strings part, so the expected values are searched
            // for there.
            var strings = Entry("xl/sharedStrings.xml");
            foreach (var text in new[] { "Quantidade", "98765432000110", "OMEPRAZOL 20MG 28 CAPS", "Indústria Gama" })
                Assert.Contains(text, strings);
        }
    }
}
