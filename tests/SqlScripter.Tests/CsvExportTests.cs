/*
 * Runs the CSV export end to end against the shared server fixture, once through
 * CsvScriptingProgressDialog fed by a hand-built IScripterView and once by launching the built
 * executable. Each test gets its own temporary folder, created in the constructor and deleted with
 * its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SqlScripDBLogic.Beta;
using Xunit;

namespace SqlScripter.Tests
{
    /// <summary>
    /// The CSV export as the window and the command line run it; both open windows, so they need a display.
    /// </summary>
    [Collection("server")]
    public class CsvExportTests : IDisposable
    {
        private readonly StandIn _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public CsvExportTests(StandIn server)
        {
            _server = server;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private class View : IScripterView
        {
            public string ConnectionString { get; set; }
            public List<string> SelectedTables { get; set; }
            public string CsvOutputDirectory { get; set; }
            public int FilePartSize { get; set; }
            public CsvOption CsvOption { get; set; }
        }

        private string Read(string file)
        {
            return File.ReadAllText(Path.Combine(_folder, file));
        }

        [Fact]
        public void TheProgressDialogWritesEachTableWithTheHeaderAtTheTopOfEachPart()
        {
            // A 150-byte part size makes the assertions expect each customer row in its own file,
            // suffixed _2 and _3 after the first, while OrderLines stays whole.
            var view = new View
            {
                ConnectionString = _server.ConnectionString("Shop"),
                SelectedTables = new List<string> { "dbo.Customers", "sales.OrderLines" },
                CsvOutputDirectory = _folder,
                FilePartSize = 150,
                CsvOption = new CsvOption { Separator = CsvSeparator.Semicolon, GenerateColumns = true }
            };

            using (var dialog = new CsvScriptingProgressDialog(view))
                dialog.ShowDialog();

            // With GenerateColumns set, this bracketed header must open every part, not only the
            // first file.
            string header = "[CustomerId];[Name];[Email];[Phone];[Created];[RowGuid];[Notes]" + Environment.NewLine;
            Assert.Equal(header +
                "1;Ann Smith;ann@example.com;555-0101;2024-01-15 10:30:00;6f9619ff-8b86-d011-b42d-00c04fc964ff;<notes><vip/></notes>\r\n",
                Read("dbo.Customers.csv"));
            Assert.Equal(header + "2;Sean O'Brien;;;2024-02-29 23:59:59.997;0e984725-c51c-4bf4-9960-e1c80e27aba0;<notes/>\r\n",
                Read("dbo.Customers_2.csv"));
            Assert.StartsWith(header + "3;Zoë Müller;", Read("dbo.Customers_3.csv"));
            Assert.Equal("[OrderId];[LineNumber];[Product];[Quantity];[Price];[Total]" + Environment.NewLine +
                "1;1;Keyboard;1;49.90;49.90\r\n1;2;Mouse;2;19.99;39.98\r\n2;1;Monitor;1;189.00;189.00\r\n3;1;Cable;3;4.50;13.50\r\n",
                Read("sales.OrderLines.csv"));
            // Three customer parts plus one OrderLines file; any extra part fails this count.
            Assert.Equal(4, Directory.GetFiles(_folder).Length);
        }

        [Fact]
        public void TheCommandLineExportsWithoutAClickAndExits()
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripter.exe");
            // The switches give connection, database, all tables and output folder; -hide, -exit
            // and -run let the program finish with no click.
            var start = new ProcessStartInfo("mono", string.Format(
                "\"{0}\" -server {1} -user {2} -password {3} -database Shop -alltables -output \"{4}\" -hide -exit -run",
                program, _server.Server, StandIn.User, StandIn.Password, _folder)) { UseShellExecute = false };
            // Keeps whatever per-user configuration the program writes inside the folder that
            // Dispose deletes.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_folder, "config");
            // WaitForExit returns false after 60 seconds, so a program that never exits fails the
            // test.
            using (var process = Process.Start(start))
                Assert.True(process.WaitForExit(60000));

            // Ordinal sorting makes the comparison independent of file-system listing order; one
            // file per table is expected.
            Assert.Equal(new[] { "dbo.Customers.csv", "dbo.ImportLog.csv", "sales.LineExchanges.csv", "sales.OrderLines.csv", "sales.Orders.csv", "sales.Shipments.csv" },
                Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            // Comma separator and no header here; empty fields are NULLs, binary is 0x hex, bits
            // are 0 and 1, and a whole-second time drops its fraction.
            Assert.Equal("1,1,1,2024-03-02 12:00:00,1.25,0x0A0B0C,0,9000000001\r\n2,2,1,,,,1,\r\n", Read("sales.Shipments.csv"));
        }
    }
}
