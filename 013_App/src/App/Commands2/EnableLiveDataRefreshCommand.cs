/*
 * Controls continuous reloading for the current dashboard report during a run. Visibility and
 * availability both follow the engine's ar() flag, and enablement follows the report's
 * ShouldAllowContinuousReloadOnRun. The current value and the toggle both use the report's active
 * state.
 */
using App.Adapters;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class EnableLiveDataRefreshCommand : CommandBase
    {
        public EnableLiveDataRefreshCommand()
            : base(DorvetecCommand.EnableLiveDataRefreshForDashboardReport)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => QueryLiveDataRefresh;

        public override CommandItem.ExecuteHandler ExecuteHandler => ToggleLiveDataRefresh;

        public override string ShortDescription => "(INTERNAL ONLY) Enables continuous data refresh";

        public override string LongDescription => "(INTERNAL ONLY) If enabled, the dashboard will continously refresh its data from the model during the interactive run.";

        private void QueryLiveDataRefresh(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            bool shown;
            // The assignment inside the call stores the flag in shown, so ar() is called once for
            // both visibility and availability.
            command.SetVisible(shown = projectController.GetEngine().ar());
            command.SetAvailable(shown);
            // With no current report, the ?? false fallbacks leave the command disabled and
            // unchecked.
            command.SetEnabled(projectController.CurrentPivotTable()?.ShouldAllowContinuousReloadOnRun ?? false);
            command.SetCurrentValue(projectController.CurrentPivotTable()?.IsActive() ?? false);
        }

        private void ToggleLiveDataRefresh(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            DashboardReportBase report = projectController.CurrentPivotTable();
            if (report != null)
            {
                // Flips the active state by calling SetActive directly on the report rather than
                // through ChangeValue; with no report, nothing happens.
                report.SetActive(!report.IsActive());
            }
        }
    }
}
