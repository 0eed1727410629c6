namespace Csv
{
    using System;

    /// <summary>
    /// Grows reused work arrays (the path search's node marks, the stock selector's rank values).
    /// </summary>
    internal static class ArrayGrowth
    {
        /// <summary>
        /// Makes the array hold at least size items: a null or shorter array is replaced by one of
        /// that length that keeps the items it had; a long enough array is left as it is.
        /// </summary>
        public static void A<T>(ref T[] array, int size)
        {
            if (array == null || array.Length < size)
            {
                Array.Resize(ref array, size);
            }
        }
    }
}
