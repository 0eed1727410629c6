using System;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Enumeration of the possible ways to draw a temporary entity.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum EntityDrawType
	{
		/// <summary>
		/// The entity will be drawn with a single representation.
		/// </summary>
		Single,

		/// <summary>
		/// The entity will be drawn with segmented representation.
		/// </summary>
		Segmented
	}
}
