using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using QWPlatform.SqliteDataAccess.Provider;
using QWPlatform.SystemLibrary;

namespace QWPlatform.SqliteDataAccess.Builders
{
    /// <summary>
    /// 构造器基类：保存一条语句的表、列、条件、参数和分页，以及SQL模板
    /// </summary>
    public abstract class BuilderBase
    {
        /// <summary>
        /// 查询语句：{0} 列，{1} 表
        /// </summary>
        protected const String SELECT_TEXT = "SELECT {0} FROM {1}";

        /// <summary>
        /// 分页子句：{0} 每页记录数，{1} 开始记录
        /// </summary>
        protected const String SELECT_TEXT_PAGE = " LIMIT {0} OFFSET {1}";

        /// <summary>
        /// 总记录数查询：{0} 查询语句
        /// </summary>
        protected const String PAGESQLTOTAL = "SELECT COUNT(*) FROM ({0})";

        /// <summary>
        /// 插入语句：{0} 表，{1} 列，{2} 值
        /// </summary>
        protected const String INSERT_TEXT = "INSERT INTO {0}({1}) VALUES({2})";

        /// <summary>
        /// 更新语句：{0} 表，{1} SET片段，{2} WHERE片段（可为空）
        /// </summary>
        protected const String UPDATE_TEXT = "UPDATE {0} SET {1}{2}";

        /// <summary>
        /// 删除语句：{0} 表，{1} WHERE片段（可为空）
        /// </summary>
        protected const String DELETE_TEXT = "DELETE FROM {0}{1}";

        /// <summary>
        /// 查询的表名
        /// </summary>
        protected List<String> tables = new List<String>();

        /// <summary>
        /// 查询的列名
        /// </summary>
        protected List<String> queryColumns = new List<String>();

        /// <summary>
        /// AND条件
        /// </summary>
        protected List<String> queryAndWhere = new List<String>();

        /// <summary>
        /// OR条件
        /// </summary>
        protected List<String> queryOrWhere = new List<String>();

        /// <summary>
        /// 分组列名
        /// </summary>
        protected List<String> groupByColumns = new List<String>();

        /// <summary>
        /// 排序列名
        /// </summary>
        protected List<String> orderByColumns = new List<String>();

        /// <summary>
        /// 查询参数：参数名与值
        /// </summary>
        protected Dictionary<String, Object> parameters = new Dictionary<String, Object>();

        /// <summary>
        /// 插入、更新的列名与值
        /// </summary>
        protected Dictionary<String, Object> columns = new Dictionary<String, Object>();

        /// <summary>
        /// 更新、删除的条件列名与值
        /// </summary>
        protected Dictionary<String, Object> where = new Dictionary<String, Object>();

        /// <summary>
        /// 插入、更新、删除的表名
        /// </summary>
        protected String tableName = String.Empty;

        /// <summary>
        /// 分页开始页（从1开始）
        /// </summary>
        protected Int32 startPage = 0;

        /// <summary>
        /// 每页记录数
        /// </summary>
        protected Int32 pageSize = 0;

        /// <summary>
        /// 最近一次分页查询的总记录数
        /// </summary>
        protected Int32 _page_total = 0;

        /// <summary>
        /// 数据库提供者
        /// </summary>
        protected SQLiteProvider sqliteProvider;

        /// <summary>
        /// 调用方传入的事务
        /// </summary>
        protected SQLiteTransaction sqliteTrans;

        /// <summary>
        /// 由查询参数生成SQLite参数
        /// </summary>
        protected SQLiteParameter[] GetSelectParameters()
        {
            return parameters.Select(p => new SQLiteParameter(p.Key, p.Value)).ToArray();
        }

        /// <summary>
        /// 由列和条件生成SQLite参数；同时出现在SET中的条件列使用ToWhereString给出的参数名
        /// </summary>
        protected SQLiteParameter[] GetCUDParameters()
        {
            IEnumerable<SQLiteParameter> set = columns.Select(c => new SQLiteParameter("@" + c.Key, c.Value));
            IEnumerable<SQLiteParameter> cond = where.Select(w => new SQLiteParameter(
                "@" + (columns.ContainsKey(w.Key) ? ListExtensions.WhereParameterPrefix + w.Key : w.Key), w.Value));
            return set.Concat(cond).ToArray();
        }

        /// <summary>
        /// 执行单值查询，返回整数（如总记录数）
        /// </summary>
        protected Int32 SelectScalr(String sql, SQLiteParameter[] parameters)
        {
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar(sqliteProvider.DBConnectionString, sql, parameters));
        }
    }
}
