using System;
using System.Collections;
using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Thins a path of points: marks the points to keep so the path drawn through them strays from
    /// the full path by no more than a tolerance (in the units of the two coordinates).
    /// </summary>
    internal static class PathSimplifier<T>
    {
        /// <summary>
        /// The mask of the points to keep, parallel to the list: the first and the last point, and
        /// each point that lies further than the tolerance from the segment between the kept points
        /// around it. A tolerance of 0 or less keeps every point.
        /// </summary>
        public static BitArray GetPointsToKeep(IList<T> points, double tolerance, Func<T, double> getX, Func<T, double> getY)
        {
            BitArray keep = new BitArray(points.Count, tolerance <= 0.0);
            if (points.Count == 0 || tolerance <= 0.0)
                return keep;
            keep[0] = true;
            keep[points.Count - 1] = true;
            Stack<KeyValuePair<int, int>> spans = new Stack<KeyValuePair<int, int>>();
            spans.Push(new KeyValuePair<int, int>(0, points.Count - 1));
            while (spans.Count > 0)
            {
                KeyValuePair<int, int> span = spans.Pop();
                int first = span.Key;
                int last = span.Value;
                double x1 = getX(points[first]), y1 = getY(points[first]);
                double x2 = getX(points[last]), y2 = getY(points[last]);
                int farthest = -1;
                double farthestDistance = tolerance;
                for (int i = first + 1; i < last; i++)
                {
                    double distance = DistanceToSegment(getX(points[i]), getY(points[i]), x1, y1, x2, y2);
                    if (distance > farthestDistance)
                    {
                        farthestDistance = distance;
                        farthest = i;
                    }
                }
                if (farthest < 0)
                    continue;
                keep[farthest] = true;
                spans.Push(new KeyValuePair<int, int>(first, farthest));
                spans.Push(new KeyValuePair<int, int>(farthest, last));
            }
            return keep;
        }

        private static double DistanceToSegment(double x, double y, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared > 0.0 ? Math.Max(0.0, Math.Min(1.0, ((x - x1) * dx + (y - y1) * dy) / lengthSquared)) : 0.0;
            double ex = x - (x1 + t * dx);
            double ey = y - (y1 + t * dy);
            return Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
