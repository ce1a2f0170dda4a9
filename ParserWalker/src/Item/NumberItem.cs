/*
 * Holds the numeric and NULL values that MatheOperator works with. A NumberItem stores every
 * number as a double, plus a flag telling whether it is an integer. MatheOperator.arith calls
 * Apply only once both operands are known to be numbers and neither is NULL. NullItem answers
 * isNull, which the base class uses to make comparisons false and arithmetic NULL.
 */
using System.Globalization;

namespace Parser.Item
{
    /// <summary>
    /// An integer or real number. Integers combine to integers (division truncates and throws on
    /// zero); a real operand makes the result real.
    /// </summary>
    public class NumberItem : MatheOperator
    {
        public readonly double Value;
        /// <summary>
        /// This stays false in the double constructor, so NumberItem(3.0) counts as real even
        /// though its value is whole.
        /// </summary>
        public readonly bool IsInteger;

        public NumberItem(int value)
        {
            Value = value;
            IsInteger = true;
        }

        public NumberItem(double value)
        {
            Value = value;
        }

        internal MatheOperator Apply(char op, NumberItem other)
        {
            if (IsInteger && other.IsInteger)
            {
                // The casts are exact because integer values only ever come from an int. For
                // example, 7 / 2 gives 3, while 7 / 2.0 takes the real branch and gives 3.5.
                int a = (int)Value, b = (int)other.Value;
                switch (op)
                {
                    case '+': return new NumberItem(a + b);
                    case '-': return new NumberItem(a - b);
                    case '*': return new NumberItem(a * b);
                    // The default case handles '/', the only other operator that arith passes in.
                    default: return new NumberItem(a / b);
                }
            }
            switch (op)
            {
                case '+': return new NumberItem(Value + other.Value);
                case '-': return new NumberItem(Value - other.Value);
                case '*': return new NumberItem(Value * other.Value);
                default: return new NumberItem(Value / other.Value);
            }
        }

        public override MatheOperator negate()
        {
            // Negation keeps the kind of number: -5 stays an integer and -2.5 stays real.
            return IsInteger ? new NumberItem(-(int)Value) : new NumberItem(-Value);
        }

        public override string stringValue()
        {
            // The invariant culture prints 12.5 as "12.5" whatever the locale, which keeps text
            // comparison and concatenation stable.
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>SQL NULL.</summary>
    public class NullItem : MatheOperator
    {
        public override bool isNull() { return true; }

        /// <summary>
        /// Unlike the base class, which throws, negating NULL gives NULL.
        /// </summary>
        public override MatheOperator negate() { return this; }

        public override string stringValue() { return "NULL"; }
    }
}
