/*
 * Writes a table's rows as delimited text lines. The query selects every column, and ScriptRecord
 * joins each record's values with a separator string. That separator comes from the CsvOption of
 * the SeparateStream view. OnStart resolves and caches the separator when a stream part begins.
 * When the option asks for it, OnStart also writes a header row of bracketed column names.
 * ScriptRecord resolves the separator itself if OnStart has not yet cached it.
 */
using SqlScripDBLogic.Beta;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace SqlScripDBLogic
{
    public class CsvDataScripter : DataScripter
    {
        /// <summary>
        /// Cached separator string, set by OnStart or lazily by the first ScriptRecord call, then
        /// reused for every later record.
        /// </summary>
        string _separator;
        CsvOption _csvOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvDataScripter"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="table">The table.</param>
        /// <param name="connectionString">The connection string.</param>
        public CsvDataScripter(Stream stream, SQLTable table, string connectionString)
            : base(stream, table, connectionString)
        {
        }

        /// <summary>
        /// Creates the SQL query.
        /// </summary>
        protected override string CreateQuery()
        {
            return string.Format(
@"USE [{0}]
SELECT *
	FROM {1};", Table.DatabaseName, Table.FullName);
        }

        /// <summary>
        /// Scripts the record.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="streamWriter">The stream writer.</param>
        protected override void ScriptRecord(SqlDataReader dataReader, StreamWriter streamWriter)
        {
            StringBuilder sb = new StringBuilder();
            string separator = _separator;
            // Only when nothing is cached yet: the writer's base stream is checked, and if it is a
            // SeparateStream its view's separator is resolved and stored in both the local and the
            // field.
            if (String.IsNullOrEmpty(separator))
            {
                SeparateStream s = streamWriter.BaseStream as SeparateStream;
                if (s != null)
                {
                    separator = _separator = this.GetSeparator(s.View.CsvOption.Separator) ?? ",";
                }
            }

            foreach (SQLColumn column in Table.Columns)
            {
                if (sb.Length > 0)
                {
                    sb.Append(separator);
                }

                // Each value comes from the base ValueToString, so three columns with a comma
                // separator produce a line shaped like "a,b,c".
                sb.Append(ValueToString(column, dataReader));
            }

            // Records end with a literal CRLF, whereas the header row uses Environment.NewLine.
            streamWriter.Write("{0}\r\n", sb);
        }

        protected override void OnStart(object sender, SeparateStreamEventArgs e)
        {
            SeparateStream separateStream = sender as SeparateStream;
            if (separateStream != null)
            {
                // AutoFlush makes the header reach the part's base stream as soon as it is
                // written.
                StreamWriter sw = new StreamWriter(separateStream.BaseStream) { AutoFlush = true };
                _csvOption = separateStream.View.CsvOption;
                _separator = GetSeparator(_csvOption.Separator);
                if (_csvOption.GenerateColumns)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (SQLColumn column in Table.Columns)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(_separator);
                        }
                        // Header names are bracketed: columns Id and Name with the Semicolon
                        // option give "[Id];[Name]".
                        sb.AppendFormat("[{0}]", column.Name);
                    }
                    // The newline is added only when at least one column was written, so an empty
                    // column list writes nothing at all.
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }
                    sw.Write(sb);
                }
            }
        }

        /// <summary>
        /// Maps the option enum to the separator text: Semicolon gives ";", Tab gives a tab
        /// character, and Quote or any other value gives ",".
        /// </summary>
        private string GetSeparator(CsvSeparator separator)
        {
            string ret;
            switch (separator)
            {
                case CsvSeparator.Quote:
                    ret = ",";
                    break;

                case CsvSeparator.Semicolon:
                    ret = ";";
                    break;

                case CsvSeparator.Tab:
                    ret = "\t";
                    break;
                default:
                    ret = ",";
                    break;
            }
            return ret;
        }

        protected override void OnEnd(object sender, SeparateStreamEventArgs e)
        {
        }
    }
}
