namespace Charts;
using Display;
using System.Collections.Generic;
using DisplayObjectBase = AgentPopulations.ChangeKind;
/// <summary>
/// A positionable display object with handles, a bounding box and a way to create a graphics
/// instance at a location.
/// </summary>
internal interface IDisplayObject : IPositionable
{
    void Delete(DisplayObjectBase context);
    List<Materials.IDisplayHandle> Handles { get; }
    IGraphicsNode CreateDisplayInstance(IDisplayContext displayContext, DisplayObjectBase context, GizmoMode mode, AldaLix.Vector3 location);
    AldaLix.AxisAlignedBox BoundingBox { get; }
}
