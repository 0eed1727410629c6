// Stand-in for the chart library's event arguments (DevExpress.XtraCharts): those the chart raises while drawing
// carry what a handler may read or change; the rest are the chart's other notices, which this stand-in never raises.
using System;

namespace DevExpress.XtraCharts
{
    /// <summary>Raised for each point drawn; LegendText is the point's legend entry (empty: none).</summary>
    public class CustomDrawSeriesPointEventArgs : EventArgs
    {
        public CustomDrawSeriesPointEventArgs(Series series, SeriesPoint seriesPoint, string legendText)
        {
            Series = series;
            SeriesPoint = seriesPoint;
            LegendText = legendText;
        }

        public Series Series { get; }

        public SeriesPoint SeriesPoint { get; }

        public string LegendText { get; set; }
    }

    public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);

    /// <summary>Raised for each axis label drawn; Text may be changed.</summary>
    public class CustomDrawAxisLabelEventArgs : EventArgs
    {
        public CustomDrawAxisLabelEventArgs(Axis axis, string text)
        {
            Axis = axis;
            Text = text;
        }

        public Axis Axis { get; }

        public string Text { get; set; }
    }

    public delegate void BoundDataChangedEventHandler(object sender, EventArgs e);

    public class CustomDrawSeriesEventArgs : EventArgs { }
    public class HotTrackEventArgs : EventArgs { }
    public class PieSeriesPointExplodedEventArgs : EventArgs { }
    public class ChartScrollEventArgs : EventArgs { }
    public class ChartZoomEventArgs : EventArgs { }
    public class ChartScroll3DEventArgs : EventArgs { }
    public class ChartZoom3DEventArgs : EventArgs { }
    public class QueryCursorEventArgs : EventArgs { }
    public class CustomPaintEventArgs : EventArgs { }
    public class CustomizeLegendEventArgs : EventArgs { }
    public class CustomizeResolveOverlappingModeEventArgs : EventArgs { }
    public class CustomizeSimpleDiagramLayoutEventArgs : EventArgs { }
    public class CustomizeXAxisLabelsEventArgs : EventArgs { }
    public class CustomizeStackedBarTotalLabelEventArgs : EventArgs { }
    public class CustomizePieTotalLabelEventArgs : EventArgs { }
    public class PivotGridSeriesExcludedEventArgs : EventArgs { }
    public class PivotGridSeriesPointsExcludedEventArgs : EventArgs { }
    public class AxisScaleChangedEventArgs : EventArgs { }
    public class AxisRangeChangedEventArgs : EventArgs { }
    public class DrillDownStateChangedEventArgs : EventArgs { }
    public class DrillDownStateChangingEventArgs : EventArgs { }
    public class CustomDrawCrosshairEventArgs : EventArgs { }

    public delegate void CustomDrawCrosshairEventHandler(object sender, CustomDrawCrosshairEventArgs e);
}
