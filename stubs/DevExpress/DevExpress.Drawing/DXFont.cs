// Stand-in for DevExpress Drawing: the suite's own font, string alignment and image types, each a thin wrapper
// over the System.Drawing one.
using System.Drawing;

namespace DevExpress.Drawing
{
    public enum DXStringAlignment { Near, Center, Far }

    public enum DXFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    public class DXFont
    {
        public DXFont(string name, float size) : this(name, size, DXFontStyle.Regular) { }

        public DXFont(string name, float size, DXFontStyle style)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; }
        public float Size { get; }
        public DXFontStyle Style { get; }
        public bool Bold => (Style & DXFontStyle.Bold) != 0;
        public bool Italic => (Style & DXFontStyle.Italic) != 0;

        public Font ToFont() => new Font(Name, Size, (FontStyle)Style);

        public static DXFont FromFont(Font font) => new DXFont(font.Name, font.Size, (DXFontStyle)font.Style);
    }

    public class DXImage
    {
        protected DXImage(Image image)
        {
            Image = image;
        }

        public Image Image { get; }
        public int Width => Image.Width;
        public int Height => Image.Height;

        public static DXImage FromImage(Image image) => new DXImage(image);

        public static DXImage FromFile(string path) => new DXImage(System.Drawing.Image.FromFile(path));
    }

    public class DXBitmap : DXImage
    {
        public DXBitmap(int width, int height) : base(new Bitmap(width, height)) { }

        public DXBitmap(Image image) : base(new Bitmap(image)) { }

        public DXBitmap(string path) : base(new Bitmap(path)) { }
    }
}
