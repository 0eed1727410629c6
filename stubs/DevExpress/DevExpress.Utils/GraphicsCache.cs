// Stand-in for DevExpress Utils: GraphicsCache, the graphics of a paint pass with the drawing helpers callers use.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public class GraphicsCache : IDisposable
    {
        public GraphicsCache(Graphics graphics)
        {
            Graphics = graphics;
        }

        public GraphicsCache(System.Windows.Forms.PaintEventArgs e) : this(e.Graphics) { }

        public Graphics Graphics { get; }

        public void FillRectangle(Brush brush, Rectangle rectangle) => Graphics.FillRectangle(brush, rectangle);

        public void FillRectangle(Color color, Rectangle rectangle)
        {
            using (var brush = new SolidBrush(color))
                Graphics.FillRectangle(brush, rectangle);
        }

        public void DrawRectangle(Pen pen, Rectangle rectangle) => Graphics.DrawRectangle(pen, rectangle);

        public void DrawString(string text, Font font, Brush brush, Rectangle bounds, StringFormat format) => Graphics.DrawString(text, font, brush, bounds, format);

        public void DrawImage(Image image, Rectangle bounds) => Graphics.DrawImage(image, bounds);

        public void DrawImage(Image image, Point point) => Graphics.DrawImage(image, point);

        public Brush GetSolidBrush(Color color) => new SolidBrush(color);

        public Pen GetPen(Color color) => new Pen(color);

        public Pen GetPen(Color color, int width) => new Pen(color, width);

        public void Dispose() { }
    }
}
