/*
 * Talks to the content server over HTTP for a session. Each method looks up the session's client,
 * target host, optional request config and context in m_SessionHttpClientMap, builds a request
 * from the host URI plus a node path, executes it and releases the response entity. GetNodeContent
 * streams a node's content to a local file. The preference methods read a user's token list from
 * node metadata JSON and post tokens back as form fields. The review methods call
 * /bin/publishlistener with an operation parameter. Every request treats status 200 to 399 as
 * success, and most failures are logged through CQConnectorUtil and turned into false, an empty
 * result or no effect rather than thrown.
 */
using System;
using System.Collections.Generic;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client;
using org.apache.http.client.methods;
using org.apache.http.client.entity;
using org.apache.http.client.config;
using org.apache.http.client.protocol;
using org.apache.http.impl.auth;
using org.apache.http.impl.client;
using org.apache.http.impl.cookie;
using org.apache.http.message;
using org.apache.http.entity;
using org.apache.http.util;
using org.apache.http.client.utils;

using java.util;
using java.io;
using org.apache.commons.httpclient.util;
using org.apache.commons.io;
using org.apache.jackrabbit.webdav.client.methods;
using org.json.simple;
using org.json.simple.parser;
using System.Collections.Concurrent;

public partial class MyHttpClient
{
    /// <summary>
    /// Downloads the node at nodeuri into fileName. Returns true only when the status is 200–399,
    /// the file passes the writability check and the response has a body; every other path,
    /// including caught exceptions, returns false.
    /// </summary>
    public static Boolean GetNodeContent(String cmsSession, String nodeuri, String fileName)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE: " + fileName, nodeuri);
            CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // The URI is the host URI with the node path appended and then query-encoded; any '+'
            // left after encoding is sent as %2b.
            String nodePathUri = URIUtil.encodeQuery(targetHost.toURI() + nodeuri);
            HttpGet request = new HttpGet(nodePathUri.Replace("+", "%2b"));
            CQConnectorUtil.WriteStringToLog("GetNodeContent ::HttpGet uri " + nodePathUri);
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                request.setConfig(requestConfig);
            }

            // Runs with the session's own context, so state kept there carries across the calls in
            // this file.
            HttpResponse response = httpClient.execute(targetHost, request, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            // Reading the reason phrase is wrapped on its own so that a failure there is logged
            // and the status check below still runs.
            try
            {
                CQConnectorUtil.WriteStringToLog("GetNodeContent :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodeuri);
            }         
            int iStatus = response.getStatusLine().getStatusCode();
            if (iStatus >= 200 && iStatus < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE response is GOOD = " + iStatus, nodeuri);
                HttpEntity responseEntity = response.getEntity();

                // check if we have the permissions to write the file in the output location

                File file = new File(fileName);
                // An existing file counts as not writable when renaming it to itself fails. A file
                // that does not exist yet always passes this check.
                bool fileNotWritable = file.exists() && !file.renameTo(file);
                if (fileNotWritable)
                {
                    // The unused body is still consumed so the connection is released before
                    // returning false.
                    EntityUtils.consume(responseEntity);
                    CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE not written to file PASS due to permissions", nodeuri);
                    return false;
                }
                else
                {
                    if (responseEntity != null)
                    {
                        // WriteToFile reads the content stream first, and consume then releases
                        // whatever remains of it.
                        WriteToFile(responseEntity.getContent(), fileName);
                        EntityUtils.consume(responseEntity);
                        CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE written to file PASS", nodeuri);
                        return true;
                    }
                    else
                    {
                        // With no body the code falls through to the shared tail below, which logs
                        // the status as bad, consumes the entity and returns false.
                        CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE written to file FAIL", nodeuri);
                    }
                }
            }

            // Reached both for statuses outside 200–399 and for a good status whose response had
            // no body.
            CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE response is BAD = " + iStatus, nodeuri);
            EntityUtils.consume(response.getEntity());
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodeuri);
        }

        return false;
    }


    /// <summary>
    /// Returns the tokens stored under the key userId in the node's metadata JSON. The list is
    /// empty when the key is absent or when fetching or parsing fails.
    /// </summary>
    public static List GetGroupPreferenceNodeInfo(String cmsSession, String nodePath, String userId)
    {
        List lockTokenList = new ArrayList();
        try
        {
            // GetMetaDataInfoAsString supplies the JSON text, and a parse error drops to the
            // catch, leaving the list empty.
            string sJSMetaDataFolderProperty = GetMetaDataInfoAsString(cmsSession, nodePath);
            JSONParser parser = new JSONParser();
            JSONObject jsonObject = (JSONObject)parser.parse(sJSMetaDataFolderProperty);

            //If it's groupPreference, then need to find the user id
            if (jsonObject.containsKey(userId))
            {
                object lTokenValue = jsonObject.get(userId);

                // Example: metadata {"u1":["t1","t2"]} yields [t1, t2], while {"u1":"t1"} or a
                // numeric value yields a one-element list built with ToString().
                if (lTokenValue is JSONArray)
                {
                    JSONArray lTokenArray = ((JSONArray)lTokenValue);

                    foreach (object lockToken in lTokenArray)
                    {
                        // Each element is cast to string. A non-string element throws, the
                        // exception is logged, and the list keeps the tokens added before it.
                        lockTokenList.add((string)lockToken);
                    }
                }
                else
                {
                    lockTokenList.add(lTokenValue.ToString());
                }
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }

        return lockTokenList;
    }


    /// <summary>
    /// Posts lockTokenList as repeated fmPreference form fields to nodePath. The outcome is only
    /// logged, so callers cannot tell success from failure.
    /// </summary>
    public static void SetUserFMPreferneceInfo(String cmsSession, String nodePath, List lockTokenList)
    {

        try
        {
            CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            String nodePathUri = URIUtil.encodeQuery(targetHost.toURI() + nodePath);

            HttpPost httpPost = new HttpPost(nodePathUri);
            CQConnectorUtil.WriteStringToLog("{SetUserFMPreferneceInfo} HttpPost uri " + targetHost.toURI() + nodePath);


            List nvps = new ArrayList();
            nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
            // Example: tokens [a, "", b] give _charset_=utf-8, fmPreference=a, fmPreference=b. An
            // empty list sends one fmPreference field with a null value instead.
            if (!lockTokenList.isEmpty())
            {
                foreach (String lockToken in lockTokenList)
                {
                    if (lockToken.Length != 0)
                    {
                        if (lockToken.Equals(""))
                            continue;
                        nvps.add(new BasicNameValuePair("fmPreference", lockToken));
                    }
                }
            }
            else
                nvps.add(new BasicNameValuePair("fmPreference", null));


            // The entity sends the pairs as a URL-encoded form body in UTF-8, matching the
            // _charset_ field included with them.
            UrlEncodedFormEntity postParams = new UrlEncodedFormEntity(nvps, "UTF-8");

            httpPost.setEntity(postParams);

            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }

            HttpResponse response = httpClient.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("set user fm preference :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }


            int iStatus = response.getStatusLine().getStatusCode();
            // The entity is consumed before the status is checked, so the connection is released
            // for every status.
            EntityUtils.consume(response.getEntity());
            CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + iStatus);
            if (iStatus >= 200 && iStatus < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }        
    }

    /// <summary>
    /// Builds the same request as the overload above, except that each token goes under a form
    /// field named by userName instead of fmPreference.
    /// </summary>
    public static void SetUserFMPreferneceInfo(String cmsSession, String nodePath, String userName, List lockTokenList)
    {

        try
        {
            CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            String nodePathUri = URIUtil.encodeQuery(targetHost.toURI() + nodePath);

            HttpPost httpPost = new HttpPost(nodePathUri);
            CQConnectorUtil.WriteStringToLog("{SetUserFMPreferneceInfo} HttpPost uri " + targetHost.toURI() + nodePath);


            List nvps = new ArrayList();
            nvps.add(new BasicNameValuePair("_charset_", "utf-8"));

            if (!lockTokenList.isEmpty())
            {
                foreach (String lockToken in lockTokenList)
                {
                    if (lockToken.Length != 0)
                    {
                        if (lockToken.Equals(""))
                            continue;
                        nvps.add(new BasicNameValuePair(userName, lockToken));
                    }
                }
            }
            else
                nvps.add(new BasicNameValuePair(userName, null));

            UrlEncodedFormEntity postParams = new UrlEncodedFormEntity(nvps, "UTF-8");

            httpPost.setEntity(postParams);

            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }

            HttpResponse response = httpClient.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("set user fm prefernce :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }


            int iStatus = response.getStatusLine().getStatusCode();
            EntityUtils.consume(response.getEntity());
            CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + iStatus);
            if (iStatus >= 200 && iStatus < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }        
    }

    /// <summary>
    /// Chooses how to lock the node. With ignoreLockTokens false, the WebDAV route gets the owner.
    /// With true, the plain HTTP route is used and owner is not passed.
    /// </summary>
    public static string LockNode(string cmsSession, string nodeName, string owner, bool ignoreLockTokens)
    {
        if (!ignoreLockTokens)
            return LockNodeWebdav(cmsSession, nodeName, owner);
        else
            return LockNodeHttp(cmsSession, nodeName);
    }

    /// <summary>
    /// Shorthand that passes true as the third argument of the three-argument overload.
    /// </summary>
    public static bool UpdateMixinProperties(String session, String path) {
        return UpdateMixinProperties(session, path, true);
    }

    /// <summary>
    /// Returns the raw UTF-8 body from the publish listener's COMMENTS operation. On a bad status,
    /// a missing body or a caught exception it returns an empty string.
    /// </summary>
    public static string GetReviewComments(string cmsSession, string nodePath)
    {
        // These session lookups run before the try. If the map yields null for the session, the
        // call on it throws straight to the caller instead of being logged.
        CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        string sThreads = "";

        try
        {
            // make a comment request
            string sUrl = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
            ArrayList nvps = new ArrayList();
            nvps.add(new BasicNameValuePair("source", nodePath));
            nvps.add(new BasicNameValuePair("operation", "COMMENTS"));
            // The parameters are form-encoded and appended after the base URL is encoded. For
            // example, nodePath /content/a b becomes source=%2Fcontent%2Fa+b&operation=COMMENTS.
            sUrl += "?" + URLEncodedUtils.format(nvps, "utf-8");

            HttpGet httpGet = new HttpGet(sUrl);
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpGet.setConfig(requestConfig);
            }

            HttpResponse response = httpClient.execute(targetHost, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            int iStatus = response.getStatusLine().getStatusCode();
            if (iStatus >= 200 && iStatus < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetReviewComments response is GOOD = " + iStatus, sUrl);
                HttpEntity responseEntity = response.getEntity();
                if (responseEntity != null)
                {
                    // IOUtils reads the full stream as UTF-8 before consume releases the
                    // connection.
                    sThreads = IOUtils.toString(responseEntity.getContent(), "UTF-8");
                    EntityUtils.consume(responseEntity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetReviewComments response is BAD = " + iStatus, sUrl);
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (Exception e) { CQConnectorUtil.WriteStackToLog(e); }

        return sThreads;
    }

    /// <summary>
    /// Asks the publish listener to run the REVIEW operation on nodePath and returns true for any
    /// status 200–399. The body is discarded.
    /// </summary>
    public static bool StartReviewComments(string cmsSession, string nodePath)
    {
        // As in GetReviewComments, the lookups sit outside the try, so a null session entry throws
        // to the caller.
        CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        Boolean bSuccess = false;

        try
        {
            // listener call
            string sUrl = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
            ArrayList nvps = new ArrayList();
            nvps.add(new BasicNameValuePair("source", nodePath));
            nvps.add(new BasicNameValuePair("operation", "REVIEW"));
            sUrl += "?" + URLEncodedUtils.format(nvps, "utf-8");

            HttpGet httpGet = new HttpGet(sUrl);
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpGet.setConfig(requestConfig);
            }

            HttpResponse response = httpClient.execute(targetHost, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            int iStatus = response.getStatusLine().getStatusCode();
            if (iStatus >= 200 && iStatus < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP StartReviewComments response is GOOD = " + iStatus, sUrl);
                bSuccess = true;

                HttpEntity responseEntity = response.getEntity();
                if (responseEntity != null)
                {
                    // The body is consumed only to release the connection. bSuccess is already set
                    // and does not depend on the body.
                    EntityUtils.consume(responseEntity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP StartReviewComments response is BAD = " + iStatus, sUrl);
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (Exception e) { CQConnectorUtil.WriteStackToLog(e); }

        return bSuccess;
    }

}
