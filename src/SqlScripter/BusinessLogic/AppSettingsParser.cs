using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SqlScripDBLogic.Beta;

namespace SqlScripter.BusinessLogic {
  //the user's saved settings: one "name=value" line each, in the user's application data folder;
  //the password is encrypted for the user (a plain "Password" line of an older file is still read)
  public class AppSettingsParser : SettingsParser {
    public AppSettingsParser() {
      FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SqlScripter", "settings.txt");
      // When no file exists yet, the defaults set up by SettingsParser are kept.
      if (!File.Exists(FileName))
        return;

      foreach (string line in File.ReadAllLines(FileName)) {
        // The line is split at the first '=', so a value may itself contain '='. Lines without '='
        // are skipped.
        int separator = line.IndexOf('=');
        if (separator < 0)
          continue;
        string value = line.Substring(separator + 1);
        // Unknown names are ignored. A bad bool or enum value makes Parse throw, and the rest of
        // the file is not read.
        switch (line.Substring(0, separator)) {
          case "Server": ServerInfo.Server = value; break;
          case "IntegratedSecurity": ServerInfo.IntegratedSecurity = bool.Parse(value); break;
          case "UserName": ServerInfo.UserName = value; break;
          case "Password": ServerInfo.Password = value; break;
          case "ProtectedPassword":
            // DPAPI with CurrentUser scope: only the same user account can decrypt this.
            ServerInfo.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            break;
          case "Database": DatabaseName = value; break;
          // Each table is stored on its own "Table=" line, so each such line adds one table.
          case "Table": Tables.Add(value); break;
          case "TablesMode": TablesMode = (TablesScriptMode)Enum.Parse(typeof(TablesScriptMode), value); break;
          case "OutputPath": OutputPath = value; break;
          case "CsvSeparator": CsvOptions.Separator = (CsvSeparator)Enum.Parse(typeof(CsvSeparator), value); break;
          case "CsvGenerateColumns": CsvOptions.GenerateColumns = bool.Parse(value); break;
        }
      }
    }

    public string FileName { get; private set; }

    public void SaveSettings() {
      // A null password is saved encrypted as an empty string and loads back as "".
      var lines = new List<string> {
        "Server=" + ServerInfo.Server,
        "IntegratedSecurity=" + ServerInfo.IntegratedSecurity,
        "UserName=" + ServerInfo.UserName,
        "ProtectedPassword=" + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(ServerInfo.Password ?? ""), null, DataProtectionScope.CurrentUser)),
        "Database=" + DatabaseName,
        "TablesMode=" + TablesMode,
        "OutputPath=" + OutputPath,
        "CsvSeparator=" + CsvOptions.Separator,
        "CsvGenerateColumns=" + CsvOptions.GenerateColumns
      };
      foreach (string table in Tables)
        lines.Add("Table=" + table);

      // On the first save the settings folder does not exist yet, so it is created here.
      Directory.CreateDirectory(Path.GetDirectoryName(FileName));
      File.WriteAllLines(FileName, lines);
    }
  }
}
