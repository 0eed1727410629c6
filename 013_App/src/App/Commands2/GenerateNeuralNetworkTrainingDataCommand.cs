using App.Collections;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>
    /// This command generates training data for a neural network model.
    /// </summary>
    class GenerateNeuralNetworkTrainingDataCommand : CommandBase
    {
        /// <summary>Create an instance of the command.</summary>
        public GenerateNeuralNetworkTrainingDataCommand() : base(DorvetecCommand.GenerateNeuralNetworkModelTrainingData)
        {
        }

        /// <summary>The command long description.</summary>
        public override string LongDescription => LocalizedStrings.GenerateNeuralNetworkModelTrainingData_LongDescription();

        /// <summary>Handler for updating the menu.</summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    var model = context.GetCommandManager().GetController();
                    // Needs training data and a simulation time that is a number; a NaN time keeps
                    // the command disabled.
                    context.SetEnabled(model.HasModelTrainingData() && double.IsNaN(NumericUtils.GetSimulationTime(model.ActiveRun)) == false);
                };
            }
        }

        /// <summary>Handle the command when executed.</summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return context =>
                {
                    var model = context.GetCommandManager().GetController();
                    // Generation runs on the controller; this command only triggers it.
                    model.GenerateNeuralNetworkTrainingData();
                };
            }
        }
    }
}
