/*
 * Turns the points gathered by the base collector into an extrusion with a single surface, adds it
 * to the display manager's extrusions and returns the display for that surface.
 */
using System;
using AldaLix;
using App.Adapters;

namespace Commands
{
    internal class PolygonFactory : Displays.PointCollector3<App.Adapters.PolylineDisplayManager>
    {
        public PolygonFactory(App.Adapters.PolylineDisplayManager instance) : base(instance)
        {
        }

        /// <summary>
        /// ToArgb returns a signed int, and the cast reinterprets its bits, so an opaque color
        /// keeps alpha 0xFF in the top byte.
        /// </summary>
        protected override UInt32 DefaultForeColor => (UInt32)App.Model2.Extrusion.DefaultColor.ToArgb();

        protected override Double DefaultLineWidth => 0;

        public override App.Expressions.ILineStyled CreatePolygonObject(App.ModelHelper.IModelScene command) => command.CreatePolygon();

        public override Displays.IDisplayContainer CreateObject(App.Adapters.PolylineDisplayManager command)
        {
            var drawing = new App.Model2.Extrusion();
            var shape = new App.Model2.Extrusion.Surface2();
            drawing.GetSurfaces().Add(shape);
            // Points are copied in collection order, which sets the surface's vertex order.
            foreach (var point in this.collectedPoints)
            {
                shape.Add(App.ModelHelper.GeometryConverter.ToPointF(point));
            }
            command.Polylines.GetExtrusions().Add(drawing);
            return command.GetDisplay(shape);
        }
    }
}
