extern alias DorvetecApp;

using System;
using System.IO;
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
    /// <summary>The tables view's import commands over a table bound to the XML grid data add-in.</summary>
    public class TableImportCommandTests
    {
        [Fact]
        public void The_import_all_bound_grid_data_command_imports_a_bound_table_again()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ImportAll-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                InWindow(window =>
                {
                    ProjectController controller = Field<ProjectController>(window, "sessionManager");
                    controller.RunCommand(DorvetecCommand.NewProject);
                    controller.RunCommand(DorvetecCommand.AddNewFixedModel);
                    ExperimentRunner model = controller.GetProjectContext().A().Models[0];
                    Table2 table = model.GetFacility().AddNewTable();
                    table.GetScopeContext().AddPropertyDefinition(new DorvetecApp::App.Model.PropertyDefinition("Id"));

                    // The table bound to the XML add-in as GridDataProviderTests binds it.
                    string xml = Path.Combine(folder, "orders.xml"), xslt = Path.Combine(folder, "rows.xslt");
                    File.WriteAllText(xml, "<orders><order id='A1'/></orders>");
                    File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><Rows>" +
                        "<xsl:for-each select='orders/order'><Row><Id><xsl:value-of select='@id'/></Id></Row></xsl:for-each></Rows></xsl:template></xsl:stylesheet>");
                    Assert.Equal(new[] { "A1" }, GridDataProviderTests.BindAndImport(GridDataProviderTests.LoadAddIn(folder, "XMLGridDataProvider"), table,
                        "XMLGridDataSettings", ("InputFileOrFolderName", xml), ("StylesheetFileName", xslt)));

                    // The model's tables view, the active view.
                    var tables = new DorvetecApp::App.Containers.TableView(controller, model, null);
                    controller.GetModelViewContainer().TablesView = tables.Model();
                    ShowActive(window, controller, tables);

                    File.WriteAllText(xml, "<orders><order id='B2'/><order id='C3'/></orders>");
                    controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                    Assert.True(controller.IsCommandEnabled(DorvetecCommand.ImportAllBoundGridData));
                    controller.RunCommand(DorvetecCommand.ImportAllBoundGridData);

                    Assert.Equal(new[] { "B2", "C3" }, GridDataProviderTests.Rows(table));
                    controller.RunCommand(DorvetecCommand.Undo);
                    Assert.Equal(new[] { "A1" }, GridDataProviderTests.Rows(table));
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
