/*
 * Shuffles an array, or a range within it, in place with a Fisher–Yates pass. The shorter
 * overloads supply the whole array or a new Random and end in the four-argument overload, which
 * checks the range and does the swapping. A null array throws as soon as its Length is read.
 */
namespace Helpers
{
    using System;

    internal static class ArrayExtensions
    {
        public static void Shuffle<T>(this T[] array)
        {
            Shuffle<T>(array, new Random());
        }

        public static void Shuffle<T>(this T[] array, Random random)
        {
            Shuffle<T>(array, 0, array.Length, random);
        }

        public static void Shuffle<T>(this T[] array, int startIndex, int length)
        {
            Shuffle<T>(array, startIndex, length, new Random());
        }

        public static void Shuffle<T>(this T[] array, int startIndex, int length, Random random)
        {
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex", "Start index is less than 0.");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", "Length is less than 0.");
            }
            if (startIndex + length > array.Length)
            {
                throw new ArgumentOutOfRangeException("startIndex",
                                                      "Start index plus length indicates a position not within this array.");
            }
            // i walks the range up to its second-to-last slot and swaps with a slot from i to
            // last. For example, startIndex 2 and length 3 give last 4, so i = 2 swaps within 2..4
            // and i = 3 within 3..4. A length of 0 or 1 swaps nothing.
            for (int last = startIndex + length - 1, i = startIndex; i < last; i++)
            {
                int swapIndex = i + random.Next(last + 1 - i);
                T item = array[i];
                array[i] = array[swapIndex];
                array[swapIndex] = item;
            }
        }
    }
}
