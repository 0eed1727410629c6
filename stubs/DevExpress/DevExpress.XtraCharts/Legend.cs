// Stand-in for the chart library's legend (DevExpress.XtraCharts.Legend): shown by default when there is more than one entry.
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    public class Legend
    {
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;

        /// <summary>Where across the chart the legend stands (the stand-in draws it at the right).</summary>
        public LegendAlignmentHorizontal AlignmentHorizontal { get; set; } = LegendAlignmentHorizontal.RightOutside;

        public System.Drawing.Size MarkerSize { get; set; } = new System.Drawing.Size(10, 10);
    }

    public enum LegendAlignmentHorizontal
    {
        LeftOutside, Left, Center, Right, RightOutside
    }
}
