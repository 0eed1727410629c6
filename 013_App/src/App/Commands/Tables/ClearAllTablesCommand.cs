/*
 * Wires a table command into the command framework. The update handler enables it only when the
 * grid data view from GetGridDataViewForType9 exists and reports importable tables. The execute
 * handler asks that view to import all importable tables. Both handlers fetch the view afresh from
 * the command manager's context on every call.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands.Tables
{
    internal class ClearAllTablesCommand : CommandBase
    {
        public ClearAllTablesCommand()
            : base(DorvetecCommand.ClearAllTables)
        {
        }

        public override string ShortDescription => LocalizedStrings.ClearAllTablesShortDescription();

        public override string LongDescription => LocalizedStrings.ClearAllTablesLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => CanClearAllTables;

        public override CommandItem.ExecuteHandler ExecuteHandler => ClearAllTables;

        private void CanClearAllTables(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // A null view passes through the cast as null, and the next line then disables the
            // command.
            TableSelectionControllerBase controller = (TableSelectionControllerBase)projectController.GetGridDataViewForType9();
            command.SetEnabled(controller != null && controller.HasImportableTables());
        }

        /// <summary>
        /// If no view is returned, the null-conditional call skips the import and execution does
        /// nothing.
        /// </summary>
        private void ClearAllTables(CommandItem command)
        {
            ((TableSelectionControllerBase)command.GetCommandManager().GetContext().GetGridDataViewForType9())?.ImportAllImportableTables();
        }
    }
}
