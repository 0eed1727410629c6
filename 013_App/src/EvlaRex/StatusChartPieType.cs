using System;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Type of pie chart to display.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum StatusChartPieType
	{
		/// <summary>
		/// A standard Pie Chart.
		/// </summary>
		Pie = 6,

		/// <summary>
		/// A Donut Chart.
		/// </summary>
		Doughnut = 7,

		/// <summary>
		/// A Nested Donut Chart.
		/// </summary>
		NestedDoughnut = 8
	}
}
