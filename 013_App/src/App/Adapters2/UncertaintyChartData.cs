namespace App.Adapters2;

/// <summary>
/// The series of the input uncertainty chart.
/// </summary>
internal static class UncertaintyChartData
{
    /// <summary>
    /// The confidence interval of the mean from the replications alone, and the one widened by
    /// the input uncertainty.
    /// </summary>
    internal enum ChartSeriesKey
    {
        Standard,
        Expanded
    }
}
