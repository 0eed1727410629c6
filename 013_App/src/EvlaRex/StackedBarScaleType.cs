using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// How to scale the representation.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum StackedBarScaleType
	{
		/// <summary>
		/// The representation will have a consistent scaling.
		/// </summary>
		None,

		/// <summary>
		/// The representation will get larger or smaller to represent
		/// the total total percent filled of the group instead of the state inside the group.
		/// </summary>
		Volume
	}
}
