extern alias DorvetecApp;

using System;
using System.IO;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.ResourceLogs;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Timeline;
using Xunit;

namespace Dorvetec.Tests.Reports
{
    /// <summary>
    /// The documentation report as ProjectController.GenerateDocumentationReport writes it for the model in
    /// view: the expression reference guide of ReferenceGuideWriter, here into a file of the test's own.
    /// </summary>
    public class DocumentationReportTests
    {
        [Fact]
        public void The_documentation_report_lists_the_builtin_namespaces_the_element_functions_with_their_arguments_and_the_objects()
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            var controller = new ProjectController(null, context);
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            controller.ActiveRun = controller.GetProjectContext().A().Models[0];
            string path = Path.Combine(Path.GetTempPath(), "Documentation-" + Guid.NewGuid().ToString("N") + ".html");
            try
            {
                using (var writer = new StreamWriter(path))
                    new ReferenceGuideWriter(controller.ActiveRun, controller).WriteGuide(writer);

                string guide = File.ReadAllText(path);
                Assert.Contains("id=\"String_builtinFuncNamespace\"", guide);
                Assert.Contains("SeizedResources.Contains(resource)", guide);
                Assert.Contains("<h2 id=\"objects_header\">Objects</h2>", guide);
                Assert.EndsWith("</html>", guide.TrimEnd());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
