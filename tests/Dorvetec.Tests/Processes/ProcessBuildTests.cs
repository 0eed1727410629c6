extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::App.Model;
using Xunit;

namespace Dorvetec.Tests.Processes
{
    public class ProcessBuildTests
    {
        [Fact]
        public void A_new_models_process_takes_assign_delay_and_decide_steps_whose_values_compile_against_the_models_state()
        {
            var project = new AddInDataSource(new ModelContext());
            DorvetecApp::AddInRegistry.ExperimentRunner model = null;
            project.C(created => model = created);
            var definition = model.GetFacilityModel();
            definition.bO().b(new StateVariable2("Count", false, false));
            var process = definition.AddProcess();

            FlowBuilder.StartBuilder(process).Begin.Assign("Count", "1").Delay("2").Decide("Count == 1").Assign("Count", "Count + 10").End();

            Assert.Equal(new[] { "AssignStepInstance", "DelayStep", "DecideStep2", "AssignStepInstance" },
                process.Steps().Skip(2).Select(step => step.GetType().Name));
            Assert.All(process.Steps(), step => Assert.Null(step.propertyGroup.FindFirstError()));
        }
    }
}
