extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using Dorvetec.Tests.Run;
using DorvetecApp::AddInLoader;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Diagnostics;
using DorvetecApp::App.Drawing;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Properties;
using DorvetecApp::Packaging2;
using DorvetecApp::Parsing;
using GalteZa;
using GalteZa.Extensions;
using Xunit;
using AddInDataSource = DorvetecApp::AddInRegistry.AddInDataSource;
using ExperimentRunner = DorvetecApp::AddInRegistry.ExperimentRunner;
using RunEndType = Dorvetec.RunEndType;
using NumericDataType = DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType;

namespace Dorvetec.Tests.Experiments
{
    /// <summary>
    /// What the licence gate leaves of the experiments without a licence: the run of an experiment and the
    /// experiment add-ins of UserExtensions (the BiPass pair) are both refused. Below the gate, an experiment
    /// runs its scenarios' replications through its add-in's runner.
    /// </summary>
    public class ExperimentRunTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ExperimentRunTests-" + Guid.NewGuid().ToString("N"));

        public ExperimentRunTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Without_a_licence_an_experiment_of_two_scenarios_is_refused_its_run()
        {
            var project = new FreeSpaceSteeringModel(new ModelContext());
            project.CreateModel(DorvetecApp::Dorvetec.ObjectClass.Fixed, null, null);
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

        /// <summary>
        /// A new project's model (the run tests' model, whose process counts the ten entities it serves in ten hours in
        /// the state Served) with the model property Increment, which the experiment shows as a control, saved to a file
        /// (the experiment's replications read a copy of the project's file); an experiment of it with the maximized
        /// response Served, the model's value of the expression given, and the scenarios Low and High, whose Increment is
        /// 1 and 2. Of the model given in place of the run tests' model when one is.
        /// </summary>
        Experiment2 NewExperiment(string served, ExperimentRunner model = null)
        {
            model ??= SimulationRunTests.NewModel();
            model.GetFacilityModel().Bw().Add(new NumericPropertyDefinition("Increment", NumericDataType.Real, "1"));
            string path = Path.Combine(folder, "Experiment.spfx");
            var project = (AddInDataSource)model.Model;
            using (Stream stream = File.Create(path))
                project.WriteProject(stream, PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, XmlWriteContext.XmlWriteModes.DQn);
            project.FileName = path;

            IExperiment experiment = model.GetFacilityModel().Experiments.Create("Experiment1");
            IExperimentResponse response = experiment.Responses.Create("Served");
            response.Expression = served;
            response.Objective = ResponseObjective.Maximize;
            foreach (IScenario scenario in experiment.Scenarios)
                scenario.Active = false;
            foreach (var (name, value) in new[] { ("Low", "1"), ("High", "2") })
            {
                IScenario scenario = experiment.Scenarios.Create(name);
                Assert.True(scenario.SetControlValue(experiment.Controls["Increment"], value));
                scenario.ReplicationsRequired = 2;
            }
            return (Experiment2)experiment;
        }

        static double Response(IExperiment experiment, string scenario, int replication)
        {
            double value = double.NaN;
            Assert.True(experiment.Scenarios[scenario].GetResponseValueForReplication(experiment.Responses["Served"], replication, ref value));
            return value;
        }

        [Fact]
        public void An_experiment_of_two_scenarios_runs_their_replications_and_gives_each_the_response_its_control_value_makes()
        {
            IExperiment experiment = NewExperiment("Increment * Served");

            // Below the Run Experiment command's licence gate (Experiment2.CanRun): the experiment's own run, through
            // the host's runner (no add-in is chosen).
            ((Experiment2)experiment).Execute();

            Assert.Equal(new[] { 2, 2 }, new[] { "Low", "High" }.Select(name => experiment.Scenarios[name].ReplicationsCompleted));
            Assert.Equal(new[] { 10.0, 10.0, 20.0, 20.0 }, new[] { Response(experiment, "Low", 1), Response(experiment, "Low", 2), Response(experiment, "High", 1), Response(experiment, "High", 2) });
        }

        [Fact]
        public void The_scenario_grids_column_of_a_control_has_the_name_its_lookups_strip_the_suffix_from_once()
        {
            Experiment2 experiment = NewExperiment("Served");

            var columns = ((System.ComponentModel.ITypedList)experiment).GetItemProperties(null);
            Assert.NotNull(columns.Find("Increment_ExperimentControl", false));
        }

        [Fact]
        public void A_control_renamed_inside_nested_edits_reaches_the_scenario_grid_when_the_outermost_edit_ends()
        {
            ExperimentRunner model = SimulationRunTests.NewModel();
            Experiment2 experiment = NewExperiment("Served", model);
            var changes = new System.Collections.Generic.List<System.ComponentModel.ListChangedType>();
            ((System.ComponentModel.IBindingList)experiment).ListChanged += (sender, e) => changes.Add(e.ListChangedType);

            experiment.BeginEdit();
            experiment.BeginEdit();
            model.GetFacilityModel().Bw()["Increment"].Name = "Step";
            experiment.EndEdit();
            Assert.Empty(changes);
            experiment.EndEdit();

            Assert.NotEmpty(changes);
        }

        [Fact]
        public void After_an_experiment_runs_its_results_grid_in_the_window_shows_the_experiments_statistics()
        {
            Views.ViewFactoryTests.InWindow(window =>
            {
                var experiment = NewExperiment("Served");
                experiment.Execute();

                // The experiment's results tab, opened with the window's services.
                var services = MainWindow.MainWindowTests.Field<DorvetecApp::App.ResourceLocations.ServiceHost>(window, "hostServices");
                var results = new DorvetecApp::App.Gauges.ResultGridItem(null, null, experiment);
                results.ShowView(services);
                var grid = Views.ViewFactoryTests.Find<DevExpress.XtraPivotGrid.PivotGridControl>((System.Windows.Forms.Control)results.HostView);
                Assert.Same(experiment.StatisticsSummaries(), grid.DataSource);
                results.CloseView(services);
            });
        }

        [Fact]
        public void An_experiment_of_the_standard_librarys_line_gives_each_scenario_the_statistics_and_responses_of_its_replications()
        {
            ExperimentRunner model = SimulationRunTests.Line(SimulationRunTests.NewController());
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 10;
            IExperiment experiment = NewExperiment("Sink1.InputBuffer.NumberEntered", model);
            ((Experiment2)experiment).Execute();
            model.RunFast(null);

            // Each scenario's rows of the results grid: the Sink's input buffer took in, on average over the two
            // replications, the entities a single run destroys.
            Assert.All(new[] { "Low", "High" }, name => Assert.Equal(SimulationRunTests.Destroyed(model), ((IScenarioResults)experiment.Scenarios[name])
                .Single(row => row.ObjectName == "Sink1" && row.DataSource == "InputBuffer" && row.DataItem == "NumberEntered").Average));
            // A response naming a placed object's element function: every replication's Sink took in as many.
            Assert.All(new[] { "Low", "High" }, name => Assert.Equal(SimulationRunTests.Destroyed(model), Response(experiment, name, 1)));
        }

        /// <summary>
        /// The BiPass add-in of the type given, loaded from UserExtensions as the registrar loads an add-in, below its
        /// licence check, which refuses the unsigned library without a licence, made the experiment's chosen add-in.
        /// </summary>
        static void ChooseBiPass(Experiment2 experiment, string definitionType)
        {
            Type type = AssemblyLoader.LoadTypes(BuiltOutput.App("UserExtensions", "BiPass", "BiPass.dll"), null).Item2.Single(t => t.Name == definitionType);
            var definition = (IExperimentationAddInDefinition)Activator.CreateInstance(type, true);
            var chosen = new NamedIdentifier(definition.UniqueID, definition.Name);
            chosen.SetAddIn(definition.CreateExperimentationAddIn(experiment));
            experiment.SwapAddInSource(chosen);
        }

        [Theory]
        [InlineData("BiPassAddInDefinition")]
        [InlineData("BiPassWithRinottAddInDefinition")]
        public void A_BiPass_add_in_runs_the_experiment_until_only_the_better_scenario_is_left_active(string definitionType)
        {
            // The response varies from replication to replication with the run's own random numbers.
            Experiment2 experiment = NewExperiment("Increment * Served + Random.Uniform(0, 1)");
            ChooseBiPass(experiment, definitionType);
            IExperiment run = experiment;
            if (run.Parameters["Indifference Zone"] != null)
                run.Parameters["Indifference Zone"].Value = "1";

            experiment.Execute();

            Assert.Equal(new[] { false, true }, new[] { "Low", "High" }.Select(name => run.Scenarios[name].Active));
            Assert.True(run.Scenarios["High"].ReplicationsCompleted >= 6);
        }

        [Fact]
        public void The_BiPass_add_in_with_Rinott_and_no_indifference_zone_runs_nothing_and_tells_why_in_the_experiments_messages()
        {
            Experiment2 experiment = NewExperiment("Increment * Served");
            ChooseBiPass(experiment, "BiPassWithRinottAddInDefinition");
            var messages = new System.Collections.Generic.List<string>();
            experiment.MessagePosted += (sender, e) => messages.Add(e.Output);

            experiment.Execute();

            IExperiment run = experiment;
            Assert.Equal(new[] { 0, 0 }, new[] { "Low", "High" }.Select(name => run.Scenarios[name].ReplicationsCompleted));
            Assert.Contains("Indifference zone must be greater than zero.", messages);
        }
    }
}
