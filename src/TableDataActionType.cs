namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the way a table's data is scripted
    /// </summary>
    public enum TableDataActionType
    {
        None,
        InsertOnly,
        InsertNewIgnoreExisting,
        InsertNewUpdateExisting,
        Update
    }
}
