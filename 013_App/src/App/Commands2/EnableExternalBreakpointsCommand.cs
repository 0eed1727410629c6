/*
 * Reflects and toggles the DUk flag of the project's active run. The update handler disables the
 * command unless a run exists, and otherwise shows DUk as its current value. The execute handler
 * flips DUk through HUX.ChangeValue on the project context.
 */
using AddInRegistry;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class EnableExternalBreakpointsCommand : CommandBase
    {
        public EnableExternalBreakpointsCommand()
            : base(DorvetecCommand.EnableExternalBreakpoints)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => QueryExternalBreakpoints;

        public override CommandItem.ExecuteHandler ExecuteHandler => EnableExternalBreakpoints;

        public override string ShortDescription => LocalizedStrings.EnableExternalBreakpoints_ShortDescription();

        public override string LongDescription => LocalizedStrings.EnableExternalBreakpoints_LongDescription();

        private void QueryExternalBreakpoints(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // The command starts disabled, so a missing run leaves it off without touching its
            // current value.
            command.SetEnabled(false);
            ExperimentRunner run = projectController.ActiveRun;
            if (run != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(run.DUk);
            }
        }

        private void EnableExternalBreakpoints(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            ExperimentRunner run = projectController.ActiveRun;
            if (run != null)
            {
                // ChangeValue receives the run, a label, the old value, the negated value and a
                // setter. Only the lambda assigns DUk, so the flag is written only when
                // ChangeValue invokes it.
                projectController.GetProjectContext().HUX.ChangeValue(run, "Enable External Breakpoints", run.DUk, !run.DUk, (runner, enabled) =>
                {
                    runner.DUk = enabled;
                });
            }
        }
    }
}
