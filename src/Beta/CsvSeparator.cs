/*
 * Lists the field separators that CSV output can be set to use.
 */
namespace SqlScripDBLogic.Beta
{
    public enum CsvSeparator
    {
        Quote,
        Semicolon,
        Tab
    }
}
