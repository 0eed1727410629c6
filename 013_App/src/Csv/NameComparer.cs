namespace Csv
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// How the model compares names (objects, properties, states, tables, XML element and attribute
    /// names, keywords): case does not matter, and a missing name equals only another missing name.
    /// </summary>
    internal sealed class NameComparer : IEqualityComparer<string>, IComparer<string>
    {
        private static readonly NameComparer instance = new NameComparer();

        private NameComparer()
        {
        }

        /// <summary>The comparer for dictionaries and sorted lists keyed by name.</summary>
        public static NameComparer Get() => instance;

        public static NameComparer A() => Get();

        /// <summary>Orders names alphabetically, ignoring case.</summary>
        public static int CompareNames(string first, string second) => string.Compare(first, second, StringComparison.OrdinalIgnoreCase);

        /// <summary>True when the two names are the same, ignoring case.</summary>
        public static bool AreEqual(string first, string second) => string.Equals(first, second, StringComparison.OrdinalIgnoreCase);

        public static bool A(string first, string second) => AreEqual(first, second);

        public static bool AreSame(string first, string second) => AreEqual(first, second);

        public static bool AreSameName(string first, string second) => AreEqual(first, second);

        public static bool EqualsIgnoreCase(string first, string second) => AreEqual(first, second);

        public static bool IsMatch(string first, string second) => AreEqual(first, second);

        public static bool IsNameMatch(string first, string second) => AreEqual(first, second);

        public static bool IsSameName(string first, string second) => AreEqual(first, second);

        public static bool KeywordEquals(string first, string second) => AreEqual(first, second);

        public static bool MatchEqual(string first, string second) => AreEqual(first, second);

        public static bool Matches(string first, string second) => AreEqual(first, second);

        public static bool NamesAreEqual(string first, string second) => AreEqual(first, second);

        public static bool NamesEqual(string first, string second) => AreEqual(first, second);

        public static bool Satisfies(string first, string second) => AreEqual(first, second);

        public static bool a(string first, string second) => AreEqual(first, second);

        public static bool isEqual(string first, string second) => AreEqual(first, second);

        bool IEqualityComparer<string>.Equals(string first, string second) => AreEqual(first, second);

        int IEqualityComparer<string>.GetHashCode(string name) => name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(name);

        int IComparer<string>.Compare(string first, string second) => CompareNames(first, second);
    }
}
