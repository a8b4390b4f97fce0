using System;

namespace QWPlatform.DataIntface
{
    /// <summary>
    /// 数据列异常（如查询列重复）
    /// </summary>
    public class DataColumnException : Exception
    {
        /// <summary>
        /// 数据列异常
        /// </summary>
        /// <param name="message">异常信息</param>
        /// <param name="source">抛出异常的构造器</param>
        /// <param name="inner">内部异常</param>
        public DataColumnException(String message, String source, Exception inner)
            : base(message, inner)
        {
            Source = source;
        }
    }
}
