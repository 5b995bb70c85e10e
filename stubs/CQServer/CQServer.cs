// Stand-in for the CQ author server (Sling/CRX with the two server packages), for running the connector without one.
// Answers the requests the connector sends (login, node JSON, Sling posts, WebDAV locks and labels, versions, queries,
// the packages' endpoints and the package list); every answer is computed from the Repo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using static CQStandIn.Json;

namespace CQStandIn;

public sealed class CQServer : IDisposable
{
    readonly Repo repo = new();
    readonly Dictionary<string, string> users;
    readonly bool packages;
    readonly HttpHost host;
    readonly object sync = new();
    readonly Dictionary<string, Review> reviews = new();
    sealed class Review { public int Status; public List<Comment> Comments = new(); }
    sealed class Comment { public string Id, Text, Author, Created, Status = "open"; public List<string[]> Replies = new(); }

    public string Workspace { get; } = "crx.default";
    public int Port => host.Port;

    /// <param name="users">user id -> password (default admin/admin)</param>
    /// <param name="packages">false: /bin/publishlistener, /bin/referencelistener and /bin/fmdita/versioncontrol answer 404 and the package list is empty</param>
    public CQServer(int port = 4502, IDictionary<string, string> users = null, bool packages = true)
    {
        this.users = new(users is { Count: > 0 } ? users : new Dictionary<string, string> { ["admin"] = "admin" });
        this.packages = packages;
        host = new HttpHost(port, Handle);
        Seed();
    }

    public CQServer Start() { host.Start(); return this; }
    public void Stop() => host.Stop();
    public void Dispose() => Stop();

    // ---- helpers for tests
    public bool Exists(string path) { lock (sync) return repo.Find(path) != null; }
    public object GetProperty(string path, string name) { lock (sync) return repo.Find(path)?.P.GetValueOrDefault(name); }
    public byte[] GetFileContent(string path) { lock (sync) return repo.Find(path) is { } n ? Repo.DataNode(n)?.P["jcr:data"] as byte[] : null; }
    public string GetLockOwner(string path) { lock (sync) return repo.Find(path) is { Lock: not null } n ? n.S("jcr:lockOwner") : null; }
    public string[] GetVersionNames(string path)
    { lock (sync) return repo.Find(path) is { } n && repo.History(n) is { } h ? Repo.Versions(h).Skip(1).Select(v => v.Name).ToArray() : []; }

    void Seed()
    {
        var r = repo.Root;
        r.P["jcr:primaryType"] = "rep:root"; r.P["jcr:mixinTypes"] = new[] { "rep:AccessControllable" };
        r.P["sling:resourceType"] = "sling:redirect"; r.P["sling:target"] = "/index.html";
        r.Add("jcr:system", "rep:system").Add("jcr:versionStorage", "rep:versionStorage");
        var admin = users.Keys.First();
        r.Add("content", "sling:OrderedFolder", admin).Add("dam", "sling:OrderedFolder", admin).Add("jcr:content", "nt:unstructured");
        var e = repo.Ensure("/home/groups/e", null, _ => "rep:AuthorizableFolder").Add("everyone", "rep:Group");
        e.P["rep:authorizableId"] = e.P["rep:principalName"] = "everyone";
        e.Add("preferences", "nt:unstructured");
        foreach (var u in users.Keys)
        {
            var n = repo.Ensure($"/home/users/{u[0]}", null, _ => "rep:AuthorizableFolder").Add(u, "rep:User");
            n.P["rep:authorizableId"] = n.P["rep:principalName"] = u;
            n.Add("preferences", "nt:unstructured");
        }
    }

    /// <summary>
    /// Every error here gets this small JSON body, while real Sling usually answers errors with an
    /// HTML error page.
    /// </summary>
    static Resp R(int code, string msg = null) => new(code, "{\"status\":" + code + ",\"message\":" + Q(msg ?? "") + "}");
    static Resp Ok(string json) => new(200, json);

    Resp Handle(Req r)
    {
        int c = r.User?.IndexOf(':') ?? -1;
        if (c <= 0 || !users.TryGetValue(r.User[..c], out var pw) || pw != r.User[(c + 1)..])
        {
            var x = R(401, "unauthorized");
            x.Headers["WWW-Authenticate"] = "Basic realm=\"Sling (Development)\"";
            return x;
        }
        r.User = r.User[..c];
        lock (sync) return Route(r);
    }

    Resp Route(Req r)
    {
        string p = r.Path, m = r.Method;
        if (p.StartsWith("/crx/server"))
        {
            var pre = "/crx/server/" + Workspace + "/jcr:root";
            if (p != pre && !p.StartsWith(pre + "/")) return R(404);
            p = p.Length == pre.Length ? "/" : p[pre.Length..];
            return m == "LOCK" ? Lock(r, p) : Unlock(r, p);
        }
        if (!packages && p is "/bin/publishlistener" or "/bin/referencelistener" or "/bin/fmdita/versioncontrol") return R(404);
        switch (p)
        {
            case "/bin/security/authorizables.json": return Authorizables(r);
            case "/bin/publishlistener": return Publish(r);
            case "/bin/referencelistener": return m == "POST" ? CheckIn(r) : R(405);
            case "/bin/fmdita/versioncontrol": return VersionControl(r);
            case "/bin/querybuilder.json": return Query(r);
            // The listing is fixed and the cmd parameter is not read. With packages on, it names
            // only the one package, at version 1.0 and unpacked at the time of the request. The
            // real package manager lists every installed package with its own version and unpack
            // time.
            case "/crx/packmgr/service.jsp": return new(200, packages ? "<packages><package><name>fmdita-publishlistener</name><version>1.0</version><lastUnpacked>"
                + Ecma(DateTime.UtcNow) + "</lastUnpacked></package></packages>" : "<packages/>", "text/xml");
        }
        return m switch
        {
            "GET" => Get(p), "POST" => Post(r, p), "PUT" => Put(r, p), "DELETE" => Delete(r, p), "LABEL" => Label(r, p),
            _ => R(405)
        };
    }

    // ---- A.2
    Resp Authorizables(Req r)
    {
        var f = r["filter"] ?? "";
        var list = (repo.Find("/home")?.All() ?? []).Where(n => n.Type is "rep:User" or "rep:Group")
            .Where(n => n.S("rep:authorizableId").Contains(f, StringComparison.OrdinalIgnoreCase) || n.S("rep:principalName").Contains(f, StringComparison.OrdinalIgnoreCase))
            .OrderBy(n => n.S("rep:authorizableId") == f ? 0 : 1).ThenBy(n => n.S("rep:authorizableId"), StringComparer.Ordinal)
            .Select(n => "{" + string.Join(",", Prop("type", n.Type == "rep:User" ? "user" : "group"),
                Prop("principal", n.S("rep:principalName")), Prop("home", n.Path)) + "}").ToList();
        return Ok("{\"authorizables\":[" + string.Join(",", list) + "]}");
    }

    // ---- B: Sling GET (node/property JSON, .version.json, file download)
    (Node, string, string) Resolve(string path)
    {
        string cand = path, rest = "";
        while (true)
        {
            if (repo.Find(cand) is { } n) return (n, null, rest);
            var name = Repo.NameOf(cand);
            if (name != "" && repo.Find(Repo.ParentPath(cand)) is { } par && par.P.ContainsKey(name)) return (par, name, rest);
            int dot = cand.LastIndexOf('.');
            if (dot <= cand.LastIndexOf('/')) return (null, null, rest);
            rest = cand[dot..] + rest;
            cand = cand[..dot];
        }
    }

    Resp Get(string path)
    {
        var (n, prop, rest) = Resolve(path);
        if (n == null && path.EndsWith("/original") && repo.Find(Repo.ParentPath(path)) is { Type: "nt:frozenNode" } f) (n, rest) = (f, "");
        if (n == null) return R(404, "no such item");
        if (rest == "")
        {
            var d = prop == null ? Repo.DataNode(n) : null;
            return d == null ? R(404, "not a file") : new Resp(200) { Body = (byte[])d.P["jcr:data"], Type = d.S("jcr:mimeType") ?? "application/octet-stream" };
        }
        if (!rest.EndsWith(".json")) return R(404);
        var sel = rest.Length > 5 ? rest[1..^5] : "";
        if (prop != null) return Ok("{" + Prop(prop, n.P[prop]) + "}");
        if (sel == "version") return VersionList(n);
        int depth = sel is "" ? 0 : sel is "infinity" ? -1 : int.TryParse(sel, out var dd) && dd >= 0 ? dd : -2;
        if (depth == -2) return R(404, "unsupported selector");
        var sb = new StringBuilder();
        Json.Node(sb, n, depth);
        return Ok(sb.ToString());
    }

    Resp VersionList(Node n)
    {
        var h = repo.History(n);
        var items = h == null ? [] : Repo.Versions(h).Skip(1).Select(v =>
        {
            var id = v.S("jcr:uuid");
            var asset = v.Kid("jcr:frozenNode")?.S("jcr:frozenPrimaryType") == "dam:Asset";
            return "{" + string.Join(",", Prop("version", v.Name), Prop("id", id), Prop("comment", v.S("cq:versionComment") ?? ""),
                Prop("renditionsPath", v.Path + "/jcr:frozenNode" + (asset ? "/jcr:content/renditions" : ""))) + "}";
        });
        return Ok("{\"versions\":[" + string.Join(",", items) + "]}");
    }

    // ---- C: Sling POST (modify, copy/move)
    Resp Post(Req r, string path)
    {
        var op = r[":operation"];
        if (op is "copy" or "move") return CopyMove(r, path, op == "move");
        if (op != null) return R(400, "unsupported operation");
        return Modify(r, Repo.Normalize(path));
    }

    Resp Modify(Req r, string target)
    {
        static bool Rel(string k) => k.StartsWith("./") || k.StartsWith("../") || k.StartsWith("/");
        var ps = r.Form.Where(kv => kv.Key != "" && kv.Key != "_charset_" && !kv.Key.StartsWith(':')).ToList();
        if (ps.Any(kv => Rel(kv.Key))) ps = ps.Where(kv => Rel(kv.Key)).ToList();
        var items = ps.GroupBy(kv => kv.Key).Select(g =>
        {
            var full = Repo.Normalize(g.Key.StartsWith('/') ? g.Key : target + "/" + g.Key);
            return (node: Repo.ParentPath(full), name: Repo.NameOf(full), vals: g.Select(x => x.Value).ToArray());
        }).ToList();
        var types = new Dictionary<string, string>();
        foreach (var i in items.Where(i => i.name == "jcr:primaryType" && i.vals[0] != "")) types[i.node] = i.vals[0];
        foreach (var np in items.Select(i => i.node).Append(target))
            if (repo.Find(np) is { Lock: not null } ln && ln.S("jcr:lockOwner") != r.User) return R(423, "locked");
        bool created = repo.Find(target) == null;
        repo.Ensure(target, r.User, types.GetValueOrDefault);
        foreach (var (np, name, vals) in items)
        {
            var n = repo.Ensure(np, r.User, types.GetValueOrDefault);
            if (Repo.Protected.Contains(name)) continue;
            if (name == "jcr:mixinTypes")
            {
                var add = vals.Where(v => v != "").Except(n.Mixins).ToArray();
                n.P[name] = n.Mixins.Concat(add).ToArray();
                if (add.Contains("mix:versionable")) repo.InitVersioning(n, r.User);
            }
            else if (vals.Length == 1 && vals[0] == "") n.P.Remove(name);
            else n.P[name] = vals.Length == 1 ? vals[0] : vals;
        }
        // The answer is the JSON status with the target path as its message. Sling's POST servlet
        // answers with an HTML status page unless JSON is asked for, and its JSON answer carries
        // fields such as status.code, path and changes.
        return R(created ? 201 : 200, target);
    }

    Resp CopyMove(Req r, string path, bool move)
    {
        var s = repo.Find(path);
        if (s == null) return R(404, "missing source");
        var dest = r[":dest"];
        if (string.IsNullOrEmpty(dest)) return R(400, "missing :dest");
        bool slash = dest.EndsWith('/');
        dest = Repo.Normalize(dest.StartsWith('/') ? dest : Repo.ParentPath(s.Path) + "/" + dest);
        if (slash) dest = dest.TrimEnd('/') + "/" + s.Name;
        var old = repo.Find(dest);
        var parent = repo.Find(Repo.ParentPath(dest));
        if (s == repo.Root || dest == "/" || dest == s.Path || dest.StartsWith(s.Path + "/") || s.Path.StartsWith(dest + "/")) return R(409, "invalid destination");
        if (old != null && (slash || r[":replace"] != "true")) return R(412, "destination exists");
        if (parent == null) return R(412, "parent of destination does not exist");
        if ((move && Repo.LockedByOther(s, r.User)) || (old != null && Repo.LockedByOther(old, r.User))) return R(423, "locked");
        if (old != null) old.Parent.K.Remove(old.Name);
        if (move)
        {
            s.Parent.K.Remove(s.Name);
            s.Name = Repo.NameOf(dest); s.Parent = parent; parent.K[s.Name] = s;
        }
        else repo.Copy(s, parent, Repo.NameOf(dest), false, r.User);
        return R(old == null ? 201 : 200, dest);
    }

    // ---- D/E: PUT file, referencelistener check-in, DELETE
    Resp Put(Req r, string path)
    {
        int code = repo.WriteFile(path, r.Body, r.User, out var n);
        if (code == 200 && !packages && n.Is("mix:versionable")) repo.CreateVersion(n, "", r.User);
        return R(code, path);
    }

    Resp CheckIn(Req r)
    {
        var path = r["path"];
        int code = repo.WriteFile(path, r.Files["file"], r.User, out var n);
        if (code >= 300) return R(code, path);
        var ver = repo.CreateVersion(n, r["comment"], r.User).Name;
        return Ok("{" + string.Join(",", Prop("status", "success"), Prop("path", n.Path), Prop("version", ver)) + "}");
    }

    Resp Delete(Req r, string path)
    {
        var n = repo.Find(path);
        if (n == null) return R(404);
        if (n == repo.Root) return R(409);
        if (Repo.LockedByOther(n, r.User)) return R(423, "locked");
        n.Parent.K.Remove(n.Name);
        return new Resp(204);
    }

    // ---- F/G: WebDAV LOCK/UNLOCK/LABEL and /bin/fmdita/versioncontrol
    Resp Lock(Req r, string path)
    {
        var n = repo.Find(path);
        if (n == null) return R(404);
        if (n.Lock != null) return R(423, "locked");
        Repo.SetLock(n, r.User);
        var resp = R(200);
        // The lock-request body, Depth and Timeout are not read. The answer body is this JSON
        // rather than the lockdiscovery XML that an RFC 4918 LOCK answer carries, so the token
        // comes back only in the Lock-Token header.
        resp.Headers["Lock-Token"] = "<" + n.Lock + ">";
        return resp;
    }

    Resp Unlock(Req r, string path)
    {
        var n = repo.Find(path);
        if (n == null) return R(404);
        if (n.Lock == null) return R(409, "not locked");
        // RFC 4918: the Lock-Token header is a Coded-URL, the token inside angle brackets.
        var token = (r.Headers.GetValueOrDefault("Lock-Token") ?? "").Trim();
        if (!token.StartsWith('<') || !token.EndsWith('>')) return R(400, "Lock-Token must be a Coded-URL");
        if (token[1..^1] != n.Lock) return R(412, "lock token mismatch");
        Repo.Unlock(n);
        return new Resp(204);
    }

    Resp Label(Req r, string path)
    {
        var n = repo.Find(path);
        if (n == null) return R(404);
        var m = Regex.Match(Encoding.UTF8.GetString(r.Body), @"<(?:\w+:)?set>\s*<(?:\w+:)?label-name>(.*?)</", RegexOptions.Singleline);
        // Only a set element is understood here. The add and remove forms that RFC 3253 LABEL also
        // defines get 400.
        if (!m.Success || n.Type != "nt:version") return R(400, "bad label request");
        n.Parent.Kid("jcr:versionLabels").P[WebUtility.HtmlDecode(m.Groups[1].Value.Trim())] = n.S("jcr:uuid");
        return R(200);
    }

    Resp VersionControl(Req r)
    {
        var fp = r["filePath"] ?? r["files"];
        var n = string.IsNullOrEmpty(fp) ? null : repo.Find(fp);
        var owner = n?.Lock != null ? n.S("jcr:lockOwner") : "";
        switch (r["operation"])
        {
            case "lockstatus":
                return Ok(n == null ? "{\"status\":\"error\"}" : "{" + string.Join(",", Prop("status", owner == "" ? "unlocked" : "locked"),
                    Prop("owner", owner), Prop("currentuser", r.User)) + "}");
            case "lockfile":
                if (string.IsNullOrEmpty(fp)) return R(400, "filePath required");
                if (n == null) return R(404);
                if (owner != "" && owner != r.User) return R(423, "locked by " + owner);
                if (owner == "") Repo.SetLock(n, r.User);
                return Ok("{\"status\":\"locked\",\"owner\":" + Q(r.User) + "}");
            case "unlockfile":
                if (n == null) return R(string.IsNullOrEmpty(fp) ? 400 : 404);
                if (owner != "" && owner != r.User) return R(423, "locked by " + owner);
                if (owner != "") Repo.Unlock(n);
                return Ok("{\"status\":\"unlocked\"}");
        }
        return R(400, "unknown operation");
    }

    // ---- H/I/J.1/K.1: /bin/publishlistener
    Resp Publish(Req r)
    {
        if (r.Form.Count == 0) return R(200);
        var op = r["operation"] ?? r[":operation"];
        if (op == "visit") return Visit(r);
        if (op == "SEARCH_EX") return SearchEx(r);
        if (op == "REVIEWSTATUS")
        {
            try
            {
                return Ok("[" + string.Join(",", JsonDocument.Parse(r["topics"] ?? "").RootElement.EnumerateArray()
                    .Select(t => reviews.GetValueOrDefault(Repo.Normalize(t.GetString()))?.Status ?? 0)) + "]");
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException) { return R(400, "bad topics"); }
        }
        if (op is not ("REVIEW" or "COMMENTS" or "ADDCOMMENT" or "ADDREPLY" or "COMMENTSTATUSCHANGE")) return R(400, "unknown operation");
        var src = r["source"];
        if (string.IsNullOrEmpty(src) || repo.Find(src) == null) return R(404, "no such source");
        src = Repo.Normalize(src);
        if (!reviews.TryGetValue(src, out var rv)) reviews[src] = rv = new Review();
        var c = rv.Comments.FirstOrDefault(x => x.Id == r["commentId"]);
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        switch (op)
        {
            case "REVIEW": rv.Status = 1; return Ok("{\"status\":\"success\"}");
            case "COMMENTS":
                return Ok("[" + string.Join(",", rv.Comments.Select(x => "{" + string.Join(",", Prop("commentId", x.Id), Prop("comment", x.Text),
                    Prop("author", x.Author), Prop("created", x.Created), Prop("status", x.Status)) + ",\"replies\":[" + string.Join(",",
                    x.Replies.Select(y => "{" + string.Join(",", Prop("reply", y[0]), Prop("author", y[1]), Prop("created", y[2])) + "}")) + "]}")) + "]");
            case "ADDCOMMENT":
                if (string.IsNullOrEmpty(r["comment"])) return R(400, "empty comment");
                rv.Comments.Add(c = new Comment { Id = (rv.Comments.Count + 1).ToString(), Text = r["comment"], Author = r.User, Created = now });
                return Ok("{\"commentId\":" + Q(c.Id) + "}");
            default:
                if (c == null) return R(404, "no such comment");
                if (op == "ADDREPLY") c.Replies.Add([r["reply"] ?? "", r.User, now]);
                else c.Status = r["status"] ?? "";
                return Ok("{\"status\":\"success\"}");
        }
    }

    Resp Visit(Req r)
    {
        bool bfs = r["traverse"] == "bfs";
        var root = string.IsNullOrEmpty(r["root"]) ? null : repo.Find(r["root"]);
        if (root == null) return R(404, "no such root");
        List<string> paths = [root.Path], missing = [];
        var queue = new Queue<Node>([root]);
        while (queue.Count > 0)
            foreach (var rp in Refs(queue.Dequeue()))
            {
                var t = repo.Find(rp);
                if (t == null) { if (!missing.Contains(rp)) missing.Add(rp); }
                else if (!paths.Contains(t.Path)) { paths.Add(t.Path); if (bfs) queue.Enqueue(t); }
            }
        return Ok("{\"paths\":" + Arr(paths) + ",\"missing\":" + Arr(missing) + "}");
    }

    // References of a file: href/conref/conrefend of XML content (not external/scheme/fragment-only) + jcr:content/fmDependents.
    static List<string> Refs(Node n)
    {
        var res = new List<string>();
        var dir = Repo.ParentPath(n.Path);
        void Add(string v)
        {
            if (string.IsNullOrWhiteSpace(v) || v.StartsWith('#') || Regex.IsMatch(v, "^[a-zA-Z][a-zA-Z0-9+.-]*:")) return;
            v = Uri.UnescapeDataString(v.Split('#')[0].Split('?')[0]);
            if (v == "") return;
            v = Repo.Normalize(v.StartsWith('/') ? v : dir + "/" + v);
            if (!res.Contains(v)) res.Add(v);
        }
        if (Repo.DataNode(n) is { } d && (Repo.Mime(n.Name).Contains("xml") || (d.S("jcr:mimeType") ?? "").Contains("xml")))
            try
            {
                using var x = XmlReader.Create(new MemoryStream((byte[])d.P["jcr:data"]), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
                while (x.Read())
                    if (x.NodeType == XmlNodeType.Element && x.GetAttribute("scope") != "external")
                        foreach (var a in new[] { "href", "conref", "conrefend" }) Add(x.GetAttribute(a));
            }
            catch (XmlException) { }
        var deps = n.Kid("jcr:content")?.P.GetValueOrDefault("fmDependents");
        foreach (var v in deps as string[] ?? (deps is string s ? [s] : [])) Add(v);
        return res;
    }

    Resp SearchEx(Req r)
    {
        var root = string.IsNullOrEmpty(r["path"]) ? null : repo.Find(r["path"]);
        if (root == null) return R(404, "no such path");
        string text = r["text"], an = r["attrname"], av = r["attrvalue"] ?? "";
        if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(an)) return R(400, "text or attrname required");
        var hits = root.All().Skip(1).Where(n => n.IsFile && !n.InContent).Where(n => !string.IsNullOrEmpty(an)
            ? new[] { n, n.Kid("jcr:content"), n.Kid("jcr:content")?.Kid("metadata") }.Any(x => x?.P.GetValueOrDefault(an) is { } v
                && (v as string[] ?? [Str(v)]).Any(s => s.Equals(av, StringComparison.OrdinalIgnoreCase)))
            : FullText(n, text));
        return Ok(Arr(hits.Select(n => n.Path).OrderBy(p => p, StringComparer.Ordinal)));
    }

    static string Str(object v) => v is DateTime d ? Ecma(d) : Convert.ToString(v, CultureInfo.InvariantCulture);

    // ---- J.2: /bin/querybuilder.json (path, type, mainasset, fulltext, nodename, [N_]group with p.or, property values,
    // daterange); the connector asks for every hit (p.limit=-1) and reads each one's jcr:path
    Resp Query(Req r)
    {
        var ps = new Dictionary<string, string>();
        foreach (var kv in r.Form) ps.TryAdd(kv.Key, kv.Value);
        bool typed = !string.IsNullOrEmpty(ps.GetValueOrDefault("type"));
        var hits = repo.Root.All().Where(n => (typed || !n.InContent) && Eval(ps, n) != false).Select(n => n.Path).OrderBy(p => p, StringComparer.Ordinal).ToList();
        // p.limit, p.offset and the hit-selection parameters are ignored, and every hit is
        // returned with only jcr:path. The real QueryBuilder returns 10 hits when p.limit is not
        // given, and its answer also carries fields such as success, results and offset.
        return Ok("{\"total\":" + hits.Count + ",\"hits\":[" + string.Join(",", hits.Select(p => "{" + Prop("jcr:path", p) + "}")) + "]}");
    }

    bool? Eval(Dictionary<string, string> ps, Node n)
    {
        var res = new List<bool>();
        foreach (var head in ps.Keys.Select(k => k.Split('.')[0]).Distinct().ToList())
        {
            var v = ps.GetValueOrDefault(head) ?? "";
            var sub = ps.Where(k => k.Key.StartsWith(head + ".")).ToDictionary(k => k.Key[(head.Length + 1)..], k => k.Value);
            bool? b = Regex.Replace(head, @"^\d+_", "") switch
            {
                "path" => v == "" ? null : n.Path.StartsWith(v.TrimEnd('/') + "/"),
                "type" => v == "" ? null : n.Type == v,
                "mainasset" => v != "true" ? null : n.Type == "dam:Asset" && !n.Up().Any(a => a.Type == "dam:Asset"),
                "fulltext" => v == "" ? null : FullText(n, v),
                "group" => Eval(sub, n),
                "property" => PropMatch(n, v, sub),
                "daterange" => DateMatch(n, sub.GetValueOrDefault("property") ?? "", sub),
                "nodename" => v == "" ? null : Regex.IsMatch(n.Name, "^" + Regex.Escape(v).Replace("\\*", ".*").Replace("\\?", ".") + "$"),
                _ => null
            };
            if (b != null) res.Add(b.Value);
        }
        return res.Count == 0 ? null : ps.GetValueOrDefault("p.or") == "true" ? res.Contains(true) : !res.Contains(false);
    }

    static bool FullText(Node n, string q) =>
        q.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(t => Repo.Text(n).Contains(t, StringComparison.OrdinalIgnoreCase));

    object PropAt(Node n, string rel)
    {
        var full = n.Path.TrimEnd('/') + "/" + rel;
        return repo.Find(Repo.ParentPath(full))?.P.GetValueOrDefault(Repo.NameOf(full));
    }

    bool? PropMatch(Node n, string rel, Dictionary<string, string> sub)
    {
        var want = sub.Where(k => Regex.IsMatch(k.Key, @"^(\d+_)?value$") && k.Value != "").Select(k => k.Value).ToList();
        if (rel == "" || want.Count == 0) return null;
        var pv = PropAt(n, rel);
        return pv != null && (pv as string[] ?? [Str(pv)]).Any(want.Contains);
    }

    bool? DateMatch(Node n, string rel, Dictionary<string, string> sub)
    {
        static DateTime? Bound(string s) => string.IsNullOrEmpty(s) ? null : long.TryParse(s, out var ms) ? DateTime.UnixEpoch.AddMilliseconds(ms)
            : DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;
        DateTime? lo = Bound(sub.GetValueOrDefault("lowerBound")), hi = Bound(sub.GetValueOrDefault("upperBound"));
        if (rel == "" || (lo == null && hi == null)) return null;
        if (PropAt(n, rel) is not DateTime t) return false;
        return (lo == null || t > lo) && (hi == null || t < hi);
    }
}
