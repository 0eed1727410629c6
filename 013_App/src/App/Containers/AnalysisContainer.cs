using App.Gauges;
using Editing;
using App.Support2;

namespace App.Containers;

/// <summary>
/// Container for Input Uncertainty Analysis in the experiment view.
/// </summary>
internal class AnalysisContainer : ContainerItemBase
{
    /// <summary>
    /// The parent is the experiment container, so analysis views sit one level below it.
    /// </summary>
    public AnalysisContainer(ContainerItemBase ake) : base(ake)
    {
    }

    protected override string ViewTitleFormat => LocalizedStrings.InputAnalysisViewTitle();

    protected override string? ViewDescription => null;

    public override int ViewType => 7;
}
