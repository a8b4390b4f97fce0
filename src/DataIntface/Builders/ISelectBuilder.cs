/*
 * Select builder contract: name tables, columns, AND and OR conditions, named parameters,
 * grouping, ordering and paging, then read the result as a table, a single value, a yes/no or a
 * reader. The tests show that one builder serves several queries in a row.
 */
using System;
using System.Data;

namespace QWPlatform.DataIntface.Builders
{
    /// <summary>
    /// 查询构造器
    /// </summary>
    public interface ISelectBuilder : IDisposable
    {
        ISelectBuilder From(String table);

        ISelectBuilder Columns(String columnName);

        ISelectBuilder Columns(params String[] columnNames);

        ISelectBuilder Where(String column);

        ISelectBuilder Where(String column, object val);

        ISelectBuilder OrWhere(String column);

        ISelectBuilder OrWhere(String column, object val);

        ISelectBuilder Parameters(String pName, object val);

        ISelectBuilder GroupBy(String column);

        ISelectBuilder OrderBy(String column);

        /// <summary>
        /// The tests show that Paging(2, 2) skips two matching rows and returns the next two.
        /// </summary>
        ISelectBuilder Paging(int startPage, int pageSize);

        ISelectBuilder PagingColumnName(String colName);

        DataTable Select();

        /// <summary>
        /// The tests show that total counts every matching row, not only the rows on the returned
        /// page.
        /// </summary>
        DataTable Select(out Int32 total);

        DataTable Select(bool useCache, int hourTime);

        T Select<T>();

        Boolean Exists();

        IDataReader DataReader();
    }
}
