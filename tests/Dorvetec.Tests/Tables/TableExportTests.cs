extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Edits;
using DorvetecApp::App.Elements2;
using DorvetecApp::App.Properties;
using DorvetecApp::App.Support;
using DorvetecApp::App.Tables;
using DorvetecApp::Commands;
using Dorvetec.Tests.AddIns;
using GalteZa.Extensions;
using Xunit;
using ExportResult = DorvetecApp::PropertyGrid.ExportResult;

namespace Dorvetec.Tests.Tables
{
    /// <summary>
    /// A table bound to an exporter as the Create New Export Binding menu's command binds it
    /// (ProjectController.CreateExportBinding), and exported.
    /// </summary>
    public class TableExportTests
    {
        /// <summary>An exporter of the add-in contract, the program's only one here, that keeps the records it is handed.</summary>
        class RowsExporter : IGridDataExporterDefinition, IGridDataExporter, IGridExporterCollection
        {
            public readonly List<string> Rows = new List<string>();
            public string Name => "Rows";
            public string Description => "Keeps the rows";
            public Image Icon => null;
            public Guid UniqueID { get; } = Guid.NewGuid();
            public void DefineSchema(IGridDataSchema schema) { }
            public IGridDataExporter CreateInstance(IGridDataExporterContext context) => this;
            public string GetDataSummary(IGridDataSummaryContext context) => null;
            public int Count => 1;
            public IGridDataExporterDefinition this[int index] => this;
            public IGridDataExporterDefinition GetGridDataExporterFor(Guid id) => id == UniqueID ? this : null;

            public OpenExportDataResult OpenData(IGridDataOpenExportDataContext context)
            {
                int columns = context.Records.Columns.Count();
                foreach (IGridDataExportRecord record in context.Records)
                    Rows.Add(string.Join(" ", Enumerable.Range(0, columns).Select(record.GetString)));
                return new OpenExportDataResult { Result = GridDataOperationResult.Success };
            }
        }

        /// <summary>
        /// A new model's table of two rows bound as CreateExportBinding binds it around its modal
        /// edit: a new exporter of the chosen definition in the model's export bindings, bound to
        /// the selected table through the undo manager.
        /// </summary>
        static (Table2 Table, ProjectController Controller, RowsExporter Exporter, GridDataExporter Binding) BoundTable()
        {
            Table2 table = GridDataProviderTests.NewTable(out ProjectController controller, "Id", "#Qty");
            var exporter = new RowsExporter();
            // The exporter list AddInRegistrar sets from UserExtensions.
            GridExporterHandle.SetExporterList(table.Parent.ModelContext, exporter);
            foreach (var (id, qty) in new[] { ("A1", "3"), ("B2", "5.5") })
            {
                var row = table.GetNameStore().GetRows().AddNew();
                row[0].NewCellValue = id;
                row[1].NewCellValue = qty;
            }
            GridDataExporter binding = controller.ActiveRun.GetModel().GetExportBindings().CreateExporter(exporter.UniqueID);
            controller.GetProjectContext().UndoManager.Execute(new BindingCommand(controller, binding, table));
            return (table, controller, exporter, binding);
        }

        [Fact]
        public void A_table_bound_to_a_new_exporter_as_the_create_export_binding_command_binds_it_exports_its_rows()
        {
            var (table, _, exporter, binding) = BoundTable();

            Assert.Same(binding, table.ActiveExportBinding.GetExportConnector());
            using (var cache = new DataCache())
            {
                // The table's export is licensed: without a licence it is skipped.
                Assert.Same(ExportResult.Skipped, table.Export2(TableExportReason.Export, null, cache, null));
                Assert.Empty(exporter.Rows);
                // Below the gate, its binding's exporter exports the rows.
                var result = binding.OpenExport(table, TableExportReason.Export, GridDataExportType.Table, cache, null);
                Assert.Equal(GridDataOperationResult.Success, result.GetResult());
            }
            Assert.Equal(new[] { "A1 3", "B2 5.5" }, exporter.Rows);
        }

        [Fact]
        public void The_unbind_export_command_takes_the_selected_tables_export_binding_away_and_undo_puts_it_back()
        {
            var (table, controller, _, binding) = BoundTable();
            var tables = new TablesViewModel(controller, controller.ActiveRun);
            tables.SelectItem(table);

            // The table view's part of UnbindExportGridData (ProjectController.ClearActiveExportBinding).
            tables.HasTablesBoundToBinding();

            Assert.False(table.HasExportBinding());
            controller.GetProjectContext().UndoManager.Undo2();
            Assert.Same(binding, table.ActiveExportBinding.GetExportConnector());
        }
    }
}
