extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentModel;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Storage;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Timeline;
using Dorvetec.Tests.MainWindow;
using Dorvetec.Tests.Project;
using PlexityHide.GTP;
using Xunit;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;
using TaskState = DorvetecApp::Dorvetec.Engine.TaskSequences.TaskState;

namespace Dorvetec.Tests.Plans
{
    /// <summary>
    /// The plan Gantt (PlanAndRiskGanttView over the owner Gantt control the view factory makes for it)
    /// of a model planned below the licence gate (ExperimentRunner's planning run, as RunPlan drives it
    /// past Model.BU()): an entity placed in the model runs two tasks of a task sequence, logged by the
    /// run's own task calls (SimulationRun.StartTask and EndTask) on its calendar.
    /// </summary>
    public class PlanGanttTests
    {
        [Fact]
        public void The_plan_gantt_of_a_planned_model_shows_one_bar_per_task_at_its_times()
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
                        ProjectFileTests.Drop(controller, project, project.Models[2].GetFacilityModel(), 1);
                        runner.GetFacilityModel().CreateElement(ElementDefinitionBase.GetDefinition<TaskSequenceDefinition>(project.ay()), "Sequence", ElementScope.Public);
                        var start = new DateTime(2026, 1, 5);
                        runner.GetSettings().StartTime = start;

                        Assert.True(runner.ExecuteRun(runMode: ExperimentRunner.RunMode.OperationalPlanningMode));
                        SimulationRun run = runner.ActiveModel;
                        ObjectRunSpace entity = run.GetRootRunSpace().ChildRunSpaces.Single();
                        TaskSequenceRunSpace sequence = run.GetRootRunSpace().ElementRunSpaces.OfType<TaskSequenceRunSpace>().Single();
                        foreach (var (id, from, to) in new[] { (1, 1.0, 3.0), (2, 3.0, 4.5) })
                        {
                            object record = null;
                            At(run, from, () => record = run.StartTask(null, entity, sequence, id, "Task" + id, TaskState.Executing));
                            At(run, to, () => run.EndTask(record, null, entity, sequence, id));
                        }
                        runner.RunFast(null, ExperimentRunner.RunMode.OperationalPlanningMode);

                        var presenter = new PlanAndRiskGanttView(runner, controller, null);
                        var view = new OwnerGanttView();
                        view.Attach(presenter, controller.GetCommandDispatcher());
                        presenter.LoadAsync(view).Wait();

                        // One row for the entity, its Tasks row holding a bar per task from its start to its end.
                        GridNode owner = view.Controls.OfType<Gantt>().Single().Grid.RootNodes.Cast<GridNode>().Single();
                        Assert.Equal(entity.Name, owner.GetCell(0).Content.Value);
                        GridNode tasks = owner.SubNodes.Cast<GridNode>().Single(row => (string)row.GetCell(0).Content.Value == "Tasks");
                        var bars = GanttRow.FromGridNode(tasks).Layers.Cast<Layer>().SelectMany(layer => layer.Cast<TimeItem>()).OrderBy(bar => bar.Start).ToList();
                        Assert.Equal(new[] { (start.AddHours(1), start.AddHours(3)), (start.AddHours(3), start.AddHours(4.5)) }, bars.Select(bar => (bar.Start, bar.Stop)));
                        Assert.Equal(new[] { "Task1", "Task2" }, bars.Select(bar => ((TaskItem)bar.UserReference).GetRecord().TaskName));
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static void At(SimulationRun run, double hours, Action action)
        {
            var item = new ScheduledItem(run.GetRunClock());
            item.DueTime(hours);
            item.Handler(_ => action());
            run.GetRunClock().A(item);
        }
    }
}
