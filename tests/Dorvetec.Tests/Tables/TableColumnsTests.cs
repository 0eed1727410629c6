extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::App.Tables;
using Dorvetec.Tests.AddIns;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Tables
{
    /// <summary>A table's columns as add-ins and scripts reach them, through the API's ITableColumns (Table2.Columns).</summary>
    public class TableColumnsTests
    {
        [Fact]
        public void An_add_in_reads_a_tables_columns_by_kind_sets_the_key_and_adds_a_column_the_rows_take_with_its_default()
        {
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");
            table.GetNameStore().GetRows().AddNew();
            ITableColumns columns = ((ITable)table).Columns;

            Assert.Equal(new[] { "Id", "Qty" }, columns.Select(column => column.Name));
            Assert.IsAssignableFrom<IRealTableColumn>(columns["Qty"]);
            columns["Id"].IsKey = true;
            IIntegerTableColumn count = columns.AddIntegerColumn("Count", 4);

            Assert.True(table.GetScopeContext().IsKeyColumn(table.GetScopeContext().G("Id")));
            Assert.Same(count, columns[2]);
            Assert.Equal(new[] { " 0.0 4" }, GridDataProviderTests.Rows(table));
        }

        [Fact]
        public void A_state_column_an_add_in_adds_is_listed_by_kind_and_the_tables_XML_schema_names_every_column()
        {
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");
            IIntegerTableStateColumn count = ((ITable)table).StateColumns.AddIntegerColumn("Count");
            count.IsKey = true;

            Assert.Same(table.GetScopeContext().GetKeyColumn(), Assert.Single(((ITable)table).StateColumns));
            // The XSD the XML binding's settings offer for the table (PropertyBindingList.GetAdditionalStringOf).
            Table2.ColumnFactory schema = table.GetXmlSchema();
            Assert.Equal(table.Name, schema.SecondName);
            foreach (string column in new[] { "Id", "Qty", "Count" })
                Assert.Contains("name=\"" + column + "\"", schema.FirstName);
        }

        [Fact]
        public void A_column_moved_or_removed_as_the_table_views_commands_do_leaves_each_rows_values_under_their_columns()
        {
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");
            var row = table.GetNameStore().GetRows().AddNew();
            row[0].NewCellValue = "A1";
            row[1].NewCellValue = "3";
            var scope = table.GetScopeContext();

            scope.MoveProperty(0, scope.G("Qty"));
            Assert.Equal(new[] { "3 A1" }, GridDataProviderTests.Rows(table));
            scope.SetKeyProperty(scope.G("Id"));
            scope.RemoveProperty(scope.G("Id"), new System.Collections.Generic.Dictionary<DorvetecApp::App.Model.TableRow, DorvetecApp::App.Expressions2.IPropertyStringSource>());
            Assert.Equal(new[] { "3" }, GridDataProviderTests.Rows(table));
            Assert.Null(scope.GetKeyProperty());
        }
    }
}
