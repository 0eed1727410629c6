extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Facility;
using DorvetecApp::Commands;
using DorvetecApp::Constraints;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Timeline;
using Dorvetec.Tests.Project;
using Xunit;

namespace Dorvetec.Tests.Libraries
{
    public class LibraryLoadTests
    {
        private readonly ProjectController controller;

        public LibraryLoadTests()
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            controller = new ProjectController(null, context);
        }

        [Fact]
        public void The_standard_library_loaded_through_the_add_in_api_is_returned_and_found_by_name_with_its_definitions()
        {
            AddInDataSource project = ProjectFileTests.NewProject(controller);
            GalteZa.ILibraries libraries = ((GalteZa.IDravoTra)project).Libraries;
            string path = BuiltOutput.App("Libraries", "StandardLibrary.spfx");

            GalteZa.ILibrary library = libraries.LoadFromFile(path, null);

            Assert.Equal(path, library.FileName);
            Assert.Same(library, libraries[library.Name]);
            Assert.Same(library, Assert.Single(libraries));
            Assert.Equal(new[] { "Server", "Sink", "Source" }, ((ILibrary2)library).Objects.Select(item => item.Name).OrderBy(name => name));
            // A second copy of the same project is refused: nothing is returned and nothing added.
            Assert.Null(libraries.LoadFromFile(path, null));
            Assert.Equal(1, libraries.Count);
        }

        [Fact]
        public void Update_moves_an_object_placed_from_a_library_to_the_class_of_the_library_saved_anew()
        {
            // The library: a saved project whose second model is the class, written below the Save command's licence gate.
            AddInDataSource library = ProjectFileTests.NewProject(controller);
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".spfx");
            using (System.IO.Stream stream = System.IO.File.Create(path))
                library.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
            AddInDataSource project = ProjectFileTests.NewProject(controller);
            GalteZa.ILibraries libraries = ((GalteZa.IDravoTra)project).Libraries;
            GalteZa.ILibrary first = libraries.LoadFromFile(path, null);
            FacilityModel definition = project.GetExternalLibraries().FindObjectDefinitionByName("Model2");
            AttachedObjectType placed = ProjectFileTests.Drop(controller, project, definition, 1);
            GalteZa.IModel model = ((GalteZa.IDravoTra)project).Models[0];

            // Loaded again, the library holds the class in the same update: the object keeps its class.
            libraries.Unload(first);
            GalteZa.ILibrary again = libraries.LoadFromFile(path, null);
            FacilityModel later = project.GetExternalLibraries().FindObjectDefinitionByName("Model2");
            again.Update(model);
            Assert.Same(definition, placed.Definition);

            // The class in a later update (as the library saved after a change holds it): the object becomes its instance.
            later.SetUpdateCount(definition.GetUpdateCount() + 1);
            again.Update(model);
            Assert.Same(later, placed.Definition);
        }
    }
}
