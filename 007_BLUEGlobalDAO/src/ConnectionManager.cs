/*
 * Creates and opens SqlConnection objects for the DAO classes, from a given database file, from
 * the shared FilePaths settings, or from a fixed server string. Open failures are logged through
 * LogDAO and swallowed, so each method returns the connection even when it is still closed. The
 * callers shown here only see that failure when their command runs and throws inside their own try
 * block.
 */
using System;
using System.Data.SqlClient;
using BLUE.Global.Abstract;

namespace BLUE.Global.DAO
{
	/// <summary>
	/// Class quản lí Connection
	/// </summary>
	public static class ConnectionManager
	{
		public static SqlConnection SqlConnect(string dbLocation)
		{
			SqlConnection sqlConn = new SqlConnection();
			// Attaches the database file to a local SQL Express user instance. The path is wrapped
			// in doubled quotes so that a path containing spaces stays one value.
			sqlConn.ConnectionString = @"Data Source=.\SQLEXPRESS;AttachDbFilename=""" + dbLocation + @""";Integrated Security=True;User Instance=True;Connect Timeout=120";
			try
			{
				sqlConn.Open();
			}
			catch (Exception ex)
			{
				LogDAO.Write("ConnectionManager", "BLUE" , ex);
			}
			
			return sqlConn;
		}

		public static SqlConnection SqlConnect()
		{
			SqlConnection sqlConn = new SqlConnection();
            try
            {
                // The string is built once and cached in FilePaths.ConnString, and later calls
                // reuse it. A changed FilePaths.DBFile is therefore ignored until ConnString is
                // emptied.
                if (FilePaths.ConnString == null || FilePaths.ConnString.Length == 0)
                {
                    FilePaths.ConnString = @"Data Source=.\SQLEXPRESS;AttachDbFilename=""" + FilePaths.DBFile + @""";Integrated Security=True;User Instance=True;Connect Timeout=120";
                }
                sqlConn.ConnectionString = FilePaths.ConnString;
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ConnectionManager", "BLUE", ex);
            }

			return sqlConn;
		}

        public static SqlConnection SqlIMSConnect()
        {
            SqlConnection sqlConn = new SqlConnection();
            try
            {
                // Writes the shared FilePaths.ConnString. Parameterless SqlConnect calls made
                // afterwards reuse this string, because they rebuild it only when it is empty.
                FilePaths.ConnString = @"Initial Catalog=IMS; Data Source=10.10.10.101,2626; User ID=dbuser; Password=<password>;";
                sqlConn.ConnectionString = FilePaths.ConnString;
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ConnectionManager", "BLUE", ex);
            }

            return sqlConn;
        }
	}
}
