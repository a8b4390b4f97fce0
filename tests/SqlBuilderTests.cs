/*
 * Checks SqlBuilder against the seven-row users table, reusing one builder for successive
 * statements. The tests cover each way of binding parameters, paging with totals, single values,
 * existence checks and readers, execution alone or in a rolled-back caller transaction, and
 * wrapping of failures in DataAccessException with the statement text.
 */
using System;
using System.Data;
using System.Data.SQLite;
using QWPlatform.DataIntface;
using QWPlatform.DataIntface.Builders;
using QWPlatform.SqliteDataAccess.Builders;
using Xunit;

namespace QWPlatform.SqliteDataAccess.Tests
{
    public class SqlBuilderTests
    {
        private readonly String conStr = TestDatabase.Create();

        [Fact]
        public void SelectBindsEachKindOfParameter()
        {
            ISqlBuilder sql = new SqlBuilder(conStr);

            // The name is given without "@" yet binds to @id in the SQL.
            DataTable byName = sql.SqlText("SELECT NAME FROM users WHERE ID=@id").Parameters("id", 5).Select();
            DataTable byParameter = sql.SqlText("SELECT NAME FROM users WHERE ID=@id")
                .Parameters(new SQLiteParameter("@id", 2)).Select();
            // AGE>22 AND ACTIVE=1 matches IDs 3 and 4.
            DataTable byArray = sql.SqlText("SELECT NAME FROM users WHERE AGE>@min AND ACTIVE=@active")
                .Parameters(new IDataParameter[] { new SQLiteParameter("@min", 22), new SQLiteParameter("@active", 1) })
                .Select();

            Assert.Equal("user5", byName.Rows[0]["NAME"]);
            Assert.Equal("user2", byParameter.Rows[0]["NAME"]);
            Assert.Equal(2, byArray.Rows.Count);
        }

        [Fact]
        public void PagingReturnsThePageAndTheTotal()
        {
            ISqlBuilder sql = new SqlBuilder(conStr);

            // Seven rows in pages of 3: page 3 skips 6 rows and holds only ID 7, while total is
            // all 7.
            DataTable page = sql.SqlText("SELECT * FROM users ORDER BY ID").Paging(3, 3).Select(out int total);

            Assert.Equal(7, total);
            Assert.Equal(1, page.Rows.Count);
            Assert.Equal(7L, page.Rows[0]["ID"]);

            // Without paging the total is the number of rows returned.
            sql.SqlText("SELECT * FROM users WHERE ACTIVE=1").Select(out total);
            Assert.Equal(4, total);
        }

        [Fact]
        public void ScalarExistsAndReader()
        {
            ISqlBuilder sql = new SqlBuilder(conStr);

            Assert.Equal(4, sql.SqlText("SELECT COUNT(*) FROM users WHERE ACTIVE=@a").Parameters("a", 1).Select<int>());
            // ID 7 exists and ID 8 does not, so Exists reports whether the query returns any row.
            Assert.True(sql.SqlText("SELECT 1 FROM users WHERE ID=@id").Parameters("id", 7).Exists());
            Assert.False(sql.SqlText("SELECT 1 FROM users WHERE ID=@id").Parameters("id", 8).Exists());
            using (IDataReader reader = sql.SqlText("SELECT NAME FROM users WHERE ID=@id").Parameters("id", 1).DataReader())
            {
                Assert.True(reader.Read());
                Assert.Equal("user1", reader.GetString(0));
                Assert.False(reader.Read());
            }
            // Select<T> also returns text, taken from the first column of the first row.
            Assert.Equal("user2", sql.SqlText("SELECT NAME FROM users WHERE ID=@id").Parameters("id", 2).Select<string>());
        }

        [Fact]
        public void ExecuteRunsAloneOrInTheCallersTransaction()
        {
            ISqlBuilder sql = new SqlBuilder(conStr);

            // ID>4 matches IDs 5-7, so three rows are renamed "x".
            Assert.Equal(3, sql.SqlText("UPDATE users SET NAME=@n WHERE ID>@id").Parameters("n", "x").Parameters("id", 4).Execute());

            // The transaction runs on its own connection, and TestTransaction hands it over as
            // ITransaction.
            using (SQLiteTransaction trans = TestTransaction.Begin(conStr))
            {
                Assert.Equal(7, sql.SqlText("DELETE FROM users").Execute(new TestTransaction(trans)));
                // Rolling back undoes the delete of all 7 rows.
                trans.Rollback();
            }
            // The count is 3 because the earlier update committed on its own while the delete was
            // rolled back.
            Assert.Equal(3, sql.SqlText("SELECT COUNT(*) FROM users WHERE NAME='x'").Select<int>());
        }

        [Fact]
        public void FailuresComeBackAsDataAccessException()
        {
            ISqlBuilder sql = new SqlBuilder(conStr);

            DataAccessException bad = Assert.Throws<DataAccessException>(() => sql.SqlText("SELECT * FROM nothing").Select());
            Assert.Equal("SELECT * FROM nothing", bad.SqlText);

            // A string is not a SQLiteTransaction, so the call fails with the statement's text.
            DataAccessException refused = Assert.Throws<DataAccessException>(
                () => sql.SqlText("DELETE FROM users").Execute(new TestTransaction("not a transaction")));
            Assert.Equal("DELETE FROM users", refused.SqlText);
            // All 7 rows remain, showing the refused DELETE never ran.
            Assert.Equal(7, sql.SqlText("SELECT COUNT(*) FROM users").Select<int>());
        }
    }
}
