/*
 * Root container for an experiment's tabs, with view type 3 and container kind Option1.
 */
using App.Gauges;
using Commands;
using Editing;
using App.Support2;

namespace App.Containers;

/// <summary>
/// Container for experiment definition nodes in the view.
/// </summary>
internal class ExperimentContainer : ContainerItemBase
{
    /// <summary>
    /// A null parent makes this the top of the tree; AnalysisContainer takes this container as its
    /// own parent.
    /// </summary>
    public ExperimentContainer() : base(null)
    {
    }

    protected override string ViewTitleFormat => LocalizedStrings.ExperimentViewTitleFormat();

    protected override string? ViewDescription => null;

    public override int ViewType => 3;

    protected override ViewContainerKind ContainerType => ViewContainerKind.Option1;
}
