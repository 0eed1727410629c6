/*
 * Applies a chosen StatusChartBarType to every selected StatusChartBar, and leaves enablement to
 * the controller's link-edit state.
 */
using EvlaRex;

using App.Gauges;
using App.Support2;
using Commands;

using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;

namespace App.Commands.Tables;

internal class BarChartTypeCommand : CommandBase
{
  public BarChartTypeCommand() : base(DorvetecCommand.BarChartType) { }

  public override CommandItem.UpdateHandler UpdateHandler => static command =>
  {
    command.GetCommandManager().GetContext().SetLinkEditState(command);
  };

  public override CommandItem.ExecuteHandler ExecuteHandler => static command =>
  {
    StatusChartBarType chartType = default;
    ProjectController controller = command.GetCommandManager().GetContext();
    // Nothing happens unless the controller reports a link-edit predicate and the command's
    // current value is a StatusChartBarType; any other value leaves the bars unchanged.
    if (controller.HasLinkEditPredicate())
    {
      object value = command.GetCurrentValue();
      if (value is StatusChartBarType selectedType)
      {
        chartType = selectedType;
        controller.ForEachSelected((StatusChartBar bar) =>
        {
          // Each bar's change goes through HUX.ChangeValue under the name "type", with the bar's
          // current type as the old value and a setter that applies the new one.
          controller.GetProjectContext().HUX.ChangeValue<StatusChartBarType, StatusChartBar>(bar, "type", bar.GetChartType(),
            chartType, (StatusChartBar target, StatusChartBarType type) =>
            {
              target.SetChartType(type);
            });
        });
      }
    }
  };
}
