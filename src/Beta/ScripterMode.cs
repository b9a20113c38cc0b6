/*
 * Lists the scripter's output modes, of which Csv is the only one.
 */
namespace SqlScripDBLogic.Beta
{
    public enum ScripterMode
    {
        Csv
    }
}
