/*
 * Checks SelectBuilder against the seven-row users table from TestDatabase. Each test reuses one
 * builder for several queries and covers composed conditions, grouping, paging with totals, single
 * values, existence checks, readers, logged conversion failures, and refusal of repeated columns,
 * conditions, parameters and groups.
 */
using System;
using System.Data;
using QWPlatform.DataIntface;
using QWPlatform.DataIntface.Builders;
using QWPlatform.SqliteDataAccess.Builders;
using Xunit;

namespace QWPlatform.SqliteDataAccess.Tests
{
    public class SelectBuilderTests
    {
        private readonly String conStr = TestDatabase.Create();

        [Fact]
        public void SelectRunsTheComposedQuery()
        {
            ISelectBuilder select = new SelectBuilder(conStr);

            // (ACTIVE=1 AND AGE>22) OR ID=7 matches IDs 3, 4 and 7. If the OR applied only to
            // AGE>22, ID 7 (inactive) would drop out, leaving two rows.
            DataTable byAge = select.From("users").Columns("NAME", "AGE").Where("ACTIVE", 1).Where("AGE>@min")
                .Parameters("min", 22).OrWhere("ID", 7).OrderBy("ID DESC").Select();
            // These counts hold only if the previous query's columns, conditions and parameters
            // did not carry over to this one.
            DataTable groups = select.From("users").Columns("ACTIVE").Columns("COUNT(*) AS N")
                .GroupBy("ACTIVE").OrderBy("ACTIVE").Select();
            // A raw condition with no value: SQLite treats a nonzero ACTIVE as true, which matches
            // IDs 1-4.
            DataTable active = select.From("users").Columns("ACTIVE").Where("ACTIVE").Select();

            Assert.Equal(new Object[] { "user7", "user4", "user3" }, new Object[] { byAge.Rows[0]["NAME"], byAge.Rows[1]["NAME"], byAge.Rows[2]["NAME"] });
            Assert.Equal(3, byAge.Rows.Count);
            // SQLite returns COUNT(*) as Int64, hence 3L. Ordered by ACTIVE, the inactive group
            // (IDs 5-7) comes first.
            Assert.Equal(3L, groups.Rows[0]["N"]);
            Assert.Equal(4L, groups.Rows[1]["N"]);
            Assert.Equal(4, active.Rows.Count);
        }

        [Fact]
        public void PagingReturnsThePageAndTheTotal()
        {
            ISelectBuilder select = new SelectBuilder(conStr);

            // ACTIVE=0 matches IDs 5, 6 and 7. Page 2 of size 2 skips two rows and leaves only ID
            // 7, while total still counts all 3.
            DataTable page = select.From("users").Columns("*").Where("ACTIVE", 0).OrderBy("ID").Paging(2, 2).Select(out Int32 total);

            Assert.Equal(3, total);
            Assert.Equal(1, page.Rows.Count);
            Assert.Equal(7L, page.Rows[0]["ID"]);

            new SqlBuilder(conStr).SqlText("CREATE TABLE roles AS SELECT 'admin' AS ROLE").Execute();
            // Two From calls join users with the one-row roles table, giving 4 + 1 columns and 7
            // rows before paging keeps 2.
            DataTable joined = select.From("users").From("roles").Columns("*").OrderBy("ID").Paging(1, 2).Select();
            Assert.Equal(5, joined.Columns.Count);
            Assert.Equal(2, joined.Rows.Count);
        }

        [Fact]
        public void ScalarExistsAndReader()
        {
            ISelectBuilder select = new SelectBuilder(conStr);

            // The single COUNT value, 7, is converted to int.
            Assert.Equal(7, select.From("users").Columns("COUNT(*)").Select<int>());
            Assert.True(select.From("users").Columns("ID").Where("ID", 3).Exists());
            Assert.False(select.From("users").Columns("ID").Where("ID", 9).Exists());
            // The reader owns its connection, so the using block must dispose it.
            using (IDataReader reader = select.From("users").Columns("NAME").Where("ID", 6).DataReader())
            {
                Assert.True(reader.Read());
                Assert.Equal("user6", reader.GetString(0));
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void FailedConversionIsLoggedAndRethrown()
        {
            ISelectBuilder select = new SelectBuilder(conStr);
            // "user1" cannot become an int. The FormatException reaches the caller unchanged, and
            // the logged line names Select<T>.
            String log = TestDatabase.CaptureLog(
                () => Assert.Throws<FormatException>(() => select.From("users").Columns("NAME").Where("ID", 1).Select<int>()));

            Assert.Contains("Select<T>", log);
        }

        [Fact]
        public void RepeatsAndFailuresAreRefused()
        {
            ISelectBuilder select = new SelectBuilder(conStr);

            Assert.Throws<DataColumnException>(() => select.Columns("ID").Columns("ID"));
            // ID is still present from the failed call above, so adding it again is refused even
            // alongside the new NAME.
            Assert.Throws<DataColumnException>(() => select.Columns("NAME", "ID"));
            Assert.Throws<DataColumnException>(() => select.OrWhere("ID=1").OrWhere("ID=1"));
            // Duplicate parameter names and groups raise ArgumentException, not
            // DataColumnException.
            Assert.Throws<ArgumentException>(() => select.Parameters("p", 1).Parameters("p", 2));
            Assert.Throws<ArgumentException>(() => select.GroupBy("AGE").GroupBy("AGE"));
            // After Dispose the builder still runs queries: the failure below comes from the
            // missing table.
            select.Dispose();

            DataAccessException bad = Assert.Throws<DataAccessException>(() => select.From("missing").Columns("*").Select());
            // The exact text shows that none of the columns, conditions or groups added above
            // leaked into this statement.
            Assert.Equal("SELECT * FROM missing", bad.SqlText);
        }
    }
}
