namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents a database entity that can write its own T-SQL script
    /// </summary>
    public interface ISqlScriptable
    {
        /// <summary>
        /// Returns the script which creates the entity.
        /// </summary>
        string Script();
    }
}
