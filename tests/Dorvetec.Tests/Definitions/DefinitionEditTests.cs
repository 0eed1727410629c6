extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Linq;
using DorvetecApp::AgentStatistics;
using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Engine;
using DorvetecApp::Timeline;
using DorvetecApp::PropertyGrid;
using Xunit;

namespace Dorvetec.Tests.Definitions
{
    public class DefinitionEditTests
    {
        private readonly ProjectController controller;

        public DefinitionEditTests()
        {
            // Behind the licence gate (here it refuses): the main window's controller without a window.
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            controller = new ProjectController(null, context);
        }

        // The New command, then the model objects are placed in and the class they are made from.
        private AddInDataSource NewProject()
        {
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            return controller.GetProjectContext().A();
        }

        // A class dropped on the model's facility view, as its view host makes it.
        private AttachedObjectType Drop(AddInDataSource project, ExperimentRunner definition)
        {
            ExperimentRunner model = project.Models[0];
            if (!(model.GetFacilityModel().co() is DorvetecApp::App.Tokens.ObjectView graphics))
                model.GetFacilityModel().A((IErrorTracker)(graphics = new DorvetecApp::App.Tokens.ObjectView(model, controller.GetOptionsLink())));
            var view = new FacilityView(graphics, project.bd());
            view.SetEditorContext(controller);
            var ray = new AldaLix.Ray(new AldaLix.Vector3(1, 10, 0), AldaLix.Vector3.NEGATIVE_UNIT_Y);
            Assert.True(view.DragEnter(ray, definition.GetFacilityModel().GetModelId().ToString(), null));
            view.DragDrop(ray, null);
            return model.GetFacilityModel().Elements2.Last();
        }

        // The rows the property grid shows for an object selected in the model.
        private static GridItemList Rows(AttachedObjectType instance, FacilityModel model)
        {
            return ((IGridObject)instance).GetGridPropertyItemList(new GridItemList(), model);
        }

        [Fact]
        public void A_property_added_to_a_class_appears_in_the_grid_of_its_object_and_keeps_a_value_set_there()
        {
            AddInDataSource project = NewProject();
            FacilityModel definition = project.Models[1].GetFacilityModel();
            UndoManager actions = controller.GetProjectContext().AppActions;
            actions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.lqv(controller, definition.Bw(),
                new DorvetecApp::App.Properties.NumericPropertyDefinition("RealProperty1", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real)));

            AttachedObjectType placed = Drop(project, project.Models[1]);
            PropertyGridItem row = Rows(placed, project.Models[0].GetFacilityModel()).Find("RealProperty1");
            actions.Do(new DorvetecApp::App.Caching.PropertyValueEdit(new DorvetecApp::App.Caching.PropertyGridController(controller), project.Models[0], (IGridObject)placed, project.Models[0].GetFacilityModel(), row, "4.5", false, false));

            Assert.Equal("4.5", ((GalteZa.IIntelligentObject)placed).Properties["RealProperty1"].Value);
            Assert.Equal("4.5", row.GetGridProperty().GetProperty().ToString());
        }
    }
}
