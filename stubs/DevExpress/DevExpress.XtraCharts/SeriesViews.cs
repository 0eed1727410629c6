// Stand-in for the chart library's series views (DevExpress.XtraCharts.SeriesViewBase and its kinds): how a series
// is drawn (points, lines, areas, bars, pie slices), its colour, and for XY views the chart's axes it uses.
using System.Drawing;
using System.Drawing.Drawing2D;
using DevExpress.Utils;
using DevExpress.XtraCharts.Native;

namespace DevExpress.XtraCharts
{
    public abstract class SeriesViewBase : System.ComponentModel.ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Empty: the colour comes from the chart's palette.</summary>
        public Color Color { get; set; } = Color.Empty;

        internal ViewType ViewType { get; set; }

        internal Chart Owner { get; set; }

        internal virtual SeriesLabelBase CreateLabel() => new SeriesLabelBase();
    }

    public abstract class XYDiagramSeriesViewBase : SeriesViewBase
    {
        private readonly XYDiagram own = new XYDiagram();

        /// <summary>The chart's X axis once the series is on a chart.</summary>
        public AxisX AxisX => (Owner?.XYDiagram ?? own).AxisX;

        public AxisY AxisY => (Owner?.XYDiagram ?? own).AxisY;
    }

    public abstract class PointSeriesViewBase : XYDiagramSeriesViewBase
    {
    }

    public class PointSeriesView : PointSeriesViewBase
    {
        public PointSeriesView()
        {
            ViewType = ViewType.Point;
        }
    }

    public class LineStyle
    {
        public LineJoin LineJoin { get; set; } = LineJoin.Round;

        public DashStyle DashStyle { get; set; } = DashStyle.Solid;

        public int Thickness { get; set; } = 2;
    }

    public class LineSeriesView : PointSeriesView
    {
        public LineSeriesView()
        {
            ViewType = ViewType.Line;
        }

        public DefaultBoolean MarkerVisibility { get; set; } = DefaultBoolean.Default;

        public DefaultBoolean EnableAntialiasing { get; set; } = DefaultBoolean.Default;

        public LineStyle LineStyle { get; } = new LineStyle();
    }

    public class AreaSeriesView : LineSeriesView
    {
        public AreaSeriesView()
        {
            ViewType = ViewType.Area;
        }

        /// <summary>0 (opaque) to 255 (clear).</summary>
        public byte Transparency { get; set; } = 135;
    }

    public class StepAreaSeriesView : AreaSeriesView
    {
        public StepAreaSeriesView()
        {
            ViewType = ViewType.StepArea;
        }
    }

    public class BarSeriesView : XYDiagramSeriesViewBase
    {
        public BarSeriesView()
        {
            ViewType = ViewType.Bar;
        }
    }

    public class SideBySideBarSeriesView : BarSeriesView
    {
        public SideBySideBarSeriesView()
        {
            ViewType = ViewType.Bar;
        }

        /// <summary>The bar's width as a share of the space between arguments.</summary>
        public double BarWidth { get; set; } = 0.6;
    }

    public class StackedBarSeriesView : BarSeriesView
    {
        public StackedBarSeriesView()
        {
            ViewType = ViewType.StackedBar;
        }
    }

    public class FullStackedBarSeriesView : StackedBarSeriesView
    {
        public FullStackedBarSeriesView()
        {
            ViewType = ViewType.FullStackedBar;
        }

        internal override SeriesLabelBase CreateLabel() => new FullStackedBarSeriesLabel();
    }

    public abstract class PieSeriesViewBase : SeriesViewBase
    {
        internal override SeriesLabelBase CreateLabel() => new PieSeriesLabel();
    }

    public class SeriesTitle : TitleBase
    {
    }

    public class SeriesTitleCollection : System.Collections.ObjectModel.Collection<SeriesTitle>
    {
        public void AddRange(SeriesTitle[] titles)
        {
            foreach (SeriesTitle title in titles)
                Add(title);
        }
    }

    public class PieSeriesView : PieSeriesViewBase
    {
        public PieSeriesView()
        {
            ViewType = ViewType.Pie;
        }

        /// <summary>Titles drawn over each pie (the series name when a title has no text).</summary>
        public SeriesTitleCollection Titles { get; } = new SeriesTitleCollection();
    }

    public class DoughnutSeriesView : PieSeriesView
    {
        public DoughnutSeriesView()
        {
            ViewType = ViewType.Doughnut;
        }
    }

    public static class SeriesViewFactory
    {
        public static ViewType GetViewType(SeriesViewBase view) => view.ViewType;

        internal static SeriesViewBase CreateView(ViewType viewType)
        {
            SeriesViewBase view;
            string name = viewType.ToString();
            if (viewType == ViewType.StepArea)
                view = new StepAreaSeriesView();
            else if (viewType == ViewType.Doughnut || viewType == ViewType.NestedDoughnut)
                view = new DoughnutSeriesView();
            else if (viewType == ViewType.Pie || viewType == ViewType.Funnel)
                view = new PieSeriesView();
            else if (name.StartsWith("FullStacked") && name.EndsWith("Bar") || name == "SideBySideFullStackedBar")
                view = new FullStackedBarSeriesView();
            else if (name.EndsWith("StackedBar"))
                view = new StackedBarSeriesView();
            else if (name.EndsWith("Bar") || viewType == ViewType.Waterfall)
                view = new BarSeriesView();
            else if (name.EndsWith("Area"))
                view = new AreaSeriesView();
            else if (name.EndsWith("Line") || viewType == ViewType.SwiftPlot)
                view = new LineSeriesView();
            else
                view = new PointSeriesView();
            view.ViewType = viewType;
            return view;
        }
    }
}
