/*
 * Tells whether tables are scripted as structure, data, both or neither.
 */
namespace SqlScripDBLogic.Beta
{
    public enum TablesScriptMode
    {
        None,
        Structure,
        Data,
        StructureAndData
    }
}
