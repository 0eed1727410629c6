using System.Collections.Generic;
using Csv;

namespace Interop
{
    /// <summary>
    /// Compares file extensions and names the way the model compares names (NameComparer): case
    /// does not matter, and a missing name equals only another missing name.
    /// </summary>
    internal static class ExtensionMatcher
    {
        /// <summary>The name comparer, for dictionaries keyed by name.</summary>
        public static IEqualityComparer<string> A() => NameComparer.Get();

        /// <summary>True when the two extensions (or names) are the same, ignoring case.</summary>
        public static bool A(string first, string second) => NameComparer.AreEqual(first, second);

        /// <summary>True when the two names are the same, ignoring case.</summary>
        public static bool a(string first, string second) => NameComparer.AreEqual(first, second);

        /// <summary>True when the two names are the same, ignoring case.</summary>
        public static bool NameEquals(string first, string second) => NameComparer.AreEqual(first, second);
    }
}
