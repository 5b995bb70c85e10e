/*
 * Covers downloading nodes with their dependents, opening read-only copies, listing and fetching
 * versions, and mapping between node paths, local copies and server paths. UploadMap puts
 * guide.ditamap in /content/dam/maps with one dependent below its folder and one beside it, so
 * dependent paths are resolved against the map's folder on upload and on download. AssertCopies
 * checks that each fetched copy matches the server's bytes and is read-only. CheckIn makes a new
 * version: it checks the node out, overwrites the local copy and checks it in with a label.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>Download, open read-only, versions and the local/server path helpers.</summary>
public class DownloadVersionTests
{
    const string Guide = "/content/dam/maps/guide.ditamap";

    /// <summary>A map whose dependents lie beside and above its folder.</summary>
    static void UploadMap(Cq cq)
    {
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "maps", false);
        // topics/intro.dita lands in /content/dam/maps/topics and ../shared/c.dita in
        // /content/dam/shared, matching where the local files sit relative to maps/guide.ditamap.
        Assert.Equal(Guide, cq.Upload("/content/dam/maps", cq.LocalFile("maps/guide.ditamap", "<map/>") + "|topics/intro.dita|../shared/c.dita",
            cq.LocalFile("maps/topics/intro.dita", "<topic id=\"i\"/>"), cq.LocalFile("shared/c.dita", "<topic id=\"c\"/>")));
    }

    static void AssertCopies(Cq cq, string dir, params string[] nodePaths)
    {
        foreach (string p in nodePaths)
        {
            // Node paths begin with '/', so dir + p is the copy's path under dir.
            Assert.Equal(cq.Server.GetFileContent(p), File.ReadAllBytes(dir + p));
            Assert.True(new FileInfo(dir + p).IsReadOnly);
        }
    }

    /// <summary>Checks the node out, writes text into its local copy and checks it in.</summary>
    static void CheckIn(Cq cq, string nodePath, string text, string label)
    {
        // The path checkout returns is in Windows form, hence OnDisk before writing. The file list
        // names the same file through LocalCopy.
        string local = cq.Connector.CRXNodeCheckout(cq.Session, nodePath, false, false);
        File.WriteAllText(Cq.OnDisk(local), text);
        cq.Connector.CRXNodeCheckin(cq.Session, cq.FileList(cq.LocalCopy(nodePath)), label, nodePath);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DownloadWithDependentsFetchesThemRelativeToTheFilesFolder(bool packages)
    {
        using var cq = new Cq(packages);
        UploadMap(cq);
        // Download returns the map's local path. Both dependents, including the one reached
        // through ../shared, are fetched read-only to WorkingDir plus their server paths, and none
        // is reported missing.
        Assert.Equal(cq.WorkingDir + Guide, Cq.OnDisk(cq.Connector.CRXNodeDownloadDependents(cq.Session, Guide)));
        AssertCopies(cq, cq.WorkingDir, Guide, "/content/dam/maps/topics/intro.dita", "/content/dam/shared/c.dita");
        Assert.True(cq.Connector.IsMissingFileListEmpty());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DownloadReportsADependentThatIsNotOnTheServer(bool packages)
    {
        using var cq = new Cq(packages);
        // Only a.ditamap is uploaded. The download still returns a path and lists
        // /content/dam/gone.dita in the missing-file alert.
        cq.Upload("/content/dam", cq.LocalFile("a.ditamap", "<map/>") + "|gone.dita");
        Assert.NotNull(cq.Connector.CRXNodeDownloadDependents(cq.Session, "/content/dam/a.ditamap"));
        Assert.Contains("/content/dam/gone.dita", cq.Connector.GetMissingFileAlert());
    }

    [Fact]
    public void OpenReadOnlyInTheViewOnlyFolder()
    {
        using var cq = new Cq();
        UploadMap(cq);
        // The read-only open writes under WorkingDir + "_viewOnly" instead of the working folder,
        // and c.dita is expected there beside the map.
        string dir = cq.WorkingDir + "_viewOnly";
        Assert.Equal(dir + Guide, Cq.OnDisk(cq.Connector.CRXNodeOpenReadOnly(cq.Session, Guide, true)));
        AssertCopies(cq, dir, Guide, "/content/dam/shared/c.dita");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ShowVersionListsTheLiveNodeAndEachVersion(bool packages)
    {
        using var cq = new Cq(packages);
        UploadMap(cq);
        CheckIn(cq, Guide, "<map>1</map>", "first");
        CheckIn(cq, Guide, "<map>2</map>", "second");
        var rows = XDocument.Load(Cq.OnDisk(cq.Connector.CRXNodeShowVersion(cq.Session, Guide))).Root.Elements("node").ToList();
        // Two check-ins give three rows: latest for the live node, then 1.0 and 1.1.
        Assert.Equal(new[] { "latest", "1.0", "1.1" }, rows.Select(r => (string)r.Attribute("version")));
        // The package gives the check-in comment, WebDAV the label: both are the check-in's label.
        Assert.Equal(new[] { "first", "second" }, rows.Skip(1).Select(r => (string)r.Attribute("versionlabel")));
        // Each version row must have a non-empty createdon.
        Assert.All(rows.Skip(1), r => Assert.False(string.IsNullOrEmpty((string)r.Attribute("createdon"))));
    }

    [Fact]
    public void DownloadVersionWritesThatVersionBesideTheFile()
    {
        using var cq = new Cq();
        UploadMap(cq);
        CheckIn(cq, Guide, "<map>1</map>", "first");
        CheckIn(cq, Guide, "<map>2</map>", "second");
        // Version 1.0 holds the first check-in's text.
        Assert.Equal("<map>1</map>", File.ReadAllText(Cq.OnDisk(cq.Connector.CRXNodeDownloadVersion(cq.Session, Guide, "1.0"))));
        string latest = cq.Connector.CRXNodeDownloadVersion(cq.Session, Guide, "latest");
        // latest is written beside the working copy, with "_latest" appended to the file name.
        Assert.Equal(cq.WorkingDir + Guide + "_latest", Cq.OnDisk(latest));
        Assert.Equal("<map>2</map>", File.ReadAllText(Cq.OnDisk(latest)));
        // A version name that does not exist gives null.
        Assert.Null(cq.Connector.CRXNodeDownloadVersion(cq.Session, Guide, "9.9"));
    }

    [Fact]
    public void CheckinKeepsANameAndLabelOutsideAscii()
    {
        using var cq = new Cq();
        const string Cafe = "/content/dam/café.dita";
        cq.Upload("/content/dam", cq.LocalFile("café.dita"));
        // The non-ASCII name and label must survive the round trip: café.dita gets the new
        // content, and the last version row's label is première.
        CheckIn(cq, Cafe, "<t>2</t>", "première");
        Assert.Equal("<t>2</t>", cq.Text(Cafe));
        var rows = XDocument.Load(Cq.OnDisk(cq.Connector.CRXNodeShowVersion(cq.Session, Cafe))).Root.Elements("node");
        Assert.Equal("première", (string)rows.Last().Attribute("versionlabel"));
    }

    [Fact]
    public void DependentThatCannotBeWrittenIsReported()
    {
        using var cq = new Cq();
        UploadMap(cq);
        // A file stands where the dependent's local folder belongs.
        Directory.CreateDirectory(cq.WorkingDir + "/content/dam/maps");
        // Because topics is a file, intro.dita cannot be written under it. The download still
        // returns the map's path and reports the failure with a "Download failed:" prefix.
        File.WriteAllText(cq.WorkingDir + "/content/dam/maps/topics", "");
        Assert.Equal(cq.WorkingDir + Guide, Cq.OnDisk(cq.Connector.CRXNodeDownloadDependents(cq.Session, Guide)));
        Assert.Contains("Download failed: /content/dam/maps/topics/intro.dita", cq.Connector.GetMissingFileAlert());
    }

    [Fact]
    public void NodeThatDoesNotExistGivesNullAndWritesNothing()
    {
        using var cq = new Cq();
        const string none = "/content/dam/none.dita";
        // Each fetch call returns null for a node that does not exist.
        Assert.Null(cq.Connector.CRXNodeDownload(cq.Session, none));
        Assert.Null(cq.Connector.CRXNodeDownloadDependents(cq.Session, none));
        Assert.Null(cq.Connector.CRXNodeOpenReadOnly(cq.Session, none, true));
        Assert.Null(cq.Connector.CRXNodeDownloadVersion(cq.Session, none, "latest"));
        Assert.Null(cq.Connector.CRXNodeShowVersion(cq.Session, none));
        // No file is created anywhere under the user area.
        Assert.Empty(Directory.GetFiles(cq.UserArea, "*", SearchOption.AllDirectories));
    }

    /// <summary>
    /// Year 2100 makes the local copy newer than the uploaded node, so the download keeps "local".
    /// Year 2000 makes it older, so the server's "server" replaces it.
    /// </summary>
    [Theory]
    [InlineData(2100, "local")]
    [InlineData(2000, "server")]
    public void LocalCopyNewerThanTheServersIsNotFetchedAgain(int year, string expected)
    {
        using var cq = new Cq();
        cq.Upload("/content/dam", cq.LocalFile("a.txt", "server"));
        string disk = cq.WorkingDir + "/content/dam/a.txt";
        Directory.CreateDirectory(Path.GetDirectoryName(disk));
        File.WriteAllText(disk, "local");
        File.SetLastWriteTimeUtc(disk, new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        Assert.Equal(disk, Cq.OnDisk(cq.Connector.CRXNodeDownload(cq.Session, "/content/dam/a.txt")));
        Assert.Equal(expected, File.ReadAllText(disk));
    }

    [Fact]
    public void LocalAndServerPathsFollowTheWorkingFolder()
    {
        using var cq = new Cq();
        cq.Upload("/content/dam", cq.LocalFile("a.txt", "server"));
        var c = cq.Connector;
        string node = "/content/dam/a.txt";
        // CQNodeGetLocalFilePath gives the node's copy in the working folder.
        // CMSNodeCheckinGetNode returns the same path for an existing node and null for one not on
        // the server.
        string local = c.CQNodeGetLocalFilePath(cq.Session, node);
        Assert.Equal(cq.WorkingDir + node, Cq.OnDisk(local));
        Assert.Equal(local, c.CMSNodeCheckinGetNode(cq.Session, node));
        Assert.Null(c.CMSNodeCheckinGetNode(cq.Session, "/content/dam/b.txt"));
        // CQNodeGetServerPathFromLocalPath reverses LocalCopy.
        Assert.Equal(node, c.CQNodeGetServerPathFromLocalPath(cq.Session, cq.LocalCopy(node)));
        // The node is downloaded first so that DeleteLocalFile has a file to remove.
        c.CRXNodeDownload(cq.Session, node);
        CQConnectorInterface.DeleteLocalFile(local, cq.Session);
        Assert.False(File.Exists(Cq.OnDisk(local)));
    }
}
