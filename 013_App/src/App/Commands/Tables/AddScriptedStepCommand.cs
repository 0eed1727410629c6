/*
 * Adds a step to the active ScriptedStepsView; the command is enabled only while the controller
 * has an active selection set.
 */
using App.Support2;
using App.ViewStates;
using Commands;

using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands.Tables;

internal class AddScriptedStepCommand : CommandBase
{
  public AddScriptedStepCommand() : base(DorvetecCommand.AddScriptedStep) { }

  public override CommandItem.UpdateHandler UpdateHandler => static command =>
  {
    // Starts disabled, so a null selection set leaves the command off.
    command.SetEnabled(false);
    if (command.GetCommandManager().GetContext().ActiveSelectionSet != null)
    {
      command.SetEnabled(true);
    }
  };

  public override CommandItem.ExecuteHandler ExecuteHandler => static command =>
  {
    ScriptedStepsView view = command.GetCommandManager().GetContext().ActiveSelectionSet;
    // Checks for null again, so execution does nothing without an active selection set.
    if (view != null) view.AddStep();
  };
}
