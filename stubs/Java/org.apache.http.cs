// Stand-in for Apache HttpClient 4.x / HttpCore 4.x / httpmime (org.apache.http.*) on System.Net.Http: only the members
// the connector calls. Requests really go out: preemptive Basic auth from the context's AuthCache and credentials,
// custom verbs from getMethod(), the proxy of the request's RequestConfig (none = direct, never the system proxy),
// sent once, every status returned as a response, failures thrown as Java IOExceptions. Response bodies are read completely, so
// the pooled connection is free again as soon as execute returns.
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using org.apache.http.auth;
using org.apache.http.client;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.entity;
using org.apache.http.message;

namespace org.apache.http
{
    public interface HttpMessage
    {
        Header getFirstHeader(string name);
    }

    public interface HttpRequest : HttpMessage { }

    public interface HttpResponse : HttpMessage
    {
        StatusLine getStatusLine();
        HttpEntity getEntity();
    }

    public interface StatusLine
    {
        int getStatusCode();
        string getReasonPhrase();
    }

    public interface HttpEntity
    {
        java.io.InputStream getContent();
    }

    public interface Header
    {
        string getValue();
    }

    public interface NameValuePair
    {
        string getName();
        string getValue();
    }

    public sealed class HttpHost : java.lang.Object
    {
        readonly string hostname;
        readonly int port;
        internal readonly string scheme;

        public HttpHost(string hostname, int port, string scheme)
        {
            if (hostname == null) throw new java.lang.IllegalArgumentException("Host name may not be null");
            if (hostname.Length == 0 || hostname.Trim().Length != hostname.Length || hostname.IndexOf(' ') >= 0)
                throw new java.lang.IllegalArgumentException("Host name may not be blank or contain blanks");
            this.hostname = hostname;
            this.port = port;
            this.scheme = scheme;
        }

        public string getHostName() => hostname;
        public int getPort() => port;
        public string toURI() => scheme + "://" + hostname + (port != -1 ? ":" + port : "");

        internal int EffectivePort => port > 0 ? port : scheme == "https" ? 443 : 80;
        internal string Key => scheme + "://" + hostname.ToLowerInvariant() + ":" + EffectivePort;
    }

    internal sealed class BasicHeader : java.lang.Object, Header
    {
        internal readonly string name, value;
        internal BasicHeader(string name, string value) { this.name = name; this.value = value; }
        public string getValue() => value;
        public override string toString() => name + ": " + value;
    }

    internal sealed class BasicStatusLine : java.lang.Object, StatusLine
    {
        readonly string version, reason;
        readonly int code;
        internal BasicStatusLine(string version, int code, string reason) { this.version = version; this.code = code; this.reason = reason; }
        public int getStatusCode() => code;
        public string getReasonPhrase() => reason;
        public override string toString() => version + " " + code + (reason != null ? " " + reason : "");
    }

    // The response as CloseableHttpClient.execute returns it; its entity holds the whole body.
    internal sealed class BasicHttpResponse : AbstractHttpMessage, HttpResponse
    {
        readonly StatusLine status;
        readonly HttpEntity entity;
        internal BasicHttpResponse(StatusLine status, HttpEntity entity) { this.status = status; this.entity = entity; }
        public StatusLine getStatusLine() => status;
        public HttpEntity getEntity() => entity;
        public override string toString() =>
            "HttpResponseProxy{" + status + " [" + string.Join(", ", headers) + "]" + (entity != null ? " ResponseEntityProxy{" + entity + "}" : "") + "}";
    }

    internal sealed class BytesInputStream : java.io.InputStream
    {
        readonly byte[] data;
        int pos;
        internal BytesInputStream(byte[] data) { this.data = data; }
        public override int read(byte[] b, int off, int len)
        {
            if (pos >= data.Length) return -1;
            int n = System.Math.Min(len, data.Length - pos);
            System.Array.Copy(data, pos, b, off, n);
            pos += n;
            return n;
        }
    }

    internal static class Charsets
    {
        // Java's Charset.forName; unknown names are an UnsupportedCharsetException (an IllegalArgumentException).
        internal static Encoding Get(string name)
        {
            try { return java.io.UnsupportedEncodingException.Lookup(name); }
            catch (java.io.UnsupportedEncodingException) { throw new java.lang.IllegalArgumentException(name); }
        }

        internal static string JavaName(Encoding e) => e.WebName.ToUpperInvariant();

        // The charset parameter of a Content-Type value, or null.
        internal static string CharsetOf(string contentType)
        {
            if (contentType == null) return null;
            foreach (string part in contentType.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith("charset=", System.StringComparison.OrdinalIgnoreCase)) return p.Substring(8).Trim().Trim('"');
            }
            return null;
        }
    }
}

namespace org.apache.http.annotation { public static class __NamespacePlaceholder { } }
namespace org.apache.http.impl.cookie { public static class __NamespacePlaceholder { } }

namespace org.apache.http.protocol
{
    public interface HttpContext { }
}

namespace org.apache.http.auth
{
    public interface Credentials { }

    public interface AuthScheme { }

    public class AuthScope : java.lang.Object
    {
        internal readonly string host;
        internal readonly int port;

        public AuthScope(string host, int port)
        {
            // A null host throws a NullReferenceException here. HttpClient's AuthScope takes a
            // null host as any host, a case Match does not have.
            this.host = host.ToLowerInvariant();
            this.port = port < 0 ? -1 : port;
        }

        // HttpClient's AuthScope.match: -1 = no match, higher = more specific.
        internal int Match(string h, int p)
        {
            int score = 0;
            if (host != h.ToLowerInvariant()) return -1;
            score += 4;
            if (port >= 0) { if (port != p) return -1; score += 2; }
            return score;
        }

    }

    public class UsernamePasswordCredentials : java.lang.Object, Credentials
    {
        readonly string userName;
        internal readonly string password;

        public UsernamePasswordCredentials(string userName, string password)
        {
            this.userName = userName ?? throw new java.lang.IllegalArgumentException("Username may not be null");
            this.password = password;
        }

        public string getUserName() => userName;
    }
}

namespace org.apache.http.impl.auth
{
    public class BasicScheme : java.lang.Object, AuthScheme
    {
        public BasicScheme() { }
    }
}

namespace org.apache.http.message
{
    public class BasicNameValuePair : java.lang.Object, NameValuePair
    {
        readonly string name, value;

        public BasicNameValuePair(string name, string value)
        {
            this.name = name ?? throw new java.lang.IllegalArgumentException("Name may not be null");
            this.value = value;
        }

        public string getName() => name;
        public string getValue() => value;
    }

    public abstract class AbstractHttpMessage : java.lang.Object, HttpMessage
    {
        internal readonly List<BasicHeader> headers = new List<BasicHeader>();

        protected AbstractHttpMessage() { }

        public virtual void addHeader(string name, string value)
        {
            headers.Add(new BasicHeader(name, value));
        }

        public virtual Header getFirstHeader(string name)
        {
            foreach (BasicHeader h in headers)
                if (string.Equals(h.name, name, System.StringComparison.OrdinalIgnoreCase)) return h;
            return null;
        }
    }
}

namespace org.apache.http.client
{
    public interface HttpClient
    {
        HttpResponse execute(HttpHost target, HttpRequest request, org.apache.http.protocol.HttpContext context);
    }

    public interface CredentialsProvider
    {
        void setCredentials(AuthScope authscope, Credentials credentials);
    }

    public interface AuthCache
    {
        void put(HttpHost host, AuthScheme authScheme);
    }
}

namespace org.apache.http.client.config
{
    public class RequestConfig : java.lang.Object
    {
        internal readonly HttpHost proxy;
        RequestConfig(HttpHost proxy) { this.proxy = proxy; }

        public static Builder custom() => new Builder();

        public class Builder
        {
            HttpHost proxy;
            internal Builder() { }
            public virtual Builder setProxy(HttpHost proxy) { this.proxy = proxy; return this; }
            public virtual RequestConfig build() => new RequestConfig(proxy);
        }
    }
}

namespace org.apache.http.client.protocol
{
    public class HttpClientContext : java.lang.Object, org.apache.http.protocol.HttpContext
    {
        internal CredentialsProvider credentialsProvider;
        internal AuthCache authCache;

        HttpClientContext() { }
        public static HttpClientContext create() => new HttpClientContext();
        public virtual void setCredentialsProvider(CredentialsProvider credentialsProvider) { this.credentialsProvider = credentialsProvider; }
        public virtual void setAuthCache(AuthCache authCache) { this.authCache = authCache; }
    }
}

namespace org.apache.http.client.methods
{
    public abstract class HttpRequestBase : AbstractHttpMessage, HttpRequest
    {
        internal RequestConfig config;
        internal java.net.URI uri;

        public abstract string getMethod();
        public virtual void setConfig(RequestConfig config) { this.config = config; }
        public virtual void setURI(java.net.URI uri) { this.uri = uri; }
    }

    public abstract class HttpEntityEnclosingRequestBase : HttpRequestBase
    {
        internal HttpEntity entity;

        public HttpEntityEnclosingRequestBase() { }
        public virtual void setEntity(HttpEntity entity) { this.entity = entity; }

        public virtual bool expectContinue()
        {
            Header expect = getFirstHeader("Expect");
            return expect != null && string.Equals(expect.getValue(), "100-continue", System.StringComparison.OrdinalIgnoreCase);
        }
    }

    public class HttpGet : HttpRequestBase
    {
        public HttpGet(string uri) { setURI(java.net.URI.create(uri)); }
        public override string getMethod() => "GET";
    }

    public class HttpDelete : HttpRequestBase
    {
        public HttpDelete(string uri) { setURI(java.net.URI.create(uri)); }
        public override string getMethod() => "DELETE";
    }

    public class HttpPost : HttpEntityEnclosingRequestBase
    {
        public HttpPost(string uri) { setURI(java.net.URI.create(uri)); }
        public override string getMethod() => "POST";
    }

    public class HttpPut : HttpEntityEnclosingRequestBase
    {
        public HttpPut(string uri) { setURI(java.net.URI.create(uri)); }
        public override string getMethod() => "PUT";
    }
}

namespace org.apache.http.entity
{
    public abstract class AbstractHttpEntity : java.lang.Object, HttpEntity
    {
        internal string contentType;

        protected AbstractHttpEntity() { }

        public virtual void setContentType(string ctString) { contentType = ctString; }
        public abstract java.io.InputStream getContent();

        internal abstract HttpContent ToContent();
    }

    public class StringEntity : AbstractHttpEntity
    {
        internal readonly byte[] content;

        // StringEntity(text, charset): text/plain in that charset.
        public StringEntity(string @string, string charset) : this(@string, "text/plain", Charsets.Get(charset)) { }

        // mimeType with the charset (ISO-8859-1 for the bytes and no charset parameter when enc is null).
        internal StringEntity(string text, string mimeType, Encoding enc)
        {
            if (text == null) throw new java.lang.IllegalArgumentException("Source string may not be null");
            content = (enc ?? Encoding.Latin1).GetBytes(text);
            contentType = enc == null ? mimeType : mimeType + "; charset=" + Charsets.JavaName(enc);
        }

        public override java.io.InputStream getContent() => new BytesInputStream(content);
        internal override HttpContent ToContent() => new ByteArrayContent(content);
    }

    public class FileEntity : AbstractHttpEntity
    {
        readonly java.io.File file;

        public FileEntity(java.io.File file) { this.file = file; }

        public override java.io.InputStream getContent() => new java.io.FileInputStream(file);

        // The file is opened when the request is sent; a missing file is a java.io.FileNotFoundException.
        internal override HttpContent ToContent()
        {
            try { return new StreamContent(new System.IO.FileStream(file.FsPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)); }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException) { throw java.io.IOException.From(e, file.getPath()); }
        }
    }

    // The entity of a received response: the whole body.
    internal sealed class ResponseEntity : AbstractHttpEntity
    {
        internal readonly byte[] data;
        internal ResponseEntity(byte[] data, string contentType) { this.data = data; this.contentType = contentType; }
        public override java.io.InputStream getContent() => new BytesInputStream(data);
        internal override HttpContent ToContent() => new ByteArrayContent(data);

        public override string toString() =>
            "[" + (contentType != null ? "Content-Type: " + contentType + "," : "") + "Content-Length: " + data.Length + ",Chunked: false]";
    }
}

namespace org.apache.http.entity.mime.content
{
    public interface ContentBody { }

    public class FileBody : java.lang.Object, ContentBody
    {
        internal readonly java.io.File file;

        public FileBody(java.io.File file) { this.file = file; }

        public virtual string getFilename() => file.getName();
    }

    public class StringBody : java.lang.Object, ContentBody
    {
        internal readonly byte[] content;
        internal readonly string charset;

        // httpmime 4.x: text/plain in US-ASCII (other characters become '?').
        public StringBody(string text)
        {
            content = Encoding.ASCII.GetBytes(text);
            charset = "US-ASCII";
        }

        // text/plain in the given charset.
        public StringBody(string text, java.nio.charset.Charset charset)
        {
            content = charset.encoding.GetBytes(text);
            this.charset = charset.encoding.WebName.ToUpperInvariant();
        }
    }
}

namespace org.apache.http.entity.mime
{
    using org.apache.http.entity.mime.content;

    // multipart/form-data in httpmime's STRICT mode: every part carries Content-Disposition, Content-Type and
    // Content-Transfer-Encoding; files are streamed when the request is sent.
    public class MultipartEntity : java.lang.Object, HttpEntity
    {
        const string BoundaryChars = "-_1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        readonly List<KeyValuePair<string, ContentBody>> parts = new List<KeyValuePair<string, ContentBody>>();
        internal readonly string boundary;

        public MultipartEntity()
        {
            var rnd = new System.Random();
            var sb = new StringBuilder();
            for (int i = 0, n = rnd.Next(30, 41); i < n; i++) sb.Append(BoundaryChars[rnd.Next(BoundaryChars.Length)]);
            boundary = sb.ToString();
        }

        public virtual void addPart(string name, ContentBody contentBody)
        {
            parts.Add(new KeyValuePair<string, ContentBody>(name, contentBody));
        }

        public virtual java.io.InputStream getContent() =>
            throw new java.lang.UnsupportedOperationException("Multipart form entity does not implement #getContent()");

        internal HttpContent ToContent()
        {
            var segments = new List<object>();
            foreach (var p in parts)
            {
                var head = new StringBuilder("--").Append(boundary).Append("\r\n");
                if (p.Value is FileBody fb)
                {
                    head.Append("Content-Disposition: form-data; name=\"").Append(p.Key).Append("\"; filename=\"").Append(fb.getFilename()).Append("\"\r\n")
                        .Append("Content-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n");
                    segments.Add(Encoding.ASCII.GetBytes(head.ToString()));
                    try { segments.Add(new System.IO.FileStream(fb.file.FsPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)); }
                    catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
                    {
                        foreach (object s in segments) (s as System.IDisposable)?.Dispose();
                        throw java.io.IOException.From(e, fb.file.getPath());
                    }
                }
                else
                {
                    head.Append("Content-Disposition: form-data; name=\"").Append(p.Key).Append("\"\r\n")
                        .Append("Content-Type: text/plain; charset=").Append(((StringBody)p.Value).charset).Append("\r\nContent-Transfer-Encoding: 8bit\r\n\r\n");
                    segments.Add(Encoding.ASCII.GetBytes(head.ToString()));
                    segments.Add(((StringBody)p.Value).content);
                }
                segments.Add(Encoding.ASCII.GetBytes("\r\n"));
            }
            segments.Add(Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
            var content = new SegmentsContent(segments);
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            return content;
        }


        sealed class SegmentsContent : HttpContent
        {
            readonly List<object> segments;
            internal SegmentsContent(List<object> segments) { this.segments = segments; }

            protected override void SerializeToStream(System.IO.Stream stream, System.Net.TransportContext context, System.Threading.CancellationToken cancellationToken)
            {
                foreach (object s in segments)
                {
                    if (s is byte[] b) stream.Write(b, 0, b.Length);
                    else { var f = (System.IO.Stream)s; f.Position = 0; f.CopyTo(stream); }
                }
            }

            protected override async System.Threading.Tasks.Task SerializeToStreamAsync(System.IO.Stream stream, System.Net.TransportContext context)
            {
                foreach (object s in segments)
                {
                    if (s is byte[] b) await stream.WriteAsync(b, 0, b.Length).ConfigureAwait(false);
                    else { var f = (System.IO.Stream)s; f.Position = 0; await f.CopyToAsync(stream).ConfigureAwait(false); }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = 0;
                foreach (object s in segments) length += s is byte[] b ? b.Length : ((System.IO.Stream)s).Length;
                return true;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing) foreach (object s in segments) (s as System.IDisposable)?.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}

namespace org.apache.http.client.entity
{
    public class UrlEncodedFormEntity : StringEntity
    {
        // application/x-www-form-urlencoded; without a charset the fields are encoded in ISO-8859-1 and no
        // charset parameter is sent.
        public UrlEncodedFormEntity(java.util.List parameters, string charset)
            : base(utils.URLEncodedUtils.format(parameters, charset ?? "ISO-8859-1"), "application/x-www-form-urlencoded", charset == null ? null : Charsets.Get(charset)) { }

        public UrlEncodedFormEntity(java.util.List parameters) : this(parameters, null) { }
    }
}

namespace org.apache.http.client.utils
{
    public static class URLEncodedUtils
    {
        // name=value pairs joined by '&'; form encoding: alphanumerics and "_-.*" kept, space as '+', the rest %XX of the
        // charset's bytes; a null value gives the bare name.
        public static string format(java.util.List parameters, string charset)
        {
            // A null charset goes to Charsets.Get as it is, whereas HttpClient's
            // URLEncodedUtils.format encodes with UTF-8 when the charset is null.
            Encoding enc = Charsets.Get(charset);
            var sb = new StringBuilder();
            foreach (object o in parameters)
            {
                var pair = (NameValuePair)o;
                if (sb.Length > 0) sb.Append('&');
                Encode(sb, pair.getName(), enc);
                if (pair.getValue() != null) { sb.Append('='); Encode(sb, pair.getValue(), enc); }
            }
            return sb.ToString();
        }

        static void Encode(StringBuilder sb, string s, Encoding enc)
        {
            foreach (byte b in enc.GetBytes(s))
            {
                if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '_' || b == '-' || b == '.' || b == '*') sb.Append((char)b);
                else if (b == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
        }
    }
}

namespace org.apache.http.util
{
    public static class EntityUtils
    {
        // The body of a response decoded with its declared charset, else (also for a charset unknown here) defaultCharset.
        public static string toString(HttpEntity entity, string defaultCharset)
        {
            if (entity == null) throw new java.lang.IllegalArgumentException("Entity may not be null");
            // Only entities made by CloseableHttpClient.execute can be read. Any other entity,
            // such as a StringEntity, fails this cast, whereas HttpClient's EntityUtils reads the
            // content stream of any entity.
            var response = (ResponseEntity)entity;
            // A null defaultCharset goes to Charsets.Get as it is, even when a charset is
            // declared. HttpClient's EntityUtils falls back to ISO-8859-1 when neither is given.
            Encoding enc = Charsets.Get(defaultCharset);
            string declared = Charsets.CharsetOf(response.contentType);
            if (declared != null)
            {
                try { enc = Charsets.Get(declared); }
                catch (java.lang.IllegalArgumentException) { }
            }
            return enc.GetString(response.data);
        }

        // Releases the entity's content; the bodies here are already fully read, so there is nothing left to free.
        public static void consume(HttpEntity entity) { }
    }
}

namespace org.apache.http.impl.conn
{
    public class PoolingHttpClientConnectionManager : java.lang.Object
    {
        /// <summary>
        /// Both limits start at 0, unlike HttpClient's manager with 20 in total and 2 per route.
        /// Unless both setters get positive values, build passes 0 on, and SocketsHttpHandler
        /// rejects it as MaxConnectionsPerServer when the first request makes its handler.
        /// </summary>
        internal int maxTotal, defaultMaxPerRoute;

        public PoolingHttpClientConnectionManager() { }
        public virtual void setMaxTotal(int max) { maxTotal = max; }
        public virtual void setDefaultMaxPerRoute(int max) { defaultMaxPerRoute = max; }
    }
}

namespace org.apache.http.impl.client
{
    using org.apache.http.impl.auth;
    using org.apache.http.impl.conn;

    public class BasicCredentialsProvider : java.lang.Object, CredentialsProvider
    {
        readonly List<KeyValuePair<AuthScope, Credentials>> entries = new List<KeyValuePair<AuthScope, Credentials>>();

        public BasicCredentialsProvider() { }

        public virtual void setCredentials(AuthScope authscope, Credentials credentials)
        {
            if (authscope == null) throw new java.lang.IllegalArgumentException("Authentication scope may not be null");
            lock (entries)
            {
                entries.RemoveAll(e => e.Key.host == authscope.host && e.Key.port == authscope.port);
                entries.Add(new KeyValuePair<AuthScope, Credentials>(authscope, credentials));
            }
        }

        // The credentials of the most specific scope that matches host:port.
        internal Credentials Find(string host, int port)
        {
            Credentials best = null;
            int bestScore = -1;
            lock (entries)
                foreach (var e in entries)
                {
                    int s = e.Key.Match(host, port);
                    if (s > bestScore) { bestScore = s; best = e.Value; }
                }
            return best;
        }
    }

    public class BasicAuthCache : java.lang.Object, AuthCache
    {
        readonly Dictionary<string, AuthScheme> map = new Dictionary<string, AuthScheme>();

        public BasicAuthCache() { }

        public virtual void put(HttpHost host, AuthScheme authScheme)
        {
            if (host == null) throw new java.lang.IllegalArgumentException("HTTP host may not be null");
            if (authScheme == null) return;
            lock (map) map[host.Key] = authScheme;
        }

        internal AuthScheme Get(string hostKey) { lock (map) return map.TryGetValue(hostKey, out AuthScheme s) ? s : null; }
    }

    public static class HttpClients
    {
        public static HttpClientBuilder custom() => new HttpClientBuilder();
    }

    public class HttpClientBuilder : java.lang.Object
    {
        PoolingHttpClientConnectionManager connManager;

        internal HttpClientBuilder() { }

        public virtual HttpClientBuilder setConnectionManager(PoolingHttpClientConnectionManager connManager) { this.connManager = connManager; return this; }

        /// <summary>
        /// The smaller limit caps each server's connections within each handler, and no cap holds
        /// across servers as maxTotal does in HttpClient. Without setConnectionManager this throws
        /// a NullReferenceException, where HttpClient's builder makes a connection manager of its
        /// own.
        /// </summary>
        public virtual CloseableHttpClient build() => new CloseableHttpClient(System.Math.Min(connManager.maxTotal, connManager.defaultMaxPerRoute));
    }

    public class CloseableHttpClient : java.lang.Object, org.apache.http.client.HttpClient
    {
        readonly int maxPerRoute;
        readonly System.Net.CookieContainer cookies = new System.Net.CookieContainer();
        readonly Dictionary<string, HttpMessageInvoker> invokers = new Dictionary<string, HttpMessageInvoker>();

        internal CloseableHttpClient(int maxPerRoute) { this.maxPerRoute = maxPerRoute; }

        // One handler (connection pool) per route kind: direct, or through a given proxy.
        HttpMessageInvoker Invoker(HttpHost proxy)
        {
            string key = proxy == null ? "" : proxy.toURI();
            lock (invokers)
            {
                if (invokers.TryGetValue(key, out HttpMessageInvoker inv)) return inv;
                // Redirects come back as responses and are never followed, no User-Agent or
                // Accept-Encoding header is added, and bodies are not decompressed.
                // HttpClientBuilder's default client follows redirects of GET and HEAD requests,
                // sends both headers and decodes gzip and deflate bodies.
                var handler = new SocketsHttpHandler
                {
                    AllowAutoRedirect = false,
                    MaxConnectionsPerServer = maxPerRoute,
                    UseCookies = true,
                    CookieContainer = cookies,
                    UseProxy = proxy != null,
                    Proxy = proxy == null ? null : new System.Net.WebProxy(proxy.scheme + "://" + proxy.getHostName() + ":" + proxy.EffectivePort)
                };
                inv = new HttpMessageInvoker(handler);
                invokers[key] = inv;
                return inv;
            }
        }

        public virtual HttpResponse execute(HttpHost target, HttpRequest request, org.apache.http.protocol.HttpContext context)
        {
            var req = (HttpRequestBase)request;
            System.Uri uri = RequestUri(target, req);
            HttpEntity entity = (req as HttpEntityEnclosingRequestBase)?.entity;
            try
            {
                // A null context reaches AddPreemptiveAuth, fails there and leaves as a
                // java.io.IOException, whereas HttpClient runs such a request with a fresh
                // context.
                using (HttpRequestMessage msg = Build(req.getMethod(), uri, req, entity, req is HttpEntityEnclosingRequestBase, (HttpClientContext)context))
                using (HttpResponseMessage resp = Invoker(req.config?.proxy).Send(msg, System.Threading.CancellationToken.None))
                    return Convert(resp);
            }
            catch (System.Exception e) when (!(e is java.lang.Exception))
            {
                throw new java.io.IOException(e.Message, e);
            }
        }

        // The route goes to target with the path and query of the request's URI.
        static System.Uri RequestUri(HttpHost target, HttpRequestBase req)
        {
            java.net.URI u = req.uri;
            string s = target.toURI() + (u.getRawPath() is string p && p.Length > 0 ? p : "/") + (u.getRawQuery() != null ? "?" + u.getRawQuery() : "");
            if (!System.Uri.TryCreate(s, System.UriKind.Absolute, out System.Uri result) || (result.Scheme != "http" && result.Scheme != "https"))
                throw new java.io.IOException("URI does not specify a valid host name: " + s);
            return result;
        }

        HttpRequestMessage Build(string method, System.Uri uri, HttpRequestBase req, HttpEntity entity, bool enclosing, HttpClientContext ctx)
        {
            var msg = new HttpRequestMessage(new HttpMethod(method), uri) { Version = System.Net.HttpVersion.Version11 };
            if (enclosing)
            {
                msg.Content = entity == null ? new ByteArrayContent(System.Array.Empty<byte>())
                    : entity is AbstractHttpEntity ae ? ae.ToContent()
                    : ((org.apache.http.entity.mime.MultipartEntity)entity).ToContent();
                if (entity is AbstractHttpEntity typed && typed.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", typed.contentType);
            }
            // Headers added to the request; a Content-Type added here replaces the entity's own, as in HttpClient.
            foreach (BasicHeader h in req.headers)
            {
                // On a request without a body, msg.Content is null, so a Content-Type header fails
                // here and surfaces as a java.io.IOException. Other entity headers such as
                // Content-Encoding or Content-Length are refused by msg.Headers
                // (TryAddWithoutValidation returns false) and silently left out. HttpClient sends
                // such headers as given, except that it rejects a Content-Length header on a
                // request with a body as a protocol error.
                if (string.Equals(h.name, "Content-Type", System.StringComparison.OrdinalIgnoreCase))
                {
                    msg.Content.Headers.Remove("Content-Type");
                    msg.Content.Headers.TryAddWithoutValidation(h.name, h.value);
                }
                else msg.Headers.TryAddWithoutValidation(h.name, h.value);
            }
            AddPreemptiveAuth(msg, uri, ctx);
            return msg;
        }

        // Basic credentials are sent up front when the context's AuthCache holds a scheme for the host being addressed
        // and its credentials provider has credentials for it (ASCII, as HttpClient's BasicScheme encodes them).
        static void AddPreemptiveAuth(HttpRequestMessage msg, System.Uri uri, HttpClientContext ctx)
        {
            // A 401 or 407 answer comes back as the response: credentials reach the server only
            // through this preemptive header, while HttpClient answers a challenge with the
            // provider's credentials and sends the request again.
            var host = new HttpHost(uri.Host, uri.Port, uri.Scheme);
            if (!(ctx.authCache is BasicAuthCache cache) || !(cache.Get(host.Key) is BasicScheme)) return;
            if (!(ctx.credentialsProvider is BasicCredentialsProvider provider)) return;
            if (!(provider.Find(uri.Host, uri.Port) is UsernamePasswordCredentials creds)) return;
            string token = System.Convert.ToBase64String(Encoding.ASCII.GetBytes(creds.getUserName() + ":" + (creds.password ?? "null")));
            msg.Headers.TryAddWithoutValidation("Authorization", "Basic " + token);
        }

        static HttpResponse Convert(HttpResponseMessage resp)
        {
            int code = (int)resp.StatusCode;
            HttpEntity entity = null;
            // The request method plays no part here, so a response to a HEAD request gets an empty
            // entity, where HttpClient gives it none.
            if (code >= 200 && code != 204 && code != 205 && code != 304)
            {
                var ms = new System.IO.MemoryStream();
                using (System.IO.Stream body = resp.Content.ReadAsStream()) body.CopyTo(ms);
                string type = resp.Content.Headers.NonValidated.TryGetValues("Content-Type", out var tv) ? string.Join(", ", tv) : null;
                entity = new ResponseEntity(ms.ToArray(), type);
            }
            var status = new BasicStatusLine("HTTP/" + resp.Version.Major + "." + resp.Version.Minor, code, resp.ReasonPhrase ?? "");
            var result = new BasicHttpResponse(status, entity);
            foreach (var h in resp.Headers.NonValidated) foreach (string v in h.Value) result.addHeader(h.Key, v);
            foreach (var h in resp.Content.Headers.NonValidated) foreach (string v in h.Value) result.addHeader(h.Key, v);
            return result;
        }
    }
}
