/*
 * Acts on the selected table of the grid data view from GetGridDataViewForType9. Enablement
 * follows CanImportSelectedTable, and execution calls ImportSelectedTableNow. With no view, the
 * command is disabled and execution does nothing.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands.Tables
{
    internal class ClearCurrentTableCommand : CommandBase
    {
        public ClearCurrentTableCommand()
            : base(DorvetecCommand.ClearCurrentTable)
        {
        }

        public override string ShortDescription => LocalizedStrings.ClearCurrentTableShortDescription();

        public override string LongDescription => LocalizedStrings.ClearCurrentTableLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => CanClearCurrentTable;

        public override CommandItem.ExecuteHandler ExecuteHandler => ClearCurrentTable;

        /// <summary>
        /// Runs whenever the framework refreshes command state. Both conditions must hold, and the
        /// second is skipped when the view is null, so a missing view never reaches
        /// CanImportSelectedTable.
        /// </summary>
        private void CanClearCurrentTable(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            TableSelectionControllerBase controller = (TableSelectionControllerBase)projectController.GetGridDataViewForType9();
            command.SetEnabled(controller != null && controller.CanImportSelectedTable());
        }

        private void ClearCurrentTable(CommandItem command)
        {
            ((TableSelectionControllerBase)command.GetCommandManager().GetContext().GetGridDataViewForType9())?.ImportSelectedTableNow();
        }
    }
}
