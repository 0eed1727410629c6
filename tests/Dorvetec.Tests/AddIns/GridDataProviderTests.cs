extern alias DorvetecApp;

using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Transactions;
using DorvetecApp::AddInLoader;
using DorvetecApp::AgentStatistics;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::App.Tables;
using DorvetecApp::PropertyGrid;
using DorvetecApp::Timeline;
using GalteZa.Extensions;
using Npgsql;
using Xunit;
using NumericDataType = DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType;

namespace Dorvetec.Tests.AddIns
{
    /// <summary>
    /// Binds a model table to each grid data provider add-in, loaded from a copy of the App's
    /// UserExtensions folder as the add-in loader loads it, and imports its rows as the table's
    /// import command does: the binding first (ImportFromProvider with the provider's settings),
    /// then the import through the active binding.
    /// </summary>
    public class GridDataProviderTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "GridData-" + Guid.NewGuid().ToString("N"));

        public GridDataProviderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        internal static Type[] LoadAddIn(string folder, string name)
        {
            // The build copies each add-in beside the App: 013_App/bin/<Configuration>/UserExtensions.
            BuiltOutput.CopyUserExtensions(Path.Combine(folder, "UserExtensions"), name);
            return AssemblyLoader.LoadTypes(Path.Combine(folder, "UserExtensions", name, name + ".dll"), null).Item2;
        }

        /// <summary>
        /// The New Project and New Model commands' model (behind the licence gate, which refuses
        /// here), with a table as the table view's Add Data Table command adds it, of the given
        /// columns: text columns, and a real column per name starting with a '#'.
        /// </summary>
        internal static Table2 NewTable(params string[] columns) => NewTable(out _, columns);

        internal static Table2 NewTable(out ProjectController controller, params string[] columns)
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            controller = new ProjectController(null, context);
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            Table2 table = controller.GetProjectContext().A().Models[0].GetFacility().AddNewTable();
            foreach (string column in columns)
                table.GetScopeContext().AddPropertyDefinition(column.StartsWith("#")
                    ? new DorvetecApp::App.Properties.NumericPropertyDefinition(column.Substring(1), NumericDataType.Real)
                    : new DorvetecApp::App.Model.PropertyDefinition(column));
            return table;
        }

        internal static string[] Rows(Table2 table)
        {
            return table.GetNameStore().GetRows().OfType<DorvetecApp::App.Model.TableRow>().Select(row => string.Join(" ", row.GetValues().Cast<DorvetecApp::App.Model.PropertyInstance>().Select(value => value.RawValue))).ToArray();
        }

        static string[] Import(Table2 table)
        {
            using (var cache = new DataCache())
            {
                var result = table.ImportFromProvider(TableImportReason.UI, DorvetecApp::StepDefinitions.LogLevel2.Member0, cache, null);
                Assert.True(result.Complete, result.Message);
            }
            return Rows(table);
        }

        internal static string[] BindAndImport(Type[] addIn, Table2 table, string settingsType, params (string Name, object Value)[] settings)
        {
            var provider = (IGridDataProvider)Activator.CreateInstance(addIn.First(type => typeof(IGridDataProvider).IsAssignableFrom(type)), true);
            Type type = addIn.First(t => t.Name == settingsType);
            object values = Activator.CreateInstance(type, true);
            foreach (var setting in settings)
                type.GetProperty(setting.Name).SetValue(values, setting.Value);
            var bytes = (byte[])type.GetMethod("ToBytes", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(values, null);

            Assert.True(table.ImportFromProvider(provider, "Binding", bytes).Complete);
            return Import(table);
        }

        string[] BindToXml(Table2 table)
        {
            File.WriteAllText(Path.Combine(folder, "rows.xslt"),
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><Rows>" +
                "<xsl:for-each select='orders/order'><Row><Id><xsl:value-of select='@id'/></Id><Qty><xsl:value-of select='@qty'/></Qty></Row></xsl:for-each>" +
                "</Rows></xsl:template></xsl:stylesheet>");
            return BindAndImport(LoadAddIn(folder, "XMLGridDataProvider"), table, "XMLGridDataSettings",
                ("InputFileOrFolderName", Path.Combine(folder, "orders.xml")), ("StylesheetFileName", Path.Combine(folder, "rows.xslt")));
        }

        [Fact]
        public void The_XML_provider_fills_a_table_with_the_rows_a_stylesheet_makes_of_an_XML_file()
        {
            File.WriteAllText(Path.Combine(folder, "orders.xml"), "<orders><order id='A1' qty='3'/><order id='B2' qty='5.5'/></orders>");

            Assert.Equal(new[] { "A1 3", "B2 5.5" }, BindToXml(NewTable("Id", "#Qty")));
        }

        [Fact]
        public void A_keyed_table_imported_again_updates_the_rows_whose_key_comes_again_appends_the_new_and_deletes_the_rest()
        {
            File.WriteAllText(Path.Combine(folder, "orders.xml"), "<orders><order id='A1' qty='3'/><order id='B2' qty='5.5'/></orders>");
            Table2 table = NewTable("Id", "#Qty");
            table.GetScopeContext().SetKeyProperty(table.GetScopeContext().G("Id"));
            table.ImportType = Table2.TableImportType.UpdateAppendDelete;
            BindToXml(table);
            var kept = table.GetNameStore().GetRows()[1];

            File.WriteAllText(Path.Combine(folder, "orders.xml"), "<orders><order id='C3' qty='1'/><order id='B2' qty='7'/></orders>");

            Assert.Equal(new[] { "B2 7", "C3 1" }, Import(table));
            Assert.Same(kept, table.GetNameStore().GetRows()[0]);
        }

        [Fact]
        public void The_ADO_provider_fills_a_table_from_a_PostgreSQL_table()
        {
            // The role and database that .ci/run creates on the local PostgreSQL server.
            string table = "orders_" + Guid.NewGuid().ToString("N");
            const string connection = "Host=127.0.0.1;Port=5432;Database=dorvetec_tests;Username=dorvetec;Password=dorvetec";
            // Under Mono, a NetTcpBinding channel factory (the replication dispatcher's, in earlier
            // tests on this thread) leaves its thread in a transaction that never ends; the connections
            // here would enlist in it, and the rows written here would stay uncommitted, unseen by
            // the add-in's connection, which would hold the table from the DROP.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (var database = new NpgsqlConnection(connection))
            {
                database.Open();
                using (var create = new NpgsqlCommand("CREATE TABLE " + table + " (id text, qty double precision); INSERT INTO " + table + " VALUES (@a, 3), (@b, 5.5)", database))
                {
                    create.Parameters.AddWithValue("a", "A1");
                    create.Parameters.AddWithValue("b", "B2");
                    create.ExecuteNonQuery();
                }
                try
                {
                    string[] rows = BindAndImport(LoadAddIn(folder, "ADOGridDataProvider"), NewTable("id", "#qty"), "ADOGridDataSettings",
                        ("DatabaseType", "PostgreSQL"), ("Server", "127.0.0.1"), ("Port", 5432), ("DbName", "dorvetec_tests"),
                        ("UserID", "dorvetec"), ("Password", "dorvetec"), ("TableName", table));

                    Assert.Equal(new[] { "A1 3", "B2 5.5" }, rows);
                }
                finally
                {
                    new NpgsqlCommand("DROP TABLE " + table, database).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void The_MES_provider_fills_a_table_from_an_MES_view()
        {
            var view = new DataTable("job_view");
            view.Columns.Add("job_id", typeof(string));
            view.Columns.Add("qty_reqd", typeof(double));
            view.Rows.Add("J1", 3.0);
            view.Rows.Add("J2", 5.5);
            var data = new DataSet("MES");
            data.Tables.Add(view);
            data.WriteXml(Path.Combine(folder, "job_view.xml"), XmlWriteMode.WriteSchema);
            Environment.SetEnvironmentVariable("FACTMES_DATA", folder);
            try
            {
                string[] rows = BindAndImport(LoadAddIn(folder, "WonderwareMES"), NewTable("job_id", "#qty_reqd"), "WonderwareMESGridDataSettings",
                    ("TableOrViewName", "job_view"));

                Assert.Equal(new[] { "J1 3", "J2 5.5" }, rows);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FACTMES_DATA", null);
            }
        }

        [Fact]
        public void A_bound_table_is_imported_anew_when_its_model_imports_its_tables_before_a_run()
        {
            File.WriteAllText(Path.Combine(folder, "orders.xml"), "<orders><order id='A1' qty='3'/><order id='B2' qty='5.5'/></orders>");
            Table2 table = NewTable("Id", "#Qty");
            BindToXml(table);
            File.WriteAllText(Path.Combine(folder, "orders.xml"), "<orders><order id='C3' qty='1'/></orders>");

            // As the run does before it starts (ExperimentRunner.ExecuteRun).
            Assert.Equal(LoadState.Completed, table.Parent.Runtime.ImportTables(Table2.ColumnRole.Key, 1, null, true, null, null));
            Assert.Equal(new[] { "C3 1" }, Rows(table));
        }
    }
}
