/*
 * Run report tab for one experiment. It wraps an ExperimentReportSource built from the controller
 * and the experiment. That source backs the view the factory creates and also serves as the tab's
 * selection provider.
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
/// Run report view for experimentation.
/// </summary>
internal class ExperimentReportItem : ExperimentItemBase
{
    private ExperimentReportSource _ctrl;

    public ExperimentReportItem(ExperimentContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        // The report source reads the experiment's statistics summaries and takes its model from
        // the experiment's model document.
        this._ctrl = new ExperimentReportSource(services, experiment);
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public ExperimentReportSource GetReportView() => this._ctrl;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateExperimentReportView(this._ctrl);

    protected override string ViewTitleFormat => LocalizedStrings.ExperimentReportViewTitle();

    public override int ViewType => 4;

    public override ISelectionProvider ViewUI => this.GetReportView();
}
