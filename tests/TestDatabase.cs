using System;
using System.Data.SQLite;
using System.IO;
using QWPlatform.DataIntface;
using QWPlatform.SqliteDataAccess.Builders;
using Xunit;

// The logger writes to Console.Error, which the logging tests redirect.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QWPlatform.SqliteDataAccess.Tests
{
    /// <summary>
    /// A users table of 7 rows (IDs 1-7, AGE 20+ID, ACTIVE 1 for IDs 1-4) in a fresh file.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// Creates the file and returns its connection string.
        /// </summary>
        public static String Create()
        {
            String dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            String conStr = "Data Source=" + Path.Combine(dir, "test.db");
            SqlBuilder sql = new SqlBuilder(conStr);
            sql.SqlText("CREATE TABLE users(ID INTEGER PRIMARY KEY, NAME TEXT, AGE INTEGER, ACTIVE INTEGER)").Execute();
            for (Int32 id = 1; id <= 7; id++)
            {
                sql.SqlText("INSERT INTO users VALUES(@id, @name, @age, @active)")
                    .Parameters("id", id).Parameters("name", "user" + id)
                    .Parameters("age", 20 + id).Parameters("active", id <= 4 ? 1 : 0).Execute();
            }
            return conStr;
        }

        /// <summary>
        /// Runs the action with Console.Error, where the logger writes, captured.
        /// </summary>
        public static String CaptureLog(Action action)
        {
            StringWriter log = new StringWriter();
            TextWriter stderr = Console.Error;
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(stderr);
            }
            return log.ToString();
        }
    }

    /// <summary>
    /// The caller's own transaction, as the library expects it to be handed in.
    /// </summary>
    public class TestTransaction : ITransaction
    {
        public TestTransaction(Object transObject)
        {
            TransObject = transObject;
        }

        public Object TransObject { get; }

        /// <summary>
        /// Opens a connection and begins a transaction on it.
        /// </summary>
        public static SQLiteTransaction Begin(String conStr)
        {
            SQLiteConnection conn = new SQLiteConnection(conStr);
            conn.Open();
            return conn.BeginTransaction();
        }
    }
}
