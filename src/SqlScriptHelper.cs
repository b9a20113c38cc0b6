/*
 * Builds a T-SQL script that recreates a SQL Server database. It reads the catalog views and
 * writes CREATE, ALTER and EXEC statements to a stream the caller supplies. Each query here opens
 * its own SqlConnection from the shared connection string builder, whose InitialCatalog names the
 * database in every USE statement. ScriptDatabaseEntities drives a full run in a fixed order:
 * database, principals, schemas, types, tables, data, keys, code objects, indexes, permissions,
 * constraints and triggers. It raises ScriptProgress before each step, so a handler can abort the
 * run through StopException. The table list that ScriptDatabaseTables loads is handed on to the
 * data, computed column and primary key steps, and most query steps rethrow failures as
 * ApplicationException wrapping the original error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.IO;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Sql Script helper for sql in microsoft sql server.
    /// </summary>
    public class SqlScriptHelper
    {
        #region private members

        /// <summary>
        /// Parses and holds the connection string. Its InitialCatalog supplies the database name
        /// put into every USE statement and into the CREATE DATABASE the class writes, so it must
        /// name the database to be scripted.
        /// </summary>
        private SqlConnectionStringBuilder _connectionStrBuilder = new SqlConnectionStringBuilder();

        #endregion

        #region public members

        /// <summary>
        /// Initialize an instance of SqlScriptHelper
        /// </summary>
        /// <param name="connectionString">To initialize the Connection string.</param>
        public SqlScriptHelper(string connectionString)
        {
            // Assigns through the ConnectionString property so the builder parses the string; an
            // ill-formed string fails here rather than at the first query.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Initialize an instance of SqlScriptHelper
        /// </summary>
        public SqlScriptHelper() : this("")
        {
        }

        /// <summary>
        /// Script And Write the contents of all database tables to the output stream.
        /// </summary>
        /// <param name="stream">Output stream to write data.</param>
        public void ScriptDatabaseData(Stream stream)
        {
            // Called with a null stream, ScriptDatabaseTables writes no structure and only fills
            // the list, calling InitializeMembers on each table before ScriptData runs below.
            List<SQLTable> tables = null;
            ScriptDatabaseTables(null, out tables);
            for (int index = 0; index < tables.Count; index++)
            {
                var table = tables[index];
                // Progress counts cover only the tables, e.g. the second of five tables reports 2
                // of 5. No handler in this method catches the StopException that ShowProcess
                // throws when a subscriber sets Stop, so a stop request leaves this method as that
                // exception.
                ShowProcess(string.Format("Scripting contents of {0} table", table.Name), index + 1, tables.Count);
                // Rows are scripted table by table, in the object_id order that
                // ScriptDatabaseTables returns.
                table.ScriptData(ConnectionString, stream, TableDataActionType.InsertOnly);
            }
        }

        /// <summary>
        /// Script And Write all database(databaes, tables, users, views, stored procedures...) entities to the output stream.
        /// </summary>
        /// <param name="stream">Output stream to write data.</param>
        /// <param name="scriptData">To script tables content.</param>
        public void ScriptDatabaseEntities(Stream stream, bool scriptData)
        {
            // A null or read-only stream makes the whole call do nothing: nothing is queried, no
            // progress is raised and nothing is flushed.
            if (stream != null && stream.CanWrite)
            {
                try
                {
                    // 17 is the number of fixed steps below, each reporting ++curIndex. Table data
                    // steps are added to the total only once the table count is known.
                    int curIndex = 0,
                        totalIndex = 17;

                    // The database and its options come first. ScriptDatabase ends with a USE of
                    // the target database, so the statements after it run there.
                    ShowProcess("Scripting database creation", ++curIndex, totalIndex);
                    ScriptDatabase(stream);

                    // Users, roles, memberships and schemas are created before the user defined
                    // types and tables that can refer to them.
                    ShowProcess("Scripting users", ++curIndex, totalIndex);
                    ScriptDatabaseUsers(stream);

                    ShowProcess("Scripting roles", ++curIndex, totalIndex);
                    ScriptDatabaseRoles(stream);

                    ShowProcess("Scripting users in roles", ++curIndex, totalIndex);
                    ScriptDatabaseUsersInRoles(stream);

                    ShowProcess("Scripting schemas", ++curIndex, totalIndex);
                    ScriptDatabaseSchemas(stream);

                    ShowProcess("Scripting user defiend types", ++curIndex, totalIndex);
                    ScriptUserDefinedTypes(stream);

                    // The returned list is reused below for table data, computed columns and
                    // primary keys instead of reading the catalog again.
                    ShowProcess("Scripting table structures", ++curIndex, totalIndex);
                    List<SQLTable> tables;
                    ScriptDatabaseTables(stream, out tables);

                    if (scriptData)
                    {
                        // Example: with 3 tables the total becomes 20. The tables report steps 8,
                        // 9 and 10, and foreign keys then report 11 of 20.
                        totalIndex += tables.Count;

                        for (int index = 0; index < tables.Count; index++)
                        {
                            var table = tables[index];
                            ShowProcess(string.Format("Scripting contents of {0} table", table.Name), ++curIndex, totalIndex);
                            // Data is written right after the table structures. Foreign keys,
                            // check constraints and database triggers come later in the script, so
                            // they do not exist yet when these INSERT statements run.
                            table.ScriptData(ConnectionString, stream, TableDataActionType.InsertOnly);
                        }
                    }

                    ShowProcess("Scripting foreign keys", ++curIndex, totalIndex);
                    // A null tables list means no filter, so the keys of every table are scripted.
                    ScriptDatabaseForeignKeys(stream, null);

                    ShowProcess("Scripting executing entities", ++curIndex, totalIndex);
                    // A null tables list also leaves triggers unfiltered. The two-argument
                    // overload requests functions, procedures, triggers and views.
                    ScriptDatabaseExecEntities(stream, null);
                    
                    ShowProcess("Scripting computed columns", ++curIndex, totalIndex);
                    // Because this step comes after the code objects, computed column scripts can
                    // refer to functions that the script has already created.
                    ScriptComputedColumns(stream, tables);

                    ShowProcess("Scripting primary keys", ++curIndex, totalIndex);
                    ScriptPrimaryKeys(stream, tables);

                    ShowProcess("Scripting fulltext catalogs", ++curIndex, totalIndex);
                    ScriptFulltextCatalogs(stream);

                    ShowProcess("Scripting fulltext indexes", ++curIndex, totalIndex);
                    ScriptFulltextIndexes(stream);

                    ShowProcess("Scripting principal permissions", ++curIndex, totalIndex);
                    ScriptPrincipalsPermissions(stream);

                    ShowProcess("Scripting check constraints", ++curIndex, totalIndex);
                    // A null tables list scripts the check constraints of all tables.
                    ScriptCheckConstraints(stream, null);

                    ShowProcess("Scripting XML indexes", ++curIndex, totalIndex);
                    // Writes nothing when the server major version is below 9.
                    ScriptXmlIndexes(stream);

                    ShowProcess("Scripting database triggers", ++curIndex, totalIndex);
                    ScriptDatabaseTriggers(stream);
                }
                catch (StopException) { }

                stream.Flush();
            }
        }

        /// <summary>
        /// Script And Write all database(databaes, tables, users, views, stored procedures...) entities to the output stream.
        /// </summary>
        /// <param name="stream">Output stream to write data.</param>
        public void ScriptDatabaseEntities(Stream stream)
        {
            // Shorthand that always includes table contents.
            ScriptDatabaseEntities(stream, true);
        }

        /// <summary>
        /// Looks up one user table by its schema-qualified name and loads its members. The name is
        /// split on dots: "sales.Orders" gives schema sales and table Orders, and a bare "Orders"
        /// falls back to schema dbo. Only the first two parts are read, and brackets are kept as
        /// part of the names. When no table matches, the SQLTable created before the query is
        /// returned as it is, never null.
        /// </summary>
        public SQLTable GetTable(string tableName)
        {
            string[] tableNameParts = tableName.Trim().Split('.');
            string tableSchemaName = "dbo";
            if (tableNameParts.Length > 1)
            {
                tableSchemaName = tableNameParts[0];
                tableName = tableNameParts[1];
            }

            SQLTable table = new SQLTable();
            string databaseName = _connectionStrBuilder.InitialCatalog;

            // The table and schema names go in as parameters, while the database name is formatted
            // into USE. A schema and name pair matches at most one table, and only the first row
            // is read.
            var scriptTableSql = string.Format(@"USE [{0}]
SELECT t.[name] AS TableName,
                    t.object_id AS TableId,
                    sc.[name] AS SchemaName
                    FROM sys.tables t 
                    LEFT JOIN sys.schemas sc WITH (NOLOCK) ON t.schema_id=sc.schema_id
                    WHERE sc.name IS NOT NULL AND t.[name] = @tableName AND sc.[name] = @schemaName 
                    ORDER BY t.object_id;", databaseName);
            using(SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand cmd = new SqlCommand(scriptTableSql, connection);
                // CommandTimeout is in seconds, so each query may run for up to 600000 seconds;
                // the same value is set on every command in the class.
                cmd.CommandTimeout = 600000;
                cmd.Parameters.AddWithValue("tableName", tableName);
                cmd.Parameters.AddWithValue("schemaName", tableSchemaName);
                connection.Open();
                // CloseConnection closes the connection together with the reader, and the using
                // block disposes the connection in either case.
                SqlDataReader dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                if(dataReader.HasRows)
                {
                    if(dataReader.Read())
                    {
                         table = new SQLTable()
                            {
                                Columns = new List<SQLColumn>(),
                                Id = dataReader["TableId"],
                                Name = Convert.ToString(dataReader["TableName"]),
                                SchemaName = Convert.ToString(dataReader["SchemaName"])
                            };
                            // InitializeMembers receives the connection string rather than this
                            // open connection, and it fills the columns and other members before
                            // the table is returned.
                            table.InitializeMembers(ConnectionString);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Script Tables
        /// </summary>
        /// <param name="stream">stream target</param>
        public SQLTable ScriptTable(Stream stream, string tableName, 
                TableStructureActionType structureActionType,
                TableDataActionType dataActionType)
        {
            // The lookup runs before the stream checks, so the table is queried and returned even
            // when nothing can be written.
            SQLTable table = GetTable(tableName);

            // With a usable stream, the output is a comment header, a USE batch for the
            // connection's database, the table's CREATE script and then its data, in that order.
            if (stream != null && stream.CanWrite && !string.IsNullOrEmpty(tableName))
            {
                // AutoFlush pushes each Write straight to the underlying stream, which keeps the
                // order of output from this writer and from other writers on the same stream. The
                // writer is left undisposed, because disposing a StreamWriter would also close the
                // shared stream.
                StreamWriter streamWriter = new StreamWriter(stream) {AutoFlush = true};
                streamWriter.Write("\r\n--Table {0}\r\n", table.FullName);

                var databaseName = _connectionStrBuilder.InitialCatalog;
                streamWriter.Write(string.Format(@"
USE [{0}]
GO
", databaseName));
                streamWriter.Write(table.Script());
                // ScriptData writes to the raw stream. AutoFlush has already pushed the structure
                // text out ahead of it.
                table.ScriptData(ConnectionString, stream, dataActionType);
            }
            return table;
        }

        /// <summary>
        /// Writes ALTER statements for the computed columns of the given tables under one header
        /// and USE batch. Unlike ScriptComputedColumns, it does not test CanWrite. It writes
        /// nothing when stream or tables is null, or when no table has computed columns.
        /// </summary>
        public void ScriptTablesComputedColumns(Stream stream, List<SQLTable> tables)
        {
            if (stream != null && tables != null)
            {
                // The script is built in memory first, so the header is written only when at least
                // one column produced text.
                StringBuilder scriptBuilder = new StringBuilder();
                foreach (var table in tables)
                {
                    foreach (var computedColumn in table.ComputedColumns)
                    {
                        scriptBuilder.Append(computedColumn.GetAlterComputedColumnScript());
                    }
                }

                if (scriptBuilder.Length > 0)
                {
                    var streamWriter = new StreamWriter(stream) { AutoFlush = true };
                    var databaseName = _connectionStrBuilder.InitialCatalog;

                    streamWriter.Write("\r\n--Computed Columns\r\n");
                    streamWriter.Write(string.Format(@"
USE [{0}]
GO
", databaseName));
                    streamWriter.Write(scriptBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Raises ScriptProgress with the step message and its position. With no subscriber it does
        /// nothing, and a run can then never be stopped. A handler asks to stop by setting Stop on
        /// the event args, which becomes a StopException that unwinds the current run.
        /// </summary>
        private void ShowProcess(string message, int curIndex, int totalScriptBreaks)
        {
            if (ScriptProgress != null)
            {
                SQLScriptProgressEventArgs e = new SQLScriptProgressEventArgs(message, curIndex, totalScriptBreaks);
                ScriptProgress(this, e);
                if (e.Stop)
                    throw new StopException();
            }
        }

        /// <summary>
        /// Script database
        /// </summary>
        /// <param name="stream">Output stream to write database.</param>
        public void ScriptDatabase(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                StreamWriter streamWriter = new StreamWriter(stream);
                // The header text starts the buffer, and nothing at all is written unless the
                // database row is found.
                StringBuilder scriptBuilder = new StringBuilder("\r\n--Create database\r\n");
                StringBuilder scriptDatabaseProperties = new StringBuilder();
                var databaseName = _connectionStrBuilder.InitialCatalog;

                // The lookup runs in the target database and reads that database's row from
                // sys.databases by name. SELECT * is used because the options below read many
                // columns by name.
                scriptDatabaseProperties.AppendFormat("USE [{0}]\r\n", databaseName);
                scriptDatabaseProperties.Append(@"SELECT TOP 1 *
	                FROM sys.databases 
	                WHERE [name] = @dbName;");
                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptDatabaseProperties.ToString(), connection)
                                                 {
                                                     CommandTimeout = 600000
                                                 };

                        command.Parameters.AddWithValue("dbName", databaseName);
                        connection.Open();

                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        // If no row has that name, the stream is left untouched and the method
                        // returns quietly.
                        if (reader.HasRows && reader.Read())
                        {
                            // Creation runs from master and only when no database of that name
                            // exists. Run against a server that already has the database, the
                            // script skips CREATE and goes on to the ALTER options.
                            scriptBuilder.Append(@"
USE [master]
GO
IF NOT EXISTS ");
                            scriptBuilder.AppendFormat("(SELECT [name] FROM sys.databases WHERE name = N'{0}')", databaseName);
                            scriptBuilder.Append(@"
BEGIN
");
                            // Without a stored collation, the CREATE statement keeps the server
                            // default collation.
                            scriptBuilder.AppendFormat("CREATE DATABASE [{0}] ", databaseName);

                            string collation_name = Convert.ToString(reader["collation_name"]);
                            if (!string.IsNullOrEmpty(collation_name))
                            {
                                scriptBuilder.AppendFormat("COLLATE {0}", collation_name);
                            }

                            scriptBuilder.Append(@"
END
GO
");

                            // The numeric level from sys.databases goes straight into
                            // sp_dbcmptlevel, e.g. 100 becomes @new_cmptlevel=100.
                            string compatibility_level = Convert.ToString(reader["compatibility_level"]);
                            if (!string.IsNullOrEmpty(compatibility_level))
                            {
                                scriptBuilder.AppendFormat("EXEC dbo.sp_dbcmptlevel @dbname=N'{0}', @new_cmptlevel={1}", databaseName, compatibility_level);
                                scriptBuilder.Append(@"
GO
");
                            }

                            // Full-text is enabled or disabled from is_fulltext_enabled, but only
                            // when the full-text service is installed. The IF keeps this part
                            // runnable on servers without that service.
                            scriptBuilder.AppendFormat(@"IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
BEGIN
	EXEC [{0}].[dbo].[sp_fulltext_database] @action = '{1}'
END
GO
", databaseName, (Convert.ToBoolean(reader["is_fulltext_enabled"]) ? "enable" : "disable"));

                            // Each option below maps a bit column to its keyword pair: 1 gives ON,
                            // 0 gives OFF, or the other keyword shown. Each option is written as
                            // its own GO batch.
                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET ANSI_NULL_DEFAULT {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_ansi_null_default_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET ANSI_NULLS {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_ansi_nulls_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET ANSI_PADDING {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_ansi_padding_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET ANSI_WARNINGS {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_ansi_warnings_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET ARITHABORT {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_arithabort_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET AUTO_CLOSE {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_auto_close_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET AUTO_CREATE_STATISTICS {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_auto_create_stats_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET AUTO_SHRINK {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_auto_shrink_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_auto_update_stats_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET CURSOR_CLOSE_ON_COMMIT {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_cursor_close_on_commit_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET CURSOR_DEFAULT {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_local_cursor_default"]) ? "LOCAL" : "GLOBAL"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET CONCAT_NULL_YIELDS_NULL {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_concat_null_yields_null_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET NUMERIC_ROUNDABORT {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_numeric_roundabort_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET QUOTED_IDENTIFIER {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_quoted_identifier_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET RECURSIVE_TRIGGERS {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_recursive_triggers_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_broker_enabled"]) ? "ENABLE_BROKER" : "DISABLE_BROKER"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS_ASYNC {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_auto_update_stats_async_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET DATE_CORRELATION_OPTIMIZATION {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_date_correlation_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET TRUSTWORTHY {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_trustworthy_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET TRUSTWORTHY {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_trustworthy_on"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["snapshot_isolation_state"]) ? "ON" : "OFF"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET PARAMETERIZATION {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_parameterization_forced"]) ? "FORCED" : "SIMPLE"));

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_read_only"]) ? "READ_ONLY" : "READ_WRITE"));

                            // The three _desc columns already hold keyword text such as FULL or
                            // MULTI_USER, and they are inserted unchanged.
                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET RECOVERY {1}\r\nGO\r\n", databaseName, reader["recovery_model_desc"]);

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET {1}\r\nGO\r\n", databaseName, reader["user_access_desc"]);

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET PAGE_VERIFY {1}\r\nGO\r\n", databaseName, reader["page_verify_option_desc"]);

                            scriptBuilder.AppendFormat("ALTER DATABASE [{0}] SET DB_CHAINING {1}\r\nGO\r\n", databaseName, (Convert.ToBoolean(reader["is_db_chaining_on"]) ? "ON" : "OFF"));

                            // Switches to the scripted database so the sections that follow run
                            // there, including those that write no USE of their own, such as
                            // roles.
                            scriptBuilder.AppendFormat("\r\nUSE [{0}]\r\nGO\r\n", databaseName);

                            // This writer has no AutoFlush, so the explicit Flush moves the text
                            // into the stream before the next step creates its own writer.
                            streamWriter.Write(scriptBuilder.ToString());
                            streamWriter.Flush();
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any failure is rethrown with the original exception as InnerException. This
                    // includes a DBNull option value, which Convert.ToBoolean rejects.
                    throw new ApplicationException("An error occured while getting database information.", exc);
                }
            }
        }
        
        /// <summary>
        /// Reads every user table except sysdiagrams into tables, in object_id order. When stream
        /// is non-null, it also writes each table's CREATE script under a header. The out list is
        /// created before the query, so it is an empty list, not null, when the database has no
        /// tables.
        /// </summary>
        private void ScriptDatabaseTables(Stream stream, out List<SQLTable> tables)
        {
            tables = new List<SQLTable>();

            var databaseName = _connectionStrBuilder.InitialCatalog;

            var scriptTablesSql = new StringBuilder();

            scriptTablesSql.AppendFormat("USE [{0}]\r\n", databaseName);
            // The LEFT JOIN together with sc.name IS NOT NULL keeps only tables whose schema row
            // exists. sysdiagrams, the diagram storage table, is left out.
            scriptTablesSql.Append(@"SELECT t.[name] AS TableName,
                    t.object_id AS TableId,
                    sc.[name] AS SchemaName
                    FROM sys.tables t 
                    LEFT JOIN sys.schemas sc WITH (NOLOCK) ON t.schema_id=sc.schema_id
                    WHERE sc.name IS NOT NULL AND NOT t.[name] = N'sysdiagrams'
                    ORDER BY t.object_id;");

            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    SqlCommand command = new SqlCommand(scriptTablesSql.ToString(), connection) {CommandTimeout = 600000};
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                    // With no rows, no header is written and tables stays empty.
                    if (reader.HasRows)
                    {
                        StreamWriter streamWriter = null;
                        if (stream != null)
                        {
                            // This check does not test CanWrite; callers pass either null or a
                            // stream they have already checked.
                            streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Database Tables\r\n");

                            streamWriter.Write(string.Format(@"
USE [{0}]
GO
", databaseName));
                        }

                        // All rows are read into the list before InitializeMembers runs for any
                        // table.
                        while (reader.Read())
                        {
                            tables.Add(new SQLTable()
                            {
                                Columns = new List<SQLColumn>(),
                                Id = reader["TableId"],
                                Name = Convert.ToString(reader["TableName"]),
                                SchemaName = Convert.ToString(reader["SchemaName"])
                            });
                        }

                        // Members are loaded even when stream is null. ScriptDatabaseData relies
                        // on this: it passes null and then calls ScriptData on each table.
                        foreach (var table in tables)
                        {
                            table.InitializeMembers(ConnectionString);
                            if (streamWriter != null)
                                streamWriter.Write(table.Script());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new ApplicationException("An error occured while getting tables information.", exc);
            }
        }

        /// <summary>
        /// Script foreignKeys to define relations between table.
        /// </summary>
        /// <param name="stream">Output stream to write database.</param>
        public void ScriptDatabaseForeignKeys(Stream stream, List<SQLTable> tables)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;

                var scriptFKSql = new StringBuilder();

                scriptFKSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Returns one row per column of each foreign key. fkc supplies the column pairs
                // and fk the constraint options, and the LEFT JOINs add table, schema and column
                // names for both sides.
                scriptFKSql.Append(@"SELECT 
                    fk.[name] AS [Name],
                    pt.[name] AS ParentTableName,
                    pts.[name] AS ParentTableSchema,
                    pc.[name] AS ParentColumnName,
                    rt.[name] AS RefTableName,
                    rts.[name] AS RefTableSchema,
                    rc.[name] AS RefColumnName,
                    fk.[delete_referential_action_desc] AS DeleteRule,
                    fk.[update_referential_action_desc] AS UpdateRule,
                    fk.[is_not_for_replication] AS NotForReplication,
                    fk.[is_disabled] AS NotEnforceConstraint,
                    fk.[is_not_trusted] AS IsNotTrusted
                    FROM sys.foreign_key_columns fkc 
                    LEFT JOIN sys.foreign_keys fk ON fkc.[constraint_object_id] = fk.[object_id]
                    --parent table info
                    LEFT JOIN sys.tables pt ON fkc.[parent_object_id] = pt.[object_id]
                    LEFT JOIN sys.schemas pts ON pt.[schema_id] = pts.[schema_id]
                    LEFT JOIN sys.columns pc ON pc.[column_id] = fkc.[parent_column_id] AND 
                        pc.[object_id] = fkc.[parent_object_id]
                    --referenced table info
                    LEFT JOIN sys.tables rt ON fkc.[referenced_object_id] = rt.[object_id]
                    LEFT JOIN sys.schemas rts ON rt.[schema_id] = rts.[schema_id]
                    LEFT JOIN sys.columns rc ON rc.[column_id] = fkc.[referenced_column_id] AND 
                        rc.[object_id] = fkc.[referenced_object_id]");

                // A non-empty tables list limits output to keys whose parent table is in the list.
                // The ids are joined with commas, e.g. ids 101 and 205 give WHERE
                // fk.parent_object_id IN (101,205). A null or empty list means every key in the
                // database.
                if (tables != null && tables.Count > 0)
                {
                    StringBuilder tablesIds = new StringBuilder();
                    foreach (var table in tables)
                    {
                        if (tablesIds.Length > 0) tablesIds.Append(",");
                        tablesIds.Append(table.Id);
                    }

                    scriptFKSql.AppendFormat(" WHERE fk.parent_object_id IN ({0}) ", tablesIds);
                }

                // The sort keeps all column rows of one key next to each other and in constraint
                // column order, which the grouping loop below depends on.
                scriptFKSql.Append(@"ORDER BY ParentTableName, RefTableName, Name, fkc.[constraint_column_id];");



                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptFKSql.ToString(), connection) {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);

                        if (reader.HasRows)
                        {
                            // The header and USE are written only when at least one key exists.
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Foreign Keys\r\n");

                            streamWriter.Write(string.Format(@"
USE [{0}]
GO
", databaseName));

                            // lastFKey holds the key being assembled. A row that repeats its name,
                            // parent table and referenced table becomes an extra column part. A
                            // row for another key sends the finished key to the stream. Example:
                            // FK_Order over (CustomerId, RegionId) arrives as two rows; the second
                            // goes into ComplexFKeyParts of the first, and FK_Order is written
                            // when the next key's row appears.
                            SQLForeignKey lastFKey = null;
                            while (reader.Read())
                            {
                                SQLForeignKey sqlFKey = new SQLForeignKey()
                                {
                                    DeleteRule = Convert.ToString(reader["DeleteRule"]),
                                    Name = Convert.ToString(reader["Name"]),
                                    IsNotTrusted = Convert.ToBoolean(reader["IsNotTrusted"]),
                                    NotForReplication = Convert.ToBoolean(reader["NotForReplication"]),
                                    NotEnforceConstraint = Convert.ToBoolean(reader["NotEnforceConstraint"]),
                                    ParentColumnName = Convert.ToString(reader["ParentColumnName"]),
                                    ParentTableName = Convert.ToString(reader["ParentTableName"]),
                                    ParentTableSchema = Convert.ToString(reader["ParentTableSchema"]),
                                    RefColumnName = Convert.ToString(reader["RefColumnName"]),
                                    RefTableName = Convert.ToString(reader["RefTableName"]),
                                    RefTableSchema = Convert.ToString(reader["RefTableSchema"]),
                                    UpdateRule = Convert.ToString(reader["UpdateRule"]),
                                };

                                if (lastFKey == null) lastFKey = sqlFKey;
                                else if (lastFKey.Name == sqlFKey.Name &&
                                    lastFKey.ParentTableName == sqlFKey.ParentTableName &&
                                    lastFKey.ParentTableSchema == sqlFKey.ParentTableSchema &&
                                    lastFKey.RefTableName == sqlFKey.RefTableName &&
                                    lastFKey.RefTableSchema == sqlFKey.RefTableSchema)
                                {
                                    if (lastFKey.ComplexFKeyParts == null) lastFKey.ComplexFKeyParts 
                                        = new List<SQLForeignKey>();
                                    lastFKey.ComplexFKeyParts.Add(sqlFKey);
                                }
                                else
                                {
                                    streamWriter.Write(lastFKey.Script());
                                    lastFKey = sqlFKey;
                                }
                            }

                            // No different row follows the last key, so it is written here after
                            // the loop, once IsScripted shows it has not been written yet.
                            if (lastFKey != null && !lastFKey.IsScripted)
                            {
                                streamWriter.Write(lastFKey.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting foreign keys information.", exc);
                }
            }
        }

        /// <summary>
        /// Script database triggers, views, stored procedures, triggers and scalar or inline or fromtable functions.
        /// </summary>
        /// <param name="stream">Output stream to write database.</param>
        /// <param name="structureActionType">script database triggers, views, stored procedures, triggers and scalar or inline or fromtable functions.</param>
        public void ScriptDatabaseExecEntities(Stream stream, List<SQLTable> tables, DatabaseStructureActionType structureActionType)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;

                var scriptExecSql = new StringBuilder();

                scriptExecSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Selects each object not shipped with the server, with its definition text, its
                // own ANSI_NULLS and QUOTED_IDENTIFIER settings and the database defaults. The
                // diagram support objects are left out by name. The type filter is appended after
                // the open parenthesis.
                scriptExecSql.Append(@"SELECT 
                    o1.[name] AS [Name],
                    o1.[type] AS [Type],
                    OBJECT_DEFINITION(o1.[object_id]) AS [SqlScript],
                    CAST(OBJECTPROPERTY(o1.[object_id], N'ExecIsQuotedIdentOn') AS bit) AS [QuotedIdentifierStatus],
                    CAST(OBJECTPROPERTY(o1.[object_id], N'ExecIsAnsiNullsOn') AS bit) AS [AnsiNullsOnStatus],
                    db.is_ansi_nulls_on AS [DatabaseAnsiNullsOnStatus],
                    db.is_quoted_identifier_on AS [DatabaseQuotedIdentifierStatus],
                    sch.[name] AS SchemaName
                    FROM sys.objects o1
                    JOIN sys.schemas sch ON o1.[schema_id] = sch.[schema_id]
                    JOIN sys.databases db ON db.[name] = @dbName
                    WHERE
                    o1.is_ms_shipped = 0 AND 
                    NOT o1.[name] = N'fn_diagramobjects' AND
                    NOT o1.[name] = N'sp_alterdiagram' AND
                    NOT o1.[name] = N'sp_creatediagram' AND
                    NOT o1.[name] = N'sp_dropdiagram' AND
                    NOT o1.[name] = N'sp_helpdiagramdefinition' AND
                    NOT o1.[name] = N'sp_helpdiagrams' AND
                    NOT o1.[name] = N'sp_renamediagram' AND
                    NOT o1.[name] = N'sp_upgraddiagrams' AND (");

                // whereContentAdded tells each later branch whether it must put OR before its type
                // test. Example: Functions | Views gives (o1.[type] = 'TF' OR o1.[type] = 'FN' OR
                // o1.[type] = 'IF' OR o1.[type] = 'V');.
                bool whereContentAdded = false;
                // Flags are tested with a bitwise AND, so any combination of
                // DatabaseStructureActionType values can be requested.
                if ((structureActionType & DatabaseStructureActionType.Functions) > 0)
                {
                    scriptExecSql.Append(@"o1.[type] = 'TF' OR o1.[type] = 'FN' OR o1.[type] = 'IF'");
                    whereContentAdded = true;
                }
                if ((structureActionType & DatabaseStructureActionType.StoredProcedures) > 0)
                {
                    if(whereContentAdded)
                    {
                        scriptExecSql.Append(@" OR ");
                    }
                    scriptExecSql.Append(@"o1.[type] = 'P'");
                    whereContentAdded = true;
                }
                if ((structureActionType & DatabaseStructureActionType.Triggers) > 0)
                {
                    if (whereContentAdded)
                    {
                        scriptExecSql.Append(@" OR ");
                    }
                    scriptExecSql.Append(@"o1.[type] = 'TR'");
                    if (tables != null && tables.Count > 0)
                    {
                        var tablesIds = new StringBuilder();
                        foreach (var table in tables)
                        {
                            if (tablesIds.Length > 0) tablesIds.Append(",");
                            tablesIds.Append(table.Id);
                        }
                        // AND binds tighter than OR in T-SQL, so this table filter limits only the
                        // trigger test. Functions, procedures and views are still returned for the
                        // whole database.
                        scriptExecSql.AppendFormat(" AND o1.parent_object_id IN ({0}) ", tablesIds);
                    }
                    whereContentAdded = true;
                }
                if ((structureActionType & DatabaseStructureActionType.Views) > 0)
                {
                    if(whereContentAdded)
                    {
                        scriptExecSql.Append(@" OR ");
                    }
                    scriptExecSql.Append(@"o1.[type] = 'V'");
                }
                scriptExecSql.Append(@");");
                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptExecSql.ToString(), connection) {CommandTimeout = 600000};
                        command.Parameters.AddWithValue("dbName", databaseName);
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            List<SQLExecEntity> execEntities = new List<SQLExecEntity>();

                            while (reader.Read())
                            {
                                SQLExecEntity execEntity = new SQLExecEntity()
                                {
                                    Name = Convert.ToString(reader["Name"]),
                                    SchemaName = Convert.ToString(reader["SchemaName"]),
                                    SqlScript = Convert.ToString(reader["SqlScript"]),
                                    Type = Convert.ToString(reader["Type"]),
                                    AnsiNullsOnStatus = Convert.ToBoolean(reader["AnsiNullsOnStatus"]),
                                    QuotedIdentifierStatus = Convert.ToBoolean(reader["QuotedIdentifierStatus"]),
                                    DatabaseAnsiNullsOnStatus = Convert.ToBoolean(reader["DatabaseAnsiNullsOnStatus"]),
                                    DatabaseQuotedIdentifierStatus =
                                        Convert.ToBoolean(reader["DatabaseQuotedIdentifierStatus"])
                                };

                                // Loads the names of the objects this one depends on. The sort
                                // below matches them against the "[schema].[name]" form in
                                // IsNamed.
                                execEntity.InitDependsOnObjects(ConnectionString);

                                execEntities.Add(execEntity);
                            }

                            // Reorders the entities so that an object comes after the ones it
                            // uses. Each pass scans from the front. When an entity names a later
                            // entity in DependsOnObjects, and that later one does not depend back
                            // on it, the later one is moved in front and a new pass starts. Passes
                            // end when one finishes without a move. Example: [View1, Func1], with
                            // View1 depending on [dbo].[Func1], becomes [Func1, View1], and the
                            // next pass moves nothing.
                            bool needSwapping = true;

                            while (needSwapping)
                            {
                                needSwapping = false;

                                for (int outterIndex = 0; outterIndex < execEntities.Count; outterIndex++)
                                {
                                    var execEntity = execEntities[outterIndex];
                                    foreach (var dependsObject in execEntity.DependsOnObjects)
                                    {
                                        for (int innerIndex = outterIndex + 1; innerIndex < execEntities.Count; innerIndex++)
                                        {
                                            var innerEntity = execEntities[innerIndex];
                                            // The DependsOn check keeps mutually dependent objects
                                            // from being swapped back and forth forever; such a
                                            // pair keeps its current order.
                                            if (IsNamed(dependsObject, innerEntity) &&
                                                !DependsOn(innerEntity, execEntity, execEntities, new List<SQLExecEntity>()))
                                            {
                                                needSwapping = true;
                                                execEntities.RemoveAt(innerIndex);
                                                execEntities.Insert(outterIndex, innerEntity);
                                                // The break ends only the inner scan. The remaining
                                                // dependency names of the same entity are still
                                                // checked against the shifted list.
                                                break;
                                            }
                                        }
                                    }

                                    // Any move ends the pass, so the next pass starts from index 0
                                    // on the changed list.
                                    if (needSwapping) break;
                                }
                            }

                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Executing Entities\r\n");

                            // Each definition is followed by GO, because CREATE PROCEDURE, VIEW,
                            // FUNCTION and TRIGGER must each start their own batch.
                            execEntities.ForEach(ee => streamWriter.Write(ee.Script() + "\r\nGO\r\n"));
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException(
                        "An error occured while getting stored procedures, triggers,functions or views information.", exc);
                }
            }
        }

        /// <summary>
        /// Tells whether the entity depends on the other one, directly or through the entities it depends on.
        /// </summary>
        private static bool DependsOn(SQLExecEntity entity, SQLExecEntity other, List<SQLExecEntity> entities, List<SQLExecEntity> visited)
        {
            // The visited list guards against dependency cycles. An entity met a second time
            // counts as not depending, which ends the recursion. Each call site passes a fresh
            // list.
            if (visited.Contains(entity)) return false;
            visited.Add(entity);
            foreach (var dependsObject in entity.DependsOnObjects)
            {
                // Names that match no entity in the list, such as tables, are skipped. A match
                // that is other ends the search with true; any other match is searched in turn.
                var dependency = entities.Find(e => IsNamed(dependsObject, e));
                if (dependency == other || (dependency != null && DependsOn(dependency, other, entities, visited)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tells whether a name that sp_MSdependencies gives is the entity's.
        /// </summary>
        private static bool IsNamed(string dependsObject, SQLExecEntity entity)
        {
            // Trims and lowercases the given name and compares it with the entity's bracketed
            // two-part name. So " [DBO].[GetTotal] " matches schema dbo and name GetTotal.
            return dependsObject.Trim().ToLower() == string.Format("[{0}].[{1}]", entity.SchemaName, entity.Name).ToLower();
        }

        public void ScriptDatabaseExecEntities(Stream stream, List<SQLTable> tables)
        {
            // Requests all four kinds of object; the tables argument filters only triggers.
            ScriptDatabaseExecEntities(stream, tables, DatabaseStructureActionType.Functions | DatabaseStructureActionType.StoredProcedures |
                DatabaseStructureActionType.Triggers | DatabaseStructureActionType.Views);
        }

        /// <summary>
        /// Writes ALTER scripts for the computed columns of the given tables under one header.
        /// Nothing is written for a null or empty list, or when no table has computed columns.
        /// ScriptDatabaseEntities passes the list it got from ScriptDatabaseTables.
        /// </summary>
        public void ScriptComputedColumns(Stream stream, List<SQLTable> tables)
        {
            if (stream != null && stream.CanWrite && tables != null && tables.Count > 0)
            {
                StringBuilder scriptBuilder = new StringBuilder();
                foreach (var table in tables)
                {
                    foreach (var computedColumn in table.ComputedColumns)
                    {
                        scriptBuilder.Append(computedColumn.GetAlterComputedColumnScript());
                    }
                }

                if (scriptBuilder.Length > 0)
                {
                    var databaseName = _connectionStrBuilder.InitialCatalog;
                    var streamWriter = new StreamWriter(stream) {AutoFlush = true};

                    streamWriter.Write("\r\n--Computed Columns\r\n");
                    streamWriter.Write(string.Format(@"
USE [{0}]
GO
", databaseName));
                    streamWriter.Write(scriptBuilder.ToString());
                }
            }
        }

        public void ScriptDatabaseSchemas(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;

                var scriptSchemasSql = new StringBuilder();

                scriptSchemasSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // The self-join on schema_id returns each schema once, paired through principal_id
                // with the name of its owner. Every schema is listed, built-in ones included, and
                // SQLSchema.Script decides what text each one produces.
                scriptSchemasSql.Append(@"SELECT 
	                sch2.[name] AS [Name],
	                dp.[name] AS [Principal]
	                FROM sys.schemas sch1
	                JOIN sys.schemas sch2 ON sch1.[schema_id] = sch2.[schema_id]
	                JOIN sys.database_principals dp ON sch1.[principal_id] = dp.[principal_id];");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptSchemasSql.ToString(), connection) {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Database Schemas\r\n");

                            streamWriter.Write(string.Format(@"
USE [{0}]
GO
", databaseName));
                            while (reader.Read())
                            {
                                SQLSchema sqlSchema = new SQLSchema()
                                {
                                    Name = Convert.ToString(reader["Name"]),
                                    Principal = Convert.ToString(reader["Principal"])
                                };

                                streamWriter.Write(sqlSchema.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting shemas information.", exc);
                }
            }
        }

        /// <summary>
        /// Scripts server logins of type S or U from sys.server_principals, with their default
        /// database, default language and credential. These are server-level rows, so the USE line
        /// only sets the session database for the query.
        /// </summary>
        private void ScriptServerLogins(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                StringBuilder scriptSchemasSql = new StringBuilder("USE ");
                scriptSchemasSql.Append(_connectionStrBuilder.InitialCatalog);
                scriptSchemasSql.Append(Environment.NewLine);

                // The LEFT JOIN keeps logins that have no credential. Convert.ToString turns their
                // DBNull credential name into an empty string.
                scriptSchemasSql.Append(@"SELECT 
	                sp.[Name] AS [Name],
	                sp.[type] AS [Type],
	                sp.[default_database_name] AS DefaultDatabaseName,
	                sp.[default_language_name] AS DefaultLanguageName,
	                crd.[name] AS [Credential]
	                FROM sys.server_principals sp
	                LEFT JOIN sys.credentials crd ON sp.[credential_id] = crd.[credential_id]
	                WHERE sp.[type] = 'S' OR 
	                sp.[type] = 'U';");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptSchemasSql.ToString(), connection) {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create Logins\r\n");

                            while (reader.Read())
                            {
                                SQLLogin sqlLogin = new SQLLogin()
                                {
                                    Credential = Convert.ToString(reader["Credential"]),
                                    DefaultDatabaseName = Convert.ToString(reader["DefaultDatabaseName"]),
                                    DefaultLanguageName = Convert.ToString(reader["DefaultLanguageName"]),
                                    Name = Convert.ToString(reader["Name"]),
                                    Type = Convert.ToString(reader["Type"])
                                };

                                streamWriter.Write(sqlLogin.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting server logins information.", exc);
                }
            }
        }

        public void ScriptDatabaseRoles(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;

                var scriptRolesSql = new StringBuilder();

                scriptRolesSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Only database roles created by users are read: type R and not fixed. The owner
                // comes from a LEFT JOIN, so a role with no owning principal gets an empty Owner
                // after Convert.ToString.
                scriptRolesSql.Append(@"SELECT 
	                dp.[name] AS [Name],
	                op.[name] AS Owner
	                FROM sys.database_principals dp
	                LEFT JOIN sys.database_principals op ON dp.[owning_principal_id] = op.[principal_id]
	                WHERE dp.[type] = 'R' AND dp.[is_fixed_role] = 0;");


                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptRolesSql.ToString(), connection) {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            // No USE is written here. These statements run in the database the
                            // script is already in, which ScriptDatabase leaves set to the target.
                            streamWriter.Write("\r\n--Create Roles\r\n");

                            while (reader.Read())
                            {
                                SQLRole sqlRole = new SQLRole()
                                {
                                    Name = Convert.ToString(reader["Name"]),
                                    Owner = Convert.ToString(reader["Owner"])
                                };

                                streamWriter.Write(sqlRole.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting database roles information.", exc);
                }
            }
        }

        public void ScriptDatabaseUsers(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptUsersSql = new StringBuilder();

                scriptUsersSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Only principals of type S are read. Fixed roles and the built-in sys,
                // INFORMATION_SCHEMA and guest users are left out.
                scriptUsersSql.Append(@"SELECT 
                    [name] AS [UserName],
                    [default_schema_name] AS DefaultSchemaName
                    FROM sys.database_principals 
                    WHERE [type] IN (N'S') AND [is_fixed_role] = 0
                    AND NOT [name] IN ('sys', 'INFORMATION_SCHEMA', 'guest');");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptUsersSql.ToString(), connection) {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write(("\r\n--Create Users\r\n"));
                            // The Write overload with a format argument fills in the database
                            // name. No GO follows, so the USE shares a batch with the first user
                            // script.
                            streamWriter.Write("USE [{0}]\r\n", databaseName);

                            while (reader.Read())
                            {
                                var sqlUser = new SQLUser()
                                {
                                    DefaultSchemaName = Convert.ToString(reader["DefaultSchemaName"]),
                                    UserName = Convert.ToString(reader["UserName"])
                                };

                                streamWriter.Write(sqlUser.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting database users information.", exc);
                }
            }
        }

        public void ScriptDatabaseUsersInRoles(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptUsersInRolesSql = new StringBuilder();

                scriptUsersInRolesSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Each membership row pairs a member with a role. Members that are fixed roles,
                // and dbo, are left out.
                scriptUsersInRolesSql.Append(@"SELECT 
	                mp.[name] AS MemberName,
	                rp.[name] AS RoleName
	                FROM sys.database_role_members drm
	                JOIN sys.database_principals mp ON drm.[member_principal_id] = mp.[principal_id]
	                JOIN sys.database_principals rp ON drm.[role_principal_id] = rp.[principal_id]
	                WHERE mp.[is_fixed_role] = 0 AND NOT mp.[name] = 'dbo';");


                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptUsersInRolesSql.ToString(), connection) {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write(("\r\n--Add Users To Roles\r\n"));
                            streamWriter.Write("USE [{0}]\r\nGO\r\n", databaseName);

                            while (reader.Read())
                            {
                                // Single quotes are doubled before the names go into N'...'
                                // literals, e.g. Sales'Team becomes N'Sales''Team'. Each call gets
                                // its own GO.
                                streamWriter.Write("EXEC sp_addrolemember N'{0}', N'{1}'\r\nGO\r\n",
                                    Convert.ToString(reader["RoleName"]).Replace("'", "''"),
                                    Convert.ToString(reader["MemberName"]).Replace("'", "''"));
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting database users in roles information.", exc);
                }
            }
        }

        public void ScriptFulltextCatalogs(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptFulltextCatalogsSql = new StringBuilder();

                scriptFulltextCatalogsSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Reads each full-text catalog with its filegroup name from sys.sysfiles and its
                // owner. The LEFT JOINs keep catalogs that lack either one, leaving those fields
                // empty.
                scriptFulltextCatalogsSql.Append(@"SELECT 
	                fc.[name] AS [Name],
	                sf.[name] AS [FileGroup],
	                fc.[path] AS [Path],
	                fc.[is_accent_sensitivity_on] AS [AccentSensitivity],
	                fc.[is_default] AS [IsDefault],
	                dp.[name] AS [Owner]
	                FROM sys.fulltext_catalogs fc
	                LEFT JOIN sys.sysfiles sf ON fc.[file_id] = sf.[fileid]
	                LEFT JOIN sys.database_principals dp ON fc.[principal_id] = dp.[principal_id];");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptFulltextCatalogsSql.ToString(), connection)
                            {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create Fulltext Catalogs\r\n");

                            // All catalog scripts share one IF block guarded by the full-text
                            // service check, closed by END and GO after the loop. A server without
                            // full-text skips them all together.
                            streamWriter.Write(@"IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
BEGIN
");

                            while (reader.Read())
                            {
                                SQLFulltextCatalog sqlFullCatalog = new SQLFulltextCatalog()
                                {
                                    AccentSensitivity = Convert.ToBoolean(reader["AccentSensitivity"]),
                                    FileGroup = Convert.ToString(reader["FileGroup"]),
                                    IsDefault = Convert.ToBoolean(reader["IsDefault"]),
                                    Name = Convert.ToString(reader["Name"]),
                                    Owner = Convert.ToString(reader["Owner"]),
                                    Path = Convert.ToString(reader["Path"])
                                };

                                streamWriter.Write(sqlFullCatalog.Script());
                            }
                            streamWriter.Write("\r\nEND\r\n");
                            streamWriter.Write("\r\nGO\r\n");
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting databasefulltext catalogs information.", exc);
                }
            }
        }

        public void ScriptFulltextIndexes(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptFulltextIndexesSql = new StringBuilder();

                scriptFulltextIndexesSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Returns one row per indexed column, sorted by table name so that the columns of
                // one table's index arrive together. The language alias, type column, key index
                // and catalog are added by LEFT JOINs.
                scriptFulltextIndexesSql.Append(@"SELECT 
	                t.[name] AS TableName,
	                sch.[name] AS TableSchema,
	                c.[name] AS ColumnName,
	                tc.[name] AS TypeColumnName,
	                l.[alias] AS LanguageName,
	                i.[name] AS KeyIndexName,
	                fc.[name] AS FulltextCatalogName
	                FROM sys.fulltext_index_columns fic
	                LEFT JOIN sys.columns c ON c.[column_id] = fic.[column_id] AND fic.object_id = c.object_id
	                LEFT JOIN sys.tables t ON fic.[object_id] = t.[object_id]
	                LEFT JOIN sys.schemas sch ON t.[schema_id] = sch.[schema_id]
	                LEFT JOIN sys.columns tc ON fic.[type_column_id] = tc.[column_id] AND fic.[object_id] = tc.[object_id]
	                LEFT JOIN sys.syslanguages l ON fic.[language_id] = l.[lcid]
	                LEFT JOIN sys.fulltext_indexes fi ON fic.[object_id] = fi.[object_id]
	                LEFT JOIN sys.indexes i ON fi.[unique_index_id] = i.[index_id] AND
		                fi.[object_id] = i.[object_id]
	                LEFT JOIN sys.fulltext_catalogs fc ON fi.[fulltext_catalog_id] = 
		                fc.[fulltext_catalog_id]
	                ORDER BY t.[name];");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptFulltextIndexesSql.ToString(), connection)
                        {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create Fulltext Indexes\r\n");
                            streamWriter.Write(@"IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
BEGIN
");
                            // Consecutive rows with the same table name are folded into one
                            // SQLFulltextIndex. Example: rows Docs.Title, Docs.Body and Notes.Text
                            // give two indexes, Docs with two columns and Notes with one.
                            string tableName = "", lastTableName = "";

                            var fulltextIndexes = new List<SQLFulltextIndex>();

                            SQLFulltextIndex fulltextIndex = null;

                            while (reader.Read())
                            {
                                tableName = Convert.ToString(reader["TableName"]);

                                // lastTableName starts empty, so the first row opens a new index
                                // for any non-empty table name.
                                if (tableName != lastTableName)
                                {
                                    fulltextIndex = new SQLFulltextIndex()
                                                        {
                                                            FulltextCatalogName = Convert.ToString(reader["FulltextCatalogName"]),
                                                            KeyIndexName = Convert.ToString(reader["KeyIndexName"]),
                                                            TableName = tableName,
                                                            TableSchema = Convert.ToString(reader["TableSchema"])
                                                        };
                                    fulltextIndexes.Add(fulltextIndex);
                                }

                                fulltextIndex.IndexColumns.Add(new SQLFulltextIndexColumn()
                                    {
                                        ColumnName = Convert.ToString(reader["ColumnName"]),
                                        LanguageName = Convert.ToString(reader["LanguageName"]),
                                        TypeColumnName = Convert.ToString(reader["TypeColumnName"])
                                    });

                                lastTableName = tableName;
                            }

                            // The indexes are written only after all rows are read, inside the
                            // same kind of full-text IF block that the catalogs use.
                            fulltextIndexes.ForEach(fti => streamWriter.Write(fti.Script()));

                            streamWriter.Write("\r\nEND\r\n");
                            streamWriter.Write("\r\nGO\r\n");
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting databasefulltext indexes information.", exc);
                }
            }
        }

        public void ScriptDatabaseTriggers(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptDBTriggersSql = new StringBuilder();

                scriptDBTriggersSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Selects database-level triggers only. Table triggers are scripted with the
                // executing entities.
                scriptDBTriggersSql.Append(@"SELECT 
	                OBJECT_DEFINITION(tr.[object_id]) AS DBTriggerText
	                FROM sys.triggers tr WHERE tr.[parent_class_desc] = 'DATABASE';");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptDBTriggersSql.ToString(), connection)
                        {CommandTimeout = 600000};
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create Database Triggers\r\n");

                            while (reader.Read())
                            {
                                // The stored definition text is written as it is, each followed by
                                // GO so that every CREATE TRIGGER runs as its own batch.
                                streamWriter.Write(Convert.ToString(reader["DBTriggerText"]));

                                streamWriter.Write("\r\nGO\r\n");
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting database triggers information.", exc);
                }
            }
        }

        public void ScriptPrincipalsPermissions(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptUsersPermsSql = new StringBuilder();

                scriptUsersPermsSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // DISTINCT collapses duplicate rows. The WHERE tests OBJECTPROPERTY on the joined
                // object, so only rows tied to a user object survive. Objects whose names start
                // with sp_ or fn_ are skipped; [_] makes the underscore a literal character in
                // LIKE.
                scriptUsersPermsSql.Append(@"SELECT DISTINCT
                    dp.[state] AS State,
                    dp.[permission_name] AS [Name],
                    so.[name] AS ObjectName,
                    sch.[name] AS ObjectSchemaName,
                    dpr.[name] AS GranteePrincipalName
                    FROM sys.database_permissions dp
                    JOIN sys.database_principals dpr ON dp.[grantee_principal_id] = dpr.[principal_id]
                    LEFT JOIN sys.objects so ON dp.[major_id] = so.[object_id]
                    LEFT JOIN sys.schemas sch ON so.[schema_id] = sch.[schema_id]
                    WHERE OBJECTPROPERTY(so.[object_id],'IsMSShipped') = 0 AND
                    object_name(dp.major_id) NOT LIKE 'sp[_]%' AND
                    object_name(dp.major_id) NOT LIKE 'fn[_]%';");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptUsersPermsSql.ToString(), connection)
                                                 {
                                                     CommandTimeout = 600000
                                                 };
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write(("\r\n--Set Principals Permissions\r\n"));
                            // Only USE is written here, with no GO, so it runs in one batch with
                            // the first permission statement.
                            streamWriter.Write("USE [{0}]\r\n", databaseName);

                            while (reader.Read())
                            {
                                SQLPrincipalPermission sqlPrincPerm = new SQLPrincipalPermission()
                                {
                                    GranteePrincipalName = Convert.ToString(reader["GranteePrincipalName"]),
                                    Name = Convert.ToString(reader["Name"]),
                                    ObjectName = Convert.ToString(reader["ObjectName"]),
                                    ObjectSchemaName = Convert.ToString(reader["ObjectSchemaName"]),
                                    State = Convert.ToString(reader["State"])
                                };

                                streamWriter.Write(sqlPrincPerm.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting databaseprincipals permission information.", exc);
                }
            }
        }

        public void ScriptUserDefinedTypes(Stream stream)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptUserTypesSql = new StringBuilder();

                scriptUserTypesSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // For nchar and nvarchar, Length is converted from bytes to characters, since
                // these types use two bytes per character: nvarchar(50) is stored as max_length
                // 100 and reported as 50. A max_length of -1 becomes MAX. The self-join on
                // system_type_id = user_type_id finds each alias type's system base type, and CLR
                // assembly types are left out.
                scriptUserTypesSql.Append(@"SELECT
	                ut.[name] AS UserTypeName,
	                CASE 
		                WHEN ut.[max_length] >=0 AND bt.[name] IN (N'nchar', N'nvarchar') THEN CAST(ut.max_length/2 AS nvarchar(10)) 
		                WHEN ut.[max_length] = - 1 THEN 'MAX'
		                ELSE CAST(ut.[max_length] AS nvarchar(10)) 
	                END AS Length,
	                ut.[is_nullable] AS IsNullable,
	                ut.[precision] AS [Precision],
	                ut.[scale] AS [Scale],
	                bt.[name] AS BaseTypeName,
	                schut.[name] AS UserTypeSchemaName
	                FROM sys.types ut
	                JOIN sys.types bt ON ut.[system_type_id] = bt.[system_type_id] AND 
		                ut.[system_type_id] = bt.[user_type_id]
	                JOIN sys.schemas schut ON ut.[schema_id] = schut.[schema_id]
	                WHERE ut.[is_user_defined] = 1 AND 
	                ut.[is_assembly_type] = 0;");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptUserTypesSql.ToString(), connection)
                                                 {
                                                     CommandTimeout = 600000
                                                 };
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create User Defiend Types\r\n");
                            streamWriter.Write("USE [{0}]\r\n", databaseName);

                            while (reader.Read())
                            {
                                // Lowercased so that the switch below matches whatever case
                                // sys.types stores.
                                string baseTypeName = Convert.ToString(reader["BaseTypeName"]).ToLower();

                                streamWriter.Write("CREATE TYPE [{0}].[{1}] FROM {2}", reader["UserTypeSchemaName"], reader["UserTypeName"],
                                    baseTypeName);

                                // Only types that take arguments get them. decimal and numeric get
                                // precision and scale, the length types get the computed Length,
                                // and every other base type, sql_variant included, is written
                                // bare. Example: a decimal alias with precision 18 and scale 2
                                // becomes FROM decimal(18, 2).
                                switch (baseTypeName)
                                {
                                    case "decimal":
                                    case "numeric":
                                        streamWriter.Write("({0}, {1})", reader["Precision"], reader["Scale"]);
                                        break;
                                    case "sql_variant":
                                        break;
                                    case "varbinary":
                                    case "char":
                                    case "varchar":
                                    case "binary":
                                    case "nchar":
                                    case "nvarchar":
                                        streamWriter.Write("({0})", reader["Length"]);
                                        break;
                                }

                                // Nullability ends each CREATE TYPE statement. Types are separated
                                // by line breaks, not GO.
                                if (Convert.ToBoolean(reader["IsNullable"]))
                                {
                                    streamWriter.Write(" NULL");
                                }
                                else
                                {
                                    streamWriter.Write(" NOT NULL");
                                }

                                streamWriter.Write("\r\n");
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting databaseuser defiend types information.", exc);
                }
            }
        }

        public void ScriptCheckConstraints(Stream stream, List<SQLTable> tables)
        {
            if (stream != null && stream.CanWrite)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptCheckConstraintsSql = new StringBuilder();

                scriptCheckConstraintsSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Type N'C' selects check constraints. The definition text comes from
                // OBJECT_DEFINITION, and is_not_trusted is passed on to SQLCheckConstraint.
                scriptCheckConstraintsSql.Append(@"SELECT 
	                chc.[name] AS [Name],
	                t.[name] AS TableName,	
	                tsch.[name] AS TableSchemaName,
	                OBJECT_DEFINITION(chc.[object_id]) AS [Definition],
                    chc.is_not_trusted AS IsNotTrusted
	                FROM sys.check_constraints chc
	                JOIN sys.tables t ON chc.[parent_object_id] = t.[object_id]
	                JOIN sys.schemas tsch ON t.[schema_id] = tsch.[schema_id]
	                WHERE chc.[type] = N'C'");

                // A non-empty tables list appends AND t.object_id IN (...) built from the table
                // ids, e.g. ids 7 and 9 give IN (7,9). A null or empty list scripts the
                // constraints of all tables.
                if (tables != null && tables.Count > 0)
                {
                    StringBuilder tablesIds = new StringBuilder();
                    foreach (var table in tables)
                    {
                        if (tablesIds.Length > 0) tablesIds.Append(",");
                        tablesIds.Append(table.Id);
                    }

                    scriptCheckConstraintsSql.AppendFormat(" AND t.object_id IN ({0}) ", tablesIds);
                }
                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptCheckConstraintsSql.ToString(), connection)
                                                 {
                                                     CommandTimeout = 600000
                                                 };
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create Check Constraints\r\n");
                            streamWriter.Write("USE [{0}]\r\n", databaseName);

                            while (reader.Read())
                            {
                                SQLCheckConstraint checkCont = new SQLCheckConstraint()
                                                                   {
                                                                       Definition = Convert.ToString(reader["Definition"]),
                                                                       Name = Convert.ToString(reader["Name"]),
                                                                       TableName = Convert.ToString(reader["TableName"]),
                                                                       TableSchemaName = Convert.ToString(reader["TableSchemaName"]),
                                                                       IsNotTrusted = Convert.ToBoolean(reader["IsNotTrusted"])
                                                                   };

                                streamWriter.Write(checkCont.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting databasecheck constraints information.", exc);
                }
            }
        }

        public void ScriptXmlIndexes(Stream stream)
        {
            // The query runs only when GetServerMajorVersion reports 9 or higher; for lower
            // versions nothing is written.
            if (stream != null && stream.CanWrite && MSSQLServerHelper.GetServerMajorVersion(ConnectionString) >= 9)
            {
                var databaseName = _connectionStrBuilder.InitialCatalog;
                var scriptXmlIndexesSql = new StringBuilder();

                scriptXmlIndexesSql.AppendFormat("USE [{0}]\r\n", databaseName);
                // Returns one row per XML index column. SecondaryType maps a null secondary_type
                // to NOT, meaning a primary XML index, and maps P, R and V to PATH, PROPERTY and
                // VALUE. PrimaryIndexName comes from using_xml_index_id for secondary indexes. NOT
                // sorts before PATH, PROPERTY and VALUE, so primary indexes are written before the
                // secondary indexes built on them.
                scriptXmlIndexesSql.Append(@"SELECT 
	                xmli.[name] AS IndexName,
	                t.[name] AS TableName,
	                s.[name] AS TableSchemaName,
	                c.[name] AS ColumnName,
	                CASE ISNULL(xmli.[secondary_type], '0') 
		                WHEN '0' THEN 'NOT' 
		                WHEN 'P' THEN 'PATH'
		                WHEN 'R' THEN 'PROPERTY'
		                WHEN 'V' THEN 'VALUE' 
		                END AS SecondaryType,
	                pxmli.[name] AS PrimaryIndexName,
	                xmli.[is_padded] AS IsPadded,
	                xmli.[fill_factor] AS FillFactorValue,
	                xmli.[allow_page_locks] AS AllowPageLocks,
	                xmli.[allow_row_locks] AS AllowRowLocks
	                FROM sys.index_columns ic
	                JOIN sys.xml_indexes xmli ON ic.[index_id] = xmli.[index_id] AND 
		                ic.[object_id] = xmli.[object_id] 
	                JOIN sys.columns c ON ic.[object_id] = c.[object_id] AND
		                ic.[column_id] = c.[column_id]
	                JOIN sys.tables t ON ic.[object_id] = t.[object_id] 
	                JOIN sys.schemas s ON t.[schema_id] = s.[schema_id] 
	                LEFT JOIN sys.xml_indexes pxmli ON ic.[object_id] = pxmli.[object_id] AND
		                xmli.[using_xml_index_id] = pxmli.[index_id] 
	                ORDER BY SecondaryType, t.[object_id];");

                try
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        SqlCommand command = new SqlCommand(scriptXmlIndexesSql.ToString(), connection)
                                                 {
                                                     CommandTimeout = 600000
                                                 };
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                        if (reader.HasRows)
                        {
                            StreamWriter streamWriter = new StreamWriter(stream) { AutoFlush = true };

                            streamWriter.Write("\r\n--Create XML Indexes\r\n");
                            streamWriter.Write("USE [{0}]\r\n", databaseName);

                            while (reader.Read())
                            {
                                SQLXMLIndex xmlIndex = new SQLXMLIndex()
                                                           {
                                                               AllowPageLocks = Convert.ToBoolean(reader["AllowPageLocks"]),
                                                               AllowRowLocks = Convert.ToBoolean(reader["AllowRowLocks"]),
                                                               ColumnName = Convert.ToString(reader["ColumnName"]),
                                                               FillFactorValue = Convert.ToInt32(reader["FillFactorValue"]),
                                                               IndexName = Convert.ToString(reader["IndexName"]),
                                                               IsPadded = Convert.ToBoolean(reader["IsPadded"]),
                                                               PrimaryIndexName = Convert.ToString(reader["PrimaryIndexName"]),
                                                               SecondaryType = Convert.ToString(reader["SecondaryType"]),
                                                               TableName = Convert.ToString(reader["TableName"]),
                                                               TableSchemaName = Convert.ToString(reader["TableSchemaName"])
                                                           };

                                streamWriter.Write(xmlIndex.Script());
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new ApplicationException("An error occured while getting databaseXML indexes information.", exc);
                }
            }
        }

        /// <summary>
        /// Concatenates ScriptIndexes of each table and writes the result with no header or USE, so
        /// it relies on the database chosen by earlier output. Nothing is written for a null or
        /// empty list, or when every script is empty.
        /// </summary>
        public void ScriptPrimaryKeys(Stream stream, List<SQLTable> tables)
        {
            if (stream != null && stream.CanWrite && tables != null && tables.Count > 0)
            {
                StringBuilder scriptBuilder = new StringBuilder();
                foreach (var table in tables)
                {
                    scriptBuilder.Append(table.ScriptIndexes());
                }

                if (scriptBuilder.Length > 0)
                {
                    var streamWriter = new StreamWriter(stream) { AutoFlush = true };
                    streamWriter.Write(scriptBuilder.ToString());
                }
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        public string ConnectionString
        {
            // Returns the builder's rebuilt string, which can differ in keyword spelling and order
            // from the string that was set.
            get { return _connectionStrBuilder.ToString(); }
            // Assigning replaces every key in the builder, so InitialCatalog and all later queries
            // follow the new string.
            set { _connectionStrBuilder.ConnectionString = value; }
        }

        
        #endregion
        #region public events

        /// <summary>
        /// Raised through ShowProcess before each step of ScriptDatabaseEntities and before each
        /// table in ScriptDatabaseData. A handler can set Stop to abort the run.
        /// </summary>
        public event SQLScriptProgressEventHandler ScriptProgress;

        #endregion

        #region protected subclass

        /// <summary>
        /// Thrown by ShowProcess to unwind a run on request, and caught only in
        /// ScriptDatabaseEntities. Because it is protected, code outside this class and its
        /// subclasses cannot name it in a catch clause.
        /// </summary>
        protected class StopException : Exception
        {
        }

        #endregion
    }
}
