extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorvetecApp::AgentStatistics;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Facility;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Engine;
using DorvetecApp::Timeline;
using Dorvetec.Tests.Run;
using Xunit;
using RunEndType = Dorvetec.RunEndType;

namespace Dorvetec.Tests.Project
{
    public class ProjectFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ProjectFileTests-" + Guid.NewGuid().ToString("N"));
        private readonly ProjectController controller;

        public ProjectFileTests()
        {
            Directory.CreateDirectory(folder);
            // Behind the licence gate (here it refuses): the controller the main window makes, with
            // no window for its services (their dialogs and cursor need the window).
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            controller = new ProjectController(null, context);
        }

        // The open command's reading of the file, below its dialogs and notices.
        private AddInDataSource Open(string path)
        {
            using (Stream stream = File.OpenRead(path))
                return controller.ReadProjectStreamAsync(path, stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), true).Result;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The New command, then two model classes from the New Model command: the first is the
        // model objects are placed in, the second the class they are made from.
        private AddInDataSource NewProject() => NewProject(controller);

        internal static AddInDataSource NewProject(ProjectController controller)
        {
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            return controller.GetProjectContext().A();
        }

        // A class dragged from the library and dropped on the model's facility view, made as its
        // view host makes it (the model's graphics, the view over them and the project's libraries).
        private AttachedObjectType Drop(AddInDataSource project, double x) => Drop(controller, project, project.Models[1].GetFacilityModel(), x);

        internal static AttachedObjectType Drop(ProjectController controller, AddInDataSource project, FacilityModel definition, double x)
        {
            ExperimentRunner model = project.Models[0];
            if (!(model.GetFacilityModel().GetPrimaryContext() is DorvetecApp::App.Tokens.ObjectView graphics))
                model.GetFacilityModel().SetPrimaryContext((DorvetecApp::PropertyGrid.IErrorTracker)(graphics = new DorvetecApp::App.Tokens.ObjectView(model, controller.GetOptionsLink())));
            var view = new FacilityView(graphics, project.bd());
            view.SetEditorContext(controller);
            var ray = new AldaLix.Ray(new AldaLix.Vector3(x, 10, 0), AldaLix.Vector3.NEGATIVE_UNIT_Y);
            Assert.True(view.DragEnter(ray, definition.GetModelId().ToString(), null));
            view.DragDrop(ray, null);
            return model.GetFacilityModel().Elements2.Last();
        }

        private static string Value(AttachedObjectType instance, string property) => ((GalteZa.IIntelligentObject)instance).Properties[property].Value;

        [Fact]
        public void A_new_project_with_two_objects_saved_and_opened_again_holds_the_same_objects_and_values()
        {
            AddInDataSource project = NewProject();
            ((GalteZa.IIntelligentObject)Drop(project, 1)).Properties["InitialCost"].Value = "12.5";
            ((GalteZa.IIntelligentObject)Drop(project, 2)).Properties["DisplayName"].Value = "Press";
            FacilityModel model = project.Models[0].GetFacilityModel();
            int processes = model.Experiments2.Count, events = model.GetEvents().Count;

            // The Save command refuses without a licence; the file is written by the save below its gate.
            string path = Path.Combine(folder, "Two objects.spfx");
            Assert.False(controller.SaveProject(path, false, false));
            using (Stream stream = File.Create(path))
                project.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);

            controller.RunCommand(DorvetecCommand.NewProject);
            AddInDataSource opened = Open(path);
            Assert.Same(opened, controller.GetProjectContext().A());
            FacilityModel reopened = opened.Models[0].GetFacilityModel();
            Assert.Equal(new[] { processes, events }, new[] { reopened.Experiments2.Count, reopened.GetEvents().Count });
            List<AttachedObjectType> objects = reopened.Elements2;
            Assert.Equal(new[] { "Model2_1", "Model2_2" }, objects.Select(o => o.Name));
            Assert.Equal(new[] { "12.5", "0.0" }, objects.Select(o => Value(o, "InitialCost")));
            Assert.Equal(new[] { "", "Press" }, objects.Select(o => Value(o, "DisplayName")));
            Assert.Equal(new[] { new Location2(1, 0, 0), new Location2(2, 0, 0) }, objects.Select(o => o.InitialLocation));
        }

        [Fact]
        public void A_changeover_matrix_read_with_a_label_its_list_no_longer_has_reads_the_other_changeovers()
        {
            AddInDataSource project = NewProject();
            FacilityModel model = project.Models[0].GetFacilityModel();
            model.CreateStringList("Colors").SetItems(new[] { "Red", "Green" });
            var matrix = model.CreateLinkEntry();
            matrix.StringListName = "Colors";
            matrix.SetCell(0, 0, 5);
            matrix.SetCell(0, 1, 7);
            var text = new StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(text))
                matrix.WriteXml(writer);

            // The file names Green as Yellow, a label the list does not have.
            var read = model.CreateLinkEntry();
            using (var reader = System.Xml.XmlReader.Create(new StringReader(text.ToString().Replace("\"Green\"", "\"Yellow\""))))
            {
                reader.MoveToContent();
                read.ReadXml(reader, project.CreateReadingContext());
            }
            Assert.Equal(new[] { 5.0, 0.0 }, new[] { read.PeekCell(0, 0), read.PeekCell(0, 1) });
        }

        [Fact]
        public void Properties_added_to_a_class_are_saved_and_opened_again_of_their_kinds_with_their_default_values()
        {
            AddInDataSource project = NewProject();
            var real = new DorvetecApp::App.Properties.NumericPropertyDefinition("RealProperty1", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real) { DefaultString = "2.5" };
            var flag = new DorvetecApp::App.Storage.BooleanPropertyDefinition("Flag") { DefaultString = "True" };
            foreach (var property in new DorvetecApp::App.Model.PropertyDefinition[] { real, flag })
                controller.GetProjectContext().AppActions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, project.Models[1].GetFacilityModel().Bw(), property));
            Drop(project, 1);

            string path = Path.Combine(folder, "Property.spfx");
            using (Stream stream = File.Create(path))
                project.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
            controller.RunCommand(DorvetecCommand.NewProject);
            AddInDataSource opened = Open(path);

            var definitions = opened.Models[1].GetFacilityModel().Bw();
            Assert.Equal(project.Models[1].GetFacilityModel().Bw().Count, definitions.Count);
            Assert.Equal(new[] { "2.5", "True" }, new[] { definitions["RealProperty1"].DefaultString, definitions["Flag"].DefaultString });
            Assert.IsType<DorvetecApp::App.Storage.BooleanPropertyDefinition>(definitions["Flag"]);
            Assert.Equal("2.5", Value(opened.Models[0].GetFacilityModel().Elements2.Single(), "RealProperty1"));
        }

        [Fact]
        public void Two_table_reports_whose_names_differ_only_in_spaces_and_punctuation_are_saved_and_opened_again_each_with_its_own_data()
        {
            AddInDataSource project = NewProject();
            var reports = project.Models[0].ResourceConstraints();
            reports.ReplaceTable("Orders A", new DorvetecApp::App.Definitions.TableData(new byte[] { 1, 2 }, "Table.Orders"), out _);
            reports.ReplaceTable("Orders-A", new DorvetecApp::App.Definitions.TableData(new byte[] { 3 }, "Table.Orders"), out _);

            string path = Path.Combine(folder, "Reports.spfx");
            using (Stream stream = File.Create(path))
                project.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
            controller.RunCommand(DorvetecCommand.NewProject);
            var reopened = Open(path).Models[0].ResourceConstraints();

            Assert.True(reopened.TryGetTable("Orders A", out var first));
            Assert.True(reopened.TryGetTable("Orders-A", out var second));
            Assert.Equal(new byte[] { 1, 2 }, first.GetData());
            Assert.Equal(new byte[] { 3 }, second.GetData());
        }

        [Fact]
        public void A_model_saved_and_opened_again_runs_as_it_ran_before_saving()
        {
            // The run tests' model: a timer whose event starts a process that counts the entities it serves.
            ExperimentRunner model = SimulationRunTests.NewModel();
            var project = (AddInDataSource)model.Model;
            string path = Path.Combine(folder, "Served.spfx");
            using (Stream stream = File.Create(path))
                project.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
            model.RunFast(null);

            ExperimentRunner opened = Open(path).Models.Last();
            opened.RunFast(null);

            Assert.Equal(new[] { 10.0, 10.0 }, new[] { SimulationRunTests.Served(model), SimulationRunTests.Served(opened) });
        }

        [Fact]
        public void New_past_its_check_makes_the_projects_first_model_with_the_standard_library_loaded()
        {
            // New's project, with the library the window loads into it, and the first model New
            // makes past its check: the entity class the project starts with, then the model.
            controller.RunCommand(DorvetecCommand.NewProject);
            AddInDataSource project = controller.GetProjectContext().A();
            project.GetExternalLibraries().LoadFromFile(BuiltOutput.App("Libraries", "StandardLibrary.spfx"), null);
            project.CreateFirstModel(null);

            Assert.Equal(new[] { "ModelEntity1", "Model1" }, project.Models.Select(model => model.Name));
        }

        [Fact]
        public void A_linked_model_with_its_facility_graphics_saved_and_opened_again_runs_to_the_same_counts()
        {
            // The run tests' Source, Server and Sink joined by links, with the graphics the facility
            // view makes when shown, and the first link's desired speed in units other than its default.
            ExperimentRunner model = SimulationRunTests.Linked(controller, null, ("Source", 0), ("Server", 0.2), ("Sink", 0.4));
            FacilityModel facility = model.GetFacilityModel();
            facility.SetPrimaryContext((DorvetecApp::PropertyGrid.IErrorTracker)new DorvetecApp::App.Tokens.ObjectView(model, controller.GetOptionsLink()));
            var speed = (DorvetecApp::App.Storage.ExpressionProperty)facility.Elements2.Single(o => o.Name == "Link1").propertyGroup.GetProperty("InitialDesiredSpeed");
            speed.SetStringValue("7.2", null, DorvetecApp::App.Model.PropertyInstance.ChangeArgs.A());
            speed.D(speed.GetUnitsIndex() + 1);
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 10;
            string path = Path.Combine(folder, "Linked.spfx");
            using (Stream stream = File.Create(path))
                ((AddInDataSource)model.Model).WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
            model.RunFast(null);
            double destroyed = SimulationRunTests.Destroyed(model);

            controller.RunCommand(DorvetecCommand.NewProject);
            ExperimentRunner opened = Open(path).Models.Single(m => m.Name == model.Name);
            opened.RunFast(null);

            Assert.Equal(new[] { 10.0, 10.0 }, new[] { destroyed, SimulationRunTests.Destroyed(opened) });
            var reopened = (DorvetecApp::App.Storage.ExpressionProperty)opened.GetFacilityModel().Elements2.Single(o => o.Name == "Link1").propertyGroup.GetProperty("InitialDesiredSpeed");
            Assert.Equal(new object[] { "7.2", speed.GetUnitsIndex() }, new object[] { reopened.StringValue, reopened.GetUnitsIndex() });
        }

        [Fact]
        public void Undoing_an_added_object_removes_it_and_redoing_brings_it_back()
        {
            AddInDataSource project = NewProject();
            AttachedObjectType placed = Drop(project, 1);
            List<AttachedObjectType> objects = project.Models[0].GetFacilityModel().Elements2;

            controller.RunCommand(DorvetecCommand.Undo);
            Assert.DoesNotContain(placed, objects);
            controller.RunCommand(DorvetecCommand.Redo);
            Assert.Contains(placed, objects);
        }

        [Fact]
        public void Opening_a_file_that_is_not_a_project_fails_as_a_document_load_and_keeps_the_open_project()
        {
            AddInDataSource project = NewProject();
            string path = Path.Combine(folder, "Notes.xml");
            File.WriteAllText(path, "<Notes>not a project</Notes>");

            var failure = Assert.Throws<AggregateException>(() => Open(path));
            Assert.Equal("DocumentLoadException", failure.InnerException.GetType().Name);
            Assert.Same(project, controller.GetProjectContext().A());
        }

        [Fact]
        public void Opening_a_file_that_is_not_there_of_the_old_kind_or_of_no_known_kind_tells_the_user_why_and_opens_nothing()
        {
            // The window's services (no window is made: these paths need none), their notices
            // written out as in a batch run; their automatic recovery folder goes in the test's folder.
            var messages = new List<string>();
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            var host = new ServiceHost(null, null, null, null, null, null, null);
            host.SuppressInteractiveNotifications(messages.Add);
            var withHost = new ProjectController(host, controller.GetServices());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            string gone = Path.Combine(folder, "Gone.spfx"), old = Path.Combine(folder, "Old.spf"), notes = Path.Combine(folder, "Notes.txt");
            File.WriteAllText(old, string.Empty);
            File.WriteAllText(notes, string.Empty);

            // Past the file's kind the open shows its progress, a window: on the windows' thread.
            Dorvetec.Tests.MainWindow.MainWindowTests.OnWindowThread(() =>
            {
                Assert.False(withHost.TryOpenProject(gone));
                Assert.False(withHost.TryOpenProject(old));
                Assert.False(withHost.TryOpenProject(notes));
            });
            Assert.Equal(new[] {
                string.Format(DorvetecApp::App.Support2.LocalizedStrings.FailedToOpenProject(), gone),
                string.Format(DorvetecApp::App.Support2.LocalizedStrings.OldFileNotSupportedMessage(), old, ".spf"),
                string.Format(DorvetecApp::App.Support2.LocalizedStrings.FailedToLoadFile_UnknownExtension(), notes) }, messages);
            Assert.Null(withHost.GetProjectContext().A());
        }

        [Fact]
        public void A_value_encrypted_twice_with_one_password_gives_two_texts_that_both_decrypt_as_does_text_written_the_earlier_way()
        {
            string first = ExperimentRunner.Encrypt("Line 4 password", "model password"), second = ExperimentRunner.Encrypt("Line 4 password", "model password");
            Assert.NotEqual(first, second);
            Assert.Equal("Line 4 password", ExperimentRunner.Decrypt(first, "model password"));
            Assert.Equal("Line 4 password", ExperimentRunner.Decrypt(second, "model password"));
            Assert.Equal("Line 4 password", ExperimentRunner.Decrypt("AAf+OdQzo2uInT6R3gvhOJQAXoz2NHAjRM64BVB/GD8=", "model password"));
        }
    }
}
