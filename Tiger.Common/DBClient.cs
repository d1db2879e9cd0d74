/*
 * Runs raw SQL text against SQL Server through three entry points: data sets, row counts and a
 * single scalar. Each has an overload that takes a connection string and one that uses the
 * configured default. Every call opens its own connection and disposes it before returning, so no
 * connection or state is shared between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Tiger.Common
{
    /// <summary>
    /// 数据库访问：执行 SQL 文本（存储过程调用或语句），不带连接字符串时用默认连接（eshop）
    /// </summary>
    public static class DBClient
    {
        /// <summary>
        /// 默认连接：存放 vj 表和存储过程的数据库
        /// </summary>
        private static string DefaultConnection
        {
            // Read from the settings on every access, so each call picks up the value the settings
            // object holds at that moment.
            get { return Properties.Settings.Default.DefaultConnectString; }
        }

        public static DataSet GetDBData(string sql)
        {
            return GetDBData(sql, DefaultConnection);
        }

        /// <summary>
        /// 执行 SQL，每个结果集一张表
        /// </summary>
        public static DataSet GetDBData(string sql, string connectionString)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter da = new SqlDataAdapter(sql, conn))
            {
                // A timeout of 0 means the command waits without limit for long-running
                // procedures.
                da.SelectCommand.CommandTimeout = 0;
                // Fill opens and closes the connection itself, which is why it is never opened
                // here. Each result set becomes one table, named Table, Table1 and so on.
                da.Fill(ds);
            }
            return ds;
        }

        public static int NonQuery(string sql)
        {
            return NonQuery(sql, DefaultConnection);
        }

        /// <summary>
        /// 执行 SQL，返回影响的行数
        /// </summary>
        public static int NonQuery(string sql, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 0;
                conn.Open();
                // SQL Server reports -1 when the batch gives no affected-row count, for example
                // under SET NOCOUNT ON.
                return cmd.ExecuteNonQuery();
            }
        }

        public static object GetScalar(string sql)
        {
            return GetScalar(sql, DefaultConnection);
        }

        /// <summary>
        /// 执行 SQL，返回第一个结果集第一行第一列
        /// </summary>
        public static object GetScalar(string sql, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 0;
                conn.Open();
                // Returns null when there is no result set or row, and DBNull when the first cell
                // holds NULL.
                return cmd.ExecuteScalar();
            }
        }
    }
}
