extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Tables;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.AddIns;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.DefinitionCommandTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Tables
{
    /// <summary>The tables view's import commands: its binding commands over a table bound to the XML grid data add-in, and its CSV import.</summary>
    public class TableImportCommandTests
    {
        /// <summary>
        /// In the window, a new model's table bound (bindings times) to the XML add-in as
        /// GridDataProviderTests binds it, importing the file the test gets, and the model's tables
        /// view, the active view, with the table selected.
        /// </summary>
        static void InTablesView(int bindings, Action<ProjectController, Table2, string> test)
        {
            string folder = Path.Combine(Path.GetTempPath(), "TableImport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                InWindow(window =>
                {
                    ProjectController controller = Field<ProjectController>(window, "sessionManager");
                    ExperimentRunner model = NewModel(controller);
                    Table2 table = model.GetFacility().AddNewTable();
                    table.GetScopeContext().AddPropertyDefinition(new DorvetecApp::App.Model.PropertyDefinition("Id"));

                    string xml = Path.Combine(folder, "orders.xml"), xslt = Path.Combine(folder, "rows.xslt");
                    File.WriteAllText(xml, "<orders><order id='A1'/></orders>");
                    File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><Rows>" +
                        "<xsl:for-each select='orders/order'><Row><Id><xsl:value-of select='@id'/></Id></Row></xsl:for-each></Rows></xsl:template></xsl:stylesheet>");
                    Type[] addIn = GridDataProviderTests.LoadAddIn(folder, "XMLGridDataProvider");
                    for (int i = 0; i < bindings; i++)
                        GridDataProviderTests.BindAndImport(addIn, table, "XMLGridDataSettings", ("InputFileOrFolderName", xml), ("StylesheetFileName", xslt));

                    var tables = new DorvetecApp::App.Containers.TableView(controller, model, null);
                    controller.GetModelViewContainer().TablesView = tables.Model();
                    ShowActive(window, controller, tables);
                    tables.Model().SelectItem(table);
                    test(controller, table, xml);
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void The_import_all_bound_grid_data_command_imports_a_bound_table_again()
        {
            InTablesView(1, (controller, table, xml) =>
            {
                Assert.Equal(new[] { "A1" }, GridDataProviderTests.Rows(table));
                File.WriteAllText(xml, "<orders><order id='B2'/><order id='C3'/></orders>");
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.True(controller.IsCommandEnabled(DorvetecCommand.ImportAllBoundGridData));
                controller.RunCommand(DorvetecCommand.ImportAllBoundGridData);

                Assert.Equal(new[] { "B2", "C3" }, GridDataProviderTests.Rows(table));
                controller.RunCommand(DorvetecCommand.Undo);
                Assert.Equal(new[] { "A1" }, GridDataProviderTests.Rows(table));
            });
        }

        [Fact]
        public void The_import_binding_pickers_show_the_selected_tables_import_bindings_and_make_the_chosen_one_active()
        {
            InTablesView(2, (controller, table, xml) =>
            {
                string[] names = table.GetImportBindings().Select(binding => binding.Name).ToArray();
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                // The second binding, made last, is the active one.
                Assert.Equal(names[1], controller.GetCommandValue(DorvetecCommand.SelectActiveTableDataImportBinding));
                Assert.Equal(names, ((System.Collections.IEnumerable)controller.GetCommandDefault(DorvetecCommand.SelectActiveTableDataImportBinding)).Cast<string>());

                // The model's picker sets the binding of that name active on every table that has one.
                controller.SetCommandValue(DorvetecCommand.SelectGlobalTableDataImportBinding, names[0]);
                Assert.Equal(names[0], table.ImportBinding.Name);
            });
        }

        [Fact]
        public void A_row_an_add_in_made_stays_when_a_CSV_file_is_imported_into_its_table()
        {
            InTablesView(0, (controller, table, xml) =>
            {
                table.Name = "Orders";
                // The add-in's row, made through the API of the design context the window hands a design add-in.
                new DesignContext(controller).ActiveModel.Tables["Orders"].Rows.Create().Properties["Id"].Value = "A1";
                string csv = Path.Combine(Path.GetDirectoryName(xml), "orders.csv");
                File.WriteAllText(csv, "Id\nB2\nC3\n");

                // The command's file dialog is answered with the file as its Open button answers (a click there can hang
                // under Mono): the dialog, the form's owner, takes the file's name, and the form closes with OK.
                using (var answer = new Timer { Interval = 200 })
                {
                    answer.Tick += (sender, e) =>
                    {
                        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                        {
                            answer.Stop();
                            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                            var owner = (FileDialog)dialog.GetType().GetField("owner", flags).GetValue(dialog);
                            owner.FileName = csv;
                            typeof(FileDialog).GetField("disable_form_closed_event", flags).SetValue(owner, true);
                            dialog.DialogResult = DialogResult.OK;
                        }
                    };
                    answer.Start();
                    controller.RunCommand(DorvetecCommand.ImportToTable);
                }

                Assert.Equal(new[] { "A1", "B2", "C3" }, GridDataProviderTests.Rows(table));
            });
        }
    }
}
