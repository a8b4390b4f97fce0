/*
 * Insert builder contract: set a table and column values, then Execute it alone or in the caller's
 * transaction to get the affected row count. The tests reuse one builder for successive rows by
 * calling Insert again.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QWPlatform.DataIntface.Builders
{
    /// <summary>
    /// 插入构造器
    /// </summary>
    public interface IInsertBuilder : IDisposable
    {
        IInsertBuilder Insert(String table);

        IInsertBuilder Column(String column, object val);

        IInsertBuilder UpdateColumn(String column);

        IInsertBuilder MergeOnColumn(String column);

        Int32 Execute();

        Int32 Execute(ITransaction trans);

        int BulkToDB(DataTable dt, String targetTable);

        int BulkToDB(DataTable dt, String targetTable, List<DataCopyAttribute> attr);
    }
}
