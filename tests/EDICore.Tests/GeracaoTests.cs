/*
 * Tests the generators in EDICore.Retorno.Retorno that write invoice, product-list, stock,
 * price-table and sales files for an EDI set up by EdiFolder. Each test builds an EDIArquivo
 * around that EDI, calls one generator and hands the result to Entregue. Entregue checks the file
 * type code and that the copy in the folder equals the generated file, then returns its text.
 * Linhas then requires each expected line pattern to appear somewhere in that text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EDICore;
using Xunit;
using R = EDICore.Retorno.Retorno;

// E5: the outgoing files other than order returns, each copied to its folder (TipoTransmissao 1).
public class GeracaoTests
{
    /// <summary>
    /// C is the client CNPJ, D the distributor CNPJ and E a 13-digit product EAN; layout 71 is
    /// given E with a leading zero.
    /// </summary>
    const string C = "11222333000181", D = "44555666000172", E = "7891000100103";
    const string K = "35240244555666000172550010001234561000000017"; // access key, 44 digits

    /// <summary>
    /// Reads the delivered copy from pasta under NomeArquivoOriginal and requires it to equal the
    /// file at CaminhoArquivo. It then strips carriage returns so a Multiline pattern's $ sits just
    /// before each line feed.
    /// </summary>
    static string Entregue(EDIArquivo ret, long tipoArq, string pasta, Encoding enc = null)
    {
        Assert.NotNull(ret);
        Assert.Equal(tipoArq, ret.TipoArqCod);
        var texto = File.ReadAllText(Path.Combine(pasta, ret.NomeArquivoOriginal), enc ?? Encoding.UTF8);
        Assert.Equal(File.ReadAllText(ret.CaminhoArquivo, enc ?? Encoding.UTF8), texto);
        return texto.Replace("\r", "");
    }

    /// <summary>
    /// Each pattern is matched on its own against the whole text, so the lines' order and any lines
    /// not listed go unchecked.
    /// </summary>
    static void Linhas(string texto, params string[] regex)
    {
        foreach (var r in regex)
            Assert.Matches(new Regex(r, RegexOptions.Multiline), texto);
    }

    /// <summary>
    /// In these interpolated verbatim strings {{8}} becomes the regex quantifier {8}. The second
    /// pattern for layout 42 also expects the client's order code PedidoCompra9.
    /// </summary>
    [Theory]
    [InlineData(15, "NF", $@"^05;{C};123456;1;4201;4242;\d{{8}};\d{{6}};1;25\.00;(0\.00;){{5}}$", $@"^06;{C};123456;1;4201;4242;1;{E};2;12\.50;25\.00;(0\.00;){{5}}L1;{K};10\.00;$")]
    [InlineData(42, "NOTIDOCOMPRA9.TXT", $@"^10{C}0{D}00123456000000004201\d{{14}}00000000004242{K}  PedidoCompra9$", $@"^20{D}00123456 {E}000000004201 0000201000000$", $@"^30{D}00123456000000004201" + "0000100001$")]
    [InlineData(71, "NOTIDOCOMPRA9.TXT", $@"^20{D}00123456 0{E}000000004201 0000201000000$")]
    [InlineData(50, "EspNFCompra9.TXT", $@"^01\|4201\|{D}\|123456\|1\|\d{{8}}\|\|1\|25\.00\|25\.00\|25\.00\|(0\.00\|){{7}}\|F\|(0\.00\|){{3}}25\.00\|2\|1\|(0\.00\|){{3}}55\|{K}\|{C}$", $@"^02\|1\|{E}\|UN\|2\|\|\|12\.50\|10\.00\|0\.00\|(0\.00;){{6}}$")]
    public void GeraNotaFiscal_writes_the_invoice_file(int layout, string nome, params string[] linhas)
    {
        using (var f = new EdiFolder(layout))
        {
            // Of 5 units ordered, 2 are billed at 12.50, so the item total is 25.00; the discount
            // of 10 shows as 10.00 in layouts 15 and 50.
            var nf = new NotaFiscal
            {
                PedCod = 4242, PedCodEDI = "4201", PedCodCliente = "PedidoCompra9", CliCNPJ = C, DistCNPJ = D,
                Numero = "123456", Serie = "1", ChaveNFe = K, ValorTotal = 25m,
                Itens = new List<PedidoItem> { new PedidoItem { ProdEAN = layout == 71 ? "0" + E : E, Quantidade = 5, QuantidadeFaturada = 2, PrecoFinalUn = 12.5m, ValorTotal = 25m, Desconto = 10m, LoteMedicamento = "L1" } }
            };
            var ret = R.GeraNotaFiscal(new EDIArquivo { EDI = f.Edi, NomeArquivoOriginal = "PedidoCompra9.TXT", NotaFiscals = new List<NotaFiscal> { nf } });

            // Type 3 for the invoice; EdiFolder points every output folder, this one included, at
            // f.Retorno.
            var texto = Entregue(ret, 3, f.Retorno);
            // The generated name must begin with the layout's expected prefix, e.g. NF for layout
            // 15.
            Assert.StartsWith(nome, ret.NomeArquivoOriginal);
            Linhas(texto, linhas);
        }
    }

    [Theory]
    [InlineData(26, $@"^100001PRE{D}SP$", $@"^20000200000077000123401000(00000){{3}}0{{7}}0{{7}}030{E}$", "^30000300001$")]
    [InlineData(70, $@"^{E}000077DIPIRONA {{42}}$")]
    public void GeraDicionario_writes_the_product_list(int layout, params string[] linhas)
    {
        using (var f = new EdiFolder(layout))
        {
            // Tabela(null) gives the represented company a stock list holding one null product,
            // which the product list is not expected to read.
            var ret = R.GeraDicionario(new EDIArquivo { EDI = f.Edi, TabelaPreco = Tabela(null) });

            // The name is the distributor CNPJ, four digits and the state SP.
            Assert.Matches($@"^{D}_\d{{4}}_SP\.txt$", ret.NomeArquivoOriginal);
            Linhas(Entregue(ret, 4, f.Retorno), linhas);
        }
    }

    [Fact]
    public void GeraEstoque_writes_the_stock_file()
    {
        using (var f = new EdiFolder(15))
        {
            // With stock 40 and monthly demands 3 and 4, the 09 record expects 40;0;3;4.
            var ret = R.GeraEstoque(new EDIArquivo { EDI = f.Edi, TabelaPreco = Tabela(new Produto { EAN = E, Estoque = 40, DemandaMes = 3, DemandaMes1 = 4 }) });

            Linhas(Entregue(ret, 5, f.Retorno), $@"^00;{D};\d{{8}};\d{{6}}$", $"^09;{E};40;0;3;4$");
        }
    }

    [Fact]
    public void Layout68_writes_the_price_table_and_the_sales_csv()
    {
        using (var f = new EdiFolder(68))
        {
            // Code page 1252 is used to read both files, so the accented header words such as
            // Preço and Mínima match.
            var enc = Encoding.GetEncoding(1252);
            var tabela = Tabela(null);
            tabela.Nome = "CAMP"; tabela.Tipo = 3; tabela.EDIEnvCod = 1;
            // These dates are expected as 01/02/2024 00:00 and 29/02/2024 23:59.
            tabela.DataInicial = new DateTime(2024, 2, 1); tabela.DataFinal = new DateTime(2024, 2, 29, 23, 59, 0);
            var tp = R.GeraTabelasPreco(new EDIArquivo { EDI = f.Edi, TabelasAtivas = new List<TabelaPreco> { tabela } });

            // With a table price of 0, the state price 12.34 is used, and a 10% discount gives
            // 12.34 × 0.9 = 11.106, written as 11.11; 1 and 9 are the minimum and maximum
            // quantities.
            Linhas(Entregue(tp, 6, f.Retorno, enc), "^Ean,Campanha,UF,Data Inicial,Data Final,Preço,OL,Qtd Mínima,",
                $"^{E},CAMP,SP,01/02/2024 00:00,29/02/2024 23:59,0.00,S,1,9,12.34,10.00,11.11$");

            var venda = new PedidoSellOut
            {
                PedCod = 4242, PedStatusNome = "Faturado", TPNome = "CAMP", CliUF = "SP", CliCNPJ = C, Data = new DateTime(2024, 2, 5, 10, 30, 0),
                Itens = new List<PedidoItem> { new PedidoItem { ProdEAN = E, Quantidade = 3, PrecoFabrica = 20m, Desconto = 10m, PrecoLiquido = 12.5m } }
            };
            var vendas = R.GeraVendas(new EDIArquivo { EDI = f.Edi, Vendas = new List<PedidoSellOut> { venda } });

            // The last column is 3 units × 12.50 net = 37.50.
            Linhas(Entregue(vendas, 7, f.Retorno, enc), "^Cód. Pedido,Status,Ean,",
                $"^4242,Faturado,{E},CAMP,3,SP,{C},05/02/2024 10:30,N,20.00,10.00,12.50,37.50$");
        }
    }

    // One represented company (D, SP) and one product: price 0 in the table, so its state
    // price 12.34 is used, 10% discount, 30 days.
    static TabelaPreco Tabela(Produto estoque) => new TabelaPreco
    {
        Representadas = new List<RepresentadaEmpresa> { new RepresentadaEmpresa { CNPJ = D, UF = "SP", Estoque = new List<Produto> { estoque } } },
        Produtos = new List<TabelaPreco_Produto> { new TabelaPreco_Produto { Produto = new Produto { ProdCod = 77, EAN = E, Nome = "DIPIRONA" }, PercentualDesconto = 10m, QtdMinimaObrigatoria = 1, QtdMaxima = 9, Estado = new Estado { EstCod = 0, Nome = "SP" } } },
        Produtos_Estados = new List<Produto_Estado> { new Produto_Estado { ProdCod = 77, EstCod = 35, EstNome = "SP", Preco = 12.34m } },
        Prazos = new List<CondicaoPagamento> { new CondicaoPagamento { PrazoMedio = 30 } },
    };
}
