using System;

namespace QWPlatform.SqliteDataAccess.Provider
{
    /// <summary>
    /// SQLite数据库提供者，保存构造器使用的连接字符串
    /// </summary>
    public class SQLiteProvider
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public String DBConnectionString { get; set; }
    }
}
