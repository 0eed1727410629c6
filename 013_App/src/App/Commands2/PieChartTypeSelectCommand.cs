/*
 * Drives the pie type drop-down. The update step shows the type shared by the selected
 * StatusChart2 objects. The harvested list offers a text-only first entry plus three choices, each
 * naming the PieChartType command and the StatusChartPieType value that command applies to the
 * selection.
 */
using Commands;
using App.Commands;
using App.Gauges;
using App.Memory;
using App.Support2;

namespace App.Commands2
{
    class PieChartTypeSelectCommand : CommandBase
    {
        public PieChartTypeSelectCommand() : base(Dorvetec.Subdermal.DorvetecCommand.PieChartTypeSelect)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                item.GetCommandManager().GetContext().SetHasObjectsState(item);

                if (item.IsEnabled())
                {
                    // GetCommonValue walks the selection through ForEachSelected and reads each
                    // chart's type; found reports whether it produced a common value.
                    EvlaRex.StatusChartPieType pieType = CommonValueFinder.GetCommonValue<EvlaRex.StatusChartPieType, StatusChart2>
                    (item.GetCommandManager().GetContext().ForEachSelected, static (chart)
                    => chart.GetChartType(), out bool found);

                    if (found)
                    {
                        item.SetCurrentValue(pieType);
                    }

                    else
                    {
                        // Without a common value, the drop-down falls back to showing Pie.
                        item.SetCurrentValue(EvlaRex.StatusChartPieType.Pie);
                    }
                }
            };

        /// <summary>
        /// The first entry carries only a localized text, with no command or value.
        /// </summary>
        public override CommandItem.ValueHandler HarvestValuesHandler
            => (item) => new System.Collections.Generic.List<IMenuItem>
            {
                new CommandMenuItem(LocalizedStrings.jP()),
                new CommandMenuItem("Pie", Dorvetec.Subdermal.DorvetecCommand.PieChartType,
                    EvlaRex.StatusChartPieType.Pie),
                new CommandMenuItem("Doughnut", Dorvetec.Subdermal.DorvetecCommand.PieChartType,
                    EvlaRex.StatusChartPieType.Doughnut),
                new CommandMenuItem("NestedDoughnut", Dorvetec.Subdermal.DorvetecCommand.PieChartType,
                    EvlaRex.StatusChartPieType.NestedDoughnut)
            };
    }
}
