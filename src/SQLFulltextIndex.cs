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

            return sb.ToString();
        }
    }

    public class SQLFulltextIndexColumn
    {
        public string ColumnName { get; set; }

        public string TypeColumnName { get; set; }

        public string LanguageName { get; set; }
    }
}
