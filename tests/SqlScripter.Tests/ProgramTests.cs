/*
 * Tests the SQL helper, the settings store and the command-line parser. The first test runs
 * against the server process that the "server" collection shares. The settings test points
 * XDG_CONFIG_HOME at a new temp folder, so AppSettingsParser writes its file there and a second
 * instance reads it back. The folder and the variable are restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SqlScripDBLogic.Beta;
using SqlScripter.BusinessLogic;
using Xunit;

namespace SqlScripter.Tests
{
    /// <summary>
    /// Joining the "server" collection makes xUnit start one StandIn, hand it to every class in the
    /// collection, and dispose it after they all finish.
    /// </summary>
    [Collection("server")]
    public class ProgramTests
    {
        private readonly StandIn _server;

        public ProgramTests(StandIn server)
        {
            _server = server;
        }

        [Fact]
        public void TheSqlHelperListsDatabasesAndTablesAndTestsConnections()
        {
            var info = new SqlServerInfo { Server = _server.Server, UserName = StandIn.User, Password = StandIn.Password };

            // Assert.Equal on sequences compares order, so these lists also fix the order the
            // helper returns: databases by name, tables as schema.name.
            Assert.Equal(new[] { "master", "model", "msdb", "Shop", "tempdb" }, SQL.GetDatabases(info));
            Assert.Equal(new[] { "dbo.Customers", "dbo.ImportLog", "sales.LineExchanges", "sales.OrderLines", "sales.Orders", "sales.Shipments" }, SQL.GetDatabaseTables(info, "Shop"));
            // Upper-case "MSDB" still counts as a system database, so the check ignores case.
            Assert.True(SQL.IsSystemDb("MSDB"));
            Assert.False(SQL.IsSystemDb("Shop"));

            string message = string.Empty;
            Assert.True(SQL.TestConnection(info, ref message, false));
            info.Password = "wrong";
            // With a wrong password TestConnection returns false and puts the server's login error
            // into message instead of throwing. GetDatabases below lets the SqlException escape.
            Assert.False(SQL.TestConnection(info, ref message, true));
            Assert.Contains("Login failed for user 'sa'", message);
            Assert.Throws<System.Data.SqlClient.SqlException>(() => SQL.GetDatabases(info));
        }

        [Fact]
        public void SettingsAreSavedAndLoadedFromTheUsersFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The original value is kept so the finally block can restore it for other tests in
            // the same process.
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                // Against an empty folder the constructor still gives non-null server and CSV
                // options and an empty table list.
                var defaults = new AppSettingsParser();
                Assert.NotNull(defaults.ServerInfo);
                Assert.NotNull(defaults.CsvOptions);
                Assert.Empty(defaults.Tables);

                // The comma in the server and the '=' in the password check that values holding
                // separator characters survive a save and load.
                defaults.ServerInfo = new SqlServerInfo { Server = "db,1433", UserName = "u", Password = "p=w" };
                defaults.DatabaseName = "Shop";
                defaults.Tables = new List<string> { "dbo.Customers", "sales.Orders" };
                defaults.CsvOptions = new CsvOption { Separator = CsvSeparator.Tab, GenerateColumns = true };
                defaults.TablesMode = TablesScriptMode.Data;
                defaults.SaveSettings();
                // The password must not appear as plain text in the saved file, yet it loads back
                // intact below.
                Assert.DoesNotContain("p=w", File.ReadAllText(defaults.FileName));

                var loaded = new AppSettingsParser();
                Assert.Equal("db,1433", loaded.ServerInfo.Server);
                Assert.False(loaded.ServerInfo.IntegratedSecurity);
                Assert.Equal("u", loaded.ServerInfo.UserName);
                Assert.Equal("p=w", loaded.ServerInfo.Password);
                Assert.Equal("Shop", loaded.DatabaseName);
                Assert.Equal(new[] { "dbo.Customers", "sales.Orders" }, loaded.Tables);
                Assert.Equal(CsvSeparator.Tab, loaded.CsvOptions.Separator);
                Assert.True(loaded.CsvOptions.GenerateColumns);
                Assert.Equal(TablesScriptMode.Data, loaded.TablesMode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TheCommandLineIsParsed()
        {
            // Every value option takes the following argument, and -tables splits its value on
            // commas into the Tables list.
            var sqlLogin = new CommandLineParser(new[] { "-server", "db,1433", "-user", "sa", "-password", "pw", "-database", "Shop",
                "-tables", "dbo.Customers,sales.Orders", "-output", "/tmp/out", "-hide", "-exit", "-run" });
            Assert.Equal("db,1433", sqlLogin.ServerInfo.Server);
            Assert.False(sqlLogin.ServerInfo.IntegratedSecurity);
            Assert.Equal("pw", sqlLogin.ServerInfo.Password);
            Assert.Equal("Shop", sqlLogin.DatabaseName);
            Assert.Equal(new[] { "dbo.Customers", "sales.Orders" }, sqlLogin.Tables);
            Assert.Equal("/tmp/out", sqlLogin.OutputPath);
            Assert.False(sqlLogin.ScriptAllTables);
            Assert.True(sqlLogin.HideWindow && sqlLogin.ExitWhenFinish && sqlLogin.RunScripting);

            // Option names match regardless of case. Without -user the parser chooses integrated
            // security, and without -run it does not start scripting.
            var windowsLogin = new CommandLineParser(new[] { "-SERVER", ".", "-alltables" });
            Assert.True(windowsLogin.ServerInfo.IntegratedSecurity);
            Assert.True(windowsLogin.ScriptAllTables);
            Assert.False(windowsLogin.RunScripting);

            // With no arguments, ServerInfo still exists but its Server stays null.
            Assert.Null(new CommandLineParser(new string[0]).ServerInfo.Server);
        }
    }
}
