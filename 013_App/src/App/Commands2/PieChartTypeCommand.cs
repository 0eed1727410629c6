/*
 * Applies the pie type chosen in the pie type drop-down to every selected StatusChart2. Each
 * chart's change goes through HUX.ChangeValue, which receives the chart, the label "type", the old
 * and new type, and a static setter that writes the new value onto the chart.
 */
using Commands;
using App.Gauges;
using App.Support2;

namespace App.Commands2
{
    class PieChartTypeCommand : CommandBase
    {
        public PieChartTypeCommand() : base(Dorvetec.Subdermal.DorvetecCommand.PieChartType)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) => item.GetCommandManager().GetContext().SetHasObjectsState(item);

        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return delegate(CommandItem item)
                {
                    ProjectController controller = item.GetCommandManager().GetContext();

                    // A current value that is not a StatusChartPieType fails the pattern, and no
                    // chart changes.
                    if (controller.HasAnyViewObject() && item.GetCurrentValue() is EvlaRex.StatusChartPieType pieType)
                    {
                        controller.ForEachSelected
                        ((StatusChart2 chart) =>
                        controller.GetProjectContext().HUX.ChangeValue(chart, "type", chart.GetChartType(), pieType, static (target, value) => target.SetChartType(value)));
                    }
                };
            }
        }
    }
}
