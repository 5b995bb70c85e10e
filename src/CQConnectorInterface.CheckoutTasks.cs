/*
 * Runs the connector's repository transfer steps as CQTask units. One task uploads a local file
 * into the repository folder tree, two start a cancel-checkout or a checkout from a node path, one
 * checks out a single node with its dependents, and one downloads a node's content to a local
 * file. Each task stores its inputs when built and does its work in RunInternal. It reports
 * success through m_executor.SetTaskStatus(true) and records most problems as missing-file entries
 * instead of throwing. Every task class's static constructor calls CQTask.EnsureInitialized before
 * the class is first used.
 */
using java.lang;
using java.net;
using java.util;
using java.util.concurrent.locks;
using org.apache.http.annotation;
using java.io;
using org.json;
using Class = java.lang.Class;
using ikvm.@internal;
using System;
using System.Collections.Concurrent;
using org.json.simple;
using System.Runtime.CompilerServices;
using IKVM.Attributes;

public partial class CQConnectorInterface
{
	internal partial class FileUploadWrapperTask : CQTask
	{
		/// <summary>
		/// Works out the repository folder for fileNode and creates it if needed. It then refuses
		/// the upload when another user holds the target node, and otherwise uploads the file. Each
		/// failure path reports the file through AddToMissingFileWrapper and returns early, so the
		/// task ends without an upload.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 157, 4, 98, 107, 136, 120, 127, 17, 127, 12,
			159, 1, 103, 135, 116, 127, 2, 110, 110, 134, 238, 69, 127, 1, 127, 1,
			113, 190, 99, 195, 103, 127, 5, 115, 127, 1, 111, 121, 100, 127, 1, 238,
			71, 108, 174, 127, 13, 115, 127, 14, 136, 106, 127, 2, 159, 1, 141, 127,
			11, 127, 2, 152, 138, 147, 127, 9, 198, 108, 127, 3, 141, 104, byte.MaxValue,
			10, 69, 3, 99, 147 })]
		public override void RunInternal()
		{
			// Any exception is logged together with the file path and then swallowed, so a failed
			// upload is visible only in the log.
			try
			{
				CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:RunInternal");
				// Starts from the parent node path held in parentPath and walks upward when the file lives
				// above the main file's folder.
				string curParentNodePath = parentPath;
				// Only the main file matches localBasePath; dependent files are placed relative to it,
				// case-insensitively.
				bool isMainNode = java.lang.String.instancehelper_equalsIgnoreCase(localBasePath, fileNode.getFile());
				CQConnectorUtil.WriteStringToLog($"{{uploadAllNodes}}:curParentNodePath {curParentNodePath} isMainNode {(isMainNode ? "true" : "false")}");
				// Escapes "%" before "+" so the URL decode restores the original path;
				// reversing the order would double-escape the "+" replacement.
				string localFilePath = java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(fileNode.getFile(), "%", "%25"), "\\+", "%2b");
				// Decoding here undoes the escaping, before the node name, its folder and the
				// missing-file entries are taken from the path, so they keep the real name.
				localFilePath = global::java.net.URLDecoder.decode(localFilePath, "UTF-8");
				CQConnectorUtil.WriteStringToLog($"{{uploadAllNodes}}:localFilePath {localFilePath}");
				// The main file goes straight into parentPath; only dependent files need their
				// relative location mapped onto the repository.
				if (!isMainNode)
				{
					// Each occurrence of this marker climbs one folder on the repository side in
					// the loop below.
					string relPath = "../";
					// The relative path from the main file's location to this file uses "\" as
					// separator. A null or empty result means no relation could be computed, so
					// the file is reported as missing.
					string relNodePath = CQConnectorUtil.getRelativePath(localFilePath, localBasePath, "\\");
					CQConnectorUtil.WriteStringToLog($"{{uploadAllNodes}}:relNodePath {relNodePath}");

					if (relNodePath == null || java.lang.String.instancehelper_isEmpty(relNodePath))
					{
						AddToMissingFileWrapper(localFilePath, baseFilePath);
						return;
					}
					// Converts to "/" so the "../" matching below and the join with the repository
					// path both use the repository's separator.
					relNodePath = java.lang.String.instancehelper_replace(relNodePath, '\\', '/');
					
					// Each pass drops one folder from the repository path and strips text up to
					// the first "../". For example, parent "/content/dam/proj/a" with
					// "../lib/x.doc" becomes "/content/dam/proj" and "lib/x.doc". The loop stops
					// when no "/" is left to cut.
					while (relNodePath.Contains(relPath) && curParentNodePath.Contains("/"))
					{
						curParentNodePath = java.lang.String.instancehelper_substring(curParentNodePath, 0, java.lang.String.instancehelper_lastIndexOf(curParentNodePath, '/'));
						relNodePath = java.lang.String.instancehelper_substring(relNodePath, java.lang.String.instancehelper_indexOf(relNodePath, relPath) + java.lang.String.instancehelper_length(relPath));
					}
					// A "../" still left means the file lies above anything the repository path
					// can climb to. Setting null sends it to the missing-file branch below.
					if (relNodePath.Contains(relPath))
					{
						curParentNodePath = null;
					}
					if (curParentNodePath != null)
					{
						// Joining, then cutting at the last "/", keeps the relative subfolders but
						// drops the file name. For example, "/content/dam/proj" plus "lib/x.doc"
						// gives "/content/dam/proj/lib".
						string allNodePath = curParentNodePath + "/" + relNodePath;
						curParentNodePath = java.lang.String.instancehelper_substring(allNodePath, 0, java.lang.String.instancehelper_lastIndexOf(allNodePath, '/'));
						CQConnectorUtil.WriteStringToLog("CHECKING: " + curParentNodePath);
						// uploadedPaths caches folders already ensured, so each folder is created or checked
						// at most once per set.
						if (!uploadedPaths.contains(curParentNodePath))
						{
							// The path returned by EnsureExist replaces the computed one. A null
							// return is not cached and falls into the missing-file check that
							// follows.
							curParentNodePath = CQConnectorInterface.EnsureExist(session, this.parentNode.isDamAsset(), curParentNodePath);
							if (curParentNodePath != null)
							{
								CQConnectorUtil.WriteStringToLog("ADDING: " + curParentNodePath);
								uploadedPaths.add(curParentNodePath);
							}
						}
					}
				}
				// The main file can also reach this branch, when parentPath itself is null or
				// empty.
				if (curParentNodePath == null || java.lang.String.instancehelper_isEmpty(curParentNodePath))
				{
					AddToMissingFileWrapper(localFilePath, baseFilePath);
					return;
				}

				// Reuses the task's own parentNode when the folder did not change. Otherwise it
				// builds a node for the computed folder with the task's userId.
				CQNode parentNode = java.lang.String.instancehelper_equals(curParentNodePath, parentPath) ? this.parentNode : new CQNode(session, null, curParentNodePath, userId);
				// File name is everything after the last "\".
				string fileName = java.lang.String.instancehelper_substring(localFilePath, java.lang.String.instancehelper_lastIndexOf(localFilePath, '\\') + 1);
				// Copies the dependent list into an array for uploadSingleNode and for the debug
				// log.
				string[] dependents = (string[])fileNode.getDependents().toArray(new string[fileNode.getDependents().size()]);
				
				if (CQConnectorUtil.DEBUGLOGGING)
				{
					string dependentsString = java.util.Arrays.toString(dependents);
					CQConnectorUtil.WriteStringToLog("dependents list: " + dependentsString);
					CQConnectorUtil.WriteStringToLog("local file path: " + localFilePath);
				}
				// This path serves both the lock check below and, after a main-file upload,
				// m_uploadMainNodePath.
				string currentNodePathInCQ = parentNode.getPath() + "/" + fileName;
				CQConnectorUtil.WriteStringToLog("currentNodePathInCQ: " + currentNodePathInCQ);
				CQNode currentNode = new CQNode(session, null, currentNodePathInCQ, parentNode.getUserID());
				// An existing node held by another user is never overwritten; its path plus the
				// lock message goes to the missing list. A node that does not exist yet, or is
				// held by the current user, is uploaded.
				if (currentNode.exists() && currentNode.isCheckedOut() && !currentNode.isCheckedOutByCurrentUser())
				{
					AddToMissingFileWrapper(currentNodePathInCQ + CQConnectorUtil.GetNodeIsLockedMessage(), baseFilePath);
					return;
				}
				
				CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} Upload file", localFilePath);
				bool pushSuccess = CQConnectorInterface.uploadSingleNode(session, parentNode, localFilePath, fileName, dependents, userId, isMainNode, baseFilePath);
				CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} Upload file", localFilePath, true);
				// Only a successful upload of the main file records its repository path as m_uploadMainNodePath.
				if (pushSuccess && isMainNode)
				{
					m_uploadMainNodePath = currentNode.getPath();
				}
			}
			catch (System.Exception ex)
			{
				CQConnectorUtil.WriteStackToLog(ex, this.fileNode.getFile());
			}
		}

		/// <summary>
		/// Makes sure CQTask's shared setup has run before this task class is used.
		/// </summary>
		static FileUploadWrapperTask()
		{
			CQTask.EnsureInitialized();
		}
	}

	/// <summary>
	/// Hands the cancel-checkout options to the connector's cancelCheckoutFiles for the node at
	/// nodePath. The task counts as successful only when that call returns true.
	/// </summary>
	internal class CancelCheckoutInit : CQTask
	{
		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string cmsSession;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool revertAllFile;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool ignoreLockTokens;

		private string nodePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool revertUnchangedFile;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string userId;

		/// <summary>
		/// List of strings passed unchanged to cancelCheckoutFiles.
		/// </summary>
		[Modifiers(Modifiers.Private | Modifiers.Final), Signature("Ljava/util/List<Ljava/lang/String;>;")]
		private List tokens;

		/// <summary>
		/// Back reference used by RunInternal to reach the connector's instance methods.
		/// </summary>
		[Modifiers(Modifiers.Final | Modifiers.Synthetic)] //synthetic is 4096
		internal CQConnectorInterface connector;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static void ClassInit()
		{
		}

		/// <summary>
		/// Logs every input in one line, appending the values directly after the label list without
		/// separators, then stores them for RunInternal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Signature("(Ljava/lang/String;Ljava/lang/String;ZZLjava/lang/String;Ljava/util/List<Ljava/lang/String;>;Z)V")]
		[LineNumberTable(new byte[] { 157, 59, 129, 74, 104, 110, 127, 32, 104, 104,
			104, 104, 105, 105, 104 })]
		public CancelCheckoutInit(CQConnectorInterface connector, string cmsSession, string nodePath, bool revertAllFile, bool revertUnchangedFile, string userId, List tokens, bool ignoreLockTokens) : base("Cancel Checkout Initiator")
		{
			this.connector = connector;
			CQConnectorUtil.WriteStringToLog("{CancelCheckoutInit} cmsSession nodePath userId revertAllFile revertUnchangedFile ignoreLockTokens" + cmsSession + nodePath + userId + (revertAllFile ? "true" : "false") + (revertUnchangedFile ? "true" : "false") + (ignoreLockTokens ? "true" : "false"));
			this.cmsSession = cmsSession;
			this.revertAllFile = revertAllFile;
			this.revertUnchangedFile = revertUnchangedFile;
			this.nodePath = nodePath;
			this.userId = userId;
			this.tokens = tokens;
			this.ignoreLockTokens = ignoreLockTokens;
		}

		/// <summary>
		/// There is no try/catch here, so an exception from building the node or from
		/// cancelCheckoutFiles reaches whoever runs the task.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 157, 55, 66, 127, 6, 122, 127, 25, 101, 140 })]
		public override void RunInternal()
		{
			CQConnectorUtil.WriteStringToLog($"{{RunInternal}}CancelCheckoutInit {nodePath}");
			// nodePath is used exactly as given, with no separator conversion.
			CQNode rootNode = new CQNode(cmsSession, null, nodePath, userId);


			if (this.connector.cancelCheckoutFiles(cmsSession, rootNode, nodePath, userId, revertAllFile, revertUnchangedFile, tokens, ignoreLockTokens))
			{
				m_executor.SetTaskStatus(true);
			}
		}

		static CancelCheckoutInit()
		{
			CQTask.EnsureInitialized();
		}
	}

	/// <summary>
	/// Starts a checkout for the node at nodePath. A node that does not exist is reported as
	/// missing. Otherwise checkoutFiles runs, and the task counts as successful when it returns a
	/// non-empty node path.
	/// </summary>
	internal class CheckoutInitTask : CQTask
	{
		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string userId;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string cmsSession;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool curDirIsViewOnly;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool ignoreLockTokens;

		private string nodePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool checkoutWithDependents;

		[Modifiers(Modifiers.Final | Modifiers.Synthetic)] //synthetic is 4096
		internal CQConnectorInterface connector;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static void ClassInit()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 157, 88, 129, 74, 104, 110, 127, 32, 105, 104,
			104, 104, 104, 104 })]
		public CheckoutInitTask(CQConnectorInterface connector, string cmsSession, string nodePath, string userId, bool curDirIsViewOnly, bool checkoutWithDependents, bool ignoreLockTokens) : base("Checkout Initiator")
		{
			this.connector = connector;
			CQConnectorUtil.WriteStringToLog("{CheckoutInitTask} cmsSession nodePath userId curDirIsViewOnly checkoutWithDependents ignoreLockTokens" + cmsSession + nodePath + userId + (curDirIsViewOnly ? "true" : "false") + (checkoutWithDependents ? "true" : "false") + (ignoreLockTokens ? "true" : "false"));

			this.userId = userId;
			this.cmsSession = cmsSession;
			this.curDirIsViewOnly = curDirIsViewOnly;
			this.checkoutWithDependents = checkoutWithDependents;
			this.nodePath = nodePath;
			this.ignoreLockTokens = ignoreLockTokens;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 157, 84, 66, 127, 6, 118, 122, 127, 6, 105,
			127, 6, 108, 166, 113, 159, 20, 127, 1, 108, 127, 1, 140, 223, 11, 3,
			98, 140 })]
		public override void RunInternal()
		{
			try
			{
				CQConnectorUtil.WriteStringToLog("{RunInternal}CheckoutInitTask " + nodePath);
				// Backslashes become "/" so Windows-style input matches repository paths. The
				// field itself is overwritten, so later log lines show the converted form.
				nodePath = java.lang.String.instancehelper_replace(nodePath, '\\', '/');
				CQNode rootNode = new CQNode(cmsSession, null, nodePath, userId);
				CQConnectorUtil.WriteStringToLog("{RunInternal} cqRootNode " + rootNode.getPath());
				if (!rootNode.exists())
				{
					CQConnectorUtil.WriteStringToLog("{RunInternal} AddToMissingFile " + nodePath);
					CQConnectorInterface.AddToMissingFile(nodePath);
				}
				else
				{
					CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath);
					// The returned string decides success. A null or empty result leaves the task
					// status unset without any missing-file entry.
					string returnnode = connector.checkoutFiles(cmsSession, rootNode, nodePath, this.curDirIsViewOnly, userId, this.checkoutWithDependents, this.ignoreLockTokens, true);
					CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{RunInternal} checkoutFiles returnnode").append(returnnode).toString());
					if (!(returnnode == null || java.lang.String.instancehelper_isEmpty(returnnode)))
					{
						CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{RunInternal} returnnode1=null and return node is emoty =false SetTaskStatus=true").append(returnnode).toString());
						m_executor.SetTaskStatus(true);
					}
					CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath, true);
				}
			}
			catch (System.Exception ex)
			{
				// Exceptions are logged as stack-trace text and the task status stays unset.
				CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(ex));
			}
		}

		static CheckoutInitTask()
		{
			CQTask.EnsureInitialized();
		}
	}

	/// <summary>
	/// Checks out one already-resolved node. When checkoutWithDependents is set, it then passes
	/// each of the node's dependents to checkoutFiles.
	/// </summary>
	[InnerClass(null, Modifiers.Private)]
	internal class CQCheckoutTask : CQTask
	{
		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string cmsSession;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private CQNode node;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool isNodeDamAsset;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool ignoreLockTokens;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string filePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool curDirIsViewOnly;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool checkoutWithDependents;

		[Modifiers(Modifiers.Final | Modifiers.Synthetic)] //synthetic is 4096
		internal CQConnectorInterface connector;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static void ClassInit()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 154, 56, 65, 77, 104, 111, 104, 104, 104, 105,
			104, 104, 104 })]
		internal CQCheckoutTask(CQConnectorInterface connector, string cmsSession, CQNode node, bool isNodeDamAsset, string filePath, bool curDirIsViewOnly, bool downloadContent, bool checkoutWithDependents, bool ignoreLockTokens) : base("Checkout")
		{
			this.connector = connector;

			this.cmsSession = cmsSession;
			this.node = node;
			this.isNodeDamAsset = isNodeDamAsset;
			this.filePath = filePath;
			this.curDirIsViewOnly = curDirIsViewOnly;
			this.checkoutWithDependents = checkoutWithDependents;
			this.ignoreLockTokens = ignoreLockTokens;
		}

		/// <summary>
		/// A node already held by the current user skips the checkout step and goes straight to its
		/// dependents. A node held by someone else is reported and stops the task. A failed
		/// checkoutSingleNode stops silently, with no dependents processed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 154, 53, 98, 109, 113, 110, 127, 1, 134, 127,
			25, 134, 105, 102, 109, 109, 103, 118, 104, 142, 108, 127, 4, 147, 109,
			119, 142, 106, 170, 115, 159, 13, byte.MaxValue, 1, 70, 227, 61, 99, 109, 141 })]
		public override void RunInternal()
		{
			try
			{
				string curNodePath = node.getPath();
				if (!node.isCheckedOutByCurrentUser())
				{
					if (node.isCheckedOut())
					{
						CQConnectorInterface.AddToMissingFile("File is already checked out by other user: " + curNodePath);
						return;
					}
					if (!connector.checkoutSingleNode(cmsSession, node, curNodePath, isNodeDamAsset, node.getUserID(), filePath, ignoreLockTokens))
					{
						return;
					}
				}
				if (!checkoutWithDependents)
				{
					return;
				}
				// Records on this node object that the current user now holds it, before the
				// dependents are walked.
				node.setCheckedOutByCurrentUser(true);
				List dependents = node.getFmDependents();
				if (dependents != null)
				{
					// Parent keeps its trailing "/": "/a/b/x.doc" gives "/a/b/", and a dependent
					// "y.doc" becomes "/a/b/y.doc". Dependents from the dependency API are already
					// absolute and are taken as they are.
					string parent = java.lang.String.instancehelper_substring(curNodePath, 0, java.lang.String.instancehelper_lastIndexOf(curNodePath, "/") + 1);
					global::java.util.Iterator dependentsIterator = dependents.iterator();
					string userId = node.getUserID();
					while (dependentsIterator.hasNext())
					{
						// isusedApiForDependats chooses between the absolute paths the dependency
						// API gives and names relative to this node's folder.
						string dependentNodePath = (node.isusedApiForDependats() ? "" : parent) + (string)dependentsIterator.next();
						CQNode dependentNode = new CQNode(cmsSession, null, dependentNodePath, userId);
						CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", dependentNodePath);
						// An existing dependent uses its own resolved path; a missing one keeps
						// the built path so the missing-file entry shows what was looked for.
						string dependentPath = !dependentNode.exists() ? dependentNodePath : dependentNode.getPath();
						CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", dependentNodePath, true);
						if (!dependentNode.exists())
						{
							CQConnectorInterface.AddToMissingFile(dependentPath);
						}
						else
						{
							CQNode dependentCQNode = new CQNode(cmsSession, null, dependentPath, userId);
							// Passes the same view-only, dependents and lock-token flags on to
							// checkoutFiles; the returned string is ignored here.
							connector.checkoutFiles(cmsSession, dependentCQNode, dependentPath, curDirIsViewOnly, userId, checkoutWithDependents, ignoreLockTokens, true);
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// Besides logging, the exception message is stored through SetErrorMessage.
				CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(e));
				CQConnectorInterface.SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(e));
			}
		}

		static CQCheckoutTask()
		{
			CQTask.EnsureInitialized();
		}
	}

	/// <summary>
	/// Fetches the content of nodePath into the local filePath. On success it sets the task status
	/// and can mark the file read-only; on failure it adds a "Download failed" entry.
	/// </summary>
	[InnerClass(null, Modifiers.Private | Modifiers.Static)]
	internal class CQDownloadTask : CQTask
	{
		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string nodePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string filePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string cmsSession;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool readOnly;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static void ClassInit()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 154, 41, 161, 68, 110, 104, 104, 104, 104 })]
		internal CQDownloadTask(string cmsSession, string nodePath, string filePath, bool readOnly) : base("Download")
		{
			this.nodePath = nodePath;
			this.filePath = filePath;
			this.cmsSession = cmsSession;
			this.readOnly = readOnly;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 154, 38, 66, 123, 146, 106, 136, 99, 159, 6 })]
		public override void RunInternal()
		{
			if (MyHttpClient.GetNodeContent(cmsSession, nodePath, filePath))
			{
				// This File object is used only to set the read-only flag.
				java.io.File downloadFile = new java.io.File(filePath);
				m_executor.SetTaskStatus(true);
				if (readOnly)
				{
					// The status is already true at this point, and the result of setReadOnly is
					// not checked, so a file that cannot be marked read-only still counts as
					// downloaded.
					downloadFile.setReadOnly();
					return;
				}
				return;
			}
			else
			{
				CQConnectorInterface.AddToMissingFile($"Download failed: {nodePath}");
				return;
			}
		}

		static CQDownloadTask()
		{
			CQTask.EnsureInitialized();
		}
	}
}
