extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Gauges;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::App.ResourceLogs;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Views
{
    public class DefinitionCommandTests
    {
        /// <summary>
        /// Below the licence gate of the model's view layout: the view host, held by the active
        /// model's view manager as the layout holds it, opened with the window's services and made
        /// the controller's active view.
        /// </summary>
        internal static void ShowActive(DorvetecDesign window, ProjectController controller, IViewDescriptor host)
        {
            var views = controller.GetModelViewContainer();
            var held = views.GetType().BaseType.GetField("views", BindingFlags.Instance | BindingFlags.NonPublic);
            ((List<IViewDescriptor>)held.GetValue(views)).Add(host);
            host.ShowView(Field<ServiceHost>(window, "hostServices"));
            controller.ShowView2(host.HostView);
            Application.DoEvents();
        }

        /// <summary>The window's New, then its New Model: the new project's model.</summary>
        internal static ExperimentRunner NewModel(ProjectController controller)
        {
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            return controller.GetProjectContext().A().Models[0];
        }

        [Fact]
        public void In_the_properties_view_rename_and_delete_act_on_the_selected_property_and_are_off_without_one()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var definitions = model.GetFacilityModel().Bw();
                foreach (string name in new[] { "Kept", "Deleted" })
                    controller.GetProjectContext().AppActions.Do(new PropertySource.AddPropertyAction(controller, definitions,
                        new DorvetecApp::App.Properties.NumericPropertyDefinition(name, DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real)));
                var properties = new PropertyViewHost(null, controller, model);
                controller.GetModelViewContainer().PropertiesView = properties.GetPropertyView();
                ShowActive(window, controller, properties);

                CommandItem delete = controller.GetCommandDispatcher().GetCommands()[DorvetecCommand.DeleteProperty];
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.False(delete.IsEnabled() || delete.IsVisible());

                // The list's selection, as its focused row hands it to the view's source.
                var source = properties.GetPropertyView();
                source.SelectItem(source.Items.Single(item => item.Name == "Deleted"));
                controller.RunCommand(DorvetecCommand.RenameProperty);
                var grid = (DevExpress.XtraGrid.Views.Grid.GridView)Find<DevExpress.XtraGrid.GridControl>((Control)properties.HostView).MainView;
                Assert.True(grid.IsEditing);
                Assert.Equal("Name", grid.FocusedColumn.FieldName);
                Assert.Equal("Deleted", ((IItemDescriptor)grid.GetRow(grid.FocusedRowHandle)).Name);
                grid.HideEditor();

                controller.RunCommand(DorvetecCommand.DeleteProperty);
                Assert.Equal(new[] { "Kept" }, definitions.GetList().Select(definition => definition.Name).Where(new[] { "Kept", "Deleted" }.Contains));
                controller.RunCommand(DorvetecCommand.Undo);
                Assert.Equal(new[] { "Kept", "Deleted" }, definitions.GetList().Select(definition => definition.Name).Where(new[] { "Kept", "Deleted" }.Contains));
            });
        }

        /// <summary>The properties view of a new model, open and active.</summary>
        static PropertySource ShowProperties(DorvetecDesign window, ProjectController controller, ExperimentRunner model)
        {
            var properties = new PropertyViewHost(null, controller, model);
            controller.GetModelViewContainer().PropertiesView = properties.GetPropertyView();
            ShowActive(window, controller, properties);
            return properties.GetPropertyView();
        }

        [Fact]
        public void In_the_properties_view_a_property_added_from_a_menu_shows_in_the_list_moves_and_leaves_it_when_deleted()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var definitions = model.GetFacilityModel().Bw();
                PropertySource source = ShowProperties(window, controller, model);

                var menu = (List<IMenuItem>)controller.GetCommandDispatcher().GetCommands()[DorvetecCommand.AddStandardProperty].EvaluateValue();
                foreach (string type in new[] { "Integer", "Real" })
                {
                    IMenuItem item = menu.Single(candidate => candidate.Text == type);
                    controller.SetCommandValue(item.Command, item.CommandParameter);
                }
                string[] added = { "IntegerProperty", "RealProperty" };
                Assert.Equal(added, definitions.GetList().Select(definition => definition.Name).Where(added.Contains));
                Assert.Equal(added, source.Items.Select(item => item.Name).Where(added.Contains));

                // The list follows a move of the model's properties; the first of the model's own
                // can't move above those it inherits.
                source.SelectItem(source.Items.Single(item => item.Name == "RealProperty"));
                controller.RunCommand(DorvetecCommand.MovePropertyUp);
                string[] moved = { "RealProperty", "IntegerProperty" };
                Assert.Equal(moved, definitions.GetList().Select(definition => definition.Name).Where(added.Contains));
                Assert.Equal(moved, source.Items.Select(item => item.Name).Where(added.Contains));
                source.SelectItem(source.Items.Single(item => item.Name == "RealProperty"));
                CommandItem up = controller.GetCommandDispatcher().GetCommands()[DorvetecCommand.MovePropertyUp];
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.False(up.IsEnabled());

                source.SelectItem(source.Items.Single(item => item.Name == "IntegerProperty"));
                controller.RunCommand(DorvetecCommand.DeleteProperty);
                Assert.DoesNotContain(source.Items, item => item.Name == "IntegerProperty");
                Assert.Null(definitions["IntegerProperty"]);
            });
        }

        [Fact]
        public void Renaming_a_property_through_the_properties_views_entry_renames_the_models_property_and_refuses_a_taken_name()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var definitions = model.GetFacilityModel().Bw();
                foreach (string name in new[] { "Kept", "Other" })
                    controller.GetProjectContext().AppActions.Do(new PropertySource.AddPropertyAction(controller, definitions,
                        new DorvetecApp::App.Properties.NumericPropertyDefinition(name, DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real)));
                PropertySource source = ShowProperties(window, controller, model);

                IItemDescriptor entry = source.Items.Single(item => item.Name == "Kept");
                string reason = null;
                Assert.False(entry.CanRenameTo("Other", ref reason));
                Assert.NotNull(reason);
                Assert.True(entry.CanRenameTo("Renamed", ref reason));
                entry.Rename("Renamed");
                Assert.NotNull(definitions["Renamed"]);
                Assert.Null(definitions["Kept"]);
                Assert.Contains(source.Items, item => item.Name == "Renamed");

                // The model's names follow: the old name is free, the new one taken.
                IItemDescriptor other = source.Items.Single(item => item.Name == "Other");
                Assert.True(other.CanRenameTo("Kept", ref reason));
                Assert.False(other.CanRenameTo("Renamed", ref reason));
            });
        }

        [Fact]
        public void In_the_events_view_the_add_command_adds_an_event_to_the_model()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var events = new EventViewHost(null, controller, model);
                controller.GetModelViewContainer().EventsView = events.GetEventView();
                ShowActive(window, controller, events);

                int count = model.GetFacilityModel().GetEvents().Cky.Count;
                controller.RunCommand(DorvetecCommand.AddEvent);
                Assert.Equal(count + 1, model.GetFacilityModel().GetEvents().Cky.Count);
            });
        }

        [Fact]
        public void In_the_states_view_an_add_command_adds_a_state_of_its_kind_and_delete_removes_the_selected_one()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var states = new StateViewHost(null, controller, model);
                controller.GetModelViewContainer().StatesView = states.GetStateView();
                ShowActive(window, controller, states);

                var before = model.GetFacilityModel().GetStates().Items.ToList();
                controller.RunCommand(DorvetecCommand.AddIntegerState);
                var added = Assert.Single(model.GetFacilityModel().GetStates().Items.Except(before));
                Assert.Equal(DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Integer, added.DataType);

                var source = states.GetStateView();
                source.SelectItem(source.ListItems.Single(item => item.Item == added));
                controller.RunCommand(DorvetecCommand.DeleteState);
                Assert.Equal(before, model.GetFacilityModel().GetStates().Items);
            });
        }

        [Fact]
        public void An_experiments_response_view_opens_in_the_window_with_its_results_status_shown_while_a_scenarios_results_are_stale()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = NewModel(controller);
                var experiment = (Experiment2)model.GetFacilityModel().Experiments.Create("Experiment1");
                controller.SetActiveExperiment(experiment);

                // Below the licence gate of the experiment's view layout: its response view host,
                // opened with the window's services.
                var services = Field<ServiceHost>(window, "hostServices");
                var responses = new ExperimentResponseItem(null, controller, experiment);
                responses.ShowView(services);
                Application.DoEvents();
                var view = (ExperimentResponseView)responses.HostView;
                Assert.True(view.Visible && Field<Control>(window, "viewportPanel").Contains(view));

                var status = (Control)typeof(ExperimentResponseView).GetField("labelControl2", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.False(status.Visible);
                var scenario = (ExperimentScenario)experiment.GetScenarios()[0];
                scenario.IsResultsStale = true;
                controller.GetCommandDispatcher().UpdateAll(null, EventArgs.Empty);
                Assert.True(status.Visible);
                Assert.StartsWith(scenario.Name + " (", status.Text);
                responses.CloseView(services);
            });
        }
    }
}
