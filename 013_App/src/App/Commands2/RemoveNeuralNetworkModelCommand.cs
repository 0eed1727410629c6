/*
 * Enables the command when IsNeuralNetworkModelAvailable reports a model of type Any, with both
 * flags false. On execution, it calls L() on the editor returned by ActiveEditor2.
 */
using Commands;
using App.Support2;

namespace App.Commands2
{
    class RemoveNeuralNetworkModelCommand : CommandBase
    {
        public RemoveNeuralNetworkModelCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RemoveNeuralNetworkModel)
        {
        }

        public override string LongDescription
            => LocalizedStrings.kb();

        /// <summary>
        /// RenameNeuralNetworkModelCommand uses the same availability check with the same
        /// arguments.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            item.SetEnabled(item.GetCommandManager().GetContext()
                .IsNeuralNetworkModelAvailable(Dorvetec.Subdermal.Commands.NeuralNetworkModelType.Any, false, false));

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            item.GetCommandManager().GetContext().ActiveEditor2().L();
    }
}
