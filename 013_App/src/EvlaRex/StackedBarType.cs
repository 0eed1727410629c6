using System.Collections.Generic;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Enumeration of StackedBar Bar Displays
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum StackedBarType
	{
		/// <summary>
		/// Represents the number of entities using storage.
		/// </summary>
		Container,

		/// <summary>
		/// Represents the number of entities waiting for storage.
		/// </summary>
		Queue,

		/// <summary>
		/// Represents a function of a location, class object, or global state. The ExpressionLocation
		/// is used to specify the fill percentage of the bar.
		/// </summary>
		Expressions,

		/// <summary>
		/// Represents a bin representation.
		/// </summary>
		StorageBin,

		/// <summary>
		/// Represents an area/volume.
		/// </summary>
		StorageArea
	}
}
