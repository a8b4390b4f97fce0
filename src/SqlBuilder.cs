using System;
using System.Data;
using System.Data.SQLite;
using QWPlatform.DataIntface;
using QWPlatform.DataIntface.Builders;
using QWPlatform.SqliteDataAccess.Provider;
using QWPlatform.SystemLibrary;

namespace QWPlatform.SqliteDataAccess.Builders
{
    /// <summary>
    /// Chainable builder over raw SQL text; every terminal call (Select, Select&lt;T&gt;, Execute,
    /// Exists, DataReader) clears the text, parameters and paging in finally, so one instance serves one
    /// statement at a time.
    /// </summary>
    public class SqlBuilder : BuilderBase, ISqlBuilder
    {
        /// <summary>
        /// 直接查询的SQL语句
        /// </summary>
        private string sqlText = "";

        /// <summary>
        /// 是否使用带有总页数的查询
        /// </summary>
        private Boolean UseTotalPageCount = false;

        /// <summary>
        /// 查询构造器
        /// </summary>
        public SqlBuilder()
        {

        }

        /// <summary>
        /// 查询构造器
        /// </summary>
        /// <param name="conStr">链接地址</param>
        public SqlBuilder(String conStr)
        {
            sqliteProvider = new SQLiteProvider();
            sqliteProvider.DBConnectionString = conStr;
        }


        /// <summary>
        /// SELECT语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public ISqlBuilder SqlText(String sql)
        {
            sqlText = sql;
            return this;
        }

        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="pName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        public ISqlBuilder Parameters(String pName, object value)
        {
            // A repeated name keeps the first value silently, unlike the IDataParameter overloads
            // below, where a repeat makes Dictionary.Add throw ArgumentException.
            if (!parameters.ContainsKey(pName))
            {
                parameters.Add(pName, value);
            }

            return this;
        }

        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public ISqlBuilder Parameters(IDataParameter para)
        {
            if(para != null)
            {
                // A null parameter is skipped; a duplicate ParameterName throws from
                // Dictionary.Add.
                parameters.Add(para.ParameterName, para.Value);
            }
            
            return this;
        }

        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public ISqlBuilder Parameters(IDataParameter[] paras)
        {
            if(paras != null)
            {
                foreach(var p in paras)
                {
                    // A null element inside the array throws NullReferenceException here.
                    parameters.Add(p.ParameterName, p.Value);
                }
            }
            
            return this;
        }

        /// <summary>
        /// 数据分页
        /// </summary>
        /// <param name="startPage"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ISqlBuilder Paging(Int32 startPage, Int32 pageSize)
        {
            // Paging takes effect only when both values are greater than zero; startPage is
            // 1-based.
            this.startPage = startPage;
            this.pageSize = pageSize;
            return this;
        }


        /// <summary>
        /// 返回DataTable数据集
        /// </summary>
        /// <returns></returns>
        public DataTable Select()
        {
            return Select(false, 0);
        }


        /// <summary>
        /// 返回DataTable数据集，并返回查询总页数
        /// <para>查询未分页情况下，获得的总数等于第一页返回记录,所以,最好查询预估分页情况，获得总记录数</para>
        /// </summary>
        /// <param name="total">返回查询总页数</param>
        /// <returns></returns>
        public DataTable Select(out int total)
        {
            // The flag is reset by Dispose in the finally of Select(bool, int), so it applies to
            // this one call only.
            UseTotalPageCount = true;
            Boolean bpaging = startPage > 0 && pageSize > 0;
            DataTable dt = Select(false, 0);
            // Without paging no count query runs, so total is the number of rows returned.
            total = bpaging ? _page_total : (dt == null ? 0 : dt.Rows.Count);
            return dt;
        }



        /// <summary>
        /// 返回DataTable数据集（构造器会自动缓存该数据集，如果直接更改数据集则会影响该方法后续被调用时的数据集，
        /// 所以无论该数据集是否使用都应对其进行字段的增减或者填充等。）
        /// </summary>
        /// <param name="useCache"></param>
        /// <param name="hourTime"></param>
        /// <returns></returns>
        public DataTable Select(bool useCache, int hourTime)
        {
            Int32 start_row = 0;
            Boolean bpaging = false;

            //得到开始记录
            if (startPage > 0 && pageSize > 0)
            {
                // Example: startPage 3, pageSize 20 gives start_row 40, skipping the first two
                // pages.
                start_row = (startPage - 1) * pageSize;
                bpaging = true;
            }

            SQLiteParameter[] paras = GetSelectParameters();
            string Totalsql = String.Empty;

            if (bpaging)
            {
                // The count query wraps sqlText before the page clause is appended to it.
                Totalsql = string.Format(PAGESQLTOTAL, sqlText);
                sqlText += String.Format(SELECT_TEXT_PAGE, pageSize, start_row);
            }

            try
            {
                // The count runs only when paging is set and the caller asked for a total through
                // Select(out int).
                if (!String.IsNullOrEmpty(Totalsql) && UseTotalPageCount)
                {
                    _page_total = SelectScalr(Totalsql, paras);
                }


                return QueryTable(sqlText, paras);

            }
            catch (Exception exc)
            {
                throw new DataAccessException("执行查询数据异常", sqlText, exc);
            }
            finally
            {
                // Runs on success and failure alike, so a retry must set SqlText, parameters and
                // paging again.
                Dispose();
            }
        }


        /// <summary>
        /// 返回单值查询结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Select<T>()
        {
            SQLiteParameter[] paras = GetSelectParameters();

            try
            {
                // Both null and DBNull map to default(T), so a NULL column and an empty result
                // look the same.
                object o = SQLiteHelper.ExecuteScalar(sqliteProvider.DBConnectionString, sqlText, paras);
                if (o != null && o != DBNull.Value)
                {
                    Type valueType = o.GetType();
                    Type targetType = typeof(T);

                    if (!valueType.Equals(targetType))
                    {
                        // Convert.ChangeType is needed because SQLite returns its own types, e.g.
                        // Int64 for integers; asking for Int32 converts rather than casts.
                        return (T)Convert.ChangeType(o, targetType);
                    }
                    return (T)o;
                }
                return default(T);
            }
            catch (Exception exc)
            {
                throw new DataAccessException("执行查询数据异常", sqlText, exc);
            }
            finally
            {
                Dispose();
            }
        }



        /// <summary>
        /// INSERT, UPDATE, DELETE
        /// </summary>
        /// <returns></returns>
        public Int32 Execute()
        {
            return Execute(null);
        }


        /// <summary>
        /// 返回执行影响记录条数
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public Int32 Execute(ITransaction trans)
        {
            try
            {
                SQLiteParameter[] paras = GetSelectParameters();
                Int32 o = 0;
                if (trans == null)
                {
                    o = SQLiteHelper.ExecuteNonQuery(sqliteProvider.DBConnectionString, sqlText, paras);
                }
                else
                {
                    // The transaction object must be an SQLiteTransaction; any other type is
                    // rejected before running.
                    sqliteTrans = trans.TransObject as SQLiteTransaction;
                    if(sqliteTrans == null)
                    {
                        // Thrown inside the try, so the caller receives it wrapped in
                        // DataAccessException.
                        throw new Exception("SQLite事务为空错误");
                    }

                    o = SQLiteHelper.ExecuteNonQuery(sqliteTrans, sqlText, paras);
                }

                return o;
            }
            catch (Exception exc)
            {
                throw new DataAccessException("执行查询数据异常", sqlText, exc);
            }
            finally
            {
                Dispose();
            }
        }


        /// <summary>
        /// 执行当前查询生成器，查询数据是否在数据存在
        /// </summary>
        /// <returns></returns>
        public Boolean Exists()
        {
            SQLiteParameter[] paras = GetSelectParameters();

            // A dedicated connection is opened so it can be closed in finally once the first row
            // is checked.
            SQLiteConnection conn = new SQLiteConnection(sqliteProvider.DBConnectionString);
            try
            {
                conn.Open();
                using SQLiteCommand cmd = new SQLiteCommand(conn);

                using IDataReader dr = SQLiteHelper.ExecuteReader(cmd, sqlText, paras);
                if (dr != null && dr.Read())
                {
                    // The reader and command are disposed on both paths; the connection close in
                    // finally covers both paths too.
                    dr.Close();
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception exc)
            {
                throw new DataAccessException("执行查询数据异常", sqlText, exc);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }

                Dispose();
            }
        }

        /// <summary>
        /// 返回查询数据流
        /// </summary>
        /// <returns></returns>
        public IDataReader DataReader()
        {
            String Totalsql = String.Empty;
            String sql = String.Empty;
            // Only ran for its effect of appending the page clause to sqlText; the returned sql is
            // not used.
            BuilderSQL(out Totalsql, out sql);

            SQLiteParameter[] paras = GetSelectParameters();


            //加载主数据记录
            if (!String.IsNullOrEmpty(Totalsql) && UseTotalPageCount)
            {
                _page_total = SelectScalr(Totalsql, paras);
            }

            // Runs sqlText, which includes the page clause when paging is set; the builder is reset
            // once the reader is open.
            try
            {
                return SQLiteHelper.ExecuteReader(sqliteProvider.DBConnectionString, sqlText, paras);
            }
            finally
            {
                Dispose();
            }
        }


        /// <summary>
        /// oracle数据库优化查询语句插入位置
        /// </summary>
        /// <param name="text">
        /// 优化器语句
        /// </param>
        /// <returns></returns>
        public ISqlBuilder OracleOptimizer(String text)
        {
            throw new NotImplementedException("oracle实现的优化器");
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <returns></returns>
        public void Dispose()
        {
            // Resets every piece of per-statement state so the instance can build the next
            // statement.
            sqlText = String.Empty;

            parameters.Clear();
            startPage = 0;
            pageSize = 0;
            UseTotalPageCount = false;
        }

        public ISqlBuilder PagingColumnName(string colName)
        {
            throw new NotImplementedException("Sqlserver专属分页字段");
        }

        /// <summary>
        /// 执行实际表查询操作
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private DataTable QueryTable(String sql, SQLiteParameter[] parameters)
        {
            DataSet ds = 
                SQLiteHelper.ExecuteDataSet(sqliteProvider.DBConnectionString, sql, parameters);
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            // Null when the query produced no result set; callers must check before use.
            return null;
        }

        /// <summary>
        /// 生成SQL语句和参数
        /// </summary>
        /// <param name="totalSql"></param>
        /// <param name="sql"></param>
        private void BuilderSQL(out String totalSql, out String sql)
        {
            sql = String.Empty;

            Int32 start_row = 0;
            Boolean bpaging = false;

            //得到开始记录
            if (startPage > 0 && pageSize > 0)
            {
                start_row = (startPage - 1) * pageSize;
                bpaging = true;
            }

            SQLiteParameter[] paras = GetSelectParameters();

            if (bpaging)
            {
                // Mutates sqlText, so calling this twice without Dispose appends the page clause
                // twice.
                totalSql = String.Format(PAGESQLTOTAL, sqlText);
                sqlText += String.Format(SELECT_TEXT_PAGE, pageSize, start_row);
            }
            else
            {
                // Without paging, sql equals the raw text and totalSql stays empty, which disables
                // the count.
                sql = sqlText;
                totalSql = String.Empty;
            }
        }



    }
}
