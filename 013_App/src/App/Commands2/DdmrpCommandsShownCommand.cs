/*
 * Computes only visibility for a group of Ddmrp commands, in two stages. It first uses the
 * engine's BN() flag, then, if the command is still visible, narrows it by the four auto-import
 * checks of the grid data view.
 */
using App.Commands.Tables;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class DdmrpCommandsShownCommand : CommandBase
    {
        public DdmrpCommandsShownCommand()
            : base(DorvetecCommand.DdmrpCommandsShown)
        {
        }
    
        public override CommandItem.UpdateHandler UpdateHandler => ShowDdmrpCommands;
    
        private void ShowDdmrpCommands(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetVisible(projectController.GetEngine().BN());
            // Example: BN() false hides the command and the view is never fetched. BN() true with
            // only ShouldAutoImportBufferZoneSizes true keeps it visible, because the or-chain
            // stops at the first true check.
            if (command.IsVisible())
            {
                TableSelectionControllerBase controller = (TableSelectionControllerBase)projectController.GetGridDataViewForType9();
                command.SetVisible(controller != null
                    && (controller.ShouldAutoImportAverageDailyUsage()
                        || controller.ShouldAutoImportDecoupledLeadTimes()
                        || controller.ShouldAutoImportBufferZoneSizes()
                        || controller.ShouldAutoImportQualifiedSpikeDemand()));
            }
        }
    }
}
