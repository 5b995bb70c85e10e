using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Timers;
using SCG = System.Collections.Generic;
using org.json.simple;
using org.json.simple.parser;
using org.apache.commons.io;
using org.apache.http;
using org.apache.http.message;

public partial class CQConnectorInterface : java.lang.Object
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  ClearCyclicDependancyMap()
	{
		m_nodePathMapCheckCylicDependancy.clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  ClearMissingFile()
	{
		m_executor.ClearMissingFileList();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  ResetErrorMessage()
	{
		m_executor.ClearTaskMessage();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  setInternalError(int value)
	{
		m_executor.SetInternalError((value));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  clearTaskStatus()
	{
		m_executor.ClearTaskStatus();
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void  ClearRenterantData()
	{
		CQConnectorUtil.WriteStringToLog("CLEARED REENTRANT DATA");
		// Clears the path maps, the missing-file list and the task message between operations. The
		// cyclic-dependency map is not cleared here.
		m_nodePathSet.clear();
		m_markNodePathMap.clear();
		ClearMissingFile();
		ResetErrorMessage();
	}

	/// <summary>
	/// Checks if the user wants to completely ignore lock tokens during the rest of CnQ operations (which are determined from current operation's session).
	/// It internally maintains a hashmap for the sessions with their ignoreLockToken status to validate repeated queries within the same CnQ session with the server.
	/// </summary>
	/// <param name="cmsSession">Current operation's session.</param>
	/// <param name="path"> Current Repository Path</param>
	/// <returns>True if the user wants to completely ignore lock tokens from the ongoing session</returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool CQShouldIgnoreLockTokens(string cmsSession, string path)
	{
		java.util.HashMap ignoreLockTokenMap = CQConnectorUtil.m_sessionIgnoreLockTokensMap;
		if (ignoreLockTokenMap.containsKey(cmsSession))
		{
			// found in hash map
			return ((java.lang.Boolean) ignoreLockTokenMap.get(cmsSession)).booleanValue();
		}
		bool isInstalled = MyHttpClient.IsVersionAPIPackageInstalled(cmsSession, path);
		// Only a positive answer is cached. A false result asks the server again on every call for
		// that session, so a session whose package is installed later will still be picked up.
		if (isInstalled)
		{
			// add session to hash map for future faster lookups for this session
			ignoreLockTokenMap.put(cmsSession, java.lang.Boolean.valueOf(isInstalled));
		}
		return isInstalled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  WriteTokenInfo(string cmsSession, string userId)
	{
		try
		{
			ConcurrentHashSet nodeTokenList = CQNodeToken.GetNodeTokenList();
			if (nodeTokenList.isEmpty())
			{
				return ;
			}
			java.util.List tempLockTokenInfoList = getLockTokenInfo(cmsSession, userId);
			// If the stored list cannot be read, nothing is written back, so the stored tokens
			// stay as they are.
			if (tempLockTokenInfoList == null)
				return ;
			java.util.Iterator it = nodeTokenList.iterator();
			while (it.hasNext())
			{
				CQNodeToken nodeToken = (CQNodeToken) it.next();
				int exists = 0;
	
				java.io.File nodeFile = new java.io.File(nodeToken.getFilePath());
				// If the local file has gone, the modification time recorded in the token is used,
				// so the stored entry still carries a time.
				long fileModifiedTime = !nodeFile.exists()?nodeToken.getFileModTime():nodeFile.lastModified();
				for (int i = 0; i < tempLockTokenInfoList.size(); ++i)
				{
					string lockTokenInfo = (string) tempLockTokenInfoList.get(i);
					// This matches on the node path alone, ignoring the token. Every stored entry
					// for the same path is overwritten with the current token and modification
					// time, so a path that is already present never gains a second entry.
					if (!java.lang.String.instancehelper_isEmpty(lockTokenInfo) && lockTokenInfo != "" && java.lang.String.instancehelper_substring(lockTokenInfo, 0, java.lang.String.instancehelper_indexOf(lockTokenInfo, "::")).Equals(nodeToken.getNodePath()))
					{
						exists = 1;
						tempLockTokenInfoList.set(i, nodeToken.getNodePath() + "::" + nodeToken.getLockToken() + "::" + fileModifiedTime);
					}
				}
				if (exists == 0)
					tempLockTokenInfoList.add(nodeToken.getNodePath() + "::" + nodeToken.getLockToken() + "::" + fileModifiedTime);
			}
			setLockTockenInfo(cmsSession, userId, tempLockTokenInfoList);
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(e));
		}
	}

	/// <summary>
	/// Download files/folders from Server and create it on User's system
	/// </summary>
	/// <param name="cmsSession"> using this attribute to connect using Http client to server </param>
	/// <param name="cmsObjectNode"> using this atrribute for retrieving metadata or details about cms object </param>
	/// <param name="nodePath"> required path of the node to generate required path in user's system </param>
	/// <param name="isReadOnly"> False when Mode is Read Write, true when Mode is Read Only that prevents locked files from being downloaded or uploaded </param>
	/// <param name="curDirIsViewOnly"> True when user is in Analysis/Dossier/Zoom ViewOnly Mode </param>
	/// <returns> Downloaded file path </returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private string downloadContent2(string cmsSession, CQNode cmsObjectNode, string nodePath, bool isReadOnly, bool curDirIsViewOnly)
	{
		// The server path is appended to the current directory and every "/" becomes "\" to form a
		// Windows path. For example "/content/a.doc" becomes "<dir>\content\a.doc".
		string newFilePath = (java.lang.String.valueOf(m_currentDir) + nodePath).Replace('/', '\\');

		CQConnectorUtil.WriteStringToLog(" downloadContent2 newFilePath" + newFilePath);

		java.io.File file = new java.io.File(newFilePath);
		if (!cmsObjectNode.exists())
		{
			return null;
		}
		bool makeReadOnly = false;
		// View-only mode always forces read-only. In read-only mode a file checked out by the
		// current user stays writable, because it is the user's working copy.
		if (curDirIsViewOnly || (isReadOnly && !(cmsObjectNode.isCheckedOutByCurrentUser())))
		{
			CQConnectorUtil.WriteStringToLog(" downloadContent2 curDirIsViewOnly isReadOnly == true");
			makeReadOnly = true;
		}
		if (file.exists())
		{
			
			// A checked-out file is never downloaded again, so local edits to the user's working
			// copy are not overwritten by the server content.
			if (cmsObjectNode.isCheckedOutByCurrentUser())
			{
				file.setWritable(!makeReadOnly);
				CQConnectorUtil.WriteStringToLog(" downloadContent2 file.setWritable " + (!makeReadOnly ? "true" : "false"));
				return newFilePath;
			}
			else if (cmsObjectNode.getLastModified().getTime() <= file.lastModified())
			{
				CQConnectorUtil.WriteStringToLog(" downloadContent2 file.setWritable " + cmsObjectNode.getLastModified().getTime() + file.lastModified() + " " + (!makeReadOnly ? "true" : "false") );
				file.setWritable(!makeReadOnly);
				return newFilePath;
			}
		}
		
		
		CQConnectorUtil.WriteStringToLog("  {downloadContent} Get content", nodePath);

		// The download runs when the file is missing locally or the server copy is newer. The path
		// returned below is the intended target and does not confirm the task has finished.
		ExecuteTask(new CQDownloadTask(cmsSession, nodePath, newFilePath, makeReadOnly));

		CQConnectorUtil.WriteStringToLog("  {downloadContent} Get content", nodePath, true);

		return newFilePath;
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void  ExecuteTask(CQTask task)
	{
		// Prerun is always called before the task is handed to the shared executor.
		task.Prerun();
		m_executor.execute(task);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static java.util.List getLockTokenInfo(string cmsSession, string userId)
	{
		
		try
		{
			CQNode fileContent = userPrefNode(cmsSession, userId);
			CQConnectorUtil.WriteStringToLog("Get User Lock TOKEN preference", userId);
			// The user's own preference node is preferred when it exists and holds entries.
			// Otherwise the per-user file under the common Everyone preference folder is read,
			// which gives a path like ".../<userId>.1.json".
			if (fileContent != null && fileContent.exists() && !fileContent.getFmPreference().isEmpty())
			{
				return fileContent.getFmPreference();
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("Get Everyone Lock TOKEN preference");
				java.lang.StringBuilder str = new java.lang.StringBuilder();
				str.append(COMMON_EVERYONE_FOLDER).append("/");
				str.append(COMMON_PREFERENCE_FILE).append("/");
				str.append(userId).append(".").append(1);
				str.append(".json");
				return MyHttpClient.GetGroupPreferenceNodeInfo(cmsSession, str.toString(), userId);
			}
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e);
		}
		return null;
	}
	
	/// <summary>
	/// removes a particular token from the file and writes it to the repository
	/// </summary>
	/// <param name="cmsSession"></param>
	/// <param name="userId">userId for modifying user's preference file</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  RemoveToken(string cmsSession, string userId)
	{
		try
		{
			ConcurrentHashSet nodeTokenList = CQNodeToken.GetNodeTokenList();
			if (nodeTokenList.isEmpty())
			{
				return ;
			}
			
			java.util.List lockTokenInfoList = getLockTokenInfo(cmsSession, userId);
			if (lockTokenInfoList == null)
			{
				// If the stored list cannot be read, nothing is written back, so the stored tokens
				// stay as they are.
				return ;
			}
			java.util.Iterator it = nodeTokenList.iterator();
			while (it.hasNext())
			{
				CQNodeToken nodeToken = (CQNodeToken) it.next();
				for (int i = 0; i < lockTokenInfoList.size(); ++i)
				{
					// Each stored entry has the form "nodePath::lockToken::modTime". The part
					// before the first "::" is the node path. An entry with no "::" makes indexOf
					// return -1, and the substring call throws; the catch below then logs the
					// exception and nothing is written back.
					string storedPath = java.lang.String.instancehelper_substring((string) lockTokenInfoList.get(i), 0, java.lang.String.instancehelper_indexOf((string) lockTokenInfoList.get(i), "::"));
					string lockToken = nodeToken.getLockToken();
					if (java.lang.String.instancehelper_equals(storedPath, nodeToken.getNodePath()))
					{
						string lockTokenInfo = (string) lockTokenInfoList.get(i);
						int separatorIndex = java.lang.String.instancehelper_indexOf(lockTokenInfo, "::");
						// This takes what follows the first "::" and cuts it at the last "::". For
						// "/a/b::tok1::1700" the result is "tok1". An entry holding only
						// "path::token" keeps the whole tail as the token.
						string storedToken = java.lang.String.instancehelper_substring(lockTokenInfo, separatorIndex + 2);
						int lastSeparatorIndex = java.lang.String.instancehelper_lastIndexOf(storedToken, "::");
						if (lastSeparatorIndex != -1)
						{
							storedToken = java.lang.String.instancehelper_substring(storedToken, 0, lastSeparatorIndex);
						}
						if (java.lang.String.instancehelper_equals(storedToken, lockToken))
						{
							// Only the first matching entry for a token is removed, and the loop
							// breaks right away. Breaking also stops the index shift from skipping
							// the element that moves into slot i.
							lockTokenInfoList.remove(i);
							break;
						}
					}
				}
			}
			setLockTockenInfo(cmsSession, userId, lockTokenInfoList);
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(e));
		}
	}

	/// <summary>
	/// Converts local path to server path
	/// </summary>
	/// <param name="cmsSession"> using this attribute to connect using Http client to server </param>
	/// <param name="localpath"> This Param holds value of Local Path </param>
	/// <returns> Returns String of Server Path </returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual string CQNodeGetServerPathFromLocalPath(string cmsSession, string localpath)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: " + cmsSession + " " + localpath);
			string workingDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession).getAbsolutePath();
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: " + workingDir);
			// The working directory prefix is stripped only when the local path is strictly longer
			// and starts with it. A path equal to the directory is returned unchanged apart from
			// the slash conversion.
			if (java.lang.String.instancehelper_length(localpath) > java.lang.String.instancehelper_length(workingDir))
			{
				localpath = !java.lang.String.instancehelper_startsWith(localpath, workingDir)?localpath:java.lang.String.instancehelper_substring(localpath, java.lang.String.instancehelper_length(workingDir));
			}
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: Got local path " + localpath);
			// Server paths use "/" separators. For example "\content\a.doc" becomes
			// "/content/a.doc".
			localpath = java.lang.String.instancehelper_replace(localpath, '\\', '/');
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: Returning local path " + localpath);
			return localpath;
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, localpath);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(e));
		}
		return null;
	}

	/// <summary>
	/// Adds the given version label to every newly created node
	/// </summary>
	/// <param name="cmsSession"> using this attribute to connect using Http client to server </param>
	/// <param name="versionLabel">version label to add to the nodes</param>
	/// <param name="ignoreLockTokens">True when lock tokens are to be ignored</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void  addVersionLabelOnAllNodes(string cmsSession, string versionLabel, bool ignoreLockTokens)
	{
		// Each new node path gets its own task. The executor is set up before they are queued and
		// shut down after all of them have been submitted.
		initExecutor();
		java.util.Iterator it = m_newNodePathSet.iterator();
		while (it.hasNext())
		{
			string nodePath = (string) it.next();
			ExecuteTask(new AddVersionLabelTask(this, nodePath, cmsSession, versionLabel, ignoreLockTokens));
		}
		exitExecutor();
	}

	/// <summary>
	/// Checks If given folder node has any node with isCheckedOut Status as true
	/// </summary>
	/// <param name="cmsSession"> using this attribute to connect using Http client to server </param>
	/// <param name="cqNode"> using this atrribute for retrieving metadata or details about cms object </param>
	/// <returns> Returns True if any isCheckedOut node exists, otherwise false </returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool folderHasLockedNodes(string cmsSession, CQNode cqNode)
	{
		try
		{
			java.lang.StringBuilder postDataSb = new java.lang.StringBuilder();
			string userId = MyHttpClient.GetUserID(cmsSession);
			string path = cqNode.getPath();
			// For a file node the search runs on its parent folder. If that parent does not exist,
			// the file counts as having no locked nodes.
			if (IsValidFileNodeType(cqNode.getNodeType()))
			{
				CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", path);
				CQNode parent = new CQNode(cmsSession, null, java.lang.String.instancehelper_substring(path, 0, java.lang.String.instancehelper_lastIndexOf(path, "/")), userId);
				if (parent.exists())
				{
					cqNode = parent;
				}
				else
				{
					return false;
				}
				CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", path, true);
			}
			postDataSb.append("p.hitwriter=full&");
			CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", path);
			if (cqNode.isDamAsset())
			{
				postDataSb.append("mainasset=true&");
				postDataSb.append("type=dam:Asset&");
			}
			CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", path, true);
			postDataSb.append("orderby=path&");
			postDataSb.append(new java.lang.StringBuilder().append("path=").append(cqNode.getPath()).append("&").toString());
			// A limit of -1 with offset 0 asks for every hit under the path in one response, so no
			// checked-out node is missed through paging.
			postDataSb.append("p.limit=-1&");
			postDataSb.append("p.offset=0");

			CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", path);

			string queryResult = executeQuery(cmsSession, postDataSb);

			CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", path, true);


			// An empty query result is treated as having no checked-out nodes.
			return (!java.lang.String.instancehelper_isEmpty(queryResult))?checkSearchResultHasCheckedOutNodes(cmsSession, queryResult):false;
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, cqNode.getPath());
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(e));
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string readJsonFile(string fileName)
	{
		java.io.FileInputStream fis = null;
		try
		{
			fis = new java.io.FileInputStream(fileName);
			java.io.InputStreamReader streamReader = new java.io.InputStreamReader(fis, "UTF-8");
			java.io.StringWriter sbStringWriter = new java.io.StringWriter();
			org.apache.commons.io.IOUtils.copy(streamReader, sbStringWriter);
			return sbStringWriter.toString();
		}
		catch (java.lang.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
		}
		finally
		{
			// The stream is closed whether or not the copy succeeds; a failed copy gives null.
			if (fis != null)
				fis.close();
		}
		return null;
	}

	/// <summary>
	/// Match the file node with versionLabel based on path and versionLabel
	/// </summary>
	/// <param name="cmsSession"> using this attribute to connect using Http client to server </param>
	/// <param name="jsonName"> Corresponding json file node name as response for query </param>
	/// <returns> Returns matched file node and NULL if not found </returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private CQNode matchVersionHistoryNode(string cmsSession, string jsonName)
	{
		try
		{
			JSONParser jsonParser = new JSONParser();

			org.json.simple.JSONObject searchResultJsonObject = (org.json.simple.JSONObject) (jsonParser.parse(readJsonFile(jsonName)));
			// If "total" is missing, this throws. The exception is logged and null is returned.
			long totalResultsCount = ((java.lang.Long) searchResultJsonObject.get("total")).longValue();

			if (totalResultsCount <= 0)
			{
				return null;
			}

			string userId = MyHttpClient.GetUserID(cmsSession);
			org.json.simple.JSONArray hitsJsonArray = (org.json.simple.JSONArray) searchResultJsonObject.get("hits");
			java.util.Iterator it = hitsJsonArray.iterator();
			// The first hit whose node still exists on the server is returned, so the order of the
			// hits decides the match.
			while (it.hasNext())
			{
				org.json.simple.JSONObject oneHitJsonObject = (org.json.simple.JSONObject) it.next();
				string jcrPath = (string) oneHitJsonObject.get("jcr:path");
				CQNode node = new CQNode(cmsSession, null, jcrPath, userId);
				if (node.exists())
				{
					return node;
				}
			}
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e);
		}
		return null;
	}

	/// <summary>
	/// Get all versionLabels present of a file node
	/// </summary>
	/// <param name="cmsSession"> using this attribute to connect using Http client to server </param>
	/// <param name="versionHistoryNode"> using this atrribute for retrieving metadata or details about cms object </param>
	/// <returns> Returns List of key-value pair of versionLabels present of a file node, NULL if not found </returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private java.util.List getAllVersionLabels(string cmsSession, CQNode versionHistoryNode)
	{
		
		CQConnectorUtil.WriteStringToLog("{getAllVersionLabels} versionHistoryNode " + versionHistoryNode.getPath());

		try
		{
			string versionLabels = MyHttpClient.GetNodeVersionLabels(cmsSession, versionHistoryNode.getPath() + "/" + JCR_VERSION_LABELS);
			if (versionLabels == null || java.lang.String.instancehelper_isEmpty(versionLabels))
			{
				return null;
			}

			// The braces are removed and the text is split on "\",\"" and "\":\"". A value like
			// {"v1":"1.0","v2":"1.1"} yields the pairs (v1, 1.0) and (v2, 1.1). Labels that
			// themselves contain those separators would be split wrongly.
			versionLabels = java.lang.String.instancehelper_trim(java.lang.String.instancehelper_replace(java.lang.String.instancehelper_replace(versionLabels, '{', ' '), '}', ' '));
			string[] topLevel = java.lang.String.instancehelper_isEmpty(versionLabels)?null:java.lang.String.instancehelper_split(versionLabels, "\",\"");
			if (topLevel == null || topLevel.Length == 0)
			{
				return null;
			}
			java.util.ArrayList versionMap = new java.util.ArrayList();

			foreach (string fragment in topLevel)
			{
				string [] nodePair = java.lang.String.instancehelper_split(fragment, "\":\"");
				// A fragment without a name/value separator is skipped rather than failing the
				// whole list.
				if (nodePair.Length < 2)
				{
					continue;
				}
				nodePair[0] = java.lang.String.instancehelper_trim(java.lang.String.instancehelper_replace(nodePair[0], '"', ' '));
				nodePair[1] = java.lang.String.instancehelper_trim(java.lang.String.instancehelper_replace(nodePair[1], '"', ' '));
				versionMap.add(new BasicNameValuePair(nodePair[0], nodePair[1]));
			}

			return versionMap;
		}
		catch (java.lang.Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e);
		}
		return null;
	}
}
