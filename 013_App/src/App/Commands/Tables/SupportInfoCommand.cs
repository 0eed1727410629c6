/*
 * Opens the information box on the host window; the command is always enabled.
 */
using App.Support2;
using Commands;

using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands.Tables;

internal class SupportInfoCommand : CommandBase
{
  public SupportInfoCommand() : base(DorvetecCommand.SupportSoftwareInfo) {}

  public override string LongDescription => LocalizedStrings.SupportOpenSoftwareInfoLongDescription();
  
  public override CommandItem.UpdateHandler UpdateHandler => static command => command.SetEnabled(true);

  public override CommandItem.ExecuteHandler ExecuteHandler => static command =>
  {
    // When GetHostWindow returns null, the null-conditional call skips the box and nothing
    // happens.
    command.GetCommandManager().GetContext().GetHostWindow()?.ShowInformationBox();
  };
}
