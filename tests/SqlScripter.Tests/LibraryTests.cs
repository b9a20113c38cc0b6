/*
 * Drives the scripting library directly against the Shop database and checks the generated T-SQL:
 * structure and data in each TableDataActionType, literal formatting, splitting through
 * SeparateStream, whole-database scripts, progress events and stopping, and the metadata read
 * back. Most tests go through Script, which hands a fresh SqlScriptHelper and MemoryStream to a
 * lambda and returns UTF-8 text with CRLF turned into LF, so expectations use \n.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SqlScripDBLogic;
using Xunit;

namespace SqlScripter.Tests
{
    /// <summary>
    /// Shares the single fixture of the "server" collection with CsvExportTests, and xUnit does not
    /// run tests of one collection in parallel.
    /// </summary>
    [Collection("server")]
    public class LibraryTests
    {
        private readonly StandIn _server;

        public LibraryTests(StandIn server)
        {
            _server = server;
        }

        private string Script(Action<SqlScriptHelper, Stream> script)
        {
            var stream = new MemoryStream();
            script(new SqlScriptHelper(_server.ConnectionString("Shop")), stream);
            return Encoding.UTF8.GetString(stream.ToArray()).Replace("\r\n", "\n");
        }

        /// <summary>
        /// Each row pairs a data mode with a fragment only that mode produces for sales.Orders; the
        /// structure checks below hold for every mode.
        /// </summary>
        [Theory]
        [InlineData(TableDataActionType.InsertOnly, "SET IDENTITY_INSERT [sales].[Orders] ON\nGO\nINSERT INTO [sales].[Orders]([OrderId], [CustomerId], [OrderDate], [Status], [Comment])\n\tVALUES(1, 1, CAST(0x0000B126009450C0 AS datetime), N'Paid', N'First order')\nGO")]
        [InlineData(TableDataActionType.InsertNewIgnoreExisting, "IF NOT EXISTS (SELECT [OrderId] FROM [sales].[Orders] WHERE [OrderId] = 2) BEGIN\n\tINSERT INTO [sales].[Orders]([OrderId], [CustomerId], [OrderDate], [Status], [Comment]) VALUES(2, 1, CAST(0x0000B12A00EAF8EE AS datetime), N'Shipped', NULL)\nEND")]
        [InlineData(TableDataActionType.InsertNewUpdateExisting, "ELSE\n\tUPDATE [sales].[Orders] SET [CustomerId] = 1, [OrderDate] = CAST(0x0000B126009450C0 AS datetime), [Status] = N'Paid', [Comment] = N'First order' WHERE [OrderId] = 1")]
        [InlineData(TableDataActionType.Update, "UPDATE [sales].[Orders] SET [CustomerId] = 1, [OrderDate] = CAST(0x0000B126009450C0 AS datetime), [Status] = N'Paid', [Comment] = N'First order' WHERE [OrderId] = 1\nGO")]
        public void ScriptTableWritesStructureAndDataInEachMode(TableDataActionType mode, string expected)
        {
            string script = Script((helper, stream) => helper.ScriptTable(stream, "sales.Orders", TableStructureActionType.None, mode));

            // Structure is written even with TableStructureActionType.None: the USE line, the
            // identity column with seed, increment and NOT FOR REPLICATION, and the named default
            // constraint.
            Assert.Contains("USE [Shop]\nGO\nCREATE TABLE [sales].[Orders](\n\t[OrderId] [int] NOT NULL IDENTITY (1000, 1) NOT FOR REPLICATION,\n", script);
            Assert.Contains("\t[Status] [nvarchar](20) NOT NULL CONSTRAINT [DF_Orders_Status] DEFAULT (N'New'),\n\t[Comment] [nvarchar](MAX) NULL\n)\nGO", script);
            Assert.Contains(expected, script);
        }

        [Fact]
        public void TablesWithoutAPrimaryKeyOrWithOnlyKeyColumnsGetValidDataScripts()
        {
            // Splits on GO separator lines and keeps the last batch, which holds the data
            // statements.
            Func<string, TableDataActionType, string> data = (table, mode) =>
                Script((helper, stream) => helper.ScriptTable(stream, table, TableStructureActionType.None, mode)).Split(new[] { "\nGO\n" }, StringSplitOptions.None).Last();
            string insert = "INSERT INTO [dbo].[ImportLog]([Id], [Imported], [Extension], [Content], [Value]) VALUES(1, CAST(0x0000B1630083D600 AS datetime), N'.txt', 0x48656C6C6F, N'first')\n";

            // With no primary key there is nothing to check existence by, so both conditional
            // modes are expected to open with a plain INSERT.
            Assert.StartsWith(insert, data("dbo.ImportLog", TableDataActionType.InsertNewIgnoreExisting));
            Assert.StartsWith(insert, data("dbo.ImportLog", TableDataActionType.InsertNewUpdateExisting));
            // Update has no key for a WHERE clause and is expected to leave the last batch empty.
            Assert.Equal("", data("dbo.ImportLog", TableDataActionType.Update).Trim());
            // LineExchanges consists only of key columns: the existence check uses all four, and
            // with nothing to update there is no ELSE UPDATE branch.
            Assert.Equal("IF NOT EXISTS (SELECT [OrderId], [LineNumber], [NewOrderId], [NewLineNumber] FROM [sales].[LineExchanges] " +
                "WHERE [OrderId] = 2 AND [LineNumber] = 1 AND [NewOrderId] = 3 AND [NewLineNumber] = 1)\n" +
                "\tINSERT INTO [sales].[LineExchanges]([OrderId], [LineNumber], [NewOrderId], [NewLineNumber]) VALUES(2, 1, 3, 1)\n",
                data("sales.LineExchanges", TableDataActionType.InsertNewUpdateExisting));
            // No non-key column means nothing to SET, so Update writes no statement.
            Assert.Equal("", data("sales.LineExchanges", TableDataActionType.Update).Trim());
        }

        [Fact]
        public void ExecEntitiesFollowTheirFlagsAndEndOnADependencyCycle()
        {
            string all = null;
            // Runs on a background thread and waits at most 60 seconds, so a run looping on the
            // dependency cycle fails the test instead of hanging it.
            var thread = new System.Threading.Thread(() => all = Script((helper, stream) => helper.ScriptDatabaseExecEntities(stream, null))) { IsBackground = true };
            thread.Start();
            bool ended = thread.Join(TimeSpan.FromSeconds(60));
            if (!ended) thread.Abort();
            Assert.True(ended, "scripting a dependency cycle never ends");
            // Both procedures of the cycle must still appear, and functions must come before
            // views.
            Assert.Contains("CREATE PROCEDURE [sales].[usp_CancelOrder]", all);
            Assert.Contains("CREATE PROCEDURE [sales].[usp_ArchiveOrder]", all);
            Assert.True(all.IndexOf("CREATE FUNCTION") < all.IndexOf("CREATE VIEW"));

            // Passing only the Functions flag must leave out procedures and views.
            string functions = Script((helper, stream) => helper.ScriptDatabaseExecEntities(stream, null, DatabaseStructureActionType.Functions));
            Assert.Contains("CREATE FUNCTION [dbo].[fnOrderTotal]", functions);
            Assert.DoesNotContain("CREATE PROCEDURE", functions);
            Assert.DoesNotContain("CREATE VIEW", functions);
        }

        [Fact]
        public void ValuesBecomeSqlLiterals()
        {
            string shipments = Script((helper, stream) => helper.ScriptTable(stream, "sales.Shipments", TableStructureActionType.None, TableDataActionType.InsertOnly));
            string lines = Script((helper, stream) => helper.ScriptTable(stream, "sales.OrderLines", TableStructureActionType.None, TableDataActionType.InsertOnly));
            string customers = Script((helper, stream) => helper.ScriptTable(stream, "dbo.Customers", TableStructureActionType.None, TableDataActionType.InsertOnly));

            // Row 1 covers a datetime written as a CAST of hex, a decimal, varbinary, a bit and a
            // large number; row 2 has every nullable column as NULL.
            Assert.Contains("VALUES(1, 1, 1, CAST(0x0000B12700C5C100 AS datetime), 1.25, 0x0A0B0C, 0, 9000000001)", shipments);
            Assert.Contains("VALUES(2, 2, 1, NULL, NULL, NULL, 1, NULL)", shipments);
            // Unlike Orders, Shipments gets no IDENTITY_INSERT lines.
            Assert.DoesNotContain("IDENTITY_INSERT", shipments);
            // The computed Total column is left out of both the column list and the values.
            Assert.Contains("([OrderId], [LineNumber], [Product], [Quantity], [Price])\n\tVALUES(1, 2, N'Mouse', 2, 19.99)", lines);
            // Single quotes are doubled inside N'...' literals, and a uniqueidentifier is written
            // as a quoted string.
            Assert.Contains("N'Sean O''Brien', NULL, NULL, CAST(0x0000B125018B81FF AS datetime), N'0e984725-c51c-4bf4-9960-e1c80e27aba0'", customers);
            Assert.Contains("N'Zoë Müller'", customers);
        }

        [Fact]
        public void DataSplitInPartsGetsTheScriptersStartAndEndInEachPart()
        {
            var parts = new List<MemoryStream>();
            string connectionString = _server.ConnectionString("Shop");
            // Parts hold at most 250 bytes, each a new MemoryStream kept in the list. A part ends
            // only between writes: with 200 bytes in a part, an 80-byte write opens a new part
            // because 280 exceeds 250.
            using (var stream = new SeparateStream(i => { parts.Add(new MemoryStream()); return parts[i]; }, 250, null))
                new SqlScriptHelper(connectionString).GetTable("sales.Orders").ScriptData(connectionString, stream, TableDataActionType.InsertOnly);

            // Leaving the using block disposed the stream, which ended the last part, so every
            // part has already received its closing text here.
            var texts = parts.Select(p => Encoding.UTF8.GetString(p.ToArray())).ToList();
            Assert.Equal(3, texts.Count);
            for (int i = 0; i < texts.Count; i++)
            {
                // Every part after the first must reopen with the database and IDENTITY_INSERT ON
                // so it runs on its own, and every part, the first included, must switch it OFF
                // again.
                if (i > 0)
                    Assert.StartsWith("USE [Shop]\r\nSET IDENTITY_INSERT [sales].[Orders] ON\r\nGO\r\n", texts[i]);
                Assert.EndsWith("SET IDENTITY_INSERT [sales].[Orders] OFF\r\nGO\r\n", texts[i]);
            }
            string all = string.Concat(texts);
            // If a record were cut between parts, the next part's opening would land inside it and
            // this count of whole INSERT batches would drop below three.
            Assert.Equal(3, Regex.Matches(all, @"INSERT INTO [^\r]*\r\n\tVALUES\([^\r]*\)\r\nGO\r\n").Count);
        }

        [Fact]
        public void ScriptDatabaseDataWritesEveryTable()
        {
            // Data only: one INSERT per row across all six tables, fifteen in total, and no CREATE
            // TABLE.
            string script = Script((helper, stream) => helper.ScriptDatabaseData(stream));

            foreach (string table in new[] { "[dbo].[Customers]", "[dbo].[ImportLog]", "[sales].[LineExchanges]", "[sales].[Orders]", "[sales].[OrderLines]", "[sales].[Shipments]" })
                Assert.Contains("INSERT INTO " + table + "(", script);
            Assert.Equal(15, Regex.Matches(script, "INSERT INTO").Count);
            Assert.DoesNotContain("CREATE TABLE", script);
        }

        [Fact]
        public void ScriptDatabaseEntitiesWritesEverySectionOfTheSample()
        {
            var progress = new List<SQLScriptProgressEventArgs>();
            string script = Script((helper, stream) =>
            {
                helper.ScriptProgress += (sender, e) => progress.Add(e);
                helper.ScriptDatabaseEntities(stream);
            });

            string[] sections =
            {
                "CREATE DATABASE [Shop] COLLATE SQL_Latin1_General_CP1_CI_AS",
                "CREATE USER [app_user] WITH DEFAULT_SCHEMA = [sales]",
                "WHERE name = N'o''brien')\n\tCREATE USER [o'brien] WITH DEFAULT_SCHEMA = [sales]",
                "CREATE ROLE [app_readers] AUTHORIZATION [dbo]",
                "EXEC sp_addrolemember N'app_readers', N'app_user'",
                "CREATE SCHEMA [sales] AUTHORIZATION [dbo]",
                "CREATE TYPE [dbo].[Phone] FROM nvarchar(20) NULL",
                "CREATE TYPE [dbo].[AnyValue] FROM sql_variant NULL",
                "CREATE TABLE [sales].[OrderLines]",
                "\t[Value] [sql_variant] NULL\n)",
                "INSERT INTO [sales].[Shipments]",
                "ADD CONSTRAINT [FK_LineExchanges_NewOrderLines] \n\tFOREIGN KEY ([NewOrderId], [NewLineNumber])\n\tREFERENCES [sales].[OrderLines] ([OrderId], [LineNumber])\n",
                "ADD CONSTRAINT [FK_LineExchanges_OrderLines] \n\tFOREIGN KEY ([OrderId], [LineNumber])\n\tREFERENCES [sales].[OrderLines] ([OrderId], [LineNumber])\n",
                "FOREIGN KEY ([OrderId], [LineNumber])\n\tREFERENCES [sales].[OrderLines] ([OrderId], [LineNumber])\n\tON UPDATE NO ACTION\n\tON DELETE NO ACTION\n\tNOT FOR REPLICATION",
                "CREATE FUNCTION [dbo].[fnOrderTotal]",
                "CREATE VIEW [sales].[vOrderTotals]",
                "CREATE PROCEDURE [sales].[usp_CustomerOrders]",
                "CREATE PROCEDURE [sales].[usp_CancelOrder]",
                "ALTER TABLE [sales].[OrderLines] ADD [Total] AS ([Quantity]*[Price])  PERSISTED",
                "ALTER TABLE [sales].[OrderLines] ADD CONSTRAINT [PK_OrderLines] PRIMARY KEY CLUSTERED ([OrderId], [LineNumber])",
                "CREATE FULLTEXT CATALOG [ShopCatalog] WITH ACCENT_SENSITIVITY = OFF AS DEFAULT AUTHORIZATION [dbo]",
                "CREATE FULLTEXT INDEX ON [dbo].[Customers] ([Name] LANGUAGE N'English') KEY INDEX [PK_Customers] ON [ShopCatalog]",
                "CREATE FULLTEXT INDEX ON [dbo].[ImportLog] ([Content] TYPE COLUMN [Extension] LANGUAGE N'English') KEY INDEX [UQ_ImportLog_Id] ON [ShopCatalog]",
                "GRANT SELECT ON [sales].[vOrderTotals] TO [app_readers]",
                "GRANT EXECUTE ON [sales].[usp_CustomerOrders] TO [app_user] WITH GRANT OPTION",
                "ALTER TABLE [sales].[Orders] WITH CHECK ADD CONSTRAINT [CK_Orders_Status] CHECK",
                "USING XML INDEX [PXML_Customers_Notes] FOR PATH",
                "CREATE TRIGGER trgSchemaLog ON DATABASE"
            };
            // Each section is searched from where the previous one was found, so the list checks
            // both presence and order; a match at the same position still counts as in order.
            int at = 0;
            foreach (string section in sections)
            {
                int found = script.IndexOf(section, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "missing or out of order: " + section);
                at = found;
            }
            Assert.Contains("CREATE NONCLUSTERED INDEX [IX_Orders_Customer_Date] ON [sales].[Orders]  ([CustomerId], [OrderDate] DESC) INCLUDE ([Status])", script);
            Assert.Contains("UNIQUE NONCLUSTERED ([Email])  WITH FILLFACTOR = 90", script);
            Assert.Contains("CREATE UNIQUE NONCLUSTERED INDEX [UQ_ImportLog_Id] ON [dbo].[ImportLog]  ([Id])  WITH FILLFACTOR = 80, IGNORE_DUP_KEY\n", script);
            // Exactly five FOREIGN KEY clauses, so none is dropped or written twice.
            Assert.Equal(5, Regex.Matches(script, "FOREIGN KEY").Count);
            Assert.True(script.IndexOf("CREATE TRIGGER [sales].[trOrders_Status]") > script.IndexOf("CREATE FUNCTION"));

            // CurrentIndex must run 1, 2, 3 and so on with no gap or repeat, and the last event
            // must reach TotalCount.
            Assert.Equal(Enumerable.Range(1, progress.Count), progress.Select(p => p.CurrentIndex));
            Assert.Equal(progress.Last().TotalCount, progress.Last().CurrentIndex);
        }

        [Fact]
        public void StopInAProgressHandlerEndsTheScript()
        {
            string script = Script((helper, stream) =>
            {
                // Stop is set only for the event whose message is "Scripting schemas"; sections
                // before it must be written, and that one and all later ones left out.
                helper.ScriptProgress += (sender, e) => e.Stop = e.Message == "Scripting schemas";
                helper.ScriptDatabaseEntities(stream, false);
            });

            Assert.Contains("--Add Users To Roles", script);
            Assert.DoesNotContain("--Database Schemas", script);
            Assert.DoesNotContain("--Database Tables", script);
        }

        [Fact]
        public void TheServerIsReadThroughTheProjectsOwnCode()
        {
            // The version query yields 15 here, and a failed login is expected to give 0 instead
            // of an exception.
            Assert.Equal(15, MSSQLServerHelper.GetServerMajorVersion(_server.ConnectionString("Shop")));
            Assert.Equal(0, MSSQLServerHelper.GetServerMajorVersion(_server.ConnectionString("Shop").Replace(StandIn.Password, "wrong")));

            // A name without a schema is not found: the returned table has a null Name.
            SQLTable table = new SqlScriptHelper(_server.ConnectionString("Shop")).GetTable("OrderLines");
            Assert.Null(table.Name);
            table = new SqlScriptHelper(_server.ConnectionString("Shop")).GetTable("sales.OrderLines");
            // Key columns come in key order; updatable ones exclude the key and the computed
            // Total.
            Assert.Equal(new[] { "OrderId", "LineNumber" }, table.PrimaryKeyColumns.Select(c => c.Name));
            Assert.Equal(new[] { "Product", "Quantity", "Price" }, table.UpdatableColumns.Select(c => c.Name));
            Assert.Equal("Total", table.ComputedColumns.Single().Name);

            // A plain SqlClient login with a wrong password must fail with 18456, SQL Server's
            // login-failure error number.
            var error = Assert.Throws<SqlException>(() => new SqlConnection(_server.ConnectionString("Shop").Replace(StandIn.Password, "wrong")).Open());
            Assert.Equal(18456, error.Number);
            using (var connection = new SqlConnection(_server.ConnectionString("master")))
            {
                connection.Open();
                // A USE batch followed by an unknown column must raise a SqlException whose
                // message names that column.
                var query = Assert.Throws<SqlException>(() => new SqlCommand("USE [Shop]\r\nSELECT [Nope] FROM [dbo].[Customers];", connection).ExecuteScalar());
                Assert.Contains("Nope", query.Message);
            }
        }
    }
}
