/*
 * Keeps a process-wide map from a session key to the per-session HTTP state (pooled client, target
 * host, credentials, workspace and optional proxy request config) and runs JSON and form requests
 * against that host. InitHttpClient must run first: it registers the entry and probes the server,
 * and the entry is removed again if the probe fails. Every other method is addressed only by the
 * session key and fetches its client, host and config from the map. Results come back as plain
 * strings, or as null or a default marker on failure, rather than as exceptions.
 */
using java.lang;
using java.net;
using java.util.concurrent;
using org.apache.commons.httpclient.util;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.impl.client;
using org.apache.http.impl.conn;
using org.apache.http.message;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;


public partial class MyHttpClient : Object
{
    private static int MAX_PROPS;

    private const string LOCK_TOKEN_HEADER = "Lock-Token";

    public static string _METADATA_;
    /**
     * Hashmap of cmssession and HttpClient.
     */
    private static ConcurrentHashMap m_SessionHttpClientMap;

    /// <summary>
    /// Proxy type, server and port are static, so they apply to every session initialised
    /// afterwards. A type other than "http" or "https" (case ignored) leaves the request config
    /// null, so no proxy is used.
    /// </summary>
    private static string m_proxyType;

    private static string m_proxyServer;

    private static int m_proxyPort;

    /// <summary>
    /// Init http client custom
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="server"></param>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public static bool InitHttpClient(string cmsSession, string server,  string userName, string password, string workspace)
    {

        // Every failure, thrown or from a null probe response, drops the session entry so a
        // half-initialised session is not left in the map.
        try
        {
            URL url = new URL(server);
            // This sets a JVM-wide system property, so it affects every HTTPS connection in the
            // process that reads it, not just this session.
            java.lang.System.setProperty("https.protocols", "TLSv1,TLSv1.1,TLSv1.2");

            var cm = new PoolingHttpClientConnectionManager();

            // Pool total and per-route limit are both MYTHREADS. All requests go to one target
            // host, so the per-route limit is the one that actually caps concurrency.
            cm.setMaxTotal(CQConnectorInterface.MYTHREADS);
            cm.setDefaultMaxPerRoute(CQConnectorInterface.MYTHREADS);

            var httpClient = HttpClients.custom().setConnectionManager(cm).build();
            // URL.getPort() is -1 when the server string has no explicit port, and HttpHost then
            // falls back to the scheme's default port.
            HttpHost targetHost = new HttpHost(url.getHost(), url.getPort(), url.getProtocol());

            CQConnectorUtil.WriteStringToLog("url host  " + url.getHost());

            CQConnectorUtil.WriteStringToLog("url port " + url.getPort());

            CQConnectorUtil.WriteStringToLog("url.getProtocol() " + url.getProtocol());

            RequestConfig requestConfig = null;
            if (!String.instancehelper_isEmpty(m_proxyType))
            {
                if (String.instancehelper_equalsIgnoreCase(m_proxyType, "http"))
                {

                    CQConnectorUtil.WriteStringToLog("proxy type is http" + m_proxyType);
                    HttpHost proxyHttp = new HttpHost(m_proxyServer, m_proxyPort, "http");
                    requestConfig = RequestConfig.custom().setProxy(proxyHttp).build();
                }
                else if(String.instancehelper_equalsIgnoreCase(m_proxyType, "https"))
                {
                    CQConnectorUtil.WriteStringToLog("proxy type is https" + m_proxyType);
                    HttpHost proxyHttps = new HttpHost(m_proxyServer, m_proxyPort, "https");
                    requestConfig = RequestConfig.custom().setProxy(proxyHttps).build();
                }
            }  

            // The credentials are stored here and read back by GetUserID.
            HttpRequestInfo info = new HttpRequestInfo(httpClient, targetHost,new UsernamePasswordCredentials(userName, password), workspace, requestConfig);
            // The entry is registered before the probe because the probe request finds its client
            // only through the session key. An existing entry under the same key is replaced.
            m_SessionHttpClientMap.put(cmsSession, info);
            // The probe path "/.0.json" only tests reachability. Any non-null string counts as
            // success, whatever its content.
            string responseString = GetMetaDataInfoAsString(cmsSession, "/.0.json") ;
            CQConnectorUtil.WriteStringToLog("InitHttpClient :: GetMetaDataInfoAsString " + responseString );
            if ( responseString != null)
            {
                java.lang.System.@out.println(responseString);
                return true;
            }
            MyHttpClient.LogoutHttpClient(cmsSession);
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            MyHttpClient.LogoutHttpClient(cmsSession);
        }
        return false;
    }

    public static string GetPreferenceNodePath(string cmsSession, string username)
    {
        // The username is appended without URL encoding, and the server's search is trusted to
        // return matching entries.
        string nodeURi = "/bin/security/authorizables.json?filter=" + username;
        string nodePath = null;

        try
        {
            CQConnectorUtil.WriteStringToLog("Trying to get user preference node", "nodeuri");


            // A failed fetch or unparsable response throws inside the try and ends in the logged
            // null return below.
            string response = GetMetaDataInfoAsString(cmsSession, nodeURi);

            JSONParser parser = new JSONParser();

            var jsonObject = (JSONObject)parser.parse(response);

                if (jsonObject.containsKey("authorizables"))
                {
                    object resourceArray = jsonObject.get("authorizables");
                    if (resourceArray is JSONArray)
                    {
                        JSONArray jsonArray = (JSONArray)resourceArray;
                        for (int i = 0; i < jsonArray.size(); i++)
                        {
                            if (jsonArray.get(i) is JSONObject)
                            {
                                object jsonResObj = jsonArray.get(i);

                                // Entries missing any of the three keys are skipped, and the first
                                // complete entry wins. For example,
                                // {"authorizables":[{"principal":"p","type":"user","home":"/home/users/a"}]}
                                // returns "/home/users/a".
                                if (((JSONObject)jsonResObj).containsKey("principal") && ((JSONObject)jsonResObj).containsKey("type") && ((JSONObject)jsonResObj).containsKey("home"))
                                {
                                    object home = ((JSONObject)jsonResObj).get("home");
                                    nodePath = Object.instancehelper_toString(home);
                                    return nodePath;
                                }
                            }
                        }
                    }
                }   

        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodeURi);
        }
        CQConnectorUtil.WriteStringToLog("!!! GetPreferenceNodePath :: Response is BAD !!!", nodeURi);

        return null;
    }

    public static string GetUserID(string cmsSession)
       {

        try
        {
            CQConnectorUtil.WriteStringToLog("{GetUserID} cmsSession" + cmsSession);
            // An unknown session gives a null map lookup, so dereferencing it throws, the catch
            // logs it and null is returned.
            CQConnectorUtil.WriteStringToLog("{GetUserID} return value" + ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getUserCredentials().getUserName());
            return ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getUserCredentials().getUserName();

        }
        catch (System.Exception  e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
        return null;
    }


    public static bool PathExists(string session, string path)
    {
       // The JSON selector is appended directly to the path, so "/content/a" is probed as
       // "/content/a.1.json"; existence means any non-null response.
       return GetMetaDataInfoAsString(session, path+ ".1.json") != null;
    }

    public static string GetMetaDataInfoAsString(string cmsSession, string nodeuri )
    {
        // The single-session form always passes true to the three-argument overload.
        return GetMetaDataInfoAsString(cmsSession, nodeuri, true);
    }


    public static string GetOwnerAndFileStatus(string cmsSession, string path)
    {
        // These lookups sit outside the try, so an unknown session key throws to the caller
        // instead of returning the default.
        CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();

        HttpHost host = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

        // Default result, returned unchanged from every failure path: NULLSTRING, separator,
        // NULLSTRING.
        string retVal = CQConnectorUtil.NULLSTRING + CQConnectorUtil.OWNERSTATUSSEPARATOR + CQConnectorUtil.NULLSTRING;

 
        try
        {
            // The form POST asks the versioncontrol servlet for "lockstatus" of a single path,
            // sent as a UTF-8 url-encoded body.
            string uri = URIUtil.encodeQuery(host.toURI() + "/bin/fmdita/versioncontrol");
            HttpPost request = new HttpPost(uri);

            CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus : HttpPost uri " + uri);


            var nameValuePairs = new java.util.ArrayList();
            nameValuePairs.add(new BasicNameValuePair("_charset_", "utf-8"));
            nameValuePairs.add(new BasicNameValuePair("operation", "lockstatus"));
            nameValuePairs.add(new BasicNameValuePair("files", path));

            CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus : HttpPost BasicNameValuePair _charset_ utf-8 operation lockstatus files " + path);

            var entity = new UrlEncodedFormEntity(nameValuePairs, "UTF-8");

            request.setEntity(entity);

            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                request.setConfig(requestConfig);
            }

            HttpResponse response = client.execute(host, request, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());

            // Logging the reason phrase is isolated so a failure there cannot abort the status
            // handling below.
            try
            {
                CQConnectorUtil.WriteStringToLog("get owner and file status :: response " + response.getStatusLine().getReasonPhrase());

            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }


            try
            {
                CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus response=" + Object.instancehelper_toString(response));
                int status = response.getStatusLine().getStatusCode();
                

                // Any 2xx or 3xx status is treated as a usable answer; 4xx and 5xx leave the
                // default result.
                if (status >= 200 && status < 400)
                {
                    CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is GOOD = " + status, uri);
                    CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is GOOD for path= ", path);


                    HttpEntity responseEntity = response.getEntity();

                    string jsonResponseString = EntityUtils.toString(response.getEntity(), "UTF-8");
                    CQConnectorUtil.WriteStringToLog("response", jsonResponseString);

                    // Only the exact compact text "status":"error" marks a server-side error. A
                    // spaced variant would fall through to parsing.
                    if (!jsonResponseString.Contains("\"status\":\"error\""))
                    {
                        // The slice runs from the last '{' to the first '}' inclusive. For
                        // {"r":{"status":"locked","owner":"u"}}, index1 is 5 and index2 lands on
                        // the inner object's closing brace, giving
                        // {"status":"locked","owner":"u"}. If the first '}' comes before the last
                        // '{', substring throws and the default is returned.
                        int index1 = String.instancehelper_lastIndexOf(jsonResponseString, "{");
                        int index2 = String.instancehelper_indexOf(jsonResponseString, "}");
                        jsonResponseString = String.instancehelper_substring(jsonResponseString, index1, index2 + 1);
                        JSONParser parser = new JSONParser();
                        JSONObject jsonObject = (JSONObject)parser.parse(jsonResponseString);
                        string lockStatus = CQConnectorUtil.EMPTYSTRING;
                        string currentUser = CQConnectorUtil.NULLSTRING;
                        string isOwner = "no";
                        string strowner = CQConnectorUtil.NULLSTRING;
                        lockStatus = (string)jsonObject.get("status");
                        currentUser = (string)jsonObject.get("currentuser");
                        isOwner = (string)jsonObject.get("isOwner");
                        strowner = (string)jsonObject.get("owner");

                        // A non-empty owner gives "owner" + separator + status. An empty owner
                        // with the unlocked status gives the current user instead. Any other
                        // combination keeps the default.
                        if (!String.instancehelper_equals(strowner, CQConnectorUtil.EMPTYSTRING))
                        {
                            retVal = strowner + CQConnectorUtil.OWNERSTATUSSEPARATOR + lockStatus;
                        }
                        else if (String.instancehelper_equals(lockStatus, CQConnectorUtil.FILEUNLOCKEDSTRING) && String.instancehelper_equals(strowner, CQConnectorUtil.EMPTYSTRING))
                        {
                            retVal = currentUser + CQConnectorUtil.OWNERSTATUSSEPARATOR + lockStatus;
                        }

                        CQConnectorUtil.WriteStringToLog("fileInfo current user is  ", currentUser);
                        CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is = " + jsonResponseString, uri);
                        // Must consume the entity here to get internal connection to be free
                        if (responseEntity != null)
                        {
                            EntityUtils.consume(responseEntity);
                        }
                    }
                    else
                    {
                        if (responseEntity != null)
                        {
                            EntityUtils.consume(responseEntity);
                        }
                        CQConnectorUtil.WriteStringToLog("response", jsonResponseString);
                        CQConnectorUtil.WriteStringToLog("response has status error");
                    }
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is BAD = " + status, uri);
                    CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is BAD for path= ", path);

                }
                // Reached after both status branches, so the bad-status path also releases its
                // pooled connection.
                EntityUtils.consume(response.getEntity());// Must consume the entity here to get internal connection to be free
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
        return retVal;
    }


    public static void LogoutHttpClient(string cmsSession )
    {

        try
        {
            // Only the map entry is removed. Later calls with this key find no entry, and removing
            // an absent key is a no-op.
            m_SessionHttpClientMap.remove(cmsSession);

        }
        catch (System.Exception  e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
    }

    public static string GetVersionNodePath(string cmsSession, string nodePath, string version)
    {
        string renditionPath = null;
        try
        {
            // The version listing is fetched from the node path plus ".version.json", for example
            // "/content/a.version.json".
            string response = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");

            JSONParser parser = new JSONParser();
            var jsonObject = (JSONObject)parser.parse(response);
            var versionInfo = jsonObject.get("versions");
            // If "versions" is missing or not an array, nothing is searched and null is returned.
            if (versionInfo is JSONArray)
            {
                JSONArray jsonArray = (JSONArray)versionInfo;
                for (int i = 0; i < jsonArray.size(); i++)
                {
                    if (jsonArray.get(i) is JSONObject)
                    {
                        object jsonResObj = jsonArray.get(i);

                        if (((JSONObject)jsonResObj).containsKey("version"))
                        {

                            string versionName = Object.instancehelper_toString(((JSONObject)jsonResObj).get("version"));
                            // Versions are compared as strings, so "1.0" does not match "1".
                            if (String.instancehelper_equals(versionName, version))
                            {
                                if (((JSONObject)jsonResObj).containsKey("renditionsPath"))
                                {
                                    renditionPath = Object.instancehelper_toString(((JSONObject)jsonResObj).get("renditionsPath"));
                                }
                                // The loop stops at the first matching version even when it has no
                                // renditionsPath. With
                                // [{"version":"1.1"},{"version":"1.1","renditionsPath":"/r"}] and
                                // "1.1", the result is null.
                                break;
                            }
                        }
                    }
                }

            }

        }
        catch (System.Exception  e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
        return renditionPath;
    }



}
