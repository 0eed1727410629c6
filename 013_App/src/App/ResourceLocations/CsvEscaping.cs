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

        public static string RemoveSuffix(string value, string suffix) => value.RemoveSuffix(suffix);

        public static string SplitCamelCaseString(string value) => value.SplitCamelCase();

        public static List<string> Wrap(string value, int maxLength) => value.WrapText(maxLength);

        /// <summary>The text in the bold dark-red markup that highlights a part of an expression.</summary>
        public static string Emphasize(string text) => StringExtensions.WrapInRedBold(text);
    }
}
