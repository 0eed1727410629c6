/*
 * Abstract base for experiment tabs that sit under an ExperimentViewItem parent; every subclass
 * gets the Option1 layout unless it overrides ItemType.
 */
using App.Drawing;
using Commands;

namespace AgentModel;

/// <summary>
/// Base Experiment UI view.
/// </summary>
internal abstract class ExperimentItemBase : ItemBase
{
    public ExperimentItemBase(ExperimentViewItem parentViewContainer) : base(parentViewContainer)
    {
    }

    public override ViewContainerLayout ItemType => ViewContainerLayout.Option1;
}
