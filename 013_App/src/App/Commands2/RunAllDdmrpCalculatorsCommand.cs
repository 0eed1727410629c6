/*
 * Runs four table calculators in one command against the view from GetGridDataViewForType9.
 * Availability comes from the engine's BN(). While the item is available, it is enabled when at
 * least one of the four ShouldAutoImport checks holds.
 */
using Commands;
using App.Commands.Tables;
using App.Support2;

namespace App.Commands2
{
    class RunAllDdmrpCalculatorsCommand : CommandBase
    {
        public RunAllDdmrpCalculatorsCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunAllDdmrpCalculators)
        {
        }

        public override string LongDescription
            => LocalizedStrings.LI();

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                item.SetAvailable(item.GetCommandManager().GetContext().GetEngine().BN());

                if (item.IsAvailable())
                {
                    // Each check fetches and casts the view again; == true maps a missing view to
                    // false, so with no view the command is disabled.
                    item.SetEnabled(((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportAverageDailyUsage() == true ||
                         ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportDecoupledLeadTimes() == true ||
                         ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportBufferZoneSizes() == true ||
                         ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportQualifiedSpikeDemand() == true);
                }
            };

        /// <summary>
        /// Execution runs all four imports in the order average daily usage, decoupled lead times,
        /// buffer zone sizes, qualified spike demand, whichever check enabled the command. For
        /// example, if only the buffer zone check is true, all four imports still run.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            {
                ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9()).AutoImportAverageDailyUsage();
                ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9()).AutoImportDecoupledLeadTimes();
                ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9()).AutoImportBufferZoneSizes();
                ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9()).AutoImportQualifiedSpikeDemand();
            };
    }
}
