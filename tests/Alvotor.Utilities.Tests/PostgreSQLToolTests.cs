/*
 * Checks that PostgreSQLTool writes strings, numbers, dates and booleans as SQL literal text that
 * does not change with the thread's culture. It also checks which e-mail addresses it accepts, and
 * how the where and order-by builders join their parts into clause text. The culture test swaps
 * the current culture and restores it in a finally block.
 */
using System;
using System.Globalization;
using System.Threading;
using Alvotor.Utilities.Database.SQL;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class PostgreSQLToolTests
    {
        [Theory]
        [InlineData("fi-FI")] // a decimal comma, and dots between hours, minutes and seconds
        [InlineData("th-TH")] // years of the Buddhist calendar
        public void FormatsValuesAsSqlText(string culture)
        {
            // Keep the culture so the finally block can restore it; otherwise later tests on this
            // thread would run under fi-FI or th-TH.
            var before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                // Under th-TH a culture-bound format would give the Buddhist year 2554 (2011 +
                // 543), so the expected 2011 proves the formatting ignores the current culture.
                var when = new DateTime(2011, 2, 3, 16, 5, 6);
                Assert.Equal("$str$O'Hara$str$", PostgreSQLTool.FormatString("O'Hara"));
                // The second argument cuts the text to its first 3 characters before quoting, so
                // "O'Hara" becomes "O'H".
                Assert.Equal("$str$O'H$str$", PostgreSQLTool.FormatString("O'Hara", 3));
                // The text holds "$str$", so the expected output switches to the tag "$str0$";
                // otherwise that part of the content would close the literal early.
                Assert.Equal("$str0$a$str$b$str0$", PostgreSQLTool.FormatString("a$str$b"));
                // Cut to 5 characters, "a$str" plus a closing "$str$" would read "a$str$str$" and
                // close early, so the other tag is expected here too.
                Assert.Equal("$str0$a$str$str0$", PostgreSQLTool.FormatString("a$str", 5));
                Assert.Equal("-7", PostgreSQLTool.FormatInt(-7));
                Assert.Equal("9000000000", PostgreSQLTool.FormatLong(9000000000));
                // fi-FI writes a decimal comma, so the expected dot shows the format does not
                // depend on culture.
                Assert.Equal("1.5", PostgreSQLTool.FormatFloat(1.5f));
                Assert.Equal("2.25", PostgreSQLTool.FormatDouble(2.25));
                Assert.Equal("$df$2011-02-03$df$", PostgreSQLTool.FormatDate(when));
                // fi-FI separates time parts with dots, but the expected text uses colons.
                Assert.Equal("$tf$16:05:06$tf$", PostgreSQLTool.FormatTime(when));
                Assert.Equal("$dtf$2011-02-03 16:05:06$dtf$", PostgreSQLTool.FormatDateTime(when));
                Assert.Equal("true", PostgreSQLTool.FormatBoolean(true));
                Assert.Equal("false", PostgreSQLTool.FormatBoolean(false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        /// <summary>
        /// Empty and null input must give false rather than throw.
        /// </summary>
        [Theory]
        [InlineData("john.doe@example.com", true)]
        [InlineData("a_b-c@mail.example.org", true)]
        [InlineData("john.doe@", false)]
        [InlineData("no at sign.com", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void ChecksEMailAddresses(string address, bool valid)
        {
            Assert.Equal(valid, PostgreSQLTool.IsEMailValid(address));
        }

        [Fact]
        public void WhereBuilderJoinsClausesWithTheirOperators()
        {
            var where = new QueryTool_WhereClauseBuilder();
            // A builder with no clauses gives an empty string, not empty parentheses.
            Assert.Equal("", where.ToString());

            where.Add("a = 1", QueryTool_WhereClauseBuilder.Operator.NONE);
            where.Add("b = 2", QueryTool_WhereClauseBuilder.Operator.AND);
            where.Add("", QueryTool_WhereClauseBuilder.Operator.AND);
            where.Add("c = 3", QueryTool_WhereClauseBuilder.Operator.OR);
            // The NONE operator adds no word, and the empty clause added with AND leaves no trace.
            // Each clause is wrapped in spaced parentheses, and the whole is wrapped again.
            Assert.Equal(" ( (a = 1) AND  (b = 2) OR  (c = 3) ) ", where.ToString());
        }

        [Fact]
        public void OrderByBuilderGivesAValidClause()
        {
            var orderBy = new QueryTool_OrderByClauseBuilder();
            orderBy.Add("name", QueryTool_OrderByClauseBuilder.Operator.ASC);
            orderBy.Add("id", QueryTool_OrderByClauseBuilder.Operator.DESC);

            // Entries are joined by ", " and padded with one space at each end.
            Assert.Equal(" name ASC, id DESC ", orderBy.ToString());
        }
    }
}
