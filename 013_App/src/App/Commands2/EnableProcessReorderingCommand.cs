/*
 * Shows and toggles the suspended state of the facility model behind the current step-set panel,
 * then calls RefreshProcesses on the panel's document. The command is enabled only while a panel
 * exists, and both handlers also tolerate a null project controller.
 */
using App.Facility;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class EnableProcessReorderingCommand : CommandBase
    {
        public EnableProcessReorderingCommand()
            : base(DorvetecCommand.EnableProcessReordering)
        {
        }

        public override string LongDescription => LocalizedStrings.EnableProcessReordering_LongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => QueryProcessReordering;

        public override CommandItem.ExecuteHandler ExecuteHandler => ToggleProcessReordering;

        private void QueryProcessReordering(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetEnabled(projectController?.CurrentStepSetPanel() != null);
            // With no panel, the null-conditional chain yields null, so the current value is set
            // to null rather than false.
            command.SetCurrentValue(projectController?.CurrentStepSetPanel()?.Document.Model.GetSuspended());
        }

        private void ToggleProcessReordering(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            if (projectController?.CurrentStepSetPanel() != null)
            {
                FacilityModel facility = projectController.CurrentStepSetPanel().Document.Model;
                // Reads and writes the same model, so each execution inverts the current suspended
                // state before the refresh runs.
                facility.SetSuspended(!facility.GetSuspended());
                projectController.CurrentStepSetPanel().Document.RefreshProcesses();
            }
        }
    }
}
