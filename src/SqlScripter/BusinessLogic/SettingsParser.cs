/*
 * Holds the settings a scripting run needs: server login, database, tables, table mode, output
 * path, and CSV and SQL options. The constructor creates every object and the table list, so
 * parsers can fill them without null checks.
 */
using System.Collections.Generic;
using SqlScripDBLogic.Beta;

namespace SqlScripter.BusinessLogic {
  public class SettingsParser {
    public SettingsParser() {
      ServerInfo = new SqlServerInfo();
      CsvOptions = new CsvOption();
      SqlOptions = new SqlOption();
      Tables = new List<string>();
    }

    public SqlServerInfo ServerInfo { get; set; }

    public CsvOption CsvOptions { get; set; }

    public SqlOption SqlOptions { get; set; }

    public string DatabaseName { get; set; }

    public List<string> Tables { get; set; }

    public TablesScriptMode TablesMode { get; set; }

    public string OutputPath { get; set; }
  }
}
