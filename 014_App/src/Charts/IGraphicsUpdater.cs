using Destination = App.Facility.ObjectRunSpace;
namespace Charts;
using Display;
using Bindings;
using ModelElements;
using Layout;
using DisplayObjectBase = AgentPopulations.ChangeKind;
internal interface IGraphicsUpdater : IGraphicsNode
{
    /// <summary>
    /// Rebuilds graphics from selection, placement, destination, layout and display state together.
    /// </summary>
    void UpdateGraphics(SelectionShape shape, IDisplayContext host, DisplayObjectBase context, AldaLix.Vector3 location, IObjectPlacement placement, Destination destination, ILayoutInfo layout, DisplayState state);
}
