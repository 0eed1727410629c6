/*
 * Two table report controllers that differ only in the ResourceConstraints member that answers
 * data requests and the status command they report; constructors pass their arguments straight to
 * the base class.
 */
namespace App.Elements2
{
    internal class InteractiveResultsStatusView : global::App.Caching.TableReportController
    {
        public InteractiveResultsStatusView(global::Commands.ProjectController projectController, AddInRegistry.ExperimentRunner runner) : base(projectController, runner) { }

        /// <summary>
        /// Each name is looked up through ResourceConstraints().b; PlanResultsStatusView uses C
        /// instead.
        /// </summary>
        public override object GetData(string name)
        {
            return reportModel.ResourceConstraints().b(name);
        }

        /// <summary>
        /// Ties this view to the InteractiveResultsStatus command.
        /// </summary>
        public override Dorvetec.Subdermal.DorvetecCommand StatusCommand
        {
            get { return Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus; }
        }
    }

    internal class PlanResultsStatusView : global::App.Caching.TableReportController
    {
        public PlanResultsStatusView(global::Commands.ProjectController projectController, AddInRegistry.ExperimentRunner runner) : base(projectController, runner) { }

        public override object GetData(string name)
        {
            // Same lookup shape as the interactive view, routed through C.
            return reportModel.ResourceConstraints().C(name);
        }

        /// <summary>
        /// Ties this view to the PlanResultsStatus command.
        /// </summary>
        public override Dorvetec.Subdermal.DorvetecCommand StatusCommand
        {
            get { return Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus; }
        }
    }
}
