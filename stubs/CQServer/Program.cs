// Stand-in for the CQ author server (Sling/CRX with the two server packages), for running the connector without one.
// Usage: CQServer [--port N] [--user name:password]... [--no-packages]   (defaults: 4502, admin:admin, packages on)
using System;
using System.Collections.Generic;
using System.Threading;

namespace CQStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 4502;
        bool packages = true;
        var users = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[++i], out port)) continue;
            if (args[i] == "--user" && i + 1 < args.Length && args[++i].IndexOf(':') > 0) { var u = args[i].Split(':', 2); users[u[0]] = u[1]; continue; }
            if (args[i] == "--no-packages") { packages = false; continue; }
            Console.Error.WriteLine("usage: CQServer [--port N] [--user name:password]... [--no-packages]");
            return 2;
        }
        using var server = new CQServer(port, users.Count > 0 ? users : null, packages).Start();
        Console.WriteLine($"CQ stand-in listening on http://127.0.0.1:{server.Port}/ (packages {(packages ? "on" : "off")})");
        Thread.Sleep(Timeout.Infinite); // runs until killed (Ctrl-C)
        return 0;
    }
}
