/*
 * Reflects and toggles the RealTimeClock setting of the runner from r(), gated first by the
 * engine's Bq() flag. The update handler marks the command disabled and unavailable when Bq() is
 * false, and disables it when there is no runner or the runner's state rules out a change.
 * Otherwise it enables the command and shows the setting.
 */
using AddInRegistry;
using App.Diagnostics;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class EnableRealTimeClockCommand : CommandBase
    {
        public EnableRealTimeClockCommand()
            : base(DorvetecCommand.EnableRealTimeClock)
        {
        }

        public override string LongDescription => LocalizedStrings.EnableRealTimeClock_LongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => QueryRealTimeClock;

        public override CommandItem.ExecuteHandler ExecuteHandler => EnableRealTimeClock;

        private void QueryRealTimeClock(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            if (!projectController.GetEngine().Bq())
            {
                command.SetEnabled(false);
                command.SetAvailable(false);
                return;
            }
            ExperimentRunner runner = projectController.r();
            if (runner == null)
            {
                command.SetEnabled(false);
                return;
            }
            // Disabled only when Be() is true, CanContinue() is false, and the run is not
            // interactive with animation on. For example, Be() true, CanContinue() false,
            // interactive mode and animation enabled leaves the command enabled.
            if (runner.Be() && !runner.CanContinue() && (runner.ActiveModel?.GetRunMode() != ExperimentRunner.RunMode.InteractiveMode || !runner.AnimationEnabled))
            {
                command.SetEnabled(false);
                return;
            }
            command.SetEnabled(true);
            command.SetCurrentValue(runner.GetSettings().RealTimeClock);
        }

        private void EnableRealTimeClock(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // Execution repeats the Bq() gate, so the setting cannot change through this handler
            // while the flag is false.
            if (!projectController.GetEngine().Bq())
            {
                return;
            }
            ExperimentRunner runner = projectController.r();
            if (runner != null)
            {
                projectController.GetProjectContext().HUX.ChangeValue(runner.GetSettings(), "Real Time Clock", runner.GetSettings().RealTimeClock, !runner.GetSettings().RealTimeClock, (DateParser settings, bool enabled) =>
                {
                    settings.RealTimeClock = enabled;
                });
            }
        }
    }
}
