extern alias DorvetecApp;

using System;
using System.IO;
using DorvetecApp::App.Tables;
using Dorvetec.Tests.AddIns;
using LumenWorks.Framework.IO.Csv;
using Xunit;

namespace Dorvetec.Tests.Tables
{
    /// <summary>
    /// A new model's table as the table view and its commands use it: columns of its schema, rows
    /// typed in, and the CSV import and export commands' reading and writing.
    /// </summary>
    public class TableDataTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "Tables-" + Guid.NewGuid().ToString("N"));

        public TableDataTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>The CSV import command's reading of a file into the selected table (ProjectController.ImportCsvFile).</summary>
        static void ImportCsv(Table2 table, string file)
        {
            using (var streamReader = new StreamReader(file))
            using (var csv = new CsvReader(streamReader, false))
            {
                csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;
                csv.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                csv.SkipEmptyLines = true;
                var colMap = new int[csv.FieldCount];
                if (csv.ReadNextRecord())
                    for (var i = 0; i < csv.FieldCount; i++)
                        colMap[i] = table.GetScopeContext().G(csv[i])?.ColumnIndex ?? -1;
                var tableRows = table.GetNameStore().GetRows();
                if (tableRows.Count > 0)
                    tableRows.CancelNew(tableRows.Count - 1);
                while (csv.ReadNextRecord())
                {
                    var tableRow = table.GetNameStore().GetRows().AddNew();
                    for (var i = 0; i < csv.FieldCount; i++)
                        if (colMap[i] != -1)
                            tableRow[colMap[i]].NewCellValue = csv[i];
                }
            }
        }

        [Fact]
        public void A_CSV_file_imports_into_a_table_and_exports_back_the_same()
        {
            string file = Path.Combine(folder, "orders.csv");
            File.WriteAllLines(file, new[] { "Id,Qty", "A1,3", "\"B,2\",5.5" });
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");

            ImportCsv(table, file);
            string exported = Path.Combine(folder, "exported.csv");
            using (var writer = File.CreateText(exported))
                table.WriteCsv(writer, ',', false);

            Assert.Equal(new[] { "A1 3", "B,2 5.5" }, GridDataProviderTests.Rows(table));
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(exported));
        }

        [Fact]
        public void A_target_added_to_a_table_is_listed_to_add_ins_with_its_expression()
        {
            // As the table view's Add Target command adds it.
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");
            GalteZa.ITarget target = table.GetScopeContext().CreateTarget(null);
            target.ValueExpression = table.Name + ".Qty * 2";

            GalteZa.ITarget listed = Assert.Single(((GalteZa.ITable)table).Targets);
            Assert.Same(target, listed);
            Assert.Equal(table.Name + ".Qty * 2", listed.ValueExpression);
        }

        [Fact]
        public void A_key_cell_edited_to_another_rows_key_alone_shows_the_duplicate_error_until_it_is_given_a_free_key()
        {
            Table2 table = GridDataProviderTests.NewTable("Id");
            var id = table.GetScopeContext().G("Id");
            table.GetScopeContext().SetKeyProperty(id);
            var rows = table.GetNameStore().GetRows();
            foreach (string key in new[] { "A1", "B2" })
                rows.AddNew()[0].NewCellValue = key;
            // As the table view's grid edits a cell.
            var cell = new DorvetecApp::App.Model.ColumnPropertyDescriptor(id);

            cell.SetValue(rows[1], "A1");
            Assert.NotNull(rows[1][0].ErrorText);
            Assert.Null(rows[0][0].ErrorText);
            cell.SetValue(rows[1], "C3");
            Assert.Null(rows[1][0].ErrorText);
        }

        [Fact]
        public void A_date_imported_into_a_date_time_column_is_read_as_that_date_with_or_without_the_columns_import_format()
        {
            Table2 table = GridDataProviderTests.NewTable();
            var column = new DorvetecApp::App.Storage.DateTimePropertyDefinition("Due");
            table.GetScopeContext().AddPropertyDefinition(column);
            var rows = table.GetNameStore().GetRows();

            rows.AddNew()[0].NewCellValue = "2024-01-02";
            column.ImportDateTimeFormat = "dd.MM.yyyy";
            rows.AddNew()[0].NewCellValue = "03.01.2024";

            Assert.Equal(new DateTime(2024, 1, 2), rows[0][0].GetNativeObject());
            Assert.Equal(new DateTime(2024, 1, 3), rows[1][0].GetNativeObject());
        }

        [Fact]
        public void A_table_column_input_parameter_over_a_row_range_keeps_its_zero_rows_while_ignore_zeroes_is_off()
        {
            Table2 table = GridDataProviderTests.NewTable(out DorvetecApp::Commands.ProjectController controller, "#Qty");
            foreach (string qty in new[] { "0", "2", "4" })
                table.GetNameStore().GetRows().AddNew()[0].NewCellValue = qty;
            var model = controller.GetProjectContext().A().Models[0].GetFacility();
            var parameter = new DorvetecApp::App.Properties.TableColumnParameter(model);
            model.GetInputParameters().Add(parameter);
            parameter.SetTableColumnText(table.Name + ".Qty");
            parameter.SetStartRow("1");
            parameter.SetEndRow("3");

            Assert.Equal(3, parameter.GetNumberOfDataSamplesForBootstrap(model.ParentElement));
        }
    }
}
