using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A movement a steering behavior asks for: direction, velocity and acceleration for a while, and optionally a new starting location.
	/// </summary>
	public class TravelSteeringMovement
	{
		public FacilityDirection Direction { get; set; }
		public double Velocity { get; set; }
		public bool OrientInTheSameDirection { get; set; }
		public double Acceleration { get; set; }
		/// <summary>How long the acceleration lasts.</summary>
		public double AccelerationDuration { get; set; }
		/// <summary>When true, the entity is first placed at StartingLocation.</summary>
		public bool SetStartingLocation { get; set; }
		public FacilityLocation StartingLocation { get; set; }
	}
}
