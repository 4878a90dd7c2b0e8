using Microsoft.Data.SqlClient;
using System;
using System.Configuration;
using System.Data;

namespace SQLDataAccess
{
    /// <summary>
    /// Runs SQL text on the SQL Server named by connectionStrings MBase.
    /// </summary>
    public sealed class SQLSingleton
    {
        private static SQLSingleton sql = null;

        private SQLSingleton() { }

        /// <summary>
        /// Lazily created on first access, with no locking.
        /// </summary>
        public static SQLSingleton Instance
        {
            get
            {
                if (sql == null)
                {
                    sql = new SQLSingleton();
                }
                return sql;
            }
        }

        /// <summary>
        /// Fills dt with the first result of the SQL text, run as it is. It returns false with the
        /// error's text when the connection or the query fails.
        /// </summary>
        public bool ExecuteSql(string sql, out DataTable dt, out string message)
        {
            message = string.Empty;
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MBase"].ConnectionString))
                using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection))
                {
                    dt = new DataTable();
                    adapter.Fill(dt);
                }
                return true;
            }
            catch (Exception ex)
            {
                dt = null;
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gives the first row of the result. It returns false when the query fails or returns no
        /// row.
        /// </summary>
        public bool ExecuteSql(string sql, out DataRow row, out string message)
        {
            DataTable dt;
            row = null;
            if (!ExecuteSql(sql, out dt, out message)) { return false; }
            if (dt.Rows.Count == 0)
            {
                message = "No row returned";
                return false;
            }
            row = dt.Rows[0];
            return true;
        }
    }
}
