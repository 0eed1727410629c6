/*
 * Runs the buffer zone sizes import on the view from GetGridDataViewForType9. Availability comes
 * from the engine's BN(). While the item is available, the command is enabled only when the view
 * exists and ShouldAutoImportBufferZoneSizes returns true; ?? false turns a missing view into
 * disabled.
 */
using Commands;
using App.Commands.Tables;
using App.Support2;

namespace App.Commands2
{
    class RunDdmrpBufferZoneSizesCalculatorCommand : CommandBase
    {
        public RunDdmrpBufferZoneSizesCalculatorCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunDdmrpBufferZoneSizesCalculator)
        {
        }

        public override string LongDescription
            => LocalizedStrings.Lm();

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                item.SetAvailable(item.GetCommandManager().GetContext().GetEngine().BN());

                if (item.IsAvailable())
                {
                    item.SetEnabled(((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.ShouldAutoImportBufferZoneSizes() ?? false);
                }
            };

        /// <summary>
        /// Here ?. turns execution into a no-op when no view is returned.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            ((TableSelectionControllerBase)item.GetCommandManager().GetContext().GetGridDataViewForType9())?.AutoImportBufferZoneSizes();
    }
}
