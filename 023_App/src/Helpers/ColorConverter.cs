/*
 * Converts colours between text and System.Drawing values, using a table of known colours built
 * from the names of DorvetecKnownColor. The static constructor fills a case-insensitive name set
 * and a map from ARGB value to named colour. Parse, FromRGB and ToDisplayString look up that map,
 * so an RGB value equal to a known colour comes back as the named colour. ContrastingTextColor and
 * Interpolate do plain arithmetic on the red, green and blue channels.
 */
using Dorvetec.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Csv
{
    /// <summary>
    /// Helpers for converting colors to and from their textual form.
    /// </summary>
    internal static class ColorConverter
    {
        private static readonly Dictionary<int, Color> knownColors = new Dictionary<int, Color>();
        private static readonly HashSet<string> knownNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// When two names share an ARGB value, the later name in enum order replaces the earlier
        /// one in the map, so lookups by value return that later name.
        /// </summary>
        static ColorConverter()
        {
            var names = Enum.GetNames(typeof(DorvetecKnownColor));
            foreach (var n in names)
            {
                ColorConverter.knownNames.Add(n);
                var c = Color.FromName(n);
                ColorConverter.knownColors[c.ToArgb()] = c;
            }
        }

        public static Color A(string str) => Parse(str);

        /// <summary>The named color; Color.Empty for a name that is not a known color.</summary>
        public static Color FromName(string name) => name != null && ColorConverter.knownNames.Contains(name) ? Color.FromName(name) : Color.Empty;

        public static bool A(Color c, out Color knownMatch) => TryGetNamedColor(c, out knownMatch);

        public static bool A(Color c) => IsNamedColor(c);

        public static Color ContrastingColorToUse(Color background) => ContrastingTextColor(background);

        public static Color Parse(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return Color.Empty;
            // Name lookup ignores case, so "red" and "Red" both match.
            if (ColorConverter.knownNames.Contains(str))
                return Color.FromName(str);

            // Otherwise the text must be three comma-separated integers in 0..255, such as
            // "255,0,0". NumberStyles.Integer accepts surrounding spaces, so "255, 0, 0" also
            // parses, while "256,0,0" or "1,2" yields Color.Empty.
            var split = str.Split(',');
            if (split.Length == 3 &&
                byte.TryParse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) &&
                byte.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var g) &&
                byte.TryParse(split[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var b)
            )
            {
                var test = Color.FromArgb(r, g, b);
                // An RGB triple equal to a known colour is returned as that named colour rather
                // than as an unnamed value.
                if (ColorConverter.TryGetNamedColor(test, out var known))
                    return known;
                return test;
            }
            return Color.Empty;
        }

        public static bool TryGetNamedColor(Color c, out Color knownMatch)
        {
            knownMatch = Color.Empty;
            // The key is the full ARGB value, so a colour with partial alpha never matches a named
            // colour. On a miss, TryGetValue leaves knownMatch as the default, which is
            // Color.Empty.
            if (ColorConverter.knownColors.TryGetValue(c.ToArgb(), out knownMatch))
            {
                return true;
            }
            return false;
        }

        public static bool IsNamedColor(Color c)
        {
            return ColorConverter.knownColors.ContainsKey(c.ToArgb());
        }

        public static string ToDisplayString(Color c)
        {
            if (c.IsEmpty)
                return string.Empty;
            if (ColorConverter.TryGetNamedColor(c, out var known))
                return known.Name;
            // Unnamed colours are shown as, for example, "RGB(18,52,86)", with alpha left out.
            return $"RGB({c.R},{c.G},{c.B})";
        }



        /// <summary>
        /// The colour's own red, green and blue, fully opaque (the named colour when one has them);
        /// false for an empty colour.
        /// </summary>
        public static bool FromRGB(Color c, out Color rgb)
        {
            rgb = Color.Empty;
            if (c.IsEmpty)
                return false;
            // Alpha is dropped here: an ARGB of (128, 255, 0, 0) becomes opaque (255, 0, 0) before
            // the named-colour lookup.
            rgb = Color.FromArgb(c.R, c.G, c.B);
            if (ColorConverter.TryGetNamedColor(rgb, out var known))
                rgb = known;
            return true;
        }

        /// <summary>The short text for a colour beside its swatch: its name, or its RGB values.</summary>
        public static string ToNamedColorAbbreviation(Color c) => ToDisplayString(c);

        public static Color ContrastingTextColor(Color c)
        {
            // Weighted luma scaled to 0..1 picks the text colour. Mid grey (128,128,128) gives
            // 128/255 ≈ 0.502 and so black, while pure blue gives 0.114 and so white. Alpha is
            // ignored.
            var luma = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255;
            if (luma < 0.5)
            {
                return Color.White;
            }
            else
            {
                return Color.Black;
            }
        }

        public static Color Interpolate(Color from, Color to, float amt)
        {
            var diffr = to.R - from.R;
            var diffg = to.G - from.G;
            var diffb = to.B - from.B;
            // Each channel moves by amt times its difference, truncated toward zero, so from
            // (0,0,0) to (255,100,0) at 0.5 gives (127,50,0). The result is opaque. An amt outside
            // 0..1 can push a channel past 0..255, which makes Color.FromArgb throw
            // ArgumentException.
            return Color.FromArgb(from.R + (int)(amt * diffr), from.G + (int)(amt * diffg), from.B + (int)(amt * diffb));
        }
    }
}
