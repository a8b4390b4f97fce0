/*
 * Update builder contract: set a table, SET values and equality conditions, then run it alone or
 * in the caller's transaction.
 */
using System;

namespace QWPlatform.DataIntface.Builders
{
    /// <summary>
    /// 更新构造器
    /// </summary>
    public interface IUpdateBuilder : IDisposable
    {
        IUpdateBuilder Update(String table);

        IUpdateBuilder Column(String column, object val);

        IUpdateBuilder Where(String column, object val);

        Int32 Execute();

        Int32 Execute(ITransaction trans);
    }
}
