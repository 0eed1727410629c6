using System;
using System.Drawing;
using Engine;

namespace App.Links
{
    /// <summary>
    /// A trapezoidal link cross-section, sectionWidth across at the top and sectionHeight high; the
    /// bottom is bottomRatio times the top's width. Heights are measured up from the bottom; the
    /// shape's points are centred across.
    /// </summary>
    internal class TrapezoidSection : IShapeGeometry
    {
        private readonly double sectionWidth;
        private readonly double sectionHeight;
        private readonly double bottomWidth;

        public TrapezoidSection(double sectionWidth, double sectionHeight, double bottomRatio)
        {
            this.sectionWidth = Math.Max(0.0, sectionWidth);
            this.sectionHeight = Math.Max(0.0, sectionHeight);
            this.bottomWidth = this.sectionWidth * Math.Max(0.0, bottomRatio);
        }

        /// <summary>
        /// The width across the section at the given height, changing evenly from bottom to top.
        /// </summary>
        private double WidthAt(double height)
        {
            if (this.sectionHeight <= 0.0)
                return this.sectionWidth;
            return this.bottomWidth + (this.sectionWidth - this.bottomWidth) * height / this.sectionHeight;
        }

        public double AreaForHeight(double height)
        {
            double level = Math.Min(this.sectionHeight, Math.Max(0.0, height));
            return (this.bottomWidth + this.WidthAt(level)) / 2.0 * level;
        }

        /// <summary>
        /// Solves bottomWidth * h + slope * h * h / 2 = area for h.
        /// </summary>
        public double HeightForArea(double area)
        {
            if (area <= 0.0)
                return 0.0;
            if (area >= this.AreaForHeight(this.sectionHeight))
                return this.sectionHeight;
            double slope = (this.sectionWidth - this.bottomWidth) / this.sectionHeight;
            if (slope == 0.0)
                return area / this.bottomWidth;
            return (-this.bottomWidth + Math.Sqrt(this.bottomWidth * this.bottomWidth + 2.0 * slope * area)) / slope;
        }

        public PointF[] ShapeApproximationForHeight(double height)
        {
            double level = Math.Min(this.sectionHeight, Math.Max(0.0, height));
            float bottomHalf = (float)(this.bottomWidth / 2.0);
            float topHalf = (float)(this.WidthAt(level) / 2.0);
            float top = (float)level;
            return new[] { new PointF(-bottomHalf, 0f), new PointF(bottomHalf, 0f), new PointF(topHalf, top), new PointF(-topHalf, top) };
        }
    }
}
