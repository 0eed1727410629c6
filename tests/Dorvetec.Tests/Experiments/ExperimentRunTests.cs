extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using DorvetecApp::AddInLoader;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Diagnostics;
using DorvetecApp::App.Drawing;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Experiments
{
    /// <summary>
    /// What the licence gate leaves of the experiments without a licence: the run of an experiment and the
    /// experiment add-ins of UserExtensions (the BiPass pair) are both refused.
    /// </summary>
    public class ExperimentRunTests
    {
        [Fact]
        public void Without_a_licence_an_experiment_of_two_scenarios_is_refused_its_run()
        {
            var project = new FreeSpaceSteeringModel(new ModelContext());
            project.A(DorvetecApp::Dorvetec.ObjectClass.Fixed, null, null);
            IModel model = project.Models.Last().GetFacility();
            IExperiment experiment = ((INamedMutableDorvetecCollection<IExperiment>)model.Experiments).Create("Experiment1");
            experiment.Scenarios.Create("Low");
            experiment.Scenarios.Create("High");

            var error = Assert.Throws<InvalidOperationException>(() => experiment.Run());

            Assert.Equal("Runtime limits exceeded on one more models in the experiment's parent project.", error.Message);
        }

        [Fact]
        public void Without_a_licence_the_add_in_registrar_registers_no_unsigned_experiment_add_in_only_the_programs_own()
        {
            string userExtensions = Path.Combine(Path.GetTempPath(), "UserExtensions-" + Guid.NewGuid().ToString("N"));
            BuiltOutput.CopyUserExtensions(userExtensions, "BiPass");
            try
            {
                var context = new ModelContext();
                AddInRegistrar.RegisterAddIns(new[] { userExtensions }, null, context, new ExperimentationAddInDefinition(context));

                IExperimentAddInCollection addIns = ExperimentationRegistry.A(context);
                Assert.Equal(new[] { "Run Scenarios" }, Enumerable.Range(0, addIns.Count).Select(i => addIns[i].Name));
            }
            finally
            {
                Directory.Delete(userExtensions, true);
            }
        }
    }
}
