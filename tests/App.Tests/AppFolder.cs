using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// A fresh copy of the app's folder (the example PageCall beside the app) in a temporary
/// directory: the app keeps its database, logs and downloads there. Page calls run the example
/// as its own process, as the page would call the bound object; the output is what the page gets.
/// </summary>
public sealed class AppFolder : IDisposable
{
    public string Dir { get; } = Path.Combine(Path.GetTempPath(), "pe-app-" + Guid.NewGuid().ToString("N"));

    /// <param name="serverUrl">Where the app's config points urlWService and urlSistema.</param>
    public AppFolder(string serverUrl = null)
    {
        var source = typeof(AppFolder).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "PageCallDir").Value;
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // A run left in the build folder (its database, logs, downloads) is not part of the app;
            // the app's own content files (data/content) are.
            if (new[] { "data", "error_log" }.Contains(file.Substring(source.Length).Split('/', '\\')[0]) && !file.Substring(source.Length).StartsWith(Path.Combine("data", "content")))
                continue;
            var target = Path.Combine(Dir, file.Substring(source.Length));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        if (serverUrl != null)
            foreach (var config in Directory.GetFiles(Dir, "*.exe.config"))
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8765/", serverUrl));
    }

    /// <summary>Runs `mono PageCall.exe method args...` and returns what it printed.</summary>
    public string Call(string method, params object[] args)
    {
        return Run("PageCall.exe", 120, new[] { method }.Concat(args.Select(a => a is DateTime d ? d.ToString("yyyy-MM-dd") : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))).ToArray());
    }

    public string Run(string exe, int seconds, params string[] args)
    {
        var info = new ProcessStartInfo("mono", exe + " " + string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")))
        {
            WorkingDirectory = Dir,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using (var process = Process.Start(info))
        {
            var output = process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(seconds * 1000))
            {
                process.Kill();
                throw new TimeoutException(exe + " " + string.Join(" ", args) + " did not finish: " + output.Result);
            }
            return output.Result;
        }
    }

    /// <summary>Runs one query on the app's database, binding values to its ? in order, and returns the first column of every row.</summary>
    public object[] Query(string sql, params object[] values)
    {
        using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "data", "db.sqlite")))
        {
            connection.Open();
            var command = new SQLiteCommand(sql, connection);
            foreach (var value in values)
                command.Parameters.Add(new SQLiteParameter { Value = value });
            using (var reader = command.ExecuteReader())
            {
                var rows = new System.Collections.Generic.List<object>();
                while (reader.Read())
                    rows.Add(reader.GetValue(0));
                return rows.ToArray();
            }
        }
    }

    public void Dispose()
    {
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
