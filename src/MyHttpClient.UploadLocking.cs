public partial class MyHttpClient : java.lang.Object
{
    /// <summary>
    /// Uploads a local file with HTTP PUT to a path on the session's target host and returns true
    /// only for a status from 200 to 399. The client, host, request config and context are all
    /// looked up in m_SessionHttpClientMap by cmsSession. A missing file, any other status or an
    /// exception gives false.
    /// </summary>
    public static bool PutNodeContent(string cmsSession, string uri, string fileName, bool retry)
    {
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // encodeQuery percent-encodes the joined host and path as UTF-8. A '+' survives it, so
            // the next line turns every '+' into %2b, for example "/a+b.xml" becomes "/a%2bb.xml".
            // The server then reads a literal plus rather than a space.
            string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + uri, "utf-8");
            org.apache.http.client.methods.HttpPut httpPut = new org.apache.http.client.methods.HttpPut(java.lang.String.instancehelper_replaceAll(encodedUri, "\\+", "%2b"));
            CQConnectorUtil.WriteStringToLog("{PutNodeContent} HttpPost uri " + uri);
            java.io.File file = new java.io.File(fileName);
            // The file is checked before any entity is built, so no request is sent for a missing
            // path.
            if (!file.exists())
            {
                CQConnectorUtil.WriteStringToLog("!!! Put Content: File not exist !!!", file.getPath());
                return false;
            }
            // FileEntity reads the file from disk when the request runs. No content type is set on
            // it here.
            org.apache.http.entity.FileEntity fileEntity = new org.apache.http.entity.FileEntity(file);
            CQConnectorUtil.WriteStringToLog("{PutNodeContent} HttpPost entity " + fileName);
            httpPut.setEntity(fileEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            // The stored config is optional; when it is null, the request uses the client's own
            // defaults.
            if (requestConfig != null)
            {
                httpPut.setConfig(requestConfig);
            }
            // The same stored context object is passed on every request of this session, so state
            // it keeps, such as cookies, carries from one call to the next.
            org.apache.http.HttpResponse httpResponse = client.execute(targetHost, httpPut, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            // Logging the reason phrase has its own try, so a failure there is only logged and
            // does not turn a finished upload into a false result.
            try
            {
                CQConnectorUtil.WriteStringToLog("putnodecontent :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex);
            }
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Put Content response = " + statusCode, uri);
            // Any status from 200 to 399 counts as success, redirects included. For example, 201
            // returns true, while 404 falls through to the consume and then to the failure log.
            if (statusCode >= 200 && statusCode < 400)
            {
                org.apache.http.HttpEntity httpEntity = httpResponse.getEntity();
                if (httpEntity != null)
                {
                    // The whole response body is read into a string and printed to standard
                    // output. ConvertStreamToString closes the content stream, and consume then
                    // releases the entity.
                    java.lang.System.@out.println(ConvertStreamToString(httpEntity.getContent()));
                    org.apache.http.util.EntityUtils.consume(httpEntity);
                }
                else
                {
                    java.lang.System.@out.println(httpResponse);
                    httpPut.expectContinue();
                }
                CQConnectorUtil.WriteStringToLog("Put Content Success", uri);
                return true;
            }
            // The body is consumed on the failure path as well, so the connection is released
            // before false is returned.
            org.apache.http.util.EntityUtils.consume(httpResponse.getEntity());
        }
        catch (java.util.NoSuchElementException ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
            // The recursive call passes retry as false, so a NoSuchElementException leads to at
            // most two attempts in total.
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Put Content: ", uri);
                return PutNodeContent(cmsSession, uri, fileName, false);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }
        // This point is reached for a status outside 200 to 399, for a NoSuchElementException when
        // no retry is left, and for any other exception.
        CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
        return false;
    }

    /// <summary>
    /// Reads the stream line by line and appends "\n" after each line, so CRLF endings become LF
    /// and a last line without a newline gains one; an empty stream gives "". The reader uses the
    /// platform default charset. On any exception it prints the message to standard output and
    /// returns null, and the stream is not closed on that path.
    /// </summary>
    private static string ConvertStreamToString(java.io.InputStream inputStream)
    {
        try
        {
            java.io.BufferedReader bufferedReader = new java.io.BufferedReader(new java.io.InputStreamReader(inputStream));
            java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
            string line;
            while ((line = bufferedReader.readLine()) != null)
            {
                stringBuilder.append(line + "\n");
            }
            inputStream.close();
            return stringBuilder.toString();
        }
        catch (System.Exception ex)
        {
            java.lang.System.@out.println(java.lang.Throwable.instancehelper_getMessage(ex));
            return null;
        }
    }

    /// <summary>
    /// Builds "/crx/server/&lt;workspace&gt;/jcr:root" from the session's workspace. Node paths are
    /// appended directly after it, so they need a leading "/". For example, workspace "ws" and node
    /// "/content/a.xml" give "/crx/server/ws/jcr:root/content/a.xml".
    /// </summary>
    private static string getServerRootPath(string cmsSession)
    {
        return "/crx/server/" + ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getWorkspace() + "/jcr:root";
    }

    /// <summary>
    /// Sends a WebDAV LOCK that asks for an exclusive write lock on the node under the server root
    /// path. Returns the lock token without its angle brackets, in the form UnlockNodeWebdav takes.
    /// Returns null on a status outside 200 to 399 or on any exception.
    /// </summary>
    public static string LockNodeWebdav(string cmsSession, string nodeName, string owner)
    {
        CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN: ", nodeName);
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + getServerRootPath(cmsSession) + nodeName);
            CQConnectorUtil.WriteStringToLog("{LockNodeWebdav} HttpPost uri " + encodedUri);
            MyHttpClient.LockMethod lockMethod = new MyHttpClient.LockMethod(java.net.URI.create(encodedUri));
            // The lockinfo body asks for an exclusive write lock and carries the owner string
            // inside a DAV owner element.
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<D:lockinfo xmlns:D='DAV:'>" + "<D:lockscope><D:exclusive/></D:lockscope>" + "<D:locktype><D:write/></D:locktype>" + "<D:owner>" + owner + "</D:owner>" + "</D:lockinfo>";
            CQConnectorUtil.WriteStringToLog("{LockNodeWebdav} HttpPost bosy " + body);
            org.apache.http.entity.StringEntity stringEntity = new org.apache.http.entity.StringEntity(body, "UTF-8");
            // The body is sent as UTF-8 and labeled application/xml.
            stringEntity.setContentType("application/xml");
            lockMethod.setEntity(stringEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                lockMethod.setConfig(requestConfig);
            }
            org.apache.http.HttpResponse httpResponse = client.execute(targetHost, lockMethod, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("locknodewebdav :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex);
            }
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            // The entity is consumed before the headers are read. This still works because the
            // headers belong to the response itself, not to its entity.
            org.apache.http.util.EntityUtils.consume(httpResponse.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN response is GOOD, code = " + statusCode, nodeName);
                // If the response has no LOCK_TOKEN_HEADER, getFirstHeader gives null and getValue
                // throws. The catch below then logs it and the method returns null. A value such
                // as "<opaquelocktoken:abc>" is returned as "opaquelocktoken:abc".
                org.apache.http.Header firstHeader = httpResponse.getFirstHeader(LOCK_TOKEN_HEADER);
                string value = firstHeader.getValue();
                return value.Replace("<", "").Replace(">", "");
            }
            CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN response is BAD, code = " + statusCode, nodeName);
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodeName);
        }
        return null;
    }

    /// <summary>
    /// Asks the server to lock a file through a form POST to /bin/fmdita/versioncontrol instead of
    /// WebDAV. On success it returns an empty string, because this route yields no token. On
    /// failure or any exception it returns null, so callers tell the two apart by null, not by
    /// emptiness.
    /// </summary>
    public static string LockNodeHttp(string cmsSession, string nodeName)
    {
        CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE", nodeName);
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
            org.apache.http.client.methods.HttpPost httpPost = new org.apache.http.client.methods.HttpPost(encodedUri);
            CQConnectorUtil.WriteStringToLog("{LockNodeHttp} HttpPost uri " + encodedUri);
            // The form carries three fields: _charset_ set to utf-8, filePath set to the node
            // name, and operation set to lockfile. The entity below is URL-encoded as UTF-8, which
            // matches the declared charset.
            java.util.ArrayList nameValuePairs = new java.util.ArrayList();
            nameValuePairs.add(new org.apache.http.message.BasicNameValuePair("_charset_", "utf-8"));
            nameValuePairs.add(new org.apache.http.message.BasicNameValuePair("filePath", nodeName));
            nameValuePairs.add(new org.apache.http.message.BasicNameValuePair("operation", "lockfile"));
            CQConnectorUtil.WriteStringToLog("{LockNodeHttp} HttpPost basic name valie pair _charset_ utf-8 filePath operation lockfile" + nodeName);
            org.apache.http.client.entity.UrlEncodedFormEntity urlEncodedFormEntity = new org.apache.http.client.entity.UrlEncodedFormEntity(nameValuePairs, "UTF-8");
            httpPost.setEntity(urlEncodedFormEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }
            org.apache.http.HttpResponse httpResponse = client.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("locknodehttp :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex);
            }
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            // The response body is consumed before the status is checked, so the connection is
            // released on both the success and the failure path.
            org.apache.http.util.EntityUtils.consume(httpResponse.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE response is GOOD, code = " + statusCode, nodeName);
                return "";
            }
            CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE response is BAD, code = " + statusCode, nodeName);
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodeName);
        }
        return null;
    }

    /// <summary>
    /// lockToken comes without the angle brackets that LockNodeWebdav removes, and is sent inside
    /// them, as WebDAV requires. Returns true only for a status from 200 to 399, and false on any
    /// exception.
    /// </summary>
    public static bool UnlockNodeWebdav(string cmsSession, string remoteURI, string lockToken)
    {
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // The URI is built the same way as in LockNodeWebdav: server root path plus remoteURI.
            // So remoteURI has to be the same node path that was locked, or the server sees a
            // different resource.
            string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + getServerRootPath(cmsSession) + remoteURI);
            CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN ", encodedUri);
            MyHttpClient.UnlockMethod unlockMethod = new MyHttpClient.UnlockMethod(java.net.URI.create(encodedUri));
            unlockMethod.addHeader(LOCK_TOKEN_HEADER, "<" + lockToken + ">");
            org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                unlockMethod.setConfig(requestConfig);
            }
            // The request goes out with the session's stored context, the same one the LOCK used,
            // so session state such as cookies is the same for both requests.
            org.apache.http.HttpResponse httpResponse = client.execute(targetHost, unlockMethod, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("unlock node http :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex);
            }
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            // The body is consumed before the status check so the connection is released whether
            // the unlock succeeds or not.
            org.apache.http.util.EntityUtils.consume(httpResponse.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN response is good, code = " + statusCode, encodedUri);
                return true;
            }
            CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN response is bad, code = " + statusCode, encodedUri);
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, remoteURI);
        }
        return false;
    }
}
