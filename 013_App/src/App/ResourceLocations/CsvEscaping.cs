namespace App.ResourceLocations
{
    using System.Collections.Generic;
    using App.OwnerGantt;
    using Csv;

    /// <summary>
    /// The text helpers that records and table writers call: record texts pass through the
    /// load's conversion context, and values written to a CSV file are escaped for it.
    /// </summary>
    internal static class CsvEscaping
    {
        /// <summary>Returns the context's kept instance of the text; without a context, the text itself.</summary>
        public static string A(string text, ConversionContext context)
        {
            if (context != null)
                return context.A(text);
            return text;
        }

        public static string Intern(string text, ConversionContext context) => A(text, context);

        public static string Normalize(string text, ConversionContext context) => A(text, context);

        public static string ReplaceObjectNames(string text, ConversionContext context) => A(text, context);

        public static string Escape(string text, ConversionContext context) => A(text, context);

        /// <summary>The value as one CSV field for the given separator.</summary>
        public static string Escape(string value, char separator) => value.EscapeCsvField(separator);

        public static string A(string value, char separator) => Escape(value, separator);

        public static string RemoveSuffix(string value, string suffix) => value.RemoveSuffix(suffix);

        public static string SplitCamelCaseString(string value) => value.SplitCamelCase();

        /// <summary>The name as words for display ("StartValue" gives "Start Value").</summary>
        public static string A(string value) => SplitCamelCaseString(value);

        public static List<string> Wrap(string value, int maxLength) => value.WrapText(maxLength);

        /// <summary>The text without its whitespace; a name that this changes is one that has whitespace.</summary>
        public static string a(string value) => value.RemoveWhitespace();

        public static bool b(string value) => value.HasWhitespace();

        /// <summary>The part of the text between the first start marker and the end marker after it.</summary>
        public static string a(string value, string start, string end) => value.Between(start, end);

        /// <summary>The text with each bold dark-red highlight replaced.</summary>
        public static string b(string value, string replacement) => StringExtensions.ReplaceHighlight(value, replacement);

        /// <summary>The name quoted as an identifier of the expression text, so a name that is not a valid identifier parses back.</summary>
        public static string Quote(string name) => name.QuoteIdentifier();

        public static string D(string name) => Quote(name);

        /// <summary>The text in the bold dark-red markup that highlights a part of an expression.</summary>
        public static string Emphasize(string text) => StringExtensions.WrapInRedBold(text);
    }
}
