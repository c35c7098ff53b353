using System;
using System.IO;
using System.Text;
using System.Threading;
using EDICore;

// One EDI set up for reading from a folder (TipoTransmissao 1), with its own EDICod so that
// its files under Functions.pathFiles never meet another test's; everything is removed after.
sealed class EdiFolder : IDisposable
{
    static long next = 880000;
    public readonly EDI Edi;
    public readonly string Envio, Retorno;

    public EdiFolder(long layout)
    {
        var root = Path.Combine(Path.GetTempPath(), "edicore-" + Guid.NewGuid().ToString("N"));
        Envio = Directory.CreateDirectory(Path.Combine(root, "envio")).FullName;
        Retorno = Directory.CreateDirectory(Path.Combine(root, "retorno")).FullName;
        Edi = new EDI
        {
            EDICod = Interlocked.Increment(ref next),
            EDILayoutCod = layout,
            TipoTransmissao = 1,
            CaminhoTransmissao = Envio,
            EnderecoPastaRetorno = Retorno,
            EnderecoPastaDicionario = Retorno,
            EnderecoPastaEstoque = Retorno,
            EnderecoPastaTabelaPreco = Retorno,
            EnderecoPastaVendas = Retorno,
        };
    }

    // Where RealizaLeitura archives what it read today.
    public string ReadDir => Path.Combine(Functions.pathFiles, Edi.EDICod.ToString(), "read",
        DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
    public string Inbox => Path.Combine(Functions.pathFiles, Edi.EDICod.ToString(), "envio");

    public string Put(string name, params string[] lines)
    {
        var path = Path.Combine(Envio, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    public void Dispose()
    {
        foreach (var d in new[] { Path.GetDirectoryName(Envio), Path.Combine(Functions.pathFiles, Edi.EDICod.ToString()) })
            if (Directory.Exists(d)) Directory.Delete(d, true);
    }

    // A fixed-width record: text placed at each (position, text) pair, gaps and tail filled
    // with spaces up to len.
    public static string Fx(int len, params object[] at)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < at.Length; i += 2)
            sb.Append(' ', (int)at[i] - sb.Length).Append((string)at[i + 1]);
        return sb.ToString().PadRight(len);
    }
}
