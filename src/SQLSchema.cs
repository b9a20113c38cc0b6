/*
 * Creates a schema only when sys.schemas does not already contain it, running CREATE SCHEMA
 * through sp_executesql.
 */
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLSchema : ISqlScriptable
    {
        public string Name { get; set; }

        public string Principal { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");

            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sys.schemas WHERE name = N'{0}')\r\n", Name.Replace("'", "''"));
            // Escaping happens twice: brackets for the identifier, then quotes for the N'...'
            // literal. For example, a]b'c becomes a]]b''c.
            sb.AppendFormat("EXEC sys.sp_executesql N'CREATE SCHEMA [{0}] AUTHORIZATION [{1}]'\r\nGO\r\n",
                Name.Replace("]", "]]").Replace("'", "''"), Principal.Replace("]", "]]").Replace("'", "''"));

            return sb.ToString();
        }
    }
}
