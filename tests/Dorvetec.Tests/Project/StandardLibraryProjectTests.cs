extern alias DorvetecApp;

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.Run;
using GalteZa;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;
using RunEndType = Dorvetec.RunEndType;

namespace Dorvetec.Tests.Project
{
    public class StandardLibraryProjectTests
    {
        static string[] Placed(ExperimentRunner model) =>
            model.GetFacilityModel().Elements2.Select(o => $"{o.Name} {o.Location.X} {o.Location.Y} {o.Location.Z}").ToArray();

        [Fact]
        public void A_model_of_the_standard_librarys_objects_saved_and_opened_again_holds_them_at_their_places_and_runs_to_the_same_count()
        {
            bool load = Settings.Default.LoadStandardLibrary;
            Settings.Default.LoadStandardLibrary = true;
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".spfx");
            try
            {
                InWindow(window =>
                {
                    // The window's new project with the library its setting has it load (the file names no library
                    // for it): Source, Server and Sink 20 metres apart joined by links, an entity every 0.2 hours
                    // served 0.15 hours (the placed objects' own values), saved as Save saves past its check.
                    ProjectController controller = Field<ProjectController>(window, "sessionManager");
                    ExperimentRunner model = SimulationRunTests.Line(controller);
                    model.GetSettings().RunEndType = RunEndType.RunLength;
                    model.GetSettings().EndTimeHours = 6;
                    using (Stream stream = File.Create(path))
                        ((AddInDataSource)model.Model).WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
                    model.RunFast(null);
                    double destroyed = SimulationRunTests.Destroyed(model);
                    model.EndRunSafely();

                    controller.RunCommand(DorvetecCommand.NewProject);
                    Task<bool> open = controller.LoadProjectFromSource(path, ProjectController.LoadOptions.None);
                    while (!open.IsCompleted)
                        Application.DoEvents();
                    Assert.True(open.Result);
                    ExperimentRunner opened = controller.GetProjectContext().A().Models.Single(m => m.Name == model.Name);
                    Assert.Equal(Placed(model), Placed(opened));
                    opened.RunFast(null);
                    Assert.Equal(new[] { 30.0, 30.0 }, new[] { destroyed, SimulationRunTests.Destroyed(opened) });
                    opened.EndRunSafely();
                });
            }
            finally
            {
                Settings.Default.LoadStandardLibrary = load;
                File.Delete(path);
            }
        }

        [Fact]
        public void The_tokens_of_a_line_run_six_hours_are_only_those_of_the_entities_still_in_it()
        {
            InWindow(window =>
            {
                // Source, Server and Sink linked in the window's new project, an entity every 0.2 hours served
                // 0.15 hours: each Transfer step (its token waits for nothing) ends its token once it has moved
                // the entity on, so after 6 hours no token is left of the 30 entities served and destroyed.
                ExperimentRunner model = SimulationRunTests.Line(Field<ProjectController>(window, "sessionManager"));
                model.GetSettings().RunEndType = RunEndType.RunLength;
                model.GetSettings().EndTimeHours = 6;
                model.RunFast(null);
                Assert.Equal(new[] { 30.0, 0 }, new[] { SimulationRunTests.Destroyed(model), model.ActiveModel.GetTokenCount() });
                model.EndRunSafely();
            });
        }
    }
}
