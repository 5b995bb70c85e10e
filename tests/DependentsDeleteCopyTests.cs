/*
 * Covers dependent listing, delete, copy and move on a docs folder built by Docs. Its three
 * uploaded files form a chain guide -> intro -> deep that loops back to guide, and guide also
 * names gone.dita, which is never uploaded. Each file's content is its own relative path, so a
 * copied or moved node is identified by the text found at the destination. Shown reads the XML
 * file written by CRXNodeShowDependents and sorts its nodes by name, so the assertions don't
 * depend on listing order.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>Show dependents, delete, copy and move, and the rules they rest on.</summary>
public class DependentsDeleteCopyTests
{
    /// <summary>
    /// Each dependent path is resolved against the folder of the file that names it: sub/deep.dita
    /// named by topics/intro.dita gives topics/sub/deep.dita.
    /// </summary>
    const string Guide = "/content/dam/docs/guide.ditamap", Intro = "/content/dam/docs/topics/intro.dita",
        Deep = "/content/dam/docs/topics/sub/deep.dita";

    /// <summary>
    /// Uploads guide -> topics/intro.dita, topics/gone.dita (never uploaded); intro -> sub/deep.dita;
    /// deep -> ../../guide.ditamap, which closes a cycle.
    /// </summary>
    static Cq Docs(bool packages = true)
    {
        var cq = new Cq(packages);
        // Creates the docs folder that the upload below targets.
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", false);
        // For example, topics/intro.dita is written holding the text "topics/intro.dita".
        string File(string rel) => cq.LocalFile(rel, rel);
        // deep's ../../guide.ditamap climbs from topics/sub back to docs, which closes the cycle.
        // gone.dita has no file entry, so it never reaches the server.
        cq.Upload("/content/dam/docs", File("guide.ditamap") + "|topics/intro.dita|topics/gone.dita",
            File("topics/intro.dita") + "|sub/deep.dita", File("topics/sub/deep.dita") + "|../../guide.ditamap");
        return cq;
    }

    /// <summary>name -> serverpath of the nodes in a show-dependents file.</summary>
    static (string Name, string Path)[] Shown(Cq cq, string path, bool all) =>
        XDocument.Load(Cq.OnDisk(cq.Connector.CRXNodeShowDependents(cq.Session, path, all))).Root.Elements("node")
            .Select(n => ((string)n.Attribute("name"), (string)n.Attribute("serverpath"))).OrderBy(n => n.Item1).ToArray();

    [Fact]
    public void ShowDependentsListsOneLevelWithTheMissingOneMarked()
    {
        using var cq = Docs(packages: false);
        // The missing-file message becomes the serverpath shown for gone.dita. Only Guide's direct
        // dependents appear because Shown is called with false.
        cq.Connector.SetMissingFileMessage("(not on server)");
        Assert.Equal(new[] { ("gone.dita", "(not on server)"), ("intro.dita", Intro) }, Shown(cq, Guide, false));
        Assert.True(cq.Connector.CRXNodeContainsFMDependents(cq.Session, Guide));
        // A folder has no dependents, while the map has some.
        Assert.False(cq.Connector.CRXNodeContainsFMDependents(cq.Session, "/content/dam/docs"));
        // Given a dependent's name without its extension, CQGetMissingNodePath returns a server
        // path only when that dependent is missing. For the existing intro it returns null.
        Assert.Equal("/content/dam/docs/topics/gone.dita", cq.Connector.CQGetMissingNodePath(cq.Session, Guide, "gone"));
        Assert.Null(cq.Connector.CQGetMissingNodePath(cq.Session, Guide, "intro"));
    }

    [Fact]
    public void AllDependentsFollowDotDotPathsAndStopAtTheCycleWithoutTheStartNode()
    {
        using var cq = Docs(packages: false);
        // Starting at Deep with all levels: guide is reached through ../../, then intro and gone
        // through guide. Deep is reached again through intro but is not listed itself, and no name
        // is listed twice.
        var shown = Shown(cq, Deep, true);
        Assert.Equal(new[] { "gone.dita", "guide.ditamap", "intro.dita" }, shown.Select(n => n.Name));
        Assert.Contains(("guide.ditamap", Guide), shown);
    }

    [Fact]
    public void ANodeListsEachDependentOnceHoweverOftenItIsAskedOrReloaded()
    {
        using var cq = Docs();
        Assert.True(cq.Connector.LockNode(cq.Session, Guide));
        // The CQNode for Guide, built directly for admin, sees admin's lock. Asking for dependents
        // twice, and again after forceInit reloads the node once the lock is gone, must give the
        // same count each time.
        var node = new CQNode(cq.Session, null, Guide, "admin");
        Assert.True(node.isCheckedOutByCurrentUser());
        int count = node.getFmDependents().size();
        Assert.Equal(count, node.getFmDependents().size());
        Assert.True(cq.Connector.UnlockNode(cq.Session, Guide));
        node.forceInit();
        Assert.False(node.isCheckedOutByCurrentUser());
        Assert.Equal(count, node.getFmDependents().size());
    }

    [Fact]
    public void DeleteWithDependentsRemovesThemAll()
    {
        using var cq = Docs();
        // Deleting Deep with its dependents follows the cycle and removes all three files. The sub
        // folder that held Deep remains.
        Assert.True(cq.Connector.CRXNodeDelete(cq.Session, Deep, true));
        Assert.False(cq.Server.Exists(Guide) || cq.Server.Exists(Intro) || cq.Server.Exists(Deep));
        Assert.True(cq.Server.Exists("/content/dam/docs/topics/sub"));
        // Deleting a path that does not exist still returns true.
        Assert.True(cq.Connector.CRXNodeDelete(cq.Session, "/content/dam/nothere", false));
    }

    [Theory]
    [InlineData(true, "Check file permissions, and lock status.")]
    [InlineData(false, "Check permissions, and lock status.")]
    public void DeleteWithAFileLockedByAnotherUserInTheWayIsRefused(bool includeDependents, string message)
    {
        using var cq = Docs();
        Assert.True(cq.Login("b" + cq.Session, "bob"));
        // With Intro locked by bob, deleting Guide fails whether or not dependents are included.
        // Nothing is removed, and the error text depends on that flag.
        Assert.True(cq.Connector.LockNode("b" + cq.Session, Intro));
        Assert.False(cq.Connector.CRXNodeDelete(cq.Session, Guide, includeDependents));
        Assert.True(cq.Server.Exists(Guide) && cq.Server.Exists(Intro) && cq.Server.Exists(Deep));
        Assert.Equal(message, cq.Connector.GetErrorMessage());
    }

    [Fact]
    public void CopyKeepsTheSource()
    {
        using var cq = Docs();
        // With the last argument false the node is copied, and the copy holds guide's text
        // "guide.ditamap".
        Assert.True(cq.Connector.CRXCopyNode(cq.Session, Guide, "/content/dam/copy.ditamap", false));
        Assert.Equal("guide.ditamap", cq.Text("/content/dam/copy.ditamap"));
        Assert.True(cq.Server.Exists(Guide));
    }

    [Fact]
    public void MoveTakesTheSubtreeAway()
    {
        using var cq = Docs();
        // With true the call moves the node: the whole topics subtree appears under
        // /content/dam/moved and Intro is gone from its old place.
        Assert.True(cq.Connector.CRXCopyNode(cq.Session, "/content/dam/docs/topics", "/content/dam/moved", true));
        Assert.Equal("topics/sub/deep.dita", cq.Text("/content/dam/moved/sub/deep.dita"));
        Assert.False(cq.Server.Exists(Intro));
    }

    [Fact]
    public void CopyOntoAnExistingNodeIsRefusedWithTheServersReason()
    {
        using var cq = Docs();
        // Copying onto Intro fails, GetErrorMessage carries the server's "destination exists"
        // reason, and Intro's content is unchanged.
        Assert.False(cq.Connector.CRXCopyNode(cq.Session, Guide, Intro, false));
        Assert.Contains("destination exists", cq.Connector.GetErrorMessage());
        Assert.Equal("topics/intro.dita", cq.Text(Intro));
    }
}
