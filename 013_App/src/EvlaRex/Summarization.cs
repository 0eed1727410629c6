using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Enumeration specifying a method of summarization
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum Summarization
	{
		/// <summary>
		/// Indicates that no summarization is specified
		/// </summary>
		None,

		/// <summary>
		/// Indicates that the summarization type is "Minimum"
		/// </summary>
		Minimum,

		/// <summary>
		/// Indicates that the summarization type is "Maximum"
		/// </summary>
		Maximum,

		/// <summary>
		/// Indicates that the summarization type is "Sum"
		/// </summary>
		Sum,

		/// <summary>
		/// Indicates that the summarization type is "Average"
		/// </summary>
		Average,

		/// <summary>
		/// Indicates that the summarization type is "Count"
		/// </summary>
		Count
	}
}
