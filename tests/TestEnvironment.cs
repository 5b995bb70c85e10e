using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The connector keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points TEMP and APPDATA, which the connector writes its listings and logs under, at a folder
/// of the test run before any connector class is touched.
/// </summary>
internal static class TestEnvironment
{
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "cqtests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Path.Combine(Root, "temp"));
        Directory.CreateDirectory(Path.Combine(Root, "appdata"));
        Environment.SetEnvironmentVariable("TEMP", Path.Combine(Root, "temp"));
        Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "appdata"));
    }

    /// <summary>A new empty folder under the run's root.</summary>
    internal static string NewFolder(string name)
    {
        string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
