extern alias DorvetecApp;

using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Bindings;
using DorvetecApp::App.Expressions2;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Tables;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Dorvetec.DorvetecEnums;
using DorvetecApp::Commands;
using DorvetecApp::Csv;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Engine;
using DorvetecApp::Timeline;
using Xunit;
using ObjectSeizeType = Dorvetec.DorvetecEnums.ObjectSeizeType;
using OwnerType = Dorvetec.DorvetecEnums.OwnerType;
using ScheduledItem = DorvetecApp::AgentStatistics.ScheduledItem;

namespace Dorvetec.Tests.Results
{
    /// <summary>
    /// A run's resource usage log, in a new project of two placed objects: filled by a full planning run
    /// whose process seizes and releases a tracked resource (ExperimentRunner's run, below the project's
    /// licence gate, which refuses here), or fed by the calls a seize and a release make
    /// (SimulationRun.LogObjectTransfer, LogObjectMove) on the run's calendar.
    /// </summary>
    public class ResourceUsageLogTests
    {
        private readonly ExperimentRunner runner;
        private readonly FacilityModel model;

        public ResourceUsageLogTests()
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            var controller = new ProjectController(null, context);
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            AddInDataSource project = controller.GetProjectContext().A();
            runner = project.Models[0];
            model = runner.GetFacilityModel();
            // As the facility view places a class dragged from the library (see Project/ProjectFileTests).
            var graphics = new DorvetecApp::App.Tokens.ObjectView(runner, controller.GetOptionsLink());
            model.SetPrimaryContext((DorvetecApp::PropertyGrid.IErrorTracker)graphics);
            FacilityModel definition = project.GetModel().ObjectDefinitionFor(project.Models[1].GetFacilityModel().GetModelId().ToString());
            graphics.X().A(definition, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public, new Location2(1, 0, 0), null);
            graphics.X().A(definition, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public, new Location2(2, 0, 0), null);
        }

        // The run as ExperimentRunner.ExecuteRun makes it; the owner seizes the resource at once and releases
        // it two hours later.
        private SimulationRun Run(ExperimentRunner.RunMode mode)
        {
            var run = new SimulationRun(runner, runner.GetSettings(), 1, null, null, 1, mode, false, false);
            runner.ActiveModel = run;
            ObjectRunSpace resource = run.GetRootRunSpace().ChildRunSpaces[0], owner = run.GetRootRunSpace().ChildRunSpaces[1];
            run.LogObjectTransfer(resource, owner, 7, 1, ListReference2.Empty, ListReference2.Empty, null);
            var release = new ScheduledItem(run.GetRunClock());
            release.DueTime(2.0);
            release.Handler(_ => run.LogObjectMove(resource, owner, 1, ListReference2.Empty));
            run.GetRunClock().A(release);
            run.GetRunClock().RunUntil(3.0);
            return run;
        }

        [Fact]
        public void A_planning_runs_resource_usage_log_holds_the_usage_the_run_made_and_exports_it_as_the_log_view_does()
        {
            // The resource logs its usage; the model's process seizes it as the run starts and releases
            // it two hours later.
            AttachedObjectType resource = model.FindElements2("Model2_1").Single();
            resource.LogResourceUsageProperty().HXJ = "True";
            resource.propertyGroup.Bz();
            FlowBuilder.StartBuilder(model, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Seize(OwnerType.ParentObject, ObjectSeizeType.Specific, "Model2_1").Delay("2").Release(OwnerType.ParentObject, ObjectSeizeType.Specific, "Model2_1").End()
                .Steps().ForEach(step => step.propertyGroup.Bz());
            Assert.True(runner.ExecuteRun(runMode: ExperimentRunner.RunMode.OperationalPlanningMode));
            runner.RunSilent(() => { });

            ResourceUsageLog log = runner.PlanResultsWriter().C();
            Assert.Equal(1, log.Count);
            var record = log[0];
            Assert.Equal(("Model2_1", "Model1", 0), (record.ResourceId, record.OwnerId, record.TaskId));
            Assert.Equal(TimeSpan.FromHours(2), record.EndTime - record.StartTime);
            var csv = new MemoryStream();
            CsvExporter.A(log, log, csv, ',', CsvExporter.CsvOptions.etL, CultureInfo.InvariantCulture);
            string[] lines = Encoding.UTF8.GetString(csv.ToArray()).TrimStart('\uFEFF').Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("Resource Id,Resource,Resource List,", lines[0]);
            Assert.DoesNotContain("Expressions", lines[0].Split(','));
            Assert.StartsWith("Model2_1,Model2_1,", lines[1]);
            Assert.Contains(",Model1,Model1,0,", lines[1]);
        }

        [Fact]
        public void A_log_expression_is_computed_in_the_run_when_the_usage_ends_and_shows_as_a_column_of_the_log()
        {
            ResourceUsageLogExpression expression = model.GetResourceLogExpressions().AddNew();
            expression.Expression = "Run.TimeNow * 10";
            expression.EvaluationType = GalteZa.LogExpressionEvaluationType.EndTimeValue;

            Run(ExperimentRunner.RunMode.OperationalPlanningMode);

            ResourceUsageLog log = runner.PlanResultsWriter().C();
            PropertyDescriptor column = log.GetItemProperties(null)[expression.GetName()];
            Assert.Equal(1, log.Count);
            Assert.Equal(20.0, column.GetValue(log[0]));
        }

        [Fact]
        public void Without_a_licence_an_interactive_run_logs_no_usage_and_a_planning_runs_log_takes_nothing_after_its_first_release()
        {
            runner.GetSettings().LogInteractiveRuntimeData = true;
            Run(ExperimentRunner.RunMode.InteractiveMode);
            Assert.Equal(0, runner.ResultsWriter().C().Count);

            SimulationRun run = Run(ExperimentRunner.RunMode.OperationalPlanningMode);
            run.LogObjectTransfer(run.GetRootRunSpace().ChildRunSpaces[0], run.GetRootRunSpace().ChildRunSpaces[1], 8, 1, ListReference2.Empty, ListReference2.Empty, null);
            Assert.Equal(1, runner.PlanResultsWriter().C().Count);
        }
    }
}
