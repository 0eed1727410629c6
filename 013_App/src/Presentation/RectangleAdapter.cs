/*
 * Adapts the rectangle collector to a grid label renderer. CreateRectangle stores the scene, and
 * SetRectangleParams later draws the default status table at the requested size with it.
 * CreateObject turns the first two collected points into a floor label, or into a route object
 * when chart settings were given.
 */
using App.Drawing;
using App.Tokens;
using AgentModel;
using App.ModelHelper;
using AgentPopulations;
using AldaLix;
using Displays;

namespace Presentation
{
    internal class RectangleAdapter : RectangleCollectorBase<GridLabelRenderer>
    {
        private ChartSettings simObject;

        private IModelScene scene;

        public RectangleAdapter(GraphicsContainer container) : this(container, null)
        {
        }

        public RectangleAdapter(GraphicsContainer container, ChartSettings simObj) : base(container)
        {
            this.simObject = simObj;
        }

        protected override GridLabelRenderer CreateRectangle(IModelScene modelScene)
        {
            // The stored scene is what lets SetRectangleParams render; until this runs, sizing
            // calls do nothing.
            this.scene = modelScene;
            return new GridLabelRenderer((IPositionedObject)null, modelScene);
        }

        protected override void MoveTo(GridLabelRenderer renderer, Vector3 position)
        {
            renderer.SetPosition(position);
        }

        protected override void SetRectangleParams(GridLabelRenderer renderer, double width, double height, double depth)
        {
            if (this.scene == null)
            {
                return;
            }
            // Depth is ignored, so the table is sized only by width and height.
            renderer.Render(App.Gauges.StatusTableObject.GetDefaultTable(), width, height, this.scene, (IPositionedObject)null, App.Gauges.StatusTableObject.DefaultBorderColor, App.Gauges.StatusTableObject.DefaultBackColor, App.Gauges.StatusTableObject.DefaultTextColor, App.Gauges.StatusTableObject.DefaultHeaderBackColor, App.Gauges.StatusTableObject.DefaultHeaderTextColor);
        }

        protected override Shape CreateObject(GraphicsContainer container)
        {
            if (this.simObject == null)
            {
                // Null settings, as left by the one-argument constructor, pick the floor label; at
                // least two points must already be collected.
                return ((ObjectHost)(object)container).CreateFloorLabel(this.collectedPoints[0], this.collectedPoints[1]);
            }
            return ((ObjectView)(object)container).CreateRouteObject(this.collectedPoints[0], this.collectedPoints[1], this.simObject);
        }

        protected override void DestroyRectangleCore(GridLabelRenderer renderer)
        {
            renderer.ClearLabels((IDisplayTransform)null);
        }
    }
}
