extern alias DorvetecApp;

using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Properties;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Views
{
    public class InputParameterHistogramTests
    {
        [Fact]
        public void The_input_parameters_view_draws_a_selected_distributions_histogram_from_samples_spread_as_a_run_draws_them()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = DefinitionCommandTests.NewModel(controller);

                // Below the licence gate of the model's view layout: its input parameters view, as the layout makes it,
                // opened with the window's services; Add Input Parameter Distribution twice (what the command calls on
                // the view), the new Normal(1, 1) and an Exponential of mean 2.
                var services = Field<ServiceHost>(window, "hostServices");
                var parameters = new DorvetecApp::App.Views2.InputParametersViewHost(null, controller, model);
                parameters.ShowView(services);
                Application.DoEvents();
                parameters.Model().AddParameter();
                parameters.Model().AddParameter();
                Application.DoEvents();
                var normal = (InputDistribution)model.GetFacilityModel().GetInputParameters()[0];
                var exponential = (InputDistribution)model.GetFacilityModel().GetInputParameters()[1];
                exponential.SetDistributionType(InputDistribution.DistributionType.Exponential);
                exponential.SetMean(2);

                // The bars the view's chart shows once the parameter's row in its list is clicked: where each starts, its count.
                var view = (DorvetecApp::App.Dashboards.InputParameterView)parameters.HostView;
                (double X, double Y)[] Bars(InputDistribution distribution)
                {
                    var rows = (DevExpress.XtraGrid.Views.Grid.GridView)Find<DevExpress.XtraGrid.GridControl>(view).MainView;
                    rows.FocusedRowHandle = Enumerable.Range(0, rows.RowCount).Single(row => ((IItemDescriptor)rows.GetRow(row)).Item == distribution);
                    Application.DoEvents();
                    return Find<ChartControl>(view).Series[0].Points.Cast<SeriesPoint>().Select(point => (double.Parse(point.Argument, CultureInfo.CurrentCulture), point.Values.Single())).ToArray();
                }

                var spread = Bars(normal);
                Assert.Equal(50, spread.Length);
                Assert.Equal(10000, spread.Sum(bar => bar.Y));
                Assert.True(spread.Count(bar => bar.Y > 0) > 25);
                Assert.InRange(spread.OrderByDescending(bar => bar.Y).First().X, 0.5, 1.5);

                var falling = Bars(exponential);
                Assert.Equal(10000, falling.Sum(bar => bar.Y));
                Assert.InRange(falling[0].X, 0, 0.01);
                Assert.True(falling[0].Y > falling[5].Y && falling[5].Y > falling[10].Y && falling[10].Y > falling[20].Y);
                parameters.CloseView(services);
            });
        }
    }
}
