using System;
using System.Collections.Generic;

namespace ObriNo.Core.Comparers
{
    /// <summary>
    /// Orders competitor numbers naturally: runs of digits compare by their value and the rest as text ignoring
    /// case, so 2 comes before 10 and 7A after 7. Null comes first.
    /// </summary>
    public class NumberComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                var xRun = NextRun(x, ref i);
                var yRun = NextRun(y, ref j);
                var result = char.IsDigit(xRun[0]) && char.IsDigit(yRun[0])
                    ? CompareDigits(xRun, yRun)
                    : string.Compare(xRun, yRun, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }

            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static string NextRun(string s, ref int index)
        {
            var start = index;
            var digits = char.IsDigit(s[index]);
            while (index < s.Length && char.IsDigit(s[index]) == digits)
            {
                index++;
            }

            return s.Substring(start, index - start);
        }

        /// <summary>
        /// Compares two runs of digits by value, however long they are.
        /// </summary>
        private static int CompareDigits(string x, string y)
        {
            x = x.TrimStart('0');
            y = y.TrimStart('0');
            return x.Length != y.Length ? x.Length.CompareTo(y.Length) : string.CompareOrdinal(x, y);
        }
    }
}
