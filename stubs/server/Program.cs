// Replacement for the maker's web service (the app's urlWService and urlSistema), which can't be had.
// It follows /work/shared/server-protocol.md as worked out from the client code: ImportaDados.aspx,
// sync_files/<zip>, SincronizaPedido.aspx, Content/{produtos/logos,banners,devolucao}/<file> and
// Cotacao/Redirect. It listens on 127.0.0.1 only.
// Usage: mono ReplacementServer.exe <port> [dataDir] [stateDir]
//   dataDir  defaults to "data" beside the exe (sample data, copied there by the build);
//   stateDir defaults to "state" beside the exe (orders and returns it accepted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace ReplacementServer
{
    internal sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "text/html; charset=utf-8";
        public byte[] Body;

        public static Reply Text(string text) => new Reply { Body = Encoding.UTF8.GetBytes(text) };
        public static Reply NotFound() => new Reply { Status = 404, Body = Encoding.UTF8.GetBytes("Não encontrado.") };
    }

    internal static class Program
    {
        private static readonly object Gate = new object();
        private static Store store;

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: ReplacementServer.exe <port> [dataDir] [stateDir]");
                return 2;
            }
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string data = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(exeDir, "data"));
            string state = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(exeDir, "state"));
            if (!Directory.Exists(Path.Combine(data, "blocks")))
            {
                Console.Error.WriteLine("no blocks folder in data folder " + data);
                return 2;
            }
            string baseUrl = "http://127.0.0.1:" + port + "/";
            store = new Store(data, state, baseUrl);
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine("ReplacementServer listening on " + baseUrl + " (data: " + data + ", state: " + state + ")");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private static void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            string raw = ctx.Request.RawUrl ?? "/";
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                int q = raw.IndexOf('?');
                string path = q >= 0 ? raw.Substring(0, q) : raw;
                string query = q >= 0 ? raw.Substring(q + 1) : "";
                // The app asks for "{urlSistema}/Cotacao/Redirect/", with a double slash, so empty segments are dropped.
                string[] seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                lock (Gate)
                    reply = Route(seg, query, body, ctx.Request.ContentType ?? "");
            }
            catch (Exception ex)
            {
                // Callers treat any non-200 answer as a failed connection, so errors go back as text.
                reply = Reply.Text("Erro no servidor: " + ex.Message);
            }
            Console.WriteLine(ctx.Request.HttpMethod + " " + raw + " -> " + reply.Status);
            try
            {
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = reply.Body.Length;
                ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("reply failed: " + ex.Message);
            }
        }

        private static Reply Route(string[] seg, string query, byte[] body, string contentType)
        {
            string first = seg.Length > 0 ? seg[0].ToLowerInvariant() : "";
            if (seg.Length == 1 && first == "importadados.aspx")
                return Reply.Text(ImportaDados(Form(Encoding.UTF8.GetString(body))));
            if (seg.Length == 1 && first == "sincronizapedido.aspx")
                return Reply.Text(SincronizaPedido(Form(query), body, contentType));
            if (seg.Length == 2 && first == "sync_files")
            {
                byte[] zip = store.BuildPackage(seg[1]);
                return zip == null ? Reply.NotFound() : new Reply { ContentType = "application/zip", Body = zip };
            }
            if (seg.Length == 2 && first == "cotacao" && seg[1].Equals("Redirect", StringComparison.OrdinalIgnoreCase))
            {
                Form(query).TryGetValue("p", out string p);
                return Reply.Text(store.CotacaoPage(WebUtility.UrlDecode(p ?? "")));
            }
            if (first == "content" && seg.Length >= 3)
            {
                string folder = string.Join("/", seg, 1, seg.Length - 2).ToLowerInvariant();
                if (folder == "produtos/logos" || folder == "banners" || folder == "devolucao")
                    return store.ContentFile(folder, seg[seg.Length - 1]) ?? Reply.NotFound();
            }
            return Reply.NotFound();
        }

        // ImportaDados.aspx: rmt=1 (URL lookup by token or company name), dpFile (package consumed),
        // cnpj (token e-mail request), otherwise the sync request PE=1&tkn&vs.
        private static string ImportaDados(Dictionary<string, string> form)
        {
            if (form.ContainsKey("rmt"))
            {
                if (form.TryGetValue("empNome", out string empNome))
                    return store.CompanyUrls(empNome);
                return store.TokenUrls(Get(form, "tkn"));
            }
            if (form.TryGetValue("dpFile", out string dpFile))
                return store.ReleasePackage(dpFile) ? "OK" : "Arquivo de sincronização desconhecido.";
            if (form.TryGetValue("cnpj", out string cnpj))
                return store.TokenEmail(cnpj, Get(form, "empCod"));
            return store.NewPackage(Get(form, "tkn"), Get(form, "vs"));
        }

        // SincronizaPedido.aspx: strEnvPedDevNF=1 in the query (invoice upload), or in the body
        // strEnvPed (order), strEnvPedDev (return) or strUpdPed (orders, items and invoices).
        private static string SincronizaPedido(Dictionary<string, string> query, byte[] body, string contentType)
        {
            if (Get(query, "strEnvPedDevNF") == "1")
            {
                // The one multipart/form-data part, "file", that WebClient.UploadFile sends.
                var content = new ByteArrayContent(body);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                HttpContent file = content.ReadAsMultipartAsync().Result.Contents.FirstOrDefault(c => c.Headers.ContentDisposition?.Name?.Trim('"') == "file");
                return store.ReceiveReturnInvoice(Get(query, "tkn"), Get(query, "devPedCod"), file?.Headers.ContentDisposition.FileName?.Trim('"'), file?.ReadAsByteArrayAsync().Result);
            }
            var form = Form(Encoding.UTF8.GetString(body));
            string tkn = Get(form, "tkn");
            if (form.TryGetValue("strEnvPed", out string pedido))
                return store.ReceiveOrder(tkn, pedido);
            if (form.TryGetValue("strEnvPedDev", out string devolucao))
                return store.ReceiveReturn(tkn, devolucao);
            if (form.TryGetValue("strUpdPed", out string upd))
                return store.OrderBlocks(tkn, upd);
            return "Requisição inválida.";
        }

        private static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out string v) ? v : "";

        // The app sends form values without URL-encoding them. strEnvPed and strEnvPedDev are always
        // the last field and may hold '&' or '=', so they take the whole rest of the body.
        internal static Dictionary<string, string> Form(string s)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in new[] { "strEnvPedDev", "strEnvPed" })
            {
                int i = s.StartsWith(key + "=") ? 0 : s.IndexOf("&" + key + "=");
                if (i < 0) continue;
                int start = i == 0 ? key.Length + 1 : i + key.Length + 2;
                d[key] = s.Substring(start);
                s = i == 0 ? "" : s.Substring(0, i);
                break;
            }
            foreach (string pair in s.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq);
                if (!d.ContainsKey(k)) d[k] = eq < 0 ? "" : pair.Substring(eq + 1);
            }
            return d;
        }
    }
}
