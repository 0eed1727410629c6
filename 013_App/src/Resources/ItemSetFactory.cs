using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Makes the read-only views that owners hand out over the lists they keep.
    /// </summary>
    internal static class ItemSetFactory
    {
        public static ReadOnlyList<T> Create<T>(IList<T> items)
        {
            return new ReadOnlyList<T>(items);
        }

        public static ReadOnlyList<T> A<T>(IList<T> items)
        {
            return Create(items);
        }

        public static ReadOnlyList<T> CreateReadOnly<T>(IList<T> items)
        {
            return Create(items);
        }
    }
}
