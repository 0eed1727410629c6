using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Enumeration specifying a method of aggregarting
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum Aggregation
	{
		/// <summary>
		/// Indicates that no aggregation is specified
		/// </summary>
		None,

		/// <summary>
		/// Indicates that the aggregation type is by "Hour"
		/// </summary>
		Hour,

		/// <summary>
		/// Indicates that the aggregation type is by "Day"
		/// </summary>
		Day,

		/// <summary>
		/// Indicates that the aggregation type is by "Month with Year"
		/// </summary>
		MonthWithYear,

		/// <summary>
		/// Indicates that the aggregation type is by "Quarter with Year"
		/// </summary>
		QuarterWithYear,

		/// <summary>
		/// Indicates that the aggregation type is by "Year"
		/// </summary>
		Year
	}
}
