/*
 * Builds a script that creates the database user only when no principal of that name exists, with
 * an optional default schema, ending in GO.
 */
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLUser : ISqlScriptable
    {
        public string UserName { get; set; }

        public string DefaultSchemaName { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");

            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{0}')\r\n\t", UserName.Replace("'", "''"));
            // Inside brackets a ] is escaped by doubling it, just as quotes are doubled in the N''
            // literal above.
            sb.AppendFormat("CREATE USER [{0}]", UserName.Replace("]", "]]"));
            if (!string.IsNullOrEmpty(DefaultSchemaName))
                sb.AppendFormat(" WITH DEFAULT_SCHEMA = [{0}]", DefaultSchemaName.Replace("]", "]]"));
            sb.Append("\r\nGO\r\n");

            return sb.ToString();
        }
    }
}
