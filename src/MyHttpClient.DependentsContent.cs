/*
 * These methods send HTTP requests to a content server for a session, looking up that session's
 * client, target host, optional request config and context in m_SessionHttpClientMap on every use.
 * They fetch a breadth-first list of dependant paths, download a node into a temp file, and set a
 * version label either by a form POST or by a WebDAV LABEL request. They also send uploads and
 * unlocks to other overloads based on flags. The methods that make requests treat any status from
 * 200 to 399 as success, and inside their try blocks they log exceptions rather than throw,
 * returning a list, null or false.
 */
using System;
using java.util;
using org.apache.commons.httpclient.util;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.entity;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;

public partial class MyHttpClient : java.lang.Object
{
	/// <summary>
	/// Asks /bin/publishlistener for a breadth-first visit from path and returns the strings from
	/// the response's "paths" array followed by those from "missing", with duplicates kept and
	/// non-string entries skipped. The session lookups below sit outside the try block, so anything
	/// they throw reaches the caller. A bad status, a missing body or a caught exception returns
	/// whatever the list holds at that point.
	/// </summary>
	public static List GetAllDependantsByBFS(string cmsSession, string path)
	{
		CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		ArrayList list = new ArrayList();
		try
		{
			string url = URIUtil.encodeQuery(string.Concat(targetHost.toURI(), "/bin/publishlistener"));
			ArrayList nvps = new ArrayList();
			nvps.add(new BasicNameValuePair("operation", "visit"));
			nvps.add(new BasicNameValuePair("traverse", "bfs"));
			nvps.add(new BasicNameValuePair("root", path));
			nvps.add(new BasicNameValuePair("visitor", "path"));
			// The parameters are form-encoded after encodeQuery, so they are encoded only once;
			// for example, root "/content/a b" becomes root=%2Fcontent%2Fa+b.
			url = url + "?" + URLEncodedUtils.format(nvps, "utf-8");
			HttpGet httpGet = new HttpGet(url);
			RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			HttpResponse response = client.execute(targetHost, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			// The reason phrase is logged inside its own try, so a failure while logging only
			// records a stack and the status check still runs.
			try
			{
				CQConnectorUtil.WriteStringToLog(string.Concat("is version api package installed :: response ", response.getStatusLine().getReasonPhrase()));
			}
			catch (Exception ex)
			{
				CQConnectorUtil.WriteStackToLog(ex);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			// A 3xx counts as success too. For example, a 304 with no entity skips parsing and
			// returns the empty list.
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS response is GOOD = " + statusCode, url);
				HttpEntity entity = response.getEntity();
				if (entity != null)
				{
					string responseBody = EntityUtils.toString(entity, "UTF-8");
					CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS response =" + responseBody);
					CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS Response = " + responseBody);
					// The body is already held in responseBody, so the entity is consumed here to
					// release the connection before parsing.
					EntityUtils.consume(entity);
					JSONParser parser = new JSONParser();
					JSONObject jsonObject = (JSONObject)parser.parse(responseBody);
					object jsonValue = jsonObject.get("paths");
					// If "paths" is absent, get yields null, the type test fails and nothing is
					// added. The same holds for "missing" below.
					if (jsonValue is JSONArray)
					{
						JSONArray pathArray = (JSONArray)jsonValue;
						for (int i = 0; i < pathArray.size(); i++)
						{
							if (pathArray.get(i) is string)
							{
								list.add(pathArray.get(i).ToString());
							}
						}
					}
					jsonValue = jsonObject.get("missing");
					if (jsonValue is JSONArray)
					{
						JSONArray missingArray = (JSONArray)jsonValue;
						for (int j = 0; j < missingArray.size(); j++)
						{
							if (missingArray.get(j) is string)
							{
								list.add(missingArray.get(j).ToString());
							}
						}
					}
					return list;
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is BAD = " + statusCode, url);
				// The entity is consumed even on failure so the pooled connection is released.
				EntityUtils.consume(response.getEntity());
			}
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return list;
	}

	/// <summary>
	/// GETs nodeuri under the target host and streams the body into a file named fileName in the
	/// TEMP directory, returning that file path. A failing status, an empty body or an exception
	/// makes it return null.
	/// </summary>
	public static string GetMetaDataInfo(string cmsSession, string nodeuri, string fileName)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("Trying to get metadata", nodeuri);
			CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string uri = URIUtil.encodeQuery(string.Concat(targetHost.toURI(), nodeuri));
			// encodeQuery leaves '+' as it is, so it is turned into %2b to reach the server as a
			// literal plus. For example, /a+b.xml becomes /a%2bb.xml; a '+' in the query part is
			// changed too.
			HttpGet httpGet = new HttpGet(uri.Replace("+", "%2b"));
			CQConnectorUtil.WriteStringToLog("HttpGet GetMetaDataInfo :: uri " + uri);
			RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			HttpResponse response = client.execute(targetHost, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("GetMetadataInfo:: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception ex)
			{
				CQConnectorUtil.WriteStackToLog(ex, nodeuri);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			CQConnectorUtil.WriteStringToLog("Response status is: " + statusCode, nodeuri);
			if (statusCode >= 200 && statusCode < 400)
			{
				HttpEntity entity = response.getEntity();
				if (entity != null)
				{
					// If TEMP is unset, getenv returns null and C# concatenation treats it as
					// empty, giving a path such as \name.xml.
					string filePath = java.lang.System.getenv("TEMP") + "\\" + fileName;
					WriteToFile(entity.getContent(), filePath);
					EntityUtils.consume(entity);
					CQConnectorUtil.WriteStringToLog("Response is OK", nodeuri);
					return filePath;
				}
			}
			// This line is reached on a failing status or a null entity; EntityUtils.consume does
			// nothing for a null entity.
			EntityUtils.consume(response.getEntity());
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodeuri);
		}
		// Every path that does not return a file ends here, including caught exceptions.
		CQConnectorUtil.WriteStringToLog("!!! GetMetaDataInfo :: Response is BAD !!!", nodeuri);
		return null;
	}

	public static bool CreateFolder(string session, string parent, string folder, bool isDAM)
	{
		// The trailing true is the retry flag of the five-parameter overload, so a failed lookup
		// is retried once.
		return CreateFolder(session, parent, folder, isDAM, true);
	}

	/// <summary>
	/// Routes an upload by type, which is compared case-sensitively. Only "checkin" with the custom
	/// package installed goes to PutNodeContentAEM and carries comment. Every other case, "upload"
	/// included, calls the four-argument overload with true and does not pass the comment on.
	/// </summary>
	public static bool PutNodeContent(string cmsSession, string uri, string fileName, string comment, string type)
	{
		bool isCustomPackage = IsCustomPackageInstalled(cmsSession);
		if (isCustomPackage && java.lang.String.instancehelper_equals(type, "checkin"))
		{
			CQConnectorUtil.WriteStringToLog("PutNodeContent is custom package and type equals checkin");
			return PutNodeContentAEM(cmsSession, uri, fileName, true, comment);
		}
		// This branch and the fallback call the same overload; they differ only in what they log.
		if (isCustomPackage && java.lang.String.instancehelper_equals(type, "upload"))
		{
			CQConnectorUtil.WriteStringToLog("PutNodeContent is custom package and type equals upload");
			CQConnectorUtil.WriteStringToLog("!!! AEM Upload pt node content normal");
			return PutNodeContent(cmsSession, uri, fileName, true);
		}
		CQConnectorUtil.WriteStringToLog("PutNodeContent custom package not installed");
		return PutNodeContent(cmsSession, uri, fileName, true);
	}

	/// <summary>
	/// When ignoreLockTokens is false, the unlock goes over WebDAV with lockToken. Otherwise the
	/// plain HTTP unlock is used and lockToken is not passed to it.
	/// </summary>
	public static bool UnlockNode(string cmsSession, string nodeName, string lockToken, bool ignoreLockTokens)
	{
		if (!ignoreLockTokens)
		{
			return UnlockNodeWebdav(cmsSession, nodeName, lockToken);
		}
		return UnlockNodeHttp(cmsSession, nodeName);
	}

	/// <summary>
	/// POSTs a setVersionLabel form for nodeName to /bin/fmdita/versioncontrol. It returns true on
	/// a 2xx or 3xx status and false on any other status or a caught exception.
	/// </summary>
	public static bool SetNodeVersionLabelHttp(string cmsSession, string nodeName, string label)
	{
		CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL: ", nodeName);
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string uri = URIUtil.encodeQuery(string.Concat(targetHost.toURI(), "/bin/fmdita/versioncontrol"));
			HttpPost httpPost = new HttpPost(uri);
			CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelHttp} HttpPost uri " + uri);
			ArrayList nvps = new ArrayList();
			nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
			nvps.add(new BasicNameValuePair("filePath", nodeName));
			nvps.add(new BasicNameValuePair("operation", "setVersionLabel"));
			nvps.add(new BasicNameValuePair("label", label));
			CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelHttp} HttpPost basic name value pair _charset_ utf-8  filePath operation setVersionLabel label" + nodeName + label);
			// The form body is encoded as UTF-8, matching the _charset_ field sent in it.
			UrlEncodedFormEntity urlEncodedFormEntity = new UrlEncodedFormEntity(nvps, "UTF-8");
			httpPost.setEntity(urlEncodedFormEntity);
			RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			HttpResponse response = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("setnodeversionlabelhttp :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception ex)
			{
				CQConnectorUtil.WriteStackToLog(ex);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			// The entity is consumed before the status is checked, so the connection is released
			// on the success return as well.
			EntityUtils.consume(response.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is GOOD = " + statusCode, uri);
				return true;
			}
			CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is BAD = " + statusCode, uri);
			EntityUtils.consume(response.getEntity());
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodeName);
		}
		return false;
	}

	/// <summary>
	/// Sends a WebDAV LABEL request to nodeName's URL to set label, and on success returns the
	/// value of the LOCK_TOKEN_HEADER response header with its angle brackets removed, so
	/// &lt;t1&gt; becomes t1. If that header is absent, getFirstHeader returns null, and the
	/// resulting exception is caught and logged before null is returned.
	/// </summary>
	public static string SetNodeVersionLabelWebdav(string cmsSession, string nodeName, string label)
	{
		CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL: ", nodeName);
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string uri = URIUtil.encodeQuery(string.Concat(targetHost.toURI(), nodeName));
			CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelWebdav} HttpPost uri " + uri);
			// URI.create throws on a malformed URI; that exception is caught below, which makes
			// the method return null.
			LabelMethod labelMethod = new LabelMethod(java.net.URI.create(uri));
			// The label is XML-escaped, so a label containing '<' or '&' stays the text of label-name.
			string requestBody = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:label xmlns:D='DAV:'><D:set><D:label-name>" + System.Security.SecurityElement.Escape(label) + "</D:label-name></D:set></D:label>";
			CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelWebdav} HttpPost requestBody" + requestBody);
			StringEntity stringEntity = new StringEntity(requestBody, "UTF-8");
			// This replaces StringEntity's default text/plain content type so the body is sent as
			// XML.
			stringEntity.setContentType("application/xml");
			labelMethod.setEntity(stringEntity);
			RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				labelMethod.setConfig(requestConfig);
			}
			HttpResponse response = client.execute(targetHost, labelMethod, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("setnodeversionlabelwebdav :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception ex)
			{
				CQConnectorUtil.WriteStackToLog(ex);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			// Consuming the entity frees the connection; the response headers stay readable for
			// the token below.
			EntityUtils.consume(response.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is GOOD, code = " + statusCode, nodeName);
				return response.getFirstHeader(LOCK_TOKEN_HEADER).getValue().Replace("<", "").Replace(">", "");
			}
			CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is BAD, code = " + statusCode, nodeName);
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodeName);
		}
		return null;
	}
}
