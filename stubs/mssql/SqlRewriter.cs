// Stand-in for Microsoft SQL Server: rewrites the T-SQL that the project sends into SQLite's dialect.
using System.Text.RegularExpressions;

namespace MssqlStandIn;

public static class SqlRewriter
{
    private static readonly Regex Use = new(@"^\s*USE\s+\[?([^\]\s;]+)\]?\s*;?", RegexOptions.IgnoreCase);
    private static readonly Regex NoLock = new(@"WITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
    private static readonly Regex SysView = new(@"(?<![\w""])sys\.(\w+)", RegexOptions.IgnoreCase);
    private static readonly Regex TwoPartName = new(@"\[([^\]]+)\]\.\[([^\]]+)\]");
    private static readonly Regex Unicode = new(@"(?<![\w'])N'");
    private static readonly Regex VarbinaryMax = new(@"CAST\(\s*(.+?)\s+AS\s+varbinary\s*\(\s*MAX\s*\)\s*\)", RegexOptions.IgnoreCase);
    /// <summary>
    /// Only a literal count is rewritten; TOP with a variable stays as written and fails in SQLite,
    /// unlike SQL Server.
    /// </summary>
    private static readonly Regex Top = new(@"(SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s+([^;]*)", RegexOptions.IgnoreCase);
    private static readonly Regex IsNull = new(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
    private static readonly Regex Dependencies = new(@"EXEC(?:UTE)?\s+sp_MSdependencies\s+(@\w+)\s*,\s*NULL\s*,\s*\d+\s*;?", RegexOptions.IgnoreCase);

    /// <summary>Takes a leading USE [database] off the batch; returns the database name or null.</summary>
    public static string TakeUse(ref string sql)
    {
        // Only leading USE statements are taken, whereas SQL Server switches database at a USE
        // anywhere in a batch.
        var match = Use.Match(sql);
        if (!match.Success) return null;
        sql = sql.Substring(match.Length);
        return match.Groups[1].Value;
    }

    public static string Rewrite(string sql)
    {
        sql = Dependencies.Replace(sql, m =>
            "WITH RECURSIVE dep(id) AS (SELECT referenced_id FROM \"sys.sql_expression_dependencies\" WHERE referencing_id = OBJECT_ID(" + m.Groups[1].Value + ") " +
            "UNION SELECT d.referenced_id FROM \"sys.sql_expression_dependencies\" d JOIN dep ON d.referencing_id = dep.id) " +
            "SELECT o.type AS oType, o.name AS oObjName, s.name AS oOwner FROM dep " +
            "JOIN \"sys.objects\" o ON o.object_id = dep.id JOIN \"sys.schemas\" s ON s.schema_id = o.schema_id;");
        sql = NoLock.Replace(sql, "");
        sql = TwoPartName.Replace(sql, "\"$1.$2\"");
        sql = SysView.Replace(sql, "\"sys.$1\"");
        sql = Unicode.Replace(sql, "'");
        sql = VarbinaryMax.Replace(sql, "VARBINARY_MAX($1)");
        sql = Top.Replace(sql, "$1$3 LIMIT $2");
        sql = IsNull.Replace(sql, "IFNULL(");
        return sql;
    }
}
