/*
 * Static conversions between the app's Vector3 and other vector types, 2D screen points and
 * invariant-culture text. The screen mapping keeps x and negated z and drops y. Text forms are
 * numbers separated by single spaces. Parsers return a default when the part count is wrong, but a
 * part that fails to parse becomes 0.
 */
using System.Drawing;
using System.Globalization;

using AldaLix;

using App.Memory;

using Engine;

namespace App.ModelHelper
{
    internal class GeometryConverter
    {
        public static Vector3 FromDxVector(DoubleVector3 source)
        {
            return new Vector3(source.bGL, source.bGl, source.bGM);
        }

        public static Vector3 FromEqVector(Location2 source)
        {
            return new Vector3(source.biE, source.bie, source.biF);
        }

        public static Location2 ToEq(Vector3 source)
        {
            return new Location2(source.x, source.y, source.z);
        }

        public static DoubleVector3 ToDx(Vector3 source)
        {
            return new DoubleVector3(source.x, source.y, source.z);
        }

        // Screen is x, z
        public static PointF ToPointF(Vector3 source)
        {
            // Height is dropped and z negated, e.g. (1, 5, 2) becomes (1, -2).
            return new PointF((float)source.x, (float)-source.z);
        }

        // Screen is x, z
        public static Vector3 FromPointF(PointF source)
        {
            // Inverse of ToPointF with y set to 0, so (1, -2) gives (1, 0, 2) and a round trip
            // loses the original height.
            return new Vector3(source.X, 0, -source.Y);
        }

        public static string FormatVector(Vector3 source)
        {
            // Invariant culture keeps '.' as the decimal mark on every locale, e.g. (1.5, 0, -2)
            // gives "1.5 0 -2", the form ParseVector reads.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", source.x, source.y, source.z);
        }

        public static Vector3 ParseVector(string source)
        {
            var dest = Vector3.ZERO;
            // Splitting on one space means a double space adds an empty part, e.g. "1  2 3" has
            // four parts and returns ZERO.
            var parts = source.Split(' ');
            if (parts.Length == 3)
            {
                // A failed TryParse writes 0 into the component, so "1 x 3" gives (1, 0, 3).
                double.TryParse(parts[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.x);
                double.TryParse(parts[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.y);
                double.TryParse(parts[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.z);
            }

            return dest;
        }

        public static string FormatPoint(PointF source)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", source.X, source.Y);
        }

        public static PointF ParsePoint(string source)
        {
            var dest = PointF.Empty;
            var parts = source.Split(' ');
            if (parts.Length == 2)
            {
                // A wrong part count yields PointF.Empty, (0, 0); a bad part becomes 0.
                float.TryParse(parts[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var tempX);
                float.TryParse(parts[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var tempY);
                dest = new PointF(tempX, tempY);
            }

            return dest;
        }

        public static string FormatQuaternion(Quaternion source)
        {
            // Written w first; ParseQuaternion reads the same order.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", source.w, source.x, source.y, source.z);
        }

        public static Quaternion ParseQuaternion(string source)
        {
            // Only a wrong part count keeps IDENTITY; with four parts each failed one becomes 0,
            // so "x 0 0 0" gives all zeros.
            var dest = Quaternion.IDENTITY;
            var parts = source.Split(' ');
            if (parts.Length == 4)
            {
                double.TryParse(parts[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.w);
                double.TryParse(parts[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.x);
                double.TryParse(parts[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.y);
                double.TryParse(parts[3], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dest.z);
            }

            return dest;
        }
    }
}
