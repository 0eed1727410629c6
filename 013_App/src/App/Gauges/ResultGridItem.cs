/*
 * Results grid tab for one experiment. It wraps an ExperimentResultSource, which feeds the
 * pivot-grid view and is the tab's selection provider.
 */
using AgentModel;
using App.Containers;
using App.Drawing;
using App.Experimentation;
using App.ListViews;
using Commands;
using Editing;
using App.Support2;

namespace App.Gauges;

/// <summary>
/// Output statistics editing tab in experimentation.
/// </summary>
internal class ResultGridItem : ExperimentItemBase
{
    private ExperimentResultSource _ctrl;

    public ResultGridItem(ExperimentContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        // Only the experiment is passed on; the source reads its statistics summaries and shows
        // the time period column when any summary has one.
        this._ctrl = new ExperimentResultSource(experiment) { };
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public ExperimentResultSource GetResultGridView() => this._ctrl;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateExperimentResultGridView(this._ctrl);

    protected override string ViewTitleFormat => LocalizedStrings.ExperimentResultsViewTitle();

    public override int ViewType => 5;

    public override ISelectionProvider ViewUI => this.GetResultGridView();
}
