extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::Commands;
using DorvetecApp::Constraints;
using DorvetecApp::Timeline;
using Dorvetec.Tests.Project;
using Xunit;

namespace Dorvetec.Tests.Libraries
{
    public class LibraryLoadTests
    {
        [Fact]
        public void The_standard_library_loaded_through_the_add_in_api_is_returned_and_found_by_name_with_its_definitions()
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            AddInDataSource project = ProjectFileTests.NewProject(new ProjectController(null, context));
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
    }
}
