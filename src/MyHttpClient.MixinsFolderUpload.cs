/*
 * Sends three kinds of POST to the server bound to a session: one adds two mixin types to an
 * existing node, one creates a folder node under a parent path, and one uploads a local file as
 * multipart content to a fixed listener endpoint. Each method looks up the session's
 * HttpRequestInfo in the shared m_SessionHttpClientMap to get the client, the target host, an
 * optional request config and the execution context. It then builds the URI from the host's URI
 * plus a path, logs the request, executes it and treats statuses 200 to 399 as success. On
 * NoSuchElementException a method calls itself again with retry set to false, so one call makes at
 * most two attempts. Other exceptions that map to java.lang.Exception are logged and turn into a
 * false result.
 */
using IKVM.Runtime;

public partial class MyHttpClient : global::java.lang.Object
{
    /// <summary>
    /// Adds mix:lockable and mix:versionable to the node at path by posting both values under the
    /// same ./jcr:mixinTypes field, and returns true on a 2xx or 3xx status. Pass retry true to
    /// allow one repeat after a NoSuchElementException.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool UpdateMixinProperties(string session, string path, bool retry)
    {
        try
        {
            // The session entry is read again from the map for each piece it supplies, and every
            // read uses the same session key. The session must already be in the map, because a
            // null entry fails on the first getter and ends in the general catch below.
            global::org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
            global::org.apache.http.HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
            string requestUri = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(new global::java.lang.StringBuilder().append(targetHost.toURI()).append(path).toString());
            global::org.apache.http.client.methods.HttpPost httpPost = new global::org.apache.http.client.methods.HttpPost(requestUri);
            global::java.util.ArrayList formparams = new global::java.util.ArrayList();
            // The two pairs share one field name and the form entity keeps both, so the server
            // gets both mixin values for the same property in one request.
            formparams.add(new global::org.apache.http.message.BasicNameValuePair("./jcr:mixinTypes", "mix:lockable"));
            formparams.add(new global::org.apache.http.message.BasicNameValuePair("./jcr:mixinTypes", "mix:versionable"));
            global::org.apache.http.client.entity.UrlEncodedFormEntity entity = new global::org.apache.http.client.entity.UrlEncodedFormEntity(formparams);
            httpPost.setEntity(entity);
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{UpdateMixinProperties} HttpPost uri ").append(requestUri).toString());
            global::CQConnectorUtil.WriteStringToLog("{UpdateMixinProperties} HttpPost BasicNameValuePair ./jcr:mixinTypes mix:lockable./jcr:mixinTypes mix:versionable");
            // A request config is applied only when the session has one; otherwise the client's
            // own settings govern the request.
            global::org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);
            global::org.apache.http.HttpResponse response = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
            // The reason phrase is logged inside its own try. A failure while reading or logging
            // it is recorded, and the status check below still runs.
            try
            {
                global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("updatemixinproperties :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
            }
            catch (global::System.Exception __ex)
            {
                // MapException gives the java.lang.Exception form of the runtime exception. A null
                // result means it has no such form, and the bare throw then rethrows the original.
                global::java.lang.Exception ex1 = ByteCodeHelper.MapException<global::java.lang.Exception>(__ex, ByteCodeHelper.MapFlags.None);
                if (ex1 == null)
                    throw;
                global::CQConnectorUtil.WriteStackToLog(ex1);
            }
            int statusCode = response.getStatusLine().getStatusCode();
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("Update Mixin Properties: Response status is: ").append(statusCode).toString(), path);
            // Worked cases: 200, 201 and 302 return true, while 404 or 500 fall through, consume
            // the body and end in the false return.
            if (statusCode >= 200 && statusCode < 400)
            {
                // Consuming the entity reads out and releases the response body so the client can
                // reuse the connection. This is done on both the success path and the failure
                // path.
                global::org.apache.http.util.EntityUtils.consume(response.getEntity());
                global::CQConnectorUtil.WriteStringToLog("Update Mixin Properties: Response is OK", path);
                return true;
            }
            global::org.apache.http.util.EntityUtils.consume(response.getEntity());
        }
        catch (global::java.util.NoSuchElementException ex)
        {
            // This branch comes before the general catch. With retry true it repeats the whole
            // request once with retry false, so a second NoSuchElementException logs here and
            // returns false instead of recursing again.
            global::CQConnectorUtil.WriteStackToLog(ex, path);
            if (retry)
            {
                global::CQConnectorUtil.WriteStringToLog("Retry Update Mixin Properties: ", path);
                return UpdateMixinProperties(session, path, false);
            }
        }
        catch (global::System.Exception __ex)
        {
            // Any other exception that maps to java.lang.Exception, such as an I/O failure during
            // execute, is logged against path and turns into a false return.
            global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(__ex, ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
                throw;
            global::CQConnectorUtil.WriteStackToLog(ex2, path);
        }
        // Reached on a non-success status, after an exception logged by the general catch, or
        // after a NoSuchElementException when retry is false.
        global::CQConnectorUtil.WriteStringToLog("!!! Update Mixin Properties: Response is BAD !!!", path);
        return false;
    }

    /// <summary>
    /// Creates the node folder under parent by posting to parent/folder, and returns true on a 2xx
    /// or 3xx status. isDAM picks an ordered-folder primary type with an unstructured jcr:content
    /// child; otherwise the node gets a plain folder type.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool CreateFolder(string session, string parent, string folder, bool isDAM, bool retry)
    {
        try
        {
            global::org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
            global::org.apache.http.HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
            // For example, parent /content/dam and folder reports give host/content/dam/reports.
            // The slash is added here, so parent should not end in one and folder should not start
            // with one.
            string uriStr = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(new global::java.lang.StringBuilder().append(targetHost.toURI()).append(parent).append("/").append(folder).toString());
            global::org.apache.http.client.methods.HttpPost httpPost = new global::org.apache.http.client.methods.HttpPost(uriStr);
            global::java.util.ArrayList formparams = new global::java.util.ArrayList();
            // The _charset_ field declares that the form values are utf-8.
            formparams.add(new global::org.apache.http.message.BasicNameValuePair("_charset_", "utf-8"));
            if (isDAM)
            {
                formparams.add(new global::org.apache.http.message.BasicNameValuePair("./jcr:primaryType", CQConnectorInterface.SLING_ORDERED_FOLDER));
                // The second pair types the child jcr:content node in the same request, so the
                // folder and its child are created in one round trip.
                formparams.add(new global::org.apache.http.message.BasicNameValuePair("./jcr:content/jcr:primaryType", CQConnectorInterface.NT_UNSTRUCTURED));
            }
            else
            {
                formparams.add(new global::org.apache.http.message.BasicNameValuePair("./jcr:primaryType", CQConnectorInterface.NT_FOLDER));
            }
            global::org.apache.http.client.entity.UrlEncodedFormEntity httpEntity = new global::org.apache.http.client.entity.UrlEncodedFormEntity(formparams);
            httpPost.setEntity(httpEntity);
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{CreateFolder} HttpPost uri ").append(uriStr).toString());
            // These three log lines are written whatever isDAM is, so the log shows every
            // candidate type value. The pairs actually sent are only the ones added above.
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{CreateFolder} HttpPost BasicNameValuePair ./jcr:primaryType ").append(CQConnectorInterface.SLING_ORDERED_FOLDER).toString());
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{CreateFolder} HttpPost BasicNameValuePair ./jcr:content/jcr:primaryType").append(CQConnectorInterface.NT_UNSTRUCTURED).toString());
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{CreateFolder} HttpPost if not dam BasicNameValuePair ./jcr:primaryType").append(CQConnectorInterface.NT_FOLDER).toString());
            global::org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);
            global::org.apache.http.HttpResponse resp = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
            try
            {
                global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("createfolder :: response ").append(resp.getStatusLine().getReasonPhrase()).toString());
            }
            catch (global::System.Exception __ex)
            {
                global::java.lang.Exception ex1 = ByteCodeHelper.MapException<global::java.lang.Exception>(__ex, ByteCodeHelper.MapFlags.None);
                if (ex1 == null)
                    throw;
                global::CQConnectorUtil.WriteStackToLog(ex1);
            }
            int statusCode = resp.getStatusLine().getStatusCode();
            // Most log lines here are tagged with parent/folder, rebuilt each time. The
            // NoSuchElementException branch tags its lines with folder alone.
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("Create Folder: Response status is: ").append(statusCode).toString(), new global::java.lang.StringBuilder().append(parent).append("/").append(folder).toString());
            if (statusCode >= 200 && statusCode < 400)
            {
                global::org.apache.http.util.EntityUtils.consume(resp.getEntity());
                global::CQConnectorUtil.WriteStringToLog("Create Folder: Response is OK", new global::java.lang.StringBuilder().append(parent).append("/").append(folder).toString());
                return true;
            }
            // A status outside 200 to 399, such as 403 or 409, releases the body here and falls
            // through to the false return after the catch blocks.
            global::org.apache.http.util.EntityUtils.consume(resp.getEntity());
        }
        catch (global::java.util.NoSuchElementException ex)
        {
            global::CQConnectorUtil.WriteStackToLog(ex, folder);
            if (retry)
            {
                global::CQConnectorUtil.WriteStringToLog("Retry Create Folder: ", folder);
                // The retry keeps every argument except retry, which becomes false, so the request
                // is repeated at most once.
                return CreateFolder(session, parent, folder, isDAM, false);
            }
        }
        catch (global::System.Exception __ex)
        {
            global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(__ex, ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
                throw;
            global::CQConnectorUtil.WriteStackToLog(ex2, new global::java.lang.StringBuilder().append(parent).append("/").append(folder).toString());
        }
        global::CQConnectorUtil.WriteStringToLog("!!! Create Folder: Response is BAD !!!", new global::java.lang.StringBuilder().append(parent).append("/").append(folder).toString());
        return false;
    }

    /// <summary>
    /// Uploads the local file fileName as a multipart POST and passes uri as the path field and
    /// comment as the comment field. It returns false without sending any request if the file
    /// doesn't exist.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool PutNodeContentAEM(string cmsSession, string uri, string fileName, bool retry, string comment)
    {
        try
        {
            global::org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            global::org.apache.http.HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string boundaryString = new global::java.lang.StringBuilder().append("===").append(global::java.lang.System.currentTimeMillis()).append("===").toString();
            // The endpoint path is fixed and only the host comes from the session; the target
            // node's uri travels in the body, not the URL. This overload of encodeQuery is given
            // utf-8 explicitly.
            string requestUri = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(new global::java.lang.StringBuilder().append(targetHost.toURI()).append("/bin/referencelistener").toString(), "utf-8");
            // replaceAll takes a regular expression, so \\+ matches a literal plus, and each plus
            // left after encoding becomes %2b.
            global::org.apache.http.client.methods.HttpPost httpPost = new global::org.apache.http.client.methods.HttpPost(global::java.lang.String.instancehelper_replaceAll(requestUri, "\\+", "%2b"));
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{PutNodeContentAEM} HttpPost uri ").append(uri).toString());
            global::java.io.File f = new global::java.io.File(fileName);
            // The existence check runs after the client and URI are set up but before any body is
            // built, so a missing file costs no network call.
            if (!f.exists())
            {
                global::CQConnectorUtil.WriteStringToLog("!!! [AEM]Put Content: File not exist !!!", f.getPath());
                return false;
            }
            // A null or empty comment becomes FrameMaker. The retry below passes this
            // already-defaulted value, so both attempts send the same comment.
            if (comment == null || global::java.lang.String.instancehelper_isEmpty(comment))
                comment = "FrameMaker";
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("[AEM] uri: ").append(requestUri).toString());
            global::org.apache.http.entity.mime.content.FileBody filebody = new global::org.apache.http.entity.mime.content.FileBody(f);
            global::org.apache.http.entity.mime.MultipartEntity multipartEntity = new global::org.apache.http.entity.mime.MultipartEntity();
            // comment and path are sent with an explicit UTF-8 charset so that non-ASCII text
            // keeps its form. operation and createrev are fixed values sent with the StringBody
            // default charset.
            multipartEntity.addPart("comment", new global::org.apache.http.entity.mime.content.StringBody(comment, global::java.nio.charset.Charset.forName("UTF-8")));
            multipartEntity.addPart("operation", new global::org.apache.http.entity.mime.content.StringBody("postdita"));
            multipartEntity.addPart("createrev", new global::org.apache.http.entity.mime.content.StringBody("true"));
            multipartEntity.addPart("path", new global::org.apache.http.entity.mime.content.StringBody(uri, global::java.nio.charset.Charset.forName("UTF-8")));
            // The file part is added last, after the four text fields.
            multipartEntity.addPart("file", filebody);
            httpPost.setEntity(multipartEntity);
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{PutNodeContentAEM} HttpPost enitty comment operation createrev path file ").append(comment).append("postdita true ").append(uri).append(filebody.getFilename()).toString());
            global::org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);
            // Execution uses the session's context as well as its client, so state held in that
            // context is shared with the other requests of the same session.
            global::org.apache.http.HttpResponse resp = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("putnodecontentaem :: response ").append(resp.getStatusLine().getReasonPhrase()).toString());
            }
            catch (global::System.Exception __ex)
            {
                global::java.lang.Exception ex1 = ByteCodeHelper.MapException<global::java.lang.Exception>(__ex, ByteCodeHelper.MapFlags.None);
                if (ex1 == null)
                    throw;
                global::CQConnectorUtil.WriteStackToLog(ex1);
            }
            // This line logs the whole response object, including its status line; the next line
            // pulls out the numeric code used for the decision.
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("[AEM] Response status is: ").append(resp).toString());
            int statusCode = resp.getStatusLine().getStatusCode();
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("[AEM]Put Content response = ").append(statusCode).toString(), uri);
            // Same rule as the other methods: statuses 200 to 399 count as success, so a 302
            // redirect also returns true here.
            if (statusCode >= 200 && statusCode < 400)
            {
                // With a body present, it is turned into a string, printed to standard output and
                // then consumed. With no entity, the response itself is printed instead, and the
                // method still reports success.
                global::org.apache.http.HttpEntity entity = resp.getEntity();
                if (entity != null)
                {
                    global::java.lang.System.@out.println(ConvertStreamToString(entity.getContent()));
                    global::org.apache.http.util.EntityUtils.consume(entity);
                }
                else
                {
                    global::java.lang.System.@out.println(resp);
                    httpPost.expectContinue();
                }
                global::CQConnectorUtil.WriteStringToLog("[AEM]Put Content Success", uri);
                return true;
            }
            global::org.apache.http.util.EntityUtils.consume(resp.getEntity());
        }
        catch (global::java.util.NoSuchElementException ex)
        {
            global::CQConnectorUtil.WriteStackToLog(ex, uri);
            if (retry)
            {
                global::CQConnectorUtil.WriteStringToLog("[AEM]Retry Put Content: ", uri);
                // The retry repeats the existence check, the body construction and the request
                // with retry false, so the upload is attempted at most twice.
                return PutNodeContentAEM(cmsSession, uri, fileName, false, comment);
            }
        }
        catch (global::System.Exception __ex)
        {
            global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(__ex, ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
                throw;
            global::CQConnectorUtil.WriteStackToLog(ex2, uri);
        }
        // Reached on a non-success status, after a logged exception, or after a
        // NoSuchElementException when retry is false. A missing file returns earlier with its own
        // log line.
        global::CQConnectorUtil.WriteStringToLog("!!![AEM] Put Content Failed: Response is BAD !!!", uri);
        return false;
    }
}
