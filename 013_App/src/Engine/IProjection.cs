using AldaLix;

namespace Engine
{
	/// <summary>
	/// Ties the model's world coordinates to the earth: the model origin's latitude and longitude,
	/// and the conversions between world points, geographic points, web-map coordinates and map
	/// tiles at a zoom level that the map view needs to fetch and place its tiles.
	/// </summary>
	interface IProjection
	{
		double Latitude();

		double Longitude();

		/// <summary>
		/// The world point of a geographic point.
		/// </summary>
		Vector3 GeographicToWorld(GeographicPoint point);

		GeographicPoint WorldToGeographic(Vector3 world);

		GeographicPoint A(Vector3 world);

		/// <summary>
		/// The distance between two geographic points over the earth's surface, in metres.
		/// </summary>
		double DistanceBetween(GeographicPoint from, GeographicPoint to);

		/// <summary>
		/// The world offset of a geographic point from the model origin.
		/// </summary>
		Vector3 OffsetOfPoint(GeographicPoint point);

		/// <summary>
		/// The web-map coordinates of a world point, in map units (x east, y south).
		/// </summary>
		Vector2 WorldToMap(Vector3 world);

		/// <summary>
		/// The tile holding a geographic point at the zoom level; x and y are tile columns and
		/// rows, fractional within the tile.
		/// </summary>
		Vector2 GeographicToTile(GeographicPoint point, int zoom);

		/// <summary>
		/// The geographic point of a tile's north-west corner.
		/// </summary>
		GeographicPoint TileToGeographic(int tileX, int tileY, int zoom);
	}
}
