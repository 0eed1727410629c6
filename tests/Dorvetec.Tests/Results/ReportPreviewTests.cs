extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Control;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Grid.TimeEditors;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Timeline;
using Dorvetec.Tests.MainWindow;
using Dorvetec.Tests.Project;
using Xunit;

namespace Dorvetec.Tests.Results
{
    /// <summary>
    /// The print preview of a model's interactive report (ReportView over its InteractiveReportSource, as the
    /// window's report page shows it): the report chosen by name is found in the report folders, filled with
    /// the model's values and built into the pages its print control shows and prints.
    /// </summary>
    public class ReportPreviewTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ReportPreviewTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        [Fact]
        public void A_report_chosen_by_name_is_previewed_with_the_models_values_in_its_pages()
        {
            Directory.CreateDirectory(folder);
            var layout = new XtraReport { Name = "Summary" };
            foreach (string name in new[] { "ReportTitle", "StartTime" })
                layout.Parameters.Add(new Parameter { Name = name });
            using (Stream file = File.Create(Path.Combine(folder, "Summary.repx")))
                layout.SaveLayoutToXml(file);
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            var controller = new ProjectController(null, context);
            // The binding the main window registers for the view's command label.
            controller.GetCommandDispatcher().RegisterAdapter(typeof(DevExpress.XtraEditors.LabelControl), new LabelBinding());
            ExperimentRunner model = ProjectFileTests.NewProject(controller).Models[0];

            MainWindowTests.OnWindowThread(() =>
            {
                using (var view = new ReportView(controller.GetCommandDispatcher(), DorvetecCommand.NewProject))
                {
                    var source = new DorvetecApp::App.ListViews.InteractiveReportSource(controller, model);
                    view.ReportSource = source;
                    view.SearchPaths = new[] { folder };
                    source.SetPresenter(view);
                    source.SelectReport("Summary");
                    var printControl = Field<PrintControl>(view, "printControl");
                    for (var clock = Stopwatch.StartNew(); printControl.PrintingSystem == null && clock.Elapsed < TimeSpan.FromSeconds(20);)
                        Application.DoEvents();

                    XtraReport report = Field<XtraReport>(view, "report");
                    Assert.Same(report.PrintingSystem, printControl.PrintingSystem);
                    Assert.Equal((model.Name, false), ((string)report.Parameters["ReportTitle"].Value, report.Parameters["ReportTitle"].Visible));
                    Assert.Equal(model.GetSettings().StartTime, report.Parameters["StartTime"].Value);
                    var pages = (List<List<string>>)typeof(PrintingSystemBase).GetProperty("Pages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(printControl.PrintingSystem);
                    Assert.Equal(new[] { "Summary", "", "Start Time: " + model.GetSettings().StartTime }, pages.Single());
                }
            });
        }

        [Fact]
        public void A_report_filter_that_does_not_parse_or_counts_a_collection_is_kept_when_its_parameters_are_filled_in()
        {
            // As ReportView fills a report's filter from its parameters, here none.
            var filter = new DorvetecApp::AutoCompleteUi.CriteriaTranslator(new Dictionary<string, string>(), null, false);
            Assert.Equal("[Name] =", filter.Translate("[Name] ="));
            Assert.Equal("[Orders].Count() > 2 And [<Parts>][].Count() > 0", filter.Translate("[Orders].Count() > 2 And [<Parts>][].Count() > 0"));
        }
    }
}
