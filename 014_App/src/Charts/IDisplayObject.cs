/*
 * Declares a positioned display container that can be deleted in a context, exposes link-node
 * handles and a bounding box, and creates display instances.
 */
namespace Displays;
using AgentPopulations;
using System.Collections.Generic;
using DisplayObjectBase = AgentPopulations.ChangeKind;
internal interface IDisplayContainer : IPositionedObject
{
    void Delete(DisplayObjectBase context);
    List<App.Drawing.ILinkNode> Handles { get; }
    /// <summary>
    /// Takes a scene, a context, a role and a location.
    /// </summary>
    IDisplayInstance CreateDisplayInstance(App.ModelHelper.IModelScene displayContext, DisplayObjectBase context, DisplayRole mode, AldaLix.Vector3 location);
    AldaLix.AxisAlignedBox BoundingBox { get; }
}
