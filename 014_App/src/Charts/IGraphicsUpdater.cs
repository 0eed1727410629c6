using Destination = App.Facility.ObjectRunSpace;
namespace Displays;
using Display;
using ModelElements;
using Layout;
using DisplayObjectBase = AgentPopulations.ChangeKind;
internal interface IDisplayUpdater : IGraphicsNode
{
    /// <summary>
    /// Rebuilds graphics from selection, placement, destination, layout and display state together.
    /// </summary>
    void UpdateGraphics(SelectionShape shape, IDisplayContext host, DisplayObjectBase context, AldaLix.Vector3 location, IObjectPlacement placement, Destination destination, ILayoutInfo layout, DisplayState state);
}
