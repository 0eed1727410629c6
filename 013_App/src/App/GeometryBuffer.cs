/*
 * Groups index, 3D vertex and 2D point lists for one geometry piece.
 */
using System.Collections.Generic;
using System.Drawing;
using AldaLix;

namespace App
{
	internal class GeometryBuffer
	{
		public IList<ushort> Indices;
		public IList<Vector3> Vertices;
		public List<PointF> Points = new List<PointF>();
	};
}
