namespace Commands
{
	/// <summary>
	/// A latitude and longitude in degrees that the user edits in a prompt before an object is
	/// moved there or a run's location settings take it.
	/// </summary>
	internal class GeoCoordinate
	{
		/// <summary>
		/// Degrees north of the equator; negative is south.
		/// </summary>
		public double Latitude { get; set; }

		/// <summary>
		/// Degrees east of Greenwich; negative is west.
		/// </summary>
		public double Longitude { get; set; }
	}
}
