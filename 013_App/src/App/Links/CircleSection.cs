using System;
using System.Collections.Generic;
using System.Drawing;
using Engine;

namespace App.Links
{
    /// <summary>
    /// An elliptical link cross-section (a circle when width and height agree), sectionWidth across
    /// and sectionHeight high. Heights are measured up from the bottom; the shape's points are
    /// centred across.
    /// </summary>
    internal class CircleSection : IShapeGeometry
    {
        private const int PointsPerSide = 16;

        private readonly double sectionWidth;
        private readonly double sectionHeight;

        public CircleSection(double sectionWidth, double sectionHeight)
        {
            this.sectionWidth = Math.Max(0.0, sectionWidth);
            this.sectionHeight = Math.Max(0.0, sectionHeight);
        }

        /// <summary>
        /// The area of the ellipse's segment below the given height.
        /// </summary>
        public double AreaForHeight(double height)
        {
            if (this.sectionHeight <= 0.0)
                return 0.0;
            double semiWidth = this.sectionWidth / 2.0;
            double semiHeight = this.sectionHeight / 2.0;
            // u runs from -1 at the bottom to 1 at the top.
            double u = Math.Min(this.sectionHeight, Math.Max(0.0, height)) / semiHeight - 1.0;
            return semiWidth * semiHeight * (Math.Asin(u) + u * Math.Sqrt(1.0 - u * u) + Math.PI / 2.0);
        }

        /// <summary>
        /// The height whose segment holds the given area, found by bisection (the area rises with height).
        /// </summary>
        public double HeightForArea(double area)
        {
            if (area <= 0.0)
                return 0.0;
            if (area >= this.AreaForHeight(this.sectionHeight))
                return this.sectionHeight;
            double low = 0.0;
            double high = this.sectionHeight;
            for (int i = 0; i < 60; i++)
            {
                double middle = (low + high) / 2.0;
                if (this.AreaForHeight(middle) < area)
                    low = middle;
                else
                    high = middle;
            }
            return (low + high) / 2.0;
        }

        /// <summary>
        /// Points around the ellipse's boundary from the bottom up to the given height, closed by
        /// the level line at that height.
        /// </summary>
        public PointF[] ShapeApproximationForHeight(double height)
        {
            double semiWidth = this.sectionWidth / 2.0;
            double semiHeight = this.sectionHeight / 2.0;
            double top = Math.Min(this.sectionHeight, Math.Max(0.0, height));
            double u = semiHeight > 0.0 ? top / semiHeight - 1.0 : -1.0;
            // The angle from the bottom of the ellipse to the level line.
            double topAngle = Math.Acos(-u);
            List<PointF> points = new List<PointF>();
            for (int i = PointsPerSide; i >= 0; i--)
            {
                double angle = -topAngle * i / PointsPerSide;
                points.Add(new PointF((float)(semiWidth * Math.Sin(angle)), (float)(semiHeight * (1.0 - Math.Cos(angle)))));
            }
            for (int i = 1; i <= PointsPerSide; i++)
            {
                double angle = topAngle * i / PointsPerSide;
                points.Add(new PointF((float)(semiWidth * Math.Sin(angle)), (float)(semiHeight * (1.0 - Math.Cos(angle)))));
            }
            return points.ToArray();
        }
    }
}
