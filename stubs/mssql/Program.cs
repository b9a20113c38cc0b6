// Stand-in for Microsoft SQL Server, which these machines lack: it serves the databases of the data
// folder over TDS on 127.0.0.1, answering each query by running it on SQLite after a small rewrite.
using System.Net;
using System.Net.Sockets;

namespace MssqlStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        var settings = new Dictionary<string, string>
        {
            ["--port"] = "1433",
            ["--data"] = Path.Combine("stubs", "mssql", "data"),
            ["--user"] = "sa",
            ["--password"] = "StandIn#2024",
        };
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (!settings.ContainsKey(args[i]))
            {
                Console.Error.WriteLine("usage: mssql [--port N] [--data FOLDER] [--user NAME] [--password PASSWORD]");
                return 2;
            }
            settings[args[i]] = args[i + 1];
        }

        var databases = new Databases(settings["--data"]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(settings["--port"]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,{0} ({1})", settings["--port"], string.Join(", ", databases.Names));
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var session = new Session(client, databases, settings["--user"], settings["--password"]);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}
