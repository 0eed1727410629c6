extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AldaLix;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentPopulations;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App;
using DorvetecApp::App.ChartHosting;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Tokens;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Engine;
using DorvetecApp::Timeline;
using Dorvetec.Tests.MainWindow;
using Dorvetec.Tests.Project;
using OgreBindingInterfaces;
using Xunit;

namespace Dorvetec.Tests.Views
{
    /// <summary>
    /// The facility view over the renderer plug-in (the stand-in, loaded as OgrePluginSetup loads it) and the render
    /// engine the main window makes; the view is made below the licence gate that keeps it off without a licence.
    /// </summary>
    public class FacilitySceneTests
    {
        // The main window's host of the render engine, its program folder the tests' own (the test host runs from another).
        internal sealed class WindowHost : RenderWindowHost, IPlatformServices
        {
            public WindowHost(Form window, string pluginName = null) : base(window, new OgrePluginSetup { PluginName = pluginName })
            {
            }

            string IPlatformServices.StartupPath => AppDomain.CurrentDomain.BaseDirectory;
        }

        // A new project's model shown in a facility view, as its view host makes the view and a 3D control shows
        // it: the model's graphics, the view over them, a scene of the engine and the control's camera viewport.
        private static void WithFacilityView(Action<ProjectController, AddInDataSource, FacilityView, CameraViewport> job)
        {
            MainWindowTests.OnWindowThread(() =>
            {
                var context = new ModelContext();
                LicenseStartup.TryStart(context, settings => { }, out _, out _);
                var controller = new ProjectController(null, context);
                using (var form = new Form { ClientSize = new System.Drawing.Size(800, 600) })
                {
                    var view3D = new View3DControl { Dock = DockStyle.Fill };
                    form.Controls.Add(view3D);
                    form.Show();
                    var engine = new RenderEngine(new WindowHost(form), new InputControllerFactory());
                    var scene = (SceneDisplay)new ChartHostFactory(engine).CreateHost(HostKind.Standard);

                    AddInDataSource project = ProjectFileTests.NewProject(controller);
                    ExperimentRunner model = project.Models[0];
                    var graphics = new ObjectView(model, controller.GetOptionsLink());
                    model.GetFacilityModel().SetPrimaryContext((DorvetecApp::PropertyGrid.IErrorTracker)graphics);
                    var view = new FacilityView(graphics, project.bd());
                    view.SetEditorContext(controller);
                    graphics.Host = scene;
                    view3D.ViewportWidth().A(scene, view);
                    job(controller, project, view, view3D.ViewportWidth());
                }
            });
        }

        private static IEnumerable<IOgreSceneNode> Children(IOgreSceneNode node) =>
            Enumerable.Range(0, node.NumChildren()).Select(node.GetSceneNodeChild);

        [Fact]
        public void Objects_dropped_in_the_facility_view_stand_in_the_renderers_scene_at_their_locations_and_the_view_renders_them()
        {
            WithFacilityView((controller, project, view, viewport) =>
            {
                FacilityModel definition = project.Models[1].GetFacilityModel();
                ProjectFileTests.Drop(controller, project, definition, 1);
                ProjectFileTests.Drop(controller, project, definition, 3);

                // One node under the scene's root per object (the view's grid has a node of its own, with no children).
                IOgreSceneNode root = viewport.SceneHost.GetSceneManager().RootSceneNode;
                List<Vector3> placed = Children(root).Where(n => n.NumChildren() > 0).Select(n => n.Position).ToList();
                Assert.Equal(project.Models[0].GetFacilityModel().Elements2.Select(o => DorvetecApp::App.ModelHelper.GeometryConverter.FromEqVector(o.InitialLocation)), placed);
                Assert.Equal(new[] { 1.0, 3.0 }, placed.Select(p => p.x));

                // A paint of the shown view renders a frame of its viewport through the engine.
                int frames = 0;
                viewport.ViewportObject.PreViewportUpdate += v => frames++;
                Assert.True(viewport.TryRenderFrame());
                Assert.Equal(1, frames);
            });
        }

        [Fact]
        public void A_perspective_camera_aimed_above_the_horizon_keeps_its_place_and_aim_when_orbited_by_a_drag_or_the_turntable()
        {
            WithFacilityView((controller, project, view, viewport) =>
            {
                viewport.SetDefaultView(DorvetecApp::EvlaRex.DisplayOrientation.Perspective);
                IOgreCamera camera = viewport.CameraObject;
                camera.Position = new Vector3(0, 10, 0);
                camera.LookAt(new Vector3(0, 20, -30));
                Vector3 position = camera.Position, direction = camera.Direction;

                // Its view ray meets no ground to orbit about: a drag's orbit and a tick of the turntable leave it be.
                viewport.RotateAroundTarget(new Radian(0.5));
                new TurntableCameraTicker(null).Tick(camera);

                Assert.Equal(0, (camera.Position - position).Length, 6);
                Assert.Equal(0, (camera.Direction - direction).Length, 6);
            });
        }

        // The model's facility view, opened in the window below the licence gate of the model's view layout, as
        // ViewFactoryTests opens it: its view and the camera viewport of the 3D control the window shows it in.
        private static FacilityView ShowFacilityView(DorvetecDesign window, ProjectController controller, ExperimentRunner model, out CameraViewport viewport)
        {
            var facility = new DorvetecApp::App.Gauges.FacilityViewHost(null, controller, model, model.Model.bd());
            facility.ShowView(MainWindowTests.Field<DorvetecApp::App.ResourceLocations.ServiceHost>(window, "hostServices"));
            Application.DoEvents();
            viewport = ((DorvetecApp::App.Dashboards.FacilityView)facility.HostView).Facility3DView.ViewportWidth();
            return facility.GetFacilityView();
        }

        [Fact]
        public void An_object_moved_in_the_facility_view_shown_in_the_window_stands_at_its_new_location_in_the_renderers_scene()
        {
            ViewFactoryTests.InWindow(window =>
            {
                ProjectController controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = ProjectFileTests.NewProject(controller);
                AttachedObjectType placed = ProjectFileTests.Drop(controller, project, project.Models[1].GetFacilityModel(), 1);
                FacilityView view = ShowFacilityView(window, controller, project.Models[0], out CameraViewport viewport);

                // The move commands end with the view's move of its one selected object.
                view.GetFacilityHost().SelectObject(view.GetFacilityHost().GetObjectNode(placed));
                view.MoveSingleObjectTo(new AldaLix.Vector3(12, 0, 9));
                Assert.True(viewport.TryRenderFrame());
                IOgreSceneNode node = Children(viewport.SceneHost.GetSceneManager().RootSceneNode).Single(n => n.NumChildren() > 0);
                Assert.Equal(new[] { 12.0, 0, 9 }, new[] { node.Position.x, node.Position.y, node.Position.z }.Select(c => Math.Round(c, 6)));
            });
        }

        [Fact]
        public void A_named_view_saved_with_the_project_sets_the_camera_back_when_gone_to_in_the_opened_project()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NamedView-" + Guid.NewGuid().ToString("N") + ".spfx");
            ViewFactoryTests.InWindow(window =>
            {
                ProjectController controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = ProjectFileTests.NewProject(controller);
                FacilityView view = ShowFacilityView(window, controller, project.Models[0], out CameraViewport viewport);
                viewport.SetDefaultView(DorvetecApp::EvlaRex.DisplayOrientation.Perspective);
                viewport.RotateAroundTarget(new Radian(0.5));
                Vector3 position = viewport.CameraObject.Position, direction = viewport.CameraObject.Direction;
                view.NamedViews.AddNamedView("Entrance");
                // Saved below the Save command's licence gate, as the project tests save.
                var format = DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path);
                using (var stream = System.IO.File.Create(path))
                    project.WriteProject(stream, format, null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);

                AddInDataSource opened;
                using (var stream = System.IO.File.OpenRead(path))
                    opened = controller.ReadProjectStreamAsync(path, stream, format, true).Result;
                FacilityView reopened = ShowFacilityView(window, controller, opened.Models[0], out viewport);
                Assert.NotEqual(position, viewport.CameraObject.Position);

                reopened.NamedViews.GoToView(reopened.NamedViews.ViewList.Single(v => v.Name == "Entrance"));
                Assert.Equal(0, (viewport.CameraObject.Position - position).Length, 6);
                Assert.Equal(0, (viewport.CameraObject.Direction - direction).Length, 6);
            });
            System.IO.File.Delete(path);
        }
    
        [Fact]
        public void A_sky_box_imported_into_a_facility_without_one_is_taken_off_it_again_by_undo()
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            var controller = new ProjectController(null, context);
            ExperimentRunner model = ProjectFileTests.NewProject(controller).Models[0];
            var graphics = new ObjectView(model, controller.GetOptionsLink());
            model.GetFacilityModel().SetPrimaryContext((DorvetecApp::PropertyGrid.IErrorTracker)graphics);

            // As the Import New Sky Box command adds a sky box file to the project and applies it.
            var sky = new DorvetecApp::AgentModel.CubicSkybox((System.Drawing.Bitmap[])null, "Sky", context);
            var history = controller.GetProjectContext().History;
            history.AddChange(new DorvetecApp::App.Edits.ModelLinkUndoable(sky, controller.GetProjectContext().GetProject(), model));
            Assert.Same(sky, graphics.GetSkyBoxSetting().GetValue());

            history.Undo2();
            Assert.Null(graphics.GetSkyBoxSetting().GetValue());
        }

        [Fact]
        public void A_day_night_cycle_on_its_own_is_saved_with_the_view()
        {
            var sky = new SkyEnvironment(null);
            sky.SetDayNightCycle(true);
            var text = new System.IO.StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(text, new System.Xml.XmlWriterSettings { ConformanceLevel = System.Xml.ConformanceLevel.Fragment }))
            {
                sky.WriteXml(writer, null);
            }
            Assert.Contains("<DayNightCycle Enabled=\"True\"", text.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void Without_its_renderer_plugin_the_engine_records_why_and_a_3D_view_stands_and_closes_without_a_render_window()
        {
            MainWindowTests.OnWindowThread(() =>
            {
                try
                {
                    using (var form = new Form())
                    {
                        var view3D = new View3DControl();
                        form.Controls.Add(view3D);
                        form.Show();
                        // The -ogre-plugin switch names a plug-in that is not there.
                        var engine = new RenderEngine(new WindowHost(form, "Missing"), new InputControllerFactory());
                        Assert.Null(engine.EnsureRoot());
                        Assert.Single(RenderEngine.initErrors);

                        view3D.ViewportWidth().A((SceneDisplay)new ChartHostFactory(engine).CreateHost(HostKind.Standard), null);
                        Assert.False(view3D.ViewportWidth().IsSetupCorrectly);
                        Assert.False(view3D.ViewportWidth().TryRenderFrame());
                    }
                }
                finally
                {
                    // Failures are kept for the process: the other views of these tests start the engine afresh.
                    RenderEngine.initErrors.Clear();
                }
            });
        }

        // Shows a window whose 3D view holds a new scene, and hands the test a line of that scene and the view.
        static void OnSceneLine(bool cameraRelative, Action<DorvetecApp::App.Elements2.Polyline, View3DControl> test)
        {
            MainWindowTests.OnWindowThread(() =>
            {
                using (var form = new Form { ClientSize = new System.Drawing.Size(800, 600) })
                {
                    var view3D = new View3DControl { Dock = DockStyle.Fill };
                    form.Controls.Add(view3D);
                    form.Show();
                    var engine = new RenderEngine(new WindowHost(form), new InputControllerFactory());
                    var scene = new SceneDisplay(engine, new ChartHostFactory(engine), false, HostKind.Standard, cameraRelative);
                    view3D.ViewportWidth().A(scene, null);
                    test((DorvetecApp::App.Elements2.Polyline)scene.CreateLine(), view3D);
                }
            });
        }

        [Fact]
        public void A_thin_line_of_a_camera_relative_scene_is_hit_where_a_ray_crosses_it()
        {
            OnSceneLine(true, (line, view3D) =>
            {
                line.SetVertices(new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0) });
                // Once drawn, the line's points are kept relative to a node of its own, at their mean (105, 0, 0).
                line.SetVertices(new[] { new Vector3(100, 0, 0), new Vector3(110, 0, 0) });

                SceneDisplay.HitResult hit = line.IntersectedBy(new Ray(new Vector3(102, 10, 0), Vector3.NEGATIVE_UNIT_Y), view3D.ViewportWidth().ViewportObject);
                Assert.True(hit.IsHit);
                Assert.Equal(0, (hit.HitPoint - new Vector3(102, 0, 0)).Length, 6);
            });
        }

        [Fact]
        public void A_line_given_its_arrows_before_its_points_is_drawn_once_the_points_come()
        {
            OnSceneLine(false, (line, view3D) =>
            {
                line.SetAttachedLines(new Vector3(1, 1, 0), new Vector3(1, -1, 0), Vector3.ZERO, Vector3.ZERO);
                line.SetVertices(new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0) });

                SceneDisplay.HitResult hit = line.IntersectedBy(new Ray(new Vector3(5, 10, 0), Vector3.NEGATIVE_UNIT_Y), view3D.ViewportWidth().ViewportObject);
                Assert.True(hit.IsHit);
            });
        }

        [Fact]
        public void A_path_smoothed_for_its_repeated_objects_runs_along_each_span_after_a_repeated_point()
        {
            // Points at x 0, 0, 10 and 20: the curve runs from 0 to 10 as well as from 10 to 20.
            var path = new[] { 0.0, 0, 10, 20 }.Select(x => new Vector3(x, 0, 0)).ToList();
            List<Vector3> curve = new CurveSmoother(false).Smooth(path);
            Assert.Contains(curve, p => p.x > 0 && p.x < 10);
            Assert.Equal(20.0, curve.Last().x, 6);
        }
    }
}
