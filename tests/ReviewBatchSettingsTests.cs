/*
 * Covers review comments, batch operations on marked nodes, how deep dependents are resolved,
 * explicit lock menus and debug logging. PutChain uploads three files with no '|' dependents, so
 * links between them come only from href attributes in their content, giving a -> b -> c under
 * /content/dam. Batch tests mark nodes with CQMarkNodeForOperation and then run one of the
 * all-nodes calls. Missing-file reports and the processed cache outlast a batch call until they
 * are cleared. Connector settings changed by a test are put back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>Review comments, batch operations on marked nodes, reports and settings.</summary>
public class ReviewBatchSettingsTests
{
    // a.ditamap refers to b.dita, which refers to c.dita; all three go to /content/dam.
    static void PutChain(Cq cq)
    {
        // The dependents come from the topicref and xref hrefs, which the ResolveLevelOneDep test
        // relies on to see b and c.
        Assert.NotNull(cq.Upload("/content/dam", cq.LocalFile("a.ditamap", "<map><topicref href=\"b.dita\"/></map>"),
            cq.LocalFile("b.dita", "<topic id=\"b\"><xref href=\"c.dita\"/></topic>"), cq.LocalFile("c.dita", "<topic id=\"c\"/>")));
    }

    [Fact]
    public void ReviewCommentsGoToTheServerFileOfALocalCopy()
    {
        using var cq = new Cq();
        PutChain(cq);
        var c = cq.Connector;
        // Review calls take the local copy's Windows path, and the connector maps it back to the
        // server node.
        string file = cq.LocalCopy("/content/dam/b.dita");
        Assert.True(c.CQStartReviewComments(cq.Session, file));
        Assert.Equal(1, c.CQIsUnderReview(cq.Session, file));
        Assert.True(c.CQAddReviewComment(cq.Session, file, "Typo here"));
        // The reply and the status change both refer to the comment as "1".
        Assert.True(c.CQAddReviewReply(cq.Session, file, "1", "Fixed"));
        Assert.True(c.CQCommentStatusChange(cq.Session, file, "1", "closed"));
        // The comment, the reply and the closed status appear as JSON fields in
        // CQGetReviewComments.
        string comments = c.CQGetReviewComments(cq.Session, file);
        Assert.Contains("\"comment\":\"Typo here\"", comments);
        Assert.Contains("\"status\":\"closed\"", comments);
        Assert.Contains("\"reply\":\"Fixed\"", comments);
    }

    [Theory]
    [InlineData("{area}\\{s}\\content\\dam\\none.dita")]
    [InlineData("/elsewhere\\{s}\\content\\dam\\b.dita")]
    public void ReviewMapsOnlyFilesInTheUserArea(string local)
    {
        using var cq = new Cq();
        PutChain(cq);
        // One path is in the user area but names a node not on the server. The other has the
        // session and node path but lies outside the user area. Each makes CQStartReviewComments
        // return false.
        string file = local.Replace("{area}", cq.UserArea).Replace("{s}", cq.Session);
        Assert.False(cq.Connector.CQStartReviewComments(cq.Session, file));
    }

    [Fact]
    public void BatchChecksOutWritableMarksDownloadsReadOnlyOnesAndCancelsAll()
    {
        using var cq = new Cq();
        PutChain(cq);
        var c = cq.Connector;
        // a.ditamap is marked with the first flag false and c.dita with it true. The batch locks
        // only a and fetches c unlocked and read-only.
        c.CQMarkNodeForOperation(cq.Session, "/content/dam/a.ditamap", false, false);
        c.CQMarkNodeForOperation(cq.Session, "/content/dam/c.dita", true, false);
        Assert.True(c.CQCheckoutAndDownloadAllNodes(cq.Session, false));
        Assert.Equal("admin", cq.Server.GetLockOwner("/content/dam/a.ditamap"));
        Assert.Null(cq.Server.GetLockOwner("/content/dam/c.dita"));
        Assert.True(new FileInfo(Cq.OnDisk(cq.LocalCopy("/content/dam/c.dita"))).IsReadOnly);
        // GetNewNodeSetAsStringList is called on the type and lists both marked nodes after the
        // batch.
        Assert.Equal(new[] { "/content/dam/a.ditamap", "/content/dam/c.dita" }, CQConnectorInterface.GetNewNodeSetAsStringList().OrderBy(p => p));
        Assert.True(c.IsMissingFileListEmpty());
        // Cancelling all nodes releases a's lock.
        Assert.True(c.CQCancelCheckoutAllNodes(cq.Session, false, false));
        Assert.Null(cq.Server.GetLockOwner("/content/dam/a.ditamap"));
    }

    // A missing mark is reported until ClearRenterantData drops it with the marks; then nothing is marked.
    [Fact]
    public void MissingMarkIsReportedUntilClearedAndAnEmptyBatchDoesNothing()
    {
        using var cq = new Cq();
        var c = cq.Connector;
        c.CQMarkNodeForOperation(cq.Session, "/content/dam/none.dita", false, false);
        // Marking a node that is not on the server is reported in the missing-file alert as its
        // path followed by a newline.
        c.CQCheckoutAndDownloadAllNodes(cq.Session, false);
        Assert.False(c.IsMissingFileListEmpty());
        Assert.Equal("/content/dam/none.dita\n", c.GetMissingFileAlert());
        // ClearRenterantData empties the missing list and the marks.
        c.ClearRenterantData();
        Assert.True(c.IsMissingFileListEmpty());
        // With nothing marked, every batch call returns false and the new-node set is empty.
        Assert.False(c.CQCheckoutAndDownloadAllNodes(cq.Session, false));
        Assert.False(c.CQDownloadAllNodes(cq.Session));
        Assert.False(c.CQCancelCheckoutAllNodes(cq.Session, false, false));
        Assert.Empty(CQConnectorInterface.GetNewNodeSetAsStringList());
    }

    // A batch download fetches a mark with its dependents, unlocked; a dependent fetched so counts as processed
    // until the cache is cleared.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BatchDownloadFetchesDependentsOnceUntilTheCacheIsCleared(bool clearCache)
    {
        using var cq = new Cq();
        PutChain(cq);
        // Marking a with both flags true and downloading fetches b and c as well, without locking
        // a.
        cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/a.ditamap", true, true);
        Assert.True(cq.Connector.CQDownloadAllNodes(cq.Session));
        Assert.Equal("<topic id=\"c\"/>", File.ReadAllText(Cq.OnDisk(cq.LocalCopy("/content/dam/c.dita"))));
        Assert.Null(cq.Server.GetLockOwner("/content/dam/a.ditamap"));
        string b = Cq.OnDisk(cq.LocalCopy("/content/dam/b.dita"));
        // b is then deleted locally and marked alone. Without clearing the processed cache, the
        // second download skips b, which was already fetched as a dependent. After
        // ClearProcessedCacheForConnector, b is fetched again.
        File.Delete(b);
        cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/b.dita", true, false);
        if (clearCache) cq.Connector.ClearProcessedCacheForConnector();
        cq.Connector.CQDownloadAllNodes(cq.Session);
        Assert.Equal(clearCache, File.Exists(b));
    }

    [Theory]
    [InlineData(true, "b.dita")]
    [InlineData(false, "b.dita c.dita")]
    public void ResolveLevelOneDepLimitsTheDependentsShown(bool levelOne, string shown)
    {
        using var cq = new Cq();
        PutChain(cq);
        // Level-one resolution lists only a's direct dependent b. When it is off, c is also listed
        // through b.
        cq.Connector.setResolveLevelOneDep(levelOne);
        try
        {
            var nodes = XDocument.Load(Cq.OnDisk(cq.Connector.CRXNodeShowDependents(cq.Session, "/content/dam/a.ditamap", false))).Root.Elements("node");
            Assert.Equal(shown, string.Join(" ", nodes.Select(n => (string)n.Attribute("name")).OrderBy(n => n)));
        }
        finally { cq.Connector.setResolveLevelOneDep(false); }
    }

    [Fact]
    public void ExplicitLockMenusLetABatchCheckoutFetchWithoutLocking()
    {
        using var cq = new Cq();
        PutChain(cq);
        // With explicit lock menus on, the batch checkout leaves c unlocked yet writable.
        cq.Connector.SetExplicitLockUnlockMenus(true);
        try
        {
            cq.Connector.CQMarkNodeForOperation(cq.Session, "/content/dam/c.dita", false, false);
            Assert.True(cq.Connector.CQCheckoutAndDownloadAllNodes(cq.Session, false));
            Assert.Null(cq.Server.GetLockOwner("/content/dam/c.dita"));
            Assert.False(new FileInfo(Cq.OnDisk(cq.LocalCopy("/content/dam/c.dita"))).IsReadOnly);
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
        // The application data folder is created so its log files can be read. The marker is
        // unique, so finding it in the logs ties the entry to this test.
        string dir = Directory.CreateDirectory(Cq.OnDisk(c.GetCQApplicationDataDir())).FullName, marker = "/m" + Guid.NewGuid().ToString("N");
        try
        {
            // The extra session is created with its seventh argument true. SetLogging then decides
            // whether the PathExist call on the marker shows up in that folder's log files.
            Assert.True(c.CreateCRXSession("log" + cq.Session, cq.Url, "admin", "admin", "crx.default", cq.UserArea, true, false, false));
            c.SetLogging(logging);
            c.PathExist(cq.Session, marker);
            string log = string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText));
            Assert.Equal(logging, log.Contains(marker));
        }
        finally { c.SetLogging(true); CQConnectorUtil.SetDebugLogOnOrOff(false); Directory.Delete(dir, true); }
    }
}
