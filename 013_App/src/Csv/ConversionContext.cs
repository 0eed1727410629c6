namespace Csv
{
    using System.Collections.Generic;

    /// <summary>
    /// Shared while a log or a batch of records is loaded: equal texts (object names, types,
    /// categories) come back as one string instance, so thousands of records hold each name once.
    /// </summary>
    internal sealed class ConversionContext
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>Returns the instance kept for this text (the first one seen); null stays null.</summary>
        public string A(string text)
        {
            if (text == null)
                return null;
            if (strings.TryGetValue(text, out string kept))
                return kept;
            strings.Add(text, text);
            return text;
        }

        public string Intern(string text) => A(text);

        /// <summary>How many distinct texts are kept.</summary>
        public int Count => strings.Count;
    }
}
