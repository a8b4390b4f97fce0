/*
 * Delete builder contract: pick a table, add column-equals-value conditions, then run it alone or
 * in the caller's transaction.
 */
using System;

namespace QWPlatform.DataIntface.Builders
{
    /// <summary>
    /// 删除构造器
    /// </summary>
    public interface IDeleteBulider : IDisposable
    {
        IDeleteBulider Delete(String table);

        IDeleteBulider Where(String key, object val);

        Int32 Execute();

        Int32 Execute(ITransaction trans);
    }
}
