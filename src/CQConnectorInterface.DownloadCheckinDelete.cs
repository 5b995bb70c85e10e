/*
 * Downloads, cancels checkout on, checks in and deletes repository nodes, mapping each server path
 * to a file under the session's working directory. Most operations first reset per-operation state
 * with ClearOperationState, set m_currentDir from getWorkingApplicationDir, build a CQNode for the
 * requested path and stop early when it does not exist. Server work runs as tasks queued between
 * initExecutor and exitExecutor, and results are read after exitExecutor. Exceptions are not
 * propagated: they are logged, most operations record the message with SetErrorMessage, and
 * callers see null or false. Local paths are the working directory followed by the server path,
 * with '/' turned into '\\'.
 */
using System;
using java.util;
using java.io;
using java.util.concurrent.atomic;


public partial class CQConnectorInterface : java.lang.Object
{
	/// <summary>
	/// Downloads the node and its dependents through downloadNodeAndDependents. It returns null
	/// when the node is missing, when an exception occurs before a result is set, or when the
	/// returned path has no file on disk.
	/// </summary>
	public virtual string CRXNodeDownloadDependents(string cmsSession, string nodePath)
	{
		CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} clearing state");
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadDependents} current dir ").append(m_currentDir).toString());
		string result = null;
		try
		{
			CQNode rootNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadDependents} root node ").append(rootNode.getName()).append(" ").append(rootNode.getPath()).toString());
			if (!rootNode.exists())
			{
				return null;
			}
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} root node exists");
			CQConnectorUtil.WriteStringToLog("{NodeDownloadDependents} Download file(s)", nodePath);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} init executror");
			initExecutor();
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} downloading dependants");
			result = downloadNodeAndDependents(cmsSession, rootNode, nodePath, false);
			// Clears the cyclic-dependency map once the dependent walk has returned and before the
			// executor is closed.
			ClearCyclicDependancyMap();
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadDependents} dependants result = ").append(result).toString());
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} end downloading dependants");
			exitExecutor();
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} end exetor");
			CQConnectorUtil.WriteStringToLog("{NodeDownloadDependents} Download file(s)", nodePath, true);
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodePath);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
		}
		// The result must name a file that really exists locally, so a path that was returned but
		// never written still yields null.
		if (result != null && new java.io.File(result).exists())
		{
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents}return node exists and returning file");
			return result;
		}
		return null;
	}

	/// <summary>
	/// Downloads only the node itself through downloadContent2. Unlike the dependents variant, the
	/// returned path is not checked against the disk.
	/// </summary>
	public virtual string CRXNodeDownload(string cmsSession, string nodePath)
	{
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownload} cmsSession ").append(cmsSession).append(" nodePath").append(nodePath).toString());
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{NodeDownload} appdir").append(m_currentDir).toString());
		string downloadedFilePath = null;
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{NodeDownload} userid").append(userID).toString());
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userID);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{NodeDownload} cqRootNode").append(cqRootNode.getPath()).toString());
			if (!cqRootNode.exists())
			{
				return null;
			}
			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file", nodePath);
			initExecutor();
			// The finally block closes the executor even when downloadContent2 throws. The
			// exception then reaches the outer catch and downloadedFilePath stays null.
			try
			{
				CQConnectorUtil.WriteStringToLog("{CRXNodeDownload} downloadContent2 ");
				downloadedFilePath = downloadContent2(cmsSession, cqRootNode, nodePath, true, false);
			}
			finally
			{
				exitExecutor();
			}
			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file returnnode", downloadedFilePath);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file", nodePath, true);
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodePath);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
		}
		return downloadedFilePath;
	}

	/// <summary>
	/// Downloads a chosen version of a node to a file whose name has the version appended. It
	/// returns null when the node is missing, when the version cannot be resolved, or when no file
	/// appears.
	/// </summary>
	public virtual string CRXNodeDownloadVersion(string cmsSession, string nodePath, string version)
	{
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadVersion} nodePath ").append(nodePath).append(" version ").append(version).toString());
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadVersion} appdir").append(m_currentDir).toString());
		string localFilePath = null;
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadVersion} userid").append(userID).toString());
			CQNode node = new CQNode(cmsSession, null, nodePath, userID);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadVersion} cqRootNode").append(node.getPath()).toString());
			if (node.exists())
			{
				// Builds the target from the working directory, the node path, an underscore and
				// the version. For example, "C:\work" plus "/content/a.png" and version "3" gives
				// "C:\work\content\a.png_3".
				localFilePath = java.lang.String.instancehelper_replace(new java.lang.StringBuilder().append(m_currentDir).append(nodePath).append("_").append(version).toString(), '/', '\\');
				CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} Download file returnnode", localFilePath);
				string sourceNodePath;
				// The comparison is an exact, case-sensitive match. "latest" downloads the live
				// node, and any other value is looked up as a stored version.
				if (java.lang.String.instancehelper_equals(version, "latest"))
				{
					sourceNodePath = nodePath;
				}
				else
				{
					string versionNodePath = MyHttpClient.GetVersionNodePath(cmsSession, nodePath, version);
					// An unresolved version returns null before the executor is started, although
					// localFilePath has already been assigned.
					if (versionNodePath == null || java.lang.String.instancehelper_isEmpty(versionNodePath))
					{
						return null;
					}
					// A stored version is read from the "/original" child of the version node
					// rather than from the version node itself.
					sourceNodePath = versionNodePath + "/original";
					CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDownloadVersion} renditionPath ").append(versionNodePath).append("versionNodePath ").append(sourceNodePath).toString());
				}
				CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Download file version", localFilePath);
				initExecutor();
				CQDownloadTask task = new CQDownloadTask(cmsSession, sourceNodePath, localFilePath, false);
				ExecuteTask(task);
				// The existence check runs after exitExecutor, so it sees the download task's
				// output rather than a file that may still be in progress.
				java.io.File file = new java.io.File(localFilePath);
				exitExecutor();
				if (!file.exists())
				{
					localFilePath = null;
				}
				CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Download file version", localFilePath, true);
			}
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, new java.lang.StringBuilder().append(nodePath).append("_").append(version).toString());
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
		}
		return localFilePath;
	}

	/// <summary>
	/// Reverts a checkout through a CancelCheckoutInit task. A missing node returns false.
	/// Otherwise the result is the executor's task status, which is also what is returned after an
	/// exception.
	/// </summary>
	public virtual bool CRXNodeCancelCheckout(string cmsSession, string nodePath, bool revertAllFile, bool revertUnchangedFiles)
	{
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCancelCheckout} nodePath ").append(nodePath).append("revertAllFile ").append(revertAllFile).append(" revertUnchangedFiles").append(revertUnchangedFiles).toString());
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCancelCheckout} appdir").append(m_currentDir).toString());
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCancelCheckout} userid").append(userID).toString());
			// Whether lock tokens are ignored is decided from the session and path before the
			// node's existence is checked.
			bool ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);
			CQNode node = new CQNode(cmsSession, null, nodePath, userID);
			if (!node.exists())
			{
				// A node that does not exist reports false.
				return false;
			}
			// The shared node-token list is emptied before the cancel task runs, so tokens from an
			// earlier operation are not carried over.
			CQNodeToken.ClearNodeTokenList();
			CQConnectorUtil.WriteStringToLog("{NodeCancelCheckout} Cancel Checkout File");
			initExecutor();
			// When tokens are ignored, an empty list is passed; otherwise the user's current lock
			// tokens go to the task.
			List lockTokens = ignoreLockTokens ? new ArrayList() : getLockTokenInfo(cmsSession, userID);
			ExecuteTask(new CancelCheckoutInit(this, cmsSession, nodePath, revertAllFile, revertUnchangedFiles, userID, lockTokens, ignoreLockTokens));
			exitExecutor();
			CQConnectorUtil.WriteStringToLog("{NodeCancelCheckout} Cancel Checkout File", true);
			// Tokens are removed only when they were fetched and used.
			if (!ignoreLockTokens)
			{
				RemoveToken(cmsSession, userID);
			}
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodePath);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
		}
		return m_executor.GetTaskStatus();
	}

	/// <summary>
	/// Computes the local path with no server call and without touching m_currentDir or operation
	/// state. For example, "C:\work" plus "/content/x.docx" gives "C:\work\content\x.docx".
	/// </summary>
	public virtual string CQNodeGetCheckedOutFilePath(string cmsSession, string nodePath)
	{
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CQNodeGetCheckedOutFilePath} nodePath").append(nodePath).toString());
		string filePath = new java.lang.StringBuilder().append(CQConnectorUtil.getWorkingApplicationDir(cmsSession)).append(nodePath).toString();
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CQNodeGetCheckedOutFilePath} filePath ").append(filePath).toString());
		return java.lang.String.instancehelper_replace(filePath, '/', '\\');
	}

	/// <summary>
	/// Maps an existing node to its local path using the path the node reports rather than the
	/// argument. It does not clear operation state, and errors are only logged, so a failure
	/// returns null without setting an error message.
	/// </summary>
	public virtual string CMSNodeCheckinGetNode(string cmsSession, string nodePath)
	{
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CMSNodeCheckinGetNode} nodePath ").append(nodePath).toString());
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CMSNodeCheckinGetNode} working dir ").append(m_currentDir).toString());
		string localFilePath = null;
		try
		{
			CQConnectorUtil.WriteStringToLog("{NodeGetPath} Get Node", nodePath);
			CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			CQConnectorUtil.WriteStringToLog("{NodeGetPath} Get Node", nodePath, true);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CMSNodeCheckinGetNode} rootnode ").append(node.getPath()).toString());
			if (node.exists())
			{
				localFilePath = java.lang.String.instancehelper_replace(new java.lang.StringBuilder().append(m_currentDir).append(node.getPath()).toString(), '/', '\\');
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CMSNodeCheckinGetNode} returnnode ").append(localFilePath).toString());
				return localFilePath;
			}
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodePath);
		}
		return localFilePath;
	}

	/// <summary>
	/// Checks in the files listed in an XML file. The first listed file decides whether the batch
	/// is treated as a DAM asset and which node receives the collected properties. Version labels
	/// are added afterwards.
	/// </summary>
	public virtual void CRXNodeCheckin(string cmsSession, string xmlFileName, string versionLabel, string originalnodepath)
	{
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} cmsSession ").append(cmsSession).append(" xmlFileName ").append(xmlFileName).append(" versionLabel").append(versionLabel).toString());
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} working dir ").append(m_currentDir).toString());
		try
		{
			ArrayList arrayList = CQXmlParser.parseXML(xmlFileName);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} files ").append(CQConnectorUtil.ArrayListToStringNode(arrayList)).toString());
			CQConnectorUtil.WriteStringToLog("{NodeCheckin} Checkin file(s)");
			initExecutor();
			bool isDamAsset = false;
			string firstNodePath = null;
			string userID = MyHttpClient.GetUserID(cmsSession);
			string path = m_currentDir.getPath();
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} curDirPath ").append(path).toString());
			// An empty list leaves firstNodePath null, isDamAsset false, and skips the first-node
			// lookup.
			if (arrayList.size() > 0)
			{
				firstNodePath = CQConnectorUtil.getRelativePath(((CQFileNode)arrayList.@get(0)).getFile(), path, "\\");
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} filenodepath ").append(firstNodePath).toString());
				// A relative path that is empty, null or starts with ".." lies outside the working
				// directory. It is recorded as a missing file, and processing continues.
				if (firstNodePath == null || java.lang.String.instancehelper_isEmpty(firstNodePath) || java.lang.String.instancehelper_startsWith(firstNodePath, ".."))
				{
					CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} AddToMissingFile ").append(firstNodePath).toString());
					AddToMissingFile(new java.lang.StringBuilder().append("Checkin failed (Cannot resolve node): ").append(firstNodePath).toString());
				}
				// The relative path uses Windows separators and is converted to the server's '/'
				// form before the node is looked up.
				firstNodePath = java.lang.String.instancehelper_replace(firstNodePath, '\\', '/');
				CQNode firstNode = new CQNode(cmsSession, null, firstNodePath, userID);
				isDamAsset = firstNode.isDamAsset();
			}
			bool ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, firstNodePath);
			List lockTokens = ignoreLockTokens ? new ArrayList() : getLockTokenInfo(cmsSession, userID);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeCheckin} getLockTokenInfo ").append(CQConnectorUtil.ListToString(lockTokens)).toString());
			Iterator iterator = arrayList.iterator();
			while (iterator.hasNext())
			{
				CQFileNode fileNode = (CQFileNode)iterator.next();
				// Files already handled in this operation are skipped, so a duplicate entry in the
				// list is checked in only once.
				if (fileAlreadyProcessed(fileNode.getFile()))
				{
					CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("CHECKIN: Already processed: ").append(fileNode.getFile()).toString());
				}
				else
				{
					CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("CHECKIN: Now processing: ").append(fileNode.getFile()).toString());
					ExecuteTask(new CheckinOrUploadTask(cmsSession, fileNode, versionLabel, userID, path, isDamAsset, lockTokens, ignoreLockTokens));
					// When check-in with dependents is off, the loop stops after the file whose
					// server path equals originalnodepath, compared case-insensitively. Entries
					// listed before it have still been checked in.
					if (!CQConnectorUtil.GetCheckInWithDep())
					{
						string serverPath = CQNodeGetServerPathFromLocalPath(cmsSession, fileNode.getFile());
						if (java.lang.String.instancehelper_equalsIgnoreCase(originalnodepath, serverPath))
						{
							break;
						}
					}
				}
			}
			exitExecutor();
			CQConnectorUtil.WriteStringToLog("CHECKIN: Update Properties");
			// Properties gathered in m_propertyMap are written to the first node only after every
			// check-in task has finished.
			updateProperties(cmsSession, firstNodePath, m_propertyMap);
			if (!ignoreLockTokens)
			{
				CQConnectorUtil.WriteStringToLog("CHECKIN: Removing tokens");
				RemoveToken(cmsSession, userID);
			}
			CQConnectorUtil.WriteStringToLog("CHECKIN: Add Version Labels");
			// Version labels are applied across all nodes only when the custom package is not
			// installed on the server.
			if (!CQIsCustomPackageInstalled(cmsSession))
			{
				addVersionLabelOnAllNodes(cmsSession, versionLabel, ignoreLockTokens);
			}
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
		}
	}

	/// <summary>
	/// Deletes a node, optionally with its dependents, in two phases. First removeFilesFromCQ
	/// validates the nodes and fills the work, then DeleteNodeTask runs for each collected path. A
	/// missing root counts as success, and an exception returns false.
	/// </summary>
	public virtual bool CRXNodeDelete(string cmsSession, string cmsNodePath, bool includeDependents)
	{
		ClearRenterantData();
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDelete} cmsSession ").append(cmsSession).append(" cmsNodePath ").append(cmsNodePath).append(" includeDependents").append(includeDependents).toString());
		ClearOperationState();
		// The flag starts true and is shared with the tasks; any task can clear it to mark the
		// whole delete as failed.
		AtomicBoolean deleteSucceeded = new AtomicBoolean(true);
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDelete} working dir ").append(m_currentDir).toString());
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode rootNode = new CQNode(cmsSession, null, cmsNodePath, userID);
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{CRXNodeDelete} cqRootNode ").append(rootNode.getPath()).toString());
			if (!rootNode.exists())
			{
				return deleteSucceeded.@get();
			}
			CQConnectorUtil.WriteStringToLog("{NodeDelete} Delete file(s)", cmsNodePath);
			initExecutor();
			// Without dependents, a folder containing locked nodes fails immediately and nothing
			// is removed.
			if (!includeDependents && folderHasLockedNodes(cmsSession, rootNode))
			{
				deleteSucceeded.@set(false);
				SetErrorMessage("Check permissions, and lock status.");
				exitExecutor();
			}
			else
			{
				removeFilesFromCQ(cmsSession, rootNode, includeDependents, deleteSucceeded);
				// The dependents are checked by tasks, so the flag is read once they have ended.
				exitExecutor();
				if (!deleteSucceeded.@get())
				{
					SetErrorMessage("Check file permissions, and lock status.");
				}
			}
			// The second phase runs only when every check passed, deleting each path gathered in
			// m_nodePathSet. Each task may still clear the flag, and the flag is read once the
			// executor has ended.
			if (deleteSucceeded.@get())
			{
				initExecutor();
				Iterator iterator = m_nodePathSet.iterator();
				while (iterator.hasNext())
				{
					string strNodePath = (string)iterator.next();
					ExecuteTask(new DeleteNodeTask(this, strNodePath, cmsSession, cmsNodePath, deleteSucceeded));
				}
				exitExecutor();
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("{NodeDelete} Delete failed, refreshingsession");
			}
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, cmsNodePath);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
			return false;
		}
		return deleteSucceeded.@get();
	}

	/// <summary>
	/// Searches version storage for the history named by versionHistory and resolves the response
	/// with matchVersionHistoryNode. It returns null on an empty response or on an exception.
	/// </summary>
	private CQNode getVersionHistoryNode(string cmsSession, string versionHistory)
	{
		try
		{
			java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
			// The query asks for full hits ordered by path, restricted to JCR_VERSION_STORAGE and
			// full-text matching the history name, with no limit (-1) from offset 0. For "abc" it
			// ends "fulltext=abc&p.limit=-1&p.offset=0".
			stringBuilder.append("p.hitwriter=full&");
			stringBuilder.append("orderby=path&");
			stringBuilder.append(new java.lang.StringBuilder().append("path=").append(JCR_VERSION_STORAGE).append("&").toString());
			stringBuilder.append(new java.lang.StringBuilder().append("fulltext=").append(versionHistory).append("&").toString());
			stringBuilder.append("p.limit=-1&");
			stringBuilder.append("p.offset=0");
			string response = executeQuery(cmsSession, stringBuilder);
			if (!java.lang.String.instancehelper_isEmpty(response))
			{
				return matchVersionHistoryNode(cmsSession, response);
			}
		}
		catch (System.Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
		}
		return null;
	}
}
