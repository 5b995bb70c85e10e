using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CQStandIn;
using Xunit;

/// <summary>
/// A CQ server stand-in on a free loopback port and one connector logged in to it, with the
/// local files and file lists the host would hand in.
/// </summary>
internal sealed class Cq : IDisposable
{
    internal readonly CQServer Server;
    internal readonly CQConnectorInterface Connector = new CQConnectorInterface();
    internal readonly string Session = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
    internal readonly string UserArea = TestEnvironment.NewFolder("area");
    internal readonly string Local = TestEnvironment.NewFolder("local");

    internal Cq(bool packages = true)
    {
        Server = new CQServer(0, new Dictionary<string, string> { ["admin"] = "admin", ["bob"] = "bob" }, packages).Start();
        Assert.True(Login(Session, "admin"));
    }

    internal string Url => "http://127.0.0.1:" + Server.Port + "/crx/server";

    /// <summary>The session's working folder, userArea\name.</summary>
    internal string WorkingDir => Path.Combine(UserArea, Session);

    internal bool Login(string session, string user) =>
        Connector.CreateCRXSession(session, Url, user, user, "crx.default", UserArea, false, false, false);

    /// <summary>The node's local copy as the host names it: user area\session + node path, in Windows form.</summary>
    internal string LocalCopy(string nodePath) => UserArea + "\\" + Session + nodePath.Replace('/', '\\');

    /// <summary>A connector's Windows-style local path as a path of this machine.</summary>
    internal static string OnDisk(string path) => path.Replace('\\', '/');

    /// <summary>
    /// Writes a local file under the test's local folder and returns its path in the Windows form the host
    /// hands in.
    /// </summary>
    internal string LocalFile(string relativePath, string text = "<t/>")
    {
        string path = Path.Combine(Local, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return Local + "\\" + relativePath.Replace('/', '\\');
    }

    /// <summary>Writes the file-list XML for the files, each "path" or "path|dep1|dep2".</summary>
    internal string FileList(params string[] files)
    {
        string xml = "<files>" + string.Concat(files.Select(FileElement)) + "</files>";
        string path = Path.Combine(Local, "list-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(path, xml);
        return path;
    }

    internal static string FileElement(string entry)
    {
        string[] parts = entry.Split('|');
        return "<file path=\"" + parts[0] + "\">" + string.Concat(parts.Skip(1).Select(d => "<dependent>" + d + "</dependent>")) + "</file>";
    }

    /// <summary>Uploads local files (the first the main one) into a server folder.</summary>
    internal string Upload(string folder, params string[] files) =>
        Connector.CRXUploadFile(Session, folder, FileList(files));

    internal string Text(string serverPath) => System.Text.Encoding.UTF8.GetString(Server.GetFileContent(serverPath));

    public void Dispose()
    {
        Connector.CRXSessionLogout(Session);
        Server.Dispose();
    }
}
