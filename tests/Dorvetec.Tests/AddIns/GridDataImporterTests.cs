extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Definitions;
using DorvetecApp::App.Properties;
using DorvetecApp::App.Support;
using DorvetecApp::App.Tables;
using DorvetecApp::Commands;
using DorvetecApp::ValueProviders;
using GalteZa.Extensions;
using OfficeOpenXml;
using Xunit;

namespace Dorvetec.Tests.AddIns
{
    /// <summary>
    /// Binds a model table to a grid data importer add-in, loaded from a copy of UserExtensions, as
    /// the binding commands do: the project's importer (DataImporter, over the definition's
    /// ImporterWrapper) is bound to the table, its settings set, and the table imported through it.
    /// </summary>
    public class GridDataImporterTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "GridData-" + Guid.NewGuid().ToString("N"));

        public GridDataImporterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static (DataImporter Importer, NamedDataBinding Binding) Bind(Table2 table, Type[] addIn, string definitionName)
        {
            var definition = (IGridDataImporterDefinition)Activator.CreateInstance(addIn.First(type => type.Name == definitionName), true);
            var facility = table.Parent;
            // As the connector list's CreateImporter makes and names it; the list finds the
            // definition by id among the registered ones, which the add-in loader fills only under a
            // licence or the maker's signature.
            var importer = new DataImporter(new ImporterWrapper(definition, facility.ModelContext), definition.UniqueID, facility, facility.ModelContext);
            importer.Name = definition.Name;
            facility.cE().Add(importer);
            return (importer, table.AddImportBinding(importer));
        }

        static Table2.ImportAttemptResult Import(Table2 table)
        {
            using (var cache = new DataCache())
                return table.ImportFromProvider(TableImportReason.UI, DorvetecApp::StepDefinitions.LogLevel2.Member0, cache, null);
        }

        Table2 ExcelBoundTable(string fileName)
        {
            Table2 table = GridDataProviderTests.NewTable("Id", "#Qty");
            var (importer, binding) = Bind(table, GridDataProviderTests.LoadAddIn(folder, "ExcelGridData"), "ImporterDefinition");
            PropertyValueStore.SetValue(importer.GetUserPropertyValues().GetValues(), "FileName", false, Path.Combine(folder, fileName));
            PropertyValueStore.SetValue(binding.GetTableSettings().Settings.GetValues(), "WorksheetOrNamedRange", false, "Orders");
            return table;
        }

        [Fact]
        public void The_Excel_importer_fills_a_table_from_a_worksheet()
        {
            using (var package = new ExcelPackage(new FileInfo(Path.Combine(folder, "orders.xlsx"))))
            {
                var sheet = package.Workbook.Worksheets.Add("Orders");
                sheet.Cells["A1"].Value = "Id";
                sheet.Cells["B1"].Value = "Qty";
                sheet.Cells["A2"].Value = "A1";
                sheet.Cells["B2"].Value = 3.0;
                sheet.Cells["A3"].Value = "B2";
                sheet.Cells["B3"].Value = 5.5;
                package.Save();
            }
            Table2 table = ExcelBoundTable("orders.xlsx");

            var result = Import(table);

            Assert.True(result.Complete, result.Message);
            Assert.Equal(new[] { "A1 3", "B2 5.5" }, GridDataProviderTests.Rows(table));
        }

        [Fact]
        public void A_missing_file_ends_in_the_importers_failure_and_leaves_the_table_as_it_was()
        {
            Table2 table = ExcelBoundTable("missing.xlsx");

            var result = Import(table);

            Assert.False(result.Complete);
            Assert.Contains("missing.xlsx", result.Message);
            Assert.Empty(GridDataProviderTests.Rows(table));
        }

        [Fact]
        public void A_DDMRP_calculator_reads_no_model_table_without_the_planning_licence()
        {
            // The calculators read the model's tables through GetLocalTableRecords, which the
            // program grants to importers only under the RPS licence; here there is none.
            Table2 table = GridDataProviderTests.NewTable("Inventory", "#AverageDailyUsage");
            table.Name = "AverageDailyUsage";
            Bind(table, GridDataProviderTests.LoadAddIn(folder, "DdmrpCalculators"), "AverageDailyUsageCalculatorDefinition");

            var result = Import(table);

            Assert.False(result.Complete);
            Assert.Contains("non-RPS licensed software", result.Message);
        }

        [Fact]
        public void A_saved_table_opens_bound_to_its_importer_which_ends_in_the_hosts_error_while_its_add_in_is_not_loaded()
        {
            Table2 table = GridDataProviderTests.NewTable(out ProjectController controller, "Id", "#Qty");
            Bind(table, GridDataProviderTests.LoadAddIn(folder, "ExcelGridData"), "ImporterDefinition");
            string path = Path.Combine(folder, "Bound.spfx");
            var format = DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path);
            using (Stream stream = File.Create(path))
                table.Parent.Runtime.Model.WriteProject(stream, format, null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);

            // The open command's reading of the file; the add-in loader loads no add-in without a
            // licence or the maker's signature, so the importer's definition stays unresolved.
            AddInDataSource opened;
            using (Stream stream = File.OpenRead(path))
                opened = controller.ReadProjectStreamAsync(path, stream, format, true).Result;
            Table2 reopened = opened.Models[0].GetFacility().GetTables()[0];

            Assert.True(reopened.HasImportBinding());
            var result = Import(reopened);
            Assert.False(result.Complete);
            Assert.Equal("Could not create importer for type 'Excel Data Importer'", result.Message);
        }
    }
}
