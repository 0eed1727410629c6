using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// The types of node merges.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum NodeLinkMergeType
	{
		/// <summary>
		/// The node will be merged with any links using it.
		/// </summary>
		Merge,

		/// <summary>
		/// The node won't be merged with any links using it.
		/// </summary>
		None
	}
}
