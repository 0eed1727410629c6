using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Makes the lists owners keep their items in (a mesh's vertices and indices): a new, empty
    /// list of the item type.
    /// </summary>
    internal static class ListFactory
    {
        public static IList<T> Create<T>()
        {
            return new List<T>();
        }
    }
}
