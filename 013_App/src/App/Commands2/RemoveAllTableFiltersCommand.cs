/*
 * Enables the command only while the view returned by GetGridDataViewForType9 has a non-empty ak()
 * collection. On execution, it calls RefreshViewState(true) on that view as a
 * TableSelectionControllerBase.
 */
using Commands;
using App.Commands.Tables;
using App.Support2;

namespace App.Commands2
{
    class RemoveAllTableFiltersCommand : CommandBase
    {
        public RemoveAllTableFiltersCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RemoveAllTableFilters)
        {
        }

        public override string ShortDescription
            => LocalizedStrings.Kx();

        public override string LongDescription
            => LocalizedStrings.KX();

        /// <summary>
        /// When no view is returned, the lifted comparison null &gt; 0 is false, so the command is
        /// disabled.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            item.SetEnabled(item.GetCommandManager().GetContext().GetGridDataViewForType9()?.ak().Count > 0);

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.RefreshViewState(true);
    }
}
