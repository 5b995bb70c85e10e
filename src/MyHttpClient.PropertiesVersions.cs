/*
 * Sends and reads node data over HTTP for a session whose client, target host, request config and
 * context come from m_SessionHttpClientMap, looked up by the session key. UpdateProperties posts
 * form-encoded name/value pairs to a node path in batches, then sends a final post, and only that
 * final response decides its result. The version helpers fetch the node's ".version.json" through
 * GetMetaDataInfoAsString and scan its "versions" array. GetAllDependantsByBFSLevel1 sends a GET
 * to "/bin/publishlistener" and gathers strings from the "paths" and "missing" arrays. Exceptions
 * caught inside the try blocks are logged and turned into false, null or an empty list rather than
 * rethrown.
 */
using System;
using java.util;
using org.apache.commons.httpclient.util;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;

public partial class MyHttpClient : java.lang.Object
{
    /// <summary>
    /// Each map key is a property name and each value is an ArrayList of strings. Returns true only
    /// when the last post gets a 2xx or 3xx status.
    /// </summary>
    public static bool UpdateProperties(string cmsSession, string nodePath, java.util.concurrent.ConcurrentHashMap propsMap)
    {
        // Posts go to the node path itself, so a trailing ".json" is cut off; "/content/a.json"
        // becomes "/content/a". LastIndexOf finds the suffix that EndsWith just matched.
        if (nodePath.EndsWith(".json", StringComparison.Ordinal))
        {
            nodePath = nodePath.Substring(0, nodePath.LastIndexOf(".json", StringComparison.Ordinal));
        }
        try
        {
            // An unknown session key makes get return null, and the resulting exception is caught
            // below, so the method returns false.
            CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            HttpPost httpPost = new HttpPost(URIUtil.encodeQuery(targetHost.toURI() + nodePath));
            CQConnectorUtil.WriteStringToLog("{UpdateProperties} HttpPost uri " + targetHost.toURI() + nodePath);
            ArrayList nvps = new ArrayList();
            // The "_charset_" pair leads every batch and is added again after each reset, so it
            // counts toward the MAX_PROPS check.
            nvps.add(new BasicNameValuePair("_charset_", "utf-8"));

            Iterator iterator = propsMap.entrySet().iterator();
            while (iterator.hasNext())
            {
                Map.Entry pair = (Map.Entry)iterator.next();

                // An empty value list sends the name with a null value, which the log records as
                // removing the property.
                if (((ArrayList)pair.getValue()).size() == 0)
                {
                    nvps.add(new BasicNameValuePair((string)pair.getKey(), null));
                    CQConnectorUtil.WriteStringToLog("HTTP UPDATE REMOVING PROPERTY", (string)pair.getKey());
                }
                else
                {
                    // A multi-valued property becomes several pairs with the same name; "tags"
                    // with ["a","b"] adds two pairs.
                    Iterator iterator2 = ((ArrayList)pair.getValue()).iterator();
                    while (iterator2.hasNext())
                    {
                        string value = (string)iterator2.next();
                        nvps.add(new BasicNameValuePair((string)pair.getKey(), value));
                        CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: value = " + value, (string)pair.getKey());
                    }
                }

                // The size is checked only after a whole entry has been added, so a batch can go
                // past MAX_PROPS by one property's values. With MAX_PROPS at 100 and 99 pairs
                // queued, a five-valued entry makes 104 pairs, and all are sent together.
                if (nvps.size() > MAX_PROPS) // Save MAX_PROPS properties at a time, then reset the list. This is for memory management
                {
                    UrlEncodedFormEntity entity = new UrlEncodedFormEntity(nvps, "UTF-8");
                    // The same HttpPost object is reused for every batch; each send replaces its
                    // entity.
                    httpPost.setEntity(entity);
                    RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                    if (requestConfig != null)
                    {
                        httpPost.setConfig(requestConfig);
                    }
                    HttpResponse response = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
                    // Logging the reason phrase is guarded so that a failure here cannot abort the
                    // update.
                    try
                    {
                        CQConnectorUtil.WriteStringToLog("update properties :: response " + response.getStatusLine().getReasonPhrase());
                    }
                    catch (Exception exception)
                    {
                        CQConnectorUtil.WriteStackToLog(exception);
                    }

                    int statusCode = response.getStatusLine().getStatusCode();
                    // The response body is consumed before the client is used again for the next
                    // batch or the final post.
                    EntityUtils.consume(response.getEntity());
                    CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + statusCode);

                    // A batch's status is only logged; the loop goes on whatever it is, and it
                    // does not affect the return value.
                    if (200 <= statusCode && statusCode < 400)
                    {
                        CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
                    }

                    nvps = new ArrayList();
                    nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
                }
            }

            // The final post is always sent, even when the map is empty and the list holds only
            // "_charset_", or when the last entry has just flushed a batch.
            UrlEncodedFormEntity finalEntity = new UrlEncodedFormEntity(nvps, "UTF-8");
            httpPost.setEntity(finalEntity);
            RequestConfig finalRequestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (finalRequestConfig != null)
            {
                httpPost.setConfig(finalRequestConfig);
            }
            HttpResponse finalResponse = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            int finalStatusCode = finalResponse.getStatusLine().getStatusCode();
            EntityUtils.consume(finalResponse.getEntity());
            CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + finalStatusCode);
            // Any status from 200 to 399 counts as success, so a 302 redirect returns true.
            if (200 <= finalStatusCode && finalStatusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
                return true;
            }
        }
        catch (Exception exception)
        {
            CQConnectorUtil.WriteStackToLog(exception);
        }

        // Reached for a status outside 200–399 or for any exception caught above.
        CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is BAD");
        return false;
    }

    /// <summary>
    /// Returns the raw metadata string for the node's ".0.json" path without parsing it.
    /// </summary>
    public static string GetNodeVersionLabels(string session, string path)
    {
        return GetMetaDataInfoAsString(session, path + ".0.json");
    }

    /// <summary>
    /// Returns the "renditionsPath" of the first version object that has one. Returns null if none
    /// has it, if "versions" is not an array, or if fetching or parsing throws.
    /// </summary>
    public static string GetAnyVersionNodePath(string cmsSession, string nodePath)
    {
        string versionRenditionPath = null;
        try
        {
            string versionJson = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");
            CQConnectorUtil.WriteStringToLog("VersionJson:" + versionJson);
            JSONParser parser = new JSONParser();
            JSONObject jsonObject = (JSONObject)parser.parse(versionJson);

            object versions = jsonObject.get("versions");
            if (versions is JSONArray)
            {
                JSONArray versionsJsonArray = (JSONArray)versions;
                int x = 0;
                while (x < versionsJsonArray.size())
                {
                    // Entries in the array that are not JSON objects are skipped.
                    if (versionsJsonArray.get(x) is JSONObject)
                    {
                        JSONObject version = (JSONObject)versionsJsonArray.get(x);
                        if (version.containsKey("renditionsPath"))
                        {
                            versionRenditionPath = version.get("renditionsPath").ToString();
                            CQConnectorUtil.WriteStringToLog("versionRenditionPath:" + versionRenditionPath);
                            // Stops at the first match, so later versions are never examined.
                            break;
                        }
                    }
                    x = x + 1;
                }
            }
        }
        catch (Exception exception)
        {
            CQConnectorUtil.WriteStackToLog(exception);
        }
        return versionRenditionPath;
    }

    /// <summary>
    /// Builds one pair per version that has a "comment", with the comment as the pair's name and
    /// the version "id" as its value, in array order.
    /// </summary>
    public static java.util.List GetAnyVersionComments(string cmsSession, string nodePath)
    {
        string comment = null;
        ArrayList commentList = null;
        try
        {
            string versionJson = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");
            CQConnectorUtil.WriteStringToLog("VersionJson:" + versionJson);
            JSONParser parser = new JSONParser();
            JSONObject jsonObject = (JSONObject)parser.parse(versionJson);

            object versions = jsonObject.get("versions");
            // The list is created only after the parse succeeds. If fetching or parsing throws,
            // the method returns null; if "versions" is missing or not an array, it returns an
            // empty list.
            commentList = new ArrayList();
            if (versions is JSONArray)
            {
                JSONArray versionsJsonArray = (JSONArray)versions;
                int x = 0;
                while (x < versionsJsonArray.size())
                {
                    if (versionsJsonArray.get(x) is JSONObject)
                    {
                        JSONObject version = (JSONObject)versionsJsonArray.get(x);
                        if (version.containsKey("comment"))
                        {
                            comment = version.get("comment").ToString();
                            string id = version.get("id").ToString();
                            CQConnectorUtil.WriteStringToLog("comment:" + comment + "id " + id);
                            commentList.add(new BasicNameValuePair(comment, id));
                        }
                    }
                    x = x + 1;
                }
            }
        }
        catch (Exception exception)
        {
            CQConnectorUtil.WriteStackToLog(exception);
        }
        return commentList;
    }

    /// <summary>
    /// The session lookups run outside the try block, so exceptions from them reach the caller.
    /// Failures inside the try block yield an empty list.
    /// </summary>
    public static java.util.List GetAllDependantsByBFSLevel1(string cmsSession, string path)
    {
        CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        ArrayList dependantsList = new ArrayList();
        try
        {
            string url = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
            ArrayList nvps = new ArrayList();
            // The query asks the listener to visit from the given root, follow direct non-keyed
            // references, and report paths. URLEncodedUtils.format percent-encodes the root path.
            nvps.add(new BasicNameValuePair("operation", "visit"));
            nvps.add(new BasicNameValuePair("traverse", "DIRECTNONKEYEDREFS"));
            nvps.add(new BasicNameValuePair("root", path));
            nvps.add(new BasicNameValuePair("visitor", "path"));
            url = url + "?" + URLEncodedUtils.format(nvps, "utf-8");

            HttpGet httpGet = new HttpGet(url);
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpGet.setConfig(requestConfig);
            }
            // The request runs with the session's shared context and, when one is set, its request
            // config.
            HttpResponse response = client.execute(targetHost, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("is version api package installed :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (Exception exception)
            {
                CQConnectorUtil.WriteStackToLog(exception);
            }

            int statusCode = response.getStatusLine().getStatusCode();

            // Only a 2xx or 3xx response is parsed. A success with no entity falls through to the
            // empty list.
            if (200 <= statusCode && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS response is GOOD = " + statusCode, url);
                HttpEntity entity = response.getEntity();
                if (entity != null)
                {
                    string result = EntityUtils.toString(entity, "UTF-8");
                    CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS Response = " + result);
                    EntityUtils.consume(entity);

                    JSONParser parser = new JSONParser();
                    JSONObject jsonObject = (JSONObject)parser.parse(result);
                    object pathJson = jsonObject.get("paths");
                    if (pathJson is JSONArray)
                    {
                        JSONArray pathJsonArray = (JSONArray)pathJson;
                        int x = 0;
                        while (x < pathJsonArray.size())
                        {
                            // Only string entries are kept; other JSON values are skipped.
                            if (pathJsonArray.get(x) is string)
                            {
                                dependantsList.add(pathJsonArray.get(x).ToString());
                            }
                            x = x + 1;
                        }
                    }
                    // Entries from "missing" are appended after those from "paths" in the same
                    // list. Duplicates between the two are not removed.
                    pathJson = jsonObject.get("missing");
                    if (pathJson is JSONArray)
                    {
                        JSONArray pathJsonArray = (JSONArray)pathJson;
                        int x = 0;
                        while (x < pathJsonArray.size())
                        {
                            if (pathJsonArray.get(x) is string)
                            {
                                dependantsList.add(pathJsonArray.get(x).ToString());
                            }
                            x = x + 1;
                        }
                    }
                    return dependantsList;
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is BAD = " + statusCode, url);
                // The body of a failed response is consumed so the connection is released before
                // the empty list is returned.
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (Exception exception)
        {
            CQConnectorUtil.WriteStackToLog(exception);
        }

        return dependantsList;
    }
}
