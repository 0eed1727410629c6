// Stand-in for the gauge library's straight scale (DevExpress.XtraGauges.Core.Model.LinearScale): a line with
// major ticks and their labels and a level bar up to the value, upright or across.
using System;
using System.Drawing;

namespace DevExpress.XtraGauges.Core.Model
{
    public class LinearScale : ScaleBase
    {
        internal ScaleOrientation Orientation { get; set; } = ScaleOrientation.Vertical;

        public override void Render(Graphics graphics)
        {
            Rectangle bounds = Bounds();
            if (bounds.Width <= 8 || bounds.Height <= 8)
                return;
            bool vertical = Orientation == ScaleOrientation.Vertical;
            float length = (vertical ? bounds.Height : bounds.Width) - 16;
            float across = vertical ? bounds.Left + bounds.Width / 2f : bounds.Top + bounds.Height / 2f;
            float start = vertical ? bounds.Bottom - 8 : bounds.Left + 8;
            PointF At(float fraction, float offset) => vertical
                ? new PointF(across + offset, start - length * fraction)
                : new PointF(start + length * fraction, across + offset);

            using (var pen = new Pen(Color.DimGray, 2))
            using (var font = new Font(FontFamily.GenericSansSerif, 7))
            {
                graphics.DrawLine(pen, At(0, 0), At(1, 0));
                int count = Math.Max(2, MajorTickCount);
                for (int tick = 0; tick < count; tick++)
                {
                    float value = TickValue(tick);
                    float fraction = Fraction(value);
                    graphics.DrawLine(pen, At(fraction, -6), At(fraction, 6));
                    PointF label = At(fraction, vertical ? 10 : 8);
                    graphics.DrawString(MajorTickmark.Format(value), font, Brushes.Black, label.X, vertical ? label.Y - 6 : label.Y);
                }
            }
            using (var pen = new Pen(Color.SteelBlue, 6))
            {
                graphics.DrawLine(pen, At(0, -10), At(Fraction(Value), -10));
            }
        }
    }
}
