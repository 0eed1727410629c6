/*
 * Pairs an enablement check with an action on the grid data view from GetGridDataViewForType9. The
 * command is enabled only when that view reports tables in the category, and executing it calls
 * ImportTablesInCategory on the same view. The null check in the update handler and the
 * null-conditional call in the execute handler both tolerate a missing view.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands.Tables
{
    internal class ClearAllTablesInCategoryCommand : CommandBase
    {
        public ClearAllTablesInCategoryCommand()
            : base(DorvetecCommand.ClearAllTablesInCategory)
        {
        }

        public override string ShortDescription => LocalizedStrings.ClearAllTablesInCategoryShortDescription();

        public override string LongDescription => LocalizedStrings.ClearAllTablesInCategoryLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => CanClearAllTablesInCategory;

        public override CommandItem.ExecuteHandler ExecuteHandler => ClearAllTablesInCategory;

        private void CanClearAllTablesInCategory(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // The cast requires any non-null view to be a TableSelectionControllerBase; a view of
            // another type makes it throw.
            TableSelectionControllerBase controller = (TableSelectionControllerBase)projectController.GetGridDataViewForType9();
            command.SetEnabled(controller != null && controller.HasTablesInCategory());
        }

        private void ClearAllTablesInCategory(CommandItem command)
        {
            ((TableSelectionControllerBase)command.GetCommandManager().GetContext().GetGridDataViewForType9())?.ImportTablesInCategory();
        }
    }
}
