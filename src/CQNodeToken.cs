/// <summary>
/// A lock token taken or released during the current operation: the node path, the token, and
/// the local file with its modification time. The static list collects the tokens of the
/// operation; WriteTokenInfo and RemoveToken merge it into, or remove it from, the user's stored
/// "nodePath::lockToken::modTime" entries. ClearOperationState empties it, and so do LockNode and
/// UnlockNode before they add the one token they write or remove.
/// </summary>
public class CQNodeToken : java.lang.Object
{
    private static readonly ConcurrentHashSet m_nodeTokenList = new ConcurrentHashSet();

    private readonly string nodePath;
    private readonly string lockToken;
    private readonly string filePath;
    private readonly long fileModTime;

    /// <summary>
    /// A token with no local file, recorded with the given modification time (callers pass 0).
    /// getFilePath then returns "", which names no existing file, so WriteTokenInfo falls back to
    /// fileModTime. userId is accepted as the callers pass it; nothing reads it back.
    /// </summary>
    public CQNodeToken(string nodePath, string lockToken, string userId, long fileModTime)
    {
        this.nodePath = nodePath;
        this.lockToken = lockToken;
        this.filePath = "";
        this.fileModTime = fileModTime;
    }

    /// <summary>
    /// A token for a local file; the file's modification time is taken now (0 when it does not
    /// exist yet), for use when the file is gone by the time the token is written.
    /// </summary>
    public CQNodeToken(string nodePath, string lockToken, string userId, string filePath)
    {
        this.nodePath = nodePath;
        this.lockToken = lockToken;
        this.filePath = filePath;
        this.fileModTime = new java.io.File(filePath).lastModified();
    }

    public virtual string getNodePath()
    {
        return nodePath;
    }

    public virtual string getLockToken()
    {
        return lockToken;
    }

    public virtual string getFilePath()
    {
        return filePath;
    }

    public virtual long getFileModTime()
    {
        return fileModTime;
    }

    /// <summary>
    /// The tokens of the current operation; tasks add to it from any thread.
    /// </summary>
    public static ConcurrentHashSet GetNodeTokenList()
    {
        return m_nodeTokenList;
    }

    public static void ClearNodeTokenList()
    {
        m_nodeTokenList.clear();
    }
}
