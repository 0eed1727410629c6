/*
 * Implements the geographic tools over the ArcGIS geocoding and routing REST services.
 * GetSuggestionsFor returns address suggestions paired with magic keys, Find sends a key back to
 * resolve candidates to coordinates, and Route solves a path between two points. Each call builds
 * a query string, sends a GET to a configured endpoint or a built-in default, and deserializes the
 * JSON into the private response classes. A network failure returns null with the flattened
 * exception text in error, while a missing payload returns null with no error. When authentication
 * is enabled, Find and Route append a token from the shared provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using App.Resources;

using Commands;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AldaLix;

namespace Dorvetec
{
	public class ArcGISOnlineGeographicTools : IGeographicTools
	{
		/// <summary>
		/// One provider per instance, so a fetched token is reused by later Find and Route calls
		/// until it expires.
		/// </summary>
		private readonly TokenProvider _token = new TokenProvider();

		private const string _suggestUrl = "https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/suggest";
		private const string _findAddressCandidatesUrl = "https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/findAddressCandidates";
		private const string _solveUrl = "https://route.arcgis.com/arcgis/rest/services/World/Route/NAServer/Route_World/solve";

		/// <summary>
		/// One suggest entry; its Text and MagicKey become the name and value of a returned
		/// NamedValue.
		/// </summary>
		private class SuggestResult
		{
			[JsonProperty(PropertyName = "text")]
			public string Text { get; set; }

			[JsonProperty(PropertyName = "magicKey")]
			public string MagicKey { get; set; }

			[JsonProperty(PropertyName = "isCollection")]
			public bool IsCollection { get; set; }
		}

		private class SuggestResponse
		{
			[JsonProperty(PropertyName = "suggestions")]
			public List<SuggestResult> Suggestions { get; set; }
		}

		private class Coordinate2D
		{
			[JsonProperty(PropertyName = "x")]
			public double X { get; set; }

			[JsonProperty(PropertyName = "y")]
			public double Y { get; set; }
		}

		private class AddressCandidate
		{

			[JsonProperty(PropertyName = "address")]
			public string Address { get; set; }

			[JsonProperty(PropertyName = "location")]
			public Coordinate2D Location { get; set; }
		}

		private class CandidateResponse
		{
			[JsonProperty(PropertyName = "candidates")]
			public List<AddressCandidate> Candidates { get; set; }
		}

		/// <summary>
		/// Paths holds paths, each a list of points, each point an [x, y] coordinate array.
		/// </summary>
		private class PolylineGeometry
		{
			[JsonProperty(PropertyName = "paths")]
			public double[][][] Paths { get; set; }
		}

		private class RouteFeature
		{
			[JsonProperty(PropertyName = "geometry")]
			public PolylineGeometry Geometry { get; set; }
		}

		private class RouteFeatureSet
		{
			[JsonProperty(PropertyName = "features")]
			public List<RouteFeature> Features { get; set; }
		}

		private class ServiceError
		{
			[JsonProperty(PropertyName = "code")]
			public int Code { get; set; }

			[JsonProperty(PropertyName = "extendedCode")]
			public int ExtendedCode { get; set; }

			[JsonProperty(PropertyName = "message")]
			public string Message { get; set; }

			[JsonProperty(PropertyName = "details")]
			public string[] Details { get; set; }
		}

		/// <summary>
		/// A solve reply carries either routes or an error object; Route checks the error first.
		/// </summary>
		private class RouteResponse
		{
			[JsonProperty(PropertyName = "routes")]
			public RouteFeatureSet Routes { get; set; }

			[JsonProperty(PropertyName = "error")]
			public ServiceError Error { get; set; }
		}

		/// <summary>
		/// Joins the outer message and every inner message, outermost first, one per line.
		/// </summary>
		private static string GetFullExceptionMessage(Exception ex)
		{
			var message = ex.Message;
			for (var innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
			{
				message = message + Environment.NewLine + innerException.Message;
			}

			return message;
		}
		public NamedValue[] GetSuggestionsFor(string address, CancellationToken cancelToken, out string error)
		{
			error = null;
			var web = new HttpTextClient(TimeSpan.FromSeconds(3));
			// The address is percent-escaped so spaces and separators survive inside the query
			// string.
			var args = "text=" + Uri.EscapeDataString(address)
						+ "&f=pjson";
			string xmlResult = null;
			try
			{
				// A non-blank suggest URL setting replaces the default endpoint; Find and Route
				// follow the same pattern.
				xmlResult = web.Get((string.IsNullOrWhiteSpace(Settings.Default.ArcGISSuggestUrl) ? _suggestUrl : Settings.Default.ArcGISSuggestUrl) + '?' + args);
			}
			catch (Exception ex)
			{
				error = GetFullExceptionMessage(ex);
				return null;
			}


			var parsed = JsonConvert.DeserializeObject<SuggestResponse>(xmlResult);
			if (parsed == null)
				return null;
			var suggestions = parsed.Suggestions;
			if (suggestions == null)
				return null;
			// Entries flagged as collections are dropped; each remaining one becomes a NamedValue
			// of its text and magic key.
			return suggestions.Where(sr => (sr.IsCollection == false)).Select(sr => new NamedValue(sr.Text, sr.MagicKey)).ToArray();
		}

		public NamedLocation[] Find(string address, object suggestionHandle, out string error)
		{
			error = null;
			var web = new HttpTextClient(TimeSpan.FromSeconds(3));
			// suggestionHandle must be non-null, since ToString is called on it; its text is sent
			// as the magicKey.
			var args = $"SingleLine={Uri.EscapeDataString(address)}" +
						$"&magicKey={suggestionHandle.ToString()}" +
						"&f=pjson";

			if (Settings.Default.ArcGISUseAuthentication)
				args += "&token=" + _token.GetToken();

			string xmlResult = null;
			try
			{
				xmlResult = web.Get((string.IsNullOrWhiteSpace(Settings.Default.ArcGISFindAddressCandidatesUrl) ? _findAddressCandidatesUrl : Settings.Default.ArcGISFindAddressCandidatesUrl) + "?" + args);
			}
			catch (Exception ex)
			{
				error = GetFullExceptionMessage(ex);
				return null;
			}

			var findAddressCandidatesResponse = JsonConvert.DeserializeObject<CandidateResponse>(xmlResult);
			if (findAddressCandidatesResponse == null)
				return null;
			var candidates = findAddressCandidatesResponse.Candidates;
			if (candidates == null)
				return null;
			// Candidate coordinates are passed y first, then x, the same order Route uses for path
			// points.
			return candidates.Select(c => new NamedLocation(c.Address, new GeographicPoint(c.Location.Y, c.Location.X))).ToArray();
		}

		public PointSet Route(GeographicPoint from, GeographicPoint to, out string error)
		{
			error = null;
			// Routing gets a 10-second timeout, longer than the 3 seconds used for the lookups.
			var web = new HttpTextClient(TimeSpan.FromSeconds(10));
			var invariant = CultureInfo.InvariantCulture;
			// Stops are longitude,latitude pairs joined by a semicolon and formatted with the
			// invariant culture, so decimals always use a dot; e.g. latitude 48.1 and longitude
			// 11.5 to latitude 48.2 and longitude 11.6 yields stops=11.5,48.1;11.6,48.2.
			var args = $"stops={from.Longitude.ToString(invariant)},{from.Latitude.ToString(invariant)};{to.Longitude.ToString(invariant)},{to.Latitude.ToString(invariant)}" +
						"&f=pjson";

			if (Settings.Default.ArcGISUseAuthentication)
				args += "&token=" + _token.GetToken();

			string xmlResult = null;
			try
			{
				xmlResult = web.Get((string.IsNullOrWhiteSpace(Settings.Default.ArcGISSolveUrl) ? _solveUrl : Settings.Default.ArcGISSolveUrl) + "?" + args);
			}
			catch (Exception ex)
			{
				error = GetFullExceptionMessage(ex);
				return null;
			}

			var solveResult = JsonConvert.DeserializeObject<RouteResponse>(xmlResult);
			// A service error takes precedence over any routes: its message, then each detail
			// line, goes into error and null is returned.
			if (solveResult?.Error?.Message != null)
			{
				error = solveResult?.Error?.Message;
				if (solveResult.Error.Details != null)
					error += Environment.NewLine + string.Join(Environment.NewLine, solveResult.Error.Details);
			}
			else
			{
				// Only the first path of the first route feature is used; points with fewer than
				// two coordinates are skipped, and each [x, y] becomes a point built y first.
				var result = solveResult?.Routes?.Features?.FirstOrDefault()?.Geometry?.Paths?.FirstOrDefault()?.Where(p => p != null && p.Length >= 2).Select(p => new GeographicPoint(p[1], p[0])).ToArray();
				if (result != null)
					return new PointSet(result);
			}
			// Reached on a service error or when no path was found; in the latter case error stays
			// null.
			return null;
		}
		#region IGeographicTools implementation
		/// <summary>
		/// Always yields null after a one-millisecond delay, so no current location is ever
		/// reported.
		/// </summary>
		public async Task<GeographicPoint?> GetCurrentLocationAsync(TimeSpan timeout)
		{
			{
				await Task.Delay(1);

				return null;
			}
		}
		#endregion


	}
}
