/*
 * Enables its command when the grid data view from GetGridDataViewForType9 has at least one table.
 * On execution, it calls RefreshViewState(false) on that view cast to
 * TableSelectionControllerBase.
 */
using App.Commands.Tables;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class DisableAllTableFiltersCommand : CommandBase
    {
        public DisableAllTableFiltersCommand()
            : base(DorvetecCommand.DisableAllTableFilters)
        {
        }

        public override string ShortDescription => LocalizedStrings.DisableAllTableFiltersShortDescription();

        public override string LongDescription => LocalizedStrings.DisableAllTableFiltersLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => HasTableFilters;

        public override CommandItem.ExecuteHandler ExecuteHandler => DisableAllTableFilters;

        private void HasTableFilters(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // With no view the left side is a null int?, and null > 0 evaluates to false, so the
            // command is disabled; zero tables also disables it.
            command.SetEnabled(projectController.GetGridDataViewForType9()?.GetTables().Count > 0);
        }

        private void DisableAllTableFilters(CommandItem command)
        {
            ((TableSelectionControllerBase)command.GetCommandManager().GetContext().GetGridDataViewForType9())?.RefreshViewState(false);
        }
    }
}
