/*
 * Starts the mssql server under stubs as a child process on a free loopback port. It waits for the
 * process's first line of output before tests use it, and kills it on dispose. ServerCollection
 * makes xUnit share one instance across the "server" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SqlScripter.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in of stubs/mssql on a free port for the tests that need a server.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "sa";
        public const string Password = "Test#Pass1";

        private readonly Process _process;

        public StandIn()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent folders from the test output folder until one holds SqlScripter.sln,
            // and takes that as the repository root.
            while (!File.Exists(Path.Combine(Root, "SqlScripter.sln")))
                Root = Path.GetDirectoryName(Root.TrimEnd(Path.DirectorySeparatorChar));

            // Port 0 lets the OS pick a free port. The listener is stopped at once so the server
            // process can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Takes the most recently written mssql.dll from any build folder below bin.
            string server = new DirectoryInfo(Path.Combine(Root, "stubs", "mssql", "bin")).GetFiles("mssql.dll", SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTimeUtc).First().FullName;
            _process = Process.Start(new ProcessStartInfo("dotnet",
                string.Format("\"{0}\" --port {1} --data \"{2}\" --user {3} --password {4}", server, Port, Path.Combine(Root, "stubs", "mssql", "data"), User, Password))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the process writes its first line, so tests do not connect before it
            // answers.
            _process.StandardOutput.ReadLine();
        }

        public string Root { get; private set; }

        public int Port { get; private set; }

        public string Server
        {
            get { return "127.0.0.1," + Port; }
        }

        public string ConnectionString(string database)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", Server, database, User, Password);
        }

        public void Dispose()
        {
            _process.Kill();
            // Waiting after Kill makes sure the process has ended before the fixture is considered
            // disposed.
            _process.WaitForExit();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandIn>
    {
    }
}
