// Stand-in for the chart library's colour palettes (DevExpress.XtraCharts.Palette, PaletteEntry): named colour lists
// that series and pie slices take their colours from in turn.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DevExpress.XtraCharts
{
    public class PaletteEntry
    {
        public PaletteEntry(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class Palette
    {
        private static readonly Dictionary<string, Color[]> Named = new Dictionary<string, Color[]>
        {
            ["Nature Colors"] = new[] { Color.FromArgb(192, 80, 77), Color.FromArgb(155, 187, 89), Color.FromArgb(128, 100, 162), Color.FromArgb(75, 172, 198), Color.FromArgb(247, 150, 70), Color.FromArgb(79, 129, 189) },
            ["Grayscale"] = new[] { Color.FromArgb(64, 64, 64), Color.FromArgb(128, 128, 128), Color.FromArgb(176, 176, 176), Color.FromArgb(96, 96, 96), Color.FromArgb(208, 208, 208) },
            ["Pastel Kit"] = new[] { Color.FromArgb(174, 199, 232), Color.FromArgb(255, 187, 120), Color.FromArgb(152, 223, 138), Color.FromArgb(255, 152, 150), Color.FromArgb(197, 176, 213) },
            ["Office"] = new[] { Color.FromArgb(79, 129, 189), Color.FromArgb(192, 80, 77), Color.FromArgb(155, 187, 89), Color.FromArgb(128, 100, 162), Color.FromArgb(75, 172, 198), Color.FromArgb(247, 150, 70) },
        };

        private readonly PaletteEntry[] entries;

        private Palette(string name, IEnumerable<Color> colors)
        {
            Name = name;
            entries = colors.Select(c => new PaletteEntry(c)).ToArray();
        }

        public string Name { get; }

        public int Count => entries.Length;

        public PaletteEntry this[int index] => entries[index];

        /// <summary>The palette of that name; an unknown name gives the default palette.</summary>
        internal static Palette Get(string name)
        {
            if (name != null && Named.TryGetValue(name, out Color[] colors))
                return new Palette(name, colors);
            return new Palette("Nature Colors", Named["Nature Colors"]);
        }
    }
}
