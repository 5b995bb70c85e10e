using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Review comments, batch operations on marked nodes, reports and settings.</summary>
public class ReviewBatchSettingsTests
{
    // a.ditamap refers to b.dita, which refers to c.dita; all three go to /content/dam.
    static void PutChain(Cq cq)
    {
        string Win(string name, string text) => cq.Local + "\\" + Path.GetFileName(cq.LocalFile(name, text));
        Assert.NotNull(cq.Upload("/content/dam", Win("a.ditamap", "<map><topicref href=\"b.dita\"/></map>"),
            Win("b.dita", "<topic id=\"b\"><xref href=\"c.dita\"/></topic>"), Win("c.dita", "<topic id=\"c\"/>")));
    }

    // The local copy of a server file, Windows-style under the session's working folder.
    static string LocalOf(Cq cq, string nodePath) => cq.UserArea + "\\" + cq.Session + nodePath.Replace('/', '\\');

    [Fact]
    public void ReviewCommentsGoToTheServerFileOfALocalCopy()
    {
        using var cq = new Cq();
        PutChain(cq);
        var c = cq.Connector;
        string file = LocalOf(cq, "/content/dam/b.dita");
        Assert.Equal(0, c.CQIsUnderReview(cq.Session, file));
        Assert.True(c.CQStartReviewComments(cq.Session, file));
        Assert.Equal(1, c.CQIsUnderReview(cq.Session, file));
        Assert.True(c.CQAddReviewComment(cq.Session, file, "Typo here"));
        Assert.True(c.CQAddReviewReply(cq.Session, file, "1", "Fixed"));
        Assert.True(c.CQCommentStatusChange(cq.Session, file, "1", "closed"));
        string comments = c.CQGetReviewComments(cq.Session, file);
        Assert.Contains("\"comment\":\"Typo here\"", comments);
        Assert.Contains("\"status\":\"closed\"", comments);
        Assert.Contains("\"reply\":\"Fixed\"", comments);
        Assert.Equal("[]", c.CQGetReviewComments(cq.Session, LocalOf(cq, "/content/dam/c.dita")));
    }

    [Theory]
    [InlineData("{area}\\{s}\\content\\dam\\none.dita")]
    [InlineData("/elsewhere\\{s}\\content\\dam\\b.dita")]
    public void ReviewMapsOnlyFilesInTheUserArea(string local)
    {
        using var cq = new Cq();
        PutChain(cq);
        string file = local.Replace("{area}", cq.UserArea).Replace("{s}", cq.Session);
        Assert.False(cq.Connector.CQStartReviewComments(cq.Session, file));
        Assert.Equal(0, cq.Connector.CQIsUnderReview(cq.Session, file));
        if (local.StartsWith("/elsewhere")) Assert.Equal("", cq.Connector.CQGetReviewComments(cq.Session, file));
    }

    [Fact]
    public void BatchChecksOutWritableMarksDownloadsReadOnlyOnesAndCancelsAll()
    {
        using var cq = new Cq();
        PutChain(cq);
        var c = cq.Connector;
        c.CQMarkNodeForOperation(cq.Session, "/content/dam/a.ditamap", false, false);
        c.CQMarkNodeForOperation(cq.Session, "/content/dam/c.dita", true, false);
        Assert.True(c.CQCheckoutAndDownloadAllNodes(cq.Session, false));
        Assert.Equal("admin", cq.Server.GetLockOwner("/content/dam/a.ditamap"));
        Assert.Null(cq.Server.GetLockOwner("/content/dam/c.dita"));
        Assert.True(new FileInfo(Cq.OnDisk(LocalOf(cq, "/content/dam/c.dita"))).IsReadOnly);
        Assert.Equal(new[] { "/content/dam/a.ditamap", "/content/dam/c.dita" }, CQConnectorInterface.GetNewNodeSetAsStringList().OrderBy(p => p));
        Assert.True(c.IsMissingFileListEmpty());
        Assert.True(c.CQCancelCheckoutAllNodes(cq.Session, false, false));
        Assert.Null(cq.Server.GetLockOwner("/content/dam/a.ditamap"));
    }

    [Fact]
    public void BatchDownloadFetchesMarksWithTheirDependents()
    {
        using var cq = new Cq();
        PutChain(cq);
        cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/a.ditamap", true, true);
        Assert.True(cq.Connector.CQDownloadAllNodes(cq.Session));
        Assert.Equal("<topic id=\"c\"/>", File.ReadAllText(Cq.OnDisk(LocalOf(cq, "/content/dam/c.dita"))));
        Assert.Null(cq.Server.GetLockOwner("/content/dam/a.ditamap"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PackageChecksReflectTheServerPackages(bool packages)
    {
        using var cq = new Cq(packages);
        Assert.Equal(packages, CQConnectorInterface.CQIsCustomPackageInstalled(cq.Session));
        Assert.Equal(packages, cq.Connector.CQShouldIgnoreLockTokens(cq.Session, "/content/dam"));
    }

    // A missing mark is reported until ClearRenterantData drops it with the marks; then nothing is marked.
    [Fact]
    public void MissingMarkIsReportedUntilClearedAndAnEmptyBatchDoesNothing()
    {
        using var cq = new Cq();
        var c = cq.Connector;
        c.CQMarkNodeForOperation(cq.Session, "/content/dam/none.dita", false, false);
        c.CQCheckoutAndDownloadAllNodes(cq.Session, false);
        Assert.False(c.IsMissingFileListEmpty());
        Assert.Equal("/content/dam/none.dita\n", c.GetMissingFileAlert());
        c.ClearRenterantData();
        Assert.True(c.IsMissingFileListEmpty());
        Assert.False(c.CQCheckoutAndDownloadAllNodes(cq.Session, false));
        Assert.False(c.CQDownloadAllNodes(cq.Session));
        Assert.False(c.CQCancelCheckoutAllNodes(cq.Session, false, false));
        Assert.Empty(CQConnectorInterface.GetNewNodeSetAsStringList());
        Assert.True(c.IsMissingFileListEmpty());
    }

    // A dependent fetched by one batch download counts as processed until the cache is cleared.
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void ProcessedCacheKeepsADependentFromBeingFetchedAgain(bool clearCache, bool fetched)
    {
        using var cq = new Cq();
        PutChain(cq);
        cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/a.ditamap", true, true);
        cq.Connector.CQDownloadAllNodes(cq.Session);
        string b = Cq.OnDisk(LocalOf(cq, "/content/dam/b.dita"));
        File.Delete(b);
        cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/b.dita", true, false);
        if (clearCache) cq.Connector.ClearProcessedCacheForConnector();
        cq.Connector.CQDownloadAllNodes(cq.Session);
        Assert.Equal(fetched, File.Exists(b));
    }

    [Theory]
    [InlineData(true, 2)]
    [InlineData(false, 3)]
    public void ResolveLevelOneDepLimitsTheDependentsLookup(bool levelOne, int count)
    {
        using var cq = new Cq();
        PutChain(cq);
        cq.Connector.setResolveLevelOneDep(levelOne);
        try
        {
            Assert.Equal(count, CQConnectorInterface.CheckandGetFMDependants(cq.Session, "/content/dam/a.ditamap").value.size());
        }
        finally { cq.Connector.setResolveLevelOneDep(false); }
    }

    [Fact]
    public void ExplicitLockMenusLetABatchCheckoutFetchWithoutLocking()
    {
        using var cq = new Cq();
        PutChain(cq);
        cq.Connector.SetExplicitLockUnlockMenus(true);
        try
        {
            cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/c.dita", false, false);
            Assert.True(cq.Connector.CQCheckoutAndDownloadAllNodes(cq.Session, false));
            Assert.Null(cq.Server.GetLockOwner("/content/dam/c.dita"));
            Assert.False(new FileInfo(Cq.OnDisk(LocalOf(cq, "/content/dam/c.dita"))).IsReadOnly);
        }
        finally { cq.Connector.SetExplicitLockUnlockMenus(false); }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SetLoggingDecidesWhetherDebugEntriesAreWritten(bool logging)
    {
        using var cq = new Cq();
        var c = cq.Connector;
        string dir = Directory.CreateDirectory(Cq.OnDisk(c.GetCQApplicationDataDir())).FullName, marker = "/m" + Guid.NewGuid().ToString("N");
        try
        {
            Assert.True(c.CreateCRXSession("log" + cq.Session, cq.Url, "admin", "admin", "crx.default", cq.UserArea, true, false, false));
            c.SetLogging(logging);
            c.PathExist(cq.Session, marker);
            // Worker threads log each upload task while the calling thread logs too; no entry is lost.
            cq.Upload("/content/dam", Enumerable.Range(0, 40).Select(i => cq.Local + "\\" + Path.GetFileName(cq.LocalFile("t" + i + ".dita", "<t/>"))).ToArray());
            string log = string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText));
            Assert.Equal(logging, log.Contains(marker));
            Assert.Equal(logging ? 40 : 0, log.Split("{RunInternal} CQUploadTask").Length - 1);
        }
        finally { c.SetLogging(true); CQConnectorUtil.SetDebugLogOnOrOff(false); Directory.Delete(dir, true); }
    }
}
