/*
 * Holds the server name and login from which connection strings are built.
 */
namespace SqlScripter.BusinessLogic {
  public class SqlServerInfo {
    public string Server { get; set; }

    public bool IntegratedSecurity { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
  }
}
