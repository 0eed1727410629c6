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
using Dorvetec.Tests.Project;
using Xunit;
using static Dorvetec.Tests.MainWindow.MainWindowTests;
using static Dorvetec.Tests.Views.DefinitionCommandTests;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Definitions
{
    public class DefinitionEditTests : IDisposable
    {
        private readonly string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DefinitionEditTests-" + Guid.NewGuid().ToString("N"));
        private readonly ProjectController controller;

        public void Dispose()
        {
            if (System.IO.Directory.Exists(folder))
                System.IO.Directory.Delete(folder, true);
        }

        public DefinitionEditTests()
        {
            // Behind the licence gate (here it refuses): the main window's controller without a window.
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            controller = new ProjectController(null, context);
        }

        private AddInDataSource NewProject() => ProjectFileTests.NewProject(controller);

        private AttachedObjectType Drop(AddInDataSource project, FacilityModel definition) => ProjectFileTests.Drop(controller, project, definition, 1);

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
            actions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, definition.Bw(),
                new DorvetecApp::App.Properties.NumericPropertyDefinition("RealProperty1", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real)));

            AttachedObjectType placed = Drop(project, definition);
            PropertyGridItem row = Rows(placed, project.Models[0].GetFacilityModel()).Find("RealProperty1");
            actions.Do(new DorvetecApp::App.Caching.PropertyValueEdit(new DorvetecApp::App.Caching.PropertyGridController(controller), project.Models[0], (IGridObject)placed, project.Models[0].GetFacilityModel(), row, "4.5", false, false));

            Assert.Equal("4.5", ((GalteZa.IIntelligentObject)placed).Properties["RealProperty1"].Value);
            Assert.Equal("4.5", row.GetGridProperty().GetProperty().ToString());
        }

        [Fact]
        public void A_list_property_added_to_a_class_offers_its_lists_items_in_the_grid_of_its_object_and_keeps_the_one_chosen_there()
        {
            // The class's string list, then a List property of the class naming it, as the definition's grid sets it.
            AddInDataSource project = NewProject();
            FacilityModel definition = project.Models[1].GetFacilityModel();
            definition.CreateStringList("Colors").SetItems(new[] { "Red", "Green" });
            var property = new ListPropertyDefinition("Color");
            controller.GetProjectContext().AppActions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, definition.Bw(), property));
            property.ListName = "Colors";

            AttachedObjectType placed = Drop(project, definition);
            FacilityModel model = project.Models[0].GetFacilityModel();
            PropertyGridItem row = Rows(placed, model).Find("Color");
            Assert.Equal(new[] { "Red", "Green" }, row.GetGridProperty().DisplayedValuesNeeded().Where(choice => !string.IsNullOrEmpty(choice)));
            controller.GetProjectContext().AppActions.Do(new DorvetecApp::App.Caching.PropertyValueEdit(new DorvetecApp::App.Caching.PropertyGridController(controller), project.Models[0], (IGridObject)placed, model, row, "Green", false, false));

            Assert.Equal("Green", ((GalteZa.IIntelligentObject)placed).Properties["Color"].Value);
            Assert.Equal("Green", Rows(placed, model).Find("Color").GetGridProperty().GetProperty());
        }

        [Fact]
        public void A_list_reference_resolved_again_to_a_name_that_is_no_list_no_longer_refers_to_the_list()
        {
            AddInDataSource project = NewProject();
            FacilityModel model = project.Models[0].GetFacilityModel();
            model.CreateStringList("Colors").SetItems(new[] { "Red", "Green" });
            var binding = new DorvetecApp::ValueProviders.ReferenceBinding(kind => { }, kind => { });
            Assert.Null(binding.Resolve("Colors", model, DorvetecApp::Dorvetec.ListType.String, out bool isLocal));
            Assert.True(binding.HasReference());

            Assert.Null(binding.Resolve("Shapes", model, DorvetecApp::Dorvetec.ListType.String, out isLocal));
            Assert.True(isLocal);
            Assert.False(binding.HasReference());
            Assert.False(binding.ContainsValue("Red"));
        }

        [Fact]
        public void A_saved_project_added_as_a_library_lets_an_object_of_its_class_be_placed()
        {
            // The library: a saved project whose second model is the class, written below the Save command's licence gate.
            AddInDataSource library = NewProject();
            string path = System.IO.Path.Combine(folder, "Parts.spfx");
            System.IO.Directory.CreateDirectory(folder);
            using (System.IO.Stream stream = System.IO.File.Create(path))
                library.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);

            // A new project of one model, which has no class Model2 but the library's.
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            AddInDataSource project = controller.GetProjectContext().A();
            project.GetExternalLibraries().LoadFromFile(path, null);
            FacilityModel definition = project.GetExternalLibraries().FindObjectDefinitionByName("Model2");
            AttachedObjectType placed = Drop(project, definition);

            Assert.Single(project.Models);
            Assert.Equal("Model2_1", placed.Name);
            Assert.Same(definition, placed.Definition);
        }

        [Fact]
        public void A_schedule_of_one_day_pattern_gives_the_value_of_its_work_period_in_a_run_and_none_outside_it()
        {
            var project = new AddInDataSource(new ModelContext());
            ExperimentRunner model = null;
            project.CreateFirstModel(created => model = created);
            FacilityModel definition = model.GetFacilityModel();
            var pattern = new DorvetecApp::AutoCompleteProviders.DayPattern2(definition, "DayShift");
            pattern.WorkPeriods.Add(new DorvetecApp::AutoCompleteProviders.WorkPeriod(definition) { Start = TimeSpan.FromHours(8), End = TimeSpan.FromHours(16), Value = 3 });
            var schedule = new DorvetecApp::App.Experimentation.WorkSchedule(definition) { Days = 1 };
            schedule.DayPatterns[0].DayPattern = pattern;

            Assert.True(model.ExecuteRun());
            var run = model.ActiveModel;
            schedule.StartDate = run.GetRunClock().f();
            var inRun = run.GetWorkScheduleCache().GetSchedule(schedule);

            Assert.Equal(new[] { 0.0, 3.0, 0.0, 3.0 }, new[] { inRun.GetValueAt(7), inRun.GetValueAt(10), inRun.GetValueAt(20), inRun.GetValueAt(24 + 9) });
        }

        [Fact]
        public void A_table_schedule_whose_row_ends_past_the_last_date_gives_a_period_open_to_the_end_in_a_run()
        {
            var project = new AddInDataSource(new ModelContext());
            ExperimentRunner model = null;
            project.CreateFirstModel(created => model = created);
            FacilityModel definition = model.GetFacilityModel();
            DorvetecApp::App.Tables.Table2 table = definition.AddNewTable();
            table.Name = "Shifts";
            table.GetScopeContext().AddPropertyDefinition(new PropertyDefinition("Id"));
            ((GalteZa.IModel)definition).Tables["Shifts"].Rows.Create();
            var schedule = new DorvetecApp::App.Experimentation.TableSchedule(definition) { TableName = "Shifts", StartDateTime = "8", EndDateTime = "100000000" };

            Assert.True(model.ExecuteRun());
            var root = model.ActiveModel.GetRootRunSpace();
            var period = schedule.GetNonOverlappingWorkPeriods(root, root).Single();

            Assert.Equal((model.ActiveModel.GetRunSettings().GetStartTime().AddHours(8), DateTime.MaxValue), (period.StartTime(), period.EndTime()));
        }

        [Fact]
        public void In_the_schedules_view_add_work_schedule_and_add_day_pattern_add_to_the_view_and_the_model_and_a_later_edit_takes()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = ProjectFileTests.NewProject(controller);
                ExperimentRunner model = project.Models[0];
                AttachedObjectType placed = ProjectFileTests.Drop(controller, project, project.Models[1].GetFacilityModel(), 1);
                var schedules = new ScheduleDataViewHost(controller, model, null);
                controller.GetModelViewContainer().SchedulesView = schedules.Model();
                ShowActive(window, controller, schedules);
                var data = model.GetModelData().GetSchedule();
                int before = data.GetWorkSchedules().Count, patterns = data.GetDayPatterns().Count;

                controller.RunCommand(DorvetecCommand.AddWorkSchedule);
                controller.RunCommand(DorvetecCommand.AddDayPattern);
                Assert.Equal(new[] { before + 1, patterns + 1 }, new[] { data.GetWorkSchedules().Count, data.GetDayPatterns().Count });
                Assert.Same(data.GetWorkSchedules()[before], schedules.Model().WorkScheduleList[before]);
                Assert.Same(data.GetDayPatterns()[patterns], schedules.Model().DayPatternList[patterns]);

                PropertyGridItem row = Rows(placed, model.GetFacilityModel()).Find("LogResourceUsage");
                controller.GetProjectContext().AppActions.Do(new DorvetecApp::App.Caching.PropertyValueEdit(new DorvetecApp::App.Caching.PropertyGridController(controller), model, (IGridObject)placed, model.GetFacilityModel(), row, "True", false, false));
                Assert.Equal("True", ((GalteZa.IIntelligentObject)placed).Properties["LogResourceUsage"].Value);
                schedules.CloseView(Field<DorvetecApp::App.ResourceLocations.ServiceHost>(window, "hostServices"));
            });
        }

        [Fact]
        public void In_the_lookup_tables_view_add_function_table_adds_a_table_and_the_project_still_saves()
        {
            InWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                AddInDataSource project = ProjectFileTests.NewProject(controller);
                ExperimentRunner model = project.Models[0];
                var tables = new LookupTableView(controller, model, null);
                controller.GetModelViewContainer().LookupTablesView = tables.Model();
                ShowActive(window, controller, tables);

                controller.RunCommand(DorvetecCommand.AddFunctionTable);
                var added = Assert.Single(model.GetFacilityModel().GetLookupTables());
                Assert.NotNull(added);
                using (var stream = new System.IO.MemoryStream())
                    project.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName("Tables.spfx"), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
                tables.CloseView(Field<DorvetecApp::App.ResourceLocations.ServiceHost>(window, "hostServices"));
            });
        }

        [Fact]
        public void A_lookup_table_row_replaced_in_place_is_the_one_interpolated()
        {
            var table = NewProject().Models[0].GetFacilityModel().GetLookupTables().AddNew();
            table.Add(new DorvetecApp::AutoCompleteProviders.FunctionTableEntry { X = 0, Fx = 10 });
            table.Add(new DorvetecApp::AutoCompleteProviders.FunctionTableEntry { X = 4, Fx = 30 });
            table[1] = new DorvetecApp::AutoCompleteProviders.FunctionTableEntry { X = 4, Fx = 50 };
            Assert.Equal(30, table.Interpolate(2));
        }

        [Fact]
        public void A_unit_type_set_in_a_real_propertys_grid_takes()
        {
            AddInDataSource project = NewProject();
            FacilityModel definition = project.Models[1].GetFacilityModel();
            var speed = new DorvetecApp::App.Properties.NumericPropertyDefinition("Speed", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real);
            UndoManager actions = controller.GetProjectContext().AppActions;
            actions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, definition.Bw(), speed));

            PropertyGridItem row = speed.GetGridPropertyItemList(new GridItemList(), definition).Find(DorvetecApp::AddInContexts.ResourceStrings.Ps());
            actions.Do(new DorvetecApp::App.Caching.PropertyValueEdit(new DorvetecApp::App.Caching.PropertyGridController(controller), project.Models[1], speed, definition, row, DorvetecApp::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Length, false, false));

            Assert.Equal(DorvetecApp::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Length, speed.GetUnitType());
        }

        [Fact]
        public void A_unit_set_through_the_default_unit_of_no_definitions_leaves_the_default_unit_as_it_was()
        {
            var speed = new DorvetecApp::App.Properties.NumericPropertyDefinition("Speed", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real);
            new PropertyDefinitionSet("Vehicle").Add(speed);
            speed.SetUnitType(DorvetecApp::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Length);

            ((GalteZa.ILengthUnit)speed.GetDefaultUnit(null)).Length = GalteZa.LengthUnit.Feet;

            Assert.Equal(0, speed.GetDefaultUnitSubType());
        }

        [Fact]
        public void Updating_a_classs_defaults_from_an_object_takes_the_objects_expression_value()
        {
            AddInDataSource project = NewProject();
            FacilityModel definition = project.Models[1].GetFacilityModel();
            var time = new DorvetecApp::App.Storage.ExpressionPropertyDefinition("Time") { DefaultString = "1" };
            UndoManager actions = controller.GetProjectContext().AppActions;
            actions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, definition.Bw(), time));
            AttachedObjectType placed = Drop(project, definition);
            ((GalteZa.IIntelligentObject)placed).Properties["Time"].Value = "3";

            actions.Do(new DorvetecApp::App.EditHelpers.RunWithSessionCommand(controller, null, placed));

            Assert.Equal("3", time.DefaultString);
        }

        [Fact]
        public void An_activitys_comparison_expression_is_offered_for_the_same_or_different_duration_and_not_for_a_specific_one()
        {
            AddInDataSource project = NewProject();
            var activity = (DorvetecApp::App.Inventory.ActivityElement)project.Models[0].GetFacilityModel().CreateElement(
                DorvetecApp::App.Elements.ElementDefinitionBase.GetDefinition<DorvetecApp::App.Inventory.ActivityDefinition>(project.ay()), "Cutting", DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public);

            Assert.False(activity.GetComparisonExpression().bH());
            activity.GetDurationType().HXJ = "ChangeDependent";
            Assert.True(activity.GetComparisonExpression().bH());
        }

        [Fact]
        public void A_destroyed_network_leaves_the_models_networks()
        {
            FacilityModel facility = NewProject().Models[0].GetFacilityModel();
            var network = (DorvetecApp::App.Inventory.NetworkElementInstance)facility.CreateElement(
                DorvetecApp::App.Elements.ElementDefinitionBase.GetDefinition<DorvetecApp::App.Inventory.NetworkElementDefinition>(controller.GetServices()), "Network1", DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public);
            Assert.Contains(network, facility.Attachments);

            facility.DestroyElement(network);

            Assert.DoesNotContain(network, facility.Attachments);
        }

        // An edit that counts its undos.
        private sealed class CountedEdit : IUndoableAction
        {
            public int Undone;
            public void Do() { }
            public void Undo() => Undone++;
        }

        [Fact]
        public void An_edit_recorded_in_a_group_after_a_queued_one_is_undone_once()
        {
            UndoManager actions = controller.GetProjectContext().AppActions;
            CountedEdit queued = new CountedEdit(), recorded = new CountedEdit();
            using (actions.CreateScope())
            {
                actions.Do(queued);
                actions.Record(recorded);
            }

            actions.Undo2();
            actions.Undo2();
            Assert.Equal(new[] { 1, 1 }, new[] { queued.Undone, recorded.Undone });
        }

        // The state Reading of the run's object Model2_1 once the model has run to its end.
        private static double Reading(ExperimentRunner model)
        {
            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });
            return System.Convert.ToDouble(model.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single(o => o.Name == "Model2_1").StateRunSpaces.Single(state => state.Name == "Reading").ExportTableValue());
        }

        [Fact]
        public void A_class_whose_own_OnRunInitialized_sets_a_state_from_a_property_runs_it_saved_and_opened_again_and_loaded_as_a_library_with_an_object_of_it_placed()
        {
            // The class Model2 with a state, a property and its own OnRunInitialized, made as the program makes processes; an object of it placed.
            AddInDataSource library = NewProject();
            FacilityModel definition = library.Models[1].GetFacilityModel();
            Drop(library, definition);
            definition.GetStates().b(new DorvetecApp::App.Model.StateVariable2("Reading", false, false));
            controller.GetProjectContext().AppActions.Do(new DorvetecApp::App.ResourceLogs.PropertySource.AddPropertyAction(controller, definition.Bw(),
                new DorvetecApp::App.Properties.NumericPropertyDefinition("Level", DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType.Real) { DefaultString = "4.5" }));
            DorvetecApp::AutoCompleteProviders.FlowBuilder.StartBuilder(definition, DorvetecApp::Dorvetec.ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Private, null)
                .Begin.Assign("Reading", "Level").End().Steps().ForEach(step => step.propertyGroup.Bz());
            Assert.Equal(4.5, Reading(library.Models[0]));
            string path = System.IO.Path.Combine(folder, "Reading.spfx");
            System.IO.Directory.CreateDirectory(folder);
            using (System.IO.Stream stream = System.IO.File.Create(path))
                library.WriteProject(stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);

            // Opened again by the open command's reading of the file, below its dialogs.
            controller.RunCommand(DorvetecCommand.NewProject);
            AddInDataSource opened;
            using (System.IO.Stream stream = System.IO.File.OpenRead(path))
                opened = controller.ReadProjectStreamAsync(path, stream, DorvetecApp::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path), true).Result;
            Assert.Equal(4.5, Reading(opened.Models[0]));

            // Loaded as a library into a new project of one model, an object of the class placed as the facility view places a
            // dropped class past its licence check (a class with logic of its own is placed under a licence).
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            AddInDataSource project = controller.GetProjectContext().A();
            project.GetExternalLibraries().LoadFromFile(path, null);
            FacilityModel loaded = project.GetExternalLibraries().FindObjectDefinitionByName("Model2");
            project.Models[0].GetFacilityModel().A(loaded, DorvetecApp::Dorvetec.DorvetecEnums.ElementScope.Public, DorvetecApp::App.Tokens.ExternalInfo.A(loaded, DorvetecApp::App.ModelHelper.GeometryConverter.ToEq(new AldaLix.Vector3(1, 0, 0))));
            Assert.Equal(4.5, Reading(project.Models[0]));
        }
    }
}
