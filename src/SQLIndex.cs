/*
 * Builds the T-SQL for one table index. Primary keys and unique constraints become ALTER TABLE ...
 * ADD CONSTRAINT, and any other index becomes CREATE INDEX. After that come the key column list,
 * an optional INCLUDE list and optional WITH settings. Script reads the schema and name from
 * Table, so Table must be set first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLIndex : ISqlScriptable
    {
        /// <summary>
        /// Both lists start empty so that Script can read their Count without null checks.
        /// </summary>
        public SQLIndex()
        {
            Columns = new List<SQLIndexColumn>();
            IncludedColumns = new List<string>();
        }

        public object Id { get; set; }
     
        public SQLTable Table { get; set; }

        public List<SQLIndexColumn> Columns { get; set; }

        public string Name { get; set; }

        public bool IsUnique { get; set; }

        public string TypeDesc { get; set; }

        public bool IgnoreDupKey { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsUniqueConstraint { get; set; }

        public int FillFactor { get; set; }

        public bool IsPadded { get; set; }

        public List<string> IncludedColumns { get; set; }

  
        public string Script()
        {
            var sb = new StringBuilder();

            // An xml index produces no text: Script returns an empty string.
            if(TypeDesc.ToLower() != "xml")
            {
                if (IsPrimaryKey)
                {
                    sb.AppendFormat("ALTER TABLE [{0}].[{1}] ADD CONSTRAINT [{2}] PRIMARY KEY ", Table.SchemaName, Table.Name, Name);
                    // TypeDesc is copied as it stands after PRIMARY KEY or UNIQUE.
                    sb.Append(TypeDesc);
                }
                else if (IsUniqueConstraint)
                {
                    sb.AppendFormat("ALTER TABLE [{0}].[{1}] ADD CONSTRAINT [{2}] UNIQUE ", Table.SchemaName, Table.Name, Name);
                    sb.Append(TypeDesc);
                }
                else
                {
                    sb.Append("CREATE ");
                    if (IsUnique)
                        sb.Append("UNIQUE ");
              
                    sb.Append(TypeDesc);
                    sb.AppendFormat(" INDEX [{0}] ON [{1}].[{2}] ", Name, Table.SchemaName, Table.Name);
                }
                  
                // The parenthesis opens at the first column, commas separate the columns, and the
                // parenthesis closes after the last one. Columns A and B (descending) give " ([A],
                // [B] DESC) ". An empty Columns list writes no parentheses at all.
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (i == 0)
                        sb.Append(" (");

                    sb.AppendFormat("[{0}]{1}", Columns[i].Name, Columns[i].IsDescending  ? " DESC" : string.Empty);

                    if (i != Columns.Count - 1)
                        sb.Append(", ");

                    if (i == Columns.Count - 1)
                        sb.Append(") ");
                }

                if (IncludedColumns.Count > 0)
                {
                    sb.Append("INCLUDE (");
                    for (int i = 0; i < IncludedColumns.Count; i++)
                    {
                        sb.AppendFormat("[{0}]", IncludedColumns[i]);
                        if (i != IncludedColumns.Count - 1)
                            sb.Append(", ");
                    }
                    sb.Append(")");
                }

                // Only values from 1 to 99 are written; 0 and 100 leave the clause out.
                if (FillFactor > 0 && FillFactor < 100)
                    sb.AppendFormat(" WITH FILLFACTOR = {0}", FillFactor);

                if (IgnoreDupKey)
                {
                    // A second option joins an existing WITH clause. FillFactor 80 with
                    // IgnoreDupKey gives " WITH FILLFACTOR = 80, IGNORE_DUP_KEY". Without a fill
                    // factor, a new WITH is started.
                    if (FillFactor > 0 && FillFactor < 100)
                        sb.Append(",");
                    else
                        sb.Append("WITH");
                    sb.Append(" IGNORE_DUP_KEY");
                }
                    
            }

            return sb.ToString();
        }
    }
}
