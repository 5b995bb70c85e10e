/*
 * Fills a server folder with tagged files and checks three ways of searching them: text search,
 * advanced search through a query file, and SEARCH_EX. Fill uploads six files in two batches and
 * returns a time between the batches, which the advanced query uses as its modified-date bound.
 * Tags are set by posting to each file's metadata node. Each advanced search reads the preference
 * file before it runs its query. Result XML is reduced to a space-separated list of names so that
 * one string compares the whole outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Xunit;

/// <summary>Text search, advanced search with preferences and SEARCH_EX over uploaded files.</summary>
public class SearchPreferenceTests
{
    const string Docs = "/content/dam/docs";

    /// <summary>
    /// Each group maps labels to mimetypes, or to tags for Business and Nature, and the query files
    /// pick from these labels.
    /// </summary>
    const string Pref = "<Preferences><FmDocuments><Type label=\"DITA\" mimetypes=\"application/dita+xml, application/xml\"/></FmDocuments>"
        + "<Images><Type label=\"PNG\" mimetypes=\"image/png\"/></Images><Documents><Type label=\"Text\" mimetypes=\"text/plain\"/></Documents>"
        + "<Business><Tag label=\"Finance\" mimetypes=\"business:finance\"/></Business><Nature><Tag label=\"Forest\" mimetypes=\"nature:forest\"/></Nature></Preferences>";

    /// <summary>
    /// Uploads a.dita, b.dita, guide.ditamap, notes.txt and pic.png, then (after the returned time)
    /// c.dita, into /content/dam/docs; b is tagged forest, pic untagged, the others finance.
    /// </summary>
    static DateTime Fill(Cq cq)
    {
        cq.Connector.CRXAddFolder(cq.Session, "/content/dam", "docs", false);
        cq.Upload(Docs, cq.LocalFile("a.dita", "<topic>alpha finance</topic>"), cq.LocalFile("b.dita", "<topic>beta</topic>"),
            cq.LocalFile("guide.ditamap", "<map>gamma</map>"), cq.LocalFile("notes.txt", "alpha notes"), cq.LocalFile("pic.png", "PNG"));
        // Sleeping on both sides of the captured time puts it strictly after the first batch and
        // before c.dita, so a date bound at this time can exclude c.dita.
        Thread.Sleep(50);
        DateTime between = DateTime.UtcNow;
        Thread.Sleep(50);
        cq.Upload(Docs, cq.LocalFile("c.dita", "<topic>gamma late</topic>"));
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String("admin:admin"u8.ToArray()));
        // pic.png is left out of this list on purpose, so it stays untagged.
        // EnsureSuccessStatusCode makes Fill throw if any tag post fails.
        foreach (var (name, tag) in new[] { ("a.dita", "business:finance"), ("b.dita", "nature:forest"), ("guide.ditamap", "business:finance"),
            ("notes.txt", "business:finance"), ("c.dita", "business:finance") })
            http.PostAsync($"http://127.0.0.1:{cq.Server.Port}{Docs}/{name}/jcr:content/metadata",
                new FormUrlEncodedContent([new("cq:tags", tag)])).Result.EnsureSuccessStatusCode();
        return between;
    }

    /// <summary>The names of the files a result XML lists, space-separated, or null for no file.</summary>
    static string Names(string xml) =>
        xml == null ? null : string.Join(" ", XDocument.Load(Cq.OnDisk(xml)).Root.Elements("node").Select(n => (string)n.Attribute("name")));

    static string Write(string name, string xml)
    {
        // Each call writes into its own new folder, so two files with the same name never
        // overwrite each other.
        string path = Path.Combine(TestEnvironment.NewFolder("search"), name);
        File.WriteAllText(path, xml);
        return path;
    }

    /// <summary>
    /// "alpha" occurs only in a.dita and notes.txt. Given the file path b.dita, the search still
    /// lists files of its folder, and "gamma" finds guide.ditamap and c.dita. No match gives null.
    /// </summary>
    [Theory]
    [InlineData(Docs, "alpha", "a.dita notes.txt")]
    [InlineData(Docs + "/b.dita", "gamma", "c.dita guide.ditamap")]
    [InlineData(Docs, "nowhere", null)]
    public void TextSearchListsTheMatchingFilesOfTheFolder(string path, string text, string expected)
    {
        using var cq = new Cq();
        Fill(cq);
        Assert.Equal(expected, Names(cq.Connector.CRXNodeShowResult(cq.Session, path, text)));
    }

    /// <summary>
    /// The first query must match a.dita alone. b.dita is tagged forest, c.dita is newer than {T},
    /// guide.ditamap has no DITA type and notes.txt is text. The second query returns the untagged
    /// PNG and the text file. An empty query returns null.
    /// </summary>
    [Theory]
    [InlineData("<Path value=\"/content/dam/docs\"/><Name value=\"*.dita\"/><DateModified from=\"2000-01-01T00:00:00Z\" to=\"{T}\"/>"
        + "<FmDocuments><Type label=\"DITA\"/></FmDocuments><Business><Tag label=\"Finance\"/></Business>", "a.dita")]
    [InlineData("<Others mimetypes=\"image/png, text/plain\"/><OtherTags mimetypes=\"\"/>", "notes.txt pic.png")]
    [InlineData("", null)]
    public void AdvancedSearchReturnsOnlyTheChosenFiles(string query, string expected)
    {
        using var cq = new Cq();
        // The "o" round-trip format writes an ISO 8601 time, which the query's to attribute takes.
        string between = Fill(cq).ToString("o");
        Assert.True(cq.Connector.CQReadPreference(Write("pref.xml", Pref), Path.Combine(TestEnvironment.Root, "appdata", "pref-out.xml")));
        string queryFile = Write("query.xml", "<Query>" + query.Replace("{T}", between) + "</Query>");
        Assert.Equal(expected, Names(cq.Connector.CQAdvanceSearchQueryExec(cq.Session, queryFile)));
    }

    [Theory]
    [InlineData("alpha", "a.dita notes.txt")]
    [InlineData("cq:tagsFM_SEPnature:forest", "b.dita")]
    public void SearchExReturnsTheMatchingPaths(string query, string expected)
    {
        using var cq = new Cq();
        Fill(cq);
        java.util.List paths = cq.Connector.CQGetSearchResults(cq.Session, Docs, query);
        // Each path loses the folder prefix and its slash, so "/content/dam/docs/a.dita" becomes
        // "a.dita".
        Assert.Equal(expected, string.Join(" ", Enumerable.Range(0, paths.size()).Select(i => ((string)paths.get(i)).Substring(Docs.Length + 1))));
    }

    [Fact]
    public void PreferenceFileIsCopiedWithItsLabelsAndAMissingOneIsRefused()
    {
        var connector = new CQConnectorInterface();
        string written = Path.Combine(TestEnvironment.NewFolder("pref"), "out.xml");
        Assert.True(connector.CQReadPreference(Write("pref.xml", Pref), written));
        XElement root = XDocument.Load(written).Root;
        // The copy holds one Entry element per label under each group.
        Assert.Equal("DITA", (string)root.Element("FmDocuments").Element("Entry").Attribute("label"));
        Assert.Equal("Finance", (string)root.Element("Business").Element("Entry").Attribute("label"));
        // A preference file that is not on disk gives false.
        Assert.False(connector.CQReadPreference(Path.Combine(TestEnvironment.Root, "none.xml"), written));
    }
}
