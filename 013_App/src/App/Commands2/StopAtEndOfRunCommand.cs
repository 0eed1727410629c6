/*
 * Reflects and toggles the StopAtEndOfRun setting of the runner from r(), gated by the engine's
 * BF() flag. Update makes the command disabled and unavailable when BF() is false, and disabled
 * when there is no runner. Otherwise it enables the command with the setting as its current value.
 * Execution flips the setting through HUX.ChangeValue.
 */
using AddInRegistry;
using App.Diagnostics;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class StopAtEndOfRunCommand : CommandBase
    {
        public StopAtEndOfRunCommand()
            : base(DorvetecCommand.StopAtEndOfRun)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => QueryStopAtEndOfRun;

        public override CommandItem.ExecuteHandler ExecuteHandler => StopAtEndOfRun;

        public override string ShortDescription => LocalizedStrings.StopAtEndOfRunShortDescription;

        public override string LongDescription => LocalizedStrings.StopAtEndOfRunLongDescription;

        private void QueryStopAtEndOfRun(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            if (!projectController.GetEngine().BF())
            {
                command.SetEnabled(false);
                command.SetAvailable(false);
                return;
            }
            // Enablement is set from the runner check here and then set again in each branch
            // below, ending disabled with no runner and enabled with one.
            ExperimentRunner runner = projectController.r();
            command.SetEnabled(runner != null);
            if (runner == null)
            {
                command.SetEnabled(false);
                return;
            }
            command.SetEnabled(true);
            command.SetCurrentValue(runner.GetSettings().StopAtEndOfRun);
        }

        private void StopAtEndOfRun(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            if (!projectController.GetEngine().BF())
            {
                return;
            }
            ExperimentRunner runner = projectController.r();
            if (runner != null)
            {
                // The old value and its negation are both read from the same settings object
                // before the call, and the lambda is the only write to StopAtEndOfRun here.
                projectController.GetProjectContext().HUX.ChangeValue(runner.GetSettings(), "Stop At End Of Run", runner.GetSettings().StopAtEndOfRun, !runner.GetSettings().StopAtEndOfRun, (DateParser settings, bool enabled) =>
                {
                    settings.StopAtEndOfRun = enabled;
                });
            }
        }
    }
}
