extern alias DorvetecApp;

using DorvetecApp::App.Model;
using DorvetecApp::App.Properties;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RepeatGroupEditTests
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
