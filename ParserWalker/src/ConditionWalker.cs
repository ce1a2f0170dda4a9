using System;
using System.Collections.Generic;
using System.Linq;
using Parser.Item;

namespace Parser.Walker
{
    /// <summary>
    /// Supplies SqlWalker's hooks: constants, columns of the current row (plain, quoted or
    /// three-part names, matched without regard to case; a three-part name falls back to its last
    /// part), group elements from the group's rows, and aggregates over the rows of a group.
    /// </summary>
    internal class ConditionWalker : SqlWalker
    {
        private IDictionary<string, object> row;
        private List<List<MatheOperator>> operands;
        private bool collecting;
        private int call;

        /// <summary>Evaluates a WHERE condition for one row.</summary>
        public bool Where(antlr.collections.AST condition, IDictionary<string, object> row)
        {
            this.row = row;
            return logical_expr(condition);
        }

        /// <summary>
        /// Evaluates a HAVING condition for a group. The aggregate hooks only see values, so the
        /// tree is walked once per row to collect each aggregate's operands in call order, then
        /// once more to answer with the reduced values.
        /// </summary>
        public bool Having(antlr.collections.AST condition, IList<IDictionary<string, object>> group)
        {
            operands = new List<List<MatheOperator>>();
            collecting = true;
            foreach (IDictionary<string, object> each in group)
            {
                row = each;
                call = 0;
                logical_expr(condition);
            }
            collecting = false;
            call = 0;
            row = group.Count > 0 ? group[0] : new Dictionary<string, object>();
            return logical_expr(condition);
        }

        protected override MatheOperator makeInt(int i) { return new NumberItem(i); }
        protected override MatheOperator makeFloat(float f) { return new NumberItem((double)(decimal)f); }
        protected override MatheOperator makeNull() { return new NullItem(); }
        protected override MatheOperator makeString(string text, string delim) { return new StringItem(text, delim); }

        protected override MatheOperator evaluate(string column)
        {
            string key = row.Keys.FirstOrDefault(k => string.Equals(k, column, StringComparison.OrdinalIgnoreCase));
            if (key == null && column.Contains("."))
            {
                return evaluate(column.Substring(column.LastIndexOf('.') + 1));
            }
            if (key == null)
            {
                throw new KeyNotFoundException("no column " + column);
            }
            object value = row[key];
            if (value == null || value is DBNull)
            {
                return new NullItem();
            }
            if (value is string)
            {
                return new StringItem((string)value);
            }
            if (value is int || value is long || value is short || value is byte)
            {
                long number = Convert.ToInt64(value);
                return number < int.MinValue || number > int.MaxValue ? new NumberItem((double)number) : new NumberItem((int)number);
            }
            return new NumberItem(Convert.ToDouble(value));
        }

        protected override MatheOperator groupID(string gID) { return evaluate(gID); }

        protected override MatheOperator count(bool all, MatheOperator mo)
        {
            List<MatheOperator> values = Aggregate(all, mo);
            return values == null ? new NullItem() : (MatheOperator)new NumberItem(values.Count);
        }

        protected override MatheOperator sum(bool all, MatheOperator mo)
        {
            List<MatheOperator> values = Aggregate(all, mo);
            return values == null || values.Count == 0 ? new NullItem() : values.Aggregate((a, b) => a.plus(b));
        }

        protected override MatheOperator avg(bool all, MatheOperator mo)
        {
            List<MatheOperator> values = Aggregate(all, mo);
            return values == null || values.Count == 0 ? new NullItem() : values.Aggregate((a, b) => a.plus(b)).div(new NumberItem(values.Count));
        }

        protected override MatheOperator min(bool all, MatheOperator mo)
        {
            List<MatheOperator> values = Aggregate(all, mo);
            return values == null || values.Count == 0 ? new NullItem() : values.Aggregate((a, b) => b.lt(a) ? b : a);
        }

        protected override MatheOperator max(bool all, MatheOperator mo)
        {
            List<MatheOperator> values = Aggregate(all, mo);
            return values == null || values.Count == 0 ? new NullItem() : values.Aggregate((a, b) => b.gt(a) ? b : a);
        }

        /// <summary>
        /// While collecting, records the operand (COUNT(*) passes none and counts every row) and
        /// returns null. Then gives this call's non-NULL operands, distinct ones unless all is set.
        /// </summary>
        private List<MatheOperator> Aggregate(bool all, MatheOperator mo)
        {
            if (collecting)
            {
                if (operands.Count <= call)
                {
                    operands.Add(new List<MatheOperator>());
                }
                operands[call++].Add(mo ?? new NumberItem(1));
                return null;
            }
            List<MatheOperator> values = new List<MatheOperator>();
            foreach (MatheOperator value in call < operands.Count ? operands[call] : values)
            {
                if (!value.isNull() && (all || !values.Any(v => v.eq(value))))
                {
                    values.Add(value);
                }
            }
            call++;
            return values;
        }
    }
}
