/*
 * Tests RealizaLeitura reading order files from an EdiFolder transmission folder. One theory feeds
 * an order in each layout that has a return generator and checks the parsed order. It then
 * rebuilds the order as the app would and passes it to GeraRetorno, checking the return file
 * delivered to the return folder. The other tests cover move versus copy reading, the file name
 * prefix filter, zip extraction across two runs, and how layouts 22 and 3 place their codes. Each
 * test gets its own folders and EDICod, and the static arrNomenclaturaInconsistente list is
 * shared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EDICore;
using Ionic.Zip;
using Xunit;
using static EdiFolder;

// E1 (read from a folder) and E4 (return files written and copied to the return folder).
public class LeituraTests
{
    /// <summary>
    /// CF is C in punctuated form, as AsApp supplies it; E14 is the 14-digit form of E with a
    /// leading zero.
    /// </summary>
    const string C = "11222333000181", CF = "11.222.333/0001-81", D = "44555666000172", E = "7891000100103", E14 = "0" + E;

    /// <summary>
    /// Packs the arguments in the order the theory method takes them: the layout, the file name,
    /// the expected order code, item and client, the file lines and the return patterns.
    /// </summary>
    static object[] Row(int layout, string file, string pedCodEDI, string item, string cli, string[] lines, params string[] ret)
        => new object[] { layout, file, pedCodEDI, item, cli, lines, ret };

    // One order with one item (5 units of E) per layout that has a return generator, written
    // at the positions the parser in Leitura.cs reads; then the return lines expected when 2 of
    // the 5 units are billed.
    public static IEnumerable<object[]> Layouts => new[]
    {
        Row(8, "P8.TXT", "808", E, C, new[] { $"1|808|0|{C}|1013|0|77|0|{E}|5|0|{D}" },
            $@"^808\|0;2;{D};ATENDIMENTO PARCIAL\|$"),
        Row(33, "P33.TXT", "833", E, C, new[] { $"1|833|0|{C}|1013|0|77|0|{E}|5|0|{D}" },
            $@"^833\|0;2;{D};ATENDIMENTO PARCIAL\|$"),
        Row(13, "P13.TXT", "0000013", "1313", "1013", new[] { "1001013", "20000013", "7000000131300005" },
            $@"^01{C}000000 {{8}}$", @"^080000001313000020{13}$", @"^0900010{22}13$"),
        Row(15, "OLPED15.TXT", "1515", E, C, new[] { "00;" + D, $"01;{C};1515;01012024;30;CLI15", $"02;;;;{E};5;0" },
            $@"^03;{C};1515;4242;\d{{8}};\d{{6}};0\.00;2;0;$", $@"^04;{C};1515;1;{E};2;2;00;$"),
        Row(66, "P66.TXT", "6666", E, C, new[] { "0;6666", "1;" + C, $"2;{E};0;5;BI66" },
            $@"^04;{C};6666;1;{E};5;1;00;0\.00;;$"),
        Row(26, "P26.PED", "000002626", E, C, new[] { Fx(40, 0, "01", 2, "1.05", 8, C, 31, "000002626"), Fx(23, 0, "032", 3, E, 16, "0000005") },
            $@"^011\.05  {C}000002626000000424200$", $@"^022{E}000000200$", "^0900010000000200$"),
        Row(65, "P65.PED", "0000006565", E, C, new[] { Fx(40, 0, "01", 2, "1.00", 8, C, 28, "0000006565"), Fx(23, 0, "032", 3, E, 16, "0000005") },
            $@"^011\.00  {C}000000656500424200$", $@"^022{E}000000200$"),
        Row(16, "P16.TXT", "0001616", E, C, new[] { "1" + C, Fx(24, 0, "2", 2, "0001616", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") },
            $@"^1{C}D000161600$", $@"^3{E}00020003002$", "^4000200030001000000000000$"),
        Row(20, "P20.TXT", "0002020", E, C, new[] { "1" + C, Fx(24, 0, "2", 2, "0002020", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") },
            $@"^1{C}D000202000$", $@"^3{E}00020003002$"),
        Row(23, "P23.TXT", "0002323", E, C, new[] { "1" + C, Fx(24, 0, "2", 2, "0002323", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") },
            $@"^01{C}00002323000023230$", $@"^03{D}0{{17}}$", $@"^06{E}00020{{11}}002$"),
        Row(28, "P28.TXT", "0002828", E, C, new[] { "1" + C, Fx(24, 0, "2", 2, "0002828", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") },
            $@"^01{C}00002828000028280$", $@"^06{E}00020{{11}}002$"),
        Row(58, "P58.TXT", "0005858", E, C, new[] { "1" + C, Fx(24, 0, "2", 2, "0005858", 10, D), Fx(31, 0, "7", 1, E, 14, "0005", 27, "0000") },
            $@"^01{C}00005858000058580$", $@"^06{E}00020{{11}}002$"),
        Row(32, "P32.PED", "003232", E, C, new[] { Fx(43, 0, "000001", 6, C, 32, "003232", 39, "0030"), Fx(36, 0, "000002", 6, E, 32, "0005") },
            @"^00010100000000001013\d{12}00323210000004242$", $@"^000202{E}0{{10}},000002000000,00$", @"^0003030000001013"),
        Row(35, "P35ORD.PED", "000000003535", E14, C, new[] { Fx(33, 0, "1001013", 7, C, 21, "000000003535"), "2" + E14 + "00005" },
            $@"^1P35ORD{C}000000003535\d{{14}}00\d\d {{30}}$", $@"^2{E14}0000200003\d\d {{30}}$", "^3000000003535000010000200003 {29}$"),
        Row(39, "P39.PED", "0000003939", E, C, new[] { "1", "20000003939", "3" + C, "7" + E + "00005" },
            $@"^01{D}0{{14}}  0000003939\d{{22}}{C}$", $@"^040{{10}}{E}000020{{18}}$"),
        Row(42, "PED42.TXT", "000000000042", E, "0" + C, new[] { Fx(31, 0, "0", 16, "0" + D), Fx(58, 0, "1", 1, "0" + C, 16, "000000000042", 43, "CLI42"), Fx(39, 0, "2", 13, E, 26, "00005", 31, "00000", 36, "030") },
            $@"^1{"0" + C}000000000042\d{{14}}00000000004242" + "00$", $@"^2{E}000000000042 00002000000000000314PRODUTO ATENDIDO PARCIALMENTE {{21}}2" + "0{16}999$", "^3000000000042000030000100000$"),
        Row(67, "PED67.TXT", "000000000067", E, "0" + C, new[] { Fx(31, 0, "0", 16, "0" + D), Fx(58, 0, "1", 1, "0" + C, 16, "000000000067", 43, "CLI67"), Fx(39, 0, "2", 13, E, 26, "00005", 31, "00000", 36, "030") },
            $@"^2{E}000000000067 00002000000000000314PRODUTO ATENDIDO PARCIALMENTE {{21}}$"),
        Row(71, "PED71.TXT", "000000000071", E14, "0" + C, new[] { Fx(31, 0, "0", 16, "0" + D), Fx(58, 0, "1", 1, "0" + C, 16, "000000000071", 43, "CLI71"), Fx(40, 0, "2", 13, E14, 27, "00005", 32, "00000", 37, "030") },
            $@"^2{E14}000000000071 00002000000000000314PRODUTO ATENDIDO PARCIALMENTE {{21}}$"),
        Row(50, "PEDIDO50.TXT", "5050", E, C, new[] { $"1|5050|x|{C}|{D}", $"2|x|{E}|x|x|5|x|0" },
            $@"^01\|5050\|{D}\|\|\|\|\|1\|{C}$", $@"^02\|1\|{E}\|2\|3\|$", @"^03\|1\|2\|0\|3$"),
        Row(70, "P70.TXT", "00007070", E, C, new[] { Fx(56, 0, "01", 2, C, 16, "0000001013", 26, "00007070", 46, "0000000030"), Fx(21, 0, "02", 2, E, 15, "000005") },
            $@"^01{C}00000010130000707000004242\d{{12}}$", $@"^02{E}000002$"),
        Row(64, "P64.TXT", "00000000000000006464", E, C, new[] { Fx(53, 0, "H", 17, D, 31, C, 50, "000"), Fx(305, 0, "C0001", 48, "0030", 60, "00000000000000006464", 105, "OBS"), Fx(49, 0, "D", 1, E, 19, "0000000000005", 34, "000000000123400") },
            $@"^1{C}000000000000000064640 {{19}}00000042420$", $@"^3{E} 0000000500000000000000004242$"),
        Row(69, "P69.TXT", "000000006969", E14, "1013", new[] { "1001013000000006969", "2" + E14 + "00005" },
            @"^1001013000000006969\d{8}0\d{6}00000000004242" + "00$", $@"^2{E14}0000200003 {{32}}$", "^3000000006969000010000200003$"),
    };

    [Theory]
    [MemberData(nameof(Layouts))]
    public void Reads_an_order_file_in_each_layout_and_writes_its_return(int layout, string file, string pedCodEDI, string item, string cli, string[] lines, string[] ret)
    {
        using (var f = new EdiFolder(layout))
        {
            // The file goes into Envio, which is CaminhoTransmissao, the folder read for
            // TipoTransmissao 1.
            f.Put(file, lines);
            var read = Leitura.RealizaLeitura(f.Edi);

            // Exactly one file must be read, with no read errors and its name kept.
            var arq = Assert.Single(read);
            Assert.Empty(arq.ErrosLeitura);
            Assert.Equal(file, arq.NomeArquivoOriginal);
            var ped = Assert.Single(arq.Pedidos);
            // Trimmed because fixed-width layouts may carry padding around the code.
            Assert.Equal(pedCodEDI, ped.PedCodEDI.Trim());
            // Layouts without a client CNPJ carry a client code instead, compared with leading
            // zeros dropped, e.g. 1013 in layouts 13 and 69.
            Assert.Equal(cli, ped.CliCNPJ ?? ped.CliCodBI.TrimStart('0'));
            var it = Assert.Single(ped.Itens);
            // The item is an EAN, or a product code for layout 13 (1313), compared the same way.
            Assert.Equal(item, (it.ProdEAN ?? it.ProdCodBI.TrimStart('0')).Trim());
            Assert.Equal(5, it.Quantidade);

            // The read result is replaced by the app-shaped copy with 2 of the 5 units billed
            // before the return is generated.
            var gerado = EDICore.Retorno.Retorno.GeraRetorno(AsApp(arq));
            Assert.NotNull(gerado);
            // Layouts 15, 42, 50 and 71 must set StatusArqCodOrigem to 2, all others to 3.
            Assert.Equal(new long[] { 15, 42, 50, 71 }.Contains(layout) ? 2 : 3, gerado.StatusArqCodOrigem);
            // The copy in the return folder must equal the generated file byte for byte as text.
            var entregue = Path.Combine(f.Retorno, gerado.NomeArquivoOriginal);
            var texto = File.ReadAllText(entregue);
            Assert.Equal(File.ReadAllText(gerado.CaminhoArquivo), texto);
            // CRs are removed so each pattern's ^ and $ match single lines in Multiline mode.
            foreach (var r in ret)
                Assert.Matches(new Regex(r, RegexOptions.Multiline), texto.Replace("\r", ""));
        }
    }

    // The order as PedidoImportarController.GeraRetornos hands it to GeraRetorno: client (its
    // CNPJ formatted, as the app keeps it), distributor and the local order number from the
    // database, each item with its billed quantity (2 of 5 here), and the order's status in the
    // database (5, partly served).
    static EDIArquivo AsApp(EDIArquivo read) => new EDIArquivo
    {
        NomeArquivo = read.NomeArquivo,
        NomeArquivoOriginal = read.NomeArquivoOriginal,
        CaminhoArquivo = read.CaminhoArquivo,
        EDI = read.EDI,
        Pedidos = read.Pedidos.Select(p => new Pedido
        {
            CliCNPJ = p.CliCNPJ == null || p.CliCNPJ == C ? CF : p.CliCNPJ,
            CliCodBI = "1013",
            DistCNPJ = D,
            PedCod = 4242,
            PedCodEDI = p.PedCodEDI,
            PedStatusCod = 5,
            Itens = p.Itens.Select(i => new PedidoItem
            {
                ProdCodBI = i.ProdCodBI ?? "",
                ProdEAN = i.ProdEAN ?? E,
                Quantidade = i.Quantidade,
                QuantidadeFaturada = 2,
                MNACodRet = "0",
                Desconto = i.Desconto
            }).ToList()
        }).ToList()
    };

    [Theory]
    [InlineData(0)] // move: the file leaves the transmission folder
    [InlineData(1)] // copy: the file stays and is read again on every run
    public void Moves_or_copies_the_file_and_archives_it_under_read(int modo)
    {
        using (var f = new EdiFolder(8))
        {
            // Set before the file is written so the first run already uses this mode.
            f.Edi.TipoLeituraArquivo = modo;
            var src = f.Put("P8.TXT", $"1|808|0|{C}|1013|0|77|0|{E}|5|0|{D}");

            var arq = Assert.Single(Leitura.RealizaLeitura(f.Edi));

            // The source file may remain only when the mode is Copia.
            Assert.Equal(modo == EDICore.Entity.Enumerators.EDITipoLeituraArquivo.Copia, File.Exists(src));
            // The file is archived in today's read folder with some text before " - P8.TXT".
            // CaminhoArquivo must point at that archived file; both paths are normalised before
            // comparing.
            Assert.Equal(Path.GetFullPath(Assert.Single(Directory.GetFiles(f.ReadDir, "* - P8.TXT"))), Path.GetFullPath(arq.CaminhoArquivo));
            // Nothing may be left in the local inbox under Functions.pathFiles after the run.
            Assert.Empty(Directory.GetFiles(f.Inbox));
            // A second run reads 0 files after a move, since the folder is empty, and 1 after a
            // copy, since the file is still there: exactly the mode value.
            Assert.Equal(modo, Leitura.RealizaLeitura(f.Edi).Count);
        }
    }

    [Fact]
    public void Reads_only_files_with_the_prefix_and_lists_the_others()
    {
        using (var f = new EdiFolder(8))
        {
            // Lower case and spaces around the prefix; the test expects PED_A.TXT to match
            // regardless.
            f.Edi.InicialArquivoPedido = " ped ";
            f.Put("PED_A.TXT", $"1|808|0|{C}|1013|0|77|0|{E}|5|0|{D}");
            // The EDICod in the name keeps it unique within the shared static list of badly named
            // files.
            var outro = f.Put($"X{f.Edi.EDICod}.TXT", $"1|809|0|{C}|1013|0|77|0|{E}|5|0|{D}");

            var arq = Assert.Single(Leitura.RealizaLeitura(f.Edi));

            Assert.Equal("PED_A.TXT", arq.NomeArquivoOriginal);
            // A file without the prefix is left in place and only listed as inconsistent.
            Assert.True(File.Exists(outro));
            Assert.Contains(Path.GetFileName(outro), Functions.arrNomenclaturaInconsistente);
        }
    }

    [Fact]
    public void Extracts_a_zip_and_reads_its_file_on_the_next_run()
    {
        using (var f = new EdiFolder(8))
        {
            // Builds a zip holding one order file with DotNetZip.
            using (var zip = new ZipFile())
            {
                zip.AddEntry("P8.TXT", $"1|808|0|{C}|1013|0|77|0|{E}|5|0|{D}\r\n");
                zip.Save(Path.Combine(f.Envio, "PEDS.ZIP"));
            }

            // The first run returns no orders but archives the zip under today's read folder.
            Assert.Empty(Leitura.RealizaLeitura(f.Edi));
            Assert.Single(Directory.GetFiles(f.ReadDir, "* - PEDS.ZIP"));

            // The second run reads the P8.TXT extracted on the first.
            var arq = Assert.Single(Leitura.RealizaLeitura(f.Edi));
            Assert.Equal("P8.TXT", arq.NomeArquivoOriginal);
            Assert.Equal("808", Assert.Single(arq.Pedidos).PedCodEDI);
        }
    }

    [Fact]
    public void Layout22_takes_the_second_order_code_when_the_first_is_blank()
    {
        using (var f = new EdiFolder(22))
        {
            // A 124-wide record with positions 16–43 left as spaces and the order code at 44, so
            // the code at 44 must be the one taken.
            f.Put("P22.TXT", Fx(124, 0, "1", 1, "0" + C, 44, "000000002222", 58, D, 80, new string('1', 44)));

            Assert.Equal("000000002222", Assert.Single(Assert.Single(Leitura.RealizaLeitura(f.Edi)).Pedidos).PedCodEDI);
        }
    }

    [Fact]
    public void Layout3_puts_each_orders_codes_on_that_order()
    {
        using (var f = new EdiFolder(3))
        {
            // Four records per order: 01 with the CNPJ, 02 with the order code and CLI plus that
            // code at 25, 03 with the payment term, and 05 with the item. The item has quantity 5
            // and 01250 at 55, read as a discount of 12.50.
            string[] Pedido(string cnpj, string cod, string cp) => new[]
            {
                Fx(19, 0, "01", 5, cnpj), Fx(40, 0, "02", 5, cod, 25, "CLI" + cod), "0303" + cp,
                Fx(60, 0, "05", 2, E, 41, "0000000005", 55, "01250"),
            };
            // Two orders in one file with different values, so a value carried over from the first
            // or the second order would show up.
            f.Put("L3.TXT", Pedido(C, "0000000301", "0030").Concat(Pedido(D, "0000000302", "0060")).ToArray());

            var peds = Assert.Single(Leitura.RealizaLeitura(f.Edi)).Pedidos;

            // Each field must come back in file order, the first order's values on the first
            // Pedido.
            Assert.Equal(new[] { C, D }, peds.Select(p => p.CliCNPJ));
            Assert.Equal(new[] { "0000000301", "0000000302" }, peds.Select(p => p.PedCodEDI));
            Assert.Equal(new[] { "CLI0000000301", "CLI0000000302" }, peds.Select(p => p.PedCodCliente));
            Assert.Equal(new[] { "0030", "0060" }, peds.Select(p => p.CPCodBI));
            Assert.All(peds, p => Assert.Equal(12.50m, Assert.Single(p.Itens).Desconto));
        }
    }
}
