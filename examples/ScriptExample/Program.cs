/*
 * Parses the arguments, builds a SqlScriptHelper from the connection string, and writes either one
 * table's data script or the whole database script to standard output. Progress reports go to
 * standard error, so they stay out of the script.
 */
using System;
using SqlScripDBLogic;

namespace ScriptExample
{
    /// <summary>
    /// Writes the script of a whole database, or of one table in a data mode, to standard output.
    /// Usage: ScriptExample.exe "connection string" [schema.table [InsertOnly|InsertNewIgnoreExisting|InsertNewUpdateExisting|Update]]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ScriptExample.exe \"connection string\" [schema.table [data mode]]");
                // Exit code 2 marks a usage error, and 0 is returned after the script is written.
                return 2;
            }

            var helper = new SqlScriptHelper(args[0]);
            helper.ScriptProgress += (sender, e) => Console.Error.WriteLine("{0}/{1} {2}", e.CurrentIndex, e.TotalCount, e.Message);

            using (var output = Console.OpenStandardOutput())
            {
                if (args.Length > 1)
                {
                    // Enum.Parse here is case-sensitive and throws on a name that is not a member,
                    // so a mistyped mode ends the run with an exception.
                    var dataAction = args.Length > 2
                        ? (TableDataActionType)Enum.Parse(typeof(TableDataActionType), args[2])
                        : TableDataActionType.InsertOnly;
                    helper.ScriptTable(output, args[1], TableStructureActionType.None, dataAction);
                }
                else
                {
                    helper.ScriptDatabaseEntities(output);
                }
            }
            return 0;
        }
    }
}
