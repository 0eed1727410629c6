using System;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Type of argument to plot.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum StatusChartArgumentType
	{
		/// <summary>
		/// Let the StatusChart determine the type of argument based on a sampling of the x value expression.
		/// </summary>
		Automatic,

		/// <summary>
		/// An x value that is a string
		/// </summary>
		String,

		/// <summary>
		/// An x value that is a number
		/// </summary>
		Numeric,

		/// <summary>
		/// An x value that is a time
		/// </summary>
		DateTime
	}
}
