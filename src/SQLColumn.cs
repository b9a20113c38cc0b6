using System;
using System.Linq;
using System.Text;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Class provides SQL script access for database table column
    /// </summary>
    public class SQLColumn : ISqlScriptable
    {
        /// <summary>
        /// Only BaseTypeName is lowercased, so baseTypeString must already be lower case to match.
        /// A null BaseTypeName throws.
        /// </summary>
        public bool IsBaseTypeNameContains(string baseTypeString)
        {
            return BaseTypeName.ToLower().Contains(baseTypeString);
        }
        /// <summary>
        /// Column ID
        /// </summary>
        public object Id{ get; set; }

        /// <summary>
        /// Column name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Column type name
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Column base type name. It not equals to type name when user defined type used.
        /// </summary>
        public string BaseTypeName { get; set; }

        /// <summary>
        /// Column type schema name
        /// </summary>
        public string TypeSchemaName { get; set; }

        public int Precision { get; set; }

        public int Scale { get; set; }

        public string TypeLength 
        {
            // A stored length of "-1" is written as MAX, so a varchar with length -1 scripts as
            // [varchar](MAX).
            get { return _typeLength == "-1" ? "MAX" : _typeLength; }
            set { _typeLength = Convert.ToString(value); }
        }

        private string _typeLength = "";

        public string Collation { get; set; }

        public bool AllowNulls { get; set; }

        /// <summary>
        /// Column default constraint name
        /// </summary>
        public string DefaultConstraintName{ get; set; }

        /// <summary>
        /// Column default definition
        /// </summary>
        public string DefaultConstraintDefinition { get; set; }

        public bool IsIdentity { get; set; }
        
        public int IdentitySeed { get; set; }

        public int IdentityIncrement { get; set; }

        public bool NotForReplication { get; set; }

        public bool IsComputed { get; set; }
        
        public bool IsPersisted { get; set; }
        
        public bool IsRowGuid { get; set; }

        public string ComputingExpression { get; set; }

        /// <summary>
        /// Column xml schema name
        /// </summary>
        public string XmlSchemaName { get; set; }
        
        /// <summary>
        /// Column xml schema collection name
        /// </summary>
        public string XmlSchemaCollectionName { get; set; }

        /// <summary>
        /// Parent table reference
        /// </summary>
        public SQLTable ParentTable { get; set; }

        /// <summary>
        /// Drops and re-adds the column, with a GO after each statement. A non-computed column, or
        /// one without a ParentTable, yields an empty string.
        /// </summary>
        public string GetAlterComputedColumnScript()
        {
            var sb = new StringBuilder();

            if (IsComputed && ParentTable != null)
            {
                sb.AppendFormat("ALTER TABLE [{0}].[{1}] DROP COLUMN [{2}]\r\nGO\r\n", ParentTable.SchemaName, ParentTable.Name, Name);
                sb.AppendFormat("ALTER TABLE [{0}].[{1}] ADD [{2}] AS {3} ", ParentTable.SchemaName, ParentTable.Name, Name, ComputingExpression);
                if (IsPersisted)
                {
                    sb.Append(" PERSISTED");    
                }
                sb.Append("\r\nGO\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get status that indicates to use xml schema or not when type name is xml.
        /// </summary>
        public bool UseXmlSchema
        {
            // Both the schema name and the collection name must be non-empty.
            get { return !string.IsNullOrEmpty(XmlSchemaName) && !string.IsNullOrEmpty(XmlSchemaCollectionName); }
        }

        /// <summary>
        /// Returns script creation column
        /// </summary>
        public string Script()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("[{0}] ", Name);
            // A computed column gets only its name and schema-qualified base type here. Length,
            // nullability, default, identity and the other clauses are skipped.
            if(IsComputed)
            {
                sb.AppendFormat("[{0}].[{1}]", TypeSchemaName, BaseTypeName);
            }
            else
            {
                // A user-defined type is written schema-qualified. A built-in type is written by
                // name alone.
                if(TypeName != BaseTypeName)
                    sb.AppendFormat("[{0}].[{1}]", TypeSchemaName, TypeName);
                else
                    sb.AppendFormat("[{0}]", TypeName);
                
                // This switch keys on TypeName, so a user-defined type never gets a size suffix.
                // Types not listed, such as int or sql_variant, get none.
                switch (TypeName.ToLower())
                {
                    case "decimal":
                    case "numeric":
                        // Precision 18 and Scale 2 give "(18, 2)".
                        sb.AppendFormat("({0}, {1})", Precision, Scale);
                        break;
                    case "sql_variant":
                        break;
                    case "varbinary":
                    case "varchar":
                    case "binary":
                    case "char":
                    case "nvarchar" :
                    case "nchar" :
                        sb.AppendFormat("({0})", TypeLength);
                        break;
                }

                if (AllowNulls)
                    sb.Append(" NULL");
                else
                    sb.Append(" NOT NULL");

                // The default clause is written only when a constraint name exists. The definition
                // text is inserted as stored.
                if (!string.IsNullOrEmpty(DefaultConstraintName))
                    sb.AppendFormat(" CONSTRAINT [{0}] DEFAULT {1}", DefaultConstraintName, DefaultConstraintDefinition);

                if (IsIdentity)
                    sb.AppendFormat(" IDENTITY ({0}, {1})", IdentitySeed, IdentityIncrement);

                if (IsRowGuid)
                    sb.Append(" ROWGUIDCOL");

                if (NotForReplication)
                    sb.Append(" NOT FOR REPLICATION");

            }

            return sb.ToString();
        }

    }
}
