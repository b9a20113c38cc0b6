/*
 * Format messages for failing to list a server's databases or a database's tables.
 */
namespace SqlScripter.Properties {
  internal static class Strings {
    internal const string CanTRetrieveDBTables = "Can't retrieve the tables of the database: {0}";
    internal const string CanTRetrieveDatabases = "Can't retrieve the databases of the server: {0}";
  }
}
