extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentModel;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Model;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Steps;
using DorvetecApp::App.Drawing;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Storage;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Timeline;
using Dorvetec.Tests.MainWindow;
using Dorvetec.Tests.Project;
using Dorvetec.Tests.Views;
using PlexityHide.GTP;
using Xunit;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;

namespace Dorvetec.Tests.Plans
{
    /// <summary>
    /// The plan Gantts (PlanAndRiskGanttView and PlanRiskResultsPresenter over the owner and resource Gantt
    /// controls) of a model planned below the licence gate (ExperimentRunner's planning run, as RunPlan
    /// drives it past Model.BU()): an entity runs the two tasks of its class's task sequence, which logs them.
    /// </summary>
    public class PlanGanttTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 5);

        [Fact]
        public void The_plan_gantts_of_a_planned_model_show_one_bar_per_task_at_its_times()
        {
            WithPlannedModel(true, (controller, runner, entity, presenter, gantt) =>
            {
                // One row for the entity, its Tasks row holding a bar per task from its start to its end.
                GridNode owner = gantt.Grid.RootNodes.Cast<GridNode>().Single();
                Assert.Equal(entity.Name, owner.GetCell(0).Content.Value);
                GridNode tasks = owner.SubNodes.Cast<GridNode>().Single();
                Assert.Equal("Tasks", tasks.GetCell(0).Content.Value);
                var bars = GanttRow.FromGridNode(tasks).Layers.Cast<Layer>().SelectMany(layer => layer.Cast<TimeItem>()).OrderBy(bar => bar.Start).ToList();
                Assert.Equal(new[] { (Start, Start.AddHours(2)), (Start.AddHours(2), Start.AddHours(3.5)) }, bars.Select(bar => (bar.Start, bar.Stop)));
                Assert.Equal(new[] { "Task1", "Task2" }, bars.Select(bar => ((TaskItem)bar.UserReference).GetRecord().TaskName));

                // The plan's resource Gantt shows the entity's tasks the same way.
                var resources = new PlanRiskResultsPresenter(runner, controller, null);
                var resourceView = new DorvetecApp::App.Experimentation.ResourceGanttView();
                resourceView.BindPresenter(resources, controller.GetCommandDispatcher());
                resources.LoadAsync(resourceView).Wait();
                GridNode resourceRow = resourceView.Controls.OfType<Gantt>().Single().Grid.RootNodes.Cast<GridNode>().Single();
                Assert.Equal(entity.Name, resourceRow.GetCell(0).Content.Value);
                GridNode resourceTasks = resourceRow.SubNodes.Cast<GridNode>().Single();
                Assert.Equal("Tasks", resourceTasks.GetCell(0).Content.Value);
                Assert.Equal(bars.Select(bar => (bar.Start, bar.Stop)), GanttRow.FromGridNode(resourceTasks).Layers.Cast<Layer>().SelectMany(layer => layer.Cast<TimeItem>()).OrderBy(bar => bar.Start).Select(bar => (bar.Start, bar.Stop)));

                // Without a licence the advanced logs' rows (constraints, summaries) stay off and the
                // task rows, then the only task detail, cannot be hidden.
                Assert.False(presenter.GetCommandState(DorvetecCommand.OwnerGanttViewConstraintRows));
                presenter.SetCommandState(DorvetecCommand.OwnerGanttViewTaskRows, false);
                Assert.True(presenter.GetCommandState(DorvetecCommand.OwnerGanttViewTaskRows));
            });
        }

        [Fact]
        public void The_plan_gantt_loaded_into_a_second_view_shows_its_rows_there()
        {
            WithPlannedModel(true, (controller, runner, entity, presenter, gantt) =>
            {
                var second = new OwnerGanttView();
                second.Attach(presenter, controller.GetCommandDispatcher());
                presenter.LoadAsync(second).Wait();
                GridNode owner = second.Controls.OfType<Gantt>().Single().Grid.RootNodes.Cast<GridNode>().Single();
                Assert.Equal(entity.Name, owner.GetCell(0).Content.Value);
                Assert.Empty(gantt.Grid.RootNodes);
            });
        }

        [Fact]
        public void The_plans_resource_gantt_loaded_into_a_second_view_shows_its_rows_there()
        {
            WithPlannedModel(true, (controller, runner, entity, presenter, gantt) =>
            {
                var resources = new PlanRiskResultsPresenter(runner, controller, null);
                var first = new DorvetecApp::App.Experimentation.ResourceGanttView();
                first.BindPresenter(resources, controller.GetCommandDispatcher());
                resources.LoadAsync(first).Wait();
                var second = new DorvetecApp::App.Experimentation.ResourceGanttView();
                second.BindPresenter(resources, controller.GetCommandDispatcher());
                resources.LoadAsync(second).Wait();
                GridNode row = second.Controls.OfType<Gantt>().Single().Grid.RootNodes.Cast<GridNode>().Single();
                Assert.Equal(entity.Name, row.GetCell(0).Content.Value);
                Assert.Empty(first.Controls.OfType<Gantt>().Single().Grid.RootNodes);
            });
        }

        [Fact]
        public void The_plan_reset_empties_the_plans_task_log_and_a_new_plan_logs_each_task_once()
        {
            WithPlannedModel(true, (controller, runner, entity, presenter, gantt) =>
            {
                controller.RunCommand(DorvetecCommand.ResetPlanAndRisk);
                Assert.Empty(runner.PlanResultsWriter().g());

                Assert.True(runner.ExecuteRun(runMode: ExperimentRunner.RunMode.OperationalPlanningMode));
                runner.RunFast(null, ExperimentRunner.RunMode.OperationalPlanningMode);
                Assert.Equal(new[] { "Task1", "Task2" }, runner.PlanResultsWriter().g().Cast<DorvetecApp::App.FunctionBases.TaskRecord>().Select(task => task.TaskName));
            });
        }

        [Fact]
        public void A_task_sequence_that_does_not_log_its_tasks_leaves_the_plan_gantt_empty()
        {
            WithPlannedModel(false, (controller, runner, entity, presenter, gantt) =>
            {
                Assert.Equal(0, runner.PlanResultsWriter().g().Count);
                Assert.Empty(gantt.Grid.RootNodes);
            });
        }

        [Fact]
        public void Without_a_licence_an_interactive_run_logs_no_tasks_and_its_gantt_opens_empty()
        {
            WithPlannedModel(true, (controller, runner, entity, presenter, gantt) =>
            {
                Assert.Equal(0, runner.GetInteractiveLogs().g().Count);
                Assert.Empty(gantt.Grid.RootNodes);
            }, ExperimentRunner.RunMode.InteractiveMode);
        }

        [Fact]
        public void The_plans_resource_gantt_shows_an_object_that_logs_its_usage_with_its_usage_bar_at_its_times()
        {
            ViewFactoryTests.InWindow(window =>
            {
                // As in Results/ResourceUsageLogTests: the placed object logs its usage; the model's
                // process seizes it as the run starts and releases it three hours later.
                var controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = ProjectFileTests.NewProject(controller);
                ExperimentRunner runner = project.Models[0];
                DateTime start = new DateTime(2026, 3, 2, 8, 0, 0);
                runner.GetSettings().StartTime = start;
                AttachedObjectType resource = ProjectFileTests.Drop(controller, project, project.Models[1].GetFacilityModel(), 1);
                resource.LogResourceUsageProperty().HXJ = "True";
                resource.propertyGroup.Bz();
                FlowBuilder.StartBuilder(runner.GetFacilityModel(), ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                    .Seize(Dorvetec.DorvetecEnums.OwnerType.ParentObject, Dorvetec.DorvetecEnums.ObjectSeizeType.Specific, resource.Name).Delay("3")
                    .Release(Dorvetec.DorvetecEnums.OwnerType.ParentObject, Dorvetec.DorvetecEnums.ObjectSeizeType.Specific, resource.Name).End()
                    .Steps().ForEach(step => step.propertyGroup.Bz());
                Assert.True(runner.ExecuteRun(runMode: ExperimentRunner.RunMode.OperationalPlanningMode));
                runner.RunSilent(() => { });

                var resources = new PlanRiskResultsPresenter(runner, controller, null);
                var resourceView = new DorvetecApp::App.Experimentation.ResourceGanttView();
                resourceView.BindPresenter(resources, controller.GetCommandDispatcher());
                resources.LoadAsync(resourceView).Wait();
                GridNode row = resourceView.Controls.OfType<Gantt>().Single().Grid.RootNodes.Cast<GridNode>().Single();
                Assert.Equal(resource.Name, row.GetCell(0).Content.Value);
                var bars = GanttRow.FromGridNode(row).Layers.Cast<Layer>().SelectMany(layer => layer.Cast<TimeItem>());
                // Its usage bar, from the seize to the release (its row's summary range spans the same).
                Assert.Equal(new[] { (start, start.AddHours(3)) }, bars.Where(bar => bar.UserReference is UsageItem).Select(bar => (bar.Start, bar.Stop)));
            });
        }

        /// <summary>
        /// A model planned below the licence gate, in a new project of the main window: one entity at
        /// the start of the run, whose class's task sequence (logging its tasks or not) runs two tasks
        /// one after the other (sequence numbers 10 and 20), each by a process of one delay, started
        /// by a StartTasks step when the run begins; then its plan Gantt loaded into the owner Gantt view.
        /// </summary>
        private static void WithPlannedModel(bool logTasks, Action<ProjectController, ExperimentRunner, ObjectRunSpace, GanttViewBase, Gantt> job, ExperimentRunner.RunMode mode = ExperimentRunner.RunMode.OperationalPlanningMode)
        {
            string folder = Path.Combine(Path.GetTempPath(), "PlanGantt-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                MainWindowTests.OnWindowThread(() =>
                {
                    using (var window = MainWindowTests.CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        var controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                        AddInDataSource project = ProjectFileTests.NewProject(controller);
                        controller.RunCommand(DorvetecCommand.AddNewEntityModel);
                        ExperimentRunner runner = project.Models[0];
                        runner.GetSettings().StartTime = Start;
                        FacilityModel entityClass = project.Models[2].GetFacilityModel();
                        AttachedObjectType placed = ProjectFileTests.Drop(controller, project, entityClass, 1);
                        ((GalteZa.IIntelligentObject)placed).Properties["InitialNumberInSystem"].Value = "1";
                        var sequence = (TaskSequenceElement)entityClass.CreateElement(ElementDefinitionBase.GetDefinition<TaskSequenceDefinition>(project.ay()), "Sequence", ElementScope.Public);
                        sequence.LoopbackFlagSetting().StringValue = logTasks.ToString();
                        var processes = new List<ProcessElement>();
                        foreach (var (number, name, hours) in new[] { ("10", "Task1", "2"), ("20", "Task2", "1.5") })
                        {
                            processes.Add(FlowBuilder.StartBuilder(entityClass, "Work" + name, ElementScope.Public, null, null).Begin.Delay(hours).End());
                            TableRow task = sequence.PredecessorsExpression().AddRow();
                            task["TaskSequenceNumber"].StringValue = number;
                            task["TaskName"].StringValue = name;
                            task["TaskProcessName"].StringValue = "Work" + name;
                        }
                        processes.Add(FlowBuilder.StartBuilder(entityClass, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                            .Step<StartTasksInstance, StartTasksStep>(step => { step.GetTaskSequenceNameProperty().StringValue = "Sequence"; step.GetObjectTypeProperty().StringValue = "ParentObject"; }).End());
                        // The values are checked once placed, as the program checks a step placed in a model.
                        processes.ForEach(process => process.Steps().ForEach(step => step.propertyGroup.Bz()));
                        sequence.propertyGroup.Bz();
                        placed.propertyGroup.Bz();

                        runner.GetSettings().LogInteractiveRuntimeData = true;
                        Assert.True(runner.ExecuteRun(runMode: mode));
                        ObjectRunSpace entity = ((Agent2)runner.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single()).GetHierarchicalDisplayName().RunSpaces.Single();
                        runner.RunFast(null, mode);
                        Assert.Equal(3.5, runner.ActiveModel.GetRunClock().CurrentTime(), 9);

                        GanttViewBase presenter = mode == ExperimentRunner.RunMode.OperationalPlanningMode
                            ? new PlanAndRiskGanttView(runner, controller, null)
                            : (GanttViewBase)new InteractiveGanttView(runner, controller, null);
                        var view = new OwnerGanttView();
                        view.Attach(presenter, controller.GetCommandDispatcher());
                        presenter.LoadAsync(view).Wait();
                        job(controller, runner, entity, presenter, view.Controls.OfType<Gantt>().Single());
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
