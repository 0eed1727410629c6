extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraNavBar;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Editors;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::App.Support2;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;

namespace Dorvetec.Tests.Views
{
    public class ViewFactoryTests
    {
        static T Find<T>(Control control) where T : Control =>
            control as T ?? control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(found => found != null);

        [Fact]
        public void A_models_tables_view_opens_in_its_container_in_the_window_with_its_title_and_closes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Views-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                OnWindowThread(() =>
                {
                    using (DorvetecDesign window = CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        var views = Field<Control>(window, "viewportPanel");
                        // The start page is the first view the window opens.
                        Assert.True(Find<StartPage>(views).Visible);

                        ProjectController controller = Field<ProjectController>(window, "sessionManager");
                        controller.RunCommand(DorvetecCommand.NewProject);
                        controller.RunCommand(DorvetecCommand.AddNewFixedModel);
                        ExperimentRunner model = controller.GetProjectContext().A().Models[0];

                        // Below the licence gate of the model's view layout: a container and the
                        // tables view in it, as the layout makes them, opened with the window's services.
                        var services = Field<ServiceHost>(window, "hostServices");
                        var container = new CustomTitleView(null, "{0}", ViewContainerKind.Option0);
                        var tables = new TableView(controller, model, container);
                        tables.ShowView(services);
                        tables.UpdateName(services, model.Name);
                        Application.DoEvents();

                        var tableView = (DorvetecApp::Timeline.TableView)tables.HostView;
                        Assert.Same(tables.Model(), tableView.TableProvider);
                        // The view is in its container's content panel, the container in the window's views.
                        var navBar = (NavBarContainer)tableView.Parent.Parent;
                        Assert.True(views.Contains(navBar));
                        Assert.Equal(string.Format(LocalizedStrings.TableViewTitle(), model.Name), navBar.aNb.Groups[0].ItemLinks.Cast<NavBarItemLink>().Single().Item.Caption);
                        Assert.True(tableView.Visible && navBar.Visible);
                        Assert.False(Find<StartPage>(views).Visible);

                        tables.CloseView(services);
                        Assert.True(tableView.IsDisposed);
                        Assert.Empty(navBar.aNb.Groups[0].ItemLinks);
                        container.CloseView(services);
                        Assert.True(navBar.IsDisposed);
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
