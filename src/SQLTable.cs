/*
 * Holds one table's column and index metadata, loads it from the SQL Server catalog views, and
 * turns it into CREATE TABLE, index and data scripts. Set Id first, then call InitializeMembers
 * before any script method, because Columns and Indexes start empty. The derived column sets
 * (identity, computed, insertable, key, updatable) are recomputed from those lists on every
 * access. Script and ScriptIndexes build each part from SQLColumn.Script and SQLIndex.Script.
 * ScriptData picks a DataScripter subclass by action type and hands it the stream, this table and
 * the connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Class provides SQL script access for database table
    /// </summary>
    public class SQLTable : ISqlScriptable
    {
        /// <summary>
        /// Both lists start empty, so the derived properties give empty sets instead of throwing
        /// before InitializeMembers runs.
        /// </summary>
        public SQLTable()
        {
            Columns = new List<SQLColumn>();
            Indexes = new List<SQLIndex>();
        }

        /// <summary>
        /// Table object ID
        /// </summary>
        public object Id { get; set; }

        public string Name { get; set; }

        public string SchemaName { get; set; }

        /// <summary>
        /// Set by InitializeMembers from the connection string's Initial Catalog and placed in the
        /// USE statement of both catalog queries.
        /// </summary>
        public string DatabaseName { get; set; }

        public List<SQLColumn> Columns { get; set; }

        public List<SQLIndex> Indexes { get; set; }

        /// <summary>
        /// Gets the quoted name with the schema.
        /// </summary>
        public string FullName
        {
            // Brackets each part separately; for example, schema dbo and name Orders give
            // [dbo].[Orders].
            get { return string.Format("[{0}].[{1}]", SchemaName, Name); }
        }

        public bool HasIdentity
        {
            // True when at least one column is an identity column, and false for a table with no
            // columns.
            get { return Columns.Any(c => c.IsIdentity); }
        }

        public IEnumerable<SQLColumn> ComputedColumns
        {
            get { return Columns.Where(c => c.IsComputed); }
        }

        public IEnumerable<SQLColumn> InsertableColumns
        {
            // Leaves out computed columns and those for which IsBaseTypeNameContains("timestamp")
            // holds, since SQL Server fills both kinds itself. For example, columns Id, Total
            // (computed) and RowVer (timestamp) yield only Id.
            get { return Columns.Where(c => !c.IsComputed && !c.IsBaseTypeNameContains("timestamp")); }
        }

        public IEnumerable<SQLColumn> PrimaryKeyColumns
        {
            get
            {
                // Only the first index flagged IsPrimaryKey counts. A table without one gives an
                // empty set, so UpdatableColumns then removes nothing beyond identity columns.
                var primaryKey = Indexes.FirstOrDefault(i => i.IsPrimaryKey);
                if (primaryKey == null) return Enumerable.Empty<SQLColumn>();
                // Key columns come out in key order, matched by name against Columns. First throws
                // if a key column name has no match in Columns.
                return primaryKey.Columns.Select(ic => Columns.First(c => c.Name == ic.Name));
            }
        }

        public IEnumerable<SQLColumn> UpdatableColumns
        {
            // Removes identity columns and primary key columns from the insertable set. For
            // example, Id (identity and key), Name and Total (computed) leave only Name.
            get { return InsertableColumns.Where(c => !c.IsIdentity).Except(PrimaryKeyColumns); }
        }

        /// <summary>
        /// Reads the columns and indexes of the table from the database catalog.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public void InitializeMembers(string connectionString)
        {
            DatabaseName = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            // Clearing first makes a repeated call replace the metadata instead of appending a
            // second copy of every column and index.
            Columns.Clear();
            Indexes.Clear();

            // Joins each column to its declared type, its system base type and that type's schema.
            // Identity, default and computed details come through left joins, so they are DBNull
            // for plain columns, which the reader loop maps to 0 or false.
            var columnsSql = string.Format(@"USE [{0}]
SELECT c.[column_id] AS ColumnId,
                    c.[name] AS ColumnName,
                    t.[name] AS TypeName,
                    bt.[name] AS BaseTypeName,
                    ts.[name] AS TypeSchemaName,
                    c.[max_length] AS MaxLength,
                    c.[precision] AS [Precision],
                    c.[scale] AS Scale,
                    c.[collation_name] AS Collation,
                    c.[is_nullable] AS AllowNulls,
                    c.[is_identity] AS IsIdentity,
                    c.[is_computed] AS IsComputed,
                    c.[is_rowguidcol] AS IsRowGuid,
                    idc.[seed_value] AS IdentitySeed,
                    idc.[increment_value] AS IdentityIncrement,
                    idc.[is_not_for_replication] AS NotForReplication,
                    dc.[name] AS DefaultConstraintName,
                    dc.[definition] AS DefaultConstraintDefinition,
                    cc.[definition] AS ComputingExpression,
                    cc.[is_persisted] AS IsPersisted
                    FROM sys.columns c
                    JOIN sys.types t ON c.[user_type_id] = t.[user_type_id]
                    JOIN sys.types bt ON c.[system_type_id] = bt.[user_type_id]
                    JOIN sys.schemas ts ON t.[schema_id] = ts.[schema_id]
                    LEFT JOIN sys.identity_columns idc ON c.[object_id] = idc.[object_id] AND c.[column_id] = idc.[column_id]
                    LEFT JOIN sys.default_constraints dc ON c.[default_object_id] = dc.[object_id]
                    LEFT JOIN sys.computed_columns cc ON c.[object_id] = cc.[object_id] AND c.[column_id] = cc.[column_id]
                    WHERE c.[object_id] = @tableId
                    ORDER BY c.[column_id];", DatabaseName);

            // The condition type > 0 drops the heap row, which has no index columns. Rows arrive
            // grouped by index and in key order within each, and the grouping loop below relies on
            // that order.
            var indexesSql = string.Format(@"USE [{0}]
SELECT i.[index_id] AS IndexId,
                    i.[name] AS IndexName,
                    i.[is_unique] AS IsUnique,
                    i.[type_desc] AS TypeDesc,
                    i.[ignore_dup_key] AS IgnoreDupKey,
                    i.[is_primary_key] AS IsPrimaryKey,
                    i.[is_unique_constraint] AS IsUniqueConstraint,
                    i.[fill_factor] AS [FillFactor],
                    i.[is_padded] AS IsPadded,
                    c.[name] AS ColumnName,
                    ic.[is_descending_key] AS IsDescending,
                    ic.[is_included_column] AS IsIncluded
                    FROM sys.indexes i
                    JOIN sys.index_columns ic ON i.[object_id] = ic.[object_id] AND i.[index_id] = ic.[index_id]
                    JOIN sys.columns c ON ic.[object_id] = c.[object_id] AND ic.[column_id] = c.[column_id]
                    WHERE i.[object_id] = @tableId AND i.[type] > 0
                    ORDER BY i.[index_id], ic.[key_ordinal], ic.[index_column_id];", DatabaseName);

            // Both commands run one after the other on this one connection. Each reader is
            // disposed by its using block before the next command executes, since a connection
            // allows only one open reader by default.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                SqlCommand command = new SqlCommand(columnsSql, connection) { CommandTimeout = 600000 };
                // Id is sent as a parameter, so it must hold the table's object id before this
                // call, or the queries return no rows.
                command.Parameters.AddWithValue("tableId", Id);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string baseTypeName = Convert.ToString(reader["BaseTypeName"]);
                        int maxLength = Convert.ToInt32(reader["MaxLength"]);
                        // max_length is in bytes, so for nvarchar and nchar it is halved to
                        // characters: nvarchar(50) reports 100 and becomes 50. The -1 of
                        // nvarchar(max) is kept as is.
                        if (maxLength > 0 && (baseTypeName == "nvarchar" || baseTypeName == "nchar"))
                            maxLength /= 2;

                        // IdentitySeed, IdentityIncrement, NotForReplication and IsPersisted come
                        // from left-joined views, so DBNull becomes 0 or false for them. Each
                        // column also gets a back reference to this table.
                        Columns.Add(new SQLColumn()
                        {
                            Id = reader["ColumnId"],
                            Name = Convert.ToString(reader["ColumnName"]),
                            TypeName = Convert.ToString(reader["TypeName"]),
                            BaseTypeName = baseTypeName,
                            TypeSchemaName = Convert.ToString(reader["TypeSchemaName"]),
                            TypeLength = Convert.ToString(maxLength),
                            Precision = Convert.ToInt32(reader["Precision"]),
                            Scale = Convert.ToInt32(reader["Scale"]),
                            Collation = Convert.ToString(reader["Collation"]),
                            AllowNulls = Convert.ToBoolean(reader["AllowNulls"]),
                            IsIdentity = Convert.ToBoolean(reader["IsIdentity"]),
                            IsComputed = Convert.ToBoolean(reader["IsComputed"]),
                            IsRowGuid = Convert.ToBoolean(reader["IsRowGuid"]),
                            IdentitySeed = reader["IdentitySeed"] is DBNull ? 0 : Convert.ToInt32(reader["IdentitySeed"]),
                            IdentityIncrement = reader["IdentityIncrement"] is DBNull ? 0 : Convert.ToInt32(reader["IdentityIncrement"]),
                            NotForReplication = !(reader["NotForReplication"] is DBNull) && Convert.ToBoolean(reader["NotForReplication"]),
                            DefaultConstraintName = Convert.ToString(reader["DefaultConstraintName"]),
                            DefaultConstraintDefinition = Convert.ToString(reader["DefaultConstraintDefinition"]),
                            ComputingExpression = Convert.ToString(reader["ComputingExpression"]),
                            IsPersisted = !(reader["IsPersisted"] is DBNull) && Convert.ToBoolean(reader["IsPersisted"]),
                            ParentTable = this
                        });
                    }
                }

                // The variable is reused for the second query; the columns reader is already
                // closed at this point.
                command = new SqlCommand(indexesSql, connection) { CommandTimeout = 600000 };
                command.Parameters.AddWithValue("tableId", Id);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Holds the index being filled. A new SQLIndex starts whenever IndexId
                    // changes, so rows (1, Id), (2, Name), (2, Code) give two indexes, with one
                    // and two columns.
                    SQLIndex index = null;
                    while (reader.Read())
                    {
                        if (index == null || !index.Id.Equals(reader["IndexId"]))
                        {
                            index = new SQLIndex()
                            {
                                Id = reader["IndexId"],
                                Table = this,
                                Name = Convert.ToString(reader["IndexName"]),
                                IsUnique = Convert.ToBoolean(reader["IsUnique"]),
                                TypeDesc = Convert.ToString(reader["TypeDesc"]),
                                IgnoreDupKey = Convert.ToBoolean(reader["IgnoreDupKey"]),
                                IsPrimaryKey = Convert.ToBoolean(reader["IsPrimaryKey"]),
                                IsUniqueConstraint = Convert.ToBoolean(reader["IsUniqueConstraint"]),
                                FillFactor = Convert.ToInt32(reader["FillFactor"]),
                                IsPadded = Convert.ToBoolean(reader["IsPadded"])
                            };
                            Indexes.Add(index);
                        }

                        string columnName = Convert.ToString(reader["ColumnName"]);
                        // Included columns go only to IncludedColumns and keep no sort direction,
                        // while key columns keep their descending flag.
                        if (Convert.ToBoolean(reader["IsIncluded"]))
                            index.IncludedColumns.Add(columnName);
                        else
                            index.Columns.Add(new SQLIndexColumn() { Name = columnName, IsDescending = Convert.ToBoolean(reader["IsDescending"]) });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the script which creates the table.
        /// </summary>
        public string Script()
        {
            // Each column line is tab-indented, and lines are joined with a comma and CRLF, so the
            // last column has no trailing comma. A GO line closes the batch. With no columns, the
            // parentheses are left empty.
            var sb = new StringBuilder();
            sb.AppendFormat("CREATE TABLE {0}(\r\n", FullName);
            sb.Append(string.Join(",\r\n", Columns.Select(c => "\t" + c.Script())));
            sb.Append("\r\n)\r\nGO\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the script which creates the primary key, unique constraints and indexes of the table.
        /// </summary>
        public string ScriptIndexes()
        {
            var sb = new StringBuilder();
            foreach (var index in Indexes)
            {
                // Indexes whose script comes back empty are skipped, so no lone GO is written;
                // every other index gets its own batch.
                string script = index.Script();
                if (script.Length > 0)
                    sb.AppendFormat("{0}\r\nGO\r\n", script);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the script of the table's data to the stream.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="dataActionType">The way the data is scripted.</param>
        public void ScriptData(string connectionString, Stream stream, TableDataActionType dataActionType)
        {
            DataScripter scripter;
            // Maps each action type to its DataScripter subclass, and every subclass gets the same
            // stream, table and connection string.
            switch (dataActionType)
            {
                case TableDataActionType.InsertOnly:
                    scripter = new InsertOnlyScripter(stream, this, connectionString);
                    break;
                case TableDataActionType.InsertNewIgnoreExisting:
                    scripter = new InsertNewIgnoreExistingScripter(stream, this, connectionString);
                    break;
                case TableDataActionType.InsertNewUpdateExisting:
                    scripter = new InsertNewUpdateExistingScripter(stream, this, connectionString);
                    break;
                case TableDataActionType.Update:
                    scripter = new UpdateScripter(stream, this, connectionString);
                    break;
                default:
                    // Any value not listed writes nothing and creates no scripter.
                    return;
            }
            scripter.Script();
        }
    }
}
