extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraNavBar;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Editors;
using DorvetecApp::App.Facility;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::App.Support2;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Project.ProjectFileTests;

namespace Dorvetec.Tests.Views
{
    public class ViewFactoryTests
    {
        internal static T Find<T>(Control control) where T : Control =>
            control as T ?? control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(found => found != null);

        /// <summary>Runs the test on the window thread with the main window shown.</summary>
        internal static void InWindow(Action<DorvetecDesign> test)
        {
            string folder = Path.Combine(Path.GetTempPath(), "Views-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                OnWindowThread(() =>
                {
                    using (DorvetecDesign window = CreateMainWindow(folder))
                    {
                        // The window's render engine takes the renderer's Scripts folders from the program's folder:
                        // the tests' own (the test host runs from another, where the engine's start would fail for the process).
                        typeof(DorvetecApp::App.RenderEngine).GetField("platformServices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .SetValue(Field<DorvetecApp::App.RenderEngine>(window, "messageHub"), new FacilitySceneTests.WindowHost(window));
                        window.Show();
                        Application.DoEvents();
                        test(window);
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void A_models_tables_view_opens_in_its_container_in_the_window_with_its_title_and_closes()
        {
            InWindow(window =>
            {
                var views = Field<Control>(window, "viewportPanel");
                // The start page is the first view the window opens.
                Assert.True(Find<StartPage>(views).Visible);

                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = DefinitionCommandTests.NewModel(controller);

                // Below the licence gate of the model's view layout: a container and the
                // tables view in it, as the layout makes them, opened with the window's services.
                var services = Field<ServiceHost>(window, "hostServices");
                var container = new CustomTitleView(null, "{0}", ViewContainerKind.Option0);
                var tables = new TableView(controller, model, container);
                tables.ShowView(services);
                tables.UpdateName(services, model.Name);
                Application.DoEvents();

                var tableView = (DorvetecApp::Timeline.TableView)tables.HostView;
                Assert.Same(tables.Model(), tableView.TableProvider);
                // The view is in its container's content panel, the container in the window's views.
                var navBar = (NavBarContainer)tableView.Parent.Parent;
                Assert.True(views.Contains(navBar));
                Assert.Equal(string.Format(LocalizedStrings.TableViewTitle(), model.Name), navBar.aNb.Groups[0].ItemLinks.Cast<NavBarItemLink>().Single().Item.Caption);
                Assert.True(tableView.Visible && navBar.Visible);
                Assert.False(Find<StartPage>(views).Visible);

                tables.CloseView(services);
                Assert.True(tableView.IsDisposed);
                Assert.Empty(navBar.aNb.Groups[0].ItemLinks);
                container.CloseView(services);
                Assert.True(navBar.IsDisposed);
            });
        }

        [Fact]
        public void A_models_facility_view_opens_in_the_window_over_the_objects_dropped_into_it()
        {
            InWindow(window =>
            {
                var views = Field<Control>(window, "viewportPanel");
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = NewProject(controller);
                var dropped = new[] { Drop(controller, project, project.Models[1].GetFacilityModel(), 1), Drop(controller, project, project.Models[1].GetFacilityModel(), 3) };

                // Below the licence gate of the model's view layout: its facility view host,
                // opened with the window's services, makes the control over the model's view.
                var services = Field<ServiceHost>(window, "hostServices");
                var facility = new DorvetecApp::App.Gauges.FacilityViewHost(null, controller, project.Models[0], project.bd());
                facility.ShowView(services);
                Application.DoEvents();

                // The control's 3D view is over the model's facility view, whose graphics
                // hold each dropped object where it was dropped.
                var control = (DorvetecApp::App.Dashboards.FacilityView)facility.HostView;
                Assert.True(control.Visible && views.Contains(control));
                Assert.Same(facility.GetFacilityView(), control.Facility3DView.ViewportWidth().SceneContextProperty);
                Assert.Equal(new[] { 1.0, 3.0 }, dropped.Select(instance => Math.Round(facility.GetFacilityView().GetFacilityHost().GetObjectNode(instance).Position.x, 3)));

                Assert.Equal(2, ((DorvetecApp::AgentPopulations.ChangeKind)facility.GetFacilityView().GetFacilityHost()).y().Count());
                facility.CloseView(services);
                Assert.True(control.IsDisposed);
            });
        }

        [Fact]
        public void A_models_properties_view_opens_in_the_window_and_lists_a_property_added_to_the_model()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = DefinitionCommandTests.NewModel(controller);
                controller.GetProjectContext().AppActions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, model.GetFacilityModel().Bw(),
                    new DorvetecApp::App.Properties.NumericPropertyDefinition("RealProperty1", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real)));

                // Below the licence gate of the model's view layout: its properties view host,
                // opened with the window's services, makes the item list control over its source.
                var services = Field<ServiceHost>(window, "hostServices");
                var properties = new DorvetecApp::App.Gauges.PropertyViewHost(null, controller, model);
                properties.ShowView(services);
                Application.DoEvents();

                var view = (DorvetecApp::App.Dashboards.InterfaceView)properties.HostView;
                Assert.Same(properties.GetPropertyView(), view.CurrentItems);
                Assert.True(view.Visible && Field<Control>(window, "viewportPanel").Contains(view));
                var grid = (DevExpress.XtraGrid.Views.Grid.GridView)Find<DevExpress.XtraGrid.GridControl>(view).MainView;
                Assert.Contains("RealProperty1", Enumerable.Range(0, grid.RowCount).Select(row => ((IItemDescriptor)grid.GetRow(row)).Name));
                properties.CloseView(services);
                Assert.True(view.IsDisposed);
            });
        }

        [Fact]
        public void After_a_planning_run_a_models_resource_usage_log_view_opens_in_the_window_over_the_usage_the_run_logged()
        {
            InWindow(window =>
            {
                // As in Results/ResourceUsageLogTests: the resource logs its usage; the model's process
                // seizes it as the run starts and releases it two hours later.
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = NewProject(controller);
                ExperimentRunner model = project.Models[0];
                AttachedObjectType resource = Drop(controller, project, project.Models[1].GetFacilityModel(), 1);
                AttachedObjectType other = Drop(controller, project, project.Models[1].GetFacilityModel(), 2);
                resource.LogResourceUsageProperty().HXJ = "True";
                resource.propertyGroup.Bz();
                DorvetecApp::AutoCompleteProviders.FlowBuilder.StartBuilder(model.GetFacilityModel(), ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Private, null).Begin
                    .Seize(Dorvetec.DorvetecEnums.OwnerType.ParentObject, Dorvetec.DorvetecEnums.ObjectSeizeType.Specific, resource.Name).Delay("2")
                    .Release(Dorvetec.DorvetecEnums.OwnerType.ParentObject, Dorvetec.DorvetecEnums.ObjectSeizeType.Specific, resource.Name).End()
                    .Steps().ForEach(step => step.propertyGroup.Bz());
                Assert.True(model.ExecuteRun(runMode: ExperimentRunner.RunMode.OperationalPlanningMode));
                model.RunSilent(() => { });

                // Below the licence gate of the model's view layout: its planning resource usage log
                // view, opened with the window's services, makes the log grid over the log's presenter.
                var services = Field<ServiceHost>(window, "hostServices");
                var usage = new DorvetecApp::App.Views2.ResourceUsageDetailLogView(null, controller, model);
                usage.ShowView(services);
                Application.DoEvents();

                var view = (DorvetecApp::App.Drawing.LogGridView)usage.HostView;
                Assert.True(view.Visible && Field<Control>(window, "viewportPanel").Contains(view));
                var log = model.PlanResultsWriter().C();
                Assert.Equal(1, log.Count);
                Assert.Equal(log.Cast<object>(), view.GetFilteredRows().Cast<object>());
                // A filter on another resource's name leaves the grid no rows; cleared, the row is back.
                usage.Model().FilterByResourceName(other.Name);
                Assert.Empty(view.GetFilteredRows());
                usage.Model().ClearFilter();
                Assert.Equal(log.Cast<object>(), view.GetFilteredRows().Cast<object>());
                usage.CloseView(services);
                Assert.True(view.IsDisposed);
            });
        }

        [Fact]
        public void A_models_interactive_report_and_results_views_open_in_the_window_and_close()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = DefinitionCommandTests.NewModel(controller);

                // Below the licence gate of the model's view layout: its interactive report and
                // results views, opened with the window's services, make the report control over
                // the report source and the results grid.
                var services = Field<ServiceHost>(window, "hostServices");
                var report = new DorvetecApp::App.Views2.InteractiveReportsViewHost(null, controller, model);
                var results = new DorvetecApp::App.Views2.InteractiveResultsPivotGridViewHost(null, controller, model);
                report.ShowView(services);
                results.ShowView(services);
                Application.DoEvents();

                var reportView = (DorvetecApp::App.Grid.TimeEditors.ReportView)report.HostView;
                var resultsView = (DorvetecApp::App.Experimentation.InteractiveResultsGridView)results.HostView;
                Assert.Same(report.Model(), reportView.ReportSource);
                Assert.True(resultsView.Visible && Field<Control>(window, "viewportPanel").Contains(resultsView) && Field<Control>(window, "viewportPanel").Contains(reportView));
                report.CloseView(services);
                results.CloseView(services);
                Assert.True(reportView.IsDisposed && resultsView.IsDisposed);
            });
        }

        // The values a plot's line shows: a series of the chart its plot draws with (the plot, its chart adapter, the adapter's chart).
        static double[] Plotted(DorvetecApp::AgentPopulations.IDisplayInstance display)
        {
            object plotted = display.TopLevelDisplays.Single(d => d is DorvetecApp::App.ChartHosting.StatusPlotObject);
            foreach (string field in new[] { "plot", "chart", "chart" })
                plotted = plotted.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(plotted);
            return ((DevExpress.XtraCharts.Native.Chart)plotted).Series.Cast<DevExpress.XtraCharts.Series>().SelectMany(series => series.Points.Cast<DevExpress.XtraCharts.SeriesPoint>()).Select(point => point.Values.Single()).ToArray();
        }

        [Fact]
        public void A_label_gauge_and_plot_on_a_models_facility_view_and_dashboard_in_the_window_show_its_state_during_and_after_a_run()
        {
            InWindow(window =>
            {
                // The model's state, set to 3 an hour into its run and to 7 an hour later; the run ends at three hours.
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = NewProject(controller);
                ExperimentRunner model = project.Models[0];
                FacilityModel facility = model.GetFacilityModel();
                facility.GetStates().Add(new DorvetecApp::App.Model.StateVariable2("Level", false, false));
                DorvetecApp::AutoCompleteProviders.FlowBuilder.StartBuilder(facility, ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Private, null).Begin
                    .Delay("1").Assign("Level", "3").Delay("1").Assign("Level", "7").End().Steps().ForEach(step => step.propertyGroup.Bz());
                model.GetSettings().RunEndType = global::Dorvetec.RunEndType.RunLength;
                model.GetSettings().EndTimeHours = 3;

                // Below the licence gate of the model's view layout: its facility view and dashboard, opened with
                // the window's services, each with a label, a gauge and a plot of the state.
                var services = Field<ServiceHost>(window, "hostServices");
                var facilityView = new DorvetecApp::App.Gauges.FacilityViewHost(null, controller, model, project.bd());
                var dashboard = new DorvetecApp::App.Gauges.DashboardViewHost(null, controller, model);
                facilityView.ShowView(services);
                dashboard.ShowView(services);
                Application.DoEvents();
                var shown = new DorvetecApp::App.Drawing.ObjectHost[] { facilityView.GetFacilityView().GetFacilityHost(), dashboard.GetDashboardView().GetDashboardView() }.Select(graphics =>
                {
                    var label = graphics.CreateStatusLabel(new AldaLix.Vector3(0, 0, 0), new AldaLix.Vector3(2, 0, 1));
                    label.SetExpressionText("Level");
                    var gauge = graphics.D(new AldaLix.Vector3(3, 0, 0), new AldaLix.Vector3(5, 0, 2));
                    gauge.SetExpression("Level");
                    var plot = graphics.CreateStatusChartObject(new AldaLix.Vector3(6, 0, 0), new AldaLix.Vector3(9, 0, 2));
                    plot.GetGridBinder().AddRow().GetValueExpression().SetExpressionString("Level");
                    return new[] { graphics.GetDisplay(label), graphics.GetDisplay(gauge), graphics.GetDisplay(plot) };
                }).ToList();

                void ShowsLevel(double level)
                {
                    foreach (var displays in shown)
                    {
                        Assert.Equal(level.ToString(), ((DorvetecApp::Displays.IDisplayText)displays[0].TopLevelDisplays.Single()).Text);
                        Assert.Equal(level, ((DorvetecApp::Displays.IDisplayGauge)displays[1].TopLevelDisplays.Single()).Value);
                        Assert.Equal(level, Plotted(displays[2]).Last());
                    }
                }
                model.RunFast(() => { if (model.ActiveModel != null && model.ActiveModel.GetRunClock().CurrentTime() >= 1) model.CancelRun(); }, ExperimentRunner.RunMode.InteractiveMode, 1);
                ShowsLevel(3);
                model.RunFast(null);
                ShowsLevel(7);
                facilityView.CloseView(services);
                dashboard.CloseView(services);
                model.EndRunSafely();
            });
        }

        [Fact]
        public void After_a_run_an_objects_dashboard_opens_in_the_window_with_its_gauge_and_plot_showing_the_value_the_run_set()
        {
            InWindow(window =>
            {
                // The class's state, set as its object's run starts; the class's dashboard, as its view host makes it,
                // holds a gauge and a plot of the state.
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = NewProject(controller);
                FacilityModel definition = project.Models[1].GetFacilityModel();
                AttachedObjectType instance = Drop(controller, project, definition, 1);
                definition.GetStates().Add(new DorvetecApp::App.Model.StateVariable2("Level", false, false));
                DorvetecApp::AutoCompleteProviders.FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Private, null).Begin
                    .Assign("Level", "0.75").End().Steps().ForEach(step => step.propertyGroup.Bz());
                var dashboard = new DorvetecApp::App.Gauges.DashboardViewHost(null, controller, project.Models[1]).GetDashboardView().GetDashboardView();
                var gauge = dashboard.D(new AldaLix.Vector3(0, 0, 0), new AldaLix.Vector3(2, 0, 2));
                gauge.SetExpression("Level");
                var plot = dashboard.CreateStatusChartObject(new AldaLix.Vector3(3, 0, 0), new AldaLix.Vector3(6, 0, 2));
                plot.GetGridBinder().AddRow().GetValueExpression().SetExpressionString("Level");
                ExperimentRunner model = project.Models[0];
                model.RunFast(null);

                // Below the licence gate of the result document command: the object's dashboard view, opened with the
                // window's services, shows its gauge and plot in the view's scene, at the value the run left.
                var services = Field<ServiceHost>(window, "hostServices");
                var view = new DisplayView(null, controller, model, instance);
                view.ShowView(services);
                Application.DoEvents();
                var shown = view.Model().GetProject().y().ToList();
                Assert.Equal(0.75, ((DorvetecApp::Displays.IDisplayGauge)shown.Single(d => d.Source == gauge).TopLevelDisplays.Single()).Value);
                Assert.Equal(new[] { 0.75 }, Plotted(shown.Single(d => d.Source == plot)));
                view.CloseView(services);
                model.EndRunSafely();
            });
        }
    }
}
