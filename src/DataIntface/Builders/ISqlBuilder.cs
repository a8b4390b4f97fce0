/*
 * Contract for running caller-written SQL: set the text, bind parameters by name or as ready-made
 * parameter objects, then select, execute, test for rows or read. An optional page and total are
 * also available.
 */
using System;
using System.Data;

namespace QWPlatform.DataIntface.Builders
{
    /// <summary>
    /// 直接SQL语句构造器
    /// </summary>
    public interface ISqlBuilder : IDisposable
    {
        ISqlBuilder SqlText(String sql);

        ISqlBuilder Parameters(String pName, object value);

        ISqlBuilder Parameters(IDataParameter para);

        ISqlBuilder Parameters(IDataParameter[] paras);

        ISqlBuilder Paging(Int32 startPage, Int32 pageSize);

        ISqlBuilder OracleOptimizer(String text);

        ISqlBuilder PagingColumnName(String colName);

        DataTable Select();

        DataTable Select(out int total);

        DataTable Select(bool useCache, int hourTime);

        T Select<T>();

        Int32 Execute();

        /// <summary>
        /// The tests show that a TransObject which is not a SQLiteTransaction fails with
        /// DataAccessException before anything runs.
        /// </summary>
        Int32 Execute(ITransaction trans);

        Boolean Exists();

        IDataReader DataReader();
    }
}
