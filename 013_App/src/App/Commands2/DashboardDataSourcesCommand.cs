/*
 * Offers a dialog for choosing which dashboard data sources of the active run are used, and
 * applies the choice as an undoable edit. The update handler enables the command only when there
 * is an active run whose engine has dashboards. On execute, every data-source name becomes a
 * checkbox entry, ticked if it is currently selected. When the user confirms, the ticked names
 * replace the selection through a SetTagsCommand run by the project's undo manager.
 */
using System.Linq;
using AgentStatistics;
using App.EditHelpers;
using App.Support2;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;
using DashboardDataSourceEntry = Dorvetec.Subdermal.Commands.DashboardDataSourceEntry;

namespace App.Commands2
{
    internal class DashboardDataSourcesCommand : CommandBase
    {
        public DashboardDataSourcesCommand() : base(DorvetecCommand.SetAdditionalDashboardDataSources) { }

        public override string LongDescription => LocalizedStrings.SetAdditionalDashboardDatasourcesLongDescription;

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            ctx.SetEnabled(false);
            ProjectController controller = ctx.GetCommandManager().GetController();
            if (controller.ActiveRun != null)
            {
                if (controller.GetEngine().HasDashboards())
                {
                    ctx.SetEnabled(true);
                }
            }
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();

            if (controller.ActiveRun != null)
            {
                // Build a list of all the last dashboard data sources and determine which are enabled
                DashboardDataStore lastSet = controller.ActiveRun.GetDashboardDataStore(ExperimentRunner.SectionKind.Dashboards);
                System.Collections.Generic.IEnumerable<string> allDataSources = lastSet.GetDataSourceNames();
                // A set, so each per-name Contains test below is a hash lookup; a name listed
                // twice in the selection counts once.
                System.Collections.Generic.HashSet<string> usedDataSources = new System.Collections.Generic.HashSet<string>(lastSet.GetSelectedDataSourceNames());

                System.Collections.Generic.List<DashboardDataSourceEntry> d = allDataSources.Select(s => new DashboardDataSourceEntry(usedDataSources.Contains(s), s)).ToList();

                // A missing host window makes the ?. chain yield null, which is not == true, so
                // that case behaves like Cancel.
                bool isOk = controller.GetHostWindow()?.PromptWithDataList(d, LocalizedStrings.SetAdditionalDashboardDatasourcesTitle, LocalizedStrings.SetAdditionalDashboardDatasourcesPrompt, false, false) == true;

                if (isOk)
                {
                    // The dialog works on the list d itself, so the Enabled flags read here are
                    // the user's choices, and entry order follows GetDataSourceNames.
                    System.Collections.Generic.List<string> result = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(d, entry => entry.Enabled),
                        entry => entry.Description));

                    // The current selection is passed as the value to restore on undo. It is still
                    // the old selection, because nothing has changed it before this point.
                    IUndoableAction undoableCmd = new SetTagsCommand(lastSet, result, lastSet.GetSelectedDataSourceNames());
                    controller.GetProjectContext().UndoManager.Execute(undoableCmd);
                }
            }
        };
    }
}
