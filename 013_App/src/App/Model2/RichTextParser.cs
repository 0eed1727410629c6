/*
 * Splits marked-up text into a list of runs. These are plain text runs plus style, color and font
 * runs built from tags such as <B>, </I>, <Red> or <font name="Arial">. Text between tags is
 * gathered and flushed as one plain run before each tag run and at the end. A tag the parser does
 * not recognize stays in the output as literal text. Font tags are checked against the installed
 * font families, which are cached on first use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace App.Model2
{
    internal class RichTextParser
    {
        /// <summary>
        /// Filled on the first font check and never refreshed, so fonts installed later are not
        /// seen. Lookups are exact and case-sensitive.
        /// </summary>
        private HashSet<string> fontNames;

        private bool IsInstalledFont(string fontName)
        {
            if (fontNames == null)
            {
                fontNames = new HashSet<string>(FontFamily.Families.Select(family => family.Name));
            }
            return fontNames.Contains(fontName);
        }

        public IList<TextRun> Parse(string markup)
        {
            List<TextRun> runs = new List<TextRun>();
            // Null markup gives an empty list.
            if (markup != null)
            {
                string pending = string.Empty;
                for (int i = 0; i < markup.Length; i++)
                {
                    char current = markup[i];
                    TextRun tagRun = null;
                    int tagLength = 0;
                    if (current == '<')
                    {
                        bool closing = false;
                        // For a closing tag, the '/' is skipped by starting tagLength at 1, and
                        // the tag text then starts at i + tagLength + 1.
                        if (i + 1 < markup.Length && markup[i + 1] == '/')
                        {
                            closing = true;
                            tagLength = 1;
                        }
                        string tag = string.Empty;
                        // Collects characters up to each '>'. If the text so far is not a known
                        // tag, scanning continues past that '>' and later characters join the tag.
                        // For example, "<x>" at the end of the markup matches nothing, and all
                        // three characters become plain text.
                        for (; i + tagLength + 1 < markup.Length; tagLength++)
                        {
                            char tagChar = markup[i + tagLength + 1];
                            if (tagChar != '>')
                            {
                                tag += tagChar;
                            }
                            else
                            {
                                if (Csv.NameComparer.A(tag, "B"))
                                {
                                    tagRun = new TextRun(closing ? RunStyle.Underline : RunStyle.PlainAlt);
                                }
                                else if (Csv.NameComparer.A(tag, "I"))
                                {
                                    tagRun = new TextRun(closing ? RunStyle.UnderlineAlt : RunStyle.Bold);
                                }
                                else if (Csv.NameComparer.A(tag, "U"))
                                {
                                    tagRun = new TextRun(closing ? RunStyle.ColorRun : RunStyle.BoldAlt);
                                }
                                else if (closing && Csv.NameComparer.A(tag, "FONT"))
                                {
                                    // Only the closing </FONT> needs no name. An opening FONT
                                    // without a name falls through to the name and color checks
                                    // below.
                                    tagRun = TextRun.CreateFont(null, closing);
                                }
                                else
                                {
                                    // The pattern is case-sensitive and needs the quoted form; for
                                    // example, font name = "Arial" yields Arial. The match is
                                    // limited to five seconds.
                                    Match match = Regex.Match(tag, "font\\s+name\\s*=\\s*\"([^\"]*)\"", RegexOptions.None, TimeSpan.FromSeconds(5));
                                    if (match.Success && match.Groups.Count > 1)
                                    {
                                        string fontName = match.Groups[1].Value.Trim();
                                        if (IsInstalledFont(fontName))
                                        {
                                            tagRun = TextRun.CreateFont(fontName, closing);
                                        }
                                        else
                                        {
                                            // A font that is not installed becomes a literal text
                                            // run. For example, <font name="Nofont"> produces the
                                            // text <font name="Nofont" NOT FOUND>.
                                            tagRun = new TextRun(string.Format("<{0} NOT FOUND>", tag));
                                        }
                                    }
                                    else
                                    {
                                        // Any other tag is tried as a color name. An unknown name
                                        // gives a color whose four components are all zero, so it
                                        // is not taken as a tag.
                                        Color color = Color.FromName(tag);
                                        if (color.A != 0 || color.R != 0 || color.G != 0 || color.B != 0)
                                        {
                                            tagRun = new TextRun(color, closing);
                                        }
                                    }
                                }
                                if (tagRun != null)
                                {
                                    // Stops at the recognizing '>', which sits at i + tagLength +
                                    // 1.
                                    break;
                                }
                            }
                        }
                    }
                    if (tagRun != null)
                    {
                        if (!string.IsNullOrEmpty(pending))
                        {
                            runs.Add(new TextRun(pending));
                            pending = string.Empty;
                        }
                        runs.Add(tagRun);
                        // Moves i onto the '>' so the loop's increment continues after the tag.
                        // For example, "<B>x" at i = 0 has tagLength 1, so i becomes 2 and the
                        // next character read is x.
                        i += tagLength + 1;
                    }
                    else
                    {
                        pending += current;
                    }
                }
                // Flushes the text after the last tag.
                if (!string.IsNullOrEmpty(pending))
                {
                    runs.Add(new TextRun(pending));
                    pending = string.Empty;
                }
            }
            return runs;
        }

        /// <summary>
        /// A run is one of four kinds: text with style Plain; a style change with no text; a color
        /// change; or a font change whose text is the font name, which is null for &lt;/FONT&gt;.
        /// </summary>
        public class TextRun
        {
            private RunStyle style;
            private string text;
            private Color color;

            private TextRun()
            {
            }

            public TextRun(string text)
            {
                style = RunStyle.Plain;
                this.text = text;
            }

            public TextRun(Color color, bool closing)
            {
                // Opening color tags give Italic, and closing ones give ColorRunAlt.
                style = closing ? RunStyle.ColorRunAlt : RunStyle.Italic;
                this.color = color;
            }

            public TextRun(RunStyle style)
            {
                this.style = style;
            }

            public static TextRun CreateFont(string fontName, bool closing)
            {
                // Opening font tags give ItalicAlt, and closing ones give FontRun.
                return new TextRun { style = closing ? RunStyle.FontRun : RunStyle.ItalicAlt, text = fontName };
            }

            public RunStyle Style
            {
                get
                {
                    return style;
                }
            }

            public string Text
            {
                get
                {
                    return text;
                }
            }

            public Color Color
            {
                get
                {
                    return color;
                }
            }
        }

        public enum RunStyle
        {
            Plain = 0,
            PlainAlt = 1,
            Bold = 2,
            BoldAlt = 3,
            Italic = 4,
            ItalicAlt = 5,
            Underline = 6,
            UnderlineAlt = 7,
            ColorRun = 8,
            ColorRunAlt = 9,
            FontRun = 10,
        }
    }
}
