/*
 * Input sensitivity tab, placed under the analysis container rather than the experiment container.
 * It wraps an ExperimentSensitivity that backs both the factory's view and the selection provider.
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
/// InputSensitivity tab in experimentation.
/// </summary>
internal class SensitivityItem : ExperimentItemBase
{
    private ExperimentSensitivity _ctrl;

    /// <summary>
    /// The parent must be an AnalysisContainer, which in ExperimentViewSet is nested under the
    /// experiment's ExperimentContainer.
    /// </summary>
    public SensitivityItem(AnalysisContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        this._ctrl = new ExperimentSensitivity(services, experiment);
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public ExperimentSensitivity GetSensitivityView() => this._ctrl;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateExperimentInputSensitivityView(this._ctrl);

    protected override string ViewTitleFormat => LocalizedStrings.InputSensitivityViewTitle();

    public override int ViewType => 8;

    public override ISelectionProvider ViewUI => this.GetSensitivityView();
}
