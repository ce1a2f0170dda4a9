/*
 * Helpers for comparing strings and for turning return-code lists such as "0,3010,-1" into
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Tvsu.Util
{
    public static class StringUtilities
    {
        public static bool Compare(string a, string b, bool ignoreCase)
        {
            return string.Compare(a, b, ignoreCase) == 0;
        }

        /// <summary>A return-code list is integers separated by commas, e.g. "0,3010,-1".</summary>
        public static bool ValidateReturnCode(string rc)
        {
            // Spaces may surround each code, but an empty item, a trailing comma or a '+' sign
            // fails the match.
            return rc != null && Regex.IsMatch(rc, @"^\s*-?\d+\s*(,\s*-?\d+\s*)*$");
        }

        public static List<long> ExtractDataFromRCString(string rc)
        {
            List<long> codes = new List<long>();
            foreach (string code in rc.Split(','))
            {
                // Expects text that ValidateReturnCode accepted. Even then, a code beyond the
                // range of long throws OverflowException.
                codes.Add(long.Parse(code.Trim()));
            }
            return codes;
        }
    }
}
