using System;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Type of bar to plot in a SXYChart.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum StatusChartBarType
	{
		/// <summary>
		/// Just a bar.
		/// </summary>
		Bar = 1,

		/// <summary>
		/// Multiple bars are stacked on top of one another.
		/// </summary>
		StackedBar = 2,

		/// <summary>
		/// Similar to StackedBar, but each value is converted to a percentage with respect
		/// to the total of the values.
		/// </summary>
		FullStackedBar = 3
	}
}
