using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Shape to use for the StackedBar or Circular StackedBar.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum StackedBarShape
	{
		/// <summary>
		/// The representation will be drawn as a rectangle (3D, box)
		/// </summary>
		Rectangle,

		/// <summary>
		/// The representation will be drawn as an ellipse (3D, cylinder)
		/// </summary>
		Ellipse
	}
}
