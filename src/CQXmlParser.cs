using System.Xml;

/// <summary>
/// Reads the XML files the host hands in (the files to upload or check in, and a folder tree to
/// upload) and the package manager's package listing.
///
/// File list (parseXML): each file is an absolute local path; its dependents are written to its
/// fmDependents property as given, so they are paths relative to the file's own folder with "/".
///   &lt;files&gt;
///     &lt;file path="C:\work\guide.ditamap"&gt;&lt;dependent&gt;topics/intro.dita&lt;/dependent&gt;&lt;/file&gt;
///     &lt;file path="C:\work\topics\intro.dita"/&gt;
///   &lt;/files&gt;
/// Folder tree (parseFolderXML): one folder per target repository path, in document order; its
/// first file is the main file, and the others are placed relative to it.
///   &lt;folders&gt;
///     &lt;folder path="/content/dam/docs"&gt;
///       &lt;file path="C:\work\guide.ditamap"&gt;&lt;dependent&gt;topics/intro.dita&lt;/dependent&gt;&lt;/file&gt;
///       &lt;file path="C:\work\topics\intro.dita"/&gt;
///     &lt;/folder&gt;
///   &lt;/folders&gt;
/// </summary>
public static class CQXmlParser
{
    /// <summary>
    /// Name, in the package manager, of the custom package that provides /bin/publishlistener
    /// and /bin/referencelistener.
    /// </summary>
    private const string CUSTOM_PACKAGE_NAME = "fmdita-publishlistener";

    /// <summary>
    /// The files listed in a &lt;files&gt; document, as a java.util.ArrayList of CQFileNode.
    /// </summary>
    public static java.util.ArrayList parseXML(string xmlFileName)
    {
        return ReadFiles(Load(xmlFileName).DocumentElement);
    }

    /// <summary>
    /// The folders of a &lt;folders&gt; document, as a java.util.List of java.util.Map.Entry:
    /// key = repository folder path (string), value = java.util.ArrayList of CQFileNode.
    /// </summary>
    public static java.util.List parseFolderXML(string xmlFileName)
    {
        java.util.ArrayList folders = new java.util.ArrayList();
        foreach (XmlElement folder in Load(xmlFileName).DocumentElement.SelectNodes("folder"))
        {
            folders.add(new java.util.AbstractMap.SimpleEntry(folder.GetAttribute("path"), ReadFiles(folder)));
        }
        return folders;
    }

    /// <summary>
    /// Reads the answer of /crx/packmgr/service.jsp?cmd=ls and returns the version of the
    /// installed (unpacked) custom package, CUSTOM_PACKAGE_NAME, or null when it is not listed.
    /// </summary>
    public static string GetVersionFromCQPackageList(string responseBody)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(responseBody);
        foreach (XmlElement package in doc.SelectNodes("//packages/package"))
        {
            if (package["name"]?.InnerText == CUSTOM_PACKAGE_NAME && !string.IsNullOrEmpty(package["lastUnpacked"]?.InnerText))
            {
                return package["version"]?.InnerText;
            }
        }
        return null;
    }

    private static java.util.ArrayList ReadFiles(XmlElement parent)
    {
        java.util.ArrayList files = new java.util.ArrayList();
        foreach (XmlElement file in parent.SelectNodes("file"))
        {
            java.util.ArrayList dependents = new java.util.ArrayList();
            foreach (XmlElement dependent in file.SelectNodes("dependent"))
            {
                dependents.add(dependent.InnerText.Trim());
            }
            files.add(new CQFileNode(file.GetAttribute("path"), dependents));
        }
        return files;
    }

    private static XmlDocument Load(string xmlFileName)
    {
        XmlDocument doc = new XmlDocument();
        using (System.IO.FileStream stream = System.IO.File.OpenRead(xmlFileName))
        {
            doc.Load(stream);
        }
        return doc;
    }
}
