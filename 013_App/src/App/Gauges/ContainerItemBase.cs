/*
 * Abstract base for view containers that may nest under another ExperimentViewItem, each using the
 * Option1 layout.
 */
using AgentModel;
using Commands;

namespace App.Gauges;

/// <summary>
/// Base class for ExperimentContainer.
/// </summary>
internal abstract class ContainerItemBase : ExperimentViewItem
{
    public ContainerItemBase(ExperimentViewItem? parentViewContainer) : base(parentViewContainer)
    {
    }

    public override ViewContainerLayout ItemType => ViewContainerLayout.Option1;
}
