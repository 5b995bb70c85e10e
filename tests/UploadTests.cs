using System.IO;
using Xunit;

/// <summary>Add folder, upload file and upload folder, and the rules they rest on.</summary>
public class UploadTests
{
    /// <summary>Writes a local file and returns its path in the Windows form the host hands in.</summary>
    static string Win(Cq cq, string rel, string text = "<t/>")
    {
        cq.LocalFile(rel, text);
        return cq.Local + "\\" + rel.Replace('/', '\\');
    }

    [Fact]
    public void AddFolderCreatesReusesOrRefusesAnExistingOne()
    {
        using var cq = new Cq();
        Assert.Equal("/content/dam/docs", cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", false));
        Assert.Equal("sling:OrderedFolder", cq.Server.GetProperty("/content/dam/docs", "jcr:primaryType"));
        Assert.Equal("/content/dam/docs", cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", false));
        Assert.Null(cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", true));
        Assert.Equal("Folder already exists", cq.Connector.GetErrorMessage());
        // '%' and '+' are escaped before the URL decode, so the name is kept as written.
        Assert.Equal("/content/dam/a%20b+c", cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "a%20b+c", false));
        Assert.True(cq.Server.Exists("/content/dam/a%20b+c"));
    }

    [Fact]
    public void UploadFilePutsFilesDependentsAndMixins()
    {
        using var cq = new Cq();
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", false);
        string main = Win(cq, "guide.ditamap", "<map>g</map>");
        string deep = Win(cq, "topics/sub/deep.dita", "<topic>d</topic>");
        Assert.Equal("/content/dam/docs/guide.ditamap",
            cq.Upload("/content/dam/docs", main + "|topics/sub/deep.dita|topics/gone.dita", deep));
        Assert.Equal("<map>g</map>", cq.Text("/content/dam/docs/guide.ditamap"));
        Assert.Equal("<topic>d</topic>", cq.Text("/content/dam/docs/topics/sub/deep.dita"));
        Assert.Equal(new[] { "topics/sub/deep.dita", "topics/gone.dita" },
            cq.Server.GetProperty("/content/dam/docs/guide.ditamap/jcr:content", "fmDependents"));
        Assert.Equal(new[] { "mix:versionable", "mix:lockable" },
            cq.Server.GetProperty("/content/dam/docs/topics/sub/deep.dita", "jcr:mixinTypes"));
    }

    [Fact]
    public void UploadFolderBringsTheTreeAndReturnsTheMainFile()
    {
        using var cq = new Cq();
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "up", false);
        string folders = "<folders><folder path=\"/content/dam/up\">" + Cq.FileElement(Win(cq, "book.ditamap") + "|img/pic.png")
            + Cq.FileElement(Win(cq, "img/pic.png", "PNG\u0001")) + "</folder></folders>";
        string xml = Path.Combine(cq.Local, "folders.xml");
        File.WriteAllText(xml, folders);
        Assert.Equal("/content/dam/up/book.ditamap", cq.Connector.CRXUploadFolder(cq.Session, xml));
        Assert.Equal("PNG\u0001", cq.Text("/content/dam/up/img/pic.png"));
        Assert.Equal("img/pic.png", cq.Server.GetProperty("/content/dam/up/book.ditamap/jcr:content", "fmDependents"));
    }

    [Fact]
    public void ListedFileMissingOnDiskIsReportedAndTheRestUploaded()
    {
        using var cq = new Cq();
        string gone = cq.Local + "\\gone.dita";
        Assert.Equal("/content/dam/a.dita", cq.Upload("/content/dam", Win(cq, "a.dita"), gone));
        Assert.Contains(gone, cq.Connector.GetMissingFileAlert());
        Assert.False(cq.Server.Exists("/content/dam/gone.dita"));
    }

    [Fact]
    public void FileWithCharacterNotAllowedIsNotUploaded()
    {
        using var cq = new Cq();
        string bad = Win(cq, "bad name.dita");
        cq.Connector.SetAllowedChar(2, "_");
        cq.Connector.SetNodeNameHasInvalidCharsMsg("Bad name:");
        try
        {
            Assert.Equal("/content/dam/ok_1.dita", cq.Upload("/content/dam", Win(cq, "ok_1.dita"), bad));
            Assert.False(cq.Connector.GetNodeInternalErrorStatus(bad));
            Assert.Equal("Bad name: bad name.dita", cq.Connector.GetErrorMessage(bad));
            Assert.False(cq.Server.Exists("/content/dam/bad name.dita"));
        }
        finally
        {
            cq.Connector.SetAllowedChar(0, "");
        }
    }

    [Fact]
    public void FileNameWithPercentOrPlusIsKeptAsWritten()
    {
        using var cq = new Cq();
        Assert.Equal("/content/dam/a+b%20c.dita", cq.Upload("/content/dam", Win(cq, "a+b%20c.dita", "x")));
        Assert.Equal("x", cq.Text("/content/dam/a+b%20c.dita"));
    }

    [Fact]
    public void FileOutsideTheMainFilesFolderIsPlacedByItsRelativePath()
    {
        using var cq = new Cq();
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "maps", false);
        cq.Upload("/content/dam/maps", Win(cq, "maps/m.ditamap"), Win(cq, "shared/t.dita", "<t>s</t>"));
        Assert.Equal("<t>s</t>", cq.Text("/content/dam/shared/t.dita"));
    }
}
