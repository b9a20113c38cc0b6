/*
 * Builds a CREATE FULLTEXT INDEX statement for one table, skipped when sys.fulltext_indexes
 * already has an entry for that table's object id. Columns are listed in IndexColumns order, each
 * with an optional type column and language taken from SQLFulltextIndexColumn, followed by the key
 * index and the catalog.
 */
using System.Collections.Generic;
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLFulltextIndex : ISqlScriptable
    {
        public SQLFulltextIndex()
        {
            IndexColumns = new List<SQLFulltextIndexColumn>();
        }

        public string TableName { get; set; }

        public string  TableSchema { get; set; }

        public List<SQLFulltextIndexColumn> IndexColumns { get; set; }

        public string KeyIndexName { get; set; }

        public string FulltextCatalogName { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");

            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sys.fulltext_indexes WHERE object_id = OBJECT_ID(N'[{0}].[{1}]'))\r\n\t", TableSchema, TableName);
            sb.AppendFormat("CREATE FULLTEXT INDEX ON [{0}].[{1}] (", TableSchema, TableName);
            for (int i = 0; i < IndexColumns.Count; i++)
            {
                // A separator goes before every column but the first; an empty list yields "()".
                if (i > 0)
                    sb.Append(", ");
                sb.AppendFormat("[{0}]", IndexColumns[i].ColumnName);
                if (!string.IsNullOrEmpty(IndexColumns[i].TypeColumnName))
                    sb.AppendFormat(" TYPE COLUMN [{0}]", IndexColumns[i].TypeColumnName);
                // The language is written as an N'' string literal.
                if (!string.IsNullOrEmpty(IndexColumns[i].LanguageName))
                    sb.AppendFormat(" LANGUAGE N'{0}'", IndexColumns[i].LanguageName);
            }
            sb.AppendFormat(") KEY INDEX [{0}] ON [{1}]\r\n", KeyIndexName, FulltextCatalogName);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Holds the options for one full-text column; an empty type column or language leaves out that
    /// clause.
    /// </summary>
    public class SQLFulltextIndexColumn
    {
        public string ColumnName { get; set; }

        public string TypeColumnName { get; set; }

        public string LanguageName { get; set; }
    }
}
