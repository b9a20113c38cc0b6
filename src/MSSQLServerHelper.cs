/*
 * Returns the major version of the SQL Server reached by a connection string by reading
 * SERVERPROPERTY('ProductVersion') and parsing the text before the first dot. For example,
 * "15.0.2000.5" gives 15. Any exception while connecting, querying or parsing yields 0.
 */
using System;
using System.Data.SqlClient;

namespace SqlScripDBLogic
{
    public class MSSQLServerHelper
    {
        public static int GetServerMajorVersion(string connectionString)
        {
            int version = 0;
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('ProductVersion')", con);
                    con.Open();
                    version = Convert.ToInt32(Convert.ToString(cmd.ExecuteScalar()).Split('.')[0]);
                }
            }
            catch
            {
                version = 0;
            }
            return version;
        }
    }
}
