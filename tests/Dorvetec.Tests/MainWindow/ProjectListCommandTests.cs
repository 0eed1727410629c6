extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Containers;
using DorvetecApp::App.EditHelpers;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Views2;
using DorvetecApp::Displays;
using DorvetecApp::App.ListViews;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::App.ResourceLogs;
using DorvetecApp::App.Tables;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.DefinitionCommandTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.MainWindow
{
    public class ProjectListCommandTests
    {
        /// <summary>
        /// Below the licence check of the project's view registry (which makes the experiments
        /// pane only where the licence allows): the pane made as the registry makes it, held by the
        /// registry as its experiments list, opened with the window's services and made the
        /// controller's active view.
        /// </summary>
        static ExperimentsView ShowExperimentsList(DorvetecDesign window, ProjectController controller)
        {
            var registry = (ProjectViewRegistry)typeof(ProjectController).GetMethod("GetPrimaryViewHost", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);
            var views = (List<IViewDescriptor>)registry.GetType().BaseType.GetField("views", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(registry);
            var pane = new ExperimentsPane((ItemViewBase)views[0], controller, controller.GetProjectContext().Document);
            typeof(ProjectViewRegistry).GetField("Experiments").SetValue(registry, pane.Experiments);
            views.Add(pane);
            pane.ShowView(Field<ServiceHost>(window, "hostServices"));
            controller.ShowView2(pane.HostView);
            Application.DoEvents();
            return pane.Experiments;
        }

        [Fact]
        public void The_experiments_list_duplicates_opens_and_deletes_the_selected_experiment_through_the_controllers_commands()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var experiment = (Experiment2)model.GetFacilityModel().Experiments.Create("Experiment1");
                ExperimentsView list = ShowExperimentsList(window, controller);
                CommandItem duplicate = controller.GetCommandDispatcher().GetCommands()[DorvetecCommand.DuplicateSelectedExperiment];

                list.SelectItem(list.ListViewItems.Cast<IItemDescriptor>().Single(item => item.Item == experiment));
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.True(duplicate.IsEnabled());
                controller.RunCommand(DorvetecCommand.DuplicateSelectedExperiment);
                Assert.Equal(2, model.GetFacilityModel().Experiments.Count);

                controller.RunCommand(DorvetecCommand.DeleteSelectedExperiment);
                Assert.DoesNotContain(experiment, model.GetFacilityModel().Experiments.Cast<object>());
                Assert.Single(model.GetFacilityModel().Experiments.Cast<object>());

                list.SelectItem(list.ListViewItems.Cast<IItemDescriptor>().Single());
                controller.RunCommand(DorvetecCommand.OpenSelectedExperiment);
                Assert.Same(list.ListViewItems.Cast<IItemDescriptor>().Single().Item, controller.GetActiveExperiment());
            });
        }
        /// <summary>The process a model runs in the place of the one given: its own override, or the inherited one.</summary>
        static ProcessElement InPlaceOf(ExperimentRunner model, ProcessElement process) => model.GetFacilityModel().Experiments2[process.RunSpaceIndex];

        [Fact]
        public void In_the_process_view_a_subclass_overrides_the_selected_inherited_process_and_restores_it()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner parent = NewModel(controller);
                ProcessElement process = parent.GetFacilityModel().AddProcess("Shared", DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public);
                // The subclass as the models list's Subclass command makes it.
                controller.GetProjectContext().HUX.Execute(new AddObjectCommand(controller.GetProjectContext().A(), parent.GetFacilityModel()));
                ExperimentRunner subclass = controller.GetProjectContext().A().Models.Single(model => model != parent);
                controller.SetActiveRun(subclass);
                var processes = new ProcessListView(null, controller, subclass, controller.GetHostWindow());
                controller.GetModelViewContainer().ProcessView = processes.Model();
                ShowActive(window, controller, processes);

                SelectionManager document = controller.CurrentStepSetPanel().Document;
                document.A(process, null, default, false);
                CommandItem restore = controller.GetCommandDispatcher().GetCommands()[DorvetecCommand.RestoreProcess];
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.False(restore.IsEnabled());
                controller.RunCommand(DorvetecCommand.OverrideProcess);
                Assert.True(InPlaceOf(subclass, process).IsInHierarchyOf(subclass.GetFacilityModel()).IsLinked);

                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.True(restore.IsEnabled());
                controller.RunCommand(DorvetecCommand.RestoreProcess);
                Assert.Same(process, InPlaceOf(subclass, process));
            });
        }

        [Fact]
        public void In_the_process_view_selecting_a_step_that_is_in_no_process_selects_nothing()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                ProcessElement process = FlowBuilder.StartBuilder(model.GetFacilityModel(), "KneadDough", DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public, null, null).Begin.Delay("1").End();
                var processes = new ProcessListView(null, controller, model, controller.GetHostWindow());
                controller.GetModelViewContainer().ProcessView = processes.Model();
                ShowActive(window, controller, processes);

                // A Delay step made as a process makes its steps, but not placed in any process.
                StepBase placed = process.Steps().Single(step => step.InstanceName == "Delay");
                StepBase loose = ((Step2)placed.definition).CreateStep("Loose", null);
                Assert.False(controller.CurrentStepSetPanel().SelectObject(loose, null));
            });
        }
    }
}
