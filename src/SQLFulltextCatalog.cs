using System.Text;

namespace SqlScripDBLogic
{
    public class SQLFulltextCatalog : ISqlScriptable
    {
        public string Name { get; set; }

        public string FileGroup { get; set; }

        public string Path { get; set; }

        public bool AccentSensitivity { get; set; }

        public bool IsDefault { get; set; }

        public string Owner { get; set; }

        public string Script()
        {
            var sb = new StringBuilder("");

            return sb.ToString();
        }
    }
}
