/*
 * Runs one SQL text as a non-query against SQL Server, Oracle or MySQL, building the connection
 * string from the parameters; dbType picks the provider.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using MySql.Data.MySqlClient;

namespace SimInst
{
	public class DB
	{
		public static void ExecSql(string dbType, string server, string database, bool integratedSecurity, string userId, string password, string sql)
		{
			IDbConnection conn = null;
			
			// A dbType other than Sql, Oracle or MySql leaves conn null, so nothing runs and no
			// error is raised.
			if(dbType == "Sql")
			{
				conn = new SqlConnection(string.Format("Server={0};Database={1};" +
					"Integrated Security={2};User ID={3};Password={4}", 
					server, database, integratedSecurity, userId, password));
			}
			else if(dbType == "Oracle")
			{
				// The Oracle string has no Database key and the MySQL string no
				// integrated-security key, so those arguments are ignored there.
				conn = new OracleConnection(string.Format("Server={0};" +
					"Integrated Security={1};User ID={2};Password={3}", 
					server, integratedSecurity, userId, password));
			}
			else if(dbType == "MySql")
			{
				conn = new MySqlConnection(string.Format("Server={0};Database={1};" +
					"User ID={2};Password={3}", 
					server, database, userId, password));
			}

			if(conn != null)
			{
				try
				{
					conn.Open();
					IDbCommand cmd = conn.CreateCommand();
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = sql;
					cmd.ExecuteNonQuery();
					conn.Dispose();
				}
				catch
				{
					conn.Dispose();
					throw;
				}
			}
		}
		
	}
}
