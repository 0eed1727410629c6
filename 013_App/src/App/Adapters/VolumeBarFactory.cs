/*
 * Builds stacked-bar graphics by overriding GraphicCollector hooks: it takes a stacked-bar
 * rectangle from the scene, builds a bar object from two collected points and binds it to
 * "Entity.Volume", then sizes the rectangle with StackedBarObject defaults. Whether chart settings
 * were supplied decides which container type creates the bar.
 */
using App.Drawing;
using App.Tokens;
using App.Gauges;
using App.ModelHelper;
using AgentModel;
using Presentation;
using Displays;

namespace App.Adapters
{
    /// <summary>
    ///     3D behavior of Container-like statuses
    /// </summary>
    internal class VolumeBarFactory : GraphicCollector
    {
        /// <summary>
        /// This is null when the single-argument constructor is used, and CreateObject then takes
        /// the branch without settings.
        /// </summary>
        private readonly ChartSettings _subscribeLookupTable;

        public VolumeBarFactory(GraphicsContainer aDrawingFacade) : base(aDrawingFacade)
        {
        }

        public VolumeBarFactory(GraphicsContainer aDrawingFacade, ChartSettings subscribeLookupTable)
            : base(aDrawingFacade)
        {
            _subscribeLookupTable = subscribeLookupTable;
        }

        protected override IDrawingElement CreateRectangle(IModelScene dc)
        {
            return (dc.CreateStatusStackedBar());
        }

        protected override Shape CreateObject(GraphicsContainer dc)
        {
            StackedBarObject columns = null;

            // Both branches read collectedPoints[0] and [1], so at least two points must be
            // collected. The cast through object throws if dc is not the expected container type.
            if (_subscribeLookupTable == null)
                columns = ((ObjectHost)(object)dc).E(collectedPoints[0], collectedPoints[1]);
            else
                columns = ((ObjectView)(object)dc).CreateStripObject(collectedPoints[0], collectedPoints[1], _subscribeLookupTable);

            columns.SetExpression("Entity.Volume");
            return columns;
        }

        /// <summary>
        /// Only width, height and z vary here; shape, scale type and floor display always come from
        /// StackedBarObject defaults.
        /// </summary>
        protected override void SetRectangleParams(IDrawingElement rect, double width, double height, double z)
        {
            ((IDisplayStackedBar)(object)rect).SetParameters(width, height, z,
                StackedBarObject.DefaultShape,
                StackedBarObject.DefaultScaleType, StackedBarObject.DefaultFloorDisplayType);
        }
    }
}
