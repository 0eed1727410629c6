extern alias DorvetecApp;

using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::App.Model;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Dorvetec.DorvetecEnums;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Processes
{
    public class ProcessRunTests
    {
        [Fact]
        public void A_process_of_assign_delay_and_decide_steps_runs_on_the_model_and_leaves_the_values_its_steps_set()
        {
            var project = new AddInDataSource(new ModelContext());
            DorvetecApp::AddInRegistry.ExperimentRunner model = null;
            project.C(created => model = created);
            var definition = model.GetFacilityModel();
            definition.bO().b(new StateVariable2("Count", false, false));
            // The model's run-initialized process, made as the program makes its own processes.
            var process = FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Assign("Count", "1").Delay("2").Decide("Count == 1").Assign("Count", "Count + 10").End();
            process.Steps().ForEach(step => step.propertyGroup.Bz());

            Assert.True(model.ExecuteRun());
            IState count = ((IElementData)((DorvetecApp::App.Elements.ElementRunSpace)model.ActiveModel.GetRootRunSpace()).GetElementData()).States["Count"];
            Assert.Equal(1.0, count.StateValue);

            model.RunSilent(() => { });
            Assert.Equal(11.0, count.StateValue);
            Assert.Equal(2.0, model.ActiveModel.GetRunClock().CurrentTime());
        }
    }
}
