/*
 * Extends the Displays interface of the same name with a method that draws a polyline from points,
 * a color and a width.
 */
namespace Materials;
using System.Collections.Generic;
using AddInRegistry;
using Displays;
using IAddInAccessor = App.ModelHelper.IDrawingElement;
internal interface IPolylineRenderer : Displays.IPolylineRenderer, IAddInAccessor
{
    void DrawPolyline(IList<AldaLix.Vector3> points, uint color, uint width);
}
