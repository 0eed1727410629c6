extern alias DorvetecApp;

using System;
using System.IO;
using DorvetecApp::App.FunctionBases;
using ColumnDefinition = DorvetecApp::Constraints.ColumnDefinition;
using Xunit;

namespace Dorvetec.Tests.Tables
{
    /// <summary>
    /// The SQLite store that holds a run's table states (the store ReffTableColumn writes and reads).
    /// </summary>
    public class TableStoreTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "TableStore-" + Guid.NewGuid().ToString("N"));
        readonly SqliteStoreFactory factory;

        public TableStoreTests()
        {
            Directory.CreateDirectory(folder);
            factory = new SqliteStoreFactory(100, folder, false);
        }

        public void Dispose()
        {
            factory.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void A_table_removed_and_made_again_under_its_name_reads_none_of_the_removed_tables_rows()
        {
            var columns = new[] { new ColumnDefinition("Qty", typeof(int)) };
            using (var store = factory.CreateTempDbStore())
            {
                store.TryCreateTable("Log", columns);
                store.SetValueAt("Log", "Qty", 0, 5);
                Assert.Equal(5, Convert.ToInt32(store.GetValueAt("Log", 0, 0, () => columns)));

                store.TryRemoveTable("Log");
                store.TryCreateTable("Log", columns);

                Assert.Null(store.GetValueAt("Log", 0, 0, () => columns));
            }
        }

        [Fact]
        public void A_column_named_order_is_removed_from_its_table()
        {
            using (var store = factory.CreateTempDbStore())
            {
                store.TryCreateTable("Log", new[] { new ColumnDefinition("Order", typeof(int)) });

                store.RemoveTableColumn("Log", "Order");

                Assert.True(store.TryAddTableColumn("Log", "Order", typeof(int)));
            }
        }
    }
}
