// Stand-in for the chart core's series contract (DevExpress.Charts.Native.ISeries): how a series' arguments and values
// are scaled, as the chart core names the scales.
namespace DevExpress.Charts.Native
{
    public interface ISeries
    {
        Scale ArgumentScaleType { get; }

        Scale ValueScaleType { get; }
    }
}
