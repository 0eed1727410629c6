// Stand-in for DevExpress Utils: PointFloat, a point with float coordinates.
using System.Drawing;

namespace DevExpress.Utils
{
    public struct PointFloat
    {
        public PointFloat(float x, float y)
        {
            X = x;
            Y = y;
        }

        public PointFloat(PointF point) : this(point.X, point.Y) { }

        public float X { get; set; }
        public float Y { get; set; }
        public bool IsEmpty => X == 0 && Y == 0;

        public static readonly PointFloat Empty = new PointFloat(0, 0);

        public PointF ToPoint() => new PointF(X, Y);

        public override string ToString() => "(" + X + ", " + Y + ")";
    }
}
