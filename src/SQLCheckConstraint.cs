/*
 * Scripts a check constraint as two GO batches. The first adds the constraint with Definition in
 * parentheses, using WITH CHECK, or WITH NOCHECK when IsNotTrusted is set. The second enables it
 * with CHECK CONSTRAINT.
 */
using System.Text;

namespace SqlScripDBLogic
{
	public class SQLCheckConstraint : ISqlScriptable
    {
	    public string Name { get; set; }
	    public string TableName { get; set; }
	    public string TableSchemaName { get; set; }
		public string Definition { get; set; }
        public bool IsNotTrusted { get; set; }

		public string Script()
		{
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ALTER TABLE [{0}].[{1}] WITH {4}CHECK ADD CONSTRAINT [{2}] CHECK ({3})\r\nGO\r\n", TableSchemaName, TableName, Name, Definition, IsNotTrusted ? "NO" : string.Empty);
			sb.AppendFormat("ALTER TABLE [{0}].[{1}] CHECK CONSTRAINT [{2}]\r\nGO\r\n", TableSchemaName, TableName, Name);
			return sb.ToString();
		}
    }
}
