extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::App.Storage;
using DorvetecApp::App.Tables;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.DefinitionCommandTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;
using RunEndType = Dorvetec.RunEndType;

namespace Dorvetec.Tests.Tables
{
    public class OutputTableTests
    {
        [Fact]
        public void The_add_output_table_command_makes_an_output_table_and_an_add_row_step_with_no_key_value_on_it_stops_only_at_the_licences_row_limit()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var tables = new DorvetecApp::App.Containers.TableView(controller, model, null);
                controller.GetModelViewContainer().TablesView = tables.Model();
                ShowActive(window, controller, tables);

                // The tables view's Add Output Table, then the table renamed Log.
                controller.RunCommand(DorvetecCommand.AddOutputTable);
                Table2 table = model.GetFacility().GetTables().OfType<Table2>().Single();
                Assert.False(table.GetScopeContext().IsDataDefined());
                table.Name = "Log";

                // A timer each hour executes Bump: Count = Count + 1, then Add Row Log with no key value.
                FacilityModel facility = model.GetFacilityModel();
                facility.GetStates().Add(new StateVariable2("Count", false, false));
                facility.CreateElement(ElementDefinitionBase.GetDefinition<TimerElement>(model.Model.ay()), "Tick", ElementScope.Public);
                FlowBuilder.StartBuilder(facility, "OnTick", ElementScope.Public, "Tick.Event", null).Begin.Execute("Bump").End();
                FlowBuilder.StartBuilder(facility, "Bump", ElementScope.Public, null, null).Begin.Assign("Count", "Count + 1").AddRow("Log").End();
                model.GetSettings().RunEndType = RunEndType.RunLength;
                model.GetSettings().EndTimeHours = 6;
                // Without a licence (none is valid here) an output table takes no row in a run
                // (AddInDataSource.BY): the first Add Row, past the step's own checks, is refused
                // there and the run stops on the row it could not add; the empty key value passed
                // the step's checks, which threw an ExpressionException reading it as a key given.
                Assert.IsNotType<DorvetecApp::Engine.ExpressionException>(Record.Exception(() => model.RunFast(null)));

                var root = (ObjectRunSpace)model.ActiveModel.GetRootRunSpace();
                Assert.Equal(0.0, model.GetSimulatedTime());
                Assert.Equal("1", root.StateRunSpaces.Single(state => state.Name == "Count").ExportTableValue().ToString());
                Assert.Equal(0, root.TableRunSpaces[table.GetRunIndex()].GetCount());
            });
        }
    }
}
