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
        public void An_add_in_reads_a_tables_columns_by_kind_sets_the_key_and_adds_a_column_a_new_row_takes_with_its_default()
        {
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");
            ITableColumns columns = ((ITable)table).Columns;

            Assert.Equal(new[] { "Id", "Qty" }, columns.Select(column => column.Name));
            Assert.IsAssignableFrom<IRealTableColumn>(columns["Qty"]);
            columns["Id"].IsKey = true;
            IIntegerTableColumn count = columns.AddIntegerColumn("Count", 4);
            table.GetNameStore().GetRows().AddNew();

            Assert.True(table.GetScopeContext().IsKeyColumn(table.GetScopeContext().G("Id")));
            Assert.Same(count, columns[2]);
            Assert.Equal(new[] { " 0.0 4" }, GridDataProviderTests.Rows(table));
        }
    }
}
