/*
 * Drives the plot type drop-down for StatusChart objects. The update step sets the node edit state
 * and, while the item is enabled, shows the plot type common to the selection. The harvested list
 * holds the choices. Each valued entry names the PlotChartType command and the StatusChartPlotType
 * value for that command to apply to the selected charts.
 */
using Commands;
using App.Commands;
using App.Gauges;
using App.Memory;
using App.Support2;

namespace App.Commands2
{
    class PlotChartTypeSelectCommand : CommandBase
    {
        public PlotChartTypeSelectCommand() : base(Dorvetec.Subdermal.DorvetecCommand.PlotChartTypeSelect)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                item.GetCommandManager().GetContext().SetNodeEditState(item);

                // The common value is computed only when SetNodeEditState left the item enabled,
                // so a disabled item keeps its previous current value.
                if (item.IsEnabled())
                {
                    // GetCommonValue iterates the selection via ForEachSelected and reads
                    // GetPlotType from each chart; found says whether it produced a shared value.
                    EvlaRex.StatusChartPlotType plotType = CommonValueFinder.GetCommonValue<EvlaRex.StatusChartPlotType, StatusChart>
                    (item.GetCommandManager().GetContext().ForEachSelected, static (chart)
                    => chart.GetPlotType(), out bool found);

                    if (found)
                    {
                        item.SetCurrentValue(plotType);
                    }

                    else
                    {
                        // Line is the value shown when no common value was found.
                        item.SetCurrentValue(EvlaRex.StatusChartPlotType.Line);
                    }
                }
            };

        /// <summary>
        /// There are fifteen entries in three groups: a text-only "Point / Line" entry before five
        /// line-style types, a text-only "Area" entry before six area types, and a text-only
        /// "Legacy" entry before Legacy. The two "Area" entries share their text, but only the
        /// second names a command and a value.
        /// </summary>
        public override CommandItem.ValueHandler HarvestValuesHandler
            => (item) => new System.Collections.Generic.List<IMenuItem>
            {
                new CommandMenuItem("Point / Line"),
                new CommandMenuItem("Point", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.Point),
                new CommandMenuItem("Line", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.Line),
                new CommandMenuItem("StackedLine", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.StackedLine),
                new CommandMenuItem("FullStackedLine", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.FullStackedLine),
                new CommandMenuItem("StepLine", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.StepLine),
                new CommandMenuItem("Area"),
                new CommandMenuItem("Area", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.Area),
                new CommandMenuItem("StackedArea", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.StackedArea),
                new CommandMenuItem("FullStackedArea", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.FullStackedArea),
                new CommandMenuItem("StepArea", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.StepArea),
                new CommandMenuItem("StackedStepArea", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.StackedStepArea),
                new CommandMenuItem("FullStackedStepArea", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.FullStackedStepArea),
                new CommandMenuItem("Legacy"),
                new CommandMenuItem("Legacy", Dorvetec.Subdermal.DorvetecCommand.PlotChartType,
                    EvlaRex.StatusChartPlotType.Legacy)
            };
    }
}
