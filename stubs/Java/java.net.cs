// Stand-in for IKVM's java.net (OpenJDK class library) on .NET: only the members the connector calls,
// plus the java.net exceptions the HTTP stand-ins throw.
using java.lang;

namespace java.net
{
    public class MalformedURLException : java.io.IOException
    {
        public MalformedURLException(string message) : base(message) { }
    }

    public class URISyntaxException : java.lang.Exception
    {
        public URISyntaxException(string input, string reason, int index)
            : base(reason + (index > -1 ? " at index " + index : "") + ": " + input) { }
    }

    // Splits scheme://authority/path?query#fragment (RFC 2396 shape).
    internal struct UriParts
    {
        internal string scheme, authority, path, query, host;
        internal int port;
        internal bool opaque;

        internal static UriParts Parse(string s)
        {
            var p = new UriParts { port = -1 };
            string rest = s;
            int hash = rest.IndexOf('#');
            if (hash >= 0) rest = rest.Substring(0, hash);
            int colon = rest.IndexOf(':');
            if (colon > 0 && char.IsAsciiLetter(rest[0]))
            {
                bool ok = true;
                for (int i = 1; i < colon; i++)
                {
                    char c = rest[i];
                    if (!(char.IsAsciiLetterOrDigit(c) || c == '+' || c == '-' || c == '.')) { ok = false; break; }
                }
                if (ok) { p.scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
            }
            if (p.scheme != null && !rest.StartsWith("/"))
            {
                p.opaque = true;
                return p;
            }
            int q = rest.IndexOf('?');
            if (q >= 0) { p.query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
            if (rest.StartsWith("//"))
            {
                int end = rest.IndexOf('/', 2);
                if (end < 0) end = rest.Length;
                p.authority = rest.Substring(2, end - 2);
                rest = rest.Substring(end);
                string hp = p.authority;
                int at = hp.LastIndexOf('@');
                if (at >= 0) hp = hp.Substring(at + 1);
                int pc = hp.StartsWith("[") ? hp.IndexOf(':', global::System.Math.Max(0, hp.IndexOf(']'))) : hp.LastIndexOf(':');
                if (pc >= 0)
                {
                    string ps = hp.Substring(pc + 1);
                    hp = hp.Substring(0, pc);
                    if (ps.Length > 0)
                    {
                        if (!int.TryParse(ps, global::System.Globalization.NumberStyles.AllowLeadingSign, global::System.Globalization.CultureInfo.InvariantCulture, out p.port)) p.port = -2;
                    }
                }
                p.host = hp.Length > 0 ? hp : null;
                if (p.authority.Length == 0) p.authority = null;
            }
            p.path = rest;
            return p;
        }

        internal static string Decode(string s)
        {
            if (s == null || s.IndexOf('%') < 0) return s;
            var bytes = new global::System.Collections.Generic.List<byte>();
            var sb = new global::System.Text.StringBuilder();
            for (int i = 0; i < s.Length;)
            {
                if (s[i] == '%' && i + 3 <= s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Clear();
                    while (i + 3 <= s.Length && s[i] == '%' && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                    {
                        bytes.Add(global::System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                        i += 3;
                    }
                    sb.Append(global::System.Text.Encoding.UTF8.GetString(bytes.ToArray()));
                }
                else sb.Append(s[i++]);
            }
            return sb.ToString();
        }

        internal static bool IsHex(char c) => char.IsAsciiHexDigit(c);
    }

    /// <summary>
    /// URI overrides neither equals nor hashCode here, so two URIs built from the same text are
    /// unequal, unlike Java's component-wise URI.equals.
    /// </summary>
    public sealed class URI : java.lang.Object
    {
        private readonly string input;
        private readonly UriParts parts;

        public URI(string str)
        {
            if (str == null) throw new NullPointerException();
            input = str;
            if (str.Length == 0) { parts = new UriParts { path = "", port = -1 }; return; }
            // Only the listed characters and bad escape pairs are rejected. Java's parser rejects
            // more, for example a second '#' inside the fragment.
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c <= ' ' || c == '"' || c == '<' || c == '>' || c == '\\' || c == '^' || c == '`' || c == '{' || c == '|' || c == '}' || c == 0x7f)
                    throw new URISyntaxException(str, "Illegal character in " + Component(str, i), i);
                if (c == '%' && !(i + 2 < str.Length && UriParts.IsHex(str[i + 1]) && UriParts.IsHex(str[i + 2])))
                    throw new URISyntaxException(str, "Malformed escape pair", i);
            }
            if (str[0] == ':') throw new URISyntaxException(str, "Expected scheme name", 0);
            parts = UriParts.Parse(str);
            if (parts.scheme != null && parts.opaque && parts.path == null && str.Length == parts.scheme.Length + 1)
                throw new URISyntaxException(str, "Expected scheme-specific part", str.Length);
        }

        private static string Component(string s, int i)
        {
            int q = s.IndexOf('?'), h = s.IndexOf('#');
            if (h >= 0 && i > h) return "fragment";
            if (q >= 0 && i > q) return "query";
            int sc = s.IndexOf(':');
            return sc > 0 && i < sc ? "scheme name" : "path";
        }

        public static URI create(string str)
        {
            try { return new URI(str); }
            catch (URISyntaxException e) { throw new IllegalArgumentException(e.getMessage(), e); }
        }

        public bool isAbsolute() => parts.scheme != null;
        public string getScheme() => parts.scheme;
        public string getRawAuthority() => parts.authority;
        public string getRawPath() => parts.opaque ? null : parts.path;
        public string getPath() => UriParts.Decode(getRawPath());
        public string getRawQuery() => parts.query;
        public override string toString() => input;
    }

    public sealed class URL : java.lang.Object
    {
        private readonly UriParts parts;

        public URL(string spec)
        {
            if (spec == null) throw new MalformedURLException("null");
            parts = UriParts.Parse(spec.Trim());
            if (parts.scheme == null) throw new MalformedURLException("no protocol: " + spec);
            string proto = parts.scheme.ToLowerInvariant();
            // A jar spec is accepted as it is, while Java's URL rejects one with no "!/"
            // separator.
            if (proto != "http" && proto != "https" && proto != "file" && proto != "ftp" && proto != "jar")
                throw new MalformedURLException("unknown protocol: " + proto);
            if (parts.port < -1) throw new MalformedURLException("Invalid port number :" + spec);
        }

        public string getProtocol() => parts.scheme.ToLowerInvariant();
        public string getHost() => parts.host ?? "";
        public int getPort() => parts.port;
    }

    public sealed class URLDecoder
    {
        private URLDecoder() { }

        public static string decode(string s, string enc)
        {
            if (s == null) throw new NullPointerException();
            if (enc == null || enc.Length == 0) throw new java.io.UnsupportedEncodingException("URLDecoder: empty string enc parameter");
            var encoding = java.io.UnsupportedEncodingException.Lookup(enc);
            var sb = new global::System.Text.StringBuilder();
            var bytes = new global::System.Collections.Generic.List<byte>();
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if (c == '+') { sb.Append(' '); i++; }
                else if (c == '%')
                {
                    bytes.Clear();
                    while (i < s.Length && s[i] == '%')
                    {
                        if (i + 2 >= s.Length) throw new IllegalArgumentException("URLDecoder: Incomplete trailing escape (%) pattern");
                        if (!UriParts.IsHex(s[i + 1]) || !UriParts.IsHex(s[i + 2]))
                            throw new IllegalArgumentException("URLDecoder: Illegal hex characters in escape (%) pattern - " + s.Substring(i + 1, 2));
                        bytes.Add(global::System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                        i += 3;
                    }
                    sb.Append(encoding.GetString(bytes.ToArray()));
                }
                else { sb.Append(c); i++; }
            }
            return sb.ToString();
        }
    }
}
