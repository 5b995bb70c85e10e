/*
 * Calls review and search operations on a /bin/publishlistener endpoint of the server tied to a
 * CMS session, using Apache HttpClient from .NET. Every method looks up the session's
 * HttpRequestInfo in the shared m_SessionHttpClientMap and reads the client, target host, optional
 * request config and execution context from it, so the session must be registered there before any
 * call. The request methods build the endpoint URI, append their parameters as a UTF-8
 * form-encoded query string, execute, treat status 200 to 399 as success and consume the response
 * entity. Exceptions that map to java.lang.Exception are logged and turned into a default result
 * (false, an empty list or 0); others propagate.
 */
using IKVM.Runtime;
using java.lang;
using java.util;
using com.google.gson;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.protocol;
using org.apache.http.util;

public partial class MyHttpClient : java.lang.Object
{
        /// <summary>
        /// Posts a comment for nodePath with the ADDCOMMENT operation and returns true only when
        /// the server answers with a status from 200 to 399.
        /// </summary>
        public static bool AddReviewComment(string cmsSession, string nodePath, string comment)
        {
            // These lookups sit before the try, so a failure to find the session's entry
            // propagates to the caller instead of being logged.
            CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            bool flagSuccess = false;
            try
            {
                // encodeQuery escapes only the base URL; parameter values are encoded once, by
                // URLEncodedUtils.format when the query string is appended.
                string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(httpTarget.toURI() + "/bin/publishlistener");
                ArrayList nameValuePairs = new ArrayList();
                nameValuePairs.add(new BasicNameValuePair("source", nodePath));
                nameValuePairs.add(new BasicNameValuePair("comment", comment));
                nameValuePairs.add(new BasicNameValuePair(":operation", "ADDCOMMENT"));
                // Parameters travel in the query string and the POST carries no body; format
                // form-encodes them, so the comment "needs work" becomes comment=needs+work and
                // the key :operation becomes %3Aoperation.
                uri = uri + "?" + URLEncodedUtils.format(nameValuePairs, "utf-8");
                HttpPost httpPost = new HttpPost(uri);
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                // A null config leaves the client's own defaults in effect for this request.
                if (requestConfig != null)
                    httpPost.setConfig(requestConfig);
                // Passing the session's stored context reuses the same HttpContext across every
                // call made for that session.
                HttpResponse httpresponse = httpClient.execute(httpTarget, httpPost, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                int statusCode = httpresponse.getStatusLine().getStatusCode();
                // Redirect statuses count as success too: a 302 sets flagSuccess to true, while a
                // 404 or 500 leaves it false.
                if (statusCode >= 200 && statusCode < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP AddReviewComment response is GOOD = " + statusCode, uri);
                    flagSuccess = true;
                    HttpEntity entityresponse = httpresponse.getEntity();
                    // Consuming the entity fully lets the underlying connection be released for
                    // reuse.
                    if (entityresponse != null)
                        EntityUtils.consume(entityresponse);
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("HTTP AddReviewComment response is BAD = " + statusCode, uri);
                    // Error bodies are consumed for the same reason; flagSuccess stays false.
                    EntityUtils.consume(httpresponse.getEntity());
                }
            }
            catch (System.Exception ex)
            {
                // When MapException yields null, the original exception is rethrown unchanged;
                // otherwise the stack is logged and flagSuccess is returned as it stands, so an
                // exception while consuming a 2xx body still returns true.
                java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(e);
            }
            return flagSuccess;
        }

        /// <summary>
        /// Follows the same request flow as AddReviewComment, posting the reply text against
        /// commentId on nodePath with the ADDREPLY operation.
        /// </summary>
        public static bool AddReviewReply(string cmsSession, string nodePath, string commentId, string reply)
        {
            CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            bool flagSuccess = false;
            try
            {
                string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(httpTarget.toURI() + "/bin/publishlistener");
                ArrayList nameValuePairs = new ArrayList();
                nameValuePairs.add(new BasicNameValuePair("source", nodePath));
                nameValuePairs.add(new BasicNameValuePair("commentId", commentId));
                nameValuePairs.add(new BasicNameValuePair("reply", reply));
                nameValuePairs.add(new BasicNameValuePair(":operation", "ADDREPLY"));
                // The comment id and reply are form-encoded into the query string; a reply of "ok,
                // done" is sent as reply=ok%2C+done.
                uri = uri + "?" + URLEncodedUtils.format(nameValuePairs, "utf-8");
                HttpPost httpPost = new HttpPost(uri);
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                    httpPost.setConfig(requestConfig);
                HttpResponse httpresponse = httpClient.execute(httpTarget, httpPost, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                int statusCode = httpresponse.getStatusLine().getStatusCode();
                if (statusCode >= 200 && statusCode < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP AddReviewReply response is GOOD = " + statusCode, uri);
                    flagSuccess = true;
                    HttpEntity entityresponse = httpresponse.getEntity();
                    if (entityresponse != null)
                        EntityUtils.consume(entityresponse);
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("HTTP AddReviewReply response is BAD = " + statusCode, uri);
                    EntityUtils.consume(httpresponse.getEntity());
                }
            }
            catch (System.Exception ex)
            {
                // As in AddReviewComment, only mapped exceptions are swallowed, and the method
                // then returns false unless success was already recorded.
                java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(e);
            }
            return flagSuccess;
        }

        /// <summary>
        /// Runs a SEARCH_EX GET under path and returns the list parsed from the JSON body; the list
        /// is empty on a non-success status, a missing body, JSON null or any caught failure.
        /// </summary>
        public static List GetSearchResults(string cmsSession, string path, string query)
        {
            CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string jsonstring = "";
            // Starting with an empty list means each early exit still returns a non-null list.
            List results = new ArrayList();
            try
            {
                string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(httpTarget.toURI() + "/bin/publishlistener");
                ArrayList nameValuePairs = new ArrayList();
                nameValuePairs.add(new BasicNameValuePair("path", path));
                // A query containing FM_SEP is an attribute search: "colorFM_SEPblue" sends
                // attrname=color and attrvalue=blue; any other query is sent as free text.
                if (query.Contains("FM_SEP"))
                {
                    // Java split drops trailing empty strings, so "colorFM_SEP" yields one
                    // element, index 1 throws, and the catch returns the empty list;
                    // "aFM_SEPbFM_SEPc" sends only a and b.
                    string[] nameAndValue = java.lang.String.instancehelper_split(query, "FM_SEP");
                    nameValuePairs.add(new BasicNameValuePair("attrname", nameAndValue[0]));
                    nameValuePairs.add(new BasicNameValuePair("attrvalue", nameAndValue[1]));
                }
                else
                    nameValuePairs.add(new BasicNameValuePair("text", query));
                // This GET uses the key operation, while the POST methods in this class use
                // :operation.
                nameValuePairs.add(new BasicNameValuePair("operation", "SEARCH_EX"));
                uri = uri + "?" + URLEncodedUtils.format(nameValuePairs, "utf-8");
                HttpGet httpGet = new HttpGet(uri);
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                    httpGet.setConfig(requestConfig);
                HttpResponse httpresponse = httpClient.execute(httpTarget, httpGet, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                int statusCode = httpresponse.getStatusLine().getStatusCode();
                if (statusCode >= 200 && statusCode < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP GetSearchResults response is GOOD = " + statusCode, uri);
                    HttpEntity entityresponse = httpresponse.getEntity();
                    if (entityresponse != null)
                    {
                        Gson gson = new Gson();
                        // The body is read as UTF-8 text before parsing, which consumes the
                        // stream; the later consume call then has nothing left to drain.
                        jsonstring = EntityUtils.toString(entityresponse, "UTF-8");
                        java.lang.reflect.Type type = new MyHttpClient.StringListTypeToken().getType();
                        results = (List) gson.fromJson(jsonstring, type);
                        // Gson returns null for an empty body or a literal JSON null, so the
                        // result is replaced with an empty list.
                        if (results == null)
                            results = new ArrayList();
                        EntityUtils.consume(entityresponse);
                    }
                }
                else
                {
                    // On a non-success status the empty list from the start is returned.
                    CQConnectorUtil.WriteStringToLog("HTTP GetSearchResults response is BAD = " + statusCode, uri);
                    EntityUtils.consume(httpresponse.getEntity());
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null)
                    throw;
                // A logged failure returns whatever results held at that moment, which is the
                // empty list unless parsing had already finished.
                CQConnectorUtil.WriteStackToLog(e);
            }
            return results;
        }

        /// <summary>
        /// Asks for the REVIEWSTATUS of one node and returns the first number of the JSON reply as
        /// an int, or 0 when the status is not a success, the body is missing or parsing fails.
        /// </summary>
        public static int IsUnderReview(string cmsSession, string nodePath)
        {
            CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            int reviewStatus = 0;
            List results = new ArrayList();
            try
            {
                string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(httpTarget.toURI() + "/bin/publishlistener");
                ArrayList nameValuePairs = new ArrayList();
                // topics is sent as a one-element JSON array built by concatenation, so nodePath
                // /content/a gives ["/content/a"] before form encoding.
                nameValuePairs.add(new BasicNameValuePair("topics", "[\"" + nodePath + "\"]"));
                nameValuePairs.add(new BasicNameValuePair("operation", "REVIEWSTATUS"));
                uri = uri + "?" + URLEncodedUtils.format(nameValuePairs, "utf-8");
                HttpGet httpGet = new HttpGet(uri);
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                    httpGet.setConfig(requestConfig);
                HttpResponse httpresponse = httpClient.execute(httpTarget, httpGet, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                int statusCode = httpresponse.getStatusLine().getStatusCode();
                if (statusCode >= 200 && statusCode < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP IsUnderReview response is GOOD = " + statusCode, uri);
                    HttpEntity entityresponse = httpresponse.getEntity();
                    if (entityresponse != null)
                    {
                        Gson gson = new Gson();
                        string jsonstring = EntityUtils.toString(entityresponse, "UTF-8");
                        java.lang.reflect.Type type = new MyHttpClient.LongListTypeToken().getType();
                        results = (List) gson.fromJson(jsonstring, type);
                        // An empty parsed list, or a null one from an empty body, throws here; the
                        // catch logs it and 0 is returned. intValue keeps only the low 32 bits of
                        // the Long.
                        reviewStatus = ((Long) results.get(0)).intValue();
                        EntityUtils.consume(entityresponse);
                    }
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("HTTP IsUnderReview response is BAD = " + statusCode, uri);
                    // A non-success reply leaves reviewStatus at 0, the same value a parsing
                    // failure gives.
                    EntityUtils.consume(httpresponse.getEntity());
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(e);
            }
            return reviewStatus;
        }

        /// <summary>
        /// Posts a new status for commentId on nodePath with the COMMENTSTATUSCHANGE operation and
        /// returns true only for a reply from 200 to 399.
        /// </summary>
        public static bool CommentStatusChange(string cmsSession, string nodePath, string commentId, string status)
        {
            CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            bool flagSuccess = false;
            try
            {
                string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(httpTarget.toURI() + "/bin/publishlistener");
                ArrayList nameValuePairs = new ArrayList();
                nameValuePairs.add(new BasicNameValuePair("source", nodePath));
                nameValuePairs.add(new BasicNameValuePair("commentId", commentId));
                nameValuePairs.add(new BasicNameValuePair("status", status));
                nameValuePairs.add(new BasicNameValuePair(":operation", "COMMENTSTATUSCHANGE"));
                // The status text is passed through as given; the server decides which values it
                // accepts, and any refusal shows up only as a non-success status.
                uri = uri + "?" + URLEncodedUtils.format(nameValuePairs, "utf-8");
                HttpPost httpPost = new HttpPost(uri);
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                    httpPost.setConfig(requestConfig);
                HttpResponse httpresponse = httpClient.execute(httpTarget, httpPost, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                int statusCode = httpresponse.getStatusLine().getStatusCode();
                if (statusCode >= 200 && statusCode < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is GOOD = " + statusCode, uri);
                    flagSuccess = true;
                    HttpEntity entityresponse = httpresponse.getEntity();
                    if (entityresponse != null)
                        EntityUtils.consume(entityresponse);
                }
                else
                {
                    // A rejected change leaves flagSuccess false and logs the status together with
                    // the full request URI.
                    CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is BAD = " + statusCode, uri);
                    EntityUtils.consume(httpresponse.getEntity());
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(e);
            }
            return flagSuccess;
        }

        /// <summary>
        /// Returns the session's target host as a URI string with scheme, host name and, when set,
        /// port; nothing is caught here, so a missing session throws to the caller.
        /// </summary>
        public static string GetServerURL(string cmsSession)
        {
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            return httpTarget.toURI();
        }

        /// <summary>
        /// Probes the bare endpoint with a GET carrying no parameters and reports true whenever it
        /// answers with a status from 200 to 399.
        /// </summary>
        public static bool IsCustomPackageInstalled(string cmsSession)
        {
            CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost httpTarget = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            bool installed = false;
            try
            {
                string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(httpTarget.toURI() + "/bin/publishlistener");
                HttpGet httpGet = new HttpGet(uri);
                CQConnectorUtil.WriteStringToLog("IsCustomPackageInstalled :: uri " + uri);
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                    httpGet.setConfig(requestConfig);
                HttpResponse httpresponse = httpClient.execute(httpTarget, httpGet, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                // The inner try keeps a failure while logging the reason phrase from skipping the
                // status check below.
                try
                {
                    CQConnectorUtil.WriteStringToLog("is custom package installed :: response " + httpresponse.getStatusLine().getReasonPhrase());
                }
                catch (System.Exception ex)
                {
                    java.lang.Exception e1 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                    if (e1 == null)
                        throw;
                    CQConnectorUtil.WriteStackToLog(e1);
                }
                // The status line is read again here, after the logging step, whether or not that
                // step failed.
                int statusCode = httpresponse.getStatusLine().getStatusCode();
                if (statusCode >= 200 && statusCode < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP IsCustomPackageInstalled response is GOOD = " + statusCode, uri);
                    // A redirect such as 302 also sets installed to true.
                    installed = true;
                    HttpEntity entityresponse = httpresponse.getEntity();
                    if (entityresponse != null)
                        EntityUtils.consume(entityresponse);
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("HTTP IsCustomPackageInstalled response is BAD = " + statusCode, uri);
                    // Any 4xx or 5xx reply, including 404, leaves installed false.
                    EntityUtils.consume(httpresponse.getEntity());
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception e2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e2 == null)
                    throw;
                // A mapped failure during the request, such as a connection error, is logged and
                // reported as not installed.
                CQConnectorUtil.WriteStackToLog(e2);
            }
            return installed;
        }
}
