/*
 * Command for adding a neural network model, enabled by the same model-availability check as the
 * feedforward and ONNX add commands, and running the same K call on the active editor.
 */
using App.Support2;
using Commands;

using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands.Tables;

internal class AddNeuralNetworkModelCommand : CommandBase
{
  /// <summary>
  /// Only LongDescription is overridden here; this class gives no ShortDescription.
  /// </summary>
  public AddNeuralNetworkModelCommand() : base(DorvetecCommand.AddNeuralNetworkModel) { }
  
  public override string LongDescription => LocalizedStrings.AddNeuralNetworkModelLongDescription();
  
  public override CommandItem.UpdateHandler UpdateHandler =>
    static command => command.SetEnabled(command.GetCommandManager().GetContext()
      .IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Unspecified, false, false));
  
  public override CommandItem.ExecuteHandler ExecuteHandler =>
    static command =>
    {
      ProjectController controller = command.GetCommandManager().GetContext();
      controller.ActiveEditor2().K();
    };
}
