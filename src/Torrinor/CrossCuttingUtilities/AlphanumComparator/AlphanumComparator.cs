namespace Torrinor.CrossCuttingUtilities.AlphanumComparator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Orders values by their text, taking runs of digits as numbers, so that "Role 2" comes
    /// before "Role 10"; other runs compare without regard to case. Null comes first. Compares
    /// values of any type (as their text), so it serves as a comparer of strings too.
    /// </summary>
    public class AlphanumComparator : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            string first = x?.ToString();
            string second = y?.ToString();
            if (first == null || second == null)
            {
                return first == null ? (second == null ? 0 : -1) : 1;
            }

            int i = 0;
            int j = 0;
            while (i < first.Length && j < second.Length)
            {
                string firstRun = AlphanumComparator.NextRun(first, ref i);
                string secondRun = AlphanumComparator.NextRun(second, ref j);

                int result = char.IsDigit(firstRun[0]) && char.IsDigit(secondRun[0])
                    ? AlphanumComparator.CompareNumbers(firstRun.TrimStart('0'), secondRun.TrimStart('0'))
                    : string.Compare(firstRun, secondRun, StringComparison.CurrentCultureIgnoreCase);

                if (result != 0)
                {
                    return result;
                }
            }

            return (first.Length - i).CompareTo(second.Length - j);
        }

        /// <summary>
        /// Compares two runs of digits without leading zeros by their value.
        /// </summary>
        private static int CompareNumbers(string first, string second)
        {
            return first.Length != second.Length ? first.Length.CompareTo(second.Length) : string.CompareOrdinal(first, second);
        }

        /// <summary>
        /// The run of digits, or of other characters, that starts at the index; the index moves
        /// past it.
        /// </summary>
        private static string NextRun(string text, ref int index)
        {
            int start = index;
            bool digits = char.IsDigit(text[index]);
            while (index < text.Length && char.IsDigit(text[index]) == digits)
            {
                index++;
            }

            return text.Substring(start, index - start);
        }
    }
}
