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
using Xunit;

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
        private AddInDataSource NewProject()
        {
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            return controller.GetProjectContext().A();
        }

        // As the facility view drops a class dragged from the library: the object is placed, then
        // its addition is recorded for undo.
        private AttachedObjectType Drop(AddInDataSource project, double x)
        {
            FacilityModel model = project.Models[0].GetFacilityModel();
            FacilityModel definition = project.GetModel().ObjectDefinitionFor(project.Models[1].GetFacilityModel().GetModelId().ToString());
            AttachedObjectType placed = model.A(definition, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public, new Location2(x, 0, 0), null);
            controller.GetProjectContext().HUX.Record(new FacilityView.AddObjectCommand(controller, placed, model), null, null);
            return placed;
        }

        private static string Value(AttachedObjectType instance, string property) => ((GalteZa.IIntelligentObject)instance).Properties[property].Value;

        [Fact]
        public void A_new_project_with_two_objects_saved_and_opened_again_holds_the_same_objects_and_values()
        {
            AddInDataSource project = NewProject();
            ((GalteZa.IIntelligentObject)Drop(project, 1)).Properties["InitialCost"].Value = "12.5";
            ((GalteZa.IIntelligentObject)Drop(project, 2)).Properties["DisplayName"].Value = "Press";

            // The Save command refuses without a licence; the file is written by the save below its gate.
            string path = Path.Combine(folder, "Two objects.spfx");
            Assert.False(controller.SaveProject(path, false, false));
            using (Stream stream = File.Create(path))
                project.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);

            controller.RunCommand(DorvetecCommand.NewProject);
            AddInDataSource opened = Open(path);
            Assert.Same(opened, controller.GetProjectContext().A());
            List<AttachedObjectType> objects = opened.Models[0].GetFacilityModel().Elements2;
            Assert.Equal(new[] { "Model2_1", "Model2_2" }, objects.Select(o => o.Name));
            Assert.Equal(new[] { "12.5", "0.0" }, objects.Select(o => Value(o, "InitialCost")));
            Assert.Equal(new[] { "", "Press" }, objects.Select(o => Value(o, "DisplayName")));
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
    }
}
