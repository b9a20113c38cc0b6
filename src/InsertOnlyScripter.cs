/*
 * Scripts a table's data as one INSERT statement per row, each ending in its own GO batch.
 * CreateQuery selects the non-computed columns, casting date and time types to varbinary.
 * ScriptRecord then builds the column and value lists from InsertableColumns. For identity tables,
 * the BeginScripting and EndScripting handlers surround the whole output with SET IDENTITY_INSERT
 * ON and OFF. OnStart repeats USE and the identity switch for each part after the first. OnEnd
 * writes the OFF switch at the end of every part.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the data scripter which will insert only
    /// </summary>
    public class InsertOnlyScripter : DataScripter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InsertOnlyScripter"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="table">The table.</param>
        /// <param name="connectionString">The connection string.</param>
        public InsertOnlyScripter(Stream stream, SQLTable table, string connectionString)
            : base(stream, table, connectionString)
        {
            // The handlers are attached here, so the identity switches are written on every run of
            // this scripter.
            BeginScripting += new ScriptingEventHandler(this.InsertOnlyScripter_BeginScripting);
            EndScripting += new ScriptingEventHandler(this.InsertOnlyScripter_EndScripting);
        }

        /// <summary>
        /// Creates the SQL query.
        /// </summary>
        protected override string CreateQuery()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SQLColumn c in Table.Columns)
            {
                // Computed columns are left out of the select list.
                if (!c.IsComputed)
                {
                    if (sb.Length > 0) sb.Append(", ");

                    // A base type name containing "date" or "time" is cast and aliased back to its
                    // own name, e.g. "CAST([Created] AS varbinary(MAX)) AS [Created]". The reader
                    // therefore returns bytes under the same column name.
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

            // If every column is computed, or there are none, the query is an empty string.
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
        /// <param name="sw">The stream writer.</param>
        protected override void ScriptRecord(SqlDataReader dataReader, StreamWriter sw)
        {
            StringBuilder sbColumns = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            // Column names and values are appended in the same order, so position n in the VALUES
            // list matches position n in the column list.
            foreach (var column in Table.InsertableColumns)
            {
                if (sbColumns.Length > 0) sbColumns.Append(", ");
                if (sbValues.Length > 0) sbValues.Append(", ");

                sbColumns.AppendFormat("[{0}]", column.Name);
                sbValues.Append(ValueToString(column, dataReader));
            }
            // Each row becomes "INSERT INTO <table>([Id], [Name])", then a tab-indented
            // VALUES(...) line, then GO and a blank line.
            sw.Write("INSERT INTO {0}({1})\r\n\tVALUES({2})\r\nGO\r\n\r\n", Table.FullName, sbColumns, sbValues);
        }

        protected override void OnStart(object sender, SeparateStreamEventArgs e)
        {
            SeparateStream separateStream = sender as SeparateStream;
            // Part 0 gets no prologue here. Each later part first writes USE and, for identity
            // tables, the identity switch, so the part begins with that context.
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
            if (separateStream != null && Table.HasIdentity)
            {
                StreamWriter sw = new StreamWriter(separateStream.BaseStream) { AutoFlush = true };
                sw.Write("SET IDENTITY_INSERT {0} OFF\r\nGO\r\n", Table.FullName);
            }
        }

        private void InsertOnlyScripter_BeginScripting(object sender, ScriptingEventArgs e)
        {
            if (Table.HasIdentity)
            {
                // The verbatim string starts with a line break, so the ON statement begins on a
                // fresh line.
                e.StreamWriter.Write(String.Format(@"
SET IDENTITY_INSERT {0} ON
GO
", Table.FullName));
            }
        }

        private void InsertOnlyScripter_EndScripting(object sender, ScriptingEventArgs e)
        {
            if (Table.HasIdentity)
            {
                e.StreamWriter.Write("SET IDENTITY_INSERT {0} OFF\r\nGO\r\n", Table.FullName);
            }
        }
    }
}
