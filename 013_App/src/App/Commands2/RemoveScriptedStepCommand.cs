/*
 * Enables the command when an active selection set exists and its ad() returns non-null, and on
 * execution calls Q() on that set. With no active selection set, the command is disabled and
 * execution does nothing.
 */
using Commands;
using App.Support2;

namespace App.Commands2
{
    class RemoveScriptedStepCommand : CommandBase
    {
        public RemoveScriptedStepCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RemoveScriptedStep)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) => item.SetEnabled
                (item.GetCommandManager().GetContext().ActiveSelectionSet?.ad() != null);

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            item.GetCommandManager().GetContext().ActiveSelectionSet?.Q();
    }
}
