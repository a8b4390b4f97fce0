using System;

namespace QWPlatform.DataIntface
{
    /// <summary>
    /// 事务对象，由调用方创建并传入构造器的Execute(trans)
    /// </summary>
    public interface ITransaction
    {
        /// <summary>
        /// 数据库事务对象（SQLite中为SQLiteTransaction）
        /// </summary>
        Object TransObject { get; }
    }
}
