// Stand-in for https://veltelin.com/wwflyers/: serves latest.json / latest-mac.json {version,url,sha256,notes,size} and the installer they name, on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class UpdateServer : IDisposable
{
    readonly TcpListener listener;
    readonly string file, name, manifest;
    public int Port { get; }
    public string ManifestUrl => "http://127.0.0.1:" + Port + "/latest.json";

    // port 0 = any free port. The hash is taken now; the file itself is read at each request.
    public static UpdateServer Start(int port, string version, string file) => new UpdateServer(port, version, file);

    UpdateServer(int port, string version, string file)
    {
        this.file = Path.GetFullPath(file);
        name = Path.GetFileName(file);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        manifest = "{\"version\":\"" + version + "\",\"url\":\"http://127.0.0.1:" + Port + "/" + Uri.EscapeDataString(name) +
                   "\",\"sha256\":\"" + Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))) +
                   "\",\"notes\":\"Stand-in build " + version + ".\",\"size\":" + new FileInfo(file).Length + "}";
        Task.Run(Accept);
    }

    async Task Accept()
    {
        while (true)
        {
            TcpClient c;
            try { c = await listener.AcceptTcpClientAsync(); } catch { return; }
            _ = Task.Run(() => { try { Serve(c); } catch (IOException) { } finally { c.Dispose(); } });
        }
    }

    void Serve(TcpClient c)
    {
        var s = c.GetStream();
        var r = new StreamReader(s, Encoding.ASCII);
        string[] req = (r.ReadLine() ?? "").Split(' ');
        while (!string.IsNullOrEmpty(r.ReadLine())) { }
        string path = req.Length > 1 ? Uri.UnescapeDataString(req[1].Split('?')[0]) : "";
        // The method and headers are read and ignored, and the query string is dropped, so a HEAD
        // request here gets the full body, whereas HTTP servers send none for HEAD; any other path
        // gets a 404 with an empty body.
        byte[] body = path == "/latest.json" || path == "/latest-mac.json" ? Encoding.UTF8.GetBytes(manifest)
                    : path == "/" + name ? File.ReadAllBytes(file) : null;
        var head = (body != null ? "HTTP/1.1 200 OK\r\nContent-Type: " + (path.EndsWith(".json") ? "application/json" : "application/octet-stream")
                                 : "HTTP/1.1 404 Not Found\r\nContent-Type: text/plain") +
                   "\r\nContent-Length: " + (body?.Length ?? 0) + "\r\nConnection: close\r\n\r\n";
        s.Write(Encoding.ASCII.GetBytes(head));
        if (body != null) s.Write(body);
    }

    public void Dispose() => listener.Stop();

    // UpdateServer <port> <version> <installer file>
    static int Main(string[] a)
    {
        if (a.Length < 3) { Console.Error.WriteLine("usage: UpdateServer <port> <version> <installer file>"); return 2; }
        using var s = Start(int.Parse(a[0]), a[1], a[2]);
        Console.WriteLine("update server: " + s.ManifestUrl + " -> " + a[1] + " (" + a[2] + "); Ctrl+C stops");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
