using App.Support2;
using Commands;
using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands2
{
    /// <summary>
    /// This command exports a neural network model to an ONNX model file.
    /// </summary>
    class ExportNeuralNetworkToOnnxCommand : CommandBase
    {
        /// <summary>Create an instance of the command.</summary>
        public ExportNeuralNetworkToOnnxCommand() : base(DorvetecCommand.ExportNeuralNetworkModelToOnnx)
        {
        }

        /// <summary>The command long description.</summary>
        public override string LongDescription => LocalizedStrings.ExportNeuralNetworkModelToOnnx_LongDescription();

        /// <summary>Handler for updating the menu.</summary>
        public override CommandItem.UpdateHandler UpdateHandler
        {
            get
            {
                return context =>
                {
                    // Enabled only while the controller reports a neural network model of any type
                    // as available; the two flags are passed through unchanged.
                    context.SetEnabled(context.GetCommandManager().GetController().IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Any, false, true));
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
                    // The export itself, including any file prompt, is left to the active editor.
                    context.GetCommandManager().GetController().ActiveEditor2().ExportToOnnx();
                };
            }
        }
    }
}
