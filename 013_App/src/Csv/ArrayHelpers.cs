using System;

namespace Csv
{
    /// <summary>
    /// Array helpers.
    /// </summary>
    internal static class ArrayHelpers
    {
        /// <summary>
        /// Shuffles the array in place (Fisher-Yates), drawing from the given generator, so the
        /// same seed gives the same order.
        /// </summary>
        internal static void Shuffle<T>(T[] array, Random random)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
        }
    }
}
