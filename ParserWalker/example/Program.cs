/*
 * Builds a WHERE tree and a HAVING tree by hand and runs both through one ConditionWalker. Each
 * row is a dictionary from column name to value. The WHERE tree is checked for each row, and the
 * HAVING tree for each group of rows.
 */
using System;
using System.Collections.Generic;
using antlr;
using antlr.collections;
using T = Parser.Walker.SqlParserTokenTypes;

namespace Parser.Walker.Example
{
    /// <summary>
    /// Evaluates one WHERE and one HAVING condition, built as trees, over a few rows.
    /// </summary>
    internal static class Program
    {
        private static AST N(int type, string text, params AST[] children)
        {
            return new CommonAST(type, text, children);
        }

        /// <summary>
        /// The price parameter is a double, so an int argument such as 3 is stored as 3.0 and read
        /// back as a real number. A null inStock stands for SQL NULL, and its key contains a space.
        /// </summary>
        private static Dictionary<string, object> Row(string category, string name, double price, int qty, object inStock)
        {
            return new Dictionary<string, object> { { "category", category }, { "name", name }, { "price", price }, { "qty", qty }, { "in stock", inStock } };
        }

        private static void Main()
        {
            var rows = new List<IDictionary<string, object>>
            {
                Row("tools", "Widget", 12.5, 10, 1),
                Row("tools", "Gadget", 3, 5, null),
                Row("toys", "Wid_x", 1, 1, 0),
            };

            // WHERE price * qty > 100 AND name LIKE 'Wid%' OR [in stock] IS NULL
            AST where = N(T.OR, "or",
                N(T.AND, "and",
                    N(T.GT, ">", N(T.ASTERISK, "*", N(T.NON_QUOTED_IDENTIFIER, "price"), N(T.NON_QUOTED_IDENTIFIER, "qty")), N(T.INTEGER, "100")),
                    N(T.LIKE, "like", N(T.NON_QUOTED_IDENTIFIER, "name"), N(T.ASCII_LITERAL, "'Wid%'"))),
                N(T.IS_NULL, "is null", N(T.QUOTED_IDENTIFIER, "[in stock]")));
            // HAVING COUNT(*) >= 2 AND AVG(price) > 5 AND category = 'tools'
            AST having = N(T.AND, "and",
                N(T.AND, "and",
                    N(T.GE, ">=", N(T.COUNT, "count", N(T.ASTERISK, "*")), N(T.INTEGER, "2")),
                    N(T.GT, ">", N(T.AVG, "avg", N(T.NON_QUOTED_IDENTIFIER, "price")), N(T.INTEGER, "5"))),
                N(T.EQ, "=", N(T.GROUP_ELEMENT, "category"), N(T.ASCII_LITERAL, "'tools'")));

            // One walker serves every call below: Where sets the current row each time, and Having
            // resets its own collection state on entry.
            ConditionWalker walker = new ConditionWalker();
            Console.WriteLine("WHERE price * qty > 100 AND name LIKE 'Wid%' OR [in stock] IS NULL");
            foreach (var row in rows)
            {
                // For Widget, price * qty gives 12.5 * 10 = 125, which is above 100. For Wid_x it
                // gives 1 * 1 = 1.
                Console.WriteLine("  " + row["name"] + ": " + walker.Where(where, row));
            }
            Console.WriteLine("HAVING COUNT(*) >= 2 AND AVG(price) > 5 AND category = 'tools'");
            // The first two rows form the tools group. COUNT is 2, AVG(price) is (12.5 + 3) / 2 =
            // 7.75, and category is read from the first row of the group.
            Console.WriteLine("  tools: " + walker.Having(having, rows.GetRange(0, 2)));
            // Alone, the toys row gives COUNT(*) = 1, so the first comparison, COUNT(*) >= 2,
            // fails.
            Console.WriteLine("  toys: " + walker.Having(having, rows.GetRange(2, 1)));
        }
    }
}
