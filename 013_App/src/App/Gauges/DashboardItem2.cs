/*
 * Dashboard tab for one experiment. The constructor builds one InteractiveDashboard from the
 * project controller and the experiment. The view factory builds the view around that dashboard,
 * and the tab uses the same dashboard as its selection provider.
 */
using AgentModel;
using App.Adapters;
using App.Containers;
using App.Drawing;
using App.Experimentation;
using App.ListViews;
using Commands;
using Editing;
using App.Support2;

namespace App.Gauges;

/// <summary>
/// Dashboard view for custom dashboards in experimentation.
/// </summary>
internal class DashboardItem2 : ExperimentItemBase
{
    private ProjectController _services;
    protected DashboardReportBase dashboardView;

    public DashboardItem2(ExperimentContainer viewContainer, ProjectController services, Experiment2 experiment) : base(viewContainer)
    {
        this._services = services;
        // Built once per item, so the created view, GetDashboardView and ViewUI all refer to the
        // same dashboard.
        dashboardView = new InteractiveDashboard(services, experiment);
    }

    /// <summary>
    /// Gets the our control.
    /// </summary>
    public DashboardReportBase GetDashboardView() => this.dashboardView;

    protected override object CreateViewUsing(IViewFactory viewFactory) => viewFactory.CreateInteractiveDashboardReportView(this.dashboardView);

    protected override string ViewTitleFormat => LocalizedStrings.DashboardReportViewTitle();

    public override ISelectionProvider ViewUI => dashboardView;

    public override int ViewType => 10;
}
