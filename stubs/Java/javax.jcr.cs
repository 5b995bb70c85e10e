// Stand-in for the JCR 2.0 API (javax.jcr) and Jackrabbit's jcr2dav client (org.apache.jackrabbit.*): only the members
// the connector calls. The connector never gets a real JCR node or session; the repository factory only probes the
// server the way jcr2spi/spi2dav does when a repository is created (a REPORT for the repository descriptors).
using System.Net;
using System.Net.Http;
using System.Text;

namespace javax.jcr
{
    public interface Node
    {
        Node getParent();
        bool isNodeType(string nodeTypeName);
    }

    public interface Session { }

    public interface Repository { }

    public class RepositoryException : java.lang.Exception
    {
        public RepositoryException(string message) : base(message) { }
        public RepositoryException(string message, System.Exception cause) : base(message, cause) { }
    }
}

namespace javax.jcr.nodetype { public static class __NamespacePlaceholder { } }
namespace javax.jcr.query { public static class __NamespacePlaceholder { } }
namespace javax.jcr.version { public static class __NamespacePlaceholder { } }
namespace javax.jcr.@lock { public static class __NamespacePlaceholder { } }

namespace org.apache.jackrabbit.jcr2dav
{
    public class Jcr2davRepositoryFactory
    {
        const string PARAM_REPOSITORY_URI = "org.apache.jackrabbit.repository.uri";
        static readonly HttpClient probe = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        public Jcr2davRepositoryFactory() { }

        // REPORT <uri>/ with Depth 0 and a repository-descriptors request, sent without credentials. A descriptors
        // answer (2xx) or an authentication challenge (401/407: empty descriptors) creates the repository; any other
        // status or a connection failure is a RepositoryException. Without a repository URI the factory returns null.
        public virtual javax.jcr.Repository getRepository(java.util.Map parameters)
        {
            object uriValue = parameters.get(PARAM_REPOSITORY_URI);
            if (uriValue == null) return null;
            string uri = uriValue.ToString();
            if (!uri.EndsWith("/")) uri += "/";
            if (!System.Uri.TryCreate(uri, System.UriKind.Absolute, out System.Uri target) || (target.Scheme != "http" && target.Scheme != "https"))
                throw new javax.jcr.RepositoryException("Invalid repository uri: " + uriValue);
            var req = new HttpRequestMessage(new HttpMethod("REPORT"), target)
            {
                Content = new StringContent("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><dcr:repositorydescriptors xmlns:dcr=\"http://www.day.com/jcr/webdav/1.0\"/>", Encoding.UTF8)
            };
            req.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml") { CharSet = "UTF-8" };
            req.Headers.TryAddWithoutValidation("Depth", "0");
            HttpStatusCode status;
            try
            {
                using (HttpResponseMessage resp = probe.Send(req)) status = resp.StatusCode;
            }
            catch (System.Exception e) when (e is HttpRequestException || e is System.IO.IOException)
            {
                throw new javax.jcr.RepositoryException(e.Message, e);
            }
            int code = (int)status;
            if ((code >= 200 && code < 300) || code == 401 || code == 407) return new DavRepository();
            throw new javax.jcr.RepositoryException("Unable to retrieve repository descriptors: " + code + " " + status);
        }

        sealed class DavRepository : javax.jcr.Repository { }
    }
}

namespace org.apache.jackrabbit.commons.query { public static class __NamespacePlaceholder { } }
namespace org.apache.jackrabbit.webdav.client.methods { public static class __NamespacePlaceholder { } }
namespace org.apache.jackrabbit.webdav.version.report { public static class __NamespacePlaceholder { } }
