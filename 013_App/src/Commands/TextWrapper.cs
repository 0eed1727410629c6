using System;
using System.Text.RegularExpressions;
using App.OwnerGantt;

namespace Commands
{
    /// <summary>
    /// Makes a command's description fit a tooltip or a static caption: the formatting tags of the
    /// rich text (such as &lt;b&gt; or &lt;color=...&gt;) are dropped and the plain text is broken
    /// into lines.
    /// </summary>
    internal static class TextWrapper
    {
        /// <summary>The most characters a line takes before the text is broken.</summary>
        private const int LineLength = 80;

        /// <summary>The text without its tags, in lines of at most LineLength characters; null gives an empty text.</summary>
        public static string StripTagsAndWrap(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            string plain = Regex.Replace(text, "<[^>]*>", string.Empty, RegexOptions.None, TimeSpan.FromSeconds(5.0));
            return string.Join(Environment.NewLine, plain.WrapText(LineLength));
        }
    }
}
