/*
 * Three commands act on the active editor's neural network model: training it, untraining it and
 * updating it from ONNX. Each command enables itself by calling IsNeuralNetworkModelAvailable with
 * a model type and two flags. Each execute handler calls the matching editor method.
 */
using System;
using App.Support2;
using Commands;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;
using NeuralNetworkModelType = Dorvetec.Subdermal.Commands.NeuralNetworkModelType;

namespace App.Edits
{
    internal class TrainNeuralNetworkModelCommand : CommandBase
    {
        public TrainNeuralNetworkModelCommand() : base(DorvetecCommand.TrainNeuralNetworkModel) { }

        /// <summary>
        /// In a 32-bit process, the description switches to the incompatible-version text, matching
        /// the update handler below.
        /// </summary>
        public override string LongDescription => Environment.Is64BitProcess ? LocalizedStrings.TrainNeuralNetworkModelLongDescription() : LocalizedStrings.TrainNeuralNetworkModelLongDescriptionIncompatibleVersion();

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            // Training is offered only in a 64-bit process; otherwise the command is disabled
            // without asking the controller.
            if (Environment.Is64BitProcess)
                ctx.SetEnabled(ctx.GetCommandManager().GetController().IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Feedforward, true, false));
            else
                ctx.SetEnabled(false);
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ctx.GetCommandManager().GetController().ActiveEditor2().Train();
        };
    }

    internal class UntrainNeuralNetworkModelCommand : CommandBase
    {
        public UntrainNeuralNetworkModelCommand() : base(DorvetecCommand.UntrainNeuralNetworkModel) { }

        public override string LongDescription => LocalizedStrings.UntrainNeuralNetworkModelLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            // Uses the same Feedforward type as training, but with the two flags reversed: false,
            // then true.
            ctx.SetEnabled(ctx.GetCommandManager().GetController().IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Feedforward, false, true));
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ctx.GetCommandManager().GetController().ActiveEditor2().Untrain();
        };
    }

    internal class UpdateModelFromOnnxCommand : CommandBase
    {
        public UpdateModelFromOnnxCommand() : base(DorvetecCommand.UpdateNeuralNetworkModelFromOnnx) { }

        public override string LongDescription => LocalizedStrings.UpdateNeuralNetworkModelFromOnnxLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            // Uses the Onnx type with both flags false, and makes no 64-bit check.
            ctx.SetEnabled(ctx.GetCommandManager().GetController().IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Onnx, false, false));
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ctx.GetCommandManager().GetController().ActiveEditor2().UpdateFromOnnx();
        };
    }
}
