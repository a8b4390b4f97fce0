/*
 * Builds and runs a parameterized SQLite INSERT for one row. Insert sets the inherited table name
 * and Column collects column/value pairs. Execute makes a column list and a matching placeholder
 * list from the same keys, formats them into the insert template, binds parameters and runs the
 * statement on a new connection or inside the caller's transaction. The builder is reset after
 * every Execute, whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QWPlatform.DataIntface;
using System.Data.SQLite;
using QWPlatform.SqliteDataAccess.Provider;
using QWPlatform.SystemLibrary;
using System.Data;

namespace QWPlatform.SqliteDataAccess.Builders
{
    /// <summary>
    /// 插入构造器
    /// </summary>
    public class InsertBuilder : BuilderBase, DataIntface.Builders.IInsertBuilder
    {
        public InsertBuilder()
        {

        }

        /// <summary>
        /// 查询构造器
        /// </summary>
        /// <param name="conStr">链接地址</param>
        public InsertBuilder(String conStr)
        {
            // The provider keeps the connection string, and Dispose leaves it alone, so the
            // builder stays bound to this database across statements.
            sqliteProvider = new SQLiteProvider();
            sqliteProvider.DBConnectionString = conStr;
        }

        /// <summary>
        /// 表名称
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public DataIntface.Builders.IInsertBuilder Insert(String table)
        {
            tableName = table;

            return this;
        }


        /// <summary>
        /// 列名和值，集合共享
        /// </summary>
        /// <param name="column">列名</param>
        /// <param name="val">值</param>
        /// <returns></returns>
        public DataIntface.Builders.IInsertBuilder Column(String column, object val)
        {
            // A repeated column name is ignored, so the first value wins: Column("age",
            // 1).Column("age", 2) inserts 1.
            if (!columns.ContainsKey(column))
            {
                columns.Add(column, val);
            }

            return this;
        }


        /// <summary>
        /// 插入数据记录
        /// </summary>
        /// <returns></returns>
        public Int32 Execute()
        {
            return Execute(null);
        }

        /// <summary>
        /// 返回影响记录
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public Int32 Execute(ITransaction trans)
        {
            String strColumns = columns.Keys.ToList().ToSplitString(",", "");
            // Both lists come from the same key sequence, so position n in the column list matches
            // position n here; this call is given "@" to produce parameter placeholders.
            String strValues = columns.Keys.ToList().ToSplitString(",", "@");

            String strsql = String.Format(INSERT_TEXT, tableName, strColumns, strValues);

            // Parameters are read from the collections before the try, because the finally block
            // clears them.
            SQLiteParameter[] paras = GetCUDParameters();


            try
            {
                if (trans == null)
                {
                    return SQLiteHelper.ExecuteNonQuery(sqliteProvider.DBConnectionString, strsql, paras);
                }
                else
                {
                    // A transaction object of another provider type gives null here; the resulting
                    // exception is caught below and wrapped in DataAccessException with the table
                    // name.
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
                throw new DataAccessException("插入数据表异常", tableName, exc);
            }
            finally
            {
                // Clears the columns and table name even when the insert throws, so a failed row's
                // values are not carried into the next insert.
                Dispose();
            }
        }


        /// <summary>
        /// 批量写入数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="targetTable"></param>
        /// <returns></returns>
        public int BulkToDB(DataTable dt, string targetTable)
        {
            throw new NotImplementedException("SQLite不支持批量导入数据");
        }

        public int BulkToDB(DataTable dt, string targetTable, List<DataCopyAttribute> attr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Dispose()
        {
            // Only the statement state is reset; the connection provider is kept for later
            // inserts.
            columns.Clear();
            where.Clear();
            tableName = String.Empty;
        }


        public DataIntface.Builders.IInsertBuilder UpdateColumn(string column)
        {
            throw new NotImplementedException();
        }

        public DataIntface.Builders.IInsertBuilder MergeOnColumn(string column)
        {
            throw new NotImplementedException();
        }
    }
}
