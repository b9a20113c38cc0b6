/*
 * Writes a CREATE LOGIN statement that runs only when sys.server_principals has no login with that
 * name. The options depend on the login Type: Windows logins take FROM WINDOWS, and SQL Server
 * logins get a password. Each statement ends with a GO separator.
 */
using System;
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLLogin : ISqlScriptable
    {
        public string Name { get; set; }

        public string DefaultDatabaseName { get; set; }
        
        public string DefaultLanguageName { get; set; }

        public string Credential { get; set; }

        private string _type = "";
        public string Type
        {
            get { return _type; }
            // The value is trimmed and upper-cased so that input such as "s " still matches the
            // cases in Script. A null value throws here.
            set { _type = value.Trim().ToUpper(); }
        }
  

        public string Script()
        {
            var sb = new StringBuilder("\r\n");
            
            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = N'{0}')\r\n\t", Name);
            sb.AppendFormat("CREATE LOGIN [{0}] ", Name);
            
            // For any Type other than U or S, no source or options are written after the login
            // name.
            switch (Type)
            {
                case "U"://windows logn
                    sb.AppendFormat(" FROM WINDOWS WITH DEFAULT_DATABASE = [{0}],  DEFAULT_LANGUAGE = [{1}]", DefaultDatabaseName, DefaultLanguageName);
                    break;
                case "S"://sqlserver login, with a random password: the login's own is not scripted
                    sb.AppendFormat(" WITH PASSWORD = '{2}', DEFAULT_DATABASE = [{0}],  DEFAULT_LANGUAGE = [{1}]", DefaultDatabaseName, DefaultLanguageName,
                        Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
                    break;
            }

            if (!String.IsNullOrEmpty(Credential))
                sb.AppendFormat(", CREDENTIAL = [{0}]", Credential);

            sb.Append("\r\nGO\r\n");

            return sb.ToString();
        }
    }
}
