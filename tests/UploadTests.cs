/*
 * Exercises folder creation and file and folder upload against a test server, and reads back the
 * stored content and properties. Dependents are passed as '|'-separated relative paths after a
 * main file and end up in the main file's fmDependents property. Missing local files and names
 * with disallowed characters are skipped, and the reason can be read back afterwards. Tests that
 * change the allowed characters restore them in finally.
 */
using System.IO;
using Xunit;

/// <summary>Add folder, upload file and upload folder, and the rules they rest on.</summary>
public class UploadTests
{
    [Fact]
    public void AddFolderCreatesReusesOrRefusesAnExistingOne()
    {
        using var cq = new Cq();
        // '%' and '+' are escaped before the URL decode, so the name is kept as written.
        const string Folder = "/content/dam/a%20b+c";
        Assert.Equal(Folder, cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "a%20b+c", false));
        Assert.Equal("sling:OrderedFolder", cq.Server.GetProperty(Folder, "jcr:primaryType"));
        // With false, an existing folder is reused and its path returned again.
        Assert.Equal(Folder, cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "a%20b+c", false));
        // With true, an existing folder is refused with null.
        Assert.Null(cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "a%20b+c", true));
        Assert.Equal("Folder already exists", cq.Connector.GetErrorMessage());
    }

    [Fact]
    public void UploadFilePutsFilesAndDependents()
    {
        using var cq = new Cq();
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", false);
        string main = cq.LocalFile("guide.ditamap", "<map>g</map>");
        // A name with '%' or '+' is kept as written.
        string deep = cq.LocalFile("topics/sub/d+e%20p.dita", "<topic>d</topic>");
        // The first argument is the main file followed by its dependents. topics/gone.dita exists
        // nowhere locally but is still passed, and the upload returns the main file's server path.
        Assert.Equal("/content/dam/docs/guide.ditamap",
            cq.Upload("/content/dam/docs", main + "|topics/sub/d+e%20p.dita|topics/gone.dita", deep));
        Assert.Equal("<map>g</map>", cq.Text("/content/dam/docs/guide.ditamap"));
        Assert.Equal("<topic>d</topic>", cq.Text("/content/dam/docs/topics/sub/d+e%20p.dita"));
        // Both relative paths are stored as given, including the one never uploaded.
        Assert.Equal(new[] { "topics/sub/d+e%20p.dita", "topics/gone.dita" },
            cq.Server.GetProperty("/content/dam/docs/guide.ditamap/jcr:content", "fmDependents"));
    }

    [Fact]
    public void UploadFolderBringsTheTreeAndReturnsTheMainFile()
    {
        using var cq = new Cq();
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "up", false);
        // The book element lists img/pic.png as its dependent. The image then comes as a second
        // file of the same folder.
        string folders = "<folders><folder path=\"/content/dam/up\">" + Cq.FileElement(cq.LocalFile("book.ditamap") + "|img/pic.png")
            + Cq.FileElement(cq.LocalFile("img/pic.png", "PNG\u0001")) + "</folder></folders>";
        string xml = Path.Combine(cq.Local, "folders.xml");
        File.WriteAllText(xml, folders);
        Assert.Equal("/content/dam/up/book.ditamap", cq.Connector.CRXUploadFolder(cq.Session, xml));
        // The control character survives the upload, so the content arrives unchanged.
        Assert.Equal("PNG\u0001", cq.Text("/content/dam/up/img/pic.png"));
        // With one dependent the property reads as a single value, not as an array.
        Assert.Equal("img/pic.png", cq.Server.GetProperty("/content/dam/up/book.ditamap/jcr:content", "fmDependents"));
    }

    [Fact]
    public void ListedFileMissingOnDiskIsReportedAndTheRestUploaded()
    {
        using var cq = new Cq();
        // This Windows-style path is never created on disk.
        string gone = cq.Local + "\\gone.dita";
        // The upload still returns the path of the file that did arrive.
        Assert.Equal("/content/dam/a.dita", cq.Upload("/content/dam", cq.LocalFile("a.dita"), gone));
        Assert.Contains(gone, cq.Connector.GetMissingFileAlert());
        Assert.False(cq.Server.Exists("/content/dam/gone.dita"));
    }

    [Fact]
    public void FileWithCharacterNotAllowedIsNotUploaded()
    {
        using var cq = new Cq();
        string bad = cq.LocalFile("bad name.dita");
        cq.Connector.SetAllowedChar(2, "_");
        cq.Connector.SetNodeNameHasInvalidCharsMsg("Bad name:");
        try
        {
            // ok_1.dita uses only the allowed underscore and is uploaded, while the name with a
            // space is skipped.
            Assert.Equal("/content/dam/ok_1.dita", cq.Upload("/content/dam", cq.LocalFile("ok_1.dita"), bad));
            Assert.False(cq.Connector.GetNodeInternalErrorStatus(bad));
            // The message is the set prefix, a space and the refused file name.
            Assert.Equal("Bad name: bad name.dita", cq.Connector.GetErrorMessage(bad));
            Assert.False(cq.Server.Exists("/content/dam/bad name.dita"));
        }
        finally
        {
            cq.Connector.SetAllowedChar(0, "");
        }
    }
}
