/*
 * Supplies only an update handler: the command is enabled when the grid data view from
 * GetGridDataViewForType9 exists and has importable tables. ExecuteHandler is not overridden, so
 * it stays null as inherited from CommandBase.
 */
using App.Commands.Tables;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class ClearTableChoiceCommand : CommandBase
    {
        public ClearTableChoiceCommand()
            : base(DorvetecCommand.ClearTableChoice)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => CanClearTableChoice;

        private void CanClearTableChoice(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            TableSelectionControllerBase controller = (TableSelectionControllerBase)projectController.GetGridDataViewForType9();
            command.SetEnabled(controller != null && controller.HasImportableTables());
        }
    }
}
