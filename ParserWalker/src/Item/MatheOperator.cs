using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Parser.Item
{
    /// <summary>
    /// The value every walker operator is called on: a number, a string or NULL. A comparison with
    /// a NULL operand is false, and arithmetic with one gives NULL.
    /// </summary>
    public abstract class MatheOperator
    {
        public virtual bool isNull() { return false; }

        public abstract string stringValue();

        /// <summary>
        /// Numbers compare by value, anything else by its text; null when an operand is NULL.
        /// </summary>
        private int? compare(MatheOperator other)
        {
            if (isNull() || other.isNull())
            {
                return null;
            }
            NumberItem left = this as NumberItem, right = other as NumberItem;
            if (left != null && right != null)
            {
                return left.Value.CompareTo(right.Value);
            }
            return string.CompareOrdinal(stringValue(), other.stringValue());
        }

        public bool eq(MatheOperator other) { return compare(other) == 0; }
        public bool ne(MatheOperator other) { return compare(other) != null && compare(other) != 0; }
        public bool lt(MatheOperator other) { return compare(other) < 0; }
        public bool gt(MatheOperator other) { return compare(other) > 0; }
        public bool le(MatheOperator other) { return compare(other) <= 0; }
        public bool ge(MatheOperator other) { return compare(other) >= 0; }

        public MatheOperator plus(MatheOperator other) { return arith(other, '+'); }
        public MatheOperator minus(MatheOperator other) { return arith(other, '-'); }
        public MatheOperator star(MatheOperator other) { return arith(other, '*'); }
        public MatheOperator div(MatheOperator other) { return arith(other, '/'); }

        public virtual MatheOperator negate()
        {
            throw new InvalidOperationException("cannot negate '" + stringValue() + "'");
        }

        /// <summary>
        /// Two numbers give a number; '+' joins strings; anything else with a string throws.
        /// </summary>
        private MatheOperator arith(MatheOperator other, char op)
        {
            if (isNull() || other.isNull())
            {
                return new NullItem();
            }
            NumberItem left = this as NumberItem, right = other as NumberItem;
            if (left != null && right != null)
            {
                return left.Apply(op, right);
            }
            if (op == '+')
            {
                return new StringItem(stringValue() + other.stringValue());
            }
            throw new InvalidOperationException("cannot apply " + op + " to '" + stringValue() + "' and '" + other.stringValue() + "'");
        }

        /// <summary>
        /// SQL LIKE: '%' matches any run of characters, '_' one character, and the escape
        /// character makes the next one literal. sense is true for LIKE, false for NOT LIKE; a NULL
        /// value or pattern matches neither.
        /// </summary>
        public bool like(MatheOperator pattern, MatheOperator escape, bool sense)
        {
            if (isNull() || pattern.isNull())
            {
                return false;
            }
            string text = pattern.stringValue();
            string esc = escape == null ? "" : escape.stringValue();
            StringBuilder regex = new StringBuilder("^");
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (esc.Length > 0 && c == esc[0] && i + 1 < text.Length)
                {
                    regex.Append(Regex.Escape(text[++i].ToString()));
                }
                else if (c == '%')
                {
                    regex.Append(".*");
                }
                else if (c == '_')
                {
                    regex.Append('.');
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            bool matches = Regex.IsMatch(stringValue(), regex.Append('$').ToString(), RegexOptions.Singleline);
            return matches == sense;
        }
    }
}
