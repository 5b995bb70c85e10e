/// <summary>
/// A node marked by CQMarkNodeForOperation (value of m_markNodePathMap): the local file it maps
/// to, whether it is to be fetched read-only and with its dependents, and whether a batch pass
/// (checkout or download) has already taken it.
/// </summary>
public class CQFileCache : java.lang.Object
{
    private readonly string filePath;
    private readonly bool readOnly;
    private readonly bool deps;
    private volatile bool visited;

    /// <summary>
    /// cmsSession is accepted as the callers pass it; nothing reads it back, so it is not kept.
    /// </summary>
    public CQFileCache(string cmsSession, string filePath, bool readOnly, bool withDeps)
    {
        this.filePath = filePath;
        this.readOnly = readOnly;
        this.deps = withDeps;
    }

    public virtual bool isVisited()
    {
        return visited;
    }

    public virtual void setVisited(bool visited)
    {
        this.visited = visited;
    }

    /// <summary>
    /// Local path: the working directory plus the node path, with "\" separators.
    /// </summary>
    public virtual string getFilePath()
    {
        return filePath;
    }

    public virtual bool isReadOnly()
    {
        return readOnly;
    }

    public virtual bool withDeps()
    {
        return deps;
    }
}
