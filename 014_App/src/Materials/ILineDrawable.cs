/*
 * Declares a drawing element that extends the Displays polyline renderer and can also draw styled
 * lines along extrusion points and single quads.
 */
namespace Materials;
using EvlaRex;
using System.Collections.Generic;
using AddInRegistry;
using Displays;
using Layout;
using IAddInAccessor = App.ModelHelper.IDrawingElement;
/// <summary>
/// The base is written as Displays.IPolylineRenderer because inside namespace Materials the bare
/// name would resolve to Materials.IPolylineRenderer.
/// </summary>
internal interface ILineDrawable : Displays.IPolylineRenderer, IAddInAccessor
{
    /// <summary>
    /// Besides width, style and color, the caller supplies the elevation, the layer kind, start and
    /// end offsets, and whether the texture tiles.
    /// </summary>
    void DrawStyledLine(double lineWidth, LineStyle lineStyle, uint color, IList<App.Model2.Extrusion> points, double elevation, App.ModelHelper.ElementKind layer, double startOffset, double endOffset, bool tileTexture);
    void DrawQuad(AldaLix.Vector3 corner1, AldaLix.Vector3 corner2, AldaLix.Vector3 corner3, AldaLix.Vector3 corner4);
}
