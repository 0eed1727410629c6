/*
 * Immutable integer 2D point with coordinate-wise equality, comma-separated text and a hash
 * combining both coordinates.
 */
namespace App.Model2
{
    internal struct Point2
    {
        private readonly int x;

        private readonly int y;

        /// <summary>
        /// Never assigned, so it holds the default value with X and Y both 0.
        /// </summary>
        public static readonly Point2 Empty;

        public Point2(int aa, int ab)
        {
            x = aa;
            y = ab;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public override string ToString()
        {
            // Prints X then Y with no space, so (3,-4) becomes "3,-4".
            return string.Format("{0},{1}", X, Y);
        }
        public static bool operator ==(Point2 aa, Point2 ab)
        {
            return ((aa.X == ab.X) && (aa.Y == ab.Y));
        }
        public static bool operator !=(Point2 aa, Point2 ab)
        {
            return !((aa == ab));
        }
        /// <summary>
        /// Null or any non-Point2 object returns false.
        /// </summary>
        public override bool Equals(object aa)
        {
            if ((aa is Point2))
            {
                if (((Point2)aa).X == X)
                {
                    return ((Point2)aa).Y == Y;
                }
                return false;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // An Int32 hash code is the value itself, so (1,2) hashes to 1|2 = 3.
            return X.GetHashCode() | Y.GetHashCode();
        }
    }
}
