/*
 * Builds a T-SQL CREATE XML INDEX statement from its properties, choosing a primary or secondary
 * form by SecondaryType, and ends it with a GO batch separator.
 */
using System;
using System.Text;

namespace SqlScripDBLogic
{
    public class SQLXMLIndex : ISqlScriptable
    {
        public string IndexName { get; set; }
        public string TableName { get; set; }
        public string TableSchemaName { get; set; }
        public string ColumnName { get; set; }
        public string SecondaryType { get; set; }
        public string PrimaryIndexName { get; set; }
        public bool IsPadded { get; set; }
        public int FillFactorValue { get; set; }
        public bool AllowPageLocks { get; set; }
        public bool AllowRowLocks { get; set; }
        public bool IsPrimary
        {
            // A case-insensitive match on "NOT" marks a primary index; a null SecondaryType throws
            // here, and Script reads this property twice.
            get { return SecondaryType.ToUpper() == "NOT"; }
        }

        #region ISqlScriptable Members

        public string Script()
        {
            StringBuilder script = new StringBuilder("CREATE ");
            if (IsPrimary)
            {
                script.Append("PRIMARY ");
            }
            script.AppendFormat("XML INDEX [{0}]\r\n\t", IndexName);
            script.AppendFormat("ON [{0}].[{1}] ({2})\r\n\t", 
                        TableSchemaName, TableName, ColumnName);
            if (!IsPrimary)
            {
                // A secondary index names its primary index and puts SecondaryType verbatim after
                // FOR, e.g. "USING XML INDEX [PX] FOR PATH".
                script.AppendFormat("USING XML INDEX [{0}] FOR {1}\r\n\t", PrimaryIndexName, SecondaryType);
            }
            script.AppendFormat("WITH (");
            script.AppendFormat("PAD_INDEX = {0}", IsPadded ? "ON" : "OFF");
            // Zero or negative values leave FILLFACTOR out, so the server default applies.
            if (FillFactorValue > 0)
            {
                script.AppendFormat(", FILLFACTOR = {0}", FillFactorValue);
            }
            script.AppendFormat(", ALLOW_ROW_LOCKS = {0}", AllowRowLocks ? "ON" : "OFF");
            script.AppendFormat(", ALLOW_PAGE_LOCKS = {0}", AllowPageLocks ? "ON" : "OFF");
            script.Append(")");
            // GO on its own line ends the batch for tools such as sqlcmd.
            script.Append("\r\nGO\r\n");
            return script.ToString();
        }

        #endregion
    }
}
