// Stand-in for the gauge library's round scale (DevExpress.XtraGauges.Core.Model.ArcScale): a 270-degree dial
// with major ticks and their labels and a needle at the value.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevExpress.XtraGauges.Core.Model
{
    public class ArcScale : ScaleBase
    {
        private const float StartAngle = 135;
        private const float SweepAngle = 270;

        public override void Render(Graphics graphics)
        {
            Rectangle bounds = Bounds();
            int size = Math.Min(bounds.Width, bounds.Height) - 8;
            if (size <= 0)
                return;
            var dial = new RectangleF(bounds.Left + (bounds.Width - size) / 2f, bounds.Top + (bounds.Height - size) / 2f, size, size);
            var centre = new PointF(dial.Left + size / 2f, dial.Top + size / 2f);
            float radius = size / 2f;
            using (var pen = new Pen(Color.DimGray, 2))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6, size / 16f)))
            {
                graphics.DrawArc(pen, dial, StartAngle, SweepAngle);
                int count = Math.Max(2, MajorTickCount);
                for (int tick = 0; tick < count; tick++)
                {
                    float value = TickValue(tick);
                    double angle = (StartAngle + SweepAngle * Fraction(value)) * Math.PI / 180;
                    var outer = new PointF(centre.X + radius * (float)Math.Cos(angle), centre.Y + radius * (float)Math.Sin(angle));
                    var inner = new PointF(centre.X + radius * 0.88f * (float)Math.Cos(angle), centre.Y + radius * 0.88f * (float)Math.Sin(angle));
                    graphics.DrawLine(pen, outer, inner);
                    string label = MajorTickmark.Format(value);
                    SizeF labelSize = graphics.MeasureString(label, font);
                    var labelCentre = new PointF(centre.X + radius * 0.72f * (float)Math.Cos(angle), centre.Y + radius * 0.72f * (float)Math.Sin(angle));
                    graphics.DrawString(label, font, Brushes.Black, labelCentre.X - labelSize.Width / 2, labelCentre.Y - labelSize.Height / 2);
                }
            }
            double needle = (StartAngle + SweepAngle * Fraction(Value)) * Math.PI / 180;
            using (var pen = new Pen(Color.Firebrick, 3) { EndCap = LineCap.Triangle })
            {
                graphics.DrawLine(pen, centre, new PointF(centre.X + radius * 0.8f * (float)Math.Cos(needle), centre.Y + radius * 0.8f * (float)Math.Sin(needle)));
            }
            graphics.FillEllipse(Brushes.DimGray, centre.X - 4, centre.Y - 4, 8, 8);
        }
    }
}
