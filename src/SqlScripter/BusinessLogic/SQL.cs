/*
 * Wraps the server queries the scripter UI needs. Connection strings are built from a
 * SqlServerInfo. The database list, table list and connection test each open their own short-lived
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SqlScripter.BusinessLogic {
  public static class SQL {
    private static readonly string[] SystemDatabases = { "master", "model", "msdb", "tempdb" };

    public static string GetConnectionString(SqlServerInfo info, string database) {
      // User name and password are set only for a SQL login, with null turned into empty. Without
      // a database name no Initial Catalog is set, so the login's default database is used.
      var builder = new SqlConnectionStringBuilder { DataSource = info.Server, IntegratedSecurity = info.IntegratedSecurity };
      if (!info.IntegratedSecurity) {
        builder.UserID = info.UserName ?? string.Empty;
        builder.Password = info.Password ?? string.Empty;
      }
      if (!string.IsNullOrEmpty(database))
        builder.InitialCatalog = database;
      return builder.ConnectionString;
    }

    public static List<string> GetDatabases(SqlServerInfo info) {
      return Query(GetConnectionString(info, null), "SELECT [name] FROM sys.databases ORDER BY [name];", reader => reader.GetString(0));
    }

    //tables as "schema.table", the form SqlScriptHelper.GetTable takes
    public static List<string> GetDatabaseTables(SqlServerInfo info, string database) {
      // Schema and table are joined with a dot; for example, dbo and Orders give dbo.Orders.
      return Query(GetConnectionString(info, database),
                   "SELECT s.[name], t.[name] FROM sys.tables t JOIN sys.schemas s ON t.[schema_id] = s.[schema_id] ORDER BY s.[name], t.[name];",
                   reader => reader.GetString(0) + "." + reader.GetString(1));
    }

    //quick: give up after a few seconds, for probing servers that may not be there
    public static bool TestConnection(SqlServerInfo info, ref string message, bool quick) {
      var builder = new SqlConnectionStringBuilder(GetConnectionString(info, null));
      // The three-second connect timeout applies only when quick is set; otherwise the builder's
      // default timeout stays.
      if (quick)
        builder.ConnectTimeout = 3;
      try {
        using (var connection = new SqlConnection(builder.ConnectionString))
          connection.Open();
        return true;
      } catch (Exception ex) {
        message = ex.Message;
        return false;
      }
    }

    public static bool IsSystemDb(string name) {
      // Matching ignores case, so MSDB counts as a system database, and a null name throws.
      return Array.IndexOf(SystemDatabases, name.ToLowerInvariant()) >= 0;
    }

    /// <summary>
    /// Converts each row with the given function, in query order, and returns an empty list when no
    /// rows come back.
    /// </summary>
    private static List<string> Query(string connectionString, string sql, Func<SqlDataReader, string> read) {
      var values = new List<string>();
      using (var connection = new SqlConnection(connectionString)) {
        var command = new SqlCommand(sql, connection);
        connection.Open();
        using (SqlDataReader reader = command.ExecuteReader())
          while (reader.Read())
            values.Add(read(reader));
      }
      return values;
    }
  }
}
