using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Specifies the type of chart to show for a StatusChart element.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum StatusChartType
	{
		/// <summary>
		/// Reserved for future use.
		/// </summary>
		__Reserved = 0,

		/// <summary>
		/// The x-y values are shown with bars.
		/// </summary>
		Bar = 1,

		/// <summary>
		/// Multiple bars for the same x-activation are stacked on top of each other.
		/// </summary>
		StackedBar = 2,

		/// <summary>
		/// The x-y values are shown with bars, but the bar heights are converted to a fraction of the total height.
		/// </summary>
		FullStackedBar = 3,

		/// <summary>
		/// The x-y values are shown with bars for each series at each x-value.
		/// </summary>
		SideBySideStackedBar = 4,

		/// <summary>
		/// The x-y values are shown with bars for each series at each x-value. Like StackedFullBar,
		/// but converted to a fraction of the total available height.
		/// </summary>
		SideBySideFullStackedBar = 5,

		/// <summary>
		/// The data is shown as a pie chart.
		/// </summary>
		Pie = 6,

		/// <summary>
		/// The data is shown as a doughnut chart.
		/// </summary>
		Doughnut = 7,

		/// <summary>
		/// The data is shown as a nested doughnut chart.
		/// </summary>
		NestedDoughnut = 8,

		/// <summary>
		/// The data is shown in a funnel chart using an average.
		/// </summary>
		Funnel = 9,

		/// <summary>
		/// Points are plotted where each data point has a value.
		/// </summary>
		Point = 10,

		/// <summary>
		/// Points are plotted, but the size is proportional to the z-value.
		/// </summary>
		Bubble = 11,

		/// <summary>
		/// Points are connected, but the vertices (points) are not emphasized.
		/// </summary>
		Line = 12,

		/// <summary>
		/// Two or more line charts are stacked on top of each other.
		/// </summary>
		StackedLine = 13,

		/// <summary>
		/// Similar to a stacked line chart, but each data point is converted to a percentage of the total.
		/// </summary>
		FullStackedLine = 14,

		/// <summary>
		/// Converts a discrete line chart into a digital line chart.
		/// </summary>
		StepLine = 15,

		/// <summary>
		/// Not Supported.
		/// </summary>
		Spline = 16,

		/// <summary>
		/// Not Supported.
		/// </summary>
		ScatterLine = 17,

		/// <summary>
		/// Not Supported.
		/// </summary>
		SwiftPlot = 18,

		/// <summary>
		/// Shades the area for all data points that fall between the graph edges.
		/// </summary>
		Area = 19,

		/// <summary>
		/// Combines step area chart and an area chart.
		/// </summary>
		StepArea = 20,

		/// <summary>
		/// Not Supported.
		/// </summary>
		SplineArea = 21,

		/// <summary>
		/// Stacked area charts are shown on top of each other.
		/// </summary>
		StackedArea = 22,

		/// <summary>
		/// Stacked areas are shown with the line falling between the graph edges.
		/// </summary>
		StackedStepArea = 23,

		/// <summary>
		/// Not Supported.
		/// </summary>
		StackedSplineArea = 24,

		/// <summary>
		/// Similar to a stacked area chart, but each area is shown as a percentage of the total at the value.
		/// </summary>
		FullStackedArea = 25,

		/// <summary>
		/// Not Supported.
		/// </summary>
		FullStackedSplineArea = 26,

		/// <summary>
		/// Similar to a stacked step area, but each area is shown as a percentage of the total at the value.
		/// </summary>
		FullStackedStepArea = 27,

		/// <summary>
		/// Two lines are plotted on the chart and the area between them shaded.
		/// </summary>
		RangeArea = 28,

		/// <summary>
		/// Two bars are plotted side by side for every data point.
		/// </summary>
		SideBySideRangeBar = 29,

		/// <summary>
		/// An amount is shown between two bars.
		/// </summary>
		RangeBar = 30,

		/// <summary>
		/// Not Supported.
		/// </summary>
		PolarPoint = 31,

		/// <summary>
		/// Not Supported.
		/// </summary>
		PolarLine = 32,

		/// <summary>
		/// Not Supported.
		/// </summary>
		ScatterPolarLine = 33,

		/// <summary>
		/// Not Supported.
		/// </summary>
		PolarArea = 34,

		/// <summary>
		/// Not Supported.
		/// </summary>
		PolarRangeArea = 35,

		/// <summary>
		/// Not Supported.
		/// </summary>
		RadarPoint = 36,

		/// <summary>
		/// Not Supported.
		/// </summary>
		RadarLine = 37,

		/// <summary>
		/// Not Supported.
		/// </summary>
		ScatterRadarLine = 38,

		/// <summary>
		/// Not Supported.
		/// </summary>
		RadarArea = 39,

		/// <summary>
		/// Not Supported.
		/// </summary>
		RadarRangeArea = 40,

		/// <summary>
		/// Not Supported.
		/// </summary>
		Waterfall = 41,

		/// <summary>
		/// Not Supported.
		/// </summary>
		SwiftPoint = 42
	}
}
