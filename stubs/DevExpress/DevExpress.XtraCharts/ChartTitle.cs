// Stand-in for the chart library's chart and axis titles (DevExpress.XtraCharts.ChartTitle, AxisTitle).
using System.Collections.ObjectModel;
using DevExpress.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    public class TitleBase
    {
        public string Text { get; set; } = string.Empty;

        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;

        public int TitleID { get; set; }

        internal bool Shown(bool byDefault) => Visibility == DefaultBoolean.True || (Visibility == DefaultBoolean.Default && byDefault);
    }

    public class ChartTitle : TitleBase
    {
        public ChartTitleDockStyle Dock { get; set; } = ChartTitleDockStyle.Top;

        /// <summary>Where across the chart the title stands.</summary>
        public DXStringAlignment DXAlignment { get; set; } = DXStringAlignment.Center;

        /// <summary>The title's font; none: the chart's title font.</summary>
        public DXFont DXFont { get; set; }

        public DefaultBoolean EnableAntialiasing { get; set; } = DefaultBoolean.Default;
    }

    public class AxisTitle : TitleBase
    {
    }

    public class ChartTitleCollection : Collection<ChartTitle>
    {
        public void AddRange(ChartTitle[] titles)
        {
            foreach (ChartTitle title in titles)
                Add(title);
        }
    }
}
