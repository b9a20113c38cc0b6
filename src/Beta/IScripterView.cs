using System.Collections.Generic;

namespace SqlScripDBLogic.Beta
{
    /// <summary>
    /// Represents the window which the scripting is started from
    /// </summary>
    public interface IScripterView
    {
        string ConnectionString { get; }

        List<string> SelectedTables { get; }

        string CsvOutputDirectory { get; }

        int FilePartSize { get; }

        CsvOption CsvOption { get; }
    }
}
