/*
 * Runs every builder against the SQLite file named on the command line. It recreates a users
 * table, inserts five rows, updates one row and deletes another, then reads the first page along
 * with the total row count.
 */
using System;
using System.Data;
using QWPlatform.SqliteDataAccess.Builders;

namespace QWPlatform.SqliteDataAccess.Example
{
    /// <summary>
    /// Creates a table, writes a few rows, then reads a page of them back:
    /// dotnet run --project example -- &lt;database file&gt;
    /// </summary>
    public class Program
    {
        public static void Main(String[] args)
        {
            // Running without an argument throws IndexOutOfRangeException here.
            String conStr = "Data Source=" + args[0];

            SqlBuilder sql = new SqlBuilder(conStr);
            // The table is dropped first so the demo can rerun on the same file, because the
            // CREATE below fails on an existing table.
            sql.SqlText("DROP TABLE IF EXISTS users").Execute();
            sql.SqlText("CREATE TABLE users(ID INTEGER PRIMARY KEY, NAME TEXT, AGE INTEGER)").Execute();

            InsertBuilder insert = new InsertBuilder(conStr);
            String[] names = { "Alice", "Bob", "Carol", "Dave", "Eve" };
            for (Int32 i = 0; i < names.Length; i++)
            {
                // IDs run 1-5 and AGE runs 20-24, so Bob starts at 21.
                insert.Insert("users").Column("ID", i + 1).Column("NAME", names[i]).Column("AGE", 20 + i).Execute();
            }

            new UpdateBuilder(conStr).Update("users").Column("AGE", 40).Where("NAME", "Bob").Execute();
            new DeleteBuilder(conStr).Delete("users").Where("NAME", "Eve").Execute();

            // Four rows remain after Eve is deleted, so this prints IDs 1-3 (Bob now 40) and a
            // total of 4.
            DataTable page = new SelectBuilder(conStr).From("users").Columns("*").OrderBy("ID")
                .Paging(1, 3).Select(out Int32 total);

            Console.WriteLine("Page 1 of {0} rows:", total);
            foreach (DataRow row in page.Rows)
            {
                Console.WriteLine("{0} {1} {2}", row["ID"], row["NAME"], row["AGE"]);
            }
        }
    }
}
