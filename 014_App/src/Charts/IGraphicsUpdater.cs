/*
 * Declares a display instance that refreshes its graphics from a single call carrying shape, host,
 * context, location, placement, destination, layout and state.
 */
using Destination = App.Facility.ObjectRunSpace;
namespace Displays;
using DisplayObjectBase = AgentPopulations.ChangeKind;
using SelectionShape = AgentPopulations.DisplayGroupKind;
using IDisplayContext = App.ModelHelper.IModelScene;
using ILayoutInfo = AgentPopulations.PlacementContext;
using DisplayState = AgentPopulations.AnimationTarget;
using IGraphicsNode = AgentPopulations.IDisplayInstance;
internal interface IDisplayUpdater : IGraphicsNode
{
    /// <summary>
    /// The parameter types come from the aliases above; for example, SelectionShape is
    /// AgentPopulations.DisplayGroupKind and DisplayState is AgentPopulations.AnimationTarget.
    /// </summary>
    void UpdateGraphics(SelectionShape shape, IDisplayContext host, DisplayObjectBase context, AldaLix.Vector3 location, IDisplayTransform placement, Destination destination, ILayoutInfo layout, DisplayState state);
}
