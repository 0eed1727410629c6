using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Determines how the 3D model will render the sky and floor.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum SkyType
	{
		/// <summary>
		/// Don't draw the sky.
		/// </summary>
		None,

		/// <summary>
		/// Use a 2D static sky.
		/// </summary>
		Static,

		/// <summary>
		/// Don't use a sky and set the floor to dynamic. This is useful if you want to use the FloorPlane or ApplyFloorPlaneToGeometry methods.
		/// </summary>
		StaticNoFloor,

		/// <summary>
		/// Use a dynamic floor that responds to the time of day progress. Drag the progress slider in the lower right of the 3D view to see time of day progress.
		/// </summary>
		Dynamic
	}
}
