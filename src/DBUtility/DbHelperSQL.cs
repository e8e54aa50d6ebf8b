using System;
using System.Data;
using System.Data.SqlClient;

namespace OBMEVAN.Data.DBUtility
{
    /// <summary>
    /// Runs SQL on the SQL Server database that connectionString names, one connection a call.
    /// </summary>
    public abstract class DbHelperSQL
    {
        public static string connectionString = "";

        /// <summary>
        /// The largest value of FieldName in TableName, or 0 when the table has no rows.
        /// </summary>
        public static int GetMaxID(string FieldName, string TableName)
        {
            object obj = GetSingle("select max(" + FieldName + ") from " + TableName);
            if (obj == null || obj == DBNull.Value)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Whether the count that the query returns is above 0.
        /// </summary>
        public static bool Exists(string strSql, params SqlParameter[] cmdParms)
        {
            object obj = GetSingle(strSql, cmdParms);
            return obj != null && obj != DBNull.Value && Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// Runs the statement and returns the number of rows it affected.
        /// </summary>
        public static int ExecuteSql(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = PrepareCommand(connection, SQLString, cmdParms))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first column of the first row, or null when no row comes back.
        /// </summary>
        public static object GetSingle(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = PrepareCommand(connection, SQLString, cmdParms))
            {
                return cmd.ExecuteScalar();
            }
        }

        public static DataSet Query(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = PrepareCommand(connection, SQLString, cmdParms))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds, "ds");
                return ds;
            }
        }

        private static SqlCommand PrepareCommand(SqlConnection conn, string cmdText, SqlParameter[] cmdParms)
        {
            conn.Open();
            SqlCommand cmd = new SqlCommand(cmdText, conn);
            foreach (SqlParameter parameter in cmdParms)
            {
                // The DALs hand null times and strings straight in; the server takes them as NULL.
                if (parameter.Value == null)
                {
                    parameter.Value = DBNull.Value;
                }
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }
    }
}
