/*
 * Labelled series to which x and y number pairs are added one pair at a time.
 */
namespace App.ModelHelper
{
	internal interface IPlotSeries 
	{
		string Label { get; set; }
		void AddValue(double x, double y);
	}
}
