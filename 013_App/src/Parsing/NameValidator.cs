/*
 * Checks names for emptiness, form and uniqueness, and builds numbered names from a base. Form is
 * tested with regular expressions limited to five seconds each; failures are reported through the
 * ref errorMessage, which success leaves untouched.
 */
using System;
using System.Text.RegularExpressions;

using AddInContexts;

using PropertyGrid;

namespace Parsing
{
    internal class NameValidator
    {
        /// <summary>
        /// The lookahead rejects digits only and a single digit, e, digits, so "123" and "1e5" fail
        /// while "x1" passes; after that only word characters are allowed.
        /// </summary>
        private const string IdentifierPattern = "(?!^[0-9]*$|^[0-9]e[0-9]+$)^\\w+$";
        /// <summary>
        /// Also allows @ between two word characters, unless the character before the @ itself
        /// follows another @: "a@b" passes, "a@b@c" fails at its second @.
        /// </summary>
        private const string QualifiedIdentifierPattern = "(?!^[0-9]*$|^[0-9]e[0-9]+$)^(?:\\w|(?<=\\w)(?<!@\\w)@(?=\\w))*$";
        public const string QualifiedNamePattern = "\\w[\\w\\.@]*";

        public static readonly string EmptyNameMessage = ResourceStrings.NT();
        public static readonly string InvalidNameMessage = ResourceStrings.nA();
        public static readonly string DuplicateNameMessage = ResourceStrings.Ns();
        public static readonly string ReservedNameMessage = ResourceStrings.nX();

        public NameValidator()
        {
        }

        public static bool TryValidateName(string name, ref string errorMessage)
        {
            return TryValidateIdentifier(name, false, ref errorMessage, false);
        }

        public static bool TryValidateIdentifier(string name, bool skipPatternCheck, ref string errorMessage, bool allowQualified = false)
        {
            if (string.IsNullOrEmpty(name) || name.Trim() == string.Empty)
            {
                errorMessage = EmptyNameMessage;
                return false;
            }
            // With skipPatternCheck only the emptiness test applies, so null, empty and
            // whitespace-only names are still refused.
            if (!skipPatternCheck)
            {
                if (allowQualified)
                {
                    if (!Regex.IsMatch(name, QualifiedIdentifierPattern, RegexOptions.None, TimeSpan.FromSeconds(5L)))
                    {
                        errorMessage = InvalidNameMessage;
                        return false;
                    }
                    return true;
                }
                if (!Regex.IsMatch(name, IdentifierPattern, RegexOptions.None, TimeSpan.FromSeconds(5L)))
                {
                    errorMessage = InvalidNameMessage;
                    return false;
                }
            }
            return true;
        }

        public static bool TryValidateUniqueName(string name, ref string errorMessage, Func<string, IGridObject> findFunc)
        {
            // findFunc gives the object already holding the name, or null when it is free; the
            // message is formatted with the name and that object's class name.
            IGridObject existing = findFunc.Invoke(name);
            if (existing != null)
            {
                errorMessage = string.Format(DuplicateNameMessage, name, existing.GetGridObjectClassName());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Never returns baseName itself, as counting starts at 1; a base ending in a digit gets an
        /// underscore so the numbers stay apart, e.g. "Tank" gives "Tank1" but "Tank2" gives
        /// "Tank2_1". baseName must be non-empty, because its last character is read.
        /// </summary>
        public static string MakeUniqueName(string baseName, Predicate<string> isTaken)
        {
            bool endsWithDigit = char.IsDigit(baseName, baseName.Length - 1);
            string candidate;
            int counter = 1;
            do
            {
                if (endsWithDigit)
                {
                    candidate = baseName + "_" + (counter++).ToString();
                }
                else
                {
                    candidate = baseName + (counter++).ToString();
                }
            } while (isTaken.Invoke(candidate));
            return candidate;
        }

        /// <summary>
        /// True when candidate is baseName followed by at least one character, all digits or
        /// underscores: for "Tank", "Tank2_1" matches but "Tank" and "TankA" do not; the prefix
        /// match is case-sensitive.
        /// </summary>
        public static bool IsNumberedVariant(string baseName, string candidate)
        {
            if (!string.IsNullOrWhiteSpace(baseName) && !string.IsNullOrWhiteSpace(candidate) && candidate.Length > baseName.Length && candidate.Substring(0, baseName.Length) == baseName)
            {
                for (int i = baseName.Length; i < candidate.Length; i++)
                {
                    if (!char.IsDigit(candidate[i]) && candidate[i] != '_')
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
