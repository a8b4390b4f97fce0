/*
 * Assembles and runs SQLite SELECT statements from chained pieces: tables, columns, AND and OR
 * conditions, named parameters, grouping, ordering and a page. Every terminal call (the Select
 * overloads, Select<T>, Exists and DataReader) first goes through BuilderSqlAndParameters. That
 * method joins the collected pieces into the main query and, when paging is on, a separate count
 * query, and the query then runs through SQLiteHelper. The collections and paging fields are
 * shared state that Dispose clears after each terminal call, so one instance describes one query
 * at a time and must be filled again before the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using QWPlatform.DataIntface;
using QWPlatform.SqliteDataAccess.Provider;
using QWPlatform.SystemLibrary;
using QWPlatform.DataIntface.Builders;

namespace QWPlatform.SqliteDataAccess.Builders
{
    /// <summary>
    /// 查询构造器
    /// </summary>
    public class SelectBuilder : BuilderBase, ISelectBuilder
    {
        /// <summary>
        /// 是否使用带有总页数的查询
        /// </summary>
        private Boolean UseTotalPageCount = false;
        public SelectBuilder()
        {
        }

        /// <summary>
        /// 查询构造器
        /// </summary>
        /// <param name="conStr">链接地址</param>
        public SelectBuilder(object conStr)
        {
            // conStr is an object turned into text with ToString, so a null argument fails at this
            // line.
            sqliteProvider = new SQLiteProvider();
            sqliteProvider.DBConnectionString = conStr.ToString();
        }

        /// <summary>
        /// 查询表名
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public ISelectBuilder From(string table)
        {
            // A repeated table name is ignored, so no duplicate FROM entry is created.
            if (!tables.Contains(table))
            {
                tables.Add(table);
            }

            return this;
        }


        /// <summary>
        /// 查询列名
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ISelectBuilder Columns(string columnName)
        {
            // Unlike From, a repeated column is an error: a second Columns("id") throws
            // DataColumnException.
            if (!queryColumns.Contains(columnName))
            {
                queryColumns.Add(columnName);
            }
            else
            {
                throw new DataColumnException("数据列重复异常:" + columnName, "SelectBuilder", new Exception("数据列重复异常：" + columnName));
            }
            return this;
        }


        /// <summary>
        /// 查询列名
        /// </summary>
        /// <param name="columnNames"></param>
        /// <returns></returns>
        public ISelectBuilder Columns(params string[] columnNames)
        {
            // Every name is checked against the columns already collected before any of them is
            // added, so one clash leaves the list unchanged.
            columnNames.ToList().ForEach(item =>
            {
                if (queryColumns.Contains(item))
                    throw new DataColumnException("数据列重复异常:" + item, "SelectBuilder", new Exception("数据列重复异常：" + item));
            }
                );
            queryColumns.AddRange(columnNames);
            return this;
        }


        /// <summary>
        /// 条件查询
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ISelectBuilder Where(string column)
        {
            // Repeated condition text is dropped silently here, whereas OrWhere throws on a
            // repeat.
            if (!queryAndWhere.Contains(column))
            {
                queryAndWhere.Add(column);
            }

            return this;
        }


        /// <summary>
        /// 生成查询条件
        /// </summary>
        /// <param name="column"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ISelectBuilder Where(string column, object val)
        {
            // The parameter name is the column with its dots removed, so Where("t.id", 5) adds the
            // condition "t.id=@tid" and the parameter tid = 5. Calling it twice with the same
            // column skips the repeated condition but then throws from Parameters, because tid
            // already exists.
            String pN = column.Replace(".", "");
            this.Where(string.Format("{0}=@{1}", column, pN));
            this.Parameters(pN, val);
            return this;
        }


        /// <summary>
        /// OR条件
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ISelectBuilder OrWhere(string column, object val)
        {
            // Same naming as Where: OrWhere("u.name", "x") adds "u.name=@uname" to the OR list and
            // the parameter uname.
            String pN = column.Replace(".", "");
            this.OrWhere(string.Format("{0}=@{1}", column, pN));
            this.Parameters(pN, val);
            return this;
        }


        /// <summary>
        /// OR条件
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ISelectBuilder OrWhere(string column)
        {
            // OR condition text must be unique within one query; a repeat throws
            // DataColumnException.
            if (!queryOrWhere.Contains(column))
            {
                queryOrWhere.Add(column);
            }
            else
            {
                throw new DataColumnException("数据列重复异常:" + column, "SelectBuilder", new Exception("数据列重复异常：" + column));
            }

            return this;
        }


        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="pName">参数名称</param>
        /// <param name="val">参数值</param>
        /// <returns></returns>
        public ISelectBuilder Parameters(string pName, object val)
        {
            // Parameter names must be unique within one query; a repeat throws ArgumentException
            // and does not overwrite the first value.
            if (!parameters.ContainsKey(pName))
            {
                parameters.Add(pName, val);
            }
            else
            {
                throw new ArgumentException("查询参数重复异常：" + pName);
            }
            return this;
        }


        /// <summary>
        /// 分组
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ISelectBuilder GroupBy(string column)
        {
            // A repeated group column throws, so GROUP BY never lists a column twice.
            if (!groupByColumns.Contains(column))
            {
                groupByColumns.Add(column);
            }
            else
            {
                throw new ArgumentException("分组列名重复异常：" + column);
            }
            return this;
        }


        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ISelectBuilder OrderBy(string column)
        {
            // Order columns have no repeat check and are joined in the order they were added.
            orderByColumns.Add(column);
            return this;
        }


        /// <summary>
        /// 数据分页
        /// </summary>
        /// <param name="startPage"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ISelectBuilder Paging(int startPage, int pageSize)
        {
            // Paging takes effect only when both values are above zero; startPage counts from 1.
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
        public DataTable Select(out Int32 total)
        {
            // The flag must be set before the inner Select, which reads it to decide whether to
            // run the count query; the Dispose inside that call resets it.
            UseTotalPageCount = true;
            // Paging is checked before the call because Dispose sets pageSize and startPage back
            // to zero.
            Boolean bpaging = pageSize > 0 && startPage > 0;

            DataTable dataTable = Select(false, 0);
            // Without paging no count runs, so total is the number of rows returned.
            total = bpaging ? _page_total : dataTable.Rows.Count;
            return dataTable;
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
            String totalsql = String.Empty;
            String sql = String.Empty;
            SQLiteParameter[] paras;

            // The SQL and parameters are built first, from collections that the Dispose calls
            // further down clear.
            BuilderSqlAndParameters(out sql, out totalsql, out paras);


            //加载主数据记录
            if (pageSize > 0 && startPage > 0)
            {
                // The count runs only for paged queries started through Select(out total); its
                // result is stored in _page_total for that caller to read.
                if (UseTotalPageCount)
                {
                    _page_total = SelectScalr(totalsql, paras);
                }
            }


            // QueryTable already resets the builder in its finally; this call resets it again.
            DataTable dataTable = QueryTable(sql, paras);
            Dispose();

            return dataTable;
        }


        /// <summary>
        /// 查询记录条数或指定的单值
        /// <para>单值查询除了可以写SUM, MAX, MIN, COUNT等聚合函数、ROW一类的用来计数的函数外，还可以查询指定列值</para>
        /// </summary>
        /// <returns></returns>
        public T Select<T>()
        {
            String totalsql = String.Empty;
            String sql = String.Empty;
            SQLiteParameter[] paras;

            BuilderSqlAndParameters(out sql, out totalsql, out paras);

            // The private ExecuteScalar resets the builder in its finally, so the collections are
            // already empty by the time the conversion below runs.
            Object o = ExecuteScalar(sql, paras);
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    Type valueType = o.GetType();
                    Type targetType = typeof(T);
                    // ChangeType runs only when the runtime type differs; for example, an Int64
                    // count requested through Select<int>() is converted to int.
                    if (!valueType.Equals(targetType))
                    {
                        return (T)Convert.ChangeType(o, targetType);
                    }
                    else
                    {
                        return (T)o;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Instance.Error("查询对象转换出错,Select<T>:", ex);
                    throw ex;
                }

                finally
                {
                    Dispose();
                }
            }
            else
            {
                // A NULL or missing value returns default(T), e.g. 0 for int, not an exception.
                Dispose();
                return default(T);
            }
        }


        /// <summary>
        /// 执行当前查询生成器，查询数据是否在数据存在
        /// <para>数据存在返回true, 数据不存在返回false</para>
        /// </summary>
        /// <returns></returns>
        public Boolean Exists()
        {
            String totalsql = String.Empty;
            String sql = String.Empty;
            SQLiteParameter[] paras;

            BuilderSqlAndParameters(out sql, out totalsql, out paras);

            // Existence is judged from the full result table: true when it holds at least one row.
            DataTable dt = QueryTable(sql, paras);

            if (dt != null && dt.Rows.Count > 0)
            {
                Dispose();
                return true;
            }
            else
            {
                Dispose();
                return false;
            }

        }

        public IDataReader DataReader()
        {
            String totalsql = String.Empty;
            String sql = String.Empty;
            SQLiteParameter[] paras;

            BuilderSqlAndParameters(out sql, out totalsql, out paras);

            //加载主数据记录
            if (pageSize > 0 && startPage > 0)
            {
                if (UseTotalPageCount)
                {
                    _page_total = SelectScalr(totalsql, paras);
                }
            }

            // The builder is reset before the reader opens; the SQL text and parameter array were
            // already built, so the query still runs with them.
            Dispose();
            return SQLiteHelper.ExecuteReader(sqliteProvider.DBConnectionString, sql, paras);
        }


        public ISelectBuilder PagingColumnName(string colName)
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
            try
            {
                DataSet ds = 
                    SQLiteHelper.ExecuteDataSet(sqliteProvider.DBConnectionString, sql, parameters);


                // When the result has no table the method returns null, not an empty DataTable,
                // which is why Exists checks for null.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            catch (Exception exc)
            {
                // The wrapped exception carries the SQL text that failed.
                throw new DataAccessException("执行查询数据异常", sql, exc);
            }
            finally
            {
                Dispose();
            }
        }

        private object ExecuteScalar(String sql, SQLiteParameter[] parameters)
        {
            try
            {
                return SQLiteHelper.ExecuteScalar(sqliteProvider.DBConnectionString, sql, parameters);
            }
            catch (Exception exc)
            {
                throw new DataAccessException("执行查询数据异常", sql, exc);
            }
            finally
            {
                this.Dispose();
            }
        }


        /// <summary>
        /// 构造分页SQL
        /// </summary>
        private void BuilderSqlAndParameters(out String sql, out String totalsql, out SQLiteParameter[] parameters)
        {
            sql = String.Empty;
            totalsql = String.Empty;
            parameters = null;
            // start_row counts from zero: startPage 3 with pageSize 10 gives (3 - 1) * 10 = 20
            // rows skipped.
            Int32 start_row = 0;
            Boolean bpaging = false;

            //得到开始记录
            if (startPage > 0 && pageSize > 0)
            {
                start_row = (startPage - 1) * pageSize;
                bpaging = true;
            }

            // Each collection is joined with its own separator; the checks below leave out any
            // clause whose joined text is null or empty.
            String sqlTable = tables.ToList().ToSplitString(",", "");
            String sqlQueryColumns = queryColumns.ToList().ToSplitString(",", "");
            String queryAnd = queryAndWhere.ToList().ToSplitString(" AND ", "");
            String queryOr = queryOrWhere.ToList().ToSplitString(" OR ", "");
            String groupBy = groupByColumns.ToList().ToSplitString(",", "");
            String orderBy = orderByColumns.ToList().ToSplitString(",", "");


            if (startPage > 0 && pageSize > 0)
            {
                // A bare * is qualified with each table when paging, e.g. "a.*,b.* ".
                if (sqlQueryColumns == "*")
                {
                    sqlQueryColumns = tables.ToList().ToSplitString(".*,", "") + ".* ";
                }
            }

            sql = String.Format(SELECT_TEXT, sqlQueryColumns, sqlTable);

            if (!String.IsNullOrEmpty(queryAnd) || !String.IsNullOrEmpty(queryOr))
            {
                sql = sql + " WHERE ";
                // With both kinds of condition the text reads "a AND b OR c", which SQL evaluates
                // as (a AND b) OR c because AND binds tighter than OR.
                if (!String.IsNullOrEmpty(queryAnd) && !String.IsNullOrEmpty(queryOr))
                {
                    sql = sql + queryAnd + " OR " + queryOr;
                }
                else if (!String.IsNullOrEmpty(queryAnd))
                {
                    sql = sql + queryAnd;
                }
                else
                {
                    sql = sql + queryOr;
                }

                // The count query copies the main query only up to its WHERE clause, before ORDER
                // BY and the page clause are added.
                if (bpaging)
                    totalsql = totalsql + sql;
            }
            else
            {
                if (bpaging)
                {
                    totalsql = totalsql + sql;
                }
            }

            if (!String.IsNullOrEmpty(groupBy))
            {
                sql = sql + " GROUP BY " + groupBy;
                // GROUP BY is added to the count text as well, so the count query sees the same
                // grouping as the main query.
                totalsql = totalsql + " GROUP BY " + groupBy;
            }

            if (!String.IsNullOrEmpty(orderBy))
            {
                sql = sql + " ORDER BY " + orderBy;
            }

            // The page clause is formatted with the page size and then the starting row. The count
            // text is wrapped in its template only here, so totalsql stays empty when paging is
            // off.
            if (bpaging)
            {
                sql = sql + String.Format(SELECT_TEXT_PAGE, pageSize, start_row);
                totalsql = String.Format(PAGESQLTOTAL, totalsql);
            }


            // One parameter array serves both the main query and the count query.
            parameters = GetSelectParameters();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            tables.Clear();
            queryColumns.Clear();
            queryAndWhere.Clear();
            where.Clear();
            parameters.Clear();
            queryOrWhere.Clear();
            groupByColumns.Clear();
            orderByColumns.Clear();


            // Paging and the count flag are reset together with the collections, while the
            // connection provider and _page_total are kept.
            pageSize = 0;
            startPage = 0;
            UseTotalPageCount = false;
        }



    }
}
