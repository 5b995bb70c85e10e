// Stand-in for the CQ author server (Sling/CRX with the two server packages), for running the connector without one.
// In-memory JCR-like repository: nodes, properties, binaries, versions/labels, locks; Sling JSON rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CQStandIn;

/// <summary>
/// An in-memory tree of nodes with ordered properties and children stands in for a JCR repository.
/// Repo resolves and creates paths and keeps lock tokens and owners on nodes. It stores each
/// version history under /jcr:system/jcr:versionStorage, with a frozen deep copy per version. It
/// writes file binaries either into a dam:Asset original rendition or into an nt:file jcr:content.
/// Json renders a node subtree as Sling-style JSON, and Text flattens a node's values for
/// searching.
/// </summary>
internal sealed class Node
{
    public string Name, Lock; // Lock = lock token (owner in jcr:lockOwner)
    public Node Parent;
    public readonly OrderedDictionary<string, object> P = new();
    public readonly OrderedDictionary<string, Node> K = new();
    public string Type => S("jcr:primaryType");
    public string[] Mixins => P.TryGetValue("jcr:mixinTypes", out var m) ? (string[])m : [];
    public bool Is(string mixin) => Mixins.Contains(mixin);
    public string S(string k) => P.TryGetValue(k, out var v) ? v as string : null;
    public Node Kid(string name) => name != null && K.TryGetValue(name, out var c) ? c : null;
    public string Path => Parent == null ? "/" : (Parent.Parent == null ? "" : Parent.Path) + "/" + Name;
    public bool IsFile => Type is "dam:Asset" or "nt:file";
    public IEnumerable<Node> Up() { for (var a = Parent; a != null; a = a.Parent) yield return a; }
    public bool InContent => Name == "jcr:content" || Up().Any(a => a.Name == "jcr:content");
    public IEnumerable<Node> All() => K.Values.SelectMany(k => k.All()).Prepend(this);

    public Node Add(string name, string type, string user = null)
    {
        var n = new Node { Name = name, Parent = this };
        n.P["jcr:primaryType"] = type;
        if (user != null && type is "nt:folder" or "sling:Folder" or "sling:OrderedFolder" or "nt:file" or "dam:Asset")
        { n.P["jcr:created"] = DateTime.UtcNow; n.P["jcr:createdBy"] = user; }
        K[name] = n;
        return n;
    }
}

internal static class Json
{
    public static string Q(string s)
    {
        var sb = new StringBuilder("\"");
        foreach (var c in s ?? "")
            sb.Append(c switch { '"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t",
                _ => c < ' ' ? $"\\u{(int)c:x4}" : c.ToString() });
        return sb.Append('"').ToString();
    }

    public static string Ecma(DateTime d) => d.ToUniversalTime().ToString("ddd MMM dd yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " GMT+0000";

    public static string Arr(IEnumerable<string> a) => "[" + string.Join(",", a.Select(Q)) + "]";

    public static string Prop(string k, object v) => v switch
    {
        byte[] b => Q(":" + k) + ":" + b.Length,
        string[] a => Q(k) + ":" + Arr(a),
        bool b => Q(k) + ":" + (b ? "true" : "false"),
        DateTime d => Q(k) + ":" + Q(Ecma(d)),
        _ => Q(k) + ":" + Q(v?.ToString())
    };

    // Sling JSON rendering; depth < 0 = infinity. jcr:isCheckedOut is computed: versionable node => true while locked.
    public static void Node(StringBuilder sb, Node n, int depth)
    {
        var items = n.P.Select(p => Prop(p.Key, p.Value)).ToList();
        // In JCR, jcr:isCheckedOut is a stored property that checkin and checkout set; locking
        // does not change it.
        if (n.Is("mix:versionable")) items.Add(Prop("jcr:isCheckedOut", n.Lock != null));
        sb.Append('{').AppendJoin(',', items);
        if (depth != 0)
            foreach (var c in n.K.Values)
            {
                if (sb[^1] != '{') sb.Append(',');
                sb.Append(Q(c.Name)).Append(':');
                Node(sb, c, depth - 1);
            }
        sb.Append('}');
    }
}

internal sealed class Repo
{
    public readonly Node Root = new() { Name = "" };
    public static readonly HashSet<string> Protected = ["jcr:primaryType", "jcr:uuid", "jcr:versionHistory", "jcr:baseVersion",
        "jcr:predecessors", "jcr:lockOwner"];
    static readonly Dictionary<string, string> Mimes = new()
    {
        ["dita"] = "application/xml", ["ditamap"] = "application/xml", ["bookmap"] = "application/xml", ["ditaval"] = "application/xml",
        ["xml"] = "application/xml", ["pdf"] = "application/pdf", ["png"] = "image/png", ["jpg"] = "image/jpeg",
        ["jpeg"] = "image/jpeg", ["gif"] = "image/gif", ["svg"] = "image/svg+xml", ["txt"] = "text/plain", ["html"] = "text/html"
    };

    public static string Mime(string name) => Mimes.GetValueOrDefault(name[(name.LastIndexOf('.') + 1)..].ToLowerInvariant(), "application/octet-stream");
    public static string NewId() => Guid.NewGuid().ToString();
    public static string ParentPath(string p) { p = p.TrimEnd('/'); int i = p.LastIndexOf('/'); return i <= 0 ? "/" : p[..i]; }
    public static string NameOf(string p) => p.TrimEnd('/')[(p.TrimEnd('/').LastIndexOf('/') + 1)..];

    public static string Normalize(string p)
    {
        var st = new List<string>();
        foreach (var s in p.Split('/', StringSplitOptions.RemoveEmptyEntries))
            if (s == "..") { if (st.Count > 0) st.RemoveAt(st.Count - 1); }
            else if (s != ".") st.Add(s);
        return "/" + string.Join("/", st);
    }

    public Node Find(string path)
    {
        var n = Root;
        foreach (var s in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
            if ((n = n.Kid(s)) == null) return null;
        return n;
    }

    // Creates missing nodes along the path; types come from `types` (path -> primary type) or nt:unstructured.
    public Node Ensure(string path, string user, Func<string, string> type = null)
    {
        var n = Root;
        foreach (var s in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            n = n.Kid(s) ?? n.Add(s, type?.Invoke(n.Path.TrimEnd('/') + "/" + s) ?? "nt:unstructured", user);
        return n;
    }

    public static bool LockedByOther(Node n, string user) => n.All().Any(x => x.Lock != null && x.S("jcr:lockOwner") != user);

    public static void SetLock(Node n, string owner)
    {
        n.Lock = "opaquelocktoken:" + NewId();
        n.P["jcr:lockOwner"] = owner;
    }

    public static void Unlock(Node n) { n.Lock = null; n.P.Remove("jcr:lockOwner"); }

    // ---- versions: history at /jcr:system/jcr:versionStorage/ab/cd/ef/<uuid>; labels are properties of jcr:versionLabels
    public Node History(Node n)
    {
        var u = n.S("jcr:uuid");
        return n.S("jcr:versionHistory") == null || u == null ? null : Find(StoragePath(u) + "/" + u);
    }

    static string StoragePath(string u) => $"/jcr:system/jcr:versionStorage/{u[..2]}/{u[2..4]}/{u[4..6]}";

    public void InitVersioning(Node n, string user)
    {
        if (History(n) != null) return;
        if (!n.Is("mix:versionable")) n.P["jcr:mixinTypes"] = n.Mixins.Append("mix:versionable").ToArray();
        var u = n.S("jcr:uuid") ?? (string)(n.P["jcr:uuid"] = NewId());
        var h = Ensure(StoragePath(u), user, _ => "rep:versionStorage").Add(u, "nt:versionHistory");
        h.P["jcr:uuid"] = NewId();
        var root = h.Add("jcr:rootVersion", "nt:version");
        root.P["jcr:uuid"] = NewId(); root.P["jcr:created"] = DateTime.UtcNow;
        var f = root.Add("jcr:frozenNode", "nt:frozenNode");
        f.P["jcr:frozenPrimaryType"] = n.Type; f.P["jcr:frozenUuid"] = u; f.P["jcr:uuid"] = NewId();
        h.Add("jcr:versionLabels", "nt:versionLabels");
        n.P["jcr:versionHistory"] = h.S("jcr:uuid");
        n.P["jcr:baseVersion"] = root.S("jcr:uuid");
        n.P["jcr:predecessors"] = new[] { root.S("jcr:uuid") };
    }

    public static IEnumerable<Node> Versions(Node h) => h.K.Values.Where(v => v.Type == "nt:version");
    public Node BaseVersion(Node n) => History(n) is { } h ? Versions(h).FirstOrDefault(v => v.S("jcr:uuid") == n.S("jcr:baseVersion")) : null;

    public Node CreateVersion(Node n, string comment, string user)
    {
        InitVersioning(n, user);
        var h = History(n);
        var b = BaseVersion(n);
        string name = "1.0";
        if (b != null && b.Name != "jcr:rootVersion")
        {
            var parts = b.Name.Split('.');
            name = parts[0] + "." + (int.Parse(parts[^1]) + 1);
        }
        while (h.Kid(name) != null) name = name.Split('.')[0] + "." + (int.Parse(name.Split('.')[^1]) + 1);
        var v = h.Add(name, "nt:version");
        v.P["jcr:uuid"] = NewId(); v.P["jcr:created"] = DateTime.UtcNow; v.P["jcr:createdBy"] = user;
        v.P["cq:versionComment"] = comment ?? "";
        if (b != null) v.P["jcr:predecessors"] = new[] { b.S("jcr:uuid") };
        Copy(n, v, "jcr:frozenNode", true, user);
        n.P["jcr:baseVersion"] = v.S("jcr:uuid");
        n.P["jcr:predecessors"] = new[] { v.S("jcr:uuid") };
        return v;
    }

    // Deep copy: freeze => nt:frozenNode copies (versions); else a Sling copy (new uuids/histories, no locks).
    public Node Copy(Node s, Node parent, string name, bool freeze, string user)
    {
        var c = parent.Add(name, freeze ? "nt:frozenNode" : s.Type);
        if (freeze)
        {
            c.P["jcr:frozenPrimaryType"] = s.Type; c.P["jcr:uuid"] = NewId();
            if (s.S("jcr:uuid") is { } u) c.P["jcr:frozenUuid"] = u;
        }
        foreach (var p in s.P)
            if (!Protected.Contains(p.Key) && !(freeze && p.Key == "jcr:mixinTypes"))
                c.P[p.Key] = !freeze && p.Key == "jcr:created" ? DateTime.UtcNow : p.Value;
        foreach (var k in s.K.Values) Copy(k, c, k.Name, freeze, user);
        if (!freeze && c.Is("mix:versionable")) InitVersioning(c, user);
        return c;
    }

    // ---- files
    public static Node DataNode(Node n)
    {
        var t = n.Type == "nt:frozenNode" ? n.S("jcr:frozenPrimaryType") : n.Type;
        if (t == "dam:Asset") return n.Kid("jcr:content")?.Kid("renditions")?.Kid("original") is { } o ? DataNode(o) : null;
        if (t == "nt:file") return n.Kid("jcr:content") is { } c && c.P.ContainsKey("jcr:data") ? c : null;
        return n.P.ContainsKey("jcr:data") ? n : null;
    }

    // PUT semantics: replace the binary of an existing file or create dam:Asset/nt:file under an existing parent.
    public int WriteFile(string path, byte[] data, string user, out Node n)
    {
        n = Find(path);
        var now = DateTime.UtcNow;
        var mime = Mime(NameOf(path));
        if (n != null)
        {
            if (!n.IsFile) return 409;
            if (LockedByOther(n, user)) return 423;
            var d = DataNode(n) ?? Ensure(n.Path + (n.Type == "dam:Asset" ? "/jcr:content/renditions/original/jcr:content" : "/jcr:content"), user);
            d.P["jcr:data"] = data; d.P["jcr:lastModified"] = now; d.P["jcr:lastModifiedBy"] = user;
            if (!d.P.ContainsKey("jcr:mimeType")) d.P["jcr:mimeType"] = mime;
            var jc = n.Kid("jcr:content");
            jc.P["jcr:lastModified"] = now; jc.P["jcr:lastModifiedBy"] = user;
            if (jc.Kid("metadata") is { } md) md.P["dc:format"] = d.S("jcr:mimeType");
            return 200;
        }
        var parent = Find(ParentPath(path));
        if (parent == null || NameOf(path) == "") return 409;
        if (parent.IsFile) return 409;
        bool dam = parent.Path.StartsWith("/content/dam") || parent.Type is "sling:OrderedFolder" or "sling:Folder";
        n = parent.Add(NameOf(path), dam ? "dam:Asset" : "nt:file", user);
        Node res;
        if (dam)
        {
            n.P["jcr:mixinTypes"] = new[] { "mix:versionable", "mix:lockable" };
            var jc = n.Add("jcr:content", "dam:AssetContent");
            jc.P["jcr:lastModified"] = now; jc.P["jcr:lastModifiedBy"] = user;
            var md = jc.Add("metadata", "nt:unstructured");
            md.P["dc:format"] = mime; md.P["dc:title"] = n.Name;
            res = jc.Add("renditions", "nt:folder", user).Add("original", "nt:file", user).Add("jcr:content", "nt:resource");
            InitVersioning(n, user);
        }
        else res = n.Add("jcr:content", "nt:resource");
        res.P["jcr:data"] = data; res.P["jcr:mimeType"] = mime; res.P["jcr:lastModified"] = now; res.P["jcr:lastModifiedBy"] = user;
        return 201;
    }

    public static bool IsText(Node d) => d.S("jcr:mimeType") is { } m && (m.StartsWith("text/") || m.Contains("xml"));

    // Aggregated text for fulltext/SEARCH_EX: name, string values, the jcr:content subtree, text binaries.
    public static string Text(Node n)
    {
        var sb = new StringBuilder(n.Name).Append('\n');
        void Add(Node x)
        {
            foreach (var p in x.P)
                sb.Append(p.Value switch
                {
                    byte[] b => IsText(x) ? Encoding.UTF8.GetString(b) : "",
                    string[] a => string.Join("\n", a),
                    DateTime d => Json.Ecma(d),
                    _ => p.Value?.ToString()
                }).Append('\n');
        }
        Add(n);
        if (n.Kid("jcr:content") is { } c) foreach (var x in c.All()) Add(x);
        return sb.ToString();
    }
}
