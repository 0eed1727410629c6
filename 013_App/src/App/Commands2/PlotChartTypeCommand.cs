/*
 * Applies the plot type chosen in the plot type drop-down to every selected StatusChart.
 * HUX.ChangeValue receives the chart, the label "type", the old and new plot type, and a static
 * setter that writes the value.
 */
using Commands;
using App.Gauges;
using App.Support2;

namespace App.Commands2
{
    class PlotChartTypeCommand : CommandBase
    {
        public PlotChartTypeCommand() : base(Dorvetec.Subdermal.DorvetecCommand.PlotChartType)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) => item.GetCommandManager().GetContext().SetNodeEditState(item);

        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return delegate(CommandItem item)
                {
                    ProjectController controller = item.GetCommandManager().GetContext();

                    // Nothing changes unless the node edit predicate holds and the current value
                    // is a StatusChartPlotType; any other value fails the pattern.
                    if (controller.HasNodeEditPredicate() && item.GetCurrentValue() is EvlaRex.StatusChartPlotType plotType)
                    {
                        controller.ForEachSelected
                        ((StatusChart chart) =>
                        controller.GetProjectContext().HUX.ChangeValue(chart, "type", chart.GetPlotType(), plotType, static (target, value) => target.SetPlotType(value)));
                    }
                };
            }
        }
    }
}
