namespace Materials;
using System.Collections.Generic;
using AddInRegistry;
using Bindings;
public interface IPolylineRenderer : Bindings.IPolylineRenderer, IAddInAccessor
{
    /// <summary>
    /// Color and width are both unsigned integers.
    /// </summary>
    void DrawPolyline(IList<AldaLix.Vector3> points, uint color, uint width);
}
