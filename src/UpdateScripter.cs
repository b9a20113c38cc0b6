using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the data scripter which will update the existing rows
    /// </summary>
    public class UpdateScripter : DataScripter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateScripter"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="table">The table.</param>
        /// <param name="connectionString">The connection string.</param>
        public UpdateScripter(Stream stream, SQLTable table, string connectionString)
            : base(stream, table, connectionString)
        {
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
                    if (c.IsBaseTypeNameContains("date") || c.IsBaseTypeNameContains("time"))
                    {
                        // Base type names containing "date" or "time" are read as raw bytes. The
                        // alias keeps the result column named after the source column.
                        sb.AppendFormat("CAST([{0}] AS varbinary(MAX)) AS [{0}]", c.Name);
                    }
                    else
                    {
                        sb.AppendFormat("[{0}]", c.Name);
                    }
                }
            }

            // Returns an empty string rather than a query when every column is computed.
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
            StringBuilder sbWhere = new StringBuilder();
            foreach (var column in Table.PrimaryKeyColumns)
            {
                if (sbWhere.Length > 0) sbWhere.Append(" AND ");
                // Composite keys are joined with AND, e.g. "[A] = 1 AND [B] = 2". A table without
                // a key yields an empty clause and no statements at all.
                sbWhere.AppendFormat("[{0}] = {1}", column.Name, ValueToString(column, dataReader));
            }

            StringBuilder sbUpdate = new StringBuilder();
            foreach (var column in Table.UpdatableColumns)
            {
                if (sbUpdate.Length > 0) sbUpdate.Append(", ");
                // Each record ends with GO, so every UPDATE runs as its own batch.
                sbUpdate.AppendFormat("[{0}] = {1}", column.Name, ValueToString(column, dataReader));
            }

            //a row is updated by its primary key, and only where it has other columns
            if (sbWhere.Length > 0 && sbUpdate.Length > 0)
                streamWriter.Write("UPDATE {0} SET {1} WHERE {2}\r\nGO\r\n\r\n", Table.FullName, sbUpdate, sbWhere);
        }

        protected override void OnStart(object sender, SeparateStreamEventArgs e)
        {
            SeparateStream separateStream = sender as SeparateStream;
            // Parts after the first get USE only. This scripter writes no INSERT, so
            // IDENTITY_INSERT is never switched.
            if (e.PartIndex > 0 && separateStream != null)
            {
                StreamWriter sw = new StreamWriter(separateStream.BaseStream) { AutoFlush = true };
                sw.Write("USE [{0}]\r\n", Table.DatabaseName);
            }
        }

        /// <summary>
        /// Nothing was switched on at the start of a part, so nothing is closed here.
        /// </summary>
        protected override void OnEnd(object sender, SeparateStreamEventArgs e)
        {
        }
    }
}
