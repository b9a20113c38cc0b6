// Stand-in for Microsoft SQL Server: the served databases, each an in-memory SQLite database filled
// by catalog.sql and its data file; the catalog functions that the queries call read its "sys.*" tables.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace MssqlStandIn;

public class Databases
{
    private readonly Dictionary<string, SqliteConnection> _connections = new(StringComparer.OrdinalIgnoreCase);

    public Databases(string dataFolder)
    {
        string catalog = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.sql"));
        var files = Directory.GetFiles(dataFolder, "*.sql").OrderBy(f => Path.GetFileNameWithoutExtension(f).Equals("master", StringComparison.OrdinalIgnoreCase) ? 0 : 1);
        foreach (var file in files)
        {
            Open(Path.GetFileNameWithoutExtension(file), catalog).ExecuteNonQueryText(File.ReadAllText(file));
        }
        var master = Get("master") ?? throw new InvalidOperationException("the data folder has no master.sql");
        foreach (var name in master.QueryColumn("SELECT name FROM \"sys.databases\""))
        {
            if (Get(name) == null) Open(name, catalog);
        }
    }

    public object Lock { get; } = new();

    public IEnumerable<string> Names => _connections.Keys;

    public SqliteConnection Get(string name) => _connections.TryGetValue(name, out var c) ? c : null;

    private SqliteConnection Open(string name, string catalog)
    {
        var connection = new SqliteConnection($"Data Source=file:{name}?mode=memory&cache=shared");
        connection.Open();
        if (_connections.Count > 0)
            connection.ExecuteNonQueryText("ATTACH DATABASE 'file:master?mode=memory&cache=shared' AS master");
        connection.ExecuteNonQueryText(catalog);
        RegisterFunctions(connection);
        _connections[name] = connection;
        return connection;
    }

    private static void RegisterFunctions(SqliteConnection c)
    {
        // Only ProductVersion is answered and any other property gives null in this stub, whereas
        // SQL Server answers many, such as ServerName or Edition.
        c.CreateFunction("SERVERPROPERTY", (string property) => property == "ProductVersion" ? Session.ProductVersion : null);
        c.CreateFunction("VARBINARY_MAX", (object value) => value switch
        {
            null => null,
            byte[] bytes => bytes,
            string text when DateTime.TryParseExact(text, Session.DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                => Session.DateTimeBytes(date, true),
            _ => Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)),
        });
        c.CreateFunction("OBJECT_NAME", (long? id) => c.Scalar("SELECT name FROM \"sys.objects\" WHERE object_id = $a", id));
        c.CreateFunction("OBJECT_DEFINITION", (long? id) => c.Scalar(
            "SELECT COALESCE((SELECT definition FROM \"sys.sql_modules\" WHERE object_id = $a), " +
            "(SELECT definition FROM \"sys.check_constraints\" WHERE object_id = $a), " +
            "(SELECT definition FROM \"sys.default_constraints\" WHERE object_id = $a))", id));
        c.CreateFunction("OBJECT_ID", (string name) =>
        {
            if (name == null) return null;
            // A one-part name is looked up in schema dbo and any database part is ignored here,
            // whereas SQL Server resolves a one-part name through the caller's default schema and
            // a three-part name in the named database.
            var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']')).ToArray();
            return c.Scalar("SELECT o.object_id FROM \"sys.objects\" o JOIN \"sys.schemas\" s ON o.schema_id = s.schema_id " +
                "WHERE o.name = $a AND s.name = $b", parts[^1], parts.Length > 1 ? parts[^2] : "dbo");
        });
        c.CreateFunction("OBJECTPROPERTY", (long? id, string property) =>
        {
            // Only these three properties are known here and any other gives null, unlike SQL
            // Server, which supports many more.
            string column = property?.ToLowerInvariant() switch
            {
                "execisquotedidenton" => "uses_quoted_identifier FROM \"sys.sql_modules\"",
                "execisansinullson" => "uses_ansi_nulls FROM \"sys.sql_modules\"",
                "ismsshipped" => "is_ms_shipped FROM \"sys.objects\"",
                _ => null
            };
            return column == null ? null : c.Scalar("SELECT " + column + " WHERE object_id = $a", id);
        });
    }
}

public static class SqliteExtensions
{
    public static void ExecuteNonQueryText(this SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    public static object Scalar(this SqliteConnection connection, string sql, object a, object b = null)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$a", a ?? DBNull.Value);
        command.Parameters.AddWithValue("$b", b ?? DBNull.Value);
        var result = command.ExecuteScalar();
        return result is DBNull ? null : result;
    }

    public static List<string> QueryColumn(this SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var values = new List<string>();
        while (reader.Read()) values.Add(reader.GetString(0));
        return values;
    }
}
