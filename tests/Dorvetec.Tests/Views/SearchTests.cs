extern alias DorvetecApp;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Tables;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Parsing;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using GalteZa;
using Xunit;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Views
{
    public class SearchTests
    {
        [Fact]
        public void The_search_panel_finds_a_placed_object_by_its_name_or_a_property_value_and_nothing_for_a_name_that_is_nowhere()
        {
            InWindow(window =>
            {
                // The standard library's Server and Sink placed in a new project's model; the server renamed and given a value.
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                controller.RunCommand(DorvetecCommand.NewProject);
                controller.RunCommand(DorvetecCommand.AddNewFixedModel);
                AddInDataSource project = controller.GetProjectContext().A();
                project.GetExternalLibraries().LoadFromFile(BuiltOutput.App("Libraries", "StandardLibrary.spfx"), null);
                var objects = (IIntelligentObjects)project.Models[0].GetFacilityModel();
                IIntelligentObject server = objects.CreateObject("Server", new FacilityLocation(1, 0, 0));
                objects.CreateObject("Sink", new FacilityLocation(3, 0, 0));
                server.ObjectName = "MarzipanOven";
                server.Properties["ExpectedOperationTimeExpression"].Value = "Random.Triangular(0.1, 0.2, 0.4)";

                IEnumerable<string> Found(string text) => FoundInWindow(window, text);
                Assert.Contains("MarzipanOven: MarzipanOven", Found("marzipan"));
                Assert.Contains("Sink1: Sink1", Found("Sink1"));
                Assert.Equal(new[] { "MarzipanOven: Random.Triangular(0.1, 0.2, 0.4)" }, Found("triangular"));
                Assert.Empty(Found("Nowhere"));
            });
        }

        [Fact]
        public void The_search_panel_finds_a_steps_property_value_set_after_the_step_was_added_and_nothing_of_the_step_once_it_is_deleted()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                controller.RunCommand(DorvetecCommand.NewProject);
                controller.RunCommand(DorvetecCommand.AddNewFixedModel);
                FacilityModel model = controller.GetProjectContext().A().Models[0].GetFacilityModel();
                // A process KneadDough of the model with a Delay step, renamed, its delay time set once it is in the process.
                ProcessElement process = FlowBuilder.StartBuilder(model, "KneadDough", ElementScope.Public, null, null).Begin.Delay("1").End();
                StepBase step = process.Steps().Single(added => added.InstanceName == "Delay");
                step.InstanceName = "ProofTimer";
                step.propertyGroup["DelayTime"].HXJ = "Random.Triangular(0.1, 0.2, 0.4)";

                Assert.Equal(new[] { "ProofTimer: Random.Triangular(0.1, 0.2, 0.4)" }, FoundInWindow(window, "triangular"));
                process.RemoveStep(step, false);
                Assert.Empty(FoundInWindow(window, "triangular"));
                Assert.Empty(FoundInWindow(window, "ProofTimer"));
            });
        }

        // The text typed in the window's search panel, the items its results grid lists.
        static IEnumerable<string> FoundInWindow(DorvetecDesign window, string text)
        {
            var panel = Field<Control>(window, "messagePanel");
            Find<TextEdit>(panel).Text = text;
            return ((IEnumerable<ISearchItem>)Find<GridControl>(panel).DataSource).Select(item => item.ItemName + ": " + item.Value);
        }
    }
}
