/*
 * Runs the connector's checkout, cancel-checkout, check-in and lock/unlock calls against a fresh
 * CQServer for each test, built through Cq. Each result is checked on the server, through the lock
 * owner, stored content, version names and preference properties, and in the session's working
 * folder on disk. Each test first uploads guide.ditamap with topics/intro.dita as its dependent,
 * so the effect on a dependent can be seen on Intro. Windows-style paths the connector returns are
 * turned into local ones with Cq.OnDisk. Some tests log bob in under a session named "b" plus
 * admin's session, to see how a lock held by another user is treated.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

/// <summary>Checkout, cancel checkout, check-in and lock / unlock, with and without the server packages.</summary>
public class CheckoutCheckinTests
{
    /// <summary>
    /// Intro is the server path the upload in UploadMap gives the map's dependent
    /// topics/intro.dita.
    /// </summary>
    const string Guide = "/content/dam/guide.ditamap", Intro = "/content/dam/topics/intro.dita";

    /// <summary>Uploads a map with one dependent into /content/dam.</summary>
    static void UploadMap(Cq cq)
    {
        // The first file-list entry is the map, with its dependent after the '|' (see
        // Cq.FileElement). Upload returns the main node's server path, so this also checks that
        // the map landed directly under /content/dam.
        Assert.Equal(Guide, cq.Upload("/content/dam", cq.LocalFile("guide.ditamap", "<map/>") + "|topics/intro.dita",
            cq.LocalFile("topics/intro.dita", "<topic id=\"i\"/>")));
    }


    /// <summary>
    /// Plain concatenation works because node paths begin with '/': /content/dam/guide.ditamap
    /// becomes WorkingDir + "/content/dam/guide.ditamap".
    /// </summary>
    static string Disk(Cq cq, string nodePath) => cq.WorkingDir + nodePath;

    static void Edit(Cq cq, string nodePath, string text)
    {
        // Parent folders are created first, so nodes that were never fetched, such as
        // /content/dam/new/extra.dita, can still be written locally.
        Directory.CreateDirectory(Path.GetDirectoryName(Disk(cq, nodePath)));
        File.WriteAllText(Disk(cq, nodePath), text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CheckoutLocksTheNodeAndItsDependentsAndFetchesThemWritable(bool packages)
    {
        using var cq = new Cq(packages);
        UploadMap(cq);
        // Checkout returns the node's local path in Windows form. After OnDisk it must equal Disk,
        // which shows the copy went to the session's working folder.
        Assert.Equal(Disk(cq, Guide), Cq.OnDisk(cq.Connector.CRXNodeCheckout(cq.Session, Guide, true, true)));
        Assert.True(cq.Connector.IsNodeIsCheckedOutByCurrentUser(cq.Session, Guide));
        // Because the third argument was true, the dependent is handled too. Guide and Intro must
        // each carry admin's lock, match the server's bytes and be writable.
        foreach (string p in new[] { Guide, Intro })
        {
            Assert.Equal("admin", cq.Server.GetLockOwner(p));
            Assert.Equal(cq.Server.GetFileContent(p), File.ReadAllBytes(Disk(cq, p)));
            Assert.False(new FileInfo(Disk(cq, p)).IsReadOnly);
        }
        // CRXNodeShowCheckout returns the path of an XML file whose node elements carry
        // serverpath. The paths are sorted here because the listing order is not asserted.
        var listed = XDocument.Load(Cq.OnDisk(cq.Connector.CRXNodeShowCheckout(cq.Session, "/content/dam"))).Root.Elements("node");
        Assert.Equal(new[] { Guide, Intro }, listed.Select(n => (string)n.Attribute("serverpath")).OrderBy(p => p));
    }

    [Fact]
    public void NodeOpenedReadOnlyIsStillCheckedOutAfterwards()
    {
        using var cq = new Cq();
        UploadMap(cq);
        // Opening read-only first leaves a read-only local file.
        Assert.NotNull(cq.Connector.CRXNodeOpenReadOnly(cq.Session, Guide, false));
        Assert.True(new FileInfo(Disk(cq, Guide)).IsReadOnly);
        // A later checkout must still lock the node and clear the read-only flag.
        Assert.NotNull(cq.Connector.CRXNodeCheckout(cq.Session, Guide, false, true));
        Assert.Equal("admin", cq.Server.GetLockOwner(Guide));
        Assert.False(new FileInfo(Disk(cq, Guide)).IsReadOnly);
    }

    [Fact]
    public void ASecondCheckoutLocksWhatTheFirstLeftOrReleased()
    {
        using var cq = new Cq();
        UploadMap(cq);
        // With the third argument false, only Guide is locked and Intro stays free.
        Assert.NotNull(cq.Connector.CRXNodeCheckout(cq.Session, Guide, false, true));
        Assert.Null(cq.Server.GetLockOwner(Intro));
        // Checking out the already-locked Guide again with the third argument true still succeeds,
        // and this time takes Intro's lock.
        Assert.NotNull(cq.Connector.CRXNodeCheckout(cq.Session, Guide, true, true));
        Assert.Equal("admin", cq.Server.GetLockOwner(Intro));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CancelCheckoutUnlocksAndRestoresTheServerCopy(bool packages)
    {
        using var cq = new Cq(packages);
        UploadMap(cq);
        cq.Connector.CRXNodeCheckout(cq.Session, Guide, true, false);
        Edit(cq, Guide, "<map>edited</map>");
        // Cancel drops both locks and overwrites the local edit with the server's <map/>. The file
        // is left read-only again.
        Assert.True(cq.Connector.CRXNodeCancelCheckout(cq.Session, Guide, true, false));
        Assert.Null(cq.Server.GetLockOwner(Guide));
        Assert.Null(cq.Server.GetLockOwner(Intro));
        Assert.Equal("<map/>", File.ReadAllText(Disk(cq, Guide)));
        Assert.True(new FileInfo(Disk(cq, Guide)).IsReadOnly);
    }

    [Fact]
    public void CheckinUnlocksAndUploadsANewFile()
    {
        using var cq = new Cq(packages: false);
        UploadMap(cq);
        cq.Connector.CRXNodeCheckout(cq.Session, Guide, false, false);
        Edit(cq, Guide, "<map>2</map>");
        Edit(cq, "/content/dam/new/extra.dita", "<topic id=\"x\"/>");
        // '+' and '%' have special meaning in URL encoding, so the check-in must keep this name
        // literal for the server path to match.
        Edit(cq, "/content/dam/new/a+b%.dita", "<topic id=\"ab\"/>");
        // Local copies are passed in Windows form: the two new files first and Guide last, with
        // label "rel" and Guide as the node checked in. Each new file appears on the server at the
        // path matching its place in the working folder.
        cq.Connector.CRXNodeCheckin(cq.Session, cq.FileList(cq.LocalCopy("/content/dam/new/extra.dita"), cq.LocalCopy("/content/dam/new/a+b%.dita"),
            cq.LocalCopy(Guide)), "rel", Guide);
        // An empty missing-file list means no file of the check-in was rejected.
        Assert.True(cq.Connector.IsMissingFileListEmpty());
        Assert.Equal("<map>2</map>", cq.Text(Guide));
        Assert.Null(cq.Server.GetLockOwner(Guide));
        Assert.Equal("<topic id=\"x\"/>", cq.Text("/content/dam/new/extra.dita"));
        Assert.Equal("<topic id=\"ab\"/>", cq.Text("/content/dam/new/a+b%.dita"));
    }

    /// <summary>The lock tokens kept in admin's preferences, comma-separated.</summary>
    static string Tokens(Cq cq) =>
        cq.Server.GetProperty("/home/users/a/admin/preferences", "fmPreference") switch { string[] a => string.Join(",", a), var v => v as string ?? "" };

    [Fact]
    public void WithThePackagesLockAndUnlockKeepNoToken()
    {
        // Cq's default turns the server packages on.
        using var cq = new Cq();
        UploadMap(cq);
        Assert.True(cq.Connector.LockNode(cq.Session, Guide));
        Assert.Equal("admin", cq.Server.GetLockOwner(Guide));
        // Locking with the packages on leaves no entry starting with Guide + "::" in admin's
        // fmPreference.
        Assert.DoesNotContain(Guide + "::", Tokens(cq));
        Assert.True(cq.Connector.UnlockNode(cq.Session, Guide));
        Assert.Null(cq.Server.GetLockOwner(Guide));
    }

    [Fact]
    public void EachLockOrUnlockKeepsOrRemovesOnlyItsOwnToken()
    {
        using var cq = new Cq(packages: false);
        UploadMap(cq);
        // Two locks keep two tokens. Unlocking Guide must remove only the entry starting with
        // Guide + "::" and leave Intro's entry in place.
        Assert.True(cq.Connector.LockNode(cq.Session, Guide));
        Assert.True(cq.Connector.LockNode(cq.Session, Intro));
        Assert.True(cq.Connector.UnlockNode(cq.Session, Guide));
        Assert.DoesNotContain(Guide + "::", Tokens(cq));
        Assert.Contains(Intro + "::", Tokens(cq));
        Assert.True(cq.Connector.UnlockNode(cq.Session, Intro));
        Assert.Null(cq.Server.GetLockOwner(Intro));
        // bob's session name is built from admin's, so it is as unique per test as Session.
        string b1 = "b" + cq.Session;
        Assert.True(cq.Login(b1, "bob"));
        Assert.True(cq.Connector.LockNode(cq.Session, Guide));
        Assert.True(cq.Connector.LockNode(b1, Intro));
        // bob cannot unlock the node admin locked: UnlockNode returns false and the lock stays
        // with admin.
        Assert.False(cq.Connector.UnlockNode(b1, Guide));
        Assert.Equal("admin", cq.Server.GetLockOwner(Guide));
    }

    [Fact]
    public void WithoutAPreferencesNodeTheTokenIsKeptInTheEveryonePreferences()
    {
        using var cq = new Cq(packages: false);
        UploadMap(cq);
        string b1 = "b" + cq.Session;
        using var http = new HttpClient();
        // Deleting bob's preferences node over HTTP, as bob with basic auth, removes the node
        // where his tokens would otherwise be kept, before he logs in.
        var delete = new HttpRequestMessage(HttpMethod.Delete, "http://127.0.0.1:" + cq.Server.Port + "/home/users/b/bob/preferences");
        delete.Headers.Authorization = new("Basic", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("bob:bob")));
        Assert.True(http.Send(delete).IsSuccessStatusCode);
        Assert.True(cq.Login(b1, "bob"));
        Assert.True(cq.Connector.LockNode(b1, Guide));
        // The token then goes into the everyone group's preferences, under a property named after
        // the user, and its value starts with the node path and "::".
        Assert.StartsWith(Guide + "::", cq.Server.GetProperty("/home/groups/e/everyone/preferences", "bob") as string);
        Assert.True(cq.Connector.UnlockNode(b1, Guide));
        Assert.Null(cq.Server.GetLockOwner(Guide));
        // Unlocking removes that property again.
        Assert.Null(cq.Server.GetProperty("/home/groups/e/everyone/preferences", "bob"));
    }

    [Fact]
    public void NodeHeldByAnotherUserIsNeitherCheckedOutNorCheckedIn()
    {
        using var cq = new Cq(packages: false);
        UploadMap(cq);
        string b1 = "b" + cq.Session;
        Assert.True(cq.Login(b1, "bob"));
        Assert.True(cq.Connector.LockNode(b1, Guide));
        // Admin's checkout of the node bob holds returns null and adds a "checked out by other
        // user" line to the missing-file alert. Cancel checkout is refused as well.
        Assert.Null(cq.Connector.CRXNodeCheckout(cq.Session, Guide, true, false));
        Assert.Contains("checked out by other user: " + Guide, cq.Connector.GetMissingFileAlert());
        Assert.False(cq.Connector.CRXNodeCancelCheckout(cq.Session, Guide, true, false));
        // Check-in reports a node it may not change only with check-in with dependents on.
        Assert.True(cq.Connector.CreateCRXSession(cq.Session, cq.Url, "admin", "admin", "crx.default", cq.UserArea, false, false, true));
        Edit(cq, Guide, "<map>mine</map>");
        // The check-in is not applied. The local path appears in the alert, no version is created,
        // and the server keeps <map/> and bob's lock.
        cq.Connector.CRXNodeCheckin(cq.Session, cq.FileList(cq.LocalCopy(Guide)), "rel", Guide);
        Assert.Contains(cq.LocalCopy(Guide), cq.Connector.GetMissingFileAlert());
        Assert.Empty(cq.Server.GetVersionNames(Guide));
        Assert.Equal("<map/>", cq.Text(Guide));
        Assert.Equal("bob", cq.Server.GetLockOwner(Guide));
    }
}
