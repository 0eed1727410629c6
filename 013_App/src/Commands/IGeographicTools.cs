/*
 * Geographic lookups: text suggestions that can be cancelled, place search, and routing between
 * two points, each passing a message back through an out parameter. It also offers an asynchronous
 * current-location query that takes a TimeSpan and yields a nullable point.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AldaLix;

namespace Commands
{
	internal interface IGeographicTools
	{
		NamedValue[] GetSuggestionsFor(string text, CancellationToken cts, out string message);
		NamedLocation[] Find(string match, object region, out string message);
		PointSet Route(GeographicPoint origin, GeographicPoint destination, out string messages);
		Task<GeographicPoint?> GetCurrentLocationAsync(TimeSpan close);
	}
}
