/*
 * Drives the connector the way a host program does. It opens sessions, browses folders and reads
 * node information against a test server. Helpers upload small topic files and load a folder
 * listing's XML into node elements. Most tests assert on the attributes of that listing or on the
 * results of single calls. Listing options such as sorting and DAM-only filtering are set on the
 * connector before the listing is read.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>Session, browsing and node information as the host calls them.</summary>
public class SessionBrowseTests
{
    // Uploads text files into a server folder; the connector wants Windows-style local paths.
    static void Put(Cq cq, string folder, params string[] names) =>
        Assert.NotNull(cq.Upload(folder, names.Select(n => cq.LocalFile(n, "<topic id=\"t\"/>")).ToArray()));

    /// <summary>
    /// GetChildrenNode writes the listing to a file and returns its name, and each child becomes
    /// one node element.
    /// </summary>
    static XElement[] Listing(Cq cq, string folder) =>
        XDocument.Load(Cq.OnDisk(cq.Connector.GetChildrenNode(cq.Session, folder))).Root.Elements("node").ToArray();

    [Fact]
    public void StartProgramLogsInToTheGivenServer()
    {
        using var cq = new Cq();
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // The test assembly runs as a program with its arguments: cqserver, the URL, the user, the
        // password and crx.default. ReadToEnd waits until the program closes its output.
        foreach (var arg in new[] { typeof(CQConnectorTest).Assembly.Location, "cqserver", cq.Url, "admin", "admin", "crx.default" })
            start.ArgumentList.Add(arg);
        using var program = System.Diagnostics.Process.Start(start);
        Assert.Contains("Connection succeeded", program.StandardOutput.ReadToEnd());
    }

    [Theory]
    [InlineData(true, "1.0")]
    [InlineData(false, null)]
    public void CustomPackageVersionComesFromThePackageList(bool packages, string version)
    {
        // With the package list present the installed version is 1.0, and without it the version
        // is null.
        using var cq = new Cq(packages);
        Assert.Equal(version, MyHttpClient.GetCustomPackageInstalledVersion(cq.Session));
    }

    [Fact]
    public void SessionLogsInRefreshesAndLogsOut()
    {
        using var cq = new Cq();
        var c = cq.Connector;
        Assert.True(Directory.Exists(cq.WorkingDir));
        // A wrong password makes the login return false.
        Assert.False(c.CreateCRXSession("bad", cq.Url, "admin", "wrong", "crx.default", cq.UserArea, false, false, false));
        // The working folder is made before the login is tried.
        Assert.True(Directory.Exists(Path.Combine(cq.UserArea, "bad")));
        // A second session opens under a new name for the user bob.
        Assert.True(cq.Login("p" + cq.Session, "bob"));
        Assert.True(c.CheckIfServerIsRunning(cq.Url));
        // Nothing listens on port 1, so the check fails.
        Assert.False(c.CheckIfServerIsRunning("http://127.0.0.1:1/crx/server"));
        Assert.True(c.CRXNodeRefresh(cq.Session, "/content/dam"));
        Assert.False(c.CRXNodeRefresh(cq.Session, "/content/dam/none"));
        c.CRXSessionLogout(cq.Session);
        // After logout the session answers false even for a path that exists.
        Assert.False(c.CRXIsNode(cq.Session, "/content/dam"));
    }

    [Fact]
    public void BrowseListsChildrenSortedAndTyped()
    {
        using var cq = new Cq();
        Assert.Equal("/content/dam/m", cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "m", false));
        Put(cq, "/content/dam", "z.dita", "B.txt");
        // Sorting must be on before the listing is built. Folders are not put first: m sits
        // between the files by name.
        cq.Connector.SetSortChildren(true);
        var nodes = Listing(cq, "/content/dam");
        // A folder has filetype General, iscontainer True and an empty version. A file takes its
        // extension as filetype, and its version is Latest.
        Assert.Equal(new[] { "B.txt|File|txt|False|Latest", "m|Folder|General|True|", "z.dita|File|dita|False|Latest" },
            nodes.Select(n => string.Join("|", (string)n.Attribute("name"), (string)n.Attribute("type"), (string)n.Attribute("filetype"),
                (string)n.Attribute("iscontainer"), (string)n.Attribute("version"))));
        Assert.Equal("/content/dam/z.dita", (string)nodes[2].Attribute("serverpath"));
    }

    [Fact]
    public void NodeInformationShowsPropertiesAndAssetMetadata()
    {
        using var cq = new Cq();
        Put(cq, "/content/dam", "a.dita");
        // The properties dump includes the jcr:uuid that the server holds for the node.
        string props = File.ReadAllText(Cq.OnDisk(cq.Connector.CRXNodeShowProperties(cq.Session, "/content/dam/a.dita")));
        Assert.Contains((string)cq.Server.GetProperty("/content/dam/a.dita", "jcr:uuid"), props);
        string meta = File.ReadAllText(Cq.OnDisk(cq.Connector.CRXNodeShowMetadata(cq.Session, "/content/dam/a.dita")));
        Assert.Contains("\"dc:title\":\"a.dita\"", meta);
        // Metadata for a node that does not exist gives null.
        Assert.Null(cq.Connector.CRXNodeShowMetadata(cq.Session, "/content/none.dita"));
    }

    // Root children: content (sling:OrderedFolder), home (rep:AuthorizableFolder), jcr:system (rep:system).
    [Theory]
    [InlineData(false, null, "content:Folder home:Folder jcr:system:General")]
    [InlineData(true, null, "content:Folder")]
    [InlineData(true, "/var", "")]
    public void ListingTypesNodesAndKeepsOnlyDamContentWhenAsked(bool damOnly, string damFolders, string expected)
    {
        using var cq = new Cq();
        cq.Connector.SetSortChildren(true);
        cq.Connector.SetShowDamFilesOnly(damOnly, damFolders);
        Assert.Equal(expected, string.Join(" ", Listing(cq, "/").Select(n => n.Attribute("name").Value + ":" + n.Attribute("type").Value)));
    }

    [Fact]
    public void MissingPathGivesNullWithReason()
    {
        using var cq = new Cq();
        Assert.Null(cq.Connector.GetChildrenNode(cq.Session, "/content/none"));
        // The error message names the path that was not found.
        Assert.Contains("/content/none", cq.Connector.GetErrorMessage());
        Assert.False(cq.Connector.CRXIsNode(cq.Session, "/content/none"));
        Assert.False(cq.Connector.PathExist(cq.Session, "/content/none"));
        Assert.True(cq.Connector.PathExist(cq.Session, "/content/dam"));
    }

    [Fact]
    public void NodeQueriesTellDamTypeParentAndWhoHoldsTheLock()
    {
        using var cq = new Cq();
        var c = cq.Connector;
        Put(cq, "/content/dam", "a.dita");
        Assert.True(cq.Login("bob" + cq.Session, "bob"));
        // bob takes the lock in his own session, so the admin session sees the file checked out,
        // though not by itself.
        Assert.True(c.LockNode("bob" + cq.Session, "/content/dam/a.dita"));
        Assert.True(c.IsNodeIsCheckedOut(cq.Session, "/content/dam/a.dita"));
        Assert.True(c.CutIsNotAllowedOnNode(cq.Session, "/content/dam"));
        Assert.False(c.IsNodeIsCheckedOutByCurrentUser(cq.Session, "/content/dam/a.dita"));
        var node = Listing(cq, "/content/dam").Single(n => (string)n.Attribute("name") == "a.dita");
        // The listing attributes agree with the two calls above.
        Assert.Equal("True|False", node.Attribute("ischeckedout").Value + "|" + node.Attribute("isCheckedOutByCurrentUser").Value);
        Assert.True(c.CRXIsNodeDamAsset(cq.Session, "/content/dam/a.dita"));
        Assert.False(c.CRXIsNodeDamAsset(cq.Session, "/home"));
        Assert.True(c.CQNodeSupportsDamAsset(cq.Session, "/content/dam"));
        Assert.Equal("/content/dam", c.CQGetParentNode(cq.Session, "/content/dam/a.dita"));
    }
}
