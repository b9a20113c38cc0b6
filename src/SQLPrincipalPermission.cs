/*
 * Turns one permission row into a GRANT, REVOKE or DENY statement followed by GO. State chooses
 * the verb, and the ON clause is added only when an object is named.
 */
using System;
using System.Linq;
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLPrincipalPermission : ISqlScriptable
    {
        public string State { get; set; }

        public string Name { get; set; }

        public string ObjectName { get; set; }

        public string GranteePrincipalName { get; set; }

        public string ObjectSchemaName { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");
            
            switch (State.ToUpper())
            {
                case "G"://GRANT
                // "W" gives the same GRANT verb and also appends WITH GRANT OPTION further down.
                case "W"://GRANT WITH GRANT
                    sb.Append("GRANT ");
                    break;
                case "R"://REVOKE
                    sb.Append("REVOKE ");
                    break;
                case "D"://DENY
                    sb.Append("DENY ");
                    break;
            }

            // The permission name is appended without brackets or escaping.
            sb.Append(Name);

            if (!String.IsNullOrEmpty(ObjectName))
                sb.AppendFormat(" ON [{0}].[{1}]", ObjectSchemaName, ObjectName);

            // Each closing bracket is doubled so the grantee name stays inside its [ ] quoting.
            sb.AppendFormat(" TO [{0}]", GranteePrincipalName.Replace("]", "]]"));
            if (State.ToUpper() == "W")
                sb.Append(" WITH GRANT OPTION");


            sb.Append("\r\nGO\r\n");

            return sb.ToString();
        }
    }
}
