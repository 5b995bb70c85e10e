/*
 * Runs connector operations for content nodes: single-node checks (DAM asset, path existence,
 * locked children before a cut), copy or move through MyHttpClient, and batch checkout,
 * cancel-checkout or download over nodes queued in m_markNodePathMap. Callers first queue nodes
 * with CQMarkNodeForOperation, which stores a CQFileCache per node path carrying its local path
 * and the readOnly, withDeps and visited flags. A batch method then calls initExecutor, submits
 * one task per entry, calls exitExecutor and returns m_executor.GetTaskStatus(). The error and
 * missing-file accessors at the end read that executor, so they describe the most recent batch.
 * Every catch passes the error through ByteCodeHelper.MapException and rethrows it unchanged when
 * no java.lang.Exception results; otherwise it logs the error and returns false or falls through.
 */
using IKVM.Runtime;
using java.lang;
using java.util;
using javax.jcr;

public partial class CQConnectorInterface
{
	/// <summary>
	/// Builds a CQNode for the path under the session's user and reports its DAM-asset flag; a
	/// mapped failure also yields false, so false does not prove the node is not an asset.
	/// </summary>
	public virtual bool CRXIsNodeDamAsset(string cmsSession, string nodePath)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("{NodeIsDAMAsset} Get Parent", nodePath);
			CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			CQConnectorUtil.WriteStringToLog("{NodeIsDAMAsset} Get Parent", nodePath, true);
			return node.isDamAsset();
		}
		catch (System.Exception ex)
		{
			// MapException returns null when the caught error does not map to a
			// java.lang.Exception, and the bare throw then rethrows it with its original stack.
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped, nodePath);
			return false;
		}
	}

	public virtual bool CQNodeRestoreVersion(Session cmsSession, string nodePath, string version)
	{
		return false;
	}

	/// <summary>
	/// Asks the server through MyHttpClient.PathExists; a mapped failure is logged against the path
	/// and reported as false, the same as a missing path.
	/// </summary>
	public virtual bool PathExist(string cmsSession, string cmsObjectPath)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("{PathExist} Get Parent", cmsObjectPath);
			bool exists = MyHttpClient.PathExists(cmsSession, cmsObjectPath);
			CQConnectorUtil.WriteStringToLog("{PathExist} Get Parent", cmsObjectPath, true);
			return exists;
		}
		catch (System.Exception ex)
		{
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped, cmsObjectPath);
			return false;
		}
	}

	/// <summary>
	/// Copies when toMove is false and moves when it is true; returns true only when CopyNode
	/// returns null, and any refusal text or exception message is stored through SetErrorMessage.
	/// </summary>
	public virtual bool CRXCopyNode(string cmsSession, string srcPath, string destPath, bool toMove)
	{
		// The server saves the copy or move in the same request; it gives back its reason when it
		// refuses, which becomes the error message.
		string refusal = null;
		try
		{
			if (toMove)
			{
				CQConnectorUtil.WriteStringToLog("{MoveNode}", srcPath);
				// A mapped failure in the move branch skips the inner handler and reaches the
				// outer catch, which stores the exception message and returns false.
				refusal = MyHttpClient.CopyNode(cmsSession, srcPath, destPath, true);
				CQConnectorUtil.WriteStringToLog("{MoveNode}", srcPath, true);
				CQConnectorUtil.WriteStringToLog("{MoveNode} Session save");
				CQConnectorUtil.WriteStringToLog("{MoveNode} Session save", true);
			}
			else
			{
				try
				{
					CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath);
					refusal = MyHttpClient.CopyNode(cmsSession, srcPath, destPath, false);
					CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath, true);
				}
				catch (System.Exception ex)
				{
					// In the copy branch a mapped failure from CopyNode is only logged here, and
					// execution continues to the refusal check with refusal unchanged.
					Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
					if (mapped == null)
					{
						throw;
					}
					CQConnectorUtil.WriteStackToLog(mapped, srcPath);
					CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath);
					CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath, true);
				}
				CQConnectorUtil.WriteStringToLog("{CopyNode} Session save");
				CQConnectorUtil.WriteStringToLog("{CopyNode} Session save", true);
			}
			// A non-null refusal means the server declined; its text becomes the error message and
			// the method returns false.
			if (refusal != null)
			{
				SetErrorMessage(refusal);
			}
			return refusal == null;
		}
		catch (System.Exception ex)
		{
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped);
			SetErrorMessage(mapped.getMessage());
			return false;
		}
	}

	/// <summary>
	/// Queues one node for a later batch call; a node already queued and visited is left as it is,
	/// while an unvisited or new node gets a fresh CQFileCache that replaces any earlier entry.
	/// </summary>
	public virtual void CQMarkNodeForOperation(string cmsSession, string nodePath, bool readOnly, bool withDeps)
	{
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQMarkNodeForOperation} nodePath ").append(nodePath).append(" readOnly ").append(readOnly).append(" withDeps").append(withDeps)
			.toString());
		// Values in m_markNodePathMap are cast to CQFileCache, so only CQFileCache objects may be
		// stored in it.
		if (m_markNodePathMap.containsKey(nodePath) && ((CQFileCache)m_markNodePathMap.get(nodePath)).isVisited())
		{
			return;
		}
		// The local path is the working application dir followed by the node path with forward
		// slashes turned into backslashes, e.g. a dir of C:\w and node /a/b.txt give C:\w\a\b.txt.
		string path = new StringBuilder().append(CQConnectorUtil.getWorkingApplicationDir(cmsSession)).append(nodePath).toString();
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQMarkNodeForOperation} newFilePath ").append(path).toString());
		path = path.Replace('/', '\\');
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQMarkNodeForOperation} newFilePath ").append(path).toString());
		CQFileCache fileCache = new CQFileCache(cmsSession, path, readOnly, withDeps);
		m_markNodePathMap.put(nodePath, fileCache);
		CQConnectorUtil.WriteStringToLog("{CQMarkNodeForOperation} CQFileCache ");
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("Marked! Size is ").append(m_markNodePathMap.size()).toString(), nodePath);
	}

	/// <summary>
	/// Walks every unvisited queued node: writable ones get a CheckoutInitTask, read-only ones are
	/// added to m_newNodePathSet and get a CQDownloadTask, and the executor's status is returned
	/// even after an exception.
	/// </summary>
	public virtual bool CQCheckoutAndDownloadAllNodes(string cmsSession, bool checkoutWithDependents)
	{
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQCheckoutAndDownloadAllNodes} cmsSession checkoutWithDependents").append(cmsSession).append(checkoutWithDependents)
			.toString());
		// Operation state and the cyclic-dependency map are reset first, so results from an
		// earlier batch do not carry into this one.
		ClearOperationState(false);
		ClearCyclicDependancyMap();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} getWorkingApplicationDir " + m_currentDir);
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} GetUserID " + userID);
			bool ignoreLockTokens = false;
			bool lockTokensChecked = false;
			// Records whether the working dir equals the view-only dir, and passes that to each
			// checkout task.
			bool curDirIsViewOnly = m_currentDir.equals(CQConnectorUtil.getViewOnlyApplicationDir(cmsSession));
			CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQCheckoutAndDownloadAllNodes} curDirIsViewOnly ").append(curDirIsViewOnly).toString());
			initExecutor();
			CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Loop start...");
			Iterator iterator = m_markNodePathMap.entrySet().iterator();
			while (iterator.hasNext())
			{
				Map.Entry entry = (Map.Entry)iterator.next();
				CQFileCache fileCache = (CQFileCache)entry.getValue();
				CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} cqFileCahe " + fileCache.getFilePath());
				if (fileCache.isVisited())
				{
					CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Already visited", fileCache.getFilePath());
					continue;
				}
				CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Now visiting", fileCache.getFilePath());
				bool readOnly = fileCache.isReadOnly();
				CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQCheckoutAndDownloadAllNodes} cqFileCahe ").append(fileCache.getFilePath()).append(" check read only ").append(readOnly).toString());
				// Marking the entry visited before submitting its task means a later batch call,
				// or a repeat CQMarkNodeForOperation of the same path, leaves this node alone.
				fileCache.setVisited(true);
				// The lock-token decision is made once, from the first unvisited entry, and reused
				// for all later entries.
				if (!lockTokensChecked)
				{
					ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, (string)entry.getKey());
					lockTokensChecked = true;
				}
				if (!readOnly)
				{
					CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQCheckoutAndDownloadAllNodes} cqFileCahe ").append(fileCache.getFilePath()).append(" read only is false")
						.toString());
					CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} CheckoutInitTask");
					ExecuteTask(new CheckoutInitTask(this, cmsSession, (string)entry.getKey(), userID, curDirIsViewOnly, checkoutWithDependents, ignoreLockTokens));
				}
				else
				{
					CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQCheckoutAndDownloadAllNodes} cqFileCahe ").append(fileCache.getFilePath()).append(" read only is true").toString());
					CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} CQDownloadTask");
					m_newNodePathSet.add(entry.getKey());
					CQConnectorUtil.WriteStringToLog(new StringBuilder().append("UNMARKED ENTRIES: new size is: ").append(m_newNodePathSet.size()).toString(), (string)entry.getKey());
					ExecuteTask(new CQDownloadTask(cmsSession, (string)entry.getKey(), fileCache.getFilePath(), readOnly));
				}
			}
			CQConnectorUtil.WriteStringToLog("Exiting Checkout Executor");
			exitExecutor();
			CQConnectorUtil.WriteStringToLog("Exited Checkout Executor");
			// With no unvisited entries ignoreLockTokens stays false, so WriteTokenInfo still runs
			// after an empty loop.
			if (!ignoreLockTokens)
			{
				WriteTokenInfo(cmsSession, userID);
			}
			CQConnectorUtil.WriteStringToLog("After ignore lock tokens in checkout");
		}
		catch (System.Exception ex)
		{
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped);
			// The status below is still read after a failure; the stored message lets the caller
			// see why it failed.
			SetErrorMessage(mapped.getMessage());
		}
		CQConnectorUtil.WriteStringToLog("Checkout trying to return status");
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQCheckoutAndDownloadAllNodes} m_executor status ").append(m_executor.GetTaskStatus()).toString());
		return m_executor.GetTaskStatus();
	}

	/// <summary>
	/// Submits a CancelCheckoutInit task for every queued entry, without checking or setting the
	/// visited flag, then removes the user's token record unless lock tokens were ignored.
	/// </summary>
	public virtual bool CQCancelCheckoutAllNodes(string cmsSession, bool revertAllFile, bool revertUnchangedFile)
	{
		CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} " + cmsSession);
		ClearOperationState(false);
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} getWorkingApplicationDir " + m_currentDir);
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			bool lockTokensChecked = false;
			bool ignoreLockTokens = false;
			initExecutor();
			ArrayList emptyTokens = new ArrayList();
			List tokens = emptyTokens;
			CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} tokens " + CQConnectorUtil.ListToString(emptyTokens));
			CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} Cancel Checkout File");
			Iterator iterator = m_markNodePathMap.entrySet().iterator();
			while (iterator.hasNext())
			{
				Map.Entry entry = (Map.Entry)iterator.next();
				// The first entry decides whether lock tokens apply: if they do, the user's token
				// list is read once and shared by every task; if not, each task gets an empty
				// list.
				if (!lockTokensChecked)
				{
					ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, (string)entry.getKey());
					if (ignoreLockTokens)
					{
						tokens = new ArrayList();
					}
					else
					{
						tokens = getLockTokenInfo(cmsSession, userID);
					}
					lockTokensChecked = true;
				}
				// Dependents are reverted only when the node was marked withDeps and revertAllFile
				// is set, e.g. withDeps true with revertAllFile false gives false.
				bool cheackWithDependents = ((CQFileCache)entry.getValue()).withDeps() && revertAllFile;
				ExecuteTask(new CancelCheckoutInit(this, cmsSession, (string)entry.getKey(), cheackWithDependents, revertUnchangedFile, userID, tokens, ignoreLockTokens));
			}
			CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} Cancel Checkout File");
			exitExecutor();
			if (!ignoreLockTokens)
			{
				RemoveToken(cmsSession, userID);
			}
		}
		catch (System.Exception ex)
		{
			// Unlike checkout, a mapped failure here is only logged and sets no error message.
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped);
		}
		return m_executor.GetTaskStatus();
	}

	/// <summary>
	/// Downloads each unvisited queued node with its dependents while holding m_markNodePathMap's
	/// monitor, and records every visited key in m_newNodePathSet.
	/// </summary>
	public virtual bool CQDownloadAllNodes(string cmsSession)
	{
		CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} cmsSession " + cmsSession);
		ClearOperationState(false);
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} getWorkingApplicationDir " + m_currentDir);
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQDownloadAllNodes} userId ").append(userID).toString());
			initExecutor();
			CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Loop start...");
			lock (m_markNodePathMap)
			{
				Iterator iterator = m_markNodePathMap.entrySet().iterator();
				while (iterator.hasNext())
				{
					Map.Entry entry = (Map.Entry)iterator.next();
					CQFileCache fileCache = (CQFileCache)entry.getValue();
					CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQDownloadAllNodes} cqFileCahe ").append(fileCache.getFilePath()).toString());
					if (fileCache.isVisited())
					{
						CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Already visited", fileCache.getFilePath());
						continue;
					}
					CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Now visiting", fileCache.getFilePath());
					bool readOnly = fileCache.isReadOnly();
					fileCache.setVisited(true);
					m_newNodePathSet.add(entry.getKey());
					CQConnectorUtil.WriteStringToLog(new StringBuilder().append("UNMARKED ENTRIES: new size is: ").append(m_newNodePathSet.size()).toString(), (string)entry.getKey());
					// Keys are turned back into repository paths by replacing backslashes with
					// forward slashes, e.g. \a\b becomes /a/b.
					CQNode node = new CQNode(cmsSession, null, ((string)entry.getKey()).Replace('\\', '/'), userID);
					CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQDownloadAllNodes} downloadNodeAndDependents entry.getKey()").append((string)entry.getKey()).append(" node ")
						.append(node.getPath())
						.toString());
					downloadNodeAndDependents(cmsSession, node, ((string)entry.getKey()).Replace('\\', '/'), readOnly);
					// The cyclic-dependency map is cleared after each entry, so cycle tracking
					// covers one queued node and its dependents at a time.
					ClearCyclicDependancyMap();
				}
			}
			// exitExecutor runs after the lock is released, once every entry has been handed to
			// downloadNodeAndDependents.
			exitExecutor();
		}
		catch (System.Exception ex)
		{
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped);
		}
		CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{CQDownloadAllNodes} m_executor.GetTaskStatus() ").append(m_executor.GetTaskStatus()).toString());
		return m_executor.GetTaskStatus();
	}

	/// <summary>
	/// Deletes a local file through CQConnectorUtil; a mapped failure is logged and not passed to
	/// the caller.
	/// </summary>
	public static void DeleteLocalFile(string filename, string cmssesion)
	{
		try
		{
			CQConnectorUtil.deleteLocalFile(filename);
		}
		catch (System.Exception ex)
		{
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped);
		}
	}

	/// <summary>
	/// Returns true when folderHasLockedNodes finds locked content under the node; a mapped failure
	/// returns false, which does not block the cut.
	/// </summary>
	public virtual bool CutIsNotAllowedOnNode(string cmsSession, string nodePath)
	{
		try
		{
			CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			return folderHasLockedNodes(cmsSession, node);
		}
		catch (System.Exception ex)
		{
			Exception mapped = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (mapped == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(mapped, nodePath);
			return false;
		}
	}

	/// <summary>
	/// Reads the executor's message for the last batch as a whole; the overload below narrows it to
	/// one local file path.
	/// </summary>
	public virtual string GetErrorMessage()
	{
		return m_executor.GetTaskMessage();
	}

	public virtual string GetErrorMessage(string nodeLocalPath)
	{
		return m_executor.GetTaskMessage(nodeLocalPath);
	}

	/// <summary>
	/// These checks and the alerts below read the missing-file list that the executor gathered
	/// during the last batch.
	/// </summary>
	public virtual bool IsMissingFileListEmpty()
	{
		return m_executor.IsMissingFileListEmpty();
	}

	public virtual bool IsMissingFileListEmpty(string nodeLocalPath)
	{
		return m_executor.IsMissingFileListEmpty(nodeLocalPath);
	}

	public virtual string GetMissingFileAlert()
	{
		return m_executor.GetMissingFileList();
	}

	public virtual string GetMissingFileAlert(string nodeLocalPath)
	{
		return m_executor.GetMissingFileList(nodeLocalPath);
	}

	/// <summary>
	/// Reads the token list stored for the user, then picks out the entry for the node path.
	/// </summary>
	private static string getTokenInfo(string cmsSession, string nodePath, string userId)
	{
		List list = readTokenInfo(cmsSession, userId);
		return getTokenInfoFromList(cmsSession, nodePath, list);
	}

	public virtual void SetShowDamFilesOnly(bool value, string folders)
	{
		m_ShowDamFilesOnly = value;
		// A null or empty folder string clears the DAM folder filter; otherwise it is split on
		// commas by Java rules, so a,b, gives a and b with the trailing empty piece dropped.
		m_DamFolders = ((folders == null || folders.Length == 0) ? null : java.lang.String.instancehelper_split(folders, ","));
	}

	public virtual void SetSortChildren(bool value)
	{
		m_SortChildren = value;
	}

	/// <summary>
	/// Both values are stored exactly as given, with no check on the count or the characters.
	/// </summary>
	public virtual void SetAllowedChar(int iAllowedChar, string allowedChars)
	{
		m_iAllowedChar = iAllowedChar;
		m_allowedChars = allowedChars;
	}
}
