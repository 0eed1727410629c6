/*
 * Specializes the generic point collector for polygons: the preview is a polygon created by the
 * display scene, and finishing builds a polygon in the graphics container from the collected
 * points.
 */
using App.ModelHelper;
using App.Expressions;
using AldaLix;
using AgentPopulations;
using Displays;

namespace App.Model2
{
    internal class PolygonCollector : PointCollector3<GraphicsContainer>
    {
        public PolygonCollector(GraphicsContainer model) : base(model) { }

        public override ILineStyled CreatePolygonObject(IModelScene display)
        {
            return display.CreatePolygon();
        }

        public override IDisplayContainer CreateObject(GraphicsContainer model)
        {
            return model.CreatePolygon(collectedPoints);
        }
    }
}
