using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// Keeps one shared copy of each distinct string.
    /// </summary>
    internal class ExportContext
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>
        /// Returns an existing copy of this string, or saves a copy of it and returns that.
        /// </summary>
        public string Intern(string str)
        {
            // Null is passed through and not stored, since a dictionary key cannot be null.
            if (str == null)
                return null;
            // The first instance seen is kept, so equal strings from different sources share one
            // reference.
            if (!this.strings.TryGetValue(str, out var existing))
            {
                this.strings.Add(str, str);
                existing = str;
            }

            return existing;
        }

        /// <summary>Takes a state name into the shared copies (as Intern).</summary>
        public void AddState(string name) => Intern(name);

        /// <summary>
        /// Gets the count of deduplicated strings.
        /// </summary>
        public int Count
        {
            get { return this.strings.Count; }
        }
    }
}
