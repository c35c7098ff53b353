/*
 * Starts the stub services in their own mono process as an xUnit class fixture, so both tests
 * share one server, its in-memory tokens and imported flags, and one record folder. The tests then
 * point EDICore's reader at it over SOAP or GraphQL and check the orders it builds and what it
 * sends back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EDICore;
using Xunit;

// Runs stubs/edi-services (copied beside the test assembly) with mono on a free loopback port.
public sealed class EdiServices : IDisposable
{
    readonly Process process;
    public readonly string Url, RecordDir;

    public EdiServices()
    {
        // Binding port 0 makes the OS pick a free loopback port; the listener is stopped at once
        // so the server process can bind that same port.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        // A fresh temp folder per fixture means the record file starts absent, so the SOAP test
        // can expect exactly one recorded line.
        RecordDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "edi-services-" + Guid.NewGuid().ToString("N"))).FullName;
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EdiServices.exe");
        process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{RecordDir}\"") { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the server's first output line. The server prints "listening" only after
        // HttpListener.Start, so requests made after this point find it accepting. If the process
        // exits first, ReadLine returns null and the constructor throws.
        if (process.StandardOutput.ReadLine() != "listening")
            throw new InvalidOperationException("EdiServices did not start");
        Url = "http://127.0.0.1:" + port;
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.Dispose();
        Directory.Delete(RecordDir, true);
    }
}

// E3: orders read from the Nortadex SOAP services and the Fidelize GraphQL endpoint (TipoTransmissao 3).
public class ServicosWebTests : IClassFixture<EdiServices>
{
    readonly EdiServices servicos;
    public ServicosWebTests(EdiServices servicos) { this.servicos = servicos; }

    /// <summary>
    /// Deletes this EDI code's folder under Functions.pathFiles first, so files left by an earlier
    /// run don't reach the read.
    /// </summary>
    static EDI Edi(long ediCod, long layout)
    {
        var local = Path.Combine(Functions.pathFiles, ediCod.ToString());
        if (Directory.Exists(local)) Directory.Delete(local, true);
        return new EDI { EDICod = ediCod, EDILayoutCod = layout, TipoTransmissao = 3, WSF_PedCodEDI = new List<long>() };
    }

    [Fact]
    public void Layout33ReadOverSoapAndReturnSentBack()
    {
        var edi = Edi(772001, 33);
        edi.CaminhoTransmissao = servicos.Url + "/WSDistribuidorPedido.asmx";
        edi.CaminhoTransmissaoRetorno = servicos.Url + "/WSDistribuidorAtualizacao.asmx";
        edi.TokenWebService = "TVS-IND-1";
        edi.WSF_ParametroCNPJ = "11111111000191";
        edi.WSF_PedCodEDI.Add(7002); // already imported: left out of the file

        var arquivo = Assert.Single(EDICore.Leitura.RealizaLeitura(edi));

        var pedido = Assert.Single(arquivo.Pedidos);
        Assert.Equal("7001", pedido.PedCodEDI);
        Assert.Equal("22222222000172", pedido.CliCNPJ);
        Assert.Equal("33333333000234", pedido.DistCNPJ);
        Assert.Equal(new[] { "7891000100011:6:90001", "7891000100028:2:90002" }, pedido.Itens.Select(i => i.ProdEAN + ":" + i.Quantidade + ":" + i.PICodEDI));

        pedido.Itens[0].QuantidadeFaturada = 6;
        var retorno = EDICore.Retorno.Retorno.GeraRetorno(arquivo);
        using (File.OpenWrite(retorno.CaminhoArquivo)) { } // the send closed the file

        // The server appends operation|token|CNPJ|order id|_Detalhe|_MensagemDistribuidor. Item
        // 90001 was invoiced 6 of 6, giving ATENDIDO. Item 90002 has no invoiced quantity, giving
        // 0 and NÃO ATENDIDO. The trailing empty field means no distributor message was sent.
        Assert.Equal(new[] { "AtualizarPedidoPeloProvedor|TVS-IND-1|11111111000191|7001|90001;6;33333333000234;ATENDIDO;90002;0;33333333000234;NÃO ATENDIDO|" },
            File.ReadAllLines(Path.Combine(servicos.RecordDir, "nortadex-atualizacoes.txt")));
    }

    [Fact]
    public void Layout40ReadOverGraphQLWithOneTokenRefresh()
    {
        var edi = Edi(772002, 40);
        edi.CaminhoTransmissao = servicos.Url + "/fidelize";
        edi.TokenWebService = "token-vencido";
        edi.UsuarioWS = "edi@fidelize.test";
        edi.SenhaWS = "senha-fid-1";
        edi.WSF_PedCodEDI.Add(8802); // already imported: marked as imported on the API and left out

        var arquivo = Assert.Single(EDICore.Leitura.RealizaLeitura(edi));

        // The server never issued "token-vencido", so the first call gets HTTP 500 "Invalid
        // token". The reader must then call createToken with UsuarioWS/SenhaWS and keep the new
        // token on the EDI.
        Assert.NotEqual("token-vencido", edi.TokenWebService);
        var pedido = Assert.Single(arquivo.Pedidos);
        Assert.Equal(new object[] { "8801", "22222222000172", "IND-A" }, new object[] { pedido.PedCodEDI, pedido.CliCNPJ, pedido.PedCodIndustria });
        // Invariant culture makes the discount print as 7.5 whatever the machine's culture is.
        Assert.Equal(new[] { "7891000100011:4:7.5", "7891000100028:1:0" },
            pedido.Itens.Select(i => i.ProdEAN + ":" + i.Quantidade + ":" + i.Desconto.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        // 8802 was set as imported on the server, so the next read (same, now valid token) gets only 8801,
        // once, though another file waits in the inbox.
        edi.WSF_PedCodEDI.Clear();
        File.WriteAllText(Path.Combine(Functions.pathFiles, "772002", "envio", "outro.txt"), "");
        Assert.Equal(new[] { "8801" }, EDICore.Leitura.RealizaLeitura(edi).SelectMany(a => a.Pedidos).Select(p => p.PedCodEDI));
    }
}
