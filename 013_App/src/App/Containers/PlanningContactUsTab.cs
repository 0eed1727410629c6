/*
 * Hosts the contact-us view as a tab. The constructor builds one PlanningContactUsUi from the
 * given container and controller. That same instance is passed to the view factory when the view
 * is created and is also returned as the tab's selection provider.
 */
using AgentModel;
using App.Caching;
using App.Gauges;
using App.ListViews;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Containers;

internal class PlanningContactUsTab :
    ItemViewBase
{
    private readonly ProjectController controller;
    private readonly PlanningContactUsUi viewUi;
        
    /// <summary>
    /// The same controller is stored here and handed to the UI object, so the tab and its UI share
    /// one controller.
    /// </summary>
    public PlanningContactUsTab(ViewHostBase viewHost, ProjectController projectController, ExperimentRunner contactLogContainer) : 
        base(viewHost)
    {
        controller = projectController;

        viewUi =
            new PlanningContactUsUi(
                contactLogContainer,
                projectController);
    }

    public PlanningContactUsUi GetViewUi() =>
        viewUi;

    protected override object CreateViewUsing(IViewFactory viewFactory) =>
        viewFactory.CreatePlanningContactUsView(viewUi);
       
    protected override string ViewTitleFormat =>
        global::App.Support2.LocalizedStrings.jR();

    // As the other tabs of the view factory, the tab has no description text.
    protected override string ViewDescription =>
        null;

    public override int ViewType =>
        32;

    public override ISelectionProvider ViewUI =>
        viewUi;
}
