/*
 * Plugs a status chart into the graphic collector: it builds a scene chart filled with bar data
 * points, sizes it with fixed bar settings, and makes the final shape from the first two collected
 * points. Without chart settings a plain status chart is created; with them, a caption object
 * carrying the settings and name is created.
 */
using EvlaRex;
using EvlaRex.StatusObjects.DataSource;

namespace App.Adapters
{
    internal class StatusChartRectangle : Presentation.GraphicCollector
    {
        /// <summary>
        /// Stays null after the one-argument constructor, which makes CreateObject build a plain
        /// status chart.
        /// </summary>
        private global::AgentModel.ChartSettings chartSettings;
        private string chartName;

        public StatusChartRectangle(Displays.GraphicsContainer container) 
            : base(container)
        {
        }

        public StatusChartRectangle(Displays.GraphicsContainer container, global::AgentModel.ChartSettings settings, string name) 
            : base(container)
        {
            chartSettings = settings;
            chartName = name;
        }

        protected override global::App.ModelHelper.IDrawingElement CreateRectangle(global::App.ModelHelper.IModelScene scene)
        {
            Displays.IDisplayStatusChart chart = scene.CreateStatusChart();

            // The points come from the bar gauge's static source, not from this collector.
            var dataPoints = global::App.Gauges.StatusChartBar.GetDataPoints();
            foreach (DataPoint point in dataPoints)
                chart.AddData(point);

            return chart;
        }

        protected override global::App.Drawing.Shape CreateObject(Displays.GraphicsContainer container)
        {
            // Both branches read the first two collected points, so at least two must have been
            // collected.
            if (chartSettings == null)
                return ((global::App.Drawing.ObjectHost)(object)container).CreateStatusChart(collectedPoints[0], collectedPoints[1]);

            return ((global::App.Tokens.ObjectView)(object)container).CreateCaptionObject(collectedPoints[0], collectedPoints[1], chartSettings, chartName);
        }

        protected override void SetRectangleParams(global::App.ModelHelper.IDrawingElement element, double width, double height, double depth)
        {
            ((Displays.IDisplayStatusChart)element).SetParameters(width, height, depth, "Values", "Mixed", true, false, 0.20f, 0.0f, 
                StatusChartType.Bar, StatusChartArgumentType.Automatic, null, null, null, 
                "Argument", "Value", Summarization.None, Aggregation.None);
        }
    }
}
