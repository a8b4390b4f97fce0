using System;

namespace QWPlatform.DataIntface
{
    /// <summary>
    /// 数据访问异常，保存出错的SQL语句或表名
    /// </summary>
    public class DataAccessException : Exception
    {
        /// <summary>
        /// 数据访问异常
        /// </summary>
        /// <param name="message">异常信息</param>
        /// <param name="sqlText">出错的SQL语句或表名</param>
        /// <param name="inner">内部异常</param>
        public DataAccessException(String message, String sqlText, Exception inner)
            : base(message, inner)
        {
            SqlText = sqlText;
        }

        /// <summary>
        /// 出错的SQL语句或表名
        /// </summary>
        public String SqlText { get; }
    }
}
