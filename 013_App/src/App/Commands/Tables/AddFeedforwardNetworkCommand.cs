/*
 * Command that is enabled by the project controller's neural network model availability check and,
 * when run, calls K on the controller's active editor.
 */
using App.Support2;
using Commands;

using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands.Tables;

internal class AddFeedforwardNetworkCommand : CommandBase
{
  public AddFeedforwardNetworkCommand() : base(DorvetecCommand.AddFeedforwardNeuralNetworkModel) { }

  public override string ShortDescription => LocalizedStrings.AddFeedforwardNeuralNetworkModelShortDescription();

  public override string LongDescription => LocalizedStrings.AddFeedforwardNeuralNetworkModelLongDescription();

  /// <summary>
  /// Recomputed on each update; enabled exactly when IsNeuralNetworkModelAvailable returns true for
  /// the Unspecified model type with both flags false.
  /// </summary>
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
