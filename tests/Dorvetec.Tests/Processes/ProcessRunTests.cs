extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::App.Adapters;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Dorvetec.DorvetecEnums;
using DorvetecApp::Editing;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Processes
{
    public class ProcessRunTests
    {
        // A new project's model with a state Count and, made as the program makes its own
        // processes, a run-initialized process that sets Count to 1, waits 2 and adds 10 if Count is 1.
        static DorvetecApp::AddInRegistry.ExperimentRunner NewModel(out ProcessElement process)
        {
            var project = new AddInDataSource(new ModelContext());
            DorvetecApp::AddInRegistry.ExperimentRunner model = null;
            project.C(created => model = created);
            var definition = model.GetFacilityModel();
            definition.bO().b(new StateVariable2("Count", false, false));
            process = FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Assign("Count", "1").Delay("2").Decide("Count == 1").Assign("Count", "Count + 10").End();
            process.Steps().ForEach(step => step.propertyGroup.Bz());
            return model;
        }

        static IState Count(DorvetecApp::AddInRegistry.ExperimentRunner model) =>
            ((IElementData)((DorvetecApp::App.Elements.ElementRunSpace)model.ActiveModel.GetRootRunSpace()).GetElementData()).States["Count"];

        [Fact]
        public void A_process_of_assign_delay_and_decide_steps_runs_on_the_model_and_leaves_the_values_its_steps_set()
        {
            var model = NewModel(out _);

            Assert.True(model.ExecuteRun());
            Assert.Equal(1.0, Count(model).StateValue);

            model.RunSilent(() => { });
            Assert.Equal(11.0, Count(model).StateValue);
            Assert.Equal(2.0, model.ActiveModel.GetRunClock().CurrentTime());
        }

        [Fact]
        public void A_breakpoint_on_a_step_stops_the_run_there_the_watch_shows_the_value_then_and_running_on_ends_the_run()
        {
            var model = NewModel(out ProcessElement process);
            new BreakpointCommand(process.Steps().Single(step => step.InstanceName == "Decide")).Do();

            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });

            Assert.Equal(2.0, model.ActiveModel.GetRunClock().CurrentTime());
            var watched = new ElementListModel(null, model).RootItem.Children.Single(node => node.Name == "Count");
            Assert.Equal("1", watched.DisplayValue);

            // Run again, as after a pause: the run goes on from the step, past its breakpoint, to its end.
            model.RunSilent(() => { });
            Assert.Equal(11.0, Count(model).StateValue);
        }
    }
}