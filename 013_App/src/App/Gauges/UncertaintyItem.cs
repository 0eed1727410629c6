/*
 * Input uncertainty tab under the analysis container. It wraps an InputUncertaintyViewModel that
 * backs both the factory's view and the selection provider.
 */
using AgentModel;
using App.Adapters2;
using App.Containers;
using App.Experimentation;
using App.ListViews;
using Commands;
using Editing;
using App.Support2;

namespace App.Gauges;

/// <summary>
/// InputUncertainty tab in experimentation.
/// </summary>
internal class UncertaintyItem : ExperimentItemBase
{
    private InputUncertaintyViewModel _ctrl;

    public UncertaintyItem(AnalysisContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        // The view model subscribes to the experiment's list, state, content and replication
        // events and selects the first scenario as soon as it is built.
        this._ctrl = new InputUncertaintyViewModel(services, experiment);
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public InputUncertaintyViewModel GetUncertaintyView() => this._ctrl;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateExperimentInputUncertaintyView(this._ctrl);

    protected override string ViewTitleFormat => LocalizedStrings.SampleSizeErrorViewTitle;

    public override int ViewType => 9;

    public override ISelectionProvider ViewUI => this.GetUncertaintyView();
}
