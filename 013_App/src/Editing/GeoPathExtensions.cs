/*
 * Yields, lazily and in original order, the subset of geographic points that the path simplifier
 * marks to keep, judged by latitude and longitude.
 */
using System.Collections;
using System.Collections.Generic;
using AldaLix;
using GalteZa.Extensions;
using App.Tables;
using App.Properties;
using App.Containers;
using App.Facility;
using Commands;

namespace Editing
{
	internal static class GeoPathExtensions
	{
		public static IEnumerable<GeographicPoint> Densify(this IList<GeographicPoint> points, double maxSegmentLength)
		{
			BitArray bitArray = Resources.PathSimplifier<GeographicPoint>.GetPointsToKeep(points, maxSegmentLength, (GeographicPoint point) => point.Latitude, (GeographicPoint point) => point.Longitude);
			for (int i = 0; i < points.Count; i++)
			{
				// Bit i stands for points[i]; an unset bit drops that point.
				if (bitArray.Get(i))
				{
					yield return points[i];
				}
			}
		}
	}
}
