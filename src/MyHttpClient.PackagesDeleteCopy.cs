/*
 * Sends HTTP requests for a registered session to a content server through Apache HttpClient: a
 * lock-status probe, node delete, copy or move, a metadata fetch and setting a dependents
 * property. It also stores proxy settings and writes a stream to a local file. Every request
 * method looks up the session's HttpRequestInfo in m_SessionHttpClientMap by its key and takes the
 * client, target host, optional RequestConfig and execution context from it. A session must
 * therefore be in that map before any request is made. A status from 200 to 399 counts as success,
 * and the response entity is read or consumed so the connection is freed. Failures around the
 * request are caught and logged, and are returned as false, null or an error string.
 */
using System;
using javaio = java.io;
using java.util;
using System.Collections.Concurrent;
using org.apache.http;
using org.apache.http.impl.client;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.client.entity;
using org.apache.http.message;
using org.apache.http.util;
using org.apache.commons.httpclient.util;
using org.apache.commons.io;

public partial class MyHttpClient
{
    // #HttpClient.4.5.4
    public static Boolean IsVersionAPIPackageInstalled(String cmsSession, String path)
    {
        // Unlike the other request methods, the session lookup here sits outside the try, so any
        // exception from finding or using the session entry reaches the caller instead of turning
        // into false.
        CloseableHttpClient httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        bool installed = false;
        try
        {
            String uri = URIUtil.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
            CQConnectorUtil.WriteStringToLog("IsVersionAPIPackageInstalled :: uri " + uri);

            ArrayList nvps = new ArrayList();
            nvps.add(new BasicNameValuePair("operation", "lockstatus"));
            nvps.add(new BasicNameValuePair("filePath", path));
            CQConnectorUtil.WriteStringToLog("IsVersionAPIPackageInstalled :: basic name value  operation lockstatus filePath " +path);
            // The pairs are form-encoded and appended as the query, e.g. path "/content/a b.dita"
            // gives "?operation=lockstatus&filePath=%2Fcontent%2Fa+b.dita".
            uri = uri + "?" + URLEncodedUtils.format(nvps, "utf-8");
            HttpGet httpget = new HttpGet(uri);

            // Set the new configuration on the request object
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            // With no RequestConfig stored for the session, the client's own defaults (timeouts,
            // proxy and so on) apply to this request.
            if (requestConfig != null)
            {
                httpget.setConfig(requestConfig);
            }

            // Passing the session's stored context means state kept in that context is shared by
            // every request made for the same session.
            HttpResponse response = httpclient.execute(targetHost, httpget, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            // Logging the reason phrase is wrapped on its own so a failure while logging cannot
            // skip the status check below.
            try
            {
                CQConnectorUtil.WriteStringToLog("is version api package installed :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }

            int statusCode = response.getStatusLine().getStatusCode();
            // Installation is inferred only from the servlet answering without error: any 2xx or
            // 3xx counts, e.g. 302 gives true, while 404 or 500 gives false.
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP IsVersionAPIPackageInstalled response is GOOD = " + statusCode, uri);
                installed = true;
                HttpEntity entity = response.getEntity();
                if (null != entity)
                {
                    // Consuming the body releases the connection so the session's client can reuse
                    // it.
                    EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP IsVersionAPIPackageInstalled response is BAD = " + statusCode, uri);
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }

        return installed;
    }

    // #HttpClient.4.5.4
    public static void SetProxyInfo(String proxyType, String server, String port)
    {
        CQConnectorUtil.WriteStringToLog("SetProxyInfo");
        m_proxyType = proxyType;
        CQConnectorUtil.WriteStringToLog("proxyType" + proxyType);
        m_proxyServer = server;
        CQConnectorUtil.WriteStringToLog("server" + server);
        // parseInt throws on a non-numeric port after the type and server fields are already set,
        // so the three fields can end up from different calls.
        m_proxyPort = java.lang.Integer.parseInt(port);
        CQConnectorUtil.WriteStringToLog("m_proxyPort" + m_proxyPort);
    }

    // #HttpClient.4.5.4
    public static Boolean Delete(String cmsSession, String nodeuri)
    {
        try
        {
            var httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            var targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            // Create a string with the desired uri
            String uri = URIUtil.encodeQuery(targetHost.toURI() + nodeuri);

            // Create an HttpDelete request object and send a DELETE command
            var httpDelete = new HttpDelete(uri.Replace("+", "%2b"));
            // The logged uri is the one before '+' is replaced, so a path such as /content/a+b.xml
            // is sent as /content/a%2bb.xml but logged as /content/a+b.xml.
            CQConnectorUtil.WriteStringToLog("{Delete} HttpDelete uri " + uri);

            // Set the new configuration on the request object
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpDelete.setConfig(requestConfig);
            }

            // Execute the request and capture the result
            HttpResponse response = httpclient.execute(targetHost, httpDelete, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("Delete :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodeuri);
            }

            int statusCode = response.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("HTTP DELETE Response status is: " + statusCode, nodeuri);

            // Only this branch returns true. Any other status, and any exception, falls through to
            // the BAD log and false at the end.
            if (statusCode >= 200 & statusCode < 400)
            {
                EntityUtils.consume(response.getEntity());

                CQConnectorUtil.WriteStringToLog("HTTP DELETE Response is Ok", nodeuri);
                return true;
                }
            else
            {
                EntityUtils.consume(response.getEntity());
            }

            }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodeuri);
        }

        // Reached both for a non-success status and for any exception thrown while building or
        // sending the request.
        CQConnectorUtil.WriteStringToLog("HTTP DELETE: Response is BAD", nodeuri);
        return false;
    }

    // #HttpClient.4.5.4
    // Copies the node to destPath, or moves it there when toMove, through the Sling POST servlet.
    // Returns null when the server did it, else the reason it gave.
    public static String CopyNode(String cmsSession, String srcPath, String destPath, Boolean toMove)
    {
        try
        {
            var httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            var targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // The request goes to the source node's own URL, and the destination travels in the
            // form body as :dest.
            String uri = URIUtil.encodeQuery(targetHost.toURI() + srcPath);
            var httpPost = new HttpPost(uri.Replace("+", "%2b"));
            ArrayList nvps = new ArrayList();
            // Sling reads the _charset_ parameter to decode the other form values, matching the
            // UTF-8 used to encode the entity.
            nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
            nvps.add(new BasicNameValuePair(":operation", toMove ? "move" : "copy"));
            nvps.add(new BasicNameValuePair(":dest", destPath));
            httpPost.setEntity(new UrlEncodedFormEntity(nvps, "UTF-8"));
            CQConnectorUtil.WriteStringToLog("{CopyNode} HttpPost uri " + uri + " :dest " + destPath);

            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }

            HttpResponse response = httpclient.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            int statusCode = response.getStatusLine().getStatusCode();
            // The body is read in full, which also consumes the entity. It is used both in the log
            // and in the error text returned below.
            String answer = EntityUtils.toString(response.getEntity(), "UTF-8");
            CQConnectorUtil.WriteStringToLog("HTTP COPY Response status is: " + statusCode + " " + answer, srcPath);
            if (statusCode >= 200 && statusCode < 400)
            {
                return null;
            }
            // The caller gets the reason phrase joined to the body, e.g. "Forbidden: " followed by
            // whatever page the server sent.
            return response.getStatusLine().getReasonPhrase() + ": " + answer;
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, srcPath);
            // Transport and other failures also return a non-null message, so a null result is the
            // only sign of success.
            return e.Message;
        }
    }

    /// <summary>
    /// Writes the whole stream to fileName, replacing any existing file. The stream is closed
    /// whether or not the write succeeds, and errors are rethrown after being printed.
    /// </summary>
    public static void WriteToFile(javaio.InputStream instream, String fileName)
    {
        try
        {
            javaio.File outStreamFile = new javaio.File(fileName);
            // A new file first gets its missing parent folders. An existing one is deleted, and
            // the FileOutputStream below creates it again empty.
            if (!outStreamFile.exists())
            {
                // Create folders down to the new file, then create the blank file, if they don't already exist
                outStreamFile.getParentFile().mkdirs();
                outStreamFile.createNewFile();
            }
            else
            {
                outStreamFile.delete();
            }

            javaio.FileOutputStream outstream = new javaio.FileOutputStream(outStreamFile);
            try
            {
                // copyLarge copies in buffered chunks until the end of the stream, so the file
                // size is not limited by an int byte count.
                IOUtils.copyLarge(instream, outstream);
                outstream.flush();
            }
            finally
            {
                // Closing in finally releases the file handle even when the copy fails. The
                // exception then still passes to the catch below.
                outstream.close();
            }
        }
        catch (System.Exception e)
        {
            // The error goes to the console and on to the caller, which reports the write failed.
            System.Console.WriteLine(e.Message);
            throw;
        }
        finally
        {
            // The caller's stream is closed on every path.
            instream.close();
        }
    }

    /// <summary>
    /// GETs the node URL and returns its body decoded as UTF-8, or null on any non-success status,
    /// missing body or error. A NoSuchElementException leads to a single retry when retry is true.
    /// </summary>
    public static String GetMetaDataInfoAsString(String cmsSession, String nodeuri, Boolean retry)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("{GetMetaDataInfoAsString}");

            var httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            var targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            // Create a string with the desired uri
            String uri = URIUtil.encodeQuery(targetHost.toURI() + nodeuri);

            // Create an HttpGet request object
            var httpget = new HttpGet(uri.Replace("+", "%2b"));
            CQConnectorUtil.WriteStringToLog("GetMetaDataInfoAsString HttpGet uri " + uri);

            // Set the new configuration on the request object
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpget.setConfig(requestConfig);
            }

            // Execute the request and capture the result
            HttpResponse response = httpclient.execute(targetHost, httpget, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("GetMetaDataInfoAsString :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodeuri);
            }

            // Logs the response object's own string form, which is in addition to the status
            // logged next.
            CQConnectorUtil.WriteStringToLog("response=" + response);

            int statusCode = response.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Response status is[info as string]: " + statusCode, nodeuri);

            if (statusCode >= 200 & statusCode < 400)
            {
                //Read the response
                var entity = response.getEntity();
                // A success status with no entity falls out of this block and ends in the BAD log
                // and a null result.
                if (null != entity)
                {
                    String responseString = EntityUtils.toString(entity, "UTF-8");
                    // toString has already read the stream, so this call only makes sure the
                    // entity is fully released.
                    EntityUtils.consume(entity);
                    CQConnectorUtil.WriteStringToLog("Response is Ok", nodeuri);
                    return responseString;
                }
            }
            else
                EntityUtils.consume(response.getEntity());

        }
        catch (java.util.NoSuchElementException e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodeuri);
            // With retry false, the exception is only logged and the method returns null after the
            // BAD log.
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry getting metadata [info as string]: ", nodeuri);
                // The nested call passes false, so there are at most two attempts in total.
                return GetMetaDataInfoAsString(cmsSession, nodeuri,false);
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodeuri);
        }

        CQConnectorUtil.WriteStringToLog("!!! GetMetaDataInfoAsString :: Response is BAD !!!", nodeuri);
        return null;
    }

    /// <summary>
    /// POSTs the dependents as a form to the node path and returns true on a 2xx or 3xx status. A
    /// NoSuchElementException leads to one retry when retry is true, and every other failure gives
    /// false.
    /// </summary>
    public static Boolean SetFMDependencyProperty(String session, String path, String[] dependents, Boolean retry)
    {
        try
        {
            var httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
            var targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();

            // Create a string with the desired uri
            String uri = URIUtil.encodeQuery(targetHost.toURI() + path);

            // Create an HttpPost request object
            var httpPost = new HttpPost(uri);
            CQConnectorUtil.WriteStringToLog("{SetFMDependencyProperty} HttpPost uri " + uri);

            var nvps = new ArrayList();
            nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
            if (dependents != null && dependents.Length > 0)
            {
                // Each dependent becomes its own pair under the same name, e.g. {"/a.fm", "/b.fm"}
                // sends the FM_DEPENDENTS name twice with one value each.
                for (int i = 0; i < dependents.Length; ++i)
                {
                    nvps.add(new BasicNameValuePair(CQConnectorInterface.FM_DEPENDENTS, dependents[i]));
                }
            }
            else
            {
                // With null or no dependents, one pair with a null value is sent. The form encoder
                // writes such a pair as the bare name with no value.
                nvps.add(new BasicNameValuePair(CQConnectorInterface.FM_DEPENDENTS, null));
            }
            CQConnectorUtil.WriteStringToLog("{SetFMDependencyProperty} BasicNameValuePair " + dependents);

            var urlEncodedFormEntity = new UrlEncodedFormEntity(nvps, "UTF-8");
            httpPost.setEntity(urlEncodedFormEntity);

            // Set the new configuration on the request object
            RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }

            // Execute the request and capture the result
            HttpResponse response = httpclient.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("set fmdependencyproperty :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }

            int statusCode = response.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response status is: " + statusCode, path);

            // Success consumes the entity and returns at once. A non-success status consumes it
            // and falls through to the BAD log and false.
            if (statusCode >= 200 && statusCode < 400)
            {
                EntityUtils.consume(response.getEntity());

                CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response is OK", path);
                return true;
            }
            else
                EntityUtils.consume(response.getEntity());

        }
        catch (java.util.NoSuchElementException e)
        {
            CQConnectorUtil.WriteStackToLog(e, path);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Set FMDependency Property: ", path);
                // The nested call passes false, so at most one retry happens, and a second
                // NoSuchElementException ends in false.
                return SetFMDependencyProperty(session, path, dependents,false);
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, path);
        }

        CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
        return false;
    }
}
