/// <summary>
/// One file of an upload or check-in list read by CQXmlParser: the absolute local (Windows) path
/// of the file and the dependents it references, as they are written to its fmDependents
/// property (paths relative to the file's own folder, with "/", e.g. "images/logo.png" or
/// "../topics/intro.dita").
/// </summary>
public class CQFileNode : java.lang.Object
{
    private readonly string file;
    private readonly java.util.List dependents;

    internal CQFileNode(string file, java.util.List dependents)
    {
        this.file = file;
        this.dependents = dependents;
    }

    public virtual string getFile()
    {
        return file;
    }

    /// <summary>
    /// The dependents as strings; an empty list when the file has none.
    /// </summary>
    public virtual java.util.List getDependents()
    {
        return dependents;
    }
}
