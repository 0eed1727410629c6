/*
 * Leaves array holding at least size default elements: a new array when it is null or too short,
 * otherwise the same array cleared and not shrunk.
 */
namespace Helpers
{
    using System;

    internal static class ArrayResizer
    {
        public static void Resize<T>(ref T[] array, int size)
        {
            if (array == null || size > array.Length)
            {
                array = new T[size];
                return;
            }
            Array.Clear(array, 0, array.Length);
        }
    }
}
