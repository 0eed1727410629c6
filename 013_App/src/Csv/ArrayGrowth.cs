namespace Csv
{
    using System;

    /// <summary>
    /// Grows reused work arrays (the path search's node marks, the stock selector's rank values).
    /// </summary>
    internal static class ArrayGrowth
    {
        /// <summary>
        /// Makes the array hold at least size items, its first size items cleared, so a reused work
        /// array starts empty (NodeSearchState.Resize relies on it for a new path search): a null or
        /// shorter array is replaced by a new one of that length.
        /// </summary>
        public static void ResizeAndClear<T>(ref T[] array, int size)
        {
            if (array == null || array.Length < size)
            {
                array = new T[size];
            }
            else
            {
                Array.Clear(array, 0, size);
            }
        }
    }
}
