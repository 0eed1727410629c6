/*
 * Enables its command only when the project controller reports a neural network model available
 * for any model type, and on execution calls m() on the editor returned by ActiveEditor2.
 * ShortDescription is not overridden, so the base class supplies null for it.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class ClearNeuralNetworkTrainingDataCommand : CommandBase
    {
        public ClearNeuralNetworkTrainingDataCommand()
            : base(DorvetecCommand.ClearNeuralNetworkModelTrainingData)
        {
        }

        public override string LongDescription => LocalizedStrings.ClearNeuralNetworkModelTrainingDataLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => CanClearNeuralNetworkTrainingData;

        public override CommandItem.ExecuteHandler ExecuteHandler => ClearNeuralNetworkTrainingData;

        private void CanClearNeuralNetworkTrainingData(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // Enablement is exactly the boolean this call returns for the Any model type, with the
            // fixed flags true and false.
            command.SetEnabled(projectController.IsNeuralNetworkModelAvailable(Dorvetec.Subdermal.Commands.NeuralNetworkModelType.Any, true, false));
        }

        private void ClearNeuralNetworkTrainingData(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            projectController.ActiveEditor2().m();
        }
    }
}
