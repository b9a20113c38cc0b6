/*
 * Reads the program's switches into the inherited settings, matching switch names
 * case-insensitively and ignoring unknown items. The parameterless constructor takes the process
 * arguments without the executable path. Each switch that takes a value consumes the next item.
 */
using System;
using System.Linq;

namespace SqlScripter.BusinessLogic {
  //-server NAME [-user NAME -password PASSWORD] -database NAME (-tables schema.table,... | -alltables)
  //-output FOLDER [-hide] [-exit] [-run]; without -user the Windows login is used
  public class CommandLineParser : SettingsParser {
    public CommandLineParser() : this(Environment.GetCommandLineArgs().Skip(1).ToArray()) {
    }

    public CommandLineParser(string[] args) {
      for (int i = 0; i < args.Length; i++) {
        // At the end of the array a value switch gets an empty string instead of throwing; a
        // trailing -database, for example, sets DatabaseName to empty.
        string value = i + 1 < args.Length ? args[i + 1] : string.Empty;
        switch (args[i].ToLowerInvariant()) {
          case "-server": ServerInfo.Server = value; i++; break;
          case "-user": ServerInfo.UserName = value; i++; break;
          case "-password": ServerInfo.Password = value; i++; break;
          case "-database": DatabaseName = value; i++; break;
          // Empty items are dropped, so "dbo.A,,dbo.B" adds two tables. Repeated -tables switches
          // keep adding to the list.
          case "-tables": Tables.AddRange(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); i++; break;
          case "-output": OutputPath = value; i++; break;
          case "-alltables": ScriptAllTables = true; break;
          case "-hide": HideWindow = true; break;
          case "-exit": ExitWhenFinish = true; break;
          case "-run": RunScripting = true; break;
        }
      }
      // This runs after the loop, so switch order does not matter; no -user, or an empty one,
      // selects Windows login.
      ServerInfo.IntegratedSecurity = string.IsNullOrEmpty(ServerInfo.UserName);
    }

    public bool ScriptAllTables { get; private set; }

    public bool HideWindow { get; private set; }

    public bool ExitWhenFinish { get; private set; }

    public bool RunScripting { get; private set; }
  }
}
