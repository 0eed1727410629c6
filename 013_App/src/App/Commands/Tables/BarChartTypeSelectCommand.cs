/*
 * Drives the bar chart type selector: the update handler shows the type shared by the selected
 * bars, and the menu lists one item per type.
 */
using EvlaRex;

using App.Gauges;
using App.Memory;
using App.Support2;
using Commands;


using System.Collections.Generic;

namespace App.Commands.Tables
{
  internal class BarChartTypeSelectCommand : CommandBase
  {
    public BarChartTypeSelectCommand() : base(global::Dorvetec.Subdermal.DorvetecCommand.BarChartTypeSelect) { }
      
    public override CommandItem.UpdateHandler UpdateHandler => static command =>
    {
      command.GetCommandManager().GetContext().SetLinkEditState(command);
      // The common value is computed only when SetLinkEditState left the command enabled.
      if (command.IsEnabled())
      {
        bool found = false;
        StatusChartBarType chartType = CommonValueFinder.GetCommonValue<StatusChartBarType, StatusChartBar>(new
          CommonValueFinder.ItemProducer<StatusChartBar>(command.GetCommandManager().GetContext().ForEachSelected),
          static bar => bar.GetChartType(), out found);
        // When the selected bars have no single common type, found is false and the selector shows
        // Bar.
        if (!found) chartType = StatusChartBarType.Bar;
        command.SetCurrentValue(chartType);
      }
    };
    
    /// <summary>
    /// A header item comes first, then one item per type; each item names the BarChartType command
    /// and carries its enum value, which that command's execute handler needs as its current value.
    /// </summary>
    public override CommandItem.ValueHandler HarvestValuesHandler => static command => new List<IMenuItem>()
    {
      new CommandMenuItem(LocalizedStrings.BarAndStackedHeader()),
      new CommandMenuItem("Bar", global::Dorvetec.Subdermal.DorvetecCommand.BarChartType,
        StatusChartBarType.Bar),
      new CommandMenuItem("StackedBar", global::Dorvetec.Subdermal.DorvetecCommand.BarChartType,
        StatusChartBarType.StackedBar),
      new CommandMenuItem("FullStackedBar", global::Dorvetec.Subdermal.DorvetecCommand.BarChartType,
        StatusChartBarType.FullStackedBar),
    };
  }
}
