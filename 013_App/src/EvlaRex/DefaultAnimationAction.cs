using System;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Values for the default action configured on an Entity Type.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum DefaultAnimationAction
	{
		/// <summary>
		/// Entities of this type do not do anything by default.
		/// </summary>
		None,

		/// <summary>
		/// Entities of this type move by default when they are in transfer nodes.
		/// </summary>
		Moving,

		/// <summary>
		/// Entities of this type move by default when they are in transfer nodes, and don't move when they are not in transfer nodes.
		/// </summary>
		MovingAndIdle
	}
}
