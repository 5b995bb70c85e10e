using System.IO;
using Xunit;

/// <summary>Rules on the start's path and the parsers that need no server.</summary>
public class RulesTests
{
    [Fact]
    public void CreateSessionWithNothingListeningFails()
    {
        var connector = new CQConnectorInterface();
        string userArea = TestEnvironment.NewFolder("area");
        Assert.False(connector.CreateCRXSession("nosrv", "http://127.0.0.1:1/crx/server", "admin", "admin", "crx.default", userArea, false, false, false));
        // The working folder is made before the login is tried.
        Assert.True(Directory.Exists(Path.Combine(userArea, "nosrv")));
        Assert.False(connector.CheckIfServerIsRunning("http://127.0.0.1:1/crx/server"));
    }

    [Theory]
    [InlineData(@"C:\a\b\c.txt", @"C:\a\d\e.txt", @"..\b\c.txt")]
    [InlineData(@"C:\a\b\c.txt", @"C:\a\d\", @"..\b\c.txt")]
    [InlineData(@"C:\a\b\c.txt", @"D:\a\b", null)]
    public void RelativePathClimbsFromTheBase(string target, string basePath, string expected)
    {
        Assert.Equal(expected, CQConnectorUtil.getRelativePath(target, basePath, "\\"));
    }

    [Fact]
    public void FolderNameWithCharacterNotAllowedIsRefused()
    {
        var connector = new CQConnectorInterface();
        connector.SetAllowedChar(2, "_");
        try
        {
            Assert.Null(connector.CRXAddFolder("nosession", "/content/dam", "bad name", false));
            Assert.False(connector.GetNodeInternalErrorStatus());
        }
        finally
        {
            connector.SetAllowedChar(0, "");
        }
    }
}
