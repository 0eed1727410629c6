extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::App.Adapters;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::App.Storage;
using DorvetecApp::App.Tables;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Dorvetec.DorvetecEnums;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Editing;
using DorvetecApp::Steps;
using DorvetecApp::StepDefinitions;
using DorvetecApp::App.Inventory;
using Dorvetec.Tests.MainWindow;
using Dorvetec.Tests.Project;
using GalteZa;
using Xunit;
using RunEndType = Dorvetec.RunEndType;

namespace Dorvetec.Tests.Processes
{
    public class ProcessRunTests
    {
        static DorvetecApp::AddInRegistry.ExperimentRunner NewModel()
        {
            var model = EmptyModel(out _);
            AddProcess(model);
            return model;
        }

        // The model of a new project, caught as the project makes it.
        static DorvetecApp::AddInRegistry.ExperimentRunner EmptyModel(out AddInDataSource project)
        {
            project = new AddInDataSource(new ModelContext());
            DorvetecApp::AddInRegistry.ExperimentRunner model = null;
            project.CreateFirstModel(created => model = created);
            return model;
        }

        // Gives the model a state Count and, made as the program makes its own processes, a
        // run-initialized process that sets Count to 1, waits 2 and adds 10 if Count is 1.
        static ProcessElement AddProcess(DorvetecApp::AddInRegistry.ExperimentRunner model)
        {
            var definition = model.GetFacilityModel();
            definition.GetStates().b(new StateVariable2("Count", false, false));
            ProcessElement process = FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Assign("Count", "1").Delay("2").Decide("Count == 1").Assign("Count", "Count + 10").End();
            process.Steps().ForEach(step => step.propertyGroup.Bz());
            return process;
        }

        static IState Count(DorvetecApp::AddInRegistry.ExperimentRunner model) =>
            ((IElementData)((DorvetecApp::App.Elements.ElementRunSpace)model.ActiveModel.GetRootRunSpace()).GetElementData()).States["Count"];

        // Starts the task sequence from the model's run-initialized process, then runs the model to its end.
        static void StartSequenceAndRun(DorvetecApp::AddInRegistry.ExperimentRunner model, TaskSequenceElement sequence)
        {
            FlowBuilder.StartBuilder(model.GetFacilityModel(), ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Step<StartTasksInstance, StartTasksStep>(step => { step.GetTaskSequenceNameProperty().StringValue = "Sequence"; step.GetObjectTypeProperty().StringValue = "ParentObject"; }).End()
                .Steps().ForEach(step => step.propertyGroup.Bz());
            sequence.propertyGroup.Bz();

            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });
        }

        [Fact]
        public void A_process_of_assign_delay_and_decide_steps_runs_on_the_model_and_leaves_the_values_its_steps_set()
        {
            var model = NewModel();

            Assert.True(model.ExecuteRun());
            Assert.Equal(1.0, Count(model).StateValue);

            model.RunSilent(() => { });
            Assert.Equal(11.0, Count(model).StateValue);
            Assert.Equal(2.0, model.ActiveModel.GetRunClock().CurrentTime());
        }

        [Fact]
        public void An_execute_step_that_waits_lets_its_token_go_on_only_once_the_process_it_runs_ends()
        {
            var model = EmptyModel(out _);
            var definition = model.GetFacilityModel();
            definition.GetStates().b(new StateVariable2("Count", false, false));
            // A process Sub that waits 2 and sets Count to 1, run by an Execute step that then adds 10.
            FlowBuilder.StartBuilder(definition, "Sub", ElementScope.Private, null, null).Begin
                .Delay("2").Assign("Count", "1").End().Steps().ForEach(step => step.propertyGroup.Bz());
            FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Execute("Sub").Assign("Count", "Count + 10").End().Steps().ForEach(step => step.propertyGroup.Bz());

            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });
            Assert.Equal(11.0, Count(model).StateValue);
        }

        [Fact]
        public void A_task_named_as_successor_only_by_a_later_task_starts_once_that_task_finishes()
        {
            var model = EmptyModel(out var project);
            var definition = model.GetFacilityModel();
            // Task 1 works 2 and task 2 works 1.5; task 2 names task 1 as its successor.
            var sequence = (TaskSequenceElement)definition.CreateElement(ElementDefinitionBase.GetDefinition<TaskSequenceDefinition>(project.ay()), "Sequence", ElementScope.Public);
            sequence.SequenceTypeSetting().StringValue = global::Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediateSuccessorsMethod.ToString();
            foreach (var (id, hours, successors) in new[] { ("1", "2", ""), ("2", "1.5", "1") })
            {
                FlowBuilder.StartBuilder(definition, "Work" + id, ElementScope.Public, null, null).Begin.Delay(hours).End().Steps().ForEach(step => step.propertyGroup.Bz());
                TableRow task = sequence.PredecessorsExpression().AddRow();
                task["TaskIDNumber"].StringValue = id;
                task["TaskProcessName"].StringValue = "Work" + id;
                task["TaskImmediateSuccessors"].StringValue = successors;
            }
            StartSequenceAndRun(model, sequence);
            Assert.Equal(3.5, model.ActiveModel.GetRunClock().CurrentTime(), 9);
        }

        [Fact]
        public void A_loopback_row_naming_a_missing_task_leaves_the_next_row_looping_only_on_its_own_from_task()
        {
            var model = EmptyModel(out var project);
            var definition = model.GetFacilityModel();
            definition.GetStates().b(new StateVariable2("Count", false, false));
            // Task 1 works 1 and then counts, and task 2 follows it and works 1. The first loopback
            // goes from task 1 to a task 9 that is not there; the second goes from task 2 back to
            // task 1 while Count is below 3.
            var sequence = (TaskSequenceElement)definition.CreateElement(ElementDefinitionBase.GetDefinition<TaskSequenceDefinition>(project.ay()), "Sequence", ElementScope.Public);
            sequence.SequenceTypeSetting().StringValue = global::Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediateSuccessorsMethod.ToString();
            FlowBuilder.StartBuilder(definition, "Work1", ElementScope.Public, null, null).Begin.Delay("1").Assign("Count", "Count + 1").End().Steps().ForEach(step => step.propertyGroup.Bz());
            FlowBuilder.StartBuilder(definition, "Work2", ElementScope.Public, null, null).Begin.Delay("1").End().Steps().ForEach(step => step.propertyGroup.Bz());
            foreach (var (id, successors) in new[] { ("1", "2"), ("2", "") })
            {
                TableRow task = sequence.PredecessorsExpression().AddRow();
                task["TaskIDNumber"].StringValue = id;
                task["TaskProcessName"].StringValue = "Work" + id;
                task["TaskImmediateSuccessors"].StringValue = successors;
            }
            foreach (var (from, to) in new[] { ("1", "9"), ("2", "1") })
            {
                TableRow loopback = sequence.SuccessorsExpression().AddRow();
                loopback["LoopbackFromTaskIDNumber"].StringValue = from;
                loopback["LoopbackToTaskIDNumber"].StringValue = to;
                loopback["LoopbackBranchType"].StringValue = global::Dorvetec.DorvetecEnums.LoopbackBranchType.Conditional.ToString();
                loopback["LoopbackConditionOrProbability"].StringValue = "Count < 3";
            }
            StartSequenceAndRun(model, sequence);
            // Task 2 finishing sends task 1 round once more; task 1 finishing again starts nothing.
            Assert.Equal(2.0, Count(model).StateValue);
            Assert.Equal(3.0, model.ActiveModel.GetRunClock().CurrentTime(), 9);
        }

        [Fact]
        public void A_changeover_that_runs_to_its_end_leaves_its_resource_with_no_changeover_active()
        {
            var model = EmptyModel(out var project);
            var definition = model.GetFacilityModel();
            // A changeover logic Setups whose one transition, from any value to any value, takes 2.
            var logic = (ChangeoverLogic2)definition.CreateElement(ElementDefinitionBase.GetDefinition<ChangeoverLogicDefinition>(project.ay()), "Setups", ElementScope.Public);
            TableRow transition = logic.GetConfig().AddRow();
            transition["OperationAttribute"].StringValue = "1";
            transition["UseChangeoverMatrix"].StringValue = "False";
            transition["FromValueType"].StringValue = "Any";
            transition["ToValueType"].StringValue = "Any";
            transition["SetupTime"].StringValue = "2";
            logic.propertyGroup.Bz();
            // The model changes itself over for itself, with no interruption.
            FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Step<ChangeoverStepInstance, ChangeoverStep>(step => { step.ResourceProperty.StringValue = definition.Name; step.ChangeoverLogicProperty.StringValue = "Setups"; step.EntityTypeProperty.StringValue = "ParentObject"; }).End()
                .Steps().ForEach(step => step.propertyGroup.Bz());

            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });
            Assert.Equal(2.0, model.ActiveModel.GetRunClock().CurrentTime());
            Assert.Equal(0.0, FacilityModel.HasActiveChangeover(model.ActiveModel.GetRootRunSpace(), null));
        }

        [Fact]
        public void A_move_step_asking_a_resource_that_does_not_travel_to_visit_reports_the_error_and_the_run_goes_on()
        {
            var model = EmptyModel(out _);
            var definition = model.GetFacilityModel();
            // The model seizes itself, then asks itself, a fixed object, to move to a node.
            FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Seize(Dorvetec.DorvetecEnums.OwnerType.ParentObject, Dorvetec.DorvetecEnums.ObjectSeizeType.Specific, definition.Name)
                .Step<DorvetecApp::ProcessSteps.MoveStepInstance, DorvetecApp::ProcessSteps.MoveStep>(step => step.ResourceMoveRequestsProperty.AddRow()["ResourceName"].StringValue = definition.Name).End()
                .Steps().ForEach(step => step.propertyGroup.Bz());
            var errors = new System.Collections.Generic.List<string>();
            model.Dtf = (time, context, instance, property, message, element) => errors.Add(message);

            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });
            Assert.Single(errors);
        }

        [Fact]
        public void A_breakpoint_on_a_step_stops_the_window_s_run_there_the_watch_shows_the_value_then_and_running_on_ends_the_run()
        {
            Views.ViewFactoryTests.InWindow(window =>
            {
                var controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                var model = ProjectFileTests.NewProject(controller).Models[0];
                ProcessElement process = AddProcess(model);
                // An interactive run animates on while it has no end: this one is ten hours long.
                model.GetSettings().RunEndType = RunEndType.RunLength;
                model.GetSettings().EndTimeHours = 10;
                new BreakpointCommand(process.Steps().Single(step => step.InstanceName == "Decide")).Do();

                // The Run command's own licence check is its state; it runs as the controller runs a command.
                controller.RunCommand(DorvetecCommand.RunPause);
                Assert.Equal(2.0, model.ActiveModel.GetRunClock().CurrentTime());
                var watched = new ElementListModel(null, model).RootItem.Children.Single(node => node.Name == "Count");
                Assert.Equal("1", watched.DisplayValue);

                // Run again: the run goes on from the step, past its breakpoint, to its end.
                controller.RunCommand(DorvetecCommand.RunPause);
                Assert.Equal(11.0, Count(model).StateValue);
                Assert.Equal(10.0, model.ActiveModel.GetRunClock().CurrentTime());
            });
        }

        [Fact]
        public void Assign_sets_a_tables_state_column_for_the_row_set_row_chose_in_an_interactive_and_a_planning_run()
        {
            Views.ViewFactoryTests.InWindow(window =>
            {
                var controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                var model = ProjectFileTests.NewProject(controller).Models[0];
                FacilityModel definition = model.GetFacilityModel();
                // A table Jobs of three rows with a discrete state column Done, added as the table view's Add State adds it.
                Table2 table = definition.AddNewTable();
                table.Name = "Jobs";
                table.GetScopeContext().AddPropertyDefinition(new PropertyDefinition("wo_id"));
                StateVariable2 done = new DiscreteStateFactory().Create(table.GetScopeContext());
                done.Name = "Done";
                table.GetScopeContext().AddState(done);
                foreach (string id in new[] { "WO-1", "WO-2", "WO-3" })
                    ((IModel)definition).Tables["Jobs"].Rows.Create().Properties["wo_id"].Value = id;
                FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                    .SetRow("Jobs", "2").Assign("Jobs.Done", "7").Delay("0.5").SetRow("Jobs", "3").Assign("Jobs.Done", "Jobs.Done + 4").End()
                    .Steps().ForEach(step => step.propertyGroup.Bz());
                model.GetSettings().RunEndType = RunEndType.RunLength;
                model.GetSettings().EndTimeHours = 1;

                controller.RunCommand(DorvetecCommand.RunPause);
                Assert.Equal(1.0, model.ActiveModel.GetRunClock().CurrentTime());
                Assert.Equal(new[] { 0.0, 7.0, 4.0 }, Enumerable.Range(0, 3).Select(row => table.GetRowElement(model.ActiveModel.GetRootRunSpace(), row).StateRunSpaces[done.IntegerValue].ExpressionValue.GetNumber()));

                // The Run Plan command's path below its licence check (Model.BU(), in RunPlanning): its reset (no
                // table role applied), the end of the run in progress, the planning run; the rows' plan values.
                model.ResetAndInitialize(Table2.ColumnRole.Key, false);
                model.EndRunSafely();
                model.RunSilent(null, ExperimentRunner.RunMode.OperationalPlanningMode, true);
                Assert.Equal(new object[] { 0.0, 7.0, 4.0 }, table.StateRows.Select(row => row.StateValues["Done"].PlanValue));
            });
        }

        [Fact]
        public void Two_selected_steps_whose_exits_both_lead_to_one_outside_step_leave_through_that_step()
        {
            var model = EmptyModel(out _);
            FacilityModel definition = model.GetFacilityModel();
            definition.GetStates().b(new StateVariable2("Count", false, false));
            ProcessElement process = FlowBuilder.StartBuilder(definition, "Steps", ElementScope.Public, null, null).Begin
                .Assign("Count", "1").Decide("Count == 1").Assign("Count", "2").End();
            var assigns = process.Steps().OfType<AssignStepInstance>().ToArray();
            DecideStep2 decide = process.Steps().OfType<DecideStep2>().Single();
            // The decide's false exit joins its true exit at the last assign.
            decide.AlternateExit.A(assigns[1]);
            var selection = new DorvetecApp::Displays.SelectionManager(definition, null);
            selection.SelectItem(process, assigns[0], StepExitType.None, false);
            selection.SelectItem(process, decide, StepExitType.None, false, toggle: true);

            Assert.True(selection.FindEntry(process).TryGetSelectionExit(false, out _, out _, out _, out _, out DorvetecApp::App.Tables.StepBase end));
            Assert.Same(assigns[1], end);
        }
    }
}
