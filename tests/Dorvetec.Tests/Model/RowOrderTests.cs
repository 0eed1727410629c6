extern alias DorvetecApp;

using System.Collections.Generic;
using DorvetecApp::App.Model;
using DorvetecApp::App.Properties;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RowOrderTests
    {
        private sealed class StopsDefinition : PropertyDefinition
        {
            private readonly PropertyDefinitionSet columns;

            public StopsDefinition(PropertyDefinitionSet columns) : base("Stops")
            {
                this.columns = columns;
            }

            public override PropertyInstance CreateInstance(TableRow row) => new RepeatGroup(this, row, columns);
        }

        [Fact]
        public void Swapped_rows_take_each_others_index_and_a_value_set_by_name_needs_the_property()
        {
            var columns = new PropertyDefinitionSet("Stops");
            columns.Add(new PropertyDefinition("Station"));
            var definitions = new PropertyDefinitionSet("Vehicle");
            definitions.Add(new StopsDefinition(columns));
            var stops = (RepeatGroup)new TableRow(definitions, null, null, 0)["Stops"];
            TableRow first = stops.AddRow();
            TableRow second = stops.AddRow();
            first.SetStringValue("Station", "Dock");
            second.SetStringValue("Station", "Yard");

            stops.SwapRows(0, 1);

            Assert.Same(second, stops.FindRow(0));
            Assert.Equal(new[] { 0, 1 }, new[] { second.dvP, first.dvP });
            Assert.Equal(new[] { "Yard", "Dock" }, new string[] { stops.Rows[0].GetStringValue("Station"), stops.Rows[1].GetStringValue("Station") });
            Assert.Null((string)first.GetStringValue("Berth"));
            Assert.Throws<KeyNotFoundException>(() => first.SetStringValue("Berth", "B1"));
        }

        [Fact]
        public void A_row_a_grid_added_is_kept_once_its_edits_are_finished_and_dropped_when_cancelled_before()
        {
            var columns = new PropertyDefinitionSet("Stops");
            columns.Add(new PropertyDefinition("Node"));
            var set = new PropertyDefinitionSet("Vehicle");
            set.Add(new StopsDefinition(columns));
            var stops = (RepeatGroup)new TableRow(set, null, null, 0)["Stops"];

            stops.Rows.AddNew();
            stops.Rows.CancelNew(0);
            Assert.Empty(stops.Rows);

            TableRow added = stops.Rows.AddNew();
            stops.EndEdit(stops.GetEditState());
            stops.Rows.CancelNew(0);
            Assert.Same(added, Assert.Single(stops.Rows));
        }
    }
}
