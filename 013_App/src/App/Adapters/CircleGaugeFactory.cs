/*
 * Builds circular gauges from two collected points: the drawing element comes from the scene, the
 * model object from the owner container, and new elements get the default gauge parameters.
 */
using AgentModel;
using App.Drawing;
using App.Gauges;
using App.ModelHelper;
using App.Tokens;
using Displays;
using Presentation;

namespace App.Adapters
{
    class CircleGaugeFactory : GraphicCollector
    {
        // Reference data
        private ChartSettings statusSettings;

        public CircleGaugeFactory(GraphicsContainer owner) : base(owner) {}
        public CircleGaugeFactory(GraphicsContainer owner, ChartSettings status) : base(owner)
        {
            this.statusSettings = status;
        }

        //
        // Protected methods
        //

        protected override IDrawingElement CreateRectangle(IModelScene rep) {
            return rep.CreateCircularStatusGauge();
        }
        protected override Shape CreateObject(GraphicsContainer owner)
        {
            // Needs at least two collected points. Without chart settings the owner must be an
            // ObjectHost; otherwise it must be an ObjectView, which receives the settings.
            if (statusSettings == null)
            {
                return ((ObjectHost)owner).D(this.collectedPoints[0], this.collectedPoints[1]);
            }

            return ((ObjectView)owner).CreateGateObject(this.collectedPoints[0], this.collectedPoints[1], statusSettings);
        }
        /// <summary>
        /// The literals 0, 1 and 6 equal CircleGauge's default minimum, maximum and tick count.
        /// </summary>
        protected override void SetRectangleParams(IDrawingElement rect, double width, double height, double depth)
        {
            ((IDisplayGauge)rect).SetParameters(width, height, depth, 0, 1, 6, CircleGauge.DefaultLookIndex, 0);
        }
    }
}
