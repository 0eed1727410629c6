extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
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
            facility.GetImportDataConnectors().Add(importer);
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
        public void An_importer_read_back_passes_on_edits_of_its_default_and_its_configurations_values()
        {
            Type[] addIn = GridDataProviderTests.LoadAddIn(folder, "ExcelGridData");
            var (saved, _) = Bind(GridDataProviderTests.NewTable("Id"), addIn, "ImporterDefinition");
            saved.GetConfigurationPropertyValues(saved.GetOrAddConfiguration("Weekly"));
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                saved.WriteXml(writer);
            // Read back as the project's loading reads an importer's element.
            var (importer, _) = Bind(GridDataProviderTests.NewTable("Id"), addIn, "ImporterDefinition");
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                typeof(DataImporter).GetMethod("ReadBody", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(importer, new object[] { reader });
            }
            var changed = new List<string>();
            importer.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            importer.GetUserPropertyValues().RaisePropertyChanged("FileName");
            Configuration2 weekly = importer.GetConfigurations().Single();
            importer.SetActiveConfiguration(weekly);
            importer.GetConfigurationPropertyValues(weekly).RaisePropertyChanged("FileName");

            Assert.Equal(new[] { "FileName", "FileName" }, changed);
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

        /// <summary>
        /// A table of the model (or the table, renamed), of the given columns (text; real when the
        /// name starts with a '#', true or false with a '?', a date with an '@'), each row (its
        /// values split at commas) made and filled through the API as an add-in makes it.
        /// </summary>
        static Table2 AddTable(DorvetecApp::App.Facility.FacilityModel model, string name, string columns, params string[] rows) => Fill(model.AddNewTable(), name, columns, rows);

        static Table2 Fill(Table2 table, string name, string columns, params string[] rows)
        {
            table.Name = name;
            string[] names = columns.Split(',');
            foreach (string column in names)
                table.GetScopeContext().AddPropertyDefinition(column[0] == '#' ? new NumericPropertyDefinition(column.Substring(1), DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real)
                    : column[0] == '?' ? new DorvetecApp::App.Storage.BooleanPropertyDefinition(column.Substring(1))
                    : column[0] == '@' ? new DorvetecApp::App.Storage.DateTimePropertyDefinition(column.Substring(1))
                    : new DorvetecApp::App.Model.PropertyDefinition(column));
            foreach (string row in rows)
            {
                GalteZa.IRow made = ((GalteZa.ITable)table).Rows.Create();
                string[] values = row.Split(',');
                for (int i = 0; i < values.Length; i++)
                    made.Properties[names[i].TrimStart('#', '?', '@')].Value = values[i];
            }
            return table;
        }

        /// <summary>
        /// The rows the calculator bound to the table computes from the model's tables, opened as
        /// DataImporter.OpenData2 opens it, starting on 2 March 2026 for two days. Its local-records
        /// lookup is what GetLocalTableRecords does after its RPS licence check: a LocalRecordsContext
        /// over GridDataExporter.CreateRecords of the model's table of the name.
        /// </summary>
        string[] Calculate(Table2 table, string definitionName)
        {
            var (importer, _) = Bind(table, GridDataProviderTests.LoadAddIn(folder, "DdmrpCalculators"), definitionName);
            foreach (var setting in new[] { ("CalculationStartDate", "2026-03-02"), ("NumberOfDays", "2") })
                PropertyValueStore.SetValue(importer.GetUserPropertyValues().GetValues(), setting.Item1, false, setting.Item2);
            Type local = typeof(DataImporter).GetNestedType("LocalRecordsContext", BindingFlags.NonPublic);
            Func<string, object> records = name => Activator.CreateInstance(local, GridDataExporter.CreateRecords(table.Parent.GetTables().Find(name), TableExportReason.Interactive, null));
            ParameterExpression tableName = Expression.Parameter(typeof(string));
            Delegate lookup = Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(string), local), Expression.Convert(Expression.Invoke(Expression.Constant(records), tableName), local), tableName).Compile();
            object context = Activator.CreateInstance(typeof(DataImporter).GetNestedType("OpenImportContext", BindingFlags.NonPublic),
                new OverallSettings(table, importer), table.Name, null, TableImportReason.UI, null, null, null, lookup, new DorvetecApp::App.Diagnostics.RunSetupSnapshot((GalteZa.IRunSetup)table.Parent));
            var calculator = (IGridDataImporter)typeof(DataImporter).GetField("importer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(importer);

            OpenImportDataResult result = calculator.OpenData((IGridDataOpenImportDataContext)context);

            Assert.True(result.Result == GridDataOperationResult.Success, result.Message);
            GridDataColumnInfo[] columns = result.Records.Columns.ToArray();
            return result.Records.Select(record => string.Join(" ", columns.Select((column, i) => column.Type == typeof(DateTime) ? DateTime.Parse(record[i]).ToString("MM-dd") : record[i]))).ToArray();
        }

        [Fact]
        public void With_the_planning_licence_the_average_daily_usage_calculator_averages_each_inventorys_past_forward_or_blended_demand()
        {
            Table2 table = Fill(GridDataProviderTests.NewTable(), "AverageDailyUsage", "Inventory Name,@Date,#ADU");
            AddTable(table.Parent, "Inventories", "Inventory Name,ADU Calculation Type,#Past Horizon,#Forward Horizon,#Past Weight,#Forward Weight",
                "P,Past,2,0,0,0", "F,Forward,0,2,0,0", "M,Manual,0,0,0,0", "B,Blended,2,2,1,3");
            // Demand outside an inventory's horizons counts for nothing; two orders of a day add up.
            AddTable(table.Parent, "Demand", "Inventory Name,@Date,#Quantity",
                "P,2026-02-28,4", "P,2026-03-01,6", "P,2026-03-02,10", "P,2026-03-05,50",
                "F,2026-03-02,2", "F,2026-03-03,4", "F,2026-03-04,3", "F,2026-03-04,5", "M,2026-03-02,100",
                "B,2026-02-28,2", "B,2026-03-01,6", "B,2026-03-02,4", "B,2026-03-03,8", "B,2026-03-04,12");

            // Blended: (past average + 3 forward average) / 4, so (4 + 3 * 6) / 4 and (5 + 3 * 10) / 4.
            Assert.Equal(new[] { "P 03-02 5", "P 03-03 8", "F 03-02 3", "F 03-03 6", "B 03-02 5.5", "B 03-03 8.75" },
                Calculate(table, "AverageDailyUsageCalculatorDefinition"));
        }

        [Fact]
        public void With_the_planning_licence_the_decoupled_lead_times_calculator_adds_the_longest_lead_time_of_the_components_not_decoupled()
        {
            Table2 table = Fill(GridDataProviderTests.NewTable(), "DecoupledLeadTimes", "Inventory Name,#DLT");
            AddTable(table.Parent, "Materials", "Material Name", "Bike", "Frame", "Wheel", "Spoke");
            AddTable(table.Parent, "ProductStructure", "Parent Material Name,Component Material Name", "Bike,Frame", "Bike,Wheel", "Wheel,Spoke");
            AddTable(table.Parent, "Inventories", "Inventory Name,Material Name,Site Object Name,?Manufactured,?Decoupling Point,#LT",
                "BikeStock,Bike,Plant,True,True,2", "FrameStock,Frame,Plant,False,False,5", "WheelStock,Wheel,Plant,True,False,1", "SpokeStock,Spoke,Plant,False,True,7");

            // Components come before their parents; the decoupled spokes add nothing to the wheel.
            Assert.Equal(new[] { "SpokeStock 7", "WheelStock 1", "FrameStock 5", "BikeStock 7" }, Calculate(table, "DecoupledLeadTimesCalculatorDefinition"));
        }

        [Fact]
        public void With_the_planning_licence_the_decoupled_lead_times_calculator_takes_a_component_that_a_parent_uses_directly_and_through_another_component()
        {
            Table2 table = Fill(GridDataProviderTests.NewTable(), "DecoupledLeadTimes", "Inventory Name,#DLT");
            AddTable(table.Parent, "Materials", "Material Name", "Bike", "Wheel", "Spoke");
            AddTable(table.Parent, "ProductStructure", "Parent Material Name,Component Material Name", "Bike,Spoke", "Bike,Wheel", "Wheel,Spoke");
            AddTable(table.Parent, "Inventories", "Inventory Name,Material Name,Site Object Name,?Manufactured,?Decoupling Point,#LT",
                "BikeStock,Bike,Plant,True,True,2", "WheelStock,Wheel,Plant,True,False,1", "SpokeStock,Spoke,Plant,False,False,7");

            // The spokes are no cycle: the bike takes the longer of 7 and the wheel's 1 + 7.
            Assert.Equal(new[] { "SpokeStock 7", "WheelStock 8", "BikeStock 10" }, Calculate(table, "DecoupledLeadTimesCalculatorDefinition"));
        }

        [Fact]
        public void With_the_planning_licence_the_buffer_zone_sizes_calculator_sizes_each_decoupling_points_zones_by_day()
        {
            Table2 table = Fill(GridDataProviderTests.NewTable(), "BufferZoneSizes", "Inventory Name,@Date,#Red Zone Size,#Yellow Zone Size,#Green Zone Size");
            AddTable(table.Parent, "Inventories", "Inventory Name,?Decoupling Point,#Estimated ADU,#MOQ,#DOC,Buffer Profile Key", "A,True,5,20,2,P1", "N,False,5,20,2,P1");
            AddTable(table.Parent, "AverageDailyUsage", "Inventory Name,@Date,#ADU", "A,2026-03-02,10");
            AddTable(table.Parent, "DecoupledLeadTimes", "Inventory Name,#DLT", "A,4", "N,4");
            AddTable(table.Parent, "PlannedAdjustmentFactors", "Inventory Name,@Start Date,@End Date,#DAF,#RZAF,#YZAF,#GZAF,#LTAF", "A,2026-03-03,2026-03-03,2,1,0.5,1,1.5");
            AddTable(table.Parent, "BufferProfiles", "Key,#LTF,#VF", "P1,0.5,0.5");

            // 2 March: usage 10, lead time 4: red 10 * 4 * 0.5 * 1.5, yellow 10 * 4, green max(20, 10 * 2, 20).
            // 3 March: the estimated usage 5 doubled, lead time 6: red 45, yellow halved 30, green 30.
            Assert.Equal(new[] { "A 03-02 30 40 20", "A 03-03 45 30 30" }, Calculate(table, "BufferZoneSizesCalculatorDefinition"));
        }

        [Fact]
        public void With_the_planning_licence_the_qualified_spike_demand_calculator_adds_the_orders_over_the_threshold_within_the_spike_horizon()
        {
            Table2 table = Fill(GridDataProviderTests.NewTable(), "QualifiedSpikeDemand", "Inventory Name,@Date,#Quantity");
            AddTable(table.Parent, "Inventories", "Inventory Name,?Decoupling Point,#SHF,#SHC,#STF,#STC", "A,True,0.5,1,0.5,5");
            AddTable(table.Parent, "SalesOrders", "Inventory Name,@Due Date,#Quantity", "A,2026-03-02,100", "A,2026-03-03,30", "A,2026-03-04,20", "A,2026-03-05,10", "A,2026-03-06,18");
            AddTable(table.Parent, "DecoupledLeadTimes", "Inventory Name,#DLT", "A,4");
            AddTable(table.Parent, "BufferZoneSizes", "Inventory Name,@Date,#Red Zone Size", "A,2026-03-02,40", "A,2026-03-03,20");

            // The horizon is 4 * 0.5 + 1 = 3 days from the next day; the threshold red * 0.5 + 5:
            // 25 on 2 March (of 30, 20, 10 only 30), 15 on 3 March (of 20, 10, 18: 38).
            Assert.Equal(new[] { "A 03-02 30", "A 03-03 38" }, Calculate(table, "QualifiedSpikeDemandCalculatorDefinition"));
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
