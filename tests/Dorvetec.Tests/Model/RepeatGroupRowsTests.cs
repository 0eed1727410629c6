extern alias DorvetecApp;

using System;
using DorvetecApp::AddInContexts;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Model;
using DorvetecApp::App.Properties;
using DorvetecApp::Parsing;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RepeatGroupRowsTests
    {
        private sealed class ArrivalsDefinition : PropertyDefinition
        {
            private readonly PropertyDefinitionSet columns;

            public ArrivalsDefinition(PropertyDefinitionSet columns) : base("Arrivals")
            {
                this.columns = columns;
                RequiredValue = false;
            }

            public override PropertyInstance CreateInstance(TableRow row) => new RepeatGroup(this, row, columns);
        }

        private static PropertyDefinitionSet ObjectProperties()
        {
            var columns = new PropertyDefinitionSet("Arrivals");
            columns.Add(new PropertyDefinition("ArrivalTime") { DefaultString = "0" });
            columns.Add(new PropertyDefinition("Quantity") { DefaultString = "1", RequiredValue = true });
            var set = new PropertyDefinitionSet("Source");
            set.Add(new PropertyDefinition("EntityType"));
            set.Add(new ArrivalsDefinition(columns));
            return set;
        }

        [Fact]
        public void A_tables_rows_and_their_values_come_back_in_order_after_saving_and_loading()
        {
            var definitions = ObjectProperties();
            var saved = new TableRow(definitions, null, null, 0);
            var arrivals = (RepeatGroup)saved["Arrivals"];
            foreach (var (time, quantity) in new[] { ("8", "10"), ("12", "1"), ("16.5", "4") })
            {
                TableRow added = arrivals.AddRow();
                added["ArrivalTime"].StringValue = time;
                added["Quantity"].StringValue = quantity;
            }

            string xml = PropertyValuesXmlTests.Save(saved, new XmlWriteContext());
            var loaded = new TableRow(definitions, null, null, 0);
            var context = new LoadContext(new ModelContext(), LoadContext.ExperimentFormat.Default);
            Assert.True(PropertyValuesXmlTests.Load(loaded, xml, context));

            var rows = ((RepeatGroup)loaded["Arrivals"]).Rows;
            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "8", "12", "16.5" }, new[] { rows[0]["ArrivalTime"].HXJ, rows[1]["ArrivalTime"].HXJ, rows[2]["ArrivalTime"].HXJ });
            Assert.Equal(new[] { "10", "1", "4" }, new[] { rows[0]["Quantity"].HXJ, rows[1]["Quantity"].HXJ, rows[2]["Quantity"].HXJ });
            Assert.Equal(new[] { 0, 1, 2 }, new[] { rows[0].dvP, rows[1].dvP, rows[2].dvP });
            Assert.Empty(context.Messages);
        }

        [Fact]
        public void A_missing_row_is_null_to_look_up_and_refused_to_change_and_removing_a_row_renumbers_the_rest()
        {
            var row = new TableRow(ObjectProperties(), null, null, 0);
            var arrivals = (RepeatGroup)row["Arrivals"];
            arrivals.AddRow();
            TableRow second = arrivals.AddRow();

            Assert.Null(arrivals.FindRow(2));
            Assert.Null(arrivals.FindRow(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => arrivals.RemoveRowAt(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => arrivals.InsertRow(3));
            Assert.Throws<ArgumentOutOfRangeException>(() => second.SetColumnValue(2, "x"));

            arrivals.RemoveRowAt(0);

            Assert.Same(second, arrivals.FindRow(0));
            Assert.Equal(0, second.dvP);
        }

        [Fact]
        public void A_table_whose_row_lacks_a_required_value_does_not_compile_and_says_which_row()
        {
            var row = new TableRow(ObjectProperties(), null, null, 0);
            var arrivals = (RepeatGroup)row["Arrivals"];
            arrivals.AddRow();
            TableRow bad = arrivals.AddRow();
            Assert.Null(arrivals.CompileValue());

            Assert.True(bad.SetColumnValue(1, ""));

            string error = arrivals.CompileValue();
            Assert.NotNull(error);
            Assert.StartsWith("Arrivals[2]", error);
            Assert.Contains("Quantity", error);
        }
    }
}
