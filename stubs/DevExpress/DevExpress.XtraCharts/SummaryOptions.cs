// Stand-in for the chart library's aggregation options (DevExpress.XtraCharts summary options): a function such as
// "SUM([Value])", "AVERAGE([Value])", "MIN([Value])", "MAX([Value])" or "COUNT()" applied to the points that share
// an argument (dates first cut to the measure unit).
namespace DevExpress.XtraCharts
{
    public class SummaryOptionsBase
    {
        public string SummaryFunction { get; set; } = string.Empty;
    }

    public class QualitativeSummaryOptions : SummaryOptionsBase
    {
    }

    public class NumericSummaryOptions : SummaryOptionsBase
    {
    }

    public class DateTimeSummaryOptions : SummaryOptionsBase
    {
        public DateTimeMeasureUnit MeasureUnit { get; set; } = DateTimeMeasureUnit.Day;

        /// <summary>When set, dates are cut to the X axis's measure unit instead of MeasureUnit.</summary>
        public bool UseAxisMeasureUnit { get; set; } = true;
    }
}
