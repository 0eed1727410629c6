extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorvetecApp::AgentPopulations;
using DorvetecApp::App.Adapters;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.MainWindow;
using Xunit;

namespace Dorvetec.Tests.Symbols
{
    public class CadImportTests
    {
        // Two lines of a drawing in metres: 10 along x, then 5 along y.
        const string Drawing = "0\nSECTION\n2\nHEADER\n9\n$INSUNITS\n70\n6\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n" +
            "0\nLINE\n8\n0\n10\n0.0\n20\n0.0\n30\n0.0\n11\n10.0\n21\n0.0\n31\n0.0\n" +
            "0\nLINE\n8\n0\n10\n10.0\n20\n0.0\n30\n0.0\n11\n10.0\n21\n5.0\n31\n0.0\n0\nENDSEC\n0\nEOF\n";

        [Fact]
        public void A_DXF_drawing_imports_as_a_symbol_with_its_lines()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CadImport-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Conveyor.dxf");
            File.WriteAllText(file, Drawing);
            try
            {
                MainWindowTests.OnWindowThread(() =>
                {
                    using (var window = MainWindowTests.CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        ProjectController controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                        controller.RunCommand(DorvetecCommand.NewProject);
                        var notices = new List<string>();
                        MainWindowTests.Field<DorvetecApp::App.ResourceLocations.ServiceHost>(window, "hostServices").SuppressInteractiveNotifications(notices.Add);

                        // What the import command does once its file is chosen: the importer the window registered for
                        // the extension, with the controller's own options prompt, imported as a project symbol; the
                        // importer's options and the import question are answered with OK and Yes.
                        var importers = (List<IImporterInfo>)typeof(ProjectController).GetField("outputItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
                        IImporterInfo cad = importers.First(info => info.FileExtensions.Contains("dxf"));
                        var prompt = (IImportOptionsPrompt)Activator.CreateInstance(typeof(ProjectController).GetNestedType("ImporterContext", BindingFlags.NonPublic), controller);
                        using (var answer = new Timer { Interval = 200 })
                        {
                            answer.Tick += (sender, e) =>
                            {
                                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                                    dialog.DialogResult = dialog.GetType().Name.Contains("MessageBox") ? DialogResult.Yes : DialogResult.OK;
                            };
                            answer.Start();
                            IGraphicsImporter importer = cad.CreateImporterFor(file, prompt);
                            object asProjectSymbol = Enum.Parse(typeof(ProjectController).GetNestedType("ImportMode2", BindingFlags.NonPublic), "Compact");
                            typeof(ProjectController).GetMethod("ImportGeometry", BindingFlags.Instance | BindingFlags.NonPublic)
                                .Invoke(controller, new object[] { importer, "not imported", asProjectSymbol });
                        }
                        Assert.True(notices.Count == 0, string.Join("; ", notices));

                        SymbolDefinition symbol = controller.GetProjectContext().A().bz().GetItems().Last();
                        Assert.Equal("Conveyor", symbol.Name);
                        Assert.Equal(10.0, symbol.GetWidth(), 3);
                        Assert.Equal(5.0, symbol.GetDepth(), 3);
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
