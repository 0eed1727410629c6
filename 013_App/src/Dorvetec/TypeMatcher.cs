using System;

namespace Dorvetec
{
    /// <summary>
    /// Tells whether an object is of a given type and meets a condition on it.
    /// </summary>
    internal static class TypeMatcher
    {
        /// <summary>
        /// True when <paramref name="value"/> is a <typeparamref name="T"/> for which
        /// <paramref name="predicate"/> holds; false for null or any other type.
        /// </summary>
        public static bool Matches<T>(object value, Func<T, bool> predicate)
        {
            return value is T t && predicate(t);
        }
    }
}
