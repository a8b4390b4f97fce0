/*
 * Checks InsertBuilder, UpdateBuilder and DeleteBuilder against the seven-row users table. Each
 * write runs alone and again inside a committed caller transaction, and the results are verified
 * through Count. The tests also cover a column used in both SET and WHERE, the logged warning for
 * an update without conditions, and the table name carried by failures.
 */
using System;
using System.Data.SQLite;
using QWPlatform.DataIntface;
using QWPlatform.DataIntface.Builders;
using QWPlatform.SqliteDataAccess.Builders;
using Xunit;

namespace QWPlatform.SqliteDataAccess.Tests
{
    public class WriteBuilderTests
    {
        private readonly String conStr = TestDatabase.Create();

        private Int32 Count(String where)
        {
            // The condition is pasted into the SQL as literal text, so it only suits fixed
            // conditions written in these tests.
            return new SqlBuilder(conStr).SqlText("SELECT COUNT(*) FROM users WHERE " + where).Select<int>();
        }

        [Fact]
        public void InsertStoresTheRow()
        {
            IInsertBuilder insert = new InsertBuilder(conStr);

            // Only ID and NAME are given, and the insert reports one affected row.
            Assert.Equal(1, insert.Insert("users").Column("ID", 8).Column("NAME", "user8").Execute());
            using (SQLiteTransaction trans = TestTransaction.Begin(conStr))
            {
                // The same builder is reused for a new row with only an ID, inside a transaction
                // that is then committed.
                Assert.Equal(1, insert.Insert("users").Column("ID", 9).Execute(new TestTransaction(trans)));
                trans.Commit();
            }

            Assert.Equal(1, Count("ID=8 AND NAME='user8'"));
            Assert.Equal(1, Count("ID=9"));
        }

        [Fact]
        public void UpdateBindsAColumnInBothSetAndWhere()
        {
            IUpdateBuilder update = new UpdateBuilder(conStr);

            // AGE appears in SET (50) and WHERE (23). The condition binds as @W_AGE, so 23 still
            // matches ID 3, whose AGE is 20+3.
            Assert.Equal(1, update.Update("users").Column("AGE", 50).Column("NAME", "old").Where("AGE", 23).Execute());
            using (SQLiteTransaction trans = TestTransaction.Begin(conStr))
            {
                // ACTIVE=0 matches the three inactive IDs 5-7, each set to 2.
                Assert.Equal(3, update.Update("users").Column("ACTIVE", 2).Where("ACTIVE", 0).Execute(new TestTransaction(trans)));
                trans.Commit();
            }

            Assert.Equal(1, Count("ID=3 AND AGE=50 AND NAME='old'"));
            Assert.Equal(3, Count("ACTIVE=2"));
        }

        [Fact]
        public void UpdateWithoutWhereUpdatesEveryRowAndWarns()
        {
            // With no Where, the statement has no WHERE clause: all 7 rows change, and the logged
            // warning names the table.
            String log = TestDatabase.CaptureLog(
                () => Assert.Equal(7, new UpdateBuilder(conStr).Update("users").Column("ACTIVE", 5).Execute()));

            Assert.Contains("users", log);
            Assert.Equal(7, Count("ACTIVE=5"));
        }

        [Fact]
        public void DeleteRemovesTheMatchingRows()
        {
            IDeleteBulider delete = new DeleteBuilder(conStr);

            // ACTIVE=1 AND AGE=22 matches only ID 2.
            Assert.Equal(1, delete.Delete("users").Where("ACTIVE", 1).Where("AGE", 22).Execute());
            using (SQLiteTransaction trans = TestTransaction.Begin(conStr))
            {
                Assert.Equal(3, delete.Delete("users").Where("ACTIVE", 0).Execute(new TestTransaction(trans)));
                trans.Commit();
            }

            // 7 rows minus 1 minus 3 leaves 3.
            Assert.Equal(3, Count("1=1"));
        }

        [Fact]
        public void FailuresCarryTheTableName()
        {
            DataAccessException insert = Assert.Throws<DataAccessException>(
                () => new InsertBuilder(conStr).Insert("missing").Column("ID", 1).Execute());
            DataAccessException update = Assert.Throws<DataAccessException>(
                () => new UpdateBuilder(conStr).Update("users").Column("ID", 1).Execute(new TestTransaction(null)));
            DataAccessException delete = Assert.Throws<DataAccessException>(
                () => new DeleteBuilder(conStr).Delete("missing").Where("ID", 1).Execute());

            // Write failures carry the table name as SqlText, unlike the select tests, where it
            // holds the full statement.
            Assert.Equal(new[] { "missing", "users", "missing" }, new[] { insert.SqlText, update.SqlText, delete.SqlText });
        }
    }
}
