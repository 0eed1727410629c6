/*
 * Matches a #package directive at the start of any line, ignoring case, and captures the following
 * non-whitespace name.
 */
namespace App.ModelHelper {
    using System.Text.RegularExpressions;

    internal static partial class PackageDirectiveRegex {
        internal static readonly Regex Instance = Create();

        private static Regex Create() => new Regex("^#package\\s+([^\\s]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
    }
}
