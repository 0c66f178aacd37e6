namespace Torrinor.CrossCuttingUtilities.AlphanumComparator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Orders values by their text in natural order: runs of digits compare by their number, so
    /// "A2" comes before "A10"; other runs compare as text in the current culture. Null comes
    /// first. As a comparer of objects it also orders strings.
    /// </summary>
    public class AlphanumComparator : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            string first = x?.ToString();
            string second = y?.ToString();
            if (first == null || second == null)
            {
                return (first == null ? 0 : 1) - (second == null ? 0 : 1);
            }

            int i = 0;
            int j = 0;
            while (i < first.Length && j < second.Length)
            {
                string firstRun = AlphanumComparator.ReadRun(first, ref i);
                string secondRun = AlphanumComparator.ReadRun(second, ref j);
                int result = char.IsDigit(firstRun[0]) && char.IsDigit(secondRun[0])
                    ? AlphanumComparator.CompareNumbers(firstRun, secondRun)
                    : string.Compare(firstRun, secondRun, StringComparison.CurrentCulture);
                if (result != 0)
                {
                    return result;
                }
            }

            return (first.Length - i) - (second.Length - j);
        }

        /// <summary>
        /// The run of digits or of other characters that starts at the position.
        /// </summary>
        private static string ReadRun(string text, ref int position)
        {
            int start = position;
            bool digits = char.IsDigit(text[position]);
            while (position < text.Length && char.IsDigit(text[position]) == digits)
            {
                position++;
            }

            return text.Substring(start, position - start);
        }

        private static int CompareNumbers(string first, string second)
        {
            first = first.TrimStart('0');
            second = second.TrimStart('0');
            return first.Length != second.Length ? first.Length - second.Length : string.CompareOrdinal(first, second);
        }
    }
}
