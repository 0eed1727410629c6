extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Definitions;
using DorvetecApp::App.Properties;
using DorvetecApp::App.Tables;
using DorvetecApp::Commands;
using DorvetecApp::Packaging2;
using DorvetecApp::Parsing;
using Dorvetec.Tests.Project;
using Dorvetec.Tests.Run;
using GalteZa;
using Xunit;
using BoundsType = DorvetecApp::Dorvetec.Containers.BoundsType;
using NumericDataType = DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType;
using ReplicationRunType = DorvetecApp::App.Experimentation.Experiment2.ReplicationRunType;

namespace Dorvetec.Tests.Plans
{
    public class RiskAnalysisTests
    {
        [Fact]
        public void An_observation_added_to_a_result_leaves_the_result_and_its_earlier_copies_as_they_were()
        {
            TargetResult first = TargetResult.Initial.WithObservation(2, BoundsType.WithinBounds);
            TargetResult copy = first.WithInteractive(7, null);
            TargetResult second = first.WithObservation(10, BoundsType.BelowBounds);

            Assert.Equal(new[] { 2.0 }, first.GetObservations());
            Assert.Equal(new[] { 2.0 }, copy.GetObservations());
            Assert.Equal(2, copy.Mean());
            Assert.Equal(1, copy.InBoundsRatio());
            Assert.Equal(new[] { 2.0, 10.0 }, second.GetObservations());
        }

        [Fact]
        public void A_risk_analysis_gives_each_rows_target_an_observation_of_each_replication_and_the_probability_they_make()
        {
            Views.ViewFactoryTests.InWindow(window =>
            {
                // The run tests' model in a new project of the window (a timer's entities, served one after the other, counted in
                // Served, run ten hours), its arrivals at random; the table Goals, whose target Enough is Served, at least the row's Need.
                var controller = MainWindow.MainWindowTests.Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = SimulationRunTests.Build(ProjectFileTests.NewProject(controller).Models[0]);
                ((IPropertyObject)model.GetFacilityModel().Elements3.Single(element => element.Name == "Arrivals")).Properties["TimeInterval"].Value = "Random.Exponential(0.5)";
                Table2 goals = model.GetFacilityModel().AddNewTable();
                goals.Name = "Goals";
                goals.GetScopeContext().AddPropertyDefinition(new NumericPropertyDefinition("Need", NumericDataType.Real));
                foreach (string need in new[] { "5", "20", "45" })
                    goals.GetNameStore().GetRows().AddNew()[0].NewCellValue = need;
                var enough = goals.GetScopeContext().CreateTarget("Enough");
                ((ITarget)enough).ValueExpression = "Served";
                ((ITarget)enough).LowerBoundExpression = "Goals.Need";
                model.GetSettings().SetUnitValue(40);
                // Saved, as the analysis's replications open a copy of the project's file.
                var project = (AddInDataSource)model.Model;
                string path = Path.Combine(Path.GetTempPath(), "Risk-" + Guid.NewGuid() + ".spfx");
                using (Stream stream = File.Create(path))
                    project.WriteProject(stream, PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, XmlWriteContext.XmlWriteModes.DQn);
                project.FileName = path;

                // Below the Run Risk Analysis command's licence check (the project's IsRunAllowed): the analysis's
                // replications in process, and their results taken in.
                const BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
                using (var batch = (ExperimentRunner.QueueWorker)typeof(ExperimentRunner).GetMethod("CreateReplicationBatch", own).Invoke(model, new object[] { ReplicationRunType.InProcess, CancellationToken.None }))
                    typeof(ExperimentRunner).GetMethod("ProcessResults", own).Invoke(model, new object[] { 40, model.GetFacilityModel().GetPendingCountD(), batch.Queue, null, (Action<Action>)(action => action()), CancellationToken.None });

                File.Delete(path);

                // Each row's result holds the 40 replications' Served, and the probability of being in its bounds is the
                // share of them at least its Need.
                var needs = new[] { 5.0, 20.0, 45.0 };
                TargetResult[] results = needs.Select((need, row) => goals.GetExportTracker().GetResult(row, enough)).ToArray();
                Assert.All(results, result => Assert.Equal(40, result.ObservationCount()));
                Assert.Equal(needs.Select((need, row) => results[row].GetObservations().Count(served => served >= need) / 40.0), results.Select(result => result.InBoundsRatio()));
                Assert.InRange(results[1].InBoundsRatio(), 0.05, 0.95);
            });
        }
    }
}
