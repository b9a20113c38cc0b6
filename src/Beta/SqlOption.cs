namespace SqlScripDBLogic.Beta
{
    /// <summary>
    /// Represents the SQL script output options
    /// </summary>
    public class SqlOption
    {
    }
}
