/*
 * Samples a cubic Hermite spline through a list of points: each span yields 11 samples at t = 0,
 * 0.1 … 0.9 and 1.0, with central-difference tangents scaled by 1 − Tension. An open curve has
 * Count − 1 spans and zero tangents at both ends; a closed one adds the span from the last point
 * back to the first.
 */
using System.Collections.Generic;
using AldaLix;

namespace App
{
	internal class CurveSmoother
	{
		private static readonly double SegmentsPerSpan = 10.0;

		private static readonly double Tension = 0.25;

		private bool closed;

		public CurveSmoother(bool closed)
		{
			this.closed = closed;
		}

		public List<Vector3> Smooth(IList<Vector3> points)
		{
			if (points == null)
			{
				return null;
			}
			List<Vector3> list = new List<Vector3>();
			for (int i = 0; i < ((!closed) ? (points.Count - 1) : points.Count); i++)
			{
				// Spans with equal ends are skipped; otherwise each span's first sample repeats
				// the previous span's last one, so 3 distinct open points give 22 samples.
				if (!(points[i] == points[(i + 1) % points.Count]))
				{
					for (int j = 0; j < SegmentsPerSpan; j++)
					{
						double t = (double)j / SegmentsPerSpan;
						list.Add(Interpolate(points, i, t));
					}
					list.Add(Interpolate(points, i, 1.0));
				}
			}
			return list;
		}

		private Vector3 Interpolate(IList<Vector3> points, int index, double t)
		{
			int next = index + 1;
			if (closed && next >= points.Count)
			{
				next = 0;
			}
			return H00(t) * points[index] + H10(t) * Tangent(index, points) + H01(t) * points[next] + H11(t) * Tangent(next, points);
		}

		private double H00(double t)
		{
			return 2.0 * t * t * t - 3.0 * t * t + 1.0;
		}

		private double H10(double t)
		{
			return t * t * t - 2.0 * t * t + t;
		}

		private double H01(double t)
		{
			return -2.0 * t * t * t + 3.0 * t * t;
		}

		private double H11(double t)
		{
			return t * t * t - t * t;
		}

		private Vector3 Tangent(int index, IList<Vector3> points)
		{
			if (!closed && (index == 0 || index == points.Count - 1))
			{
				return Vector3.ZERO;
			}
			int next = index + 1;
			int prev = index - 1;
			if (prev < 0)
			{
				prev = points.Count - 1;
			}
			if (next >= points.Count)
			{
				next = 0;
			}
			// Example: neighbours (0,0,0) and (2,0,0) give 0.75 · (1,0,0) = (0.75,0,0).
			return (1.0 - Tension) * ((points[next] - points[prev]) / 2.0);
		}
	}
}
