/*
 * Runs one SQLite command per call. Each overload fills the command through PrepareCommand, so
 * text and parameters are set in one place. The connection-string overloads open a new connection
 * and close it before returning, except ExecuteReader, which hands the connection's lifetime to
 * the returned reader. The transaction and command overloads use the caller's connection and leave
 * it open.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace QWPlatform.SqliteDataAccess.Provider
{
    /// <summary>
    /// SQLite执行帮助类：每次调用打开并关闭自己的连接，事务与命令由调用方传入时除外
    /// </summary>
    public static class SQLiteHelper
    {
        /// <summary>
        /// 执行语句，返回影响记录条数
        /// </summary>
        public static Int32 ExecuteNonQuery(String connectionString, String sql, SQLiteParameter[] parameters)
        {
            // The using block closes the connection even when the command throws.
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                return PrepareCommand(new SQLiteCommand(conn), sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在调用方的事务中执行语句，返回影响记录条数
        /// </summary>
        public static Int32 ExecuteNonQuery(SQLiteTransaction trans, String sql, SQLiteParameter[] parameters)
        {
            // The connection belongs to the caller's transaction. This method neither closes it
            // nor commits.
            SQLiteCommand cmd = new SQLiteCommand(trans.Connection);
            // Binding the command to the transaction makes its changes commit or roll back
            // together with the caller's other work.
            cmd.Transaction = trans;
            return PrepareCommand(cmd, sql, parameters).ExecuteNonQuery();
        }

        /// <summary>
        /// 执行查询，返回第一行第一列
        /// </summary>
        public static Object ExecuteScalar(String connectionString, String sql, SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // ADO.NET returns null here when the query yields no rows.
                return PrepareCommand(new SQLiteCommand(conn), sql, parameters).ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行查询，返回数据集
        /// </summary>
        public static DataSet ExecuteDataSet(String connectionString, String sql, SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                DataSet ds = new DataSet();
                // Fill reads every result set into the DataSet, one DataTable each, before the
                // using block closes the connection.
                new SQLiteDataAdapter(PrepareCommand(new SQLiteCommand(conn), sql, parameters)).Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 执行查询，返回数据流；关闭数据流时关闭其连接
        /// </summary>
        public static IDataReader ExecuteReader(String connectionString, String sql, SQLiteParameter[] parameters)
        {
            // There is no using block here, because the returned reader still reads through this
            // connection after the method ends.
            SQLiteConnection conn = new SQLiteConnection(connectionString);
            try
            {
                conn.Open();
                // CloseConnection makes closing or disposing the reader close the connection, so
                // the caller must dispose the reader.
                return PrepareCommand(new SQLiteCommand(conn), sql, parameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If opening or executing fails, no reader exists to close the connection, so it
                // is closed here before rethrowing.
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// 用调用方的命令（及其连接）执行查询，返回数据流
        /// </summary>
        public static IDataReader ExecuteReader(SQLiteCommand cmd, String sql, SQLiteParameter[] parameters)
        {
            // Without CloseConnection, the command's connection stays open after the reader closes
            // and remains the caller's to manage.
            return PrepareCommand(cmd, sql, parameters).ExecuteReader();
        }

        /// <summary>
        /// 设置命令的语句和参数
        /// </summary>
        private static SQLiteCommand PrepareCommand(SQLiteCommand cmd, String sql, SQLiteParameter[] parameters)
        {
            cmd.CommandText = sql;
            // A null array means a statement with no parameters.
            if (parameters != null)
            {
                // AddRange appends to any parameters the command already holds.
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
