/*
 * Exposes the connector's settings, node lock state, locking and unlocking, review comments and
 * proxy setup to callers. Most settings setters only store the value in a static field of this
 * class or of CQConnectorUtil for other code to read later. The node calls build a CQNode or go
 * through MyHttpClient for the given CMS session. The review calls first map a local file path to
 * a CMS path and skip the server when that mapping comes back empty. Where a method catches
 * exceptions, Java exceptions are logged and usually stored with SetErrorMessage, while an
 * exception that maps to no Java exception is rethrown.
 */
using System;
using IKVM.Runtime;

public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// Inverts the executor's flag, so true means the executor reports no internal error.
    /// </summary>
    public virtual bool GetNodeInternalErrorStatus()
    {
        return !m_executor.GetInternalError();
    }

    /// <summary>
    /// Same inversion as the parameterless overload, but the executor checks the given local file.
    /// </summary>
    public virtual bool GetNodeInternalErrorStatus(string localFilePath)
    {
        return !m_executor.GetInternalError(localFilePath);
    }

    public virtual void SetNodeIsLockedMsg(string msg)
    {
        CQConnectorUtil.SetNodeIsLockedMessage(msg);
    }

    public virtual void SetLogging(bool value)
    {
        CQConnectorUtil.m_enableLogging = value;
    }

    /// <summary>
    /// Clamps the requested count into 1..100 before storing it in the shared static MYTHREADS. For
    /// example, 0 or -5 becomes 1, 250 becomes 100, and 40 is kept.
    /// </summary>
    public virtual void SetMaxThreads(int value)
    {
        CQConnectorUtil.WriteStackToLog(new java.lang.StringBuilder().append("SETTING MAX THREADS VALUE TO: ").append(value)
            .toString());
        if (value < 1)
        {
            CQConnectorInterface.MYTHREADS = 1;
        }
        else if (value > 100)
        {
            CQConnectorInterface.MYTHREADS = 100;
        }
        else
        {
            // Writes the same static field as the two branches above, just without the class
            // qualifier.
            MYTHREADS = value;
        }
    }

    /// <summary>
    /// Copies the shared m_newNodePathSet into a string array and logs each path. On a Java
    /// exception it logs, records the message and returns whatever result held by then, which is
    /// null if the copy itself failed.
    /// </summary>
    public static string[] GetNewNodeSetAsStringList()
    {
        string[] result = null;
        try
        {
            // Passing a presized array lets toArray fill it with the set's elements in the set's
            // iteration order.
            result = (string[])CQConnectorInterface.m_newNodePathSet.toArray(new string[CQConnectorInterface
                .m_newNodePathSet.size()]);
            foreach (string nodePath in result)
            {
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
                    .append("GetNewNodeSetAsStringList: ").append(nodePath).append(" ").toString());
            }

            return result;
        }
        catch (Exception t)
        {
            var ex = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
            if (ex == null)
            {
                throw;
            }

            CQConnectorUtil.WriteStackToLog(ex);
            SetErrorMessage(ex.getMessage());
            return result;
        }
    }

    public virtual void SetNodeNameHasInvalidCharsMsg(string msg)
    {
        CQConnectorUtil.SetNodeNameHasInvalidCharsMsg(msg);
    }

    /// <summary>
    /// Loads the node and scans its dependents for the first one whose text contains depNodeName
    /// and whose resolved path does not exist on the server. It returns that resolved path, or null
    /// when every matching dependent exists or none match.
    /// </summary>
    public virtual string CQGetMissingNodePath(string cmsSession, string nodePath, string depNodeName)
    {
        CQNode cqnode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
        java.util.Iterator it = cqnode.getFmDependents().iterator();
        while (it.hasNext())
        {
            string dependent = (string)it.next();
            if (dependent.Contains(depNodeName))
            {
                // The base is the node's folder including the trailing slash. For example,
                // "/a/b/page.xml" gives "/a/b/". A nodePath without '/' gives LastIndexOf -1, so
                // the base becomes the empty string.
                string relativizeNodePath = CQConnectorInterface.relativizeNodePath(nodePath.Substring(0,
                    nodePath.LastIndexOf('/') + 1), dependent);
                if (!MyHttpClient.PathExists(cmsSession, relativizeNodePath))
                {
                    return relativizeNodePath;
                }
            }
        }

        return null;
    }


    /// <summary>
    /// The checkout flag is read once for the log line and again for the return value, so the two
    /// come from separate calls on the same CQNode.
    /// </summary>
    public virtual bool IsNodeIsCheckedOutByCurrentUser(string cmsSession, string nodePath)
    {
        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
            .append("{IsNodeIsCheckedOutByCurrentUser} ")
            .append(cmsSession).append(" ").append(nodePath).toString());
        CQNode cqnode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{IsNodeIsCheckedOutByCurrentUser} node")
            .append(cqnode.getPath()).append(" is checkout value ").append(cqnode.isCheckedOutByCurrentUser())
            .toString());
        return cqnode.isCheckedOutByCurrentUser();
    }

    public virtual bool IsNodeIsCheckedOut(string cmsSession, string nodePath)
    {
        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{IsNodeIsCheckedOut} ")
            .append(cmsSession).append(" ").append(nodePath).toString());
        CQNode cqnode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{IsNodeIsCheckedOut} node")
            .append(cqnode.getPath()).append(" is checkout value ").append(cqnode.isCheckedOut()).toString());
        return cqnode.isCheckedOut();
    }

    public virtual void SetMissingFileMessage(string message)
    {
        CQConnectorInterface.m_missingFileMessage = message;
    }

    public virtual void SetExplicitLockUnlockMenus(bool value)
    {
        CQConnectorUtil.m_enableExplicitLockUnlockMenus = value;
    }

    /// <summary>
    /// Returns true only when lockNode hands back a non-null token. It returns false for a null
    /// token or a caught Java exception, after logging it and storing its message.
    /// </summary>
    public virtual bool LockNode(string cmsSession, string nodePath)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("LockNode :: Customisation")
                .append(cmsSession).append(" ").append(nodePath).toString());
            string userId = MyHttpClient.GetUserID(cmsSession);
            bool ignoreLockToken = CQShouldIgnoreLockTokens(cmsSession, nodePath);
            string lockToken = CQConnectorInterface.lockNode(cmsSession, nodePath, userId, ignoreLockToken);
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("LockNode :: lockToken ")
                .append(lockToken).toString());
            if (lockToken != null)
            {
                // When tokens are in use for this node, the shared token list is emptied and
                // refilled with just this node's token before WriteTokenInfo saves it for the
                // session and user. Otherwise nothing is recorded locally.
                if (!ignoreLockToken)
                {
                    CQNodeToken.ClearNodeTokenList();
                    appendLockToken(nodePath, lockToken, userId, nodePath);
                    WriteTokenInfo(cmsSession, userId);
                }

                return true;
            }
        }
        catch (Exception t)
        {
            var ex = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
            if (ex == null)
            {
                throw;
            }

            CQConnectorUtil.WriteStackToLog(ex, nodePath);
            SetErrorMessage(ex.getMessage());
        }

        return false;
    }

    /// <summary>
    /// Has two paths, chosen by CQShouldIgnoreLockTokens. With tokens, the node is unlocked only if
    /// a stored token for it is found in the session user's token info. Without tokens, it unlocks
    /// with a null token. Either success makes the local copy at m_currentDir plus nodePath
    /// read-only and returns true.
    /// </summary>
    public virtual bool UnlockNode(string cmsSession, string nodePath)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("UnlockNode :: nodePath ")
                .append(nodePath).toString());
            string userId = MyHttpClient.GetUserID(cmsSession);
            bool ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);
            // An empty list stands in when tokens are ignored, so the logging below still has a
            // list to print.
            java.util.List tokens = ignoreLockTokens ? new java.util.ArrayList() : CQConnectorInterface.getLockTokenInfo(cmsSession, userId);
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("UnlockNode :: tokens ")
                .append(CQConnectorUtil.ListToString(tokens)).toString());
            string lockToken = null;
            if (!ignoreLockTokens)
            {
                lockToken = CQConnectorInterface.getTokenInfoFromList(cmsSession, nodePath, tokens);
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
                    .append("UnlockNode :: getTokenInfoFromList ")
                    .append(lockToken).toString());
                // The && short-circuits, so unlockNode is never called when no stored token
                // matched, and the method then falls through to false.
                if (lockToken != null && CQConnectorInterface.unlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens))
                {
                    // Leaves the shared list holding only this node's token, with 0L as its last
                    // field, when RemoveToken runs for the session and user.
                    CQNodeToken.ClearNodeTokenList();
                    CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, 0L));
                    CQConnectorUtil.makeLocalFileReadOnly(new java.lang.StringBuilder().append(m_currentDir)
                        .append(nodePath).toString());
                    CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
                        .append("UnlockNode :: makeLocalFileReadOnly ")
                        .append(m_currentDir).append(nodePath).toString());
                    RemoveToken(cmsSession, userId);
                    return true;
                }
            }
            else if (CQConnectorInterface.unlockNode(cmsSession, nodePath, null, ignoreLockTokens))
            {
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
                    .append("UnlockNode :: makeLocalFileReadOnly ")
                    .append(m_currentDir).append(nodePath).toString());
                CQConnectorUtil.makeLocalFileReadOnly(new java.lang.StringBuilder().append(m_currentDir)
                    .append(nodePath).toString());
                return true;
            }
        }
        catch (Exception t)
        {
            var ex = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
            if (ex == null)
            {
                throw;
            }

            CQConnectorUtil.WriteStackToLog(ex, nodePath);
            SetErrorMessage(ex.getMessage());
        }

        return false;
    }

    /// <summary>
    /// Joins the session's view-only directory with the CMS node path and turns every '/' into '\'.
    /// For example, "C:\v" and "/a/b.xml" give "C:\v\a\b.xml".
    /// </summary>
    public virtual string CQNodeGetLocalFilePathViewOnly(string cmsSession, string nodePath)
    {
        var livePath = CQConnectorUtil.getViewOnlyApplicationDir(cmsSession) + nodePath;
        return livePath.Replace('/', '\\');
    }

    /// <summary>
    /// Like the other review methods below, an empty mapped CMS path means the file has no CMS
    /// counterpart. In that case it returns a neutral value without contacting the server: an empty
    /// string here, false for the boolean calls and 0 for CQIsUnderReview.
    /// </summary>
    public virtual string CQGetReviewComments(string cmsSession, string filePath)
    {
        string cmsFilePathFromFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        if (cmsFilePathFromFilePath.Length != 0)
        {
            return MyHttpClient.GetReviewComments(cmsSession, cmsFilePathFromFilePath);
        }

        return "";
    }

    public virtual bool CQStartReviewComments(string cmsSession, string filePath)
    {
        string cmsFilePathFromFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        if (cmsFilePathFromFilePath.Length != 0)
        {
            return MyHttpClient.StartReviewComments(cmsSession, cmsFilePathFromFilePath);
        }

        return false;
    }

    public virtual bool CQAddReviewComment(string cmsSession, string filePath, string comment)
    {
        string cmsFilePathFromFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        if (cmsFilePathFromFilePath.Length != 0)
        {
            return MyHttpClient.AddReviewComment(cmsSession, cmsFilePathFromFilePath, comment);
        }

        return false;
    }

    public virtual bool CQAddReviewReply(string cmsSession, string filePath, string commentId, string reply)
    {
        string cmsFilePathFromFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        if (cmsFilePathFromFilePath.Length != 0)
        {
            return MyHttpClient.AddReviewReply(cmsSession, cmsFilePathFromFilePath, commentId, reply);
        }

        return false;
    }

    public virtual java.util.List CQGetSearchResults(string cmsSession, string path, string query)
    {
        return MyHttpClient.GetSearchResults(cmsSession, path, query);
    }

    public virtual int CQIsUnderReview(string cmsSession, string filePath)
    {
        string cmsFilePathFromFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        if (cmsFilePathFromFilePath.Length != 0)
        {
            return MyHttpClient.IsUnderReview(cmsSession, cmsFilePathFromFilePath);
        }

        return 0;
    }

    public virtual bool CQCommentStatusChange(string cmsSession, string filePath, string commentId, string status)
    {
        string cmsFilePathFromFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        if (cmsFilePathFromFilePath.Length != 0)
        {
            return MyHttpClient.CommentStatusChange(cmsSession, cmsFilePathFromFilePath, commentId, status);
        }

        return false;
    }

    public virtual string CQGetServerURL(string cmsSession)
    {
        return MyHttpClient.GetServerURL(cmsSession);
    }

    /// <summary>
    /// Compares dotted versions and returns -1, 0 or 1. It skips leading parts that are equal as
    /// strings and compares the first differing part as an integer. When one version runs out
    /// first, the one with more parts is larger. For example, "1.2.10" against "1.2.9" stops at
    /// index 2 and 10 &gt; 9 gives 1, while "1.2" against "1.2.0" gives -1. A non-numeric part at
    /// the compared position makes Integer.valueOf throw.
    /// </summary>
    private static int versionCompare(string str1, string str2)
    {
        // split takes a regular expression, so the dot is escaped to match a literal period.
        string[] parts1 = java.lang.String.instancehelper_split(str1, "\\.");
        string[] parts2 = java.lang.String.instancehelper_split(str2, "\\.");
        int index = 0;
        while (index < parts1.Length && index < parts2.Length &&
               string.Equals(parts1[index], parts2[index]))
        {
            index++;
        }

        if (index < parts1.Length && index < parts2.Length)
        {
            int comparison = java.lang.Integer.valueOf(parts1[index]).compareTo(java.lang.Integer.valueOf(parts2[index]));
            return java.lang.Integer.signum(comparison);
        }

        return java.lang.Integer.signum(parts1.Length - parts2.Length);
    }

    /// <summary>
    /// The user area is fetched once for the log line and again for the return value.
    /// </summary>
    public virtual string GetCQApplicationDataDir()
    {
        CQConnectorUtil.WriteStringToLog(new
                java.lang.StringBuilder().append("GetDefaultUserArea")
                .append(CQConnectorUtil.GetDefaultUserArea())
            .toString());
        return CQConnectorUtil.GetDefaultUserArea();
    }

    /// <summary>
    /// Stores proxy settings through MyHttpClient only when proxyType and server are both non-null
    /// and non-empty. The session banner and the raw arguments are always logged first.
    /// </summary>
    public virtual void SetupProxySettings(string proxyType, string server, string port)
    {
        try
        {
            CQConnectorUtil
                .AlwaysWriteStringToLog(
                    "================================================================STARTING SESSION ================================================================================================");
            CQConnectorUtil.AlwaysWriteStringToLog("SetupProxySettings");
            CQConnectorUtil.AlwaysWriteStringToLog(proxyType);
            CQConnectorUtil.AlwaysWriteStringToLog(server);
            CQConnectorUtil.AlwaysWriteStringToLog(port);
            if (proxyType != null && server != null)
            {
                if (proxyType.Length == 0 || server.Length == 0)
                {
                    CQConnectorUtil.WriteStringToLog("proxyType or server length =0");
                }
                else
                {
                    // Only a null port defaults to "80"; an empty port string is passed through
                    // unchanged.
                    if (port == null)
                    {
                        CQConnectorUtil.AlwaysWriteStringToLog("checking port");
                        port = "80";
                    }

                    CQConnectorUtil.AlwaysWriteStringToLog("SetupProxySettings");
                    CQConnectorUtil.AlwaysWriteStringToLog(new java.lang.StringBuilder().append("proxyType  ")
                        .append(proxyType).toString());
                    CQConnectorUtil.AlwaysWriteStringToLog(new java.lang.StringBuilder().append("server ")
                        .append(server).toString());
                    CQConnectorUtil.AlwaysWriteStringToLog(new java.lang.StringBuilder().append("port ")
                        .append(port).toString());
                    MyHttpClient.SetProxyInfo(proxyType, server, port);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("proxyType or server is null");
            }
        }
        catch (Exception t)
        {
            var ex = ByteCodeHelper.MapException<java.lang.Exception>(t, ByteCodeHelper.MapFlags.None);
            if (ex == null)
            {
                throw;
            }

            // Unlike the lock methods, a failure here is only logged and no error message is
            // stored.
            CQConnectorUtil.WriteStackToLog(ex);
        }
    }
}
