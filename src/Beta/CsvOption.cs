namespace SqlScripDBLogic.Beta
{
    /// <summary>
    /// Represents the CSV output options
    /// </summary>
    public class CsvOption
    {
        public CsvSeparator Separator { get; set; }

        public bool GenerateColumns { get; set; }
    }
}
