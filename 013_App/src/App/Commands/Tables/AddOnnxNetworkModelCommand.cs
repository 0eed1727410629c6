/*
 * Command for adding an ONNX neural network model: it is enabled through the project controller's
 * model-availability check with the Unspecified type, and on execute it calls k on the active
 * editor.
 */
using App.Support2;
using Commands;

using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands.Tables;

internal class AddOnnxNetworkModelCommand : CommandBase
{
  public AddOnnxNetworkModelCommand() : base(DorvetecCommand.AddOnnxNeuralNetworkModel) { }
  
  public override string ShortDescription => LocalizedStrings.AddOnnxNeuralNetworkModelShortDescription();
  
  public override string LongDescription => LocalizedStrings.AddOnnxNeuralNetworkModelLongDescription();

  public override CommandItem.UpdateHandler UpdateHandler =>
    static command => command.SetEnabled(command.GetCommandManager().GetContext()
      .IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Unspecified, false, false));
  
  public override CommandItem.ExecuteHandler ExecuteHandler =>
    static command =>
    {
      ProjectController controller = command.GetCommandManager().GetContext();
      // Lower-case k, not the K called by the feedforward and generic add-model commands; C#
      // treats the two as separate members.
      controller.ActiveEditor2().k();
    };
}
