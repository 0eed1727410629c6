using System;
using System.IO;
using AldaLix;
using Commands;
using Resources;

namespace App.Support2
{
    /// <summary>
    /// Support for caching geographic routes that are retrieved from the route provider
    /// </summary>
    class GeoRouteCache
    {
        public GeoRouteCache(IGeographicTools provider)
        {
            this.provider = provider;
            // Holds up to 100 routes keyed by the ordered (start, end) pair, so A to B and B to A
            // are cached separately.
            this.cache = new LruCache<(GeographicPoint,GeographicPoint), PointSet>(100);
        }

        private LruCache<(GeographicPoint, GeographicPoint), PointSet> Cache
        {
            get { return this.cache; }
        }

        /// <summary>
        /// Routed the given points, if not found in the cache then tries the route provider
        /// </summary>
        /// <param name="start">the start</param>
        /// <param name="end">the end</param>
        /// <param name="status">the error reported by the route provider, or empty if none</param>
        public PointSet Route(GeographicPoint start, GeographicPoint end, out string status)
        {
            //no route if provider is null
            if (this.provider == null)
            {
                status = "No geographic tools implementation found";
                return new PointSet(Array.Empty<GeographicPoint>());
            }

            var keyVal = (start, end);

            // The status is captured from inside the factory; it stays empty when the route comes
            // from the cache or the provider succeeds.
            string temp = string.Empty;
            var route = this.Cache.GetOrAdd(keyVal,
                delegate ((GeographicPoint, GeographicPoint) key)
                {
                    string error;
                    var val = this.provider.Route(key.Item1, key.Item2, out error);
                    // A route counts as good only when it has points and the error is blank;
                    // anything else becomes an empty route.
                    if (val?.Points != null && string.IsNullOrWhiteSpace(error))
                    {
                        return val;
                    }

                    temp = error;
                    return new PointSet(Array.Empty<GeographicPoint>());
                },
                keyVal,
                (val) => { return (val.Points == null || val.Points.Length == 0);  });
            status = temp;
            return route;
        }

        /// <summary>
        /// Gets whether or not the geo route cache is active (based on provider)
        /// </summary>
        public bool HasGeoTools
        {
            get { return this.provider != null; }
        }

        /// <summary>
        /// Gets the total in the cache
        /// </summary>
        public int CacheCount
        {
            get { return this.Cache.Count(); }
        }

        public int B() => this.CacheCount;

        /// <summary>
        /// Saves to the stream
        /// </summary>
        public void SaveCache(Stream stream)
        {
            // Layout: version, count, then per entry the start and end points, point count and
            // points, each point as two doubles. The writer is not flushed or disposed here.
            var bw = new BinaryWriter(stream);
            bw.Write(VERSION);
            bw.Write(this.Cache.Count());
            foreach (var kv in this.Cache.Items())
            {
                WritePoint(bw, kv.Key.Item1);
                WritePoint(bw, kv.Key.Item2);
                if (kv.Value.Points == null)
                {
                    // Null point arrays are written as zero points, so after a load they come back
                    // as empty arrays, not null.
                    bw.Write(0);
                }
                else
                {
                    bw.Write(kv.Value.Points.Length);
                    foreach (var wp in kv.Value.Points)
                    {
                        WritePoint(bw, wp);
                    }
                }
            }
        }

        public void a(Stream stream) => this.LoadCache(stream);

        /// <summary>
        /// Reads from the stream
        /// </summary>
        /// <param name="stream">the stream</param>
        public void LoadCache(Stream stream)
        {
            var br = new BinaryReader(stream);
            // The version is read but not checked, so the layout must match what SaveCache writes.
            var version = br.ReadInt32();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var start = ReadPoint(br);
                var end = ReadPoint(br);

                int routeCount = br.ReadInt32();
                // A negative count read from the stream makes this allocation throw.
                var geopoints = new GeographicPoint[routeCount];
                for (int j = 0; j < routeCount; ++j)
                {
                    geopoints[j] = ReadPoint(br);
                }
                this.Cache.Add((start,end), new PointSet(geopoints));
            }
        }

        internal static void WritePoint(BinaryWriter bw, GeographicPoint gp)
        {
            bw.Write(gp.Latitude);
            bw.Write(gp.Longitude);
        }

        internal static GeographicPoint ReadPoint(BinaryReader br)
        {
            var lat = br.ReadDouble();
            var lon = br.ReadDouble();
            return new GeographicPoint(lat,lon);
        }

#region fields

        private const int VERSION = 1;
        private IGeographicTools provider;
        private readonly LruCache<(GeographicPoint, GeographicPoint), PointSet> cache;
#endregion
    }
}
