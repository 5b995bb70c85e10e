// Stand-in for the CQ author server (Sling/CRX with the two server packages), for running the connector without one.
// Minimal HTTP/1.1 plumbing: keep-alive, Content-Length/chunked bodies, urlencoded and multipart forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CQStandIn;

/// <summary>
/// A loopback-only HTTP/1.1 host. Start runs an accept thread that gives each connection its own
/// background thread. Serve reads requests in a loop until the client asks to close or an error
/// occurs. Parse fills a Req with the path, form pairs, multipart files and the Basic user, and the
/// handler's Resp is written back with a Content-Length. Stop closes the listener and every tracked
/// client.
/// </summary>
public sealed class Req
{
    public string Method, Path, User, ContentType = "";
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = [];
    public List<KeyValuePair<string, string>> Form = new(); // query string first, then form body
    public Dictionary<string, byte[]> Files = new();
    public string this[string name] => Form.FirstOrDefault(p => p.Key == name).Value;
}

public sealed class Resp
{
    public int Code; public string Type; public byte[] Body = [];
    public Dictionary<string, string> Headers = new();
    public Resp(int code, string body = null, string type = "application/json;charset=utf-8")
    { Code = code; Type = body == null ? null : type; if (body != null) Body = Encoding.UTF8.GetBytes(body); }
}

internal sealed class HttpHost
{
    readonly TcpListener listener;
    readonly Func<Req, Resp> handler;
    readonly HashSet<TcpClient> clients = new();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public HttpHost(int port, Func<Req, Resp> handler) { listener = new TcpListener(IPAddress.Loopback, port); this.handler = handler; }

    public void Start()
    {
        listener.Start(200);
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var c = listener.AcceptTcpClient();
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Stop();
        lock (clients) { foreach (var c in clients) c.Close(); clients.Clear(); }
    }

    void Serve(TcpClient c)
    {
        try
        {
            c.NoDelay = true;
            var ns = c.GetStream();
            var s = new BufferedStream(ns);
            string line;
            while ((line = ReadLine(s)) != null)
            {
                if (line.Length == 0) continue;
                var parts = line.Split(' ');
                if (parts.Length < 3) return;
                var r = new Req { Method = parts[0] };
                for (string h; !string.IsNullOrEmpty(h = ReadLine(s));)
                {
                    int i = h.IndexOf(':');
                    if (i > 0) r.Headers[h[..i].Trim()] = h[(i + 1)..].Trim();
                }
                // Unlike a full HTTP/1.1 server, which must decode Transfer-Encoding: chunked,
                // this stub does not read a chunked request body, and a request without
                // Content-Length gets an empty body.
                r.Body = r.Headers.TryGetValue("Content-Length", out var cl) ? ReadExact(s, int.Parse(cl)) : [];
                Resp resp;
                try { Parse(r, parts[1]); resp = handler(r); }
                catch (Exception e) { resp = new Resp(500, "{\"status\":\"error\",\"message\":" + Json.Q(e.Message) + "}"); }
                r.Headers.TryGetValue("Connection", out var conn);
                bool keep = !"close".Equals(conn, StringComparison.OrdinalIgnoreCase);
                var sb = new StringBuilder($"HTTP/1.1 {resp.Code} {Reason(resp.Code)}\r\n");
                if (resp.Type != null) sb.Append($"Content-Type: {resp.Type}\r\n");
                foreach (var h in resp.Headers) sb.Append($"{h.Key}: {h.Value}\r\n");
                sb.Append($"Content-Length: {resp.Body.Length}\r\nConnection: {(keep ? "keep-alive" : "close")}\r\n\r\n");
                ns.Write([.. Encoding.UTF8.GetBytes(sb.ToString()), .. resp.Body]); // not via s: it holds unread input
                if (!keep) break;
            }
        }
        catch (Exception) { }
        finally { lock (clients) clients.Remove(c); c.Close(); }
    }

    static string Reason(int code) => code switch
    {
        200 => "OK", 201 => "Created", 204 => "No Content", 400 => "Bad Request", 401 => "Unauthorized",
        404 => "Not Found", 405 => "Method Not Allowed", 409 => "Conflict", 412 => "Precondition Failed",
        423 => "Locked", _ => "Error"
    };

    static string ReadLine(Stream s)
    {
        var b = new List<byte>();
        for (int ch; (ch = s.ReadByte()) != '\n';)
        {
            if (ch < 0) return b.Count == 0 ? null : throw new IOException("eof");
            if (ch != '\r') b.Add((byte)ch);
        }
        return Encoding.UTF8.GetString(b.ToArray());
    }

    static byte[] ReadExact(Stream s, int n)
    {
        var buf = new byte[n];
        s.ReadExactly(buf, 0, n);
        return buf;
    }

    // Request target (origin or absolute form): path percent-decoded with '+' literal; query and forms decoded as form data.
    static void Parse(Req r, string target)
    {
        int i = target.IndexOf("://");
        if (i > 0) { int j = target.IndexOf('/', i + 3); target = j < 0 ? "/" : target[j..]; }
        int q = target.IndexOf('?');
        r.Path = Uri.UnescapeDataString(q < 0 ? target : target[..q]);
        if (q >= 0) AddForm(r, target[(q + 1)..]);
        r.Headers.TryGetValue("Content-Type", out var ct);
        r.ContentType = ct ?? "";
        if (r.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            AddForm(r, Encoding.UTF8.GetString(r.Body));
        else if (r.ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            Multipart(r, Regex.Match(r.ContentType, "boundary=\"?([^\";]+)").Groups[1].Value);
        if (r.Headers.TryGetValue("Authorization", out var auth) && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            try { r.User = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..].Trim())); } catch (FormatException) { }
        }
    }

    static void AddForm(Req r, string s)
    {
        foreach (var pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int e = pair.IndexOf('=');
            r.Form.Add(new(WebUtility.UrlDecode(e < 0 ? pair : pair[..e]), e < 0 ? "" : WebUtility.UrlDecode(pair[(e + 1)..])));
        }
    }

    static void Multipart(Req r, string boundary)
    {
        var b = Encoding.ASCII.GetBytes("--" + boundary);
        var body = r.Body;
        int pos = body.AsSpan().IndexOf(b);
        while (pos >= 0)
        {
            int start = pos + b.Length;
            if (start + 1 >= body.Length || body[start] == '-') break;
            start += 2;
            int next = body.AsSpan(start).IndexOf(b);
            if (next < 0) break;
            next += start;
            int hEnd = body.AsSpan(start).IndexOf("\r\n\r\n"u8) + start;
            var hdr = Encoding.UTF8.GetString(body, start, hEnd - start);
            var data = body[(hEnd + 4)..(next - 2)];
            var name = Regex.Match(hdr, "\\bname=\"([^\"]*)\"").Groups[1].Value;
            if (Regex.IsMatch(hdr, "filename=")) r.Files[name] = data;
            else r.Form.Add(new(name, Encoding.UTF8.GetString(data)));
            pos = next;
        }
    }
}
