using System;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Type of plot to use when drawing the x-y chart.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum StatusChartPlotType
	{
		/// <summary>
		/// A standard Dorvetec Line Chart.
		/// </summary>
		Legacy = (int)StatusChartType.__Reserved,

		/// <summary>
		/// Points are plotted where each data point has a value.
		/// </summary>
		Point = (int)StatusChartType.Point,

		/// <summary>
		/// Points are connected, but the vertices are not emphasized.
		/// </summary>
		Line = (int)StatusChartType.Line,

		/// <summary>
		/// Two or more "point charts" are stacked on top of each other.
		/// </summary>
		StackedLine = (int)StatusChartType.StackedLine,

		/// <summary>
		/// Similar to StackedLine, except the values are converted to a percentage with respect to the total
		/// of the sum of the values.
		/// </summary>
		FullStackedLine = (int)StatusChartType.FullStackedLine,

		/// <summary>
		/// Converts a discrete line chart into a digital line chart.
		/// </summary>
		StepLine = (int)StatusChartType.StepLine,

		/// <summary>
		/// Shades the are between the line and the x-axis.
		/// </summary>
		Area = (int)StatusChartType.Area,

		/// <summary>
		/// Stacked multiple area charts on top of each other.
		/// </summary>
		StackedArea = (int)StatusChartType.StackedArea,

		/// <summary>
		/// Similar to a StackedArea, except the values are converted to a percentage.
		/// </summary>
		FullStackedArea = (int)StatusChartType.FullStackedArea,

		/// <summary>
		/// Converts a discrete area chart into an digital area chart.
		/// </summary>
		StepArea = (int)StatusChartType.StepArea,

		/// <summary>
		/// Stacks the series with a different offset to make the chart look like its floating.
		/// </summary>
		StackedStepArea = (int)StatusChartType.StackedStepArea,

		/// <summary>
		/// Similar to a StackedStepArea, except the values are converted to a percentage.
		/// </summary>
		FullStackedStepArea = (int)StatusChartType.FullStackedStepArea
	}
}
