using System;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the executing entities of a database to script
    /// </summary>
    [Flags]
    public enum DatabaseStructureActionType
    {
        /// <summary>
        /// Because this is a flags enum, values combine with '|', for example Functions | Views.
        /// </summary>
        None = 0,
        Triggers = 2,
        Functions = 4,
        StoredProcedures = 64,
        Views = 4096
    }
}
