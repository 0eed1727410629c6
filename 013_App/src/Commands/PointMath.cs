using System;
using System.Drawing;
using AldaLix;

namespace Commands
{
    /// <summary>
    /// Component-wise point arithmetic.
    /// </summary>
    internal class PointMath
    {
        public static PointF Add(PointF pf1, PointF pf2) => new PointF(pf1.X + pf2.X, pf1.Y + pf2.Y);
        /// <summary>
        /// Dividing by zero gives infinity or NaN coordinates, not an exception.
        /// </summary>
        public static PointF Divide(PointF pf, float scalar) => new PointF(pf.X / scalar, pf.Y / scalar);

        /// <summary>
        /// The straight-line distance between two points; the mesh builder sums it along a profile.
        /// </summary>
        public static double Distance(PointF pf1, PointF pf2) => Math.Sqrt((pf2.X - pf1.X) * (double)(pf2.X - pf1.X) + (pf2.Y - pf1.Y) * (double)(pf2.Y - pf1.Y));
    }
}
