/*
 * Turns a table's rows into a T-SQL script that inserts a row when its primary key is absent in
 * the target and otherwise overwrites the existing row. CreateQuery builds the SELECT over the
 * source table. ScriptRecord receives each row through a SqlDataReader and writes an IF NOT EXISTS
 * INSERT, followed by an ELSE UPDATE when the row has updatable columns. For identity tables, the
 * BeginScripting and EndScripting handlers and the OnStart and OnEnd overrides bracket the rows
 * with SET IDENTITY_INSERT ON and OFF.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the data scripter which will insert a new rows and will update the existing
    /// </summary>
    public class InsertNewUpdateExistingScripter : DataScripter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InsertNewUpdateExistingScripter"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="table">The table.</param>
        /// <param name="connectionString">The connection string.</param>
        public InsertNewUpdateExistingScripter(Stream stream, SQLTable table, string connectionString)
            : base(stream, table, connectionString)
        {
            // Both handlers write nothing for a table without an identity column, so such tables
            // get no identity statements.
            BeginScripting += new ScriptingEventHandler(this.InsertNewUpdateExistingScripter_BeginScripting);
            EndScripting += new ScriptingEventHandler(this.InsertNewUpdateExistingScripter_EndScripting);
        }

        /// <summary>
        /// Creates the SQL query.
        /// </summary>
        protected override string CreateQuery()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SQLColumn c in Table.Columns)
            {
                if (!c.IsComputed)
                {
                    if (sb.Length > 0) sb.Append(", ");
                    // Date and time types are selected as varbinary(MAX), so the reader returns
                    // their bytes, and the alias keeps the result column named like the source
                    // column.
                    if (c.IsBaseTypeNameContains("date") || c.IsBaseTypeNameContains("time"))
                    {
                        sb.AppendFormat("CAST([{0}] AS varbinary(MAX)) AS [{0}]", c.Name);
                    }
                    else
                    {
                        sb.AppendFormat("[{0}]", c.Name);
                    }
                }
            }

            // When every column is computed the list is empty, and an empty query is returned.
            if (sb.Length <= 0) return String.Empty;

            return String.Format(
@"USE [{0}]
SELECT {1}
	FROM {2};", Table.DatabaseName, sb, Table.FullName);
        }

        /// <summary>
        /// Scripts the record.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="streamWriter">The stream writer.</param>
        protected override void ScriptRecord(SqlDataReader dataReader, StreamWriter streamWriter)
        {
            StringBuilder sbExistVals = new StringBuilder();
            foreach (var column in Table.PrimaryKeyColumns)
            {
                if (sbExistVals.Length > 0) sbExistVals.Append(", ");
                sbExistVals.AppendFormat("[{0}]", column.Name);
            }
            // sbExist is used as the WHERE clause of both the existence check and the UPDATE, so
            // both test the same row. Keys A and B give [A] = v1 AND [B] = v2.
            StringBuilder sbExist = new StringBuilder();
            foreach (var column in Table.PrimaryKeyColumns)
            {
                if (sbExist.Length > 0) sbExist.Append(" AND ");
                sbExist.AppendFormat("[{0}] = {1}", column.Name, ValueToString(column, dataReader));
            }

            StringBuilder sbInsertCols = new StringBuilder();
            StringBuilder sbInsertVals = new StringBuilder();
            foreach (var column in Table.InsertableColumns)
            {
                if (sbInsertCols.Length > 0) sbInsertCols.Append(", ");
                if (sbInsertVals.Length > 0) sbInsertVals.Append(", ");
                sbInsertCols.AppendFormat("[{0}]", column.Name);
                sbInsertVals.Append(ValueToString(column, dataReader));
            }

            StringBuilder sbUpdate = new StringBuilder();
            // For updatable columns C and D, sbUpdate becomes [C] = v3, [D] = v4, with the values
            // read from the same row as the key.
            foreach (var column in Table.UpdatableColumns)
            {
                if (sbUpdate.Length > 0) sbUpdate.Append(", ");
                sbUpdate.AppendFormat("[{0}] = {1}", column.Name, ValueToString(column, dataReader));
            }

            if (sbExist.Length == 0)
            {
                //without a primary key no row can be found as existing: the row is inserted
                streamWriter.Write("INSERT INTO {0}({1}) VALUES({2})\r\n", Table.FullName, sbInsertCols, sbInsertVals);
                return;
            }

            // Without BEGIN and END, the single INSERT is the whole IF branch, so the ELSE written
            // next binds to this IF.
            streamWriter.Write(
@"IF NOT EXISTS (SELECT {0} FROM {1} WHERE {2})
	INSERT INTO {1}({3}) VALUES({4})
"
                , sbExistVals, Table.FullName, sbExist, sbInsertCols, sbInsertVals);
            //a row of only key, identity or computed columns has nothing to update
            if (sbUpdate.Length > 0)
                streamWriter.Write(
@"ELSE
	UPDATE {0} SET {1} WHERE {2}
"
                    , Table.FullName, sbUpdate, sbExist);
        }

        protected override void OnStart(object sender, SeparateStreamEventArgs e)
        {
            SeparateStream separateStream = sender as SeparateStream;
            // Parts after the first repeat the USE line and, for identity tables, IDENTITY_INSERT
            // ON directly on their base stream, while the first part gets nothing here. AutoFlush
            // sends each Write on, because this writer is not flushed or closed.
            if (e.PartIndex > 0 && separateStream != null)
            {
                StreamWriter sw = new StreamWriter(separateStream.BaseStream) { AutoFlush = true };

                sw.Write("USE [{0}]\r\n", Table.DatabaseName);
                if (Table.HasIdentity)
                {
                    sw.Write("SET IDENTITY_INSERT {0} ON\r\nGO\r\n", Table.FullName);
                }
            }
        }

        protected override void OnEnd(object sender, SeparateStreamEventArgs e)
        {
            SeparateStream separateStream = sender as SeparateStream;
            // Every part, the first included, ends with IDENTITY_INSERT OFF when the table has an
            // identity column.
            if (separateStream != null && Table.HasIdentity)
            {
                StreamWriter sw = new StreamWriter(separateStream.BaseStream) { AutoFlush = true };
                sw.Write("SET IDENTITY_INSERT {0} OFF\r\nGO\r\n", Table.FullName);
            }
        }

        private void InsertNewUpdateExistingScripter_EndScripting(object sender, ScriptingEventArgs e)
        {
            // SQL Server permits IDENTITY_INSERT ON for only one table per session at a time, so
            // it is turned off once the rows are written.
            if (Table.HasIdentity)
            {
                e.StreamWriter.Write("SET IDENTITY_INSERT {0} OFF\r\nGO\r\n", Table.FullName);
            }
        }

        private void InsertNewUpdateExistingScripter_BeginScripting(object sender, ScriptingEventArgs e)
        {
            if (Table.HasIdentity)
            {
                // The leading line break puts SET on its own line, and GO ends the batch before
                // the rows follow.
                e.StreamWriter.Write(String.Format(@"
SET IDENTITY_INSERT {0} ON
GO
", Table.FullName));
            }
        }
    }
}
