using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the base of the scripters which write a table's data
    /// </summary>
    public abstract class DataScripter
    {
        private readonly Stream _stream;
        private readonly string _connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataScripter"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="table">The table.</param>
        /// <param name="connectionString">The connection string.</param>
        protected DataScripter(Stream stream, SQLTable table, string connectionString)
        {
            _stream = stream;
            _connectionString = connectionString;
            Table = table;
            Options = new ScripterOptions();

            // Only a SeparateStream raises part events, so only then does each part get this
            // scripter's opening and closing text; for any other stream OnStart and OnEnd are
            // never called.
            SeparateStream separateStream = stream as SeparateStream;
            if (separateStream != null)
            {
                separateStream.PartStarted += OnStart;
                separateStream.PartEnded += OnEnd;
            }
        }

        /// <summary>
        /// Gets the table which data is scripted.
        /// </summary>
        public SQLTable Table { get; private set; }

        /// <summary>
        /// Gets or sets the scripter options.
        /// </summary>
        public ScripterOptions Options { get; set; }

        /// <summary>
        /// Occurs before the first record is scripted.
        /// </summary>
        public event ScriptingEventHandler BeginScripting;

        /// <summary>
        /// Occurs after the last record is scripted.
        /// </summary>
        public event ScriptingEventHandler EndScripting;

        /// <summary>
        /// Reads the table's records and writes their script to the stream.
        /// </summary>
        public void Script()
        {
            string query = CreateQuery();
            // A null or empty query means there is nothing to script: no connection is opened and
            // neither event is raised.
            if (String.IsNullOrEmpty(query)) return;

            // AutoFlush pushes each record's text to the stream as soon as it is written.
            // Disposing a StreamWriter would also close the caller's stream, and this one is never
            // disposed.
            StreamWriter streamWriter = new StreamWriter(_stream) { AutoFlush = true };
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                // CommandTimeout is counted in seconds.
                SqlCommand command = new SqlCommand(query, connection) { CommandTimeout = 600000 };
                connection.Open();
                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    // BeginScripting is raised only after the query has opened a reader, so a
                    // failing query raises no events. EndScripting is still raised when the table
                    // has no rows.
                    if (BeginScripting != null) BeginScripting(this, new ScriptingEventArgs(streamWriter));
                    while (dataReader.Read())
                    {
                        ScriptRecord(dataReader, streamWriter);
                    }
                    if (EndScripting != null) EndScripting(this, new ScriptingEventArgs(streamWriter));
                }
            }
        }

        /// <summary>
        /// Creates the SQL query.
        /// </summary>
        protected abstract string CreateQuery();

        /// <summary>
        /// Scripts the record.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="streamWriter">The stream writer.</param>
        protected abstract void ScriptRecord(SqlDataReader dataReader, StreamWriter streamWriter);

        /// <summary>
        /// Writes the start of a part of a <see cref="SeparateStream"/>.
        /// </summary>
        protected abstract void OnStart(object sender, SeparateStreamEventArgs e);

        /// <summary>
        /// Writes the end of a part of a <see cref="SeparateStream"/>.
        /// </summary>
        protected abstract void OnEnd(object sender, SeparateStreamEventArgs e);

        /// <summary>
        /// Returns the column's value of the current record as a SQL literal, or as plain text when
        /// <see cref="ScripterOptions.UsePlainText"/> is set.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="dataReader">The data reader.</param>
        protected string ValueToString(SQLColumn column, SqlDataReader dataReader)
        {
            object value = dataReader[column.Name];
            bool plain = Options.UsePlainText;

            // In plain-text mode a NULL value becomes an empty field; otherwise it becomes the
            // NULL keyword.
            if (value == null || value is DBNull)
                return plain ? String.Empty : "NULL";

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                // Each byte becomes two upper-case hex digits, so {0x0A, 0x0B, 0x0C} gives
                // "0x0A0B0C".
                string hex = "0x" + String.Concat(bytes.Select(b => b.ToString("X2")));
                // Raw bytes read from a column whose base type name contains "date" or "time" are
                // cast back to that type, but only in SQL mode.
                if (!plain && (column.IsBaseTypeNameContains("date") || column.IsBaseTypeNameContains("time")))
                    return String.Format("CAST({0} AS {1})", hex, column.BaseTypeName);
                return hex;
            }

            // Both modes write a bool as 1 or 0, never as True or False.
            if (value is bool)
                return (bool)value ? "1" : "0";

            if (value is DateTime)
            {
                // FFFFFFF drops trailing zero digits, and drops the point when the fraction is
                // zero, so the output is "2024-01-15 10:30:00" or "2024-02-29 23:59:59.997". The
                // invariant culture keeps '-' and ':' whatever the machine's locale is.
                string date = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                return plain ? date : String.Format("N'{0}'", date);
            }

            if (value is DateTimeOffset)
            {
                string date = ((DateTimeOffset)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF zzz", CultureInfo.InvariantCulture);
                return plain ? date : String.Format("N'{0}'", date);
            }

            if (value is string || value is Guid || value is TimeSpan)
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                // Quotes are doubled only inside the SQL literal, so O'Brien becomes N'O''Brien'.
                // The N prefix keeps non-ASCII text such as Zoë intact.
                return plain ? text : String.Format("N'{0}'", text.Replace("'", "''"));
            }

            // Numbers use the invariant culture so the decimal separator is always '.', as in
            // 19.99.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
