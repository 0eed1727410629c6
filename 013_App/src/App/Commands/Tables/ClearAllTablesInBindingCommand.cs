/*
 * Enables a command only while the grid data view from GetGridDataViewForType9 has tables bound to
 * the active binding, and on execution has that view import those bound tables. The view is looked
 * up again on every update and every execute, so the command follows whatever project context the
 * command manager holds at that moment.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands.Tables
{
    internal class ClearAllTablesInBindingCommand : CommandBase
    {
        public ClearAllTablesInBindingCommand()
            : base(DorvetecCommand.ClearAllTablesInActiveBinding)
        {
        }

        public override string ShortDescription => LocalizedStrings.ClearAllTablesInActiveBindingShortDescription();

        public override string LongDescription => LocalizedStrings.ClearAllTablesInActiveBindingLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => CanClearAllTablesInBinding;

        public override CommandItem.ExecuteHandler ExecuteHandler => ClearAllTablesInBinding;

        private void CanClearAllTablesInBinding(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            TableSelectionControllerBase controller = (TableSelectionControllerBase)projectController.GetGridDataViewForType9();
            command.SetEnabled(controller != null && controller.HasTablesBoundToBinding());
        }

        /// <summary>
        /// If no view is returned, the null-conditional call skips the import silently.
        /// </summary>
        private void ClearAllTablesInBinding(CommandItem command)
        {
            ((TableSelectionControllerBase)command.GetCommandManager().GetContext().GetGridDataViewForType9())?.ImportTablesBoundToBinding();
        }
    }
}
