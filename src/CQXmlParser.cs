using System;
using System.IO;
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
/// Folder tree (parseFolderXML): one folder per target repository path, in document order, each
/// with at least one file; its first file is the main file, and the others are placed relative
/// to it.
///   &lt;folders&gt;
///     &lt;folder path="/content/dam/docs"&gt;
///       &lt;file path="C:\work\guide.ditamap"&gt;&lt;dependent&gt;topics/intro.dita&lt;/dependent&gt;&lt;/file&gt;
///       &lt;file path="C:\work\topics\intro.dita"/&gt;
///     &lt;/folder&gt;
///   &lt;/folders&gt;
/// Any other element, or a file or folder without a path, is an error (XmlException); comments
/// and whitespace are ignored, empty dependents are skipped.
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
        XmlElement root = LoadRoot(xmlFileName, "files");
        return ReadFiles(root, xmlFileName);
    }

    /// <summary>
    /// The folders of a &lt;folders&gt; document, as a java.util.List of java.util.Map.Entry:
    /// key = repository folder path (string), value = java.util.ArrayList of CQFileNode.
    /// </summary>
    public static java.util.List parseFolderXML(string xmlFileName)
    {
        XmlElement root = LoadRoot(xmlFileName, "folders");
        java.util.ArrayList folders = new java.util.ArrayList();
        foreach (XmlElement folder in ChildElements(root, "folder", xmlFileName))
        {
            string folderPath = RequiredPath(folder, xmlFileName);
            java.util.ArrayList files = ReadFiles(folder, xmlFileName);
            if (files.isEmpty())
            {
                throw new XmlException(xmlFileName + ": <folder path=\"" + folderPath + "\"> lists no <file>");
            }
            folders.add(new java.util.AbstractMap.SimpleEntry(folderPath, files));
        }
        return folders;
    }

    /// <summary>
    /// Reads the answer of /crx/packmgr/service.jsp?cmd=ls and returns the version of the
    /// installed (unpacked) custom package, CUSTOM_PACKAGE_NAME, or null when it is not listed.
    /// </summary>
    public static string GetVersionFromCQPackageList(string responseBody)
    {
        if (string.IsNullOrEmpty(responseBody))
        {
            return null;
        }
        XmlDocument doc = NewDocument();
        using (XmlReader reader = XmlReader.Create(new StringReader(responseBody), ReaderSettings()))
        {
            doc.Load(reader);
        }
        foreach (XmlElement package in doc.SelectNodes("//packages/package"))
        {
            if (ChildText(package, "name") == CUSTOM_PACKAGE_NAME && !string.IsNullOrEmpty(ChildText(package, "lastUnpacked")))
            {
                return ChildText(package, "version");
            }
        }
        return null;
    }

    private static java.util.ArrayList ReadFiles(XmlElement parent, string xmlFileName)
    {
        java.util.ArrayList files = new java.util.ArrayList();
        foreach (XmlElement file in ChildElements(parent, "file", xmlFileName))
        {
            string filePath = RequiredPath(file, xmlFileName);
            java.util.ArrayList dependents = new java.util.ArrayList();
            foreach (XmlElement dependent in ChildElements(file, "dependent", xmlFileName))
            {
                string name = dependent.InnerText.Trim();
                if (name.Length != 0)
                {
                    dependents.add(name);
                }
            }
            files.add(new CQFileNode(filePath, dependents));
        }
        return files;
    }

    private static XmlElement LoadRoot(string xmlFileName, string rootName)
    {
        XmlDocument doc = NewDocument();
        // Opened as a file rather than passed as a URI, so '%' or '#' in the path are taken
        // literally.
        using (FileStream stream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (XmlReader reader = XmlReader.Create(stream, ReaderSettings()))
        {
            doc.Load(reader);
        }
        XmlElement root = doc.DocumentElement;
        if (root == null || root.Name != rootName)
        {
            throw new XmlException(xmlFileName + ": root element must be <" + rootName + ">");
        }
        return root;
    }

    private static XmlDocument NewDocument()
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        return doc;
    }

    private static XmlReaderSettings ReaderSettings()
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Ignore;
        settings.XmlResolver = null;
        settings.IgnoreComments = true;
        return settings;
    }

    // The child elements of parent, which must all be named childName.
    private static System.Collections.Generic.List<XmlElement> ChildElements(XmlElement parent, string childName, string xmlFileName)
    {
        System.Collections.Generic.List<XmlElement> children = new System.Collections.Generic.List<XmlElement>();
        foreach (XmlNode node in parent.ChildNodes)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                continue;
            }
            if (element.Name != childName)
            {
                throw new XmlException(xmlFileName + ": unexpected <" + element.Name + "> in <" + parent.Name + ">, expected <" + childName + ">");
            }
            children.Add(element);
        }
        return children;
    }

    private static string RequiredPath(XmlElement element, string xmlFileName)
    {
        string path = element.GetAttribute("path").Trim();
        if (path.Length == 0)
        {
            throw new XmlException(xmlFileName + ": <" + element.Name + "> without a path attribute");
        }
        return path;
    }

    private static string ChildText(XmlElement parent, string childName)
    {
        XmlElement child = parent[childName];
        return child == null ? null : child.InnerText.Trim();
    }
}
