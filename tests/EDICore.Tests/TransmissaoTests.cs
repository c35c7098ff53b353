using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EDICore;
using Xunit;

// E2 and E4 delivery over FTP and SFTP, against the vsftpd and sshd that tests/servers.sh starts on
// loopback (settings in tests/servers.conf, copied beside the test assembly).
public class TransmissaoTests
{
    static readonly Dictionary<string, string> Conf = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers.conf"))
        .Where(l => l.Contains("=") && !l.StartsWith("#")).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);

    // A layout 8 order file (pipe-separated, one item per line): orders 7001 (two items) and 7002.
    static readonly string[] Pedidos =
    {
        "70|7001|050320241015|22222222000172||CAMP70|90001|1|7891000100011|6|33333333000153|33333333000234",
        "70|7001|050320241015|22222222000172||CAMP70|90002|1|7891000100028|2|33333333000153|33333333000234",
        "70|7002|050320241140|44444444000135||CAMP70|90003|2|7891000100035|10|33333333000153|33333333000234",
    };

    [Theory]
    [InlineData(771001, "", "EDI_FTP_PORT")]
    [InlineData(771002, "sftp://", "EDI_SFTP_PORT")]
    public void FetchesDeletesReadsAndUploadsTheReturn(long ediCod, string scheme, string porta)
    {
        string home = Conf["EDI_HOME"], prefixo = "PED" + ediCod + DateTime.Now.Ticks;
        var edi = new EDI
        {
            EDICod = ediCod, EDILayoutCod = 8, TipoTransmissao = 2,
            CaminhoTransmissao = scheme + Conf["EDI_HOST"], PortaFTP = int.Parse(Conf[porta]),
            UsuarioFTP = Conf["EDI_USER"], SenhaFTP = Conf["EDI_PASSWORD"],
            PastaEnvioFTP = "envio", PastaRetornoFTP = "retorno", InicialArquivoPedido = prefixo,
        };
        var local = Path.Combine(Functions.pathFiles, ediCod.ToString());
        if (Directory.Exists(local)) Directory.Delete(local, true);
        // A longer file of the same name left in the inbox is replaced whole by the download.
        Directory.CreateDirectory(Path.Combine(local, "envio"));
        File.WriteAllLines(Path.Combine(local, "envio", prefixo + ".txt"), Pedidos.Concat(new[] { Pedidos[2].Replace("7002", "7003") }));
        string pedido = Path.Combine(home, "envio", prefixo + ".txt"), outro = Path.Combine(home, "envio", "X" + prefixo + ".txt");
        File.WriteAllLines(pedido, Pedidos);
        File.WriteAllLines(outro, Pedidos);
        try
        {
            var arquivos = EDICore.Leitura.RealizaLeitura(edi);

            Assert.False(File.Exists(pedido));
            Assert.True(File.Exists(outro));
            Assert.Contains(Path.GetFileName(outro), Functions.arrNomenclaturaInconsistente);
            var arquivo = Assert.Single(arquivos);
            Assert.Equal(prefixo + ".txt", arquivo.NomeArquivoOriginal);
            Assert.Equal(new[] { "7001", "7002" }, arquivo.Pedidos.Select(p => p.PedCodEDI));
            Assert.Equal(new long[] { 90001, 90002 }, arquivo.Pedidos[0].Itens.Select(i => i.PICodEDI));

            // As the app records billing before generating the return: all of 7001's first item, none of its second.
            arquivo.Pedidos[0].Itens[0].QuantidadeFaturada = 6;
            arquivo.Pedidos[1].Itens[0].QuantidadeFaturada = 4;
            var retorno = EDICore.Retorno.Retorno.GeraRetorno(arquivo);

            using (File.OpenWrite(retorno.CaminhoArquivo)) { } // the upload closed the local file
            var enviado = Path.Combine(home, "retorno", retorno.NomeArquivo);
            Assert.Equal(File.ReadAllText(retorno.CaminhoArquivo), File.ReadAllText(enviado));
            Assert.Equal(new[]
            {
                "7001|90001;6;33333333000234;ATENDIDO;90002;0;33333333000234;NÃO ATENDIDO|",
                "7002|90003;4;33333333000234;ATENDIMENTO PARCIAL|",
            }, File.ReadAllLines(enviado));
            File.Delete(enviado);
        }
        finally
        {
            File.Delete(pedido);
            File.Delete(outro);
        }
    }
}
