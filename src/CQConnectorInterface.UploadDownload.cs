/*
 * Moves content between local files and a CQ repository through MyHttpClient. It checks whether a
 * node counts as a DAM folder, validates node names against the configured character mode, and
 * creates folders. It hands each existing local file to the executor as an upload task and
 * downloads a node together with the dependents it lists, breadth-first. State shared across calls
 * includes the static executor, the seen-node set used by downloads, and the missing-file list.
 * Also shared are the new-node path set and the property map, which ClearOperationState empties
 * between operations. exitExecutor waits for CQTask's concurrent-task counter to drop to zero
 * before shutting the executor down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IKVM.Attributes;

public partial class CQConnectorInterface : java.lang.Object
{

	/// <summary>
	/// The result stays true only if the node type is one of the three folder types or isFile is
	/// set, and, when m_DamFolders is non-empty, the path matches a configured folder. For example,
	/// with "/content/dam" configured, both "/content/dam/a" and "/content" match. An exception is
	/// logged and the result computed so far is returned.
	/// </summary>
	private bool isDamFolder(String nodePath, String nodeType, bool isFile)
	{
		bool result = true;
		try
		{

			if (nodeType == null || (nodeType.Equals(CQConnectorInterface.SLING_FOLDER) == false && nodeType.Equals(CQConnectorInterface.SLING_ORDERED_FOLDER) == false && nodeType.Equals(CQConnectorInterface.NT_FOLDER) == false && isFile == false))
			{
				result = false;
			}

			// A null or empty m_DamFolders list means no path restriction.
			if (result == true && m_DamFolders != null && m_DamFolders.Length > 0)
			{
				bool isDam = false;
				for (int i = 0; i < m_DamFolders.Length; ++i)
				{
					String dirName = m_DamFolders[i].Trim();
					// Containment is checked in both directions, so ancestors and descendants of a
					// configured folder both match, and so does any path that merely contains it
					// as a substring.
					if ((dirName.Length > nodePath.Length && dirName.Contains(nodePath)) || (nodePath.Length >= dirName.Length && nodePath.Contains(dirName)))
					{
						isDam = true;
						break;
					}
				}
				if (isDam == false)
					result = false;
			}

		}
		catch (Exception Ex)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(Ex));
		};
		
		return result;
	}

	/// <summary>
	/// Builds "directory\&lt;GMT date without spaces or colons&gt;_&lt;milliseconds&gt;.xml" and
	/// repeats until no file with that name exists. Each retry reads the clock again, so a later
	/// millisecond gives a new name.
	/// </summary>
	private String generateUniqueXmlFileName(String directory)
	{
		bool isUnique = false;
		String result = "";
		while (!isUnique)
		{
			long timestamp = java.lang.System.currentTimeMillis();
			String date = new java.util.Date().toGMTString();
			date = date.Replace(" ", "");
			date = date.Replace(":", "");
			result = directory + "\\" + date + "_" + timestamp + ".xml";
			CQConnectorUtil.WriteStringToLog(result);
			if (new java.io.File(result).exists() == false)
			{
				isUnique = true;
			}
		}
		return result;
	}
	
	/// <summary>
	/// With updateFileName set, the text after the last dot is ignored, so "a-b.txt" is checked as
	/// "a-b". A mode of 1 or lower, or any odd mode, accepts every name. Mode bit 2 allows ASCII
	/// letters, digits and the characters in m_allowedChars. Any other mode, such as 4, also
	/// returns true.
	/// </summary>
	private static bool checkIfNodeNameIsValid(String name, bool updateFileName)
	{
		String nameToCheck = name;
		if (updateFileName == true)
		{
			if (name.Contains("."))
			{
				nameToCheck = name.Substring(0, name.LastIndexOf("."));
			}
		}

		if (m_iAllowedChar <= 1)
		{
			return true;
		}
		if ((m_iAllowedChar & 1) == 1)
		{
			return true;
		}
		if ((m_iAllowedChar & 2) == 2)
		{
			for (int i = 0; i < nameToCheck.Length; i++)
			{
				// The check compares character codes, so non-ASCII letters fail unless they appear
				// in m_allowedChars. If m_allowedChars is empty, such a character rejects the
				// name.
				int c = nameToCheck[i];
				if (((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) || (c >= '0' && c <= '9'))
				{
					continue;
				}
				if ((m_allowedChars != null && (m_allowedChars.Length != 0)))
				{
					bool isAllowed = false;
					for (int j = 0; j < m_allowedChars.Length; j++)
					{
						if (c == m_allowedChars[j])
						{
							isAllowed = true;
							break;
						}
					}
					if (!isAllowed)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}
		return true;
	}

	private static void nodeInternalError()
	{
		m_executor.InternalError();
	}


	/// <summary>
	/// Returns the folder's repository path, or null on failure. When alreadyExistAsError is false,
	/// an existing child is returned without a create call. A failed create sets the error message,
	/// adding "Access denied" when the add_node permission check fails. An empty name returns null
	/// without setting any error message.
	/// </summary>
	private static string addFolderName(String cmsSession, CQNode node, String folderName, bool alreadyExistAsError)
	{
		String cmsObjectPath = node.getPath() + "/" + folderName;
		CQConnectorUtil.WriteStringToLog("{addFolderName}: cmsObjectPath" + cmsObjectPath);

		try
		{
			if (folderName == null || folderName.Trim().Length == 0)
			{
				CQConnectorUtil.WriteStringToLog("{addFolderName}: folder name empty");
				return null;
			}

			if (alreadyExistAsError == false)
			{
				CQNode childNode = new CQNode(cmsSession, null, cmsObjectPath, MyHttpClient.GetUserID(cmsSession));
				CQConnectorUtil.WriteStringToLog("  {addFolderName} Folder already exists", folderName);
				if (childNode.exists())
				{
					return childNode.getPath();
				}
			}

			CQConnectorUtil.WriteStringToLog("  {addFolderName} Trying to create folder", folderName);
			if (MyHttpClient.CreateFolder(cmsSession, node.getPath(), folderName, node.isDamAsset()) == false)
			{
				if (checkPermission(cmsSession, node.getPath(), "add_node") == false)
				{
					SetErrorMessage("Creation failed : " + folderName + " (Access denied in " + node.getPath() + ")");
				}
				else
				{
					SetErrorMessage("Creation failed: " + folderName);
				}
				return null;
			}

			CQConnectorUtil.WriteStringToLog("  {addFolder} Folder created", folderName);
			CQConnectorUtil.WriteStringToLog("{addFolderName}:return value " + cmsObjectPath);
			return cmsObjectPath;
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, cmsObjectPath);
			SetErrorMessage(e.Message);
		}

		return null;
	}

	/// <summary>
	/// Resets per-operation state: the internal error code, task status, new-node paths, property
	/// map, upload root path, node tokens and log stack. Reentrant data is cleared only when the
	/// flag is set.
	/// </summary>
	private void ClearOperationState(bool clearRenterantData)
	{
		CQConnectorUtil.WriteStringToLog("CLEARED DATA");
		setInternalError(0);
		clearTaskStatus();

		m_newNodePathSet.clear();

		m_propertyMap.clear();

		if (clearRenterantData)
		{
			ClearRenterantData();
		};

		m_uploadMainNodePath = null;
		CQNodeToken.ClearNodeTokenList();
		CQConnectorUtil.ClearLogStack();
	}

	public virtual void initExecutor()
	{
		m_executor.initCQExecutor();
	}


	/// <summary>
	/// Submits one FileUploadWrapperTask per existing file and returns without waiting for them.
	/// Every task of this call shares the parent path, the first file's path and one set seeded
	/// with the parent path.
	/// </summary>
	private void uploadAllNodes(String session, CQNode parentNode, java.util.ArrayList files, String baseFilePath)
	{
		// Its assumed that all the Files are within the same folder structure whose leaf is 'baseFilePath'
		CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:parentNode " + parentNode);
		CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:list of files " + CQConnectorUtil.ArrayListToStringNode(files));
		CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:baseFilePath " + baseFilePath);
		if (files.size() == 0)
		{
			return;
		}
		// The empty-list return above guarantees that get(0) has an element.
		String first = ((CQFileNode) files.get(0)).getFile();
		String parentCMSPath = parentNode.getPath();
		String userId = parentNode.getUserID();
		ConcurrentHashSet resetUploadRootRefCount = new ConcurrentHashSet();
		resetUploadRootRefCount.add(parentCMSPath);

		java.util.Iterator iter = files.iterator();
		while (iter.hasNext())
		{
			CQFileNode file = (CQFileNode) iter.next();
			String filePath = file.getFile();
			if ((new java.io.File(filePath)).exists() == false )
			{
				CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} File doesn't exists: ", filePath);

				// Missing files are recorded relative to baseFilePath when one is given.
				if (baseFilePath != null && (baseFilePath.Length != 0))
				{
					AddToMissingFile(filePath, baseFilePath);
				}
				else
				{
					AddToMissingFile(filePath);
				}

			}
			else
			{
				ExecuteTask(new CQConnectorInterface.FileUploadWrapperTask(this, file, session, parentCMSPath, first, resetUploadRootRefCount, userId, parentNode, baseFilePath));
			}
		}
	}

	/// <summary>
	/// Polls every 10 ms until the concurrent-task counter is at or below zero. Only then does it
	/// shut down the executor, so tasks still counted can finish first. It then waits in 5-second
	/// slices until termination. Interruptions are swallowed, so both loops simply continue.
	/// </summary>
	public virtual void exitExecutor()
	{
		while (true)
		{
			if (CQTask.getConcurrentTasks().get() <= 0)
			{
				break;
			}
			try
			{
				java.lang.Thread.sleep(10);
			}
			catch (java.lang.InterruptedException e)
			{
			}
		}
		m_executor.shutdown();
		while (true)
		{
			if (m_executor.isTerminated())
			{
				break;
			}
			try
			{
				m_executor.awaitTermination(5, java.util.concurrent.TimeUnit.SECONDS);
			}
			catch (java.lang.InterruptedException e)
			{
			}
		}
	}


	/// <summary>
	/// Logs the map only under debug logging, then returns MyHttpClient's result unchanged.
	/// </summary>
	private bool updateProperties(String cmsSession, String nodePath, java.util.concurrent.ConcurrentHashMap propsMap)
	{
		CQConnectorUtil.WriteStringToLog("{updateProperties} propsMap ");
		printStringPropertyMap(propsMap);
		CQConnectorUtil.WriteStringToLog("{updateProperties} nodePath " + nodePath);
		return MyHttpClient.UpdateProperties(cmsSession, nodePath, propsMap);
	}

	/// <summary>
	/// Expects String keys mapped to ArrayLists of Strings. A cast failure is caught, logged and
	/// stored as the error message.
	/// </summary>
	public static void printStringPropertyMap(java.util.concurrent.ConcurrentHashMap currentMap)
	{
		if(CQConnectorUtil.DEBUGLOGGING)
		{
		try
		{
			if (currentMap != null)
			{
				java.util.Iterator iter = currentMap.entrySet().iterator();
				while (iter.hasNext())
				{
					java.util.Map.Entry entry = (java.util.Map.Entry) iter.next();
					String key = (String) entry.getKey();
					java.util.ArrayList values = (java.util.ArrayList) entry.getValue();

					CQConnectorUtil.WriteStringToLog("printStringPropertyMap: key" + key + " ");
					if (values != null && values.size() > 0)
					{
						java.util.Iterator iterValues = values.iterator();
						while (iterValues.hasNext())
						{
							string value = (String) iterValues.next();
							CQConnectorUtil.WriteStringToLog("printStringPropertyMap : key" + key + " values" + value);
						}
					}

				}
			}
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e);
			SetErrorMessage(e.Message);
		}
		}
	}

	/// <summary>
	/// Expects a list of Map.Entry items whose values are ArrayLists of CQFileNode.
	/// </summary>
	public static void printStringOfFolderDependency(java.util.List currentMap)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			try
			{
				if (currentMap != null && currentMap.size() > 0)
				{
					for (int i = 0; i < currentMap.size(); i++)
					{
						java.util.Map.Entry entry = (java.util.Map.Entry) currentMap.get(i);
						String key = (String) entry.getKey();
						java.util.ArrayList values = (java.util.ArrayList) entry.getValue();

						CQConnectorUtil.WriteStringToLog("printStringOfFolderDependency: key" + key + " ");
						if (values != null && values.size() > 0)
						{
							java.util.Iterator iterValues = values.iterator();
							while (iterValues.hasNext())
							{
								CQFileNode value = (CQFileNode) iterValues.next();
								CQConnectorUtil.WriteStringToLog("printStringOfFolderDependency : key" + key + " values" + value.getFile());
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				CQConnectorUtil.WriteStackToLog(e);
				SetErrorMessage(e.Message);
			}
		}
	}
	/// <summary>
	/// Walks the root and its dependents breadth-first, downloading each through
	/// downloadNodeAndDependentsImpl. Only the root's result path is returned. The method returns
	/// null when the root is null, already seen, missing, or an exception occurs. Marking nodes
	/// seen before enqueueing stops cycles and repeat downloads.
	/// </summary>
	private String downloadNodeAndDependents(String cmsSession, CQNode node, String objectNodePath, bool curDirIsViewOnly)
	{
		String returnPath = "";
		try
		{

			CQNode childNode = null;

			string userId = MyHttpClient.GetUserID(cmsSession);

			bool rootAlreadySet = false;

			int currentPos = 0;

			java.util.LinkedList queue = new java.util.LinkedList();
			if (node != null && isNodeSeen(node.getPath()) == false && node.exists())
			{
				queue.add(node);
				currentPos = 0;
				markNodeSeen(node.getPath());
				CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}Adding root to queue " + node.getPath());
			}
			else
			{
				return null;
			}

			while (queue.isEmpty() == false)
			{
				CQNode tempCQNode = (CQNode) queue.remove();
				String resultPath = downloadNodeAndDependentsImpl(cmsSession, tempCQNode, tempCQNode.getPath(), curDirIsViewOnly);

				if (!rootAlreadySet)
				{
					rootAlreadySet = true;
					returnPath = resultPath;
				}
				
				
				java.util.List dependents = tempCQNode.getFmDependents();
					// This logging loop has its own empty catch, so a null dependents list does no
					// harm here. The null check below then skips it.
					try
					{
						CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}All DEPS-- ");
						for (int i = 0; i < dependents.size(); i++)
						{
							CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}list of dependants " + (String)dependents.get(i));
						}
					}
					catch (Exception)
					{
					}

					if (dependents != null && dependents.size() > 0)
					{
						CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}processing current node dependants " + tempCQNode.getPath());
						java.util.Iterator iter = dependents.iterator();
						while (iter.hasNext())
						{
							// Relative dependents resolve against the current node's directory.
							// For example, "/content/a/x.indd" with "links/y.png" becomes
							// "/content/a/links/y.png".
							String preparePath = tempCQNode.getPath().Substring(0, tempCQNode.getPath().LastIndexOf("/") + 1);
							String absoluteChildPath = "";
							String relativeChildPath = (String) iter.next();

							// The flag is read from the root node and applies to every dequeued
							// node.
							if (node != null && node.isusedApiForDependats())
							{
								//use the name from the API result as the name could be api dependent and look different from the file Name.
								absoluteChildPath = relativeChildPath;
							}
							else
							{
								absoluteChildPath = preparePath + relativeChildPath;
							}
							
							CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}current dep path " + absoluteChildPath);
							childNode = null;
							try
							{
								childNode = new CQNode(cmsSession, null, absoluteChildPath, userId);
							}
							catch (Exception ex)
							{
								CQConnectorUtil.WriteStackToLog(ex, absoluteChildPath);
							}
							if (childNode != null && isNodeSeen(childNode.getPath()) == false)
							{
								// A missing child is recorded but not marked seen, so another
								// parent listing the same path records it again.
								if (childNode.exists() == false)
								{
									CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}missing child node" + absoluteChildPath);
									AddToMissingFile(absoluteChildPath);
								}
								else
								{
									markNodeSeen(childNode.getPath());
									// currentPos counts dequeued nodes. With level-one resolution
									// on, children are enqueued only while the root (position 0)
									// is processed. If A depends on B and B depends on C, only A
									// and B are downloaded. With it off, every transitive
									// dependent is queued.
									if (currentPos < 1 && getResolveLevelOneDep() == true)
									{
										queue.add(childNode);
									}
									else
									{
										if (getResolveLevelOneDep() == false)
										{
											queue.add(childNode);
										}
									}
								}
							}
							else
							{
								// A failed CQNode construction is recorded as missing; a node that
								// has already been seen is skipped.
								if (childNode == null)
								{
									CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}missing child node" + absoluteChildPath);
									AddToMissingFile(absoluteChildPath);
								}
							}
						}
					}
				currentPos++;
			}
			return returnPath;
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, node.getPath());
			SetErrorMessage(e.Message);
		}
		return null;
	}

}
