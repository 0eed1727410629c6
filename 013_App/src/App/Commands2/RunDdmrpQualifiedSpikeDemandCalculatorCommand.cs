/*
 * Runs the qualified spike demand import on the view from GetGridDataViewForType9. Availability
 * comes from the engine's BN(). While the item is available, the command is enabled only when the
 * view exists and ShouldAutoImportQualifiedSpikeDemand returns true; ?? false turns a missing view
 * into disabled.
 */
using Commands;
using App.Commands.Tables;
using App.Support2;

namespace App.Commands2
{
    class RunDdmrpQualifiedSpikeDemandCalculatorCommand : CommandBase
    {
        public RunDdmrpQualifiedSpikeDemandCalculatorCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunDdmrpQualifiedSpikeDemandCalculator)
        {
        }

        public override string LongDescription
            => LocalizedStrings.Ln();

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                item.SetAvailable(item.GetCommandManager().GetContext().GetEngine().BN());

                // SetEnabled is called only while the item is available, so an unavailable item
                // keeps its earlier enabled state.
                if (item.IsAvailable())
                {
                    item.SetEnabled(((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportQualifiedSpikeDemand() ?? false);
                }
            };

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9()).AutoImportQualifiedSpikeDemand();
    }
}
