/*
 * Builds status charts from two collected corner points, the first and second entries of
 * collectedPoints. The preview element is a scene status chart filled with sample data and given
 * fixed pie-chart parameters. The final shape comes from the container, treated as an ObjectHost
 * when no settings were given, or as an ObjectView labelled with the title otherwise.
 */
using AgentModel;
using App.Drawing;
using App.Gauges;
using App.ModelHelper;
using App.Tokens;
using Displays;
using Presentation;

namespace App.Adapters;

internal class StatusChartFactory : GraphicCollector
{
    private ChartSettings settings;
    private string title;
    public StatusChartFactory(GraphicsContainer container) : base(container)
    {
    }
    public StatusChartFactory(GraphicsContainer container, ChartSettings settings, string title) : base(container)
    {
        this.settings = settings;
        this.title = title;
    }

    protected override IDrawingElement CreateRectangle(IModelScene scene)
    {
        IDisplayStatusChart chart = scene.CreateStatusChart();
        // The preview chart is filled with the sample points before it is returned.
        foreach (EvlaRex.StatusObjects.DataSource.DataPoint point in StatusChart2.CreateSampleDataPoints())
        {
            chart.AddData(point);
        }
        return chart;
    }

    protected override Shape CreateObject(GraphicsContainer container)
    {
        if (this.settings is null)
        {
            return ((ObjectHost)container).C(collectedPoints[0], collectedPoints[1]);
        }

        return ((ObjectView)container).CreateLabelObject(collectedPoints[0], collectedPoints[1], this.settings, this.title);
    }

    /// <summary>
    /// Fixes the chart type to Pie with automatic arguments and no summarization or aggregation;
    /// only width, length and rotation come from the caller.
    /// </summary>
    protected override void SetRectangleParams(IDrawingElement element, double width, double length, double rotation)
    {
        ((IDisplayStatusChart)(object)element).SetParameters(width, length, rotation, "Values", "Mixed", true, true, 0.2f, 0.0, EvlaRex.StatusChartType.Pie, EvlaRex.StatusChartArgumentType.Automatic, default, default, default, null, null, EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
    }
}
