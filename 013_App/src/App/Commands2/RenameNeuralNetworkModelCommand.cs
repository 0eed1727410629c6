/*
 * Enables the command under the same any-type model check that RemoveNeuralNetworkModelCommand
 * uses. On execution, it starts an in-place rename on the object that aE() returns from the
 * ActiveEditor2 editor.
 */
using Commands;
using App.Support2;

namespace App.Commands2
{
    class RenameNeuralNetworkModelCommand : CommandBase
    {
        public RenameNeuralNetworkModelCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RenameNeuralNetworkModel)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) => item.SetEnabled
                (item.GetCommandManager().GetContext().IsNeuralNetworkModelAvailable(Dorvetec.Subdermal.Commands.NeuralNetworkModelType.Any, false, false));

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            item.GetCommandManager().GetContext().ActiveEditor2().aE().BeginRenameItemInPlace();
    }
}
