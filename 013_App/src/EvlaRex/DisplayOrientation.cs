using System.Linq;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Orientation of the flow chart display.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum DisplayOrientation
	{
		/// <summary>
		/// The flow chart will be displayed from the top down.
		/// </summary>
		Top,

		/// <summary>
		/// The flow chart will be displayed from the front.
		/// </summary>
		Ortho,

		/// <summary>
		/// The flow chart will be displayed in perspective mode.
		/// </summary>
		Perspective
	}
}
