extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::App.Storage;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.MainWindow;
using GalteZa;
using Xunit;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;

namespace Dorvetec.Tests.Reports
{
    /// <summary>
    /// The documentation report of the model in view, as the main window's Show Documentation Report
    /// Settings command writes it once its options are confirmed with OK.
    /// </summary>
    public class DocumentationReportTests
    {
        [Fact]
        public void The_documentation_report_names_the_models_objects_with_their_values_its_state_property_timer_and_processes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DocumentationReport-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string report = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WorkbenchModels", "Documentation", "New Project_Model1_Documentation");
            try
            {
                MainWindowTests.OnWindowThread(() =>
                {
                    using (var window = MainWindowTests.CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        var controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                        controller.RunCommand(DorvetecCommand.NewProject);
                        controller.RunCommand(DorvetecCommand.AddNewFixedModel);
                        // The library the main window loads into a new project when its setting asks for it.
                        controller.GetProjectContext().A().GetExternalLibraries().LoadFromFile(BuiltOutput.App("Libraries", "StandardLibrary.spfx"), null);
                        FacilityModel model = controller.ActiveRun.GetFacilityModel();
                        var objects = (IIntelligentObjects)model;
                        foreach (string type in new[] { "Source", "Server", "Sink" })
                            objects.CreateObject(type, new FacilityLocation(0, 0, 0));
                        IIntelligentObject booth = objects.Single(placed => placed.ObjectName == "Server1");
                        booth.ObjectName = "PaintBooth";
                        booth.Properties["InitialCost"].Value = "12.5";
                        ((IModel)model).StateDefinitions.AddRealState("BatchCount");
                        ((IModel)model).PropertyDefinitions.AddExpressionProperty("LineSpeed", "1.5");
                        model.CreateElement(ElementDefinitionBase.GetDefinition<TimerElement>(controller.ActiveRun.Model.ay()), "ShiftBell", ElementScope.Public);
                        model.AddNewTable().GetScopeContext().AddPropertyDefinition(new PropertyDefinition("OrderId"));
                        FlowBuilder.StartBuilder(model, "CountBatch", ElementScope.Public, "ShiftBell.Event", null).Begin
                            .Assign("BatchCount", "BatchCount + 1")
                            .End();

                        ShowReport(controller, options => { });
                        string page = File.ReadAllText(report + ".html");
                        Assert.All(new[] { "Model1", "Source1", "PaintBooth", "InitialCost, Value: 12.5", "Sink1", "BatchCount", "LineSpeed", "ShiftBell", "CountBatch", "Assign", "OrderId" }, name => Assert.Contains(name, page));
                        Assert.False(File.Exists(report + ".xml"));

                        ShowReport(controller, options => { options.IncludeProcesses = false; options.OutputXml = true; });
                        page = File.ReadAllText(report + ".html");
                        Assert.Contains("PaintBooth", page);
                        Assert.DoesNotContain("CountBatch", page);
                        string xml = File.ReadAllText(report + ".xml");
                        Assert.Contains("PaintBooth", xml);
                        Assert.DoesNotContain("CountBatch", xml);
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
                File.Delete(report + ".html");
                File.Delete(report + ".xml");
            }
        }

        /// <summary>Runs the command, setting the options in its prompt and confirming them with OK.</summary>
        private static void ShowReport(ProjectController controller, Action<ProjectController.DocumentationOptions> choose)
        {
            using (var answer = new Timer { Interval = 100 })
            {
                answer.Tick += (sender, e) =>
                {
                    foreach (Form prompt in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                    {
                        choose((ProjectController.DocumentationOptions)prompt.Controls.OfType<PropertyGrid>().Single().SelectedObject);
                        prompt.AcceptButton.PerformClick();
                    }
                };
                answer.Start();
                controller.RunCommand(DorvetecCommand.ShowDocumentationReportSettings);
            }
        }
    }
}
