using System.Linq;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Enumeration specifying if the StackedBar should draw the "floor"
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum StackedBarFloorDisplayType
	{
		/// <summary>
		/// The floor representation of the container will not be displayed
		/// </summary>
		None,

		/// <summary>
		/// The floor representation of the stacked bar will be displayed when the 3D View is looking from the left
		/// </summary>
		Left,

		/// <summary>
		/// The floor representation of the stacked bar will be displayed when the 3D View is looking from the right
		/// </summary>
		Right
	}
}
