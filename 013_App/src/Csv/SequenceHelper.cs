namespace Csv
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Searches over sequences.
    /// </summary>
    internal static class SequenceHelper
    {
        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int A<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (match(item))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int FindIndex<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            return A(items, match);
        }

        /// <summary>
        /// Returns the items from the given position on; a position past the end gives none.
        /// </summary>
        public static IEnumerable<T> FromIndex<T>(IEnumerable<T> items, int start)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (index >= start)
                    yield return item;
                index++;
            }
        }
    }
}
