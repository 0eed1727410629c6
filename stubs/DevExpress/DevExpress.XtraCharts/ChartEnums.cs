// Stand-in for the chart library's option enums (DevExpress.XtraCharts): series view kinds, scale kinds, date-time
// units and grid steps (the same order, so a unit converts to a step), label places and line dashes.
namespace DevExpress.XtraCharts
{
    public enum ViewType
    {
        Bar, StackedBar, FullStackedBar, SideBySideStackedBar, SideBySideFullStackedBar, Pie, Doughnut, NestedDoughnut, Funnel,
        Point, Bubble, Line, StackedLine, FullStackedLine, StepLine, Spline, ScatterLine, SwiftPlot, Area, StepArea, SplineArea,
        StackedArea, StackedStepArea, StackedSplineArea, FullStackedArea, FullStackedSplineArea, FullStackedStepArea, RangeArea,
        SideBySideRangeBar, RangeBar, PolarPoint, PolarLine, ScatterPolarLine, PolarArea, PolarRangeArea, RadarPoint, RadarLine,
        ScatterRadarLine, RadarArea, RadarRangeArea, Waterfall, SwiftPoint
    }

    public enum ScaleType
    {
        Auto,
        Qualitative,
        Numerical,
        DateTime
    }

    public enum DateTimeMeasureUnit
    {
        Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year
    }

    public enum DateTimeGridAlignment
    {
        Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year
    }

    public enum PieSeriesLabelPosition
    {
        Inside,
        Outside
    }

    public enum DashStyle
    {
        Empty, Solid, Dash, Dot, DashDot, DashDotDot
    }

    public enum ScaleMode
    {
        Automatic, Manual, Continuous, Interval
    }

    public enum AggregateFunction
    {
        None, Average, Sum, Minimum, Maximum, Count, Histogram
    }

    public enum IntervalDivisionMode
    {
        Auto, Count, Width
    }

    public enum GridLayoutMode
    {
        Auto, GridAndLabelCentered, GridAndLabelShifted, GridShiftedLabelCentered
    }

    public enum ChartTitleDockStyle
    {
        Top, Bottom, Left, Right
    }
}
