/*
 * Builds and runs a parameterized SQLite DELETE from a table name and equality conditions
 * collected through chained calls. Delete and Where fill the inherited table name and where
 * collection. Execute turns them into SQL text and parameters, runs the statement on a new
 * connection or inside the caller's transaction, and then resets the builder for the next
 * statement.
 */
using System;
using System.Linq;
using QWPlatform.DataIntface;
using System.Data.SQLite;
using QWPlatform.SqliteDataAccess.Provider;
using QWPlatform.SystemLibrary;
using QWPlatform.DataIntface.Builders;

namespace QWPlatform.SqliteDataAccess.Builders
{
    /// <summary>
    /// 删除构造器
    /// </summary>
    public class DeleteBuilder : BuilderBase, IDeleteBulider
    {
        public DeleteBuilder()
        {

        }

        /// <summary>
        /// 查询构造器
        /// </summary>
        /// <param name="conStr">链接地址</param>
        public DeleteBuilder(String conStr)
        {
            // The connection string is kept on the provider, which Dispose does not clear, so it
            // carries over from one statement to the next.
            sqliteProvider = new SQLiteProvider();
            sqliteProvider.DBConnectionString = conStr;
        }



        /// <summary>
        /// 删除的表名
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public IDeleteBulider Delete(String table)
        {
            tableName = table;
            return this;
        }


        /// <summary>
        /// 删除的条件列
        /// </summary>
        /// <param name="key">条件列名称</param>
        /// <param name="val">条件值</param>
        /// <returns></returns>
        public IDeleteBulider Where(string key, object val)
        {
            where.Add(key, val);
            return this;
        }


        /// <summary>
        /// 删除数据记录
        /// </summary>
        /// <returns></returns>
        public Int32 Execute()
        {
            return Execute(null);
        }

        /// <summary>
        /// 返回影响记录数量
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public Int32 Execute(ITransaction trans)
        {
            // Only the where keys go into the text, joined with " AND " and given the "@"
            // placeholder prefix.
            String strWhere = where.Keys.ToList().ToWhereString(" AND ", "@");
            String strsql = String.Format(DELETE_TEXT, tableName, strWhere);

            // The parameters are built before the try so the Dispose in finally cannot clear the
            // collections before they are read.
            SQLiteParameter[] paras = GetCUDParameters();


            try
            {
                if (trans == null)
                {
                    return SQLiteHelper.ExecuteNonQuery(sqliteProvider.DBConnectionString, strsql, paras);
                }
                else
                {
                    // If TransObject is not a SQLiteTransaction, sqliteTrans is null; the
                    // exception thrown here is caught below and rethrown wrapped in
                    // DataAccessException.
                    sqliteTrans = trans.TransObject as SQLiteTransaction;
                    if(sqliteTrans == null)
                    {
                        throw new Exception("转换SQLite事务错误");
                    }

                    return SQLiteHelper.ExecuteNonQuery(sqliteTrans, strsql, paras);
                }
            }
            catch (Exception exc)
            {
                throw new DataAccessException("数据表删除错误", tableName, exc);
            }
            finally
            {
                // Runs after success and after failure, so the conditions of a failed delete never
                // reach the next statement.
                Dispose();
            }
        }

        public void Dispose()
        {
            tableName = String.Empty;
            where.Clear();
        }


    }
}
