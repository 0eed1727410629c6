/*
 * Settable label, numeric value, and a flag for whether the entry appears in a legend.
 */
namespace App.ModelHelper
{
	internal interface ILegendEntry 
	{
		string Label { get; set; }
		double Value { get; set; }
		bool ShowInLegend { get; set; }
	}
}
