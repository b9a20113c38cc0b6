/*
 * Describes a stored procedure, trigger, function or view and produces a script that recreates it
 * under the current schema and name. InitDependsOnObjects opens its own connection, runs
 * sp_MSdependencies for this object and appends "[owner].[name]" entries to DependsOnObjects.
 * Script emits SET statements for the stored options, then rewrites the first object name after
 * CREATE in SqlScript. Name, SchemaName and SqlScript must be set before either call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlScripDBLogic
{
    public class SQLExecEntity : ISqlScriptable
	{
		/// <summary>
	    /// Name
	    /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Schema name
        /// </summary>
        public string SchemaName { get; set; }

	    /// <summary>
        /// Exec element type
	    /// </summary>
        private string _type = "";
        public string Type
        {
            get { return _type; }
            // Trims and uppercases, so " proc " is stored as "PROC"; a null value throws here.
            set { _type = value.Trim().ToUpper(); }
        }

        public string SqlScript { get; set; }

	    public bool QuotedIdentifierStatus { get; set; }
	    
	    public bool AnsiNullsOnStatus { get; set; }

	    public bool DatabaseQuotedIdentifierStatus { get; set; }
        
	    public bool DatabaseAnsiNullsOnStatus { get; set; }
        
	    public List<string> DependsOnObjects { get; set; }

	    public SQLExecEntity()
        {
            DependsOnObjects = new List<string>();
        }
        
	    public void InitDependsOnObjects(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                var sql = "EXEC sp_MSdependencies @objname, NULL, 1053183;";
                var command = new SqlCommand(sql, conn) { CommandTimeout = 600000 };
                // The object is passed as a parameter in bracketed "[schema].[name]" form.
                command.Parameters.AddWithValue("@objname", string.Format("[{0}].[{1}]", SchemaName, Name));
                var da = new SqlDataAdapter(command);
                var dt = new DataTable();

                da.Fill(dt);

                foreach (DataRow row in dt.Rows)
                {
                    // Rows are added only when the result has an oObjName column. The list is
                    // never cleared, so a second call appends the same entries again.
                    if (row.Table.Columns.Contains("oObjName"))
                        DependsOnObjects.Add(string.Format("[{0}].[{1}]", row["oOwner"], row["oObjName"]));
                }
            }
        }

	    /// <summary>
		/// Create script from schema, name and sql script
		/// </summary>
		public string Script()
		{
			var sb = new StringBuilder();
		    sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\r\nGO\r\n", QuotedIdentifierStatus ? "ON" : "OFF");
		    sb.AppendFormat("SET ANSI_NULLS {0}\r\nGO\r\n", AnsiNullsOnStatus ? "ON" : "OFF");

		    // The lookbehind finds CREATE plus the object kind, then lazily takes the name up to
		    // the first AS, ON, "(", "@", "--" or WITH. For "CREATE PROCEDURE dbo.Foo @id int AS",
		    // "dbo.Foo" is matched.
		    var reg = new Regex(@"(?<=CREATE\s+(PROC|PROCEDURE|TRIGGER|FUNCTION|VIEW)\s+)(.+?)(?=(\s+AS\b)|(\s+ON\b)|(\s*\()|(\s+@)|(\s*--)|(\s+WITH\b))", 
                RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
			// A count of 1 replaces only the first match, so CREATE text later in the body is left
			// as is; with SchemaName "Sales" and Name "Foo" the result is "CREATE PROCEDURE
			// [Sales].[Foo] @id int AS".
			sb.Append(reg.Replace(SqlScript, "[" + SchemaName + "].[" + Name + "]", 1));
            sb.Append("\r\nGO\r\n");

			return sb.ToString();
		}
	}
}
