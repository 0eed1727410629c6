extern alias DorvetecApp;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentModel;
using DorvetecApp::App.Adapters2;
using DorvetecApp::App.Commands;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Gauges;
using DorvetecApp::App.Inventory;
using DorvetecApp::App.Tokens;
using DorvetecApp::App.Views;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Engine.Libraries;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.Run;
using Dorvetec.Tests.Views;
using Xunit;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.MainWindow
{
    /// <summary>
    /// The commands the window's menus, panels and views name, run through the main window's
    /// controller as its menu items and the library panel run them.
    /// </summary>
    public class JoinedCommandTests
    {
        [Fact]
        public void The_standard_librarys_server_subclassed_from_the_library_panel_is_placed_and_serves_as_the_server_does()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                FacilityModel subclass = null;
                // The library panel subclasses the object pressed in it by its drag-and-drop id.
                ExperimentRunner model = SimulationRunTests.RunLinked(controller, 10, library =>
                {
                    IExternalObject server = Enumerable.Range(0, library.NumberOfLibraries).SelectMany(i => library[i].Objects).Single(o => o.Name == "Server");
                    controller.SetCommandValue(DorvetecCommand.SubclassModelFromLibrary, server.DragDropID);
                    subclass = controller.GetProjectContext().A().Models.Last().GetFacilityModel();
                    Assert.Same(server.ObjectDefinition, subclass.ParentFacility);
                    Assert.Equal("Server1", subclass.Name);
                }, ("Source", 0), ("Server1", 0.2), ("Sink", 0.4));

                // As the server linked between a source and a sink: those of 0 to 9 hours are served and destroyed.
                var placed = model.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single(o => o.Name == "Server1_1");
                Assert.Same(subclass, placed.Definition.definition);
                Assert.Equal(10.0, ((Station2)placed.ElementRunSpaces.Single(e => e.Name == "Processing")).ExitedCount());
                Assert.Equal(10.0, SimulationRunTests.Destroyed(model));
            });
        }

        /// <summary>
        /// The model of SimulationRunTests.Linked (a source linked to a sink) and a network of the
        /// facility, with its facility view the controller's active view, as the model's layout opens it.
        /// </summary>
        static FacilityView LinkedInFacilityView(DorvetecDesign window, ProjectController controller, out FacilityModel facility)
        {
            ExperimentRunner model = SimulationRunTests.Linked(controller, null, ("Source", 0), ("Sink", 0.4));
            facility = model.GetFacilityModel();
            facility.CreateElement(ElementDefinitionBase.GetDefinition<NetworkElementDefinition>(controller.GetServices()), "Network1", ElementScope.Public);
            var host = new FacilityViewHost(null, controller, model, model.Model.bd());
            controller.GetModelViewContainer().FacilityModelView = host.GetFacilityView();
            DefinitionCommandTests.ShowActive(window, controller, host);
            return host.GetFacilityView();
        }

        /// <summary>
        /// The commands of the menu's items that the controller does not hold: PopupMenuBinding binds
        /// each item that is not a separator or a heading to its command as the menu opens.
        /// </summary>
        static IEnumerable<DorvetecCommand> Unheld(ProjectController controller, IList<IMenuItem> items)
        {
            var held = new HashSet<DorvetecCommand>();
            for (var entries = controller.GetCommandDispatcher().GetCommands().GetCommandEntries(); entries.MoveNext();)
                held.Add(entries.Current.Key);
            return items.Where(i => !i.IsSeparator && !((CommandMenuItem)i).IsHeader && !held.Contains(i.Command)).Select(i => i.Command).Distinct();
        }

        /// <summary>The items of the controller's menu as PopupMenuBinding takes them from its command when it opens, each bound.</summary>
        static IList<IMenuItem> Open(ProjectController controller, DorvetecCommand menu)
        {
            var items = (IList<IMenuItem>)controller.GetCommandDispatcher().GetCommands()[menu].EvaluateValue();
            Assert.Empty(Unheld(controller, items));
            return items;
        }

        /// <summary>Runs the menu's item as the window's item bound to its command runs it: its value, then the command.</summary>
        static void Click(ProjectController controller, IMenuItem item) => controller.SetCommandValue(item.Command, item.CommandParameter);

        [Fact]
        public void A_selected_link_is_added_to_a_network_from_its_menu_and_taken_out_again()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                FacilityView view = LinkedInFacilityView(window, controller, out FacilityModel facility);
                NetworkLink link = facility.Elements2.OfType<NetworkLink>().Single();
                var network = facility.Elements3.OfType<NetworkElementInstance>().Single(n => n.InstanceName == "Network1");
                view.GetFacilityHost().SelectObject(view.GetFacilityHost().GetLinkNode(link));

                // The add menu lists the networks the link is not in, then the item that makes a new network;
                // the window's popup bound to its command shows them as it opens (PopupMenuBinding).
                var popup = new DevExpress.XtraBars.PopupMenu { Ribbon = Field<DevExpress.XtraBars.Ribbon.RibbonControl>(window, "ribbonControl") };
                Field<DorvetecApp::App.Editors.CommandBinder>(window, "commandExtender").SetCommand(popup, DorvetecCommand.BuildMenuForAddLinkToNetwork);
                popup.ShowPopup(System.Drawing.Point.Empty);
                popup.HidePopup();
                IList<IMenuItem> add = Open(controller, DorvetecCommand.BuildMenuForAddLinkToNetwork);
                Assert.Equal(add.Count(i => !i.IsSeparator), popup.ItemLinks.Count());
                Assert.Equal(DorvetecCommand.QuickAddNewNetwork, add.Last().Command);
                Click(controller, add.Single(i => i.Text == "Network1"));
                Assert.True(network.ContainsLink(link));

                IList<IMenuItem> remove = Open(controller, DorvetecCommand.BuildMenuForRemoveLinkFromNetwork);
                Click(controller, remove.Single(i => i.Text == "Network1"));
                Assert.False(network.ContainsLink(link));
            });
        }

        [Fact]
        public void Selected_objects_move_to_a_new_layer_and_to_a_named_layer_from_the_layer_menu()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                FacilityView view = LinkedInFacilityView(window, controller, out FacilityModel facility);
                ObjectView objects = view.GetFacilityHost();
                ChartSettings source = objects.GetObjectNode(facility.Elements2.Single(o => o.InstanceName == "Source1"));
                ChartSettings sink = objects.GetObjectNode(facility.Elements2.Single(o => o.InstanceName == "Sink1"));

                // The layer commands act past their licence check through the moves of the view as a
                // scene: to a new layer named in its prompt (answered as its OK button answers), and to
                // a layer the menu names.
                SceneView scene = view;
                objects.SelectObject(source);
                using (var answer = new Timer { Interval = 200 })
                {
                    answer.Tick += (sender, e) =>
                    {
                        foreach (Form prompt in Application.OpenForms.OfType<PromptForStringForm>().Where(form => form.Modal).ToList())
                        {
                            answer.Stop();
                            prompt.DialogResult = DialogResult.OK;
                        }
                    };
                    answer.Start();
                    scene.MoveAllObjectsToLayer();
                }
                string layer = view.GetProject().GetLayerNames().Single();
                Assert.Equal(layer, view.GetProject().GetLayer(source));

                objects.SelectObject(sink);
                IMenuItem named = Open(controller, DorvetecCommand.BuildMenuForMoveSelectedObjectsToLayer).Single(i => i.Text == layer);
                Assert.Equal(DorvetecCommand.MoveSelectedObjectsToSpecificLayer, named.Command);
                scene.MoveSelectedToLayer((string)named.CommandParameter);
                Assert.Equal(layer, view.GetProject().GetLayer(sink));
                // The window stays subscribed to the application's idle updates when it is closed: nothing is left
                // selected for them to draw the symbol of in the tests that follow.
                objects.ClearSelection();
            });
        }

        [Fact]
        public void Each_menu_the_controller_builds_binds_its_items_to_commands_it_holds()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                FacilityView view = LinkedInFacilityView(window, controller, out FacilityModel facility);
                ObjectView objects = view.GetFacilityHost();
                var unheld = new SortedSet<string>();
                // Each menu the controller builds (PopupMenuBinding fills a menu from its command's value as it opens),
                // with a link, then an object, selected.
                NetworkLink link = facility.Elements2.OfType<NetworkLink>().Single();
                AttachedObjectType source = facility.Elements2.Single(o => o.InstanceName == "Source1");
                foreach (System.Action select in new System.Action[] { () => objects.SelectObject(objects.GetLinkNode(link)), () => objects.SelectObject(objects.GetObjectNode(source)) })
                {
                    select();
                    for (var entries = controller.GetCommandDispatcher().GetCommands().GetCommandEntries(); entries.MoveNext();)
                    {
                        CommandItem menu = entries.Current.Value;
                        if (menu.HasValue() && menu.EvaluateValue() is IList<IMenuItem> items)
                            unheld.UnionWith(Unheld(controller, items).Select(item => menu.GetCommand() + ": " + item));
                    }
                }

                // No handler in the tree moves an object to an address (nothing looks one up), so the move menu's
                // address item names a command the controller does not hold.
                Assert.Equal(new[] { "MoveObject: MoveObjectViaAddress" }, unheld);
                // The window stays subscribed to the application's idle updates when it is closed: nothing is left
                // selected for them to draw the symbol of in the tests that follow.
                objects.ClearSelection();
            });
        }
    }
}
