using System;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.impl.auth;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
using org.apache.commons.httpclient.util;
using com.google.gson.reflect;
using java.io;
using java.net;
    public partial class MyHttpClient : java.lang.Object
    {
        /// <summary>
        /// Sets the shared static state once per type: the concurrent session map keyed by session
        /// string, an empty proxy type and server with port 0, and the limit and file-name
        /// constants.
        /// </summary>
        static MyHttpClient()
        {
            MAX_PROPS = 100;
            _METADATA_ = "metadata.json";
            // Every lookup in this file casts the map's values to HttpRequestInfo. Because the map
            // is concurrent, sessions can be registered and read from different threads.
            m_SessionHttpClientMap = new java.util.concurrent.ConcurrentHashMap();
            m_proxyType = "";
            m_proxyServer = "";
            m_proxyPort = 0;
        }

        /// <summary>
        /// Takes the session's client, host, config and auth context, sends a GET for the package
        /// list, and hands the body to CQXmlParser.GetVersionFromCQPackageList. Returns null if the
        /// request throws, if the status is outside 200–399, if there is no entity, or if reading
        /// the response fails.
        /// </summary>
        public static string GetCustomPackageInstalledVersion(string cmsSession)
        {
            org.apache.http.impl.client.CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.@get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.@get(cmsSession)).getTargetHost();
            String uri;
            HttpResponse response;
            try
            {
                uri = URIUtil.encodeQuery(targetHost.toURI() + "/crx/packmgr/service.jsp?cmd=ls");
                HttpGet httpGet = new HttpGet(uri);
                CQConnectorUtil.WriteStringToLog("IsVersionAPIPackageInstalled ::HttpGet uri " + uri);
                // The per-session RequestConfig replaces the client's defaults only when one was
                // stored; a null config leaves the request unchanged.
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.@get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                {
                    httpGet.setConfig(requestConfig);
                }

                // getContext builds a fresh context on every call, so this request carries
                // preemptive Basic credentials for the target host.
                response = closeableHttpClient.execute(targetHost, httpGet, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.@get(cmsSession)).getContext());

                // Logging has its own try, so a failure while logging cannot send control to the
                // outer catch and throw away a response that was already received.
                try
                {
                    CQConnectorUtil.WriteStringToLog("get custom package installed version :: response " + response.getStatusLine().getReasonPhrase());
                }
                catch (Exception logException)
                {
                    CQConnectorUtil.WriteStackToLog(logException);
                }
            }
            catch (Exception requestException)
            {
                CQConnectorUtil.WriteStackToLog(requestException);
                return null;
            }

            try
            {
                int statusCode = response.getStatusLine().getStatusCode();
                // Redirect codes count as success too. A 302 takes this branch and has its body
                // parsed, while a 404 falls to the else branch.
                if ((statusCode >= 200) && (statusCode < 400))
                {
                    CQConnectorUtil.WriteStringToLog("HTTP GetCustomPackageInstalledVersion response is GOOD = " + statusCode, uri);
                    HttpEntity entity = response.getEntity();
                    if (entity != null)
                    {
                        String responseBody = EntityUtils.toString(entity, "UTF-8");
                        // The body is read into a string first. Consuming the entity then finishes
                        // the stream so the connection can be reused.
                        EntityUtils.consume(entity);
                        return CQXmlParser.GetVersionFromCQPackageList(responseBody);
                    }
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("HTTP GetCustomPackageInstalledVersion response is BAD = " + statusCode, uri);
                    // The bad-status body is consumed without being read, to release the
                    // connection. EntityUtils.consume returns at once on a null entity.
                    EntityUtils.consume(response.getEntity());
                }
            }
            catch (Exception responseException)
            {
                CQConnectorUtil.WriteStackToLog(responseException);
            }

            // Reached when a good status has no entity or when reading the response threw.
            return null;
        }

        internal sealed class StringListTypeToken : TypeToken
        {
            internal StringListTypeToken()
            {
            }
        }

        internal sealed class LongListTypeToken : TypeToken
        {
            internal LongListTypeToken()
            {
            }
        }

        /// <summary>
        /// Holds one session's client, host, credentials, workspace and request config. The
        /// constructor sets every field, and no setter changes them afterwards.
        /// </summary>
        public class HttpRequestInfo : java.lang.Object
        {
            private CloseableHttpClient client = null;

            private HttpHost targetHost = null;

            private UsernamePasswordCredentials credentials = null;

            private String workspace = null;

            private RequestConfig requestConfig = null;

            public HttpRequestInfo(CloseableHttpClient client, HttpHost targetHost, UsernamePasswordCredentials credentials, String workspace, RequestConfig requestConfig)
            {
                this.client = client;
                this.targetHost = targetHost;
                this.credentials = credentials;
                this.workspace = workspace;
                this.requestConfig = requestConfig;
            }

            public virtual UsernamePasswordCredentials getUserCredentials()
            {
                return credentials;
            }

            public virtual CloseableHttpClient getClient()
            {
                return client;
            }

            public virtual HttpHost getTargetHost()
            {
                return targetHost;
            }

            public virtual RequestConfig getRequestConfig()
            {
                return requestConfig;
            }

            /// <summary>
            /// Builds a new context on each call, so requests never share one. The credentials
            /// provider supplies the stored credentials, and the auth cache holds a BasicScheme for
            /// the host. Together these send Basic auth on the first request instead of waiting for
            /// a 401 challenge.
            /// </summary>
            public virtual HttpClientContext getContext()
            {
                BasicCredentialsProvider basicCredentialsProvider = new BasicCredentialsProvider();
                // The scope is the host name plus port, so the credentials are offered only to
                // that exact host and port.
                basicCredentialsProvider.setCredentials(new AuthScope(targetHost.getHostName(), targetHost.getPort()), credentials);
                BasicAuthCache basicAuthCache = new BasicAuthCache();
                BasicScheme basicScheme = new BasicScheme();
                basicAuthCache.put(targetHost, basicScheme);
                HttpClientContext httpClientContext = HttpClientContext.create();
                httpClientContext.setCredentialsProvider(basicCredentialsProvider);
                httpClientContext.setAuthCache(basicAuthCache);
                return httpClientContext;
            }

            public virtual String getWorkspace()
            {
                return workspace;
            }
        }

        /// <summary>
        /// Sends the WebDAV versioning LABEL verb. It extends the entity-enclosing base so that an
        /// XML body can be attached. Depth 0 limits the operation to the target resource itself.
        /// </summary>
        internal class LabelMethod : HttpEntityEnclosingRequestBase
        {
            public LabelMethod(URI uri)
            {
                base.setURI(uri);
                addHeader("Accept-Encoding", "gzip,deflate,sdch");
                addHeader("Accept-Language", "en");
                addHeader("Content-Type", "application/xml");
                addHeader("Accept", "*/*");
                addHeader("Connection", "keep-alive");
                addHeader("Depth", "0");
                addHeader("Timeout", "Infinite");
            }

            /// <summary>
            /// HttpClient takes the verb for the request line from this override, not from the
            /// class name.
            /// </summary>
            public override String getMethod()
            {
                return "LABEL";
            }
        }

        /// <summary>
        /// Carries the same header set as LabelMethod. Timeout: Infinite asks the server for a lock
        /// that does not expire on its own.
        /// </summary>
        internal class LockMethod : HttpEntityEnclosingRequestBase
        {
            public LockMethod(URI uri)
            {
                base.setURI(uri);
                addHeader("Accept-Encoding", "gzip,deflate,sdch");
                addHeader("Accept-Language", "en");
                addHeader("Content-Type", "application/xml");
                addHeader("Accept", "*/*");
                addHeader("Connection", "keep-alive");
                addHeader("Depth", "0");
                addHeader("Timeout", "Infinite");
            }

            public override String getMethod()
            {
                return "LOCK";
            }
        }

        /// <summary>
        /// Sets only the URI and adds no default headers, so every header the request needs must be
        /// added by the caller.
        /// </summary>
        public class UnlockMethod : HttpEntityEnclosingRequestBase
        {
            public UnlockMethod(URI uri)
            {
                base.setURI(uri);
            }

            public override String getMethod()
            {
                return "UNLOCK";
            }
        }

        /// <summary>
        /// Lets a caller supply a stream on demand instead of passing an already opened one.
        /// </summary>
        public interface InputStreamProvider
        {
            InputStream getInputStream();
        }
    }
