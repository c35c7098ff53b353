// REPLACEMENT SERVER, for tests on this machine only. It stands in for two outside services that the
// EDI library (EDICore) calls:
//  - the Nortadex SOAP 1.1 services: WSDistribuidorPedido (ListarPedidoProvedorLista,
//    ListarPedidoDistribuidorLista) and WSDistribuidorAtualizacao (AtualizarPedidoPeloProvedor,
//    AtualizarPedidoPeloDistribuidor); any path other than /fidelize;
//  - the Fidelize GraphQL endpoint at /fidelize (POST, form field "query"): createToken, orders,
//    setOrderAsImported; a bearer token it did not issue gets HTTP 500 "Invalid token".
// Usage: mono EdiServices.exe <port> [recordDir]. Listens on 127.0.0.1 only and prints "listening"
// when ready. Data: nortadex-pedidos.txt and fidelize.json beside the exe. Each accepted Nortadex
// update is appended to recordDir/nortadex-atualizacoes.txt (recordDir: the exe's folder by default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Program
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Tns = "http://tempuri.org/";
    static string[][] nortadex;
    static string recordFile;
    static JObject fidelize;
    static readonly HashSet<string> tokens = new HashSet<string>();

    static void Main(string[] args)
    {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        nortadex = File.ReadAllLines(Path.Combine(dir, "nortadex-pedidos.txt"))
            .Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|')).ToArray();
        fidelize = JObject.Parse(File.ReadAllText(Path.Combine(dir, "fidelize.json")));
        recordFile = Path.Combine(args.Length > 1 ? args[1] : dir, "nortadex-atualizacoes.txt");

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        listener.Start();
        Console.WriteLine("listening");
        while (true)
        {
            var ctx = listener.GetContext();
            try
            {
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                if (ctx.Request.Url.AbsolutePath.TrimEnd('/').Equals("/fidelize", StringComparison.OrdinalIgnoreCase))
                    Fidelize(ctx, body);
                else
                    Nortadex(ctx, body);
            }
            catch (Exception e)
            {
                // Any exception, such as an unknown Nortadex operation or a body that is not XML,
                // ends here as HTTP 400 with the bare message as plain text, whereas a SOAP 1.1
                // service answers errors with HTTP 500 and a soap:Fault element inside an
                // envelope.
                Reply(ctx, 400, "text/plain; charset=utf-8", e.Message);
            }
        }
    }

    static void Reply(HttpListenerContext ctx, int status, string type, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }

    // Nortadex: the operation is the first element of the SOAP body; its parameters are its children.
    static void Nortadex(HttpListenerContext ctx, string body)
    {
        var op = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
        string Arg(string name) => op.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";
        string token = Arg("_TVS"), cnpj = Arg("_CNPJ");
        var rows = nortadex.Where(c => c[0] == token && c[1] == cnpj).ToList();
        string name = op.Name.LocalName;
        object result;

        if (name == "ListarPedidoProvedorLista" || name == "ListarPedidoDistribuidorLista")
        {
            bool provedor = name == "ListarPedidoProvedorLista";
            string[] fields = { "IDCampanha", "IDCampanhaPedido", "DataPedido", "CNPJ", "IdentificacaoCampanhaOfertante",
                                "IDCampanhaPedidoDetalhe", "IDPrazo", "CodigoEAN", "Quantidade", "CNPJDistribuidor", "CNPJCentroDistribuicao" };
            result = rows.Select(c => new XElement(Tns + (provedor ? "clsArquivoListaPedidoProvedor" : "clsArquivoListaPedidoDistribuidor"),
                fields.Take(provedor ? 11 : 9).Select((f, i) => new XElement(Tns + f, c[i + 2]))));
        }
        else if (name == "AtualizarPedidoPeloProvedor" || name == "AtualizarPedidoPeloDistribuidor")
        {
            string id = Arg("_IDCampanhaPedido");
            if (rows.Any(c => c[3] == id))
            {
                File.AppendAllText(recordFile, string.Join("|", name, token, cnpj, id, Arg("_Detalhe"), Arg("_MensagemDistribuidor")) + "\n");
                result = "Pedido " + id + " atualizado.";
            }
            else
                result = "Pedido " + id + " não encontrado para este token e CNPJ.";
        }
        else
            throw new InvalidOperationException("Operação desconhecida: " + name);

        var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XElement(Soap + "Body", new XElement(Tns + (name + "Response"), new XElement(Tns + (name + "Result"), result)))));
        Reply(ctx, 200, "text/xml; charset=utf-8", envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting));
    }

    static void Fidelize(HttpListenerContext ctx, string body)
    {
        var form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
            .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
        string query = form.TryGetValue("query", out var q) ? q : "";
        const string json = "application/json; charset=utf-8";

        // The query is only searched with regular expressions, not parsed as GraphQL, so
        // variables, aliases and fragments are not resolved, and a query naming several operations
        // is answered for the first match in the order createToken, setOrderAsImported, orders.
        if (Regex.IsMatch(query, @"\bcreateToken\s*\("))
        {
            string login = JsonArg(query, "login"), password = JsonArg(query, "password");
            var ok = fidelize["users"].Any(u => (string)u["login"] == login && (string)u["password"] == password);
            if (!ok)
            {
                Reply(ctx, 200, json, "{\"data\":{\"createToken\":null},\"errors\":[{\"message\":\"Invalid login or password\"}]}");
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            Reply(ctx, 200, json, new JObject { ["data"] = new JObject { ["createToken"] = new JObject { ["token"] = token } } }.ToString());
            return;
        }

        var auth = ctx.Request.Headers["Authorization"] ?? "";
        if (!auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
        {
            Reply(ctx, 500, json, "{\"errors\":[{\"message\":\"Invalid token\"}]}");
            return;
        }

        var orders = (JArray)fidelize["orders"];
        // Each order comes back with every stored field except imported, whatever fields the query
        // selects, whereas a GraphQL server returns only the fields named in the selection set.
        Func<JToken, JObject> view = o => { var c = (JObject)o.DeepClone(); c.Remove("imported"); return c; };
        var set = Regex.Match(query, @"\bsetOrderAsImported\s*\(\s*id\s*:\s*(\d+)\s*\)");
        if (set.Success)
        {
            var order = orders.FirstOrDefault(o => (string)o["id"] == set.Groups[1].Value);
            if (order == null)
            {
                Reply(ctx, 200, json, "{\"data\":{\"setOrderAsImported\":null},\"errors\":[{\"message\":\"Order not found\"}]}");
                return;
            }
            order["imported"] = true;
            Reply(ctx, 200, json, new JObject { ["data"] = new JObject { ["setOrderAsImported"] = view(order) } }.ToString());
            return;
        }

        var list = Regex.Match(query, @"\borders\s*(\(\s*imported\s*:\s*(true|false)\s*\))?");
        if (list.Success)
        {
            var chosen = orders.Where(o => !list.Groups[2].Success || (bool)o["imported"] == (list.Groups[2].Value == "true"));
            Reply(ctx, 200, json, new JObject { ["data"] = new JObject { ["orders"] = new JObject { ["data"] = new JArray(chosen.Select(view)) } } }.ToString());
            return;
        }

        Reply(ctx, 400, json, "{\"errors\":[{\"message\":\"Unsupported query\"}]}");
    }

    // A GraphQL string argument such as login: "x"; its value is a JSON string literal.
    static string JsonArg(string query, string name)
    {
        var m = Regex.Match(query, @"\b" + name + @"\s*:\s*(""(?:[^""\\]|\\.)*"")");
        return m.Success ? JsonConvert.DeserializeObject<string>(m.Groups[1].Value) : null;
    }
}
