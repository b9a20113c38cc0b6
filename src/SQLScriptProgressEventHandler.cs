/*
 * Declares the handler signature for events carrying SQLScriptProgressEventArgs.
 */
namespace SqlScripDBLogic
{
    public delegate void SQLScriptProgressEventHandler(object sender, SQLScriptProgressEventArgs e);
}
