/*
 * Response tab for one experiment. It owns an ExperimentResponseSource, which the view factory
 * plots from and which serves as the tab's selection provider. Disposing the item disposes that
 * source.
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
/// Response editing tab in experimentation.
/// </summary>
internal class ExperimentResponseItem : ExperimentItemBase
{
    private ExperimentResponseSource _ctrl;

    public ExperimentResponseItem(ExperimentContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        this._ctrl = new ExperimentResponseSource(services, experiment) { };
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public ExperimentResponseSource GetResponseView() => this._ctrl;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateExperimentResponseView(this._ctrl);

    protected override string ViewTitleFormat => LocalizedStrings.ExperimentResponseViewTitle();

    public override int ViewType => 6;

    public override ISelectionProvider ViewUI => this.GetResponseView();

    /// <summary>
    /// The source's Dispose clears its scenario-order view, so ApplyLines calls made after disposal
    /// do nothing; nulling the field keeps a repeated Dispose from reaching the source again.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this._ctrl != null)
            {
                this._ctrl.Dispose();
                this._ctrl = null!;
            }
        }

        base.Dispose(disposing);
    }
}
