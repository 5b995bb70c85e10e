/*
 * Checks two connector rules that need no server: the relative path from a base to a target, and
 * the refusal of a folder name that holds a character outside the allowed set.
 */
using System.IO;
using Xunit;

/// <summary>Rules that need no server: relative paths and allowed characters in names.</summary>
public class RulesTests
{
    /// <summary>
    /// Both base forms give ..\b\c.txt, so a base that ends in a file name climbs from that file's
    /// folder. A target on another drive has no relative path and gives null.
    /// </summary>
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
            // The name is refused with null, and the internal error flag stays false, so the
            // refusal comes from the name rule and not from a failure.
            Assert.Null(connector.CRXAddFolder("nosession", "/content/dam", "bad name", false));
            Assert.False(connector.GetNodeInternalErrorStatus());
        }
        finally
        {
            // The allowed set is reset in finally because the connector keeps it in static state,
            // and later tests would otherwise inherit the restriction.
            connector.SetAllowedChar(0, "");
        }
    }
}
