using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

/// <summary>
/// The replacement for the maker's web service (stubs/server) on a free loopback port, with a
/// fresh state folder, so each test class starts from the same sample data.
/// </summary>
public sealed class Server : IDisposable
{
    readonly Process process;
    readonly string state = Path.Combine(Path.GetTempPath(), "pe-server-" + Guid.NewGuid().ToString("N"));
    public string Url { get; }

    public Server()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";

        var dir = typeof(Server).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerDir").Value;
        process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "ReplacementServer.exe") + "\" " + port + " \"" + Path.Combine(dir, "data") + "\" \"" + state + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        if (!(process.StandardOutput.ReadLine() ?? "").Contains("listening"))
            throw new InvalidOperationException("the replacement server did not start");
    }

    /// <summary>What the server kept: a file of its state folder, or "" if there is none.</summary>
    public string State(string file)
    {
        var path = Path.Combine(state, file);
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public void Dispose()
    {
        try { process.Kill(); } catch (InvalidOperationException) { }
        try { Directory.Delete(state, true); } catch (IOException) { }
    }
}

/// <summary>
/// An app folder that has made its first sync with the replacement server, as a user does after
/// typing the token: the starting point of every screen's test.
/// </summary>
public sealed class SyncedApp : IDisposable
{
    public Server Server { get; } = new Server();
    public AppFolder App { get; }
    public string SyncOutput { get; }

    public SyncedApp()
    {
        App = new AppFolder(Server.Url);
        SyncOutput = App.Call("realizaSincronizacao", "DEMO-TOKEN");
    }

    public void Dispose()
    {
        App.Dispose();
        Server.Dispose();
    }
}
