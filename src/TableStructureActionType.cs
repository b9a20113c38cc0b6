namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the way a table's structure is scripted
    /// </summary>
    public enum TableStructureActionType
    {
        None
    }
}
