/*
 * Builds a CREATE ROLE script with the given owner, guarded by a sys.database_principals check on
 * the name with type 'R', so rerunning it skips an existing role.
 */
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLRole : ISqlScriptable
    {
        public string Name { get; set; }

        public string Owner { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");

            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{0}' AND type = 'R')\r\n\t", Name);
            sb.AppendFormat("CREATE ROLE [{0}] AUTHORIZATION [{1}]\r\nGO\r\n", Name, Owner);
            
            return sb.ToString();
        }
    }
}
