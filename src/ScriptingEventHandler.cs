/*
 * Declares the handler signature for events carrying ScriptingEventArgs.
 */
namespace SqlScripDBLogic
{
    public delegate void ScriptingEventHandler(object sender, ScriptingEventArgs e);
}
