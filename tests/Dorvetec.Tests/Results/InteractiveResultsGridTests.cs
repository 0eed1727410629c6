extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPivotGrid;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Containers;
using Dorvetec.Tests.Run;
using GalteZa;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Results
{
    public class InteractiveResultsGridTests
    {
        [Fact]
        public void After_an_interactive_run_the_models_results_grid_lists_the_runs_statistics()
        {
            InWindow(window =>
            {
                // The standard library's Source, Server and Sink linked in a new project of the window, an entity every
                // quarter hour served a fifth of an hour, run interactively for eight hours.
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = SimulationRunTests.RunLinked(controller, 8, library =>
                {
                    ((IPropertyObject)library.FindObjectDefinitionByName("Source").Elements3.Single(e => e.Name == "EntityArrivals")).Properties["TimeInterval"].Value = "0.25";
                    var delay = library.FindObjectDefinitionByName("Server").Experiments2.SelectMany(process => process.Steps()).Single(step => step.InstanceName == "Delay");
                    delay.propertyGroup["DelayTime"].HXJ = "0.2";
                    delay.propertyGroup.Bz();
                }, ("Source", 0), ("Server", 0.2), ("Sink", 0.4));

                // Below the licence gate of the model's view layout: its interactive results view, opened with the
                // window's services, makes the results grid over the run's statistics.
                var services = Field<ServiceHost>(window, "hostServices");
                var results = new DorvetecApp::App.Views2.InteractiveResultsPivotGridViewHost(null, controller, model);
                results.ShowView(services);
                Application.DoEvents();

                var rows = ((IEnumerable<StatisticsReturnValue>)Find<PivotGridControl>((Control)results.HostView).DataSource).Where(row => row.ObjectName == "Server1").ToList();
                Assert.Contains(rows, row => row.DataSource == "Processing" && row.DataItem == "NumberExited" && row.Value == 32);
                // The server's utilisation (its statistic's names are hidden strings).
                Assert.Contains(rows, row => Math.Abs(row.Value - 0.8) < 1e-9);
                results.CloseView(services);
            });
        }
    }
}
