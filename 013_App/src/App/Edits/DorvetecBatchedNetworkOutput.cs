/*
 * Two checkable commands switch process-level and step-level tracing of the active run. Each
 * update handler disables its command unless a run is active, then reports the run's current flag
 * as the check state. Each execute handler records the flip through the undo manager's
 * ChangeValue, passing the old value, its negation and a setter, so the change is undoable under
 * the given label.
 */
using App.Support2;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;

namespace App.Edits
{
    internal class ToggleProcessLevelTraceCommand : CommandBase
    {
        public ToggleProcessLevelTraceCommand() : base(DorvetecCommand.ToggleUseProcessLevelTrace) { }

        public override string LongDescription => LocalizedStrings.ToggleUseProcessLevelTraceLongDescription();

        public override string ShortDescription => LocalizedStrings.ToggleUseProcessLevelTraceShortDescription();

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();
            // Disabled first, so the command stays off when there is no active run.
            ctx.SetEnabled(false);
            if (controller.ActiveRun != null)
            {
                ctx.SetEnabled(true);
                ctx.SetCurrentValue(controller.ActiveRun.UseProcessLevelTrace());
            }
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();
            // For example, with process tracing on, ChangeValue gets old value true and new value
            // false, and the setter lambda applies false through SetUseProcessLevelTrace.
            controller.GetProjectContext().UndoManager.ChangeValue<bool, ExperimentRunner>(controller.ActiveRun, "Trace Process Level", controller.ActiveRun.UseProcessLevelTrace(), !controller.ActiveRun.UseProcessLevelTrace(),
                (d, state) => d.SetUseProcessLevelTrace(state)
            );
        };
    }

    internal class ToggleStepLevelTraceCommand : CommandBase
    {
        public ToggleStepLevelTraceCommand() : base(DorvetecCommand.ToggleUseStepLevelTrace) { }

        public override string LongDescription => LocalizedStrings.ToggleUseStepLevelTraceLongDescription();

        public override string ShortDescription => LocalizedStrings.ToggleUseStepLevelTraceShortDescription();

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
          {
              ProjectController controller = ctx.GetCommandManager().GetController();
              ctx.SetEnabled(false);
              if (controller.ActiveRun != null)
              {
                  ctx.SetEnabled(true);
                  ctx.SetCurrentValue(controller.ActiveRun.UseStepLevelTrace());
              }
          };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();
            // Follows the same pattern as the process-level toggle, using the step-level getter
            // and setter.
            controller.GetProjectContext().UndoManager.ChangeValue<bool, ExperimentRunner>(controller.ActiveRun, "Trace Step Level", controller.ActiveRun.UseStepLevelTrace(), !controller.ActiveRun.UseStepLevelTrace(),
                (d, state) => d.SetUseStepLevelTrace(state)
            );
        };
    }
}
