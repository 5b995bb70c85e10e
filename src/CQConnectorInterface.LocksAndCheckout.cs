/*
 * Lists checked-out files, locks and unlocks nodes, cancels check-outs and handles related
 * bookkeeping for repository nodes reached through a session string. getCheckoutFiles walks a node
 * tree depth-first and adds one XML element for each checked-out file node to a root element the
 * caller supplies. executeCancelCheckout reads a lock token and a creation time for a path from
 * "path::token::time" strings, unlocks the node through MyHttpClient, records the token in the
 * shared CQNodeToken list, then deletes the local copy and downloads it again. Static helpers
 * queue mixin types and dependents into the shared m_propertyMap, or pass errors and missing-file
 * notices to the shared m_executor.
 */
using System;
using System.Collections.Generic;
using java.util;
using java.lang;
using org.apache.http;
using java.util.concurrent;
using javax.jcr;
using java.lang.reflect;
using java.io;
using System.Runtime.CompilerServices;

public partial class CQConnectorInterface : java.lang.Object
    {
        /// <summary>
        /// Joins the names of all pairs whose value equals versionNode, separated by commas. For
        /// example, pairs (v1,"1.0"), (beta,"1.0") and (v2,"1.1") with versionNode "1.0" give
        /// "v1,beta". When no pair matches, the result is an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string getVersionLabels(List versionLabels, string versionNode)
        {
            java.lang.StringBuilder sb = new java.lang.StringBuilder();
            for (Iterator iter = versionLabels.iterator(); iter.hasNext();)
            {
                NameValuePair pair = (NameValuePair)iter.next();
                if (pair.getValue().Equals(versionNode))
                {
                    sb.append(pair.getName() + ",");
                }
            }
            if (sb.length() > 0)
            {
                // Every name was appended with a trailing comma, so removing the last comma leaves
                // a clean list. The length check above matters because lastIndexOf would return -1
                // on an empty buffer.
                return sb.deleteCharAt(sb.lastIndexOf(",")).toString();
            }
            return sb.toString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearCyclicDependancyMapDep()
        {
            m_nodePathMapCheckCylicDependancyDep.clear();
        }

        /// <summary>
        /// Recurses through the node and all its descendants. A node that fails a check adds no
        /// element but its children are still visited. The one exception is jcr:content, whose
        /// whole subtree is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getCheckoutFiles(string cmsSession, CQNode node, org.w3c.dom.Document document, org.w3c.dom.Element root)
        {
            try
            {
                org.w3c.dom.Element mynode = null;
                if (node == null)
                    return;
                string path = node.getPath();
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Name", path);
                // The name is the text after the last '/'. A path with no slash gives the whole
                // path, because LastIndexOf returns -1.
                string name = path.Substring(path.LastIndexOf('/') + 1);
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Name", path, true);
                // Returning here, before the children are read, stops the walk from descending
                // into content nodes.
                if (name.Equals(JCR_CONTENT))
                {
                    return;
                }
                if (node.isCheckedOut())
                {
                    if (IsValidFileNodeType(node.getNodeType()))
                    {
                        mynode = document.createElement("node");
                        mynode.setAttribute("name", name);
                        mynode.setAttribute("serverpath", path);
                        if (node.isVersionable())
                        {
                            CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Base Version", path);
                            // Versionable nodes are always labelled "latest" here. No version
                            // history is looked up.
                            mynode.setAttribute("version", "latest");
                            CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Base Version", path, true);
                        }
                        else
                        {
                            mynode.setAttribute("version", "");
                        }
                        CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Node Property jcr:created", path);
                        mynode.setAttribute("createdon", node.getCreated());
                        CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Node Property jcr:created", path, true);
                        if (node.isCheckedOut())
                        {
                            mynode.setAttribute("ischeckedout", "True");
                        }
                        else
                        {
                            mynode.setAttribute("ischeckedout", "False");
                        }
                        // The file type is the text after the last dot. "report.dita" gives
                        // "dita", while a name with no dot, such as "README", gives the whole
                        // name.
                        int pos = name.LastIndexOf('.');
                        string fileType = name.Substring(pos + 1);
                        mynode.setAttribute("filetype", fileType);
                        if (node.isCheckedOutByCurrentUser())
                        {
                            mynode.setAttribute("isCheckedOutByCurrentUser", "True");
                        }
                        else
                        {
                            mynode.setAttribute("isCheckedOutByCurrentUser", "False");
                        }

                        mynode.setAttribute("isLatestVersion", "True");
                        root.appendChild(mynode);
                    }
                }
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Child Nodes", path);
                List children = node.getChildren();
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Child Nodes", path, true);
                for (Iterator iter = children.iterator(); iter.hasNext();)
                {
                    string childName = (string)iter.next();
                    // Each child node is rebuilt from the parent path plus the child name, reusing
                    // the parent's user id, so the recursion carries the same session and user all
                    // the way down.
                    CQNode childNode = new CQNode(cmsSession, null, (node.getPath() + "/" + childName), node.getUserID());
                    getCheckoutFiles(cmsSession, childNode, document, root);
                }
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, node.getPath());
            }
        }

        private static bool checkPermission(string session, string nodePath, string action)
        {
            return true;
        }

        /// <summary>
        /// Adds a file to the executor's missing list as its canonical local path. java.io.File
        /// rejects a string that is not an absolute file URI. In that case the raw string is
        /// recorded instead, so every entry still ends with a newline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToMissingFile(string file, string nodeLocalPath)
        {
            CQConnectorUtil.WriteStringToLog("  {AddToMissingFile}", nodeLocalPath);
            try
            {
                File f = new File(new java.net.URI(file));
                m_executor.AddToMissingFileList(f.getCanonicalPath() + "\n", nodeLocalPath);
            }
            catch (System.Exception)
            {
                CQConnectorUtil.WriteStringToLog(" EXCEPTION {AddToMissingFile}", nodeLocalPath);
                m_executor.AddToMissingFileList(file + "\n", nodeLocalPath);
            }
        }

        /// <summary>
        /// Makes no server call. It stores the versionable and lockable mixins under the key
        /// "&lt;nodePath&gt;/jcr:mixinTypes" in m_propertyMap, replacing any list already queued
        /// for that path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void enableLocking2(string session, string nodePath)
        {
            ArrayList mixTypes = new ArrayList();
            mixTypes.add(MIX_VERSIONABLE);
            mixTypes.add(MIX_LOCKABLE);
            
            CQConnectorUtil.WriteStringToLog("enableLocking2 :: " + nodePath + " " + CQConnectorUtil.ArrayListToString(mixTypes));
            m_propertyMap.put(nodePath + "/jcr:mixinTypes", mixTypes);
        }

        /// <summary>
        /// Adds each dependency to a list in m_propertyMap under
        /// "&lt;newNodesPath&gt;/&lt;JCR_CONTENT&gt;/&lt;FM_DEPENDENTS&gt;". The existence check
        /// uses node, but the key uses newNodesPath.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void setFMDependentProperty(string session, CQNode node, string newNodesPath, string[] dependency, bool isNodeDamAsset)
        {
            try
            {
                CQConnectorUtil.WriteStringToLog(("setFMDependentProperty  node" + (node == null ? null : node.getPath()) + " newNodesPath " + newNodesPath + " dependency" + dependency));
                if ((node == null) || (!node.exists()))
                    return;
                string propKey = newNodesPath + "/" + JCR_CONTENT + "/" + FM_DEPENDENTS;
                CQConnectorUtil.WriteStringToLog("{setFMDependentProperty}  key " + propKey);
                // A null or empty array returns without creating the key. Repeated calls add to
                // the same list and keep duplicates.
                if (dependency != null && dependency.Length > 0)
                {
                    for (int i = 0; i < dependency.Length; i++)
                    {
                        ArrayList values = null;
                        // The list is created on first use and then fetched again, so later
                        // iterations and later calls append to the same instance.
                        if (!m_propertyMap.containsKey(propKey))
                        {
                            m_propertyMap.put(propKey, new ArrayList());
                        }
                        values = (ArrayList)m_propertyMap.get(propKey);
                        values.add(dependency[i]);
                        CQConnectorUtil.WriteStringToLog("{setFMDependentProperty}  list " + CQConnectorUtil.ArrayListToString(values));
                    }
                }
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
            }

        }

        /// <summary>
        /// Prints the exception through the Java Throwable helper into an in-memory writer and
        /// returns the Java-style stack trace as text, for log calls that take a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string getStackTrace(System.Exception t)
        {
            StringWriter sw = new StringWriter();
            java.lang.Throwable.instancehelper_printStackTrace(t, new PrintWriter(sw));
            return sw.toString();
        }

        private static void dumpNodeMap()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void nodeInternalError(string nodeLocalPath)
        {
            m_executor.InternalError(nodeLocalPath);
        }

        /// <summary>
        /// Attaches the message to the task for nodeLocalPath in the shared executor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetErrorMessage(string errMsg, string nodeLocalPath)
        {
            m_executor.AddTaskMessage(errMsg, nodeLocalPath);
        }

        /// <summary>
        /// Each entry must contain "::", otherwise Substring(0, -1) throws. The first entry whose
        /// path equals nodePath wins. "/a/b.xml::tok1::1234" and "/a/b.xml::tok1" both give "tok1".
        /// No match, or a null list, gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string getTokenInfoFromList(string cmsSession, string nodePath, List tockenInfos)
        {
            if (tockenInfos == null)
                return null;
            for (int i = 0; i < tockenInfos.size(); i++)
            {
                string tockenItem = (string)tockenInfos.get(i);
                int pathEnd = tockenItem.IndexOf("::", StringComparison.Ordinal);
                string thisPath = tockenItem.Substring(0, pathEnd);
                if (thisPath.Equals(nodePath))
                {
                    tockenItem = tockenItem.Substring(pathEnd + 2);
                    // LastIndexOf treats only the final "::" segment as the time. Everything
                    // between the path and that segment is the token.
                    int idEnd = tockenItem.LastIndexOf("::", StringComparison.Ordinal);
                    if (idEnd == -1)
                    {
                        return tockenItem;
                    }
                    else
                    {
                        return tockenItem.Substring(0, idEnd);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the time field that follows the token in the same "path::token::time" entries.
        /// "/a/b.xml::tok1::1234" gives 1234. An entry with no time field, no matching entry or a
        /// null list gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private long getCreationTimeInfo(string cmsSession, string nodePath, List tockenInfos)
        {
            if (tockenInfos == null)
                return 0;
            for (int i = 0; i < tockenInfos.size(); i++)
            {
                string tockenItem = (string)tockenInfos.get(i);
                int pathEnd = tockenItem.IndexOf("::", StringComparison.Ordinal);
                string thisPath = tockenItem.Substring(0, pathEnd);
                if (thisPath.Equals(nodePath))
                {
                    tockenItem = tockenItem.Substring(pathEnd + 2);
                    int idEnd = tockenItem.LastIndexOf("::", StringComparison.Ordinal);
                    if (idEnd != -1)
                    {
                        // The time must be decimal digits, otherwise parseLong throws and the
                        // caller's catch handles it.
                        return java.lang.Long.parseLong(tockenItem.Substring(idEnd + 2), 10);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// When tokens are required, a null or empty token returns false without any server call.
        /// When tokens are ignored, the token is still passed on, and may be null. The return value
        /// is the server call's result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool unlockNode(string cmsSession, string nodePath, string lockToken, bool ignoreLockTokens)
        {
            CQConnectorUtil.WriteStringToLog("  {unlockNode} nodePath lockToken" + nodePath + lockToken);
            if (!ignoreLockTokens)
            {
                if ((lockToken == null) || lockToken.Length == 0)
                {
                    return false;
                }
                CQConnectorUtil.WriteStringToLog(("Unlocking using token: " + lockToken), nodePath);
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("Unlocking without using token", nodePath);
            }
            bool retval = MyHttpClient.UnlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens);
            if (retval)
            {
                CQConnectorUtil.WriteStringToLog("Unlocking Success", nodePath);
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("Unlocking Failure", nodePath);
            }
            return retval;
        }

        /// <summary>
        /// Cancels a check-out and restores the server copy. The token, the timestamp comparison,
        /// the current-user check and the unlock must all pass before the local file is replaced.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void executeCancelCheckout(string cmsSession, CQNode cmsNode, string cmsNodePath, bool revertUnchangedFiles, string userId, List tokens, bool ignoreLockTokens)
        {
            try
            {
                bool localFileChanged = false;
                bool unlocked = false;
                // Built by plain concatenation, with no slash conversion, unlike
                // CQNodeGetLocalFilePath.
                string localFilePath = m_currentDir + cmsNodePath;

                string token = null;
                if (!ignoreLockTokens)
                {
                    token = getTokenInfoFromList(cmsSession, cmsNodePath, tokens);
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Get token = " + token, cmsNodePath);
                    // With no token for this path, the node is not unlocked. If the lock/unlock
                    // menu is enabled, the local file is still deleted and downloaded again. In
                    // every case the method returns here.
                    if (token == null)
                    {
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} !!! No Lock Token Supplied !!! ", cmsNodePath);
                        if (CQConnectorUtil.IsLockUnLockMenuEnabled())
                        {
                            CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Delete local file", cmsNodePath);
                            CQConnectorUtil.deleteLocalFile(this.m_currentDir + cmsNodePath);
                            CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Update local file", cmsNodePath);
                            cmsNode.setCheckedOutByCurrentUser(false);
                            downloadContent2(cmsSession, cmsNode, cmsNodePath, true, false);
                        }
                        return;
                    }
                }

                // A local file modified after the token's recorded time counts as changed. Then
                // localFileChanged is set and the whole cancel is skipped, leaving both the lock and the
                // file as they are. A missing local file counts as time 0, so it never blocks the
                // cancel when the token time is zero or positive.
                if (revertUnchangedFiles)
                {
                    File file = new File(localFilePath);
                    // For example, a token time of 1000 and a local modification time of 1500
                    // count as changed, so the node is left alone.
                    long tokenTime = this.getCreationTimeInfo(cmsSession, cmsNodePath, tokens);
                    long localModifiedTime;
                    if (!file.exists())
                    {
                        localModifiedTime = 0;
                    }
                    else
                    {
                        localModifiedTime = file.lastModified();
                    }

                    if (tokenTime < localModifiedTime)
                    {
                        localFileChanged = true;
                    }
                }

                if (!localFileChanged)
                {
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Is checked out by current user?", cmsNodePath);
                    // Only a node checked out by the current user is unlocked. Otherwise unlocked
                    // stays false, and neither the file nor the flag is touched.
                    if (cmsNode.isCheckedOutByCurrentUser())
                    {
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Trying to unlock", cmsNodePath);
                        if (unlockNode(cmsSession, cmsNode.getPath(), token, ignoreLockTokens))
                        {
                            if (!(ignoreLockTokens))
                            {

                                // After a successful token-based unlock, the path, the token used,
                                // the user and a time of 0 go into the shared token list.
                                CQNodeToken.GetNodeTokenList().add(new CQNodeToken(cmsNodePath, token, userId, 0L));
                            }
                            unlocked = true;

                        }
                    }


                    if (unlocked)
                    {
                        // The local file is deleted, the node's checked-out-by-current-user flag
                        // is cleared, and only then is the node passed to downloadContent2.
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Delete local file", cmsNodePath);
                        CQConnectorUtil.deleteLocalFile(this.m_currentDir + cmsNodePath);
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Update local file", cmsNodePath);
                        cmsNode.setCheckedOutByCurrentUser(false);
                        downloadContent2(cmsSession, cmsNode, cmsNodePath, true, false);
                    }
                }
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, cmsNodePath);
            }
        }

        /// <summary>
        /// Asks the server to update the node's mixin properties. Both a false result and an
        /// exception, which is logged, give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool enableLocking(string session, string nodePath)
        {
            try
            {
                CQConnectorUtil.WriteStringToLog("enableLocking :: Update mixing");
                if (MyHttpClient.UpdateMixinProperties(session, nodePath))
                    return true;
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, nodePath);
            }

            return false;
        }

        /// <summary>
        /// When the lock menu is enabled, no lock is taken and null is returned. Otherwise the call
        /// goes to the overload without the menu flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string lockNode(string cmsSession, string nodePath, string userId, bool IsLockMenuEnabled, bool ignoreLockTokens)
        {
            if (IsLockMenuEnabled)
                return null;
            return lockNode(cmsSession, nodePath, userId, ignoreLockTokens);
        }

        /// <summary>
        /// Records the token against the local file path in the shared CQNodeToken list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void appendLockToken(string nodePath, string lockToken, string userId, string filePath)
        {
            CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, filePath));
        }

        /// <summary>
        /// Sends the initial text to the executor's missing-file list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void setListOfMissingFile(string initString)
        {
            m_executor.AddToMissingFileList(initString);
        }

        /// <summary>
        /// For example, a working directory of "C:\work" and the path "/content/a.xml" give
        /// "C:\work\content\a.xml".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string CQNodeGetLocalFilePath(string cmsSession, string nodePath)
        {
            return (CQConnectorUtil.getWorkingApplicationDir(cmsSession) + nodePath).Replace('/', '\\');
        }

        /// <summary>
        /// Returns null only when the node does not exist. Otherwise it returns the backslash local
        /// path, whether or not the file is present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RemoveReadOnlyLock(string cmsSession, CQNode cmsObjectNode, string nodePath, bool isReadOnly, bool curDirIsViewOnly)
        {
            bool NODE_CHECKED_OUT_BY_ANOTHER_USER = true;
            string newFilePath = (m_currentDir + nodePath).Replace('/', '\\');
            CQConnectorUtil.WriteStringToLog("{RemoveReadOnlyLock} newFilePath" + newFilePath);
            File file = new File(newFilePath);
            if (!cmsObjectNode.exists())
            {
                CQConnectorUtil.WriteStringToLog("{RemoveReadOnlyLock} no object return");
                return null;
            }
            else
            {
                int fileReadOnly = 0;
                // NODE_CHECKED_OUT_BY_ANOTHER_USER is just true, so the third case means the node
                // is checked out but not by the current user. Any of the three cases makes the
                // file read-only. If none applies, the file is made writable.
                if ((curDirIsViewOnly) || (isReadOnly) || ( cmsObjectNode.isCheckedOut() == NODE_CHECKED_OUT_BY_ANOTHER_USER && !cmsObjectNode.isCheckedOutByCurrentUser()))
                {
                    CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock readOnly = true");
                    fileReadOnly = 1;
                }
                if (file.exists())
                {
                    CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock file.exists");
                    // Permissions change only for a file that exists. For a missing file, the path
                    // is still returned unchanged.
                    file.setWritable((fileReadOnly == 1 ? false : true));
                    CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock file.setWritable to " + ((fileReadOnly == 1 ? "false" : "true")));
                    CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock" + newFilePath);
                    return newFilePath;
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock file does not exist" + newFilePath);
                    return newFilePath;
                }

            }
        }

        /// <summary>
        /// Does nothing unless debug logging is on. The set is copied to an array first, so the log
        /// loop reads a snapshot while other threads may change the set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void printStringMap(ConcurrentHashSet currentMap)
        {
            if (CQConnectorUtil.DEBUGLOGGING)
            {
                string[] copyOfCurrentPaths = null;
                try
                {
                    if ((currentMap != null) && (currentMap.size() > 0))
                    {
                        copyOfCurrentPaths = (string[])currentMap.toArray(new string[currentMap.size()]);
                        int j = copyOfCurrentPaths.Length;
                        for (int i = 0; i < j; i++)
                        {
                            CQConnectorUtil.WriteStringToLog("printStringMap: " + copyOfCurrentPaths[i] + " ");
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Errors are both logged and reported as a task message, but they do not stop
                    // the caller.
                    CQConnectorUtil.WriteStackToLog(e);
                    SetErrorMessage(e.Message);
                }
            }
        }

        /// <summary>
        /// Reports whether the path is already a key in m_nodePathMapCheckCylicDependancy. Any
        /// exception from the lookup is swallowed and treated as not seen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isNodeSeen(string path)
        {
            try
            {
                if (m_nodePathMapCheckCylicDependancy.containsKey(path))
                    return true;
                else
                    return false;
            }
            catch (System.Exception)
            {
            }
            return false;
        }
    }
