/*
 * Writes timestamped warnings and errors to standard error through one shared Logger instance.
 */
using System;

namespace QWPlatform.SystemLibrary
{
    /// <summary>
    /// 日志管理
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// 日志记录器，写入标准错误输出
        /// </summary>
        public class Logger
        {
            /// <summary>
            /// 日志记录器实例
            /// </summary>
            public static Logger Instance { get; } = new Logger();

            /// <summary>
            /// 记录警告
            /// </summary>
            public void Warn(String message)
            {
                // Console.Error is read at each call, so redirecting it with Console.SetError, as
                // the tests do, captures the line.
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} WARN {1}", DateTime.Now, message);
            }

            /// <summary>
            /// 记录错误及其异常
            /// </summary>
            public void Error(String message, Exception exception)
            {
                // Composite formatting calls the exception's ToString, so the line includes its
                // type, message and stack trace.
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} ERROR {1} {2}", DateTime.Now, message, exception);
            }
        }
    }
}
