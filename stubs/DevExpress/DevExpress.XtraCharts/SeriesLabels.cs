// Stand-in for the chart library's point labels (DevExpress.XtraCharts.SeriesLabelBase, PieSeriesLabel,
// FullStackedBarSeriesLabel): the text pattern of the labels shown at the points.
namespace DevExpress.XtraCharts
{
    public class SeriesLabelBase
    {
        /// <summary>A pattern such as "{V}", "{A}: {V:0.0}" or "{VP:P4}" (the share of the series total).</summary>
        public string TextPattern { get; set; } = "{V}";
    }

    public class PieSeriesLabel : SeriesLabelBase
    {
        public PieSeriesLabelPosition Position { get; set; } = PieSeriesLabelPosition.Outside;
    }

    public class FullStackedBarSeriesLabel : SeriesLabelBase
    {
    }
}
