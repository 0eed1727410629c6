using System.Collections.Generic;
using AldaLix;

namespace App
{
	/// <summary>
	/// Splits a simple polygon lying in the ground (x, z) plane into triangles by ear clipping.
	/// The points keep their given order; triangles index into them and face up (+y).
	/// </summary>
	internal class Triangulator
	{
		/// <summary>
		/// One edge of a triangle, from its first to its second point.
		/// </summary>
		internal class TriangleEdge
		{
			private readonly Vector3 start;
			private readonly Vector3 end;

			public TriangleEdge(Vector3 start, Vector3 end)
			{
				this.start = start;
				this.end = end;
			}

			public Vector3 GetStart()
			{
				return start;
			}

			public Vector3 GetEnd()
			{
				return end;
			}
		}

		private readonly IList<Vector3> points;
		private readonly List<ushort> triangles = new List<ushort>();

		public Triangulator(IList<Vector3> points)
		{
			this.points = points;
			Triangulate();
		}

		public IList<Vector3> GetPoints()
		{
			return points;
		}

		/// <summary>
		/// Three point indices per triangle.
		/// </summary>
		public IList<ushort> GetTriangles()
		{
			return triangles;
		}

		public IList<ushort> a()
		{
			return triangles;
		}

		public IList<Vector3> A()
		{
			return points;
		}

		/// <summary>
		/// The edges of all triangles, an edge shared by two triangles given once.
		/// </summary>
		public IEnumerable<TriangleEdge> GetEdges()
		{
			var seen = new HashSet<long>();
			for (int i = 0; i + 2 < triangles.Count; i += 3)
			{
				for (int corner = 0; corner < 3; corner++)
				{
					int from = triangles[i + corner];
					int to = triangles[i + (corner + 1) % 3];
					long key = from < to ? ((long)from << 32) | (uint)to : ((long)to << 32) | (uint)from;
					if (seen.Add(key))
					{
						yield return new TriangleEdge(points[from], points[to]);
					}
				}
			}
		}

		/// <summary>
		/// True when the two indices are neighbours along the outline (the last point joins the first).
		/// </summary>
		public bool IsBoundaryEdge(int first, int second)
		{
			int count = points.Count;
			if (count < 2)
			{
				return false;
			}
			int difference = System.Math.Abs(first - second);
			return difference == 1 || difference == count - 1;
		}

		private void Triangulate()
		{
			int count = points.Count;
			if (count < 3)
			{
				return;
			}

			// Twice the signed area with the sign of the y component of (b - a) x (c - a):
			// positive when the outline runs so that its triangles face up.
			double area = 0;
			for (int i = 0; i < count; i++)
			{
				Vector3 p = points[i];
				Vector3 q = points[(i + 1) % count];
				area += p.z * q.x - p.x * q.z;
			}

			var remaining = new List<int>(count);
			for (int i = 0; i < count; i++)
			{
				remaining.Add(area >= 0 ? i : count - 1 - i);
			}

			int guard = 2 * remaining.Count;
			int index = 0;
			while (remaining.Count > 3)
			{
				if (guard-- <= 0)
				{
					// No ear left (the outline crosses itself or is degenerate): clip the current corner.
					AddTriangle(remaining, index);
					remaining.RemoveAt(index);
					guard = 2 * remaining.Count;
					index %= remaining.Count;
					continue;
				}

				if (IsEar(remaining, index))
				{
					AddTriangle(remaining, index);
					remaining.RemoveAt(index);
					guard = 2 * remaining.Count;
					index %= remaining.Count;
				}
				else
				{
					index = (index + 1) % remaining.Count;
				}
			}
			AddTriangle(remaining, 1);
		}

		private void AddTriangle(List<int> remaining, int index)
		{
			int n = remaining.Count;
			triangles.Add((ushort)remaining[(index + n - 1) % n]);
			triangles.Add((ushort)remaining[index]);
			triangles.Add((ushort)remaining[(index + 1) % n]);
		}

		private bool IsEar(List<int> remaining, int index)
		{
			int n = remaining.Count;
			Vector3 previous = points[remaining[(index + n - 1) % n]];
			Vector3 current = points[remaining[index]];
			Vector3 next = points[remaining[(index + 1) % n]];
			if (Cross(previous, current, next) <= 0)
			{
				return false;
			}
			for (int i = 0; i < n; i++)
			{
				if (i == index || i == (index + n - 1) % n || i == (index + 1) % n)
				{
					continue;
				}
				Vector3 p = points[remaining[i]];
				if (Cross(previous, current, p) >= 0 && Cross(current, next, p) >= 0 && Cross(next, previous, p) >= 0)
				{
					return false;
				}
			}
			return true;
		}

		// The y component of (b - a) x (c - a).
		private static double Cross(Vector3 a, Vector3 b, Vector3 c)
		{
			return (b.z - a.z) * (c.x - a.x) - (b.x - a.x) * (c.z - a.z);
		}
	}
}
