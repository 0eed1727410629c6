/*
 * Design tab for one experiment. The item owns an ExperimentManager built from the controller and
 * experiment. That manager feeds the view factory and serves as the tab's selection provider. The
 * manager is disposed when the view closes and is also disposed and detached when the item itself
 * is disposed.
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
/// Design view for experimentation.
/// </summary>
internal class ExperimentDesignItem : ExperimentItemBase
{
    private ExperimentManager _ctrl;

    public ExperimentDesignItem(ExperimentContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        this._ctrl = new ExperimentManager(services, experiment);
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public ExperimentManager GetDesignViewModel() => this._ctrl;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateExperimentDesignView(this._ctrl);

    protected override string ViewTitleFormat => LocalizedStrings.ExperimentDesignViewTitle();

    public override int ViewType => 0;

    public override ISelectionProvider ViewUI => this.GetDesignViewModel();

    public override bool OpenIfClosed => true;

    /// <summary>
    /// The manager is disposed only when the base accepts the close; when it refuses, the manager
    /// stays in use and false is returned.
    /// </summary>
    public override bool CheckCloseView(object viewId)
    {
        if (base.CheckCloseView(viewId))
        {
            this._ctrl.Dispose();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Detaches the manager from the experiment after disposing it, then nulls the field so a later
    /// Dispose call skips this block.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this._ctrl != null)
            {
                this._ctrl.Dispose();
                this._ctrl.DetachExperiment();
                this._ctrl = null!;
            }
        }

        base.Dispose(disposing);
    }
}
