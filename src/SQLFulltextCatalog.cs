/*
 * Builds one CREATE FULLTEXT CATALOG statement guarded by a sys.fulltext_catalogs name check, so
 * rerunning the script skips a catalog that already exists. Filegroup, path, default and owner
 * clauses are added only when their values are set.
 */
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLFulltextCatalog : ISqlScriptable
    {
        public string Name { get; set; }

        public string FileGroup { get; set; }

        public string Path { get; set; }

        public bool AccentSensitivity { get; set; }

        public bool IsDefault { get; set; }

        public string Owner { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");

            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sys.fulltext_catalogs WHERE name = N'{0}')\r\n\t", Name);
            sb.AppendFormat("CREATE FULLTEXT CATALOG [{0}]", Name);
            if (!string.IsNullOrEmpty(FileGroup))
                sb.AppendFormat(" ON FILEGROUP [{0}]", FileGroup);
            if (!string.IsNullOrEmpty(Path))
                sb.AppendFormat(" IN PATH N'{0}'", Path.Replace("'", "''"));
            sb.AppendFormat(" WITH ACCENT_SENSITIVITY = {0}", AccentSensitivity ? "ON" : "OFF");
            if (IsDefault)
                sb.Append(" AS DEFAULT");
            if (!string.IsNullOrEmpty(Owner))
                sb.AppendFormat(" AUTHORIZATION [{0}]", Owner);
            // The script ends with a line break and no GO.
            sb.Append("\r\n");

            return sb.ToString();
        }
    }
}
