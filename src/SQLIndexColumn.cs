/*
 * Holds one index column's name and whether it sorts descending.
 */
namespace SqlScripDBLogic
{
    public class SQLIndexColumn
    {
        public string Name { get; set; }

        public bool IsDescending { get; set; }
    }
}
