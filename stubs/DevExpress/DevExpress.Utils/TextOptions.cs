// Stand-in for DevExpress Utils: the text layout enums and TextOptions of an appearance.
using System.Drawing;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }

    public enum VertAlignment { Default, Top, Center, Bottom }

    public enum WordWrap { Default, Wrap, NoWrap }

    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }

    public enum HKeyPrefix { Default, None, Show, Hide }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
        public Trimming Trimming { get; set; }
        public HKeyPrefix HotkeyPrefix { get; set; }

        public StringFormat GetStringFormat()
        {
            var format = new StringFormat();
            format.Alignment = ToStringAlignment(HAlignment);
            format.LineAlignment = VAlignment == VertAlignment.Top ? StringAlignment.Near : VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
            if (WordWrap == WordWrap.NoWrap)
                format.FormatFlags |= StringFormatFlags.NoWrap;
            format.HotkeyPrefix = HotkeyPrefix == HKeyPrefix.Show ? System.Drawing.Text.HotkeyPrefix.Show : HotkeyPrefix == HKeyPrefix.Hide ? System.Drawing.Text.HotkeyPrefix.Hide : System.Drawing.Text.HotkeyPrefix.None;
            format.Trimming = Trimming == Trimming.None ? StringTrimming.None : Trimming == Trimming.Word ? StringTrimming.Word : Trimming == Trimming.EllipsisWord ? StringTrimming.EllipsisWord : Trimming == Trimming.Character ? StringTrimming.Character : StringTrimming.EllipsisCharacter;
            return format;
        }

        internal static StringAlignment ToStringAlignment(HorzAlignment alignment)
        {
            return alignment == HorzAlignment.Center ? StringAlignment.Center : alignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
        }

        public void Assign(TextOptions source)
        {
            HAlignment = source.HAlignment;
            VAlignment = source.VAlignment;
            WordWrap = source.WordWrap;
            Trimming = source.Trimming;
            HotkeyPrefix = source.HotkeyPrefix;
        }
    }
}
