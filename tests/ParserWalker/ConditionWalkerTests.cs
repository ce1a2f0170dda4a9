/*
 * Drives ConditionWalker.Where and Having with hand-built antlr CommonAST trees rather than parsed
 * SQL. N makes a node of a SqlParserTokenTypes type with text and children, and Col, Int and Str
 * make leaves whose text the walker reads. Where evaluates a condition against one row, given as
 * alternating name/value pairs. Having evaluates it over a group of rows, where aggregates range
 * over every row. The expectations pin how the walker handles nulls, integer versus real
 * arithmetic, LIKE escapes, identifier quoting and malformed trees.
 */
using System;
using System.Collections.Generic;
using antlr;
using antlr.collections;
using Parser.Walker;
using Xunit;
using T = Parser.Walker.SqlParserTokenTypes;

namespace Tests.ParserWalker
{
    public class ConditionWalkerTests
    {
        private readonly ConditionWalker walker = new ConditionWalker();

        private static AST N(int type, string text, params AST[] children) { return new CommonAST(type, text, children); }
        private static AST Col(string name) { return N(T.NON_QUOTED_IDENTIFIER, name); }
        private static AST Int(string text) { return N(T.INTEGER, text); }
        private static AST Str(string text) { return N(T.ASCII_LITERAL, text); }

        /// <summary>
        /// Even positions are column names and odd positions their values. A repeated name keeps
        /// its last value, and an odd count runs past the end and throws.
        /// </summary>
        private static Dictionary<string, object> Row(params object[] kv)
        {
            var row = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) row[(string)kv[i]] = kv[i + 1];
            return row;
        }

        /// <summary>
        /// With no pairs the row is empty, which is enough for conditions made only of constants.
        /// </summary>
        private bool Where(AST condition, params object[] row) { return walker.Where(condition, Row(row)); }

        private bool Having(AST condition, params Dictionary<string, object>[] rows)
        {
            return walker.Having(condition, new List<IDictionary<string, object>>(rows));
        }

        [Fact]
        public void W1_WhereOverOneRow()
        {
            // NOT (a + -b * 2 <> 4) AND (c >= 1.5 OR c < 0) AND name LIKE 'x%'
            AST condition = N(T.AND, "and",
                N(T.AND, "and",
                    N(T.NOT, "not", N(T.NE, "<>", N(T.PLUS, "+", Col("a"), N(T.ASTERISK, "*", N(T.UNARY_MINUS, "-", Col("b")), Int("2"))), Int("4"))),
                    N(T.OR, "or", N(T.GE, ">=", Col("c"), N(T.REAL, "1.5")), N(T.LI, "<", Col("c"), Int("0")))),
                N(T.LIKE, "like", Col("name"), Str("'x%'")));
            // a=10, b=3: -3*2 = -6, 10 + -6 = 4, so 4 <> 4 is false and NOT makes it true. c=1.5
            // meets >= 1.5, and 'xy' matches 'x%'.
            Assert.True(Where(condition, "a", 10, "b", 3, "c", 1.5, "name", "xy"));
            // c=1.4 fails both branches of the OR.
            Assert.False(Where(condition, "a", 10, "b", 3, "c", 1.4, "name", "xy"));
            // b=2 gives 10 - 4 = 6, and 6 <> 4 is true, so NOT makes the whole AND false.
            Assert.False(Where(condition, "a", 10, "b", 2, "c", 1.5, "name", "xy"));
            // String literals keep their quotes in the node text, and the walker compares the
            // values as text.
            Assert.True(Where(N(T.LE, "<=", Str("'abc'"), Str("'abd'")), "a", 1));
            // A long row value above the int range still compares against an INTEGER literal.
            Assert.True(Where(N(T.GT, ">", Col("x"), Int("0")), "x", 5000000000L));
        }

        [Fact]
        public void W2_HavingOverAGroup()
        {
            // SUM(qty) > 10 AND MIN(price) < MAX(price) AND cat = 'a'
            AST condition = N(T.AND, "and",
                N(T.AND, "and",
                    N(T.GT, ">", N(T.GROUP_FUNCTION, "f", N(T.SUM, "sum", Col("qty"))), Int("10")),
                    N(T.LI, "<", N(T.MIN, "min", Col("price")), N(T.MAX, "max", Col("price")))),
                N(T.EQ, "=", N(T.GROUP_ELEMENT, "cat"), Str("'a'")));
            // The qty sum is 6+5=11 > 10, min price 1.0 < max 2.0, and GROUP_ELEMENT reads cat
            // from the group.
            Assert.True(Having(condition, Row("cat", "a", "qty", 6, "price", 1.0), Row("cat", "a", "qty", 5, "price", 2.0)));
            // A sum of exactly 10 fails the strict > 10.
            Assert.False(Having(condition, Row("cat", "a", "qty", 6, "price", 1.0), Row("cat", "a", "qty", 4, "price", 2.0)));
            // With one row, min equals max, so < fails.
            Assert.False(Having(condition, Row("cat", "a", "qty", 20, "price", 2.0)));
        }

        [Fact]
        public void Like_WildcardsEscapeAndNotLike()
        {
            // _ needs exactly one character and % any run, so "ac" (two characters) cannot match
            // a_c%.
            AST like = N(T.LIKE, "like", Col("s"), Str("'a_c%'"));
            Assert.True(Where(like, "s", "abcdef"));
            Assert.False(Where(like, "s", "ac"));
            // After the ESCAPE node, '!' makes the next % literal, so only a fourth character of %
            // matches.
            AST escaped = N(T.LIKE, "like", Col("s"), Str("'100!%'"), N(T.ESCAPE, "escape"), Str("'!'"));
            Assert.True(Where(escaped, "s", "100%"));
            Assert.False(Where(escaped, "s", "1000"));
            // The pattern means "a_" then anything. "abc" does not start with it, so NOT LIKE
            // holds; "a_c" does, so it fails.
            AST notLike = N(T.NOT_LIKE, "not like", Col("s"), Str("'a!_%'"), N(T.ESCAPE, "escape"), Str("'!'"));
            Assert.True(Where(notLike, "s", "abc"));
            Assert.False(Where(notLike, "s", "a_c"));
        }

        [Fact]
        public void NullOperands_CompareFalse_ArithmeticGivesNull_IsNullTests()
        {
            // A null operand makes =, <>, LIKE and NOT LIKE all false, even null compared with
            // itself.
            Assert.False(Where(N(T.EQ, "=", Col("n"), Col("n")), "n", null));
            Assert.False(Where(N(T.NE, "<>", Col("n"), Int("1")), "n", null));
            Assert.False(Where(N(T.LIKE, "like", Col("n"), Str("'%'")), "n", null));
            Assert.False(Where(N(T.NOT_LIKE, "not like", Col("n"), Str("'%'")), "n", null));
            // 1 + NULL yields null, which IS NULL accepts.
            Assert.True(Where(N(T.IS_NULL, "is null", N(T.PLUS, "+", Int("1"), N(T.NULL, "null"))), "n", null));
            Assert.True(Where(N(T.IS_NOT_NULL, "is not null", Col("n")), "n", 0));
            Assert.False(Where(N(T.IS_NOT_NULL, "is not null", Col("n")), "n", null));
        }

        [Fact]
        public void Constants_IntegerRealHexAndUnicode()
        {
            Assert.True(Where(N(T.EQ, "=", N(T.HEX_LITERAL, "0x1F"), Int("31"))));
            // The all-ones 32-bit hex literal equals -1, so hex literals are read as a signed int.
            Assert.True(Where(N(T.EQ, "=", N(T.HEX_LITERAL, "0xFFFFFFFF"), N(T.UNARY_MINUS, "-", Int("1")))));
            Assert.True(Where(N(T.EQ, "=", N(T.REAL, "0.25"), N(T.DIVIDE, "/", N(T.REAL, "1.0"), Int("4")))));
            // The N prefix and the doubled quote are both handled, so this Unicode literal equals
            // the plain one.
            Assert.True(Where(N(T.EQ, "=", N(T.UNICODE_LITERAL, "N'it''s'"), Str("'it''s'"))));
            Assert.True(Where(N(T.EQ, "=", Col("s"), N(T.PLUS, "+", Str("'a'"), Str("'b'"))), "s", "ab"));
            // INTEGER literals parse as int, so a value above its range throws OverflowException
            // instead of widening.
            Assert.Throws<OverflowException>(() => Where(N(T.EQ, "=", Int("3000000000"), Int("1"))));
        }

        [Fact]
        public void Division_IntegersTruncate_ByZeroThrows()
        {
            // int / int truncates: 7/2 = 3. A real operand gives 3.5 on the next line.
            Assert.True(Where(N(T.EQ, "=", N(T.DIVIDE, "/", Int("7"), Int("2")), Int("3"))));
            Assert.True(Where(N(T.EQ, "=", N(T.DIVIDE, "/", Int("7"), N(T.REAL, "2.0")), N(T.REAL, "3.5"))));
            // Integer division by zero throws rather than yielding null.
            Assert.Throws<DivideByZeroException>(() => Where(N(T.GT, ">", N(T.DIVIDE, "/", Int("1"), Col("z")), Int("0")), "z", 0));
        }

        [Fact]
        public void Names_QuotedAndThreePart()
        {
            // "my col" and [My Col] both find the row key "MY COL", so the delimiters are stripped
            // and case does not decide the lookup.
            Assert.True(Where(N(T.EQ, "=", N(T.QUOTED_IDENTIFIER, "\"my col\""), N(T.QUOTED_IDENTIFIER, "[My Col]")), "MY COL", 1));
            AST three = N(T.DISPLAY_COLUMN, "col", Col("db"), N(T.DOT, "."), N(T.QUOTED_IDENTIFIER, "[t]"), N(T.DOT, "."), Col("c"));
            // The full name db.t.c wins when the row has that key.
            Assert.True(Where(N(T.EQ, "=", three, Int("5")), "db.t.c", 5, "c", 6));
            // Without that key, lookup falls back to the last part, c.
            Assert.True(Where(N(T.EQ, "=", three, Int("6")), "c", 6));
            // An unknown column throws KeyNotFoundException instead of reading as null.
            Assert.Throws<KeyNotFoundException>(() => Where(N(T.EQ, "=", Col("missing"), Int("6")), "c", 6));
        }

        [Fact]
        public void Aggregates_DistinctAgainstAll_CountStarCountsNullRows()
        {
            // Values 2, 2, 4 and null, so each aggregate below can be traced by hand.
            var rows = new[] { Row("v", 2), Row("v", 2), Row("v", 4), Row("v", null) };
            AST countStar = N(T.COUNT, "count", N(T.ASTERISK, "*"));
            AST countAll = N(T.COUNT, "count", N(T.ALL, "all"), Col("v"));
            AST countDistinct = N(T.COUNT, "count", N(T.DISTINCT, "distinct"), Col("v"));
            AST sumDistinct = N(T.SUM, "sum", N(T.DISTINCT, "distinct"), Col("v"));
            AST avgAll = N(T.AVG, "avg", N(T.ALL, "all"), Col("v"));
            // COUNT(*) is 4 because it counts the null row, while COUNT(ALL v) is 3. DISTINCT
            // gives count 2 and sum 2+4=6. AVG(ALL) is (2+2+4)/3 = 8/3, truncated to 2.
            Assert.True(Having(N(T.EQ, "=", countStar, Int("4")), rows));
            Assert.True(Having(N(T.EQ, "=", countAll, Int("3")), rows));
            Assert.True(Having(N(T.EQ, "=", countDistinct, Int("2")), rows));
            Assert.True(Having(N(T.EQ, "=", sumDistinct, Int("6")), rows));
            Assert.True(Having(N(T.EQ, "=", avgAll, Int("2")), rows));
            // MAX over only nulls yields null.
            Assert.True(Having(N(T.IS_NULL, "is null", N(T.MAX, "max", Col("v"))), Row("v", null)));
            // COUNT without *, ALL or DISTINCT as its first child is rejected.
            Assert.Throws<NoViableAltException>(() => Having(N(T.EQ, "=", N(T.COUNT, "count", Col("v")), Int("1")), rows));
        }

        [Fact]
        public void UnknownNodeIsNoViableAlternative()
        {
            Assert.Throws<NoViableAltException>(() => Where(N(T.SELECT, "select", Col("a")), "a", 1));
            Assert.Throws<NoViableAltException>(() => Where(N(T.EQ, "=", N(T.COMMA, ","), Int("1"))));
            // Parts of a DISPLAY_COLUMN must be separated by DOT nodes; otherwise the walker
            // throws MismatchedTokenException.
            Assert.Throws<MismatchedTokenException>(() => Where(N(T.EQ, "=", N(T.DISPLAY_COLUMN, "col", Col("a"), Col("b")), Int("1")), "a", 1));
        }
    }
}
