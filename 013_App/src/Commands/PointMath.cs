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
    }
}
