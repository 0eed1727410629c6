// Stand-in for the chart library's host contract (DevExpress.XtraCharts.Native.IChartContainer and the providers
// it gives): what a chart asks of the control or object that holds it while binding and drawing.
using System;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts.Native
{
    public interface IChartContainer
    {
        Chart Chart { get; }

        IChartDataProvider DataProvider { get; }

        IChartEventsProvider EventsProvider { get; }

        void Assign(Chart chart);

        void HandleCustomDrawAxisLabel(CustomDrawAxisLabelEventArgs e);

        void HandleCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs e);
    }

    public interface IChartDataProvider
    {
        object DataSource { get; set; }

        /// <summary>Told after the chart made its series from the data source again.</summary>
        void OnBoundDataChanged(EventArgs e);
    }

    public interface IChartEventsProvider
    {
        bool ShouldCustomDrawSeriesPoints { get; }

        bool ShouldCustomDrawAxisLabels { get; }

        void OnCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs args);

        void OnCustomDrawAxisLabel(CustomDrawAxisLabelEventArgs args);
    }

    public interface IChartRenderProvider
    {
        /// <summary>An image a chart element names by path (null: none).</summary>
        DevExpress.Drawing.DXBitmap LoadBitmap(string filePath);
    }

    public interface IChartInteractionProvider
    {
    }

    public interface IExpressionUpdater
    {
    }

    public enum ChartContainerType
    {
        WinControl
    }
}
