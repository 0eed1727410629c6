using System;
using System.Collections.Generic;

namespace App.Resources
{
    /// <summary>
    /// Extension methods for enumerables.
    /// </summary>
    static class EnumerableExtensions
    {
        /// <summary>
        /// Yields each member of the source enumerable and disposes it once the caller moves past it.
        /// </summary>
        public static IEnumerable<T> AsLazyEnumerable<T>(this IEnumerable<T> source)
        {
            // The enumerator is disposed when enumeration ends or the caller stops; each item is disposed as well.
            using (IEnumerator<T> enumerator = source.GetEnumerator())
            while (enumerator.MoveNext())
            {
                // An item that is not IDisposable gives a null using target, which is skipped.
                // Disposal runs when the caller asks for the next item or stops enumerating.
                using (enumerator.Current as IDisposable)
                {
                    yield return enumerator.Current;
                }
            }
        }
    }
}
