/*
 * Sends one HTTP request per call for a CMS session: unlocking a file, setting version labels, or
 * uploading metadata. Each request method returns true only when the status code is 2xx or 3xx.
 * Every method looks up the session's HttpRequestInfo in m_SessionHttpClientMap to get the client,
 * target host, optional request config and execution context. It then builds the full URI from the
 * host, attaches a body, executes the request and consumes the response entity. Exceptions that
 * map to Java exceptions are logged or printed rather than propagated, so callers see failure only
 * as false; any other exception is rethrown.
 */
using System;
using IKVM.Runtime;

public partial class MyHttpClient
{
	/// <summary>
	/// Posts a form to the host's /bin/fmdita/versioncontrol endpoint with operation=unlockfile and
	/// filePath set to remoteURI, so remoteURI is sent in the body rather than in the URL. Returns
	/// true for any status from 200 to 399; every other status or caught exception returns false.
	/// </summary>
	public static bool UnlockNodeHttp(string cmsSession, string remoteURI)
	{
		try
		{
			org.apache.http.impl.client.CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			// Only the fixed endpoint path is appended to the host URI, so the encoding here never
			// sees the caller's path.
			string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append("/bin/fmdita/versioncontrol").toString());
			org.apache.http.client.methods.HttpPost httpPost = new org.apache.http.client.methods.HttpPost(uri);
			CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE", uri);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{LockNodeHttp} HttpPost uri ").append(uri).toString());
			java.util.List nameValues = new java.util.ArrayList();
			nameValues.add(new org.apache.http.message.BasicNameValuePair("_charset_", "utf-8"));
			nameValues.add(new org.apache.http.message.BasicNameValuePair("filePath", remoteURI));
			nameValues.add(new org.apache.http.message.BasicNameValuePair("operation", "unlockfile"));
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{LockNodeHttp} HttpPost basic name valie pair _charset_ utf-8 filePath operation unlockfile").append(remoteURI).toString());
			// The form pairs are URL-encoded as UTF-8 in the body, for example filePath=/a b
			// becomes filePath=%2Fa+b.
			org.apache.http.client.entity.UrlEncodedFormEntity entity = new org.apache.http.client.entity.UrlEncodedFormEntity(nameValues, "UTF-8");
			httpPost.setEntity(entity);
			org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			// When the session has no RequestConfig, the client's own defaults apply to this
			// request.
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			// The session's stored context is passed in, so state kept in it carries across calls
			// made on the same session.
			org.apache.http.HttpResponse response = httpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			// Reading the reason phrase for the log is guarded separately, so a failure there is
			// logged and does not skip the status check below.
			try
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("unlock node http :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
			}
			catch (System.Exception logError)
			{
				java.lang.Exception mappedLogError = ByteCodeHelper.MapException<java.lang.Exception>(logError, ByteCodeHelper.MapFlags.None);
				if (mappedLogError == null)
				{
					// When the exception does not map to a Java exception, it is rethrown
					// unchanged instead of being logged.
					throw;
				}
				CQConnectorUtil.WriteStackToLog(mappedLogError);
			}
			int code = response.getStatusLine().getStatusCode();
			// Consuming the entity fully reads and releases the response stream, which lets the
			// connection be reused. This happens before the status check so that it runs on both
			// paths.
			org.apache.http.util.EntityUtils.consume(response.getEntity());
			// Redirect codes count as success here: 302 returns true, while 404 or 500 falls to
			// the else branch and the method returns false.
			if (code >= 200 && code < 400)
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("HTTP UNLOCK NODE response is GOOD = ").append(code).toString(), uri);
				return true;
			}
			else
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("HTTP UNLOCK NODE response is BAD = ").append(code).toString(), uri);
				org.apache.http.util.EntityUtils.consume(response.getEntity());
			}
		}
		catch (System.Exception t)
		{
			java.lang.Exception error = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
			if (error == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(error, remoteURI);
		}
		return false;
	}

	/// <summary>
	/// Posts versionLabels verbatim as a UTF-8 string body to uri, a path relative to the session's
	/// host. The caller is responsible for formatting that body. Returns true for statuses 200 to
	/// 399; other statuses and caught exceptions log a failure line and return false.
	/// </summary>
	public static bool SetNodeVersionLabels(string cmsSession, string uri, string versionLabels)
	{
		try
		{
			org.apache.http.impl.client.CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			// The host and path are query-encoded as UTF-8. For example, a space in the path
			// becomes %20.
			string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append(uri).toString(), "utf-8");
			// A '+' that survives encoding could be read by the server as a space, so it is
			// rewritten to %2b. For example, /a+b.xml becomes /a%2bb.xml.
			string escapedUri = java.lang.String.instancehelper_replaceAll(encodedUri, "\\+", "%2b");
			org.apache.http.client.methods.HttpPost httpPost = new org.apache.http.client.methods.HttpPost(escapedUri);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{SetNodeVersionLabels} HttpPost uri ").append(uri).toString());
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{SetNodeVersionLabels} HttpPost sEntity ").append(versionLabels).toString());
			org.apache.http.entity.StringEntity entity = new org.apache.http.entity.StringEntity(versionLabels, "UTF-8");
			httpPost.setEntity(entity);
			org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			org.apache.http.HttpResponse response = httpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("SetVersionNodelabels :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
			}
			catch (System.Exception logError)
			{
				java.lang.Exception mappedLogError = ByteCodeHelper.MapException<java.lang.Exception>(logError, ByteCodeHelper.MapFlags.None);
				if (mappedLogError == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(mappedLogError);
			}
			int code = response.getStatusLine().getStatusCode();
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("Put Content response = ").append(code).toString(), uri);
			if (code >= 200 && code < 400)
			{
				org.apache.http.HttpEntity responseEntity = response.getEntity();
				// The entity is consumed only when present; either way the method reports success.
				if (responseEntity != null)
				{
					org.apache.http.util.EntityUtils.consume(responseEntity);
				}
				CQConnectorUtil.WriteStringToLog("Put Content Success", uri);
				return true;
			}
			org.apache.http.util.EntityUtils.consume(response.getEntity());
		}
		catch (java.util.NoSuchElementException t)
		{
			CQConnectorUtil.WriteStackToLog(t, uri);
		}
		catch (System.Exception t)
		{
			java.lang.Exception error = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
			if (error == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(error, uri);
		}
		// Reached by every non-success status and every caught exception, so the log always shows
		// why false was returned.
		CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
		return false;
	}

	/// <summary>
	/// Sends a single form pair whose name is versionLabel and whose value is baseVersion. For
	/// example, label "Draft" with base "1.2" posts Draft=1.2. The path is encoded but a '+' is not
	/// rewritten, unlike the three-argument overload. Success is a status from 200 to 399.
	/// </summary>
	public static bool SetNodeVersionLabels(string session, string path, string baseVersion, string versionLabel)
	{
		try
		{
			org.apache.http.impl.client.CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
			org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
			string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append(path).toString());
			org.apache.http.client.methods.HttpPost httpPost = new org.apache.http.client.methods.HttpPost(uri);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{SetNodeVersionLabels} HttpPost uri ").append(uri).toString());
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{SetNodeVersionLabels} HttpPost BasicNameValuePair ").append(versionLabel).append(" ").append(baseVersion).toString());
			java.util.List nameValues = new java.util.ArrayList();
			nameValues.add(new org.apache.http.message.BasicNameValuePair(versionLabel, baseVersion));
			// The pair is form-encoded as UTF-8, so characters such as '=' or '&' in the label or
			// version are percent-escaped and cannot split the pair.
			org.apache.http.client.entity.UrlEncodedFormEntity entity = new org.apache.http.client.entity.UrlEncodedFormEntity(nameValues, "utf-8");
			httpPost.setEntity(entity);
			org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			org.apache.http.HttpResponse response = httpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("SetVersionnodelabels :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
			}
			catch (System.Exception logError)
			{
				java.lang.Exception mappedLogError = ByteCodeHelper.MapException<java.lang.Exception>(logError, ByteCodeHelper.MapFlags.None);
				if (mappedLogError == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(mappedLogError);
			}
			int code = response.getStatusLine().getStatusCode();
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("Set FMDependency Property: Response status is: ").append(code).toString(), path);
			// The entity is consumed on both branches, so the connection is released whichever way
			// the status goes.
			if (code >= 200 && code < 400)
			{
				org.apache.http.util.EntityUtils.consume(response.getEntity());
				CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response is OK", path);
				return true;
			}
			else
			{
				org.apache.http.util.EntityUtils.consume(response.getEntity());
			}
		}
		catch (java.util.NoSuchElementException t)
		{
			CQConnectorUtil.WriteStackToLog(t, path);
		}
		catch (System.Exception t)
		{
			java.lang.Exception error = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
			if (error == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(error, path);
		}
		// The log text for this path refers to an FMDependency property, although the request sets
		// a version label.
		CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
		return false;
	}

	/// <summary>
	/// Forwards to the four-argument overload with true as its final argument.
	/// </summary>
	public static bool SetFMDependencyProperty(string session, string path, string[] dependents)
	{
		return SetFMDependencyProperty(session, path, dependents, true);
	}

	/// <summary>
	/// Uploads the file at jsonFileName with PUT to nodeName, a path relative to the session's
	/// host. Returns true for statuses 200 to 399. On failure it prints only the exception message
	/// to standard output instead of writing to the connector log.
	/// </summary>
	public static bool PutMetadataInfo(string cmsSession, string nodeName, string jsonFileName)
	{
		try
		{
			org.apache.http.impl.client.CloseableHttpClient httpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			org.apache.http.HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string uri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append(nodeName).toString());
			// As in the three-argument SetNodeVersionLabels, a '+' is turned into %2b so the
			// server keeps it literal. The log line below still shows the unescaped uri.
			string escapedUri = java.lang.String.instancehelper_replaceAll(uri, "\\+", "%2b");
			org.apache.http.client.methods.HttpPut httpPut = new org.apache.http.client.methods.HttpPut(escapedUri);
			java.io.File file = new java.io.File(jsonFileName);
			// The file's contents become the PUT body unchanged.
			org.apache.http.entity.FileEntity entity = new org.apache.http.entity.FileEntity(file);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{PutMetadataInfo} HttpPost uri ").append(uri).toString());
			httpPut.setEntity(entity);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{PutMetadataInfo} HttpPost enity ").append(file.getPath()).toString());
			org.apache.http.client.config.RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPut.setConfig(requestConfig);
			}
			org.apache.http.HttpResponse response = httpClient.execute(targetHost, httpPut, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("putmetadatainfo :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
			}
			catch (System.Exception logError)
			{
				java.lang.Exception mappedLogError = ByteCodeHelper.MapException<java.lang.Exception>(logError, ByteCodeHelper.MapFlags.None);
				if (mappedLogError == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(mappedLogError);
			}
			int code = response.getStatusLine().getStatusCode();
			// Any status from 200 to 399 returns true, whether or not a response entity was
			// present.
			if (code >= 200 && code < 400)
			{
				org.apache.http.HttpEntity responseEntity = response.getEntity();
				if (responseEntity != null)
				{
					org.apache.http.util.EntityUtils.consume(responseEntity);
				}
				else
				{
					httpPut.expectContinue();
				}
				return true;
			}
			// A failing status consumes the body and falls through to return false.
			org.apache.http.util.EntityUtils.consume(response.getEntity());
		}
		catch (System.Exception t)
		{
			java.lang.Exception error = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
			if (error == null)
			{
				throw;
			}
			// Only the message is written to standard output here; no stack trace reaches the
			// connector log.
			java.lang.System.@out.println(java.lang.Throwable.instancehelper_getMessage(error));
		}
		return false;
	}
}
