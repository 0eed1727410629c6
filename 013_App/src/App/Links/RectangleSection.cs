using System;
using System.Drawing;
using Engine;

namespace App.Links
{
    /// <summary>
    /// A rectangular link cross-section, sectionWidth across and sectionHeight high. Heights are
    /// measured up from the bottom; the shape's points are centred across.
    /// </summary>
    internal class RectangleSection : IShapeGeometry
    {
        private readonly double sectionWidth;
        private readonly double sectionHeight;

        public RectangleSection(double sectionWidth, double sectionHeight)
        {
            this.sectionWidth = Math.Max(0.0, sectionWidth);
            this.sectionHeight = Math.Max(0.0, sectionHeight);
        }

        public double AreaForHeight(double height)
        {
            return this.sectionWidth * Math.Min(this.sectionHeight, Math.Max(0.0, height));
        }

        public double HeightForArea(double area)
        {
            if (this.sectionWidth <= 0.0 || area <= 0.0)
                return 0.0;
            return Math.Min(this.sectionHeight, area / this.sectionWidth);
        }

        public PointF[] ShapeApproximationForHeight(double height)
        {
            float half = (float)(this.sectionWidth / 2.0);
            float top = (float)Math.Min(this.sectionHeight, Math.Max(0.0, height));
            return new[] { new PointF(-half, 0f), new PointF(half, 0f), new PointF(half, top), new PointF(-half, top) };
        }
    }
}
