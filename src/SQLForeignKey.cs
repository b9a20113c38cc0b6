/*
 * Holds one foreign key and scripts it as ALTER TABLE ... ADD CONSTRAINT, followed by a separate
 * statement that enables or disables checking. A single-column key uses this object's own column
 * pair. A multi-column key takes its first pair from this object and the rest from
 * ComplexFKeyParts in list order; only their column names are read. Calling Script marks the key
 * as scripted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Class provides SQL script access for database table Foreign Key
    /// </summary>
    public class SQLForeignKey : ISqlScriptable
    {
        public SQLForeignKey()
        {
            IsScripted = false;
        }

        public string Name { get; set; }

        public string ParentTableName { get; set; }
        public string ParentTableSchema { get; set; }
        public string ParentColumnName { get; set; }

        public string RefTableName { get; set; }
        public string RefTableSchema { get; set; }
        public string RefColumnName { get; set; }
        
        /// <summary>
        /// Becomes true only inside Script, so callers can tell whether this key was already
        /// emitted.
        /// </summary>
        public bool IsScripted { get; private set; }

        /// <summary>
        /// Stored with underscores and returned with spaces, so "SET_NULL" scripts as "SET NULL". A
        /// null or empty value is ignored and the previous rule stays.
        /// </summary>
        private string _deleteRule = "NO_ACTION";
        public string DeleteRule
        {
            get { return _deleteRule.Replace('_', ' '); }
            set
            {
                if (!String.IsNullOrEmpty(value))
                    _deleteRule = value;
            }
        }

        /// <summary>
        /// Same handling as the delete rule, with NO ACTION as the default.
        /// </summary>
        private string _updateRule = "NO_ACTION";
        public string UpdateRule
        {
            get { return _updateRule.Replace('_', ' '); }
            set
            {
                if (!String.IsNullOrEmpty(value))
                    _updateRule = value;
            }
        }

        public bool NotForReplication { get; set; }
        
        public bool NotEnforceConstraint { get; set; }
        
        public bool IsNotTrusted { get; set; }

        /// <summary>
        /// Complex FK consists from a lot columns not one pair Parent FK column to Referenced column. 
        /// </summary>
        public List<SQLForeignKey> ComplexFKeyParts { get; set; }
        
        /// <summary>
        /// Get status that show is FK is complex or not. 
        /// </summary>
        public bool IsComplex
        {
            // A key counts as complex only when the parts list exists and is non-empty; otherwise
            // the single-pair branch is used.
            get { return ComplexFKeyParts != null && ComplexFKeyParts.Count > 0; }
        }

        public string Script()
        {
            var sb = new StringBuilder("");
            // When IsNotTrusted is set, WITH NOCHECK adds the key without validating existing
            // rows.
            sb.AppendFormat("ALTER TABLE [{0}].[{1}] WITH {2} ADD CONSTRAINT [{3}] \r\n\tFOREIGN KEY ",
                                                ParentTableSchema, ParentTableName, IsNotTrusted ? "NOCHECK" : "CHECK", Name);
            if (IsComplex)
            {
                var sbRefTable = new StringBuilder("(");
                sb.Append("(");
                // Index -1 writes this object's own pair, then each part follows. With two parts
                // holding B and C, i=-1 writes "[A], ", i=0 writes "[B], " and i=1 writes "[C])",
                // closing both lists.
                for (int i = -1; i < ComplexFKeyParts.Count; i++)
                {
                    if (  i == -1)
                    {
                        //первое вхождение
                        sb.AppendFormat("[{0}], ", ParentColumnName);
                        sbRefTable.AppendFormat("[{0}], ", RefColumnName);
                    }
                    else if (i == ComplexFKeyParts.Count - 1)
                    {
                        //последнее вхождение
                        sb.AppendFormat("[{0}])\r\n\t", ComplexFKeyParts[i].ParentColumnName);
                        sbRefTable.AppendFormat("[{0}])", ComplexFKeyParts[i].RefColumnName);
                    }
                    else
                    {
                        sb.AppendFormat("[{0}], ", ComplexFKeyParts[i].ParentColumnName);
                        sbRefTable.AppendFormat("[{0}], ", ComplexFKeyParts[i].RefColumnName);
                    }
                    
                }
                // The collected referenced-column list is inserted after the referenced table.
                sb.AppendFormat("REFERENCES [{0}].[{1}] {2}\r\n\t", RefTableSchema, RefTableName, sbRefTable);
            }
            else
            {
                sb.AppendFormat("([{0}]) REFERENCES [{1}].[{2}] ([{3}])\r\n\t", ParentColumnName, RefTableSchema,
                                                                                     RefTableName, RefColumnName);
            }
            sb.AppendFormat("ON UPDATE {0}\r\n\tON DELETE {1}\r\n", UpdateRule, DeleteRule);
            

            if (NotForReplication)
                sb.Append("\tNOT FOR REPLICATION\r\n");

            // GO ends the batch before the CHECK or NOCHECK CONSTRAINT statement.
            sb.Append("GO\r\n");
            
            // NotEnforceConstraint disables the constraint after it is created; otherwise checking
            // is turned on explicitly.
            if (NotEnforceConstraint)
                sb.AppendFormat("ALTER TABLE [{0}].[{1}] NOCHECK CONSTRAINT [{2}]\r\nGO\r\n",
                                ParentTableSchema, ParentTableName, Name);
            else
                sb.AppendFormat("ALTER TABLE [{0}].[{1}] CHECK CONSTRAINT [{2}]\r\nGO\r\n",
                                ParentTableSchema, ParentTableName, Name);

            IsScripted = true;
            return sb.ToString();
        }
    }
}
