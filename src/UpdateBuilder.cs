/*
 * Builds and runs a parameterized SQLite UPDATE for one table. Update sets the inherited table
 * name, Column collects the values to set and Where collects the equality conditions. Execute
 * joins these into SET and WHERE text and formats them into the update template. It then binds
 * parameters and runs the statement on a new connection or inside the caller's transaction, and
 * resets the builder afterwards whether or not the statement succeeded.
 */
using System;
using System.Linq;
using QWPlatform.DataIntface;
using System.Data.SQLite;
using QWPlatform.SqliteDataAccess.Provider;
using QWPlatform.DataIntface.Builders;
using QWPlatform.SystemLibrary;

namespace QWPlatform.SqliteDataAccess.Builders
{
    /// <summary>
    /// 更新构造器
    /// </summary>
    public class UpdateBuilder : BuilderBase, IUpdateBuilder
    {
        public UpdateBuilder()
        {

        }

        /// <summary>
        /// 查询构造器
        /// </summary>
        /// <param name="conStr">链接地址</param>
        public UpdateBuilder(String conStr)
        {
            sqliteProvider = new SQLiteProvider();
            sqliteProvider.DBConnectionString = conStr;
        }

        /// <summary>
        /// 更新的表名列表
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public IUpdateBuilder Update(String table)
        {
            tableName = table;

            return this;
        }


        /// <summary>
        /// 更新的列值
        /// </summary>
        /// <param name="column">字段名称</param>
        /// <param name="val">字段值</param>
        /// <returns></returns>
        public IUpdateBuilder Column(String column, object val)
        {
            // Adds directly to the column collection, without the repeat check that
            // InsertBuilder's Column uses.
            columns.Add(column, val);
            return this;
        }


        /// <summary>
        /// 更新的条件
        /// </summary>
        /// <param name="column">条件列</param>
        /// <param name="val">条件值</param>
        /// <returns></returns>
        public IUpdateBuilder Where(String column, object val)
        {
            where.Add(column, val);
            return this;
        }


        /// <summary>
        /// 执行更新操作
        /// </summary>
        /// <returns></returns>
        public Int32 Execute()
        {
            return Execute(null);
        }


        /// <summary>
        /// 执行更新操作，并返回影响行数
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public Int32 Execute(ITransaction trans)
        {
            String strColumns = columns.Keys.ToList().ToUpdateSetString(",", "@");
            // The WHERE text is built from the condition names and is also given the SET column
            // names.
            String strWheres = where.Keys.ToList().ToWhereString(columns.Keys.ToList(), " AND ", "@");


            String strsql = String.Format(UPDATE_TEXT, tableName, strColumns, strWheres);

            SQLiteParameter[] paras = GetCUDParameters();


            // With no conditions the update still runs and changes every row of the table; the
            // only effect here is a warning written to the log first.
            if (String.IsNullOrEmpty(strWheres))
            {
                LogManager.Logger.Instance.Warn("警告全表更新,更新未带条件, 更新表名称:【" + tableName + "】");
            }

            try
            {
                Int32 o = 0;
                if (trans == null)
                {
                    o = SQLiteHelper.ExecuteNonQuery(sqliteProvider.DBConnectionString, strsql, paras);
                }
                else
                {
                    // If TransObject is not a SQLiteTransaction, sqliteTrans is null and the
                    // exception below is caught and wrapped with the table name.
                    sqliteTrans = trans.TransObject as SQLiteTransaction;

                    if(sqliteTrans == null)
                    {
                        throw new Exception("转换SQLite事务错误");
                    }
                    o = SQLiteHelper.ExecuteNonQuery(sqliteTrans, strsql, paras);
                }

                return o;
            }
            catch (Exception exc)
            {
                throw new DataAccessException("执行更新数据表异常", tableName, exc);
            }
            finally
            {
                // Clears columns, conditions and table name after success or failure; the
                // connection provider stays for the next update.
                Dispose();
            }
        }



        /// <summary>
        /// 重置
        /// </summary>
        public void Dispose()
        {
            columns.Clear();
            where.Clear();
            tableName = String.Empty;
        }



    }
}
