// Replacement for the maker's web service: its data. The sample data is read from the data folder
// on every request (blocks/NN_Table.txt, one row a line, columns separated by '|', dates written
// as {m-N} / {d-N} relative to the request); orders and returns it accepts are kept as files in
// the state folder and are sent back in blocks 24/25 and 44/45 on every later sync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ReplacementServer
{
    internal sealed class Store
    {
        private const string C = "#S!C#", P = "#S!P#", T = "#S!T#";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Regex DateToken = new Regex(@"\{(?:m([+-]\d+))?(?:d([+-]\d+))?(?::([^}]*))?\}");
        private readonly string data, orders, returns, baseUrl;
        // Packages announced by the sync request and not yet acknowledged: name -> token.
        private readonly Dictionary<string, string> pending = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int sequence;

        public Store(string dataDir, string stateDir, string baseUrl)
        {
            data = dataDir;
            orders = Path.Combine(stateDir, "pedidos");
            returns = Path.Combine(stateDir, "devolucoes");
            this.baseUrl = baseUrl;
            Directory.CreateDirectory(orders);
            Directory.CreateDirectory(returns);
        }

        // ---- sample data ----

        private SortedDictionary<int, string> BlockFiles()
        {
            var files = new SortedDictionary<int, string>();
            foreach (string f in Directory.GetFiles(Path.Combine(data, "blocks"), "*.txt"))
            {
                string n = Path.GetFileName(f).Split('_')[0];
                if (int.TryParse(n, out int block)) files[block] = f;
            }
            return files;
        }

        private List<string[]> Rows(int block)
        {
            BlockFiles().TryGetValue(block, out string file);
            return file == null ? new List<string[]>() : ReadRows(file).ToList();
        }

        private static IEnumerable<string[]> ReadRows(string file)
        {
            DateTime day = DateTime.Today.AddHours(10);
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string expanded = DateToken.Replace(line, m =>
                {
                    if (!m.Groups[1].Success && !m.Groups[2].Success) return m.Value;
                    DateTime d = day.AddMonths(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0)
                                    .AddDays(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0);
                    return d.ToString(m.Groups[3].Success ? m.Groups[3].Value : "yyyy-MM-dd HH:mm:ss", Inv);
                });
                yield return expanded.Split('|');
            }
        }

        private Dictionary<string, long> Tokens()
        {
            var tokens = new Dictionary<string, long>();
            foreach (string line in File.ReadAllLines(Path.Combine(data, "tokens.txt"), Encoding.UTF8))
            {
                string[] t = line.Split('|');
                if (line.StartsWith("#") || t.Length < 2) continue;
                if (long.TryParse(t[1].Trim(), out long cli)) tokens[t[0].Trim()] = cli;
            }
            return tokens;
        }

        private long ClientOfToken(string token)
        {
            return token != null && Tokens().TryGetValue(token.Trim(), out long cli) ? cli : 0;
        }

        private string EmpCod => Rows(1).Select(r => r[1]).FirstOrDefault() ?? "0";

        private bool Known(int block, int col, string value) => Rows(block).Any(r => r.Length > col && r[col] == value);

        // ---- ImportaDados.aspx ----

        public string TokenUrls(string token)
        {
            return ClientOfToken(token) > 0 ? "OK#" + baseUrl + "#" + baseUrl : "Token inválido.";
        }

        public string CompanyUrls(string empNome)
        {
            // A single-company server: every installation folder name belongs to its company.
            return string.IsNullOrWhiteSpace(empNome) ? "Empresa não informada." : "OK#" + baseUrl + "#" + baseUrl + "#" + EmpCod;
        }

        public string TokenEmail(string cnpj, string empCod)
        {
            if (empCod.Trim() != EmpCod) return "Empresa não encontrada.";
            string digits = new string((cnpj ?? "").Where(char.IsDigit).ToArray());
            string[] cliente = Rows(3).FirstOrDefault(r => digits.Length > 0 && new string(r[3].Where(char.IsDigit).ToArray()) == digits);
            if (cliente == null) return "CNPJ não cadastrado.";
            if (!Tokens().ContainsValue(long.Parse(cliente[0]))) return "CNPJ sem acesso liberado ao Pedido Eletrônico.";
            return "OK#" + cliente[11];
        }

        public string NewPackage(string token, string vs)
        {
            if (string.IsNullOrWhiteSpace(token)) return "Token não informado.";
            if (ClientOfToken(token) == 0) return "Token inválido. Verifique o token informado ou solicite um novo.";
            string safe = new string(token.Where(ch => char.IsLetterOrDigit(ch) || ch == '-').ToArray());
            string name = "sync_" + safe + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", Inv) + "_" + (++sequence) + ".zip";
            pending[name] = token.Trim() + "\n" + vs;
            return "OK#1#" + name;
        }

        public bool ReleasePackage(string name) => pending.Remove(name ?? "");

        // ---- sync_files/<zip>: one root .txt of the same name, one block a line ----

        public byte[] BuildPackage(string name)
        {
            if (!pending.TryGetValue(name, out string request)) return null;
            string[] req = request.Split('\n');
            var lines = new List<string>();
            foreach (int block in BlockFiles().Keys)
            {
                List<string[]> rows = Rows(block);
                if (block == 1)
                    foreach (string[] r in rows)
                    {
                        r[0] = ClientOfToken(req[0]).ToString(Inv);
                        if (int.TryParse(req[1], out int vs)) r[14] = vs.ToString(Inv);
                    }
                lines.Add(block + T + string.Join(P, rows.Select(r => string.Join(C, r)).Concat(StateRows(block))));
            }
            byte[] text = Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n");
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (Stream s = zip.CreateEntry(Path.GetFileNameWithoutExtension(name) + ".txt").Open())
                    s.Write(text, 0, text.Length);
                return ms.ToArray();
            }
        }

        // Rows kept in the state folder: each file holds lines "<block>#S!T#<row>".
        private IEnumerable<string> StateRows(int block)
        {
            string dir = block == 24 || block == 25 ? orders : block == 44 || block == 45 ? returns : null;
            if (dir == null) yield break;
            foreach (string f in Directory.GetFiles(dir, "*.txt").OrderBy(f => f))
                foreach (string line in File.ReadAllLines(f, Encoding.UTF8))
                    if (line.StartsWith(block + T)) yield return line.Substring((block + T).Length);
        }

        private List<string[]> AllRows(int block) =>
            Rows(block).Select(r => string.Join(C, r)).Concat(StateRows(block)).Select(r => r.Split(new[] { C }, StringSplitOptions.None)).ToList();

        // ---- SincronizaPedido.aspx ----

        public string OrderBlocks(string token, string strUpdPed)
        {
            if (ClientOfToken(token) == 0) return "Token inválido.";
            HashSet<string> only = string.IsNullOrWhiteSpace(strUpdPed) ? null
                : new HashSet<string>(strUpdPed.Split(',').Select(s => s.Trim()));
            var sb = new StringBuilder("OK");
            foreach (var b in new[] { Tuple.Create(24, 1), Tuple.Create(25, 0), Tuple.Create(32, 1) })
            {
                var rows = AllRows(b.Item1).Where(r => only == null || only.Contains(r[b.Item2]));
                sb.Append("#S!L#").Append(b.Item1).Append(T).Append(string.Join(P, rows.Select(r => string.Join(C, r))));
            }
            return sb.ToString();
        }

        public string ReceiveOrder(string token, string payload)
        {
            if (ClientOfToken(token) == 0) return "Token inválido.";
            try
            {
                List<string[]> recs = Records(payload);
                string[] h = recs.FirstOrDefault(r => r[0] == "0");
                if (h == null || h.Length < 22) return "Pedido inválido: cabeçalho ausente ou incompleto.";
                var items = recs.Where(r => r[0] == "1").ToList();
                if (items.Count == 0) return "Pedido sem itens.";
                if (items.Any(i => i.Length < 16)) return "Pedido inválido: item incompleto.";
                if (!Known(3, 0, Num(h[2]))) return "Cliente " + h[2] + " não encontrado.";
                if (!Known(8, 0, Num(h[3]))) return "Filial " + h[3] + " não encontrada.";
                string missing = items.Select(i => Num(i[1])).FirstOrDefault(p => !Known(6, 0, p));
                if (missing != null) return "Produto " + missing + " não encontrado.";

                long code = Existing(orders, h[1]) ?? Next(AllRows(24).Select(r => r[1]));
                string head = string.Join(C, code, code, Date(h[6]), 1, Num(h[2]), Num(h[3]), Num(h[4]), Num(h[9]), "",
                    Dec(h[11]), Dec(h[12]), Dec(h[13]), Dec(h[14]), Dec(h[15]), Dec(h[18]), 0, 0,
                    Clean(WebUtility.UrlDecode(h[19])), h[20].Length > 0 ? Num(h[20]) : "0", "", "", "", "", "");
                var lines = new List<string> { "24" + T + head };
                foreach (string[] i in items)
                    lines.Add("25" + T + string.Join(C, code, Num(i[1]), Num(i[4]), Dec(i[5]), Dec(i[6]), Dec(i[7]), Dec(i[8]),
                        Dec(i[10]), Dec(i[11]), Dec(i[12]), Dec(i[13]), Dec(i[14]), Dec(i[9]), Dec(i[15]), Num(i[3]), 0, 0, 0));
                File.WriteAllLines(Path.Combine(orders, code + ".txt"), lines, new UTF8Encoding(false));
                return code.ToString(Inv);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                return "Pedido inválido: " + ex.Message;
            }
        }

        public string ReceiveReturn(string token, string payload)
        {
            if (ClientOfToken(token) == 0) return "Token inválido.";
            try
            {
                List<string[]> recs = Records(payload);
                string[] h = recs.FirstOrDefault(r => r[0] == "0");
                if (h == null || h.Length < 7) return "Devolução inválida: cabeçalho ausente ou incompleto.";
                var items = recs.Where(r => r[0] == "1").ToList();
                if (items.Count == 0) return "Devolução sem itens.";
                if (items.Any(i => i.Length < 5)) return "Devolução inválida: item incompleto.";
                if (!Known(43, 0, Num(h[2]))) return "Motivo de devolução " + h[2] + " não encontrado.";
                if (!AllRows(24).Any(r => r[1] == Num(h[3]))) return "Pedido " + h[3] + " não encontrado.";
                string missing = items.Select(i => Num(i[1])).FirstOrDefault(p => !Known(6, 0, p));
                if (missing != null) return "Produto " + missing + " não encontrado.";

                long code = Existing(returns, h[1]) ?? Next(AllRows(44).Select(r => r[0]));
                // No one reviews requests here: each is approved at once (status 2, awaiting the invoice).
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                var lines = new List<string> { "44" + T + string.Join(C, code, Num(h[2]), Num(h[3]), Date(h[4]), Dec(h[5]), 2, 1, 1, now, "Solicitação aprovada", 0, 0, "", "") };
                foreach (string[] i in items)
                    lines.Add("45" + T + string.Join(C, code, Num(i[1]), Dec(i[2]), Num(i[3]), Dec(i[4])));
                File.WriteAllLines(Path.Combine(returns, code + ".txt"), lines, new UTF8Encoding(false));
                return code.ToString(Inv);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                return "Devolução inválida: " + ex.Message;
            }
        }

        public string ReceiveReturnInvoice(string token, string devPedCod, string fileName, byte[] file)
        {
            if (ClientOfToken(token) == 0) return "Token inválido.";
            string path = long.TryParse(devPedCod, out long code) && code > 0 ? Path.Combine(returns, code + ".txt") : null;
            if (path == null || !File.Exists(path)) return "Devolução " + devPedCod + " não encontrada.";
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            string[] head = lines[0].Substring(("44" + T).Length).Split(new[] { C }, StringSplitOptions.None);
            if (head[5] != "2" && head[5] != "3") return "Devolução " + code + " não aguarda nota fiscal.";
            if (file == null || file.Length == 0) return "Arquivo da nota fiscal não recebido.";
            string safe = new string(Path.GetFileName(fileName ?? "").Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch).ToArray());
            File.WriteAllBytes(Path.Combine(returns, code + "_nf_" + (safe.Length > 0 ? safe : "nota")), file);
            head[5] = "3";
            lines[0] = "44" + T + string.Join(C, head);
            File.WriteAllLines(path, lines, new UTF8Encoding(false));
            return code.ToString(Inv);
        }

        // ---- Content files and the quotation page ----

        public Reply ContentFile(string folder, string name)
        {
            if (name != Path.GetFileName(name) || name.StartsWith(".")) return null;
            string path = Path.Combine(data, "Content", folder.Replace('/', Path.DirectorySeparatorChar), name);
            if (!File.Exists(path)) return null;
            string ext = Path.GetExtension(name).ToLowerInvariant();
            string type = ext == ".png" ? "image/png" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : ext == ".gif" ? "image/gif"
                : ext == ".pdf" ? "application/pdf" : ext == ".txt" ? "text/plain; charset=utf-8" : "application/octet-stream";
            return new Reply { ContentType = type, Body = File.ReadAllBytes(path) };
        }

        public string CotacaoPage(string p) =>
            File.ReadAllText(Path.Combine(data, "Cotacao", "Redirect.html"), Encoding.UTF8).Replace("{p}", WebUtility.HtmlEncode(p));

        // ---- payload helpers ----

        // "field;s;;field;s;;last;p;;" records, as the app writes them.
        private static List<string[]> Records(string payload) =>
            payload.Split(new[] { ";p;;" }, StringSplitOptions.RemoveEmptyEntries)
                   .Select(r => r.Split(new[] { ";s;;" }, StringSplitOptions.None)).ToList();

        private static long? Existing(string dir, string code) =>
            long.TryParse(code, out long c) && c > 0 && File.Exists(Path.Combine(dir, c + ".txt")) ? c : (long?)null;

        private static long Next(IEnumerable<string> codes) =>
            codes.Select(c => long.TryParse(c, out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1;

        private static string Num(string s)
        {
            if (!long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out long n)) throw new FormatException("número '" + s + "'.");
            return n.ToString(Inv);
        }

        private static string Dec(string s)
        {
            if (!decimal.TryParse(s.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Inv, out decimal d))
                throw new FormatException("valor '" + s + "'.");
            return d.ToString(Inv);
        }

        // The app writes dates as dd/MM/yyyy HH:mm in its current culture; the loader wants ISO.
        private static string Date(string s)
        {
            Match m = Regex.Match(s, @"^\s*(\d{1,2})\D(\d{1,2})\D(\d{4})\D+(\d{1,2})\D(\d{2})");
            if (m.Success)
                return new DateTime(int.Parse(m.Groups[3].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value),
                    int.Parse(m.Groups[4].Value), int.Parse(m.Groups[5].Value), 0).ToString("yyyy-MM-dd HH:mm:ss", Inv);
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out DateTime d)) return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
            throw new FormatException("data '" + s + "'.");
        }

        // Values travel inside the package's separators, so those and line breaks are removed.
        private static string Clean(string s) => Regex.Replace(s ?? "", @"#S!|[\r\n]", "");
    }
}
