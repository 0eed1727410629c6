/*
 * Runs the average daily usage import on the view from GetGridDataViewForType9. Availability comes
 * from the engine's BN(). While the item is available, the command is enabled only when the view
 * exists and ShouldAutoImportAverageDailyUsage returns true; ?? false turns a missing view into
 * disabled.
 */
using Commands;
using App.Commands.Tables;
using App.Support2;

namespace App.Commands2
{
    class RunDdmrpAverageDailyUsageCalculatorCommand : CommandBase
    {
        public RunDdmrpAverageDailyUsageCalculatorCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunDdmrpAverageDailyUsageCalculator)
        {
        }

        public override string LongDescription
            => LocalizedStrings.LM();

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                item.SetAvailable(item.GetCommandManager().GetContext().GetEngine().BN());

                // SetEnabled is called only while the item is available, so an unavailable item
                // keeps its earlier enabled state.
                if (item.IsAvailable())
                {
                    item.SetEnabled(((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportAverageDailyUsage() ?? false);
                }
            };

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9()).AutoImportAverageDailyUsage();
    }
}
