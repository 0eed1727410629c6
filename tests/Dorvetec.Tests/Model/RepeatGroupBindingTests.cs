extern alias DorvetecApp;

using DorvetecApp::App.Model;
using DorvetecApp::App.Properties;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RepeatGroupBindingTests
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

        private static RepeatGroup NewStops()
        {
            var columns = new PropertyDefinitionSet("Stops");
            columns.Add(new PropertyDefinition("Node"));
            var set = new PropertyDefinitionSet("Vehicle");
            set.Add(new StopsDefinition(columns));
            return (RepeatGroup)new TableRow(set, null, null, 0)["Stops"];
        }

        [Fact]
        public void Rows_a_grid_adds_through_the_bound_list_are_numbered_and_a_removed_row_put_back_takes_its_place_again()
        {
            RepeatGroup stops = NewStops();
            TableRow first = stops.Rows.AddNew();
            TableRow second = stops.Rows.AddNew();
            TableRow third = stops.Rows.AddNew();
            Assert.Same(stops, first.dvO);
            Assert.Equal(new[] { 0, 1, 2 }, new[] { first.dvP, second.dvP, third.dvP });

            stops.B(second);
            Assert.Equal(1, third.dvP);

            stops.A(1, second);
            Assert.Same(second, stops.FindRow(1));
            Assert.Equal(new[] { 0, 1, 2 }, new[] { first.dvP, second.dvP, third.dvP });
        }
    }
}
