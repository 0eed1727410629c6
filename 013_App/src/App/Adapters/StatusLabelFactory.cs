/*
 * Builds a status label from two collected points: the scene supplies the label element,
 * SetRectangleParams sizes it and shows "0", and CreateObject makes the shape, a locator object
 * when chart settings exist, else a status shape.
 */
using App.Adapters;
namespace App.Adapters
{
    internal class StatusLabelFactory : global::Presentation.GraphicCollector
    {
        private global::AgentModel.ChartSettings chartSettings;
        /// <summary>
        /// Passes null settings, so CreateObject always takes the status-shape branch.
        /// </summary>
        public StatusLabelFactory(global::Displays.GraphicsContainer container) : this(container, null)
        {
        }
        public StatusLabelFactory(global::Displays.GraphicsContainer container, global::AgentModel.ChartSettings settings) : base(container)
        {
            chartSettings = settings;
        }
        protected override global::App.ModelHelper.IDrawingElement CreateRectangle(global::App.ModelHelper.IModelScene scene)
        {
            return scene.CreateStatusLabel();
        }
        protected override global::App.Drawing.Shape CreateObject(global::Displays.GraphicsContainer container)
        {
            // Each branch casts the container to a different type and throws InvalidCastException
            // if it is not that type; both read the first two collected points.
            if (chartSettings == null)
            {
                return ((global::App.Drawing.ObjectHost)container).CreateStatusShape(collectedPoints[0], collectedPoints[1]);
            }
            return ((global::App.Tokens.ObjectView)container).CreateLocatorObject(collectedPoints[0], collectedPoints[1], chartSettings);
        }
        protected override void SetRectangleParams(global::App.ModelHelper.IDrawingElement element, double width, double height, double textHeight)
        {
            ((global::Displays.IDisplayText)element).SetParameters(width, height, textHeight, 4289374890u, 4278190080u, 0d);
            ((global::Displays.IDisplayText)element).Text = "0";
        }
    }
}
