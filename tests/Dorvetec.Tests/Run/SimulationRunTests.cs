extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Containers;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Links;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::App.Storage;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Timeline;
using Dorvetec.Tests.Project;
using GalteZa;
using Xunit;
using ElementScope = DorvetecApp::Dorvetec.DorvetecEnums.ElementScope;
using ReplicationState = DorvetecApp::App.Diagnostics.ReplicationState;
using RunEndType = Dorvetec.RunEndType;

namespace Dorvetec.Tests.Run
{
    /// <summary>
    /// Runs a new project's model through its run (ExperimentRunner, as the main window's Run,
    /// Step and Stop commands drive it, below the project's licence gate): entities arrive from a
    /// timer every hour, are served for half an hour and leave, counted as they go. The standard
    /// library's Source, Server and Sink are not in the tree, so the model is built of the
    /// program's own timer element and process steps.
    /// </summary>
    public class SimulationRunTests
    {
        internal static ExperimentRunner NewModel(string triggeringEvent = "Arrivals.Event")
        {
            var context = new ModelContext();
            var project = new AddInDataSource(context);
            project.CreateFirstModel(null);
            return Build(project.c(project.Bh() - 1), triggeringEvent);
        }

        internal static ExperimentRunner Build(ExperimentRunner model, string triggeringEvent = "Arrivals.Event")
        {
            ModelContext context = model.Model.ay();
            FacilityModel facility = model.GetFacilityModel();
            facility.GetStates().Add(new StateVariable2("Served", false, false));
            facility.CreateElement(ElementDefinitionBase.GetDefinition<TimerElement>(context), "Arrivals", ElementScope.Public);
            FlowBuilder.StartBuilder(facility, "Serve", ElementScope.Public, triggeringEvent, null).Begin
                .Delay("0.5")
                .Assign("Served", "Served + 1")
                .End();
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 10;
            return model;
        }

        internal static double Served(ExperimentRunner model) =>
            System.Convert.ToDouble(model.ActiveModel.GetRootRunSpace().StateRunSpaces.Single(state => state.Name == "Served").ExportTableValue());

        static CalendarCore Clock(ExperimentRunner model) => model.ActiveModel.GetRunClock();

        [Fact]
        public void A_run_to_its_stop_time_serves_the_entities_the_arrival_rate_and_service_time_imply()
        {
            ExperimentRunner model = NewModel();
            model.RunFast(null);

            // Arrivals at 0 to 10 hours; those of 0 to 9 have left by 9.5, the one of 10 is still served.
            Assert.Equal(10.0, Clock(model).CurrentTime(), 9);
            Assert.Equal(10.0, Served(model));
        }

        [Fact]
        public void A_profiled_runs_sample_closing_a_fast_period_is_not_flagged_animated()
        {
            var recorder = new DorvetecApp::App.Collections.PerformanceRecorder();
            var clock = new CalendarCore(new System.DateTime(2000, 1, 1), new System.DateTime(2000, 1, 2), false, () => false, CalendarCore.QueueContents.dpf);
            var monitor = new DorvetecApp::Resources.PerformanceMonitor(null, () => 0.0);
            recorder.ChangeState(ExperimentRunner.ModelItem.Fast, clock, monitor);
            recorder.ChangeState(ExperimentRunner.ModelItem.Interactive, clock, monitor);

            Assert.False(recorder.Records().Last().IsAnimated);
        }

        [Fact]
        public void A_run_paused_at_three_hours_steps_one_event_resumes_to_its_end_and_stops()
        {
            ExperimentRunner model = NewModel();
            model.RunFast(() => { if (model.ActiveModel != null && Clock(model).CurrentTime() >= 3.0) model.CancelRun(); }, ExperimentRunner.RunMode.InteractiveMode, 1);
            Assert.True(model.IsRunning());
            Assert.Equal(3.0, Clock(model).CurrentTime(), 9);
            Assert.Equal(3.0, Served(model));

            int events = Clock(model).GetGeneration();
            model.StepRun();
            Assert.Equal(events + 1, Clock(model).GetGeneration());
            model.RunFast(null);
            Assert.Equal(10.0, Served(model));

            model.EndRunSafely();
            Assert.False(model.IsRunning());
        }

        [Fact]
        public void A_run_at_its_end_keeps_its_clock_and_states_until_it_is_stopped_then_shows_stopped()
        {
            ExperimentRunner model = NewModel();
            model.RunFast(null);
            // The run status command shows End of run (Member5) and Stopped (Member4).
            Assert.Equal(ReplicationState.Member5, model.GetRunState());
            Assert.Equal(10.0, model.GetSimulatedTime(), 9);
            Assert.Equal(10.0, Served(model));

            model.EndRunSafely();
            Assert.False(model.IsRunning());
            Assert.Equal(ReplicationState.Member4, model.GetRunState());
        }

        [Fact]
        public void A_timer_on_a_rate_table_fires_at_the_rate_of_each_row_in_turn()
        {
            // Rows of one hour at 2 and 4 events an hour, the table repeating after its last row;
            // without randomness each gap is one event's worth of the rate (1/2 hour, then 1/4 hour).
            ExperimentRunner model = NewModel();
            FacilityModel facility = model.GetFacilityModel();
            var rates = new RateTable("Rates") { IntervalSize = 1, NumberOfIntervals = 2 };
            rates.Intervals[0].Rate = 2;
            rates.Intervals[1].Rate = 4;
            facility.GetRateTables().Add(rates);
            var timer = (IPropertyObject)facility.Elements3.OfType<TimerInstance>().Single();
            timer.Properties["IntervalType"].Value = "RateTable";
            timer.Properties["RateTable"].Value = "Rates";
            model.GetSettings().DisableRandomness = true;
            model.GetSettings().EndTimeHours = 4;
            model.RunFast(null);

            // Arrivals at 0.5, 1, 1.25, 1.5, 1.75, 2, 2.5, 3, 3.25, 3.5 (3.75 and 4 still in service).
            Assert.Equal(10.0, Served(model));
        }

        [Fact]
        public void The_standard_librarys_source_placed_in_a_new_project_creates_an_entity_each_hour_to_the_stop_time()
        {
            var controller = NewController();
            ModelContext context = controller.GetServices();
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            AddInDataSource project = controller.GetProjectContext().A();
            // The library the main window loads into a new project when its setting asks for it.
            project.GetExternalLibraries().LoadFromFile(BuiltOutput.App("Libraries", "StandardLibrary.spfx"), null);
            Assert.All(new[] { "Source", "Server", "Sink" }, name => Assert.NotNull(project.GetExternalLibraries().FindObjectDefinitionByName(name)));
            ExperimentRunner model = project.Models[0];
            Assert.NotNull(((IIntelligentObjects)model.GetFacilityModel()).CreateObject("Source", new FacilityLocation(1, 0, 0)));
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 10;
            model.RunFast(null);

            // Its timer fires at 0 to 10 hours; each entity it creates leaves through its Output node.
            var entities = (DorvetecApp::AgentModel.Agent2)model.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single().ChildRunSpaces.Single();
            Assert.Equal(11, entities.GetHierarchicalDisplayName().GetRunSpaceCount());
        }

        /// <summary>
        /// A new project's model with the standard library's objects placed along the x axis at the
        /// given metres, each joined to the next by a link (the window's link tool joins two nodes
        /// by a link of the model's link class), run to the stop time.
        /// </summary>
        static ExperimentRunner RunLinked(double endTimeHours, params (string Name, double X)[] placed) => RunLinked(endTimeHours, null, placed);

        /// <summary>As above, with the library's definitions first edited (their elements' properties set).</summary>
        static ExperimentRunner RunLinked(double endTimeHours, System.Action<DorvetecApp::App.FunctionBases.LibraryManager> edit, params (string Name, double X)[] placed)
        {
            return RunLinked(NewController(), endTimeHours, edit, placed);
        }

        /// <summary>The main window's controller as Main makes it (the licence gate refuses here).</summary>
        internal static ProjectController NewController()
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            return new ProjectController(null, context);
        }

        /// <summary>As above, in a new project of the controller given (the main window's).</summary>
        internal static ExperimentRunner RunLinked(ProjectController controller, double endTimeHours, System.Action<DorvetecApp::App.FunctionBases.LibraryManager> edit, params (string Name, double X)[] placed)
        {
            ExperimentRunner model = Linked(controller, edit, placed);
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = endTimeHours;
            model.RunFast(null);
            return model;
        }

        /// <summary>The model of RunLinked, made through the controller, before it runs.</summary>
        internal static ExperimentRunner Linked(ProjectController controller, System.Action<DorvetecApp::App.FunctionBases.LibraryManager> edit, params (string Name, double X)[] placed)
        {
            ModelContext context = controller.GetServices();
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            AddInDataSource project = controller.GetProjectContext().A();
            project.GetExternalLibraries().LoadFromFile(BuiltOutput.App("Libraries", "StandardLibrary.spfx"), null);
            edit?.Invoke(project.GetExternalLibraries());
            ExperimentRunner model = project.Models[0];
            FacilityModel facility = model.GetFacilityModel();
            FacilityNode Node(string name) => facility.Connectors.Single(node => node.Name == name);
            IIntelligentObject previous = null;
            for (int i = 0; i < placed.Length; i++)
            {
                IIntelligentObject next = ((IIntelligentObjects)facility).CreateObject(placed[i].Name, new FacilityLocation(placed[i].X, 0, 0));
                if (i > 0)
                    facility.AddConnector(LinkElement.GetFromContext(context), Node($"Output@{previous.ObjectName}"), Node($"Input@{next.ObjectName}"), ElementScope.Public);
                previous = next;
            }
            return model;
        }

        /// <summary>The model of Linked with Source, Server and Sink 20 m apart, an entity every 0.2 hours served 0.15 hours (the placed objects' own values).</summary>
        internal static ExperimentRunner Line(ProjectController controller)
        {
            ExperimentRunner model = Linked(controller, null, ("Source", 0), ("Server", 20), ("Sink", 40));
            var placed = (IIntelligentObjects)model.GetFacilityModel();
            placed.Single(o => o.ObjectName == "Source1").Properties["InterarrivalTime"].Value = "0.2";
            placed.Single(o => o.ObjectName == "Server1").Properties["ProcessingTime"].Value = "0.15";
            return model;
        }

        internal static double Destroyed(ExperimentRunner model) => System.Convert.ToDouble(model.ActiveModel.GetRootRunSpace().ChildRunSpaces
            .Single(o => o.Name == "Sink1").StateRunSpaces.Single(state => state.Name == "NumberDestroyed").ExportTableValue());

        [Fact]
        public void A_source_linked_to_a_server_and_a_sink_sends_each_entity_along_the_links_to_be_served_and_destroyed()
        {
            ExperimentRunner model = RunLinked(10, ("Source", 0), ("Server", 0.2), ("Sink", 0.4));

            // Entities leave the source at 0 to 10 hours and take a moment along each link and half
            // an hour in the server: those of 0 to 9 hours have been served and destroyed.
            var placed = model.ActiveModel.GetRootRunSpace().ChildRunSpaces;
            var processing = (Station2)placed.Single(o => o.Name == "Server1").ElementRunSpaces.Single(e => e.Name == "Processing");
            Assert.Equal(10.0, processing.ExitedCount());
            Assert.Equal(10.0, Destroyed(model));
        }

        [Fact]
        public void A_server_whose_station_holds_two_takes_in_the_next_entity_while_it_serves_one()
        {
            // An entity every quarter hour, each served half an hour in turn (the server seizes
            // itself): by 2.1 hours those of 0 to 0.75 have left, one is served, one waits in the
            // station for the server and the three others wait to enter it.
            ExperimentRunner model = RunLinked(2.1, library =>
            {
                ((IPropertyObject)library.FindObjectDefinitionByName("Source").Elements3.Single(e => e.Name == "EntityArrivals")).Properties["TimeInterval"].Value = "0.25";
                ((IPropertyObject)library.FindObjectDefinitionByName("Server").Elements3.Single(e => e.Name == "Processing")).Properties["InitialCapacity"].Value = "2";
            }, ("Source", 0), ("Server", 0.2), ("Sink", 0.4));
            var processing = (Station2)model.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single(o => o.Name == "Server1").ElementRunSpaces.Single(e => e.Name == "Processing");
            Assert.Equal(2.0, processing.EntryQueue().NumberInQueue);
            Assert.Equal(3.0, processing.ServerQueue().NumberInQueue);
            Assert.Equal(4.0, Destroyed(model));
        }

        [Fact]
        public void A_planning_runs_end_taken_twice_keeps_one_open_constraint_record_for_each_wait_still_open()
        {
            // An entity every quarter hour, each served half an hour in turn: at 2.1 hours four wait for the server.
            ExperimentRunner model = Linked(NewController(), library =>
                ((IPropertyObject)library.FindObjectDefinitionByName("Source").Elements3.Single(e => e.Name == "EntityArrivals")).Properties["TimeInterval"].Value = "0.25",
                ("Source", 0), ("Server", 0.2), ("Sink", 0.4));
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 2.1;
            Assert.True(model.ExecuteRun(runMode: ExperimentRunner.RunMode.OperationalPlanningMode));
            model.RunFast(null, ExperimentRunner.RunMode.OperationalPlanningMode);
            var log = model.PlanResultsWriter().d();
            // The end closes the four waits and opens a copy of each from there; taken again, it keeps the copies.
            model.ActiveModel.FinishRun();
            int once = log.Count;
            model.ActiveModel.FinishRun();
            Assert.Equal(once, log.Count);
        }

        [Fact]
        public void An_entity_in_a_station_with_costs_is_charged_its_cost_per_use_once_and_its_holding_cost_rate_while_there()
        {
            // The server's processing station charges 3 a use and 10 an hour. Each entity enters it
            // 10 s after it leaves the source (20 m at 2 m/s) and is served 0.15 hours: at 0.3 hours
            // the one of 0.2 hours is in it, and the model's cost is its cost and the 3 + 1.5 of the
            // one of 0 hours, which has left.
            var controller = NewController();
            ExperimentRunner model = Line(controller);
            var processing = (IPropertyObject)controller.GetProjectContext().A().GetExternalLibraries().FindObjectDefinitionByName("Server").Elements3.Single(e => e.Name == "Processing");
            processing.Properties["CostPerUse"].Value = "3";
            processing.Properties["HoldingCostRate"].Value = "10";
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 0.3;
            model.RunFast(null);

            ObjectRunSpace root = model.ActiveModel.GetRootRunSpace();
            var entity = (ObjectRunSpace)((DorvetecApp::AgentModel.Agent2)root.ChildRunSpaces.Single(o => o.Name == "Source1").ChildRunSpaces.Single()).GetHierarchicalDisplayName().Members.Single();
            Assert.Equal(3 + 10 * (0.1 - 10 / 3600.0), entity.Cost.GetLevel(), 9);
            Assert.Equal(4.5 + entity.Cost.GetLevel(), root.Cost.GetLevel(), 9);
        }

        [Fact]
        public void An_entity_crosses_a_link_at_its_desired_speed_in_metres_per_second()
        {
            // The entity's speed of 2 metres per second takes it along 720 metres in 0.1 hours: the
            // one of 0 hours is destroyed at 0.1, the one of 1 hour not before 1.1.
            Assert.Equal(1.0, Destroyed(RunLinked(1.05, ("Source", 0), ("Sink", 720))));
        }

        [Fact]
        public void An_entity_halted_by_a_breakpoint_on_a_node_goes_on_once_the_run_resumes_and_is_destroyed_once()
        {
            // The source's output node holds a breakpoint: the run halts as the entity of 0 hours
            // comes to it, and run on, takes the entity along the link to be destroyed at 0.1 hours.
            ExperimentRunner model = Linked(NewController(), null, ("Source", 0), ("Sink", 720));
            model.GetFacilityModel().Connectors.Single(node => node.Name == "Output@Source1").SetBreakpoint();
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 0.5;
            model.RunFast(null);
            Assert.Equal(0.0, Clock(model).CurrentTime(), 9);

            model.RunFast(null);
            Assert.Equal(0.5, Clock(model).CurrentTime(), 9);
            Assert.Equal(1.0, Destroyed(model));
        }

        [Fact]
        public void A_travel_step_takes_an_entity_of_a_new_project_straight_to_its_destination_at_its_speed()
        {
            // New's project with the standard library, its first model as New makes it: as the run
            // starts the model creates an entity of the project's entity class at the origin and
            // sends it by a Travel step, on the step's own steering (Direct To Destination), to a
            // sink's input node 50 metres away, at a speed of 2 (the steering's speed has no units:
            // metres an hour), so it arrives at 25 hours.
            ExperimentRunner model = NewModelWithSinkAndEntity("Arrived", out IIntelligentObject entity);
            RunCreating(model, entity.ObjectName, 30, created => created.Step<DorvetecApp::Steps.TravelInstance, DorvetecApp::Steps.TravelStep>(travel =>
            {
                travel.GetSteeringBehavior().c().SetStringValue("DestinationObject", "Input@Sink1");
                travel.GetSteeringBehavior().c().SetStringValue("DesiredSpeed", "2");
            }).Assign("Arrived", "Run.TimeNow").GoTo("End"));

            var traveller = ((DorvetecApp::AgentModel.Agent2)model.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single(o => o.Name == entity.ObjectName)).GetHierarchicalDisplayName().Members.Single();
            Assert.Equal(25.0, System.Convert.ToDouble(model.ActiveModel.GetRootRunSpace().StateRunSpaces.Single(state => state.Name == "Arrived").ExportTableValue()), 9);
            Assert.Equal(new[] { 30.0, 0.0, 40.0 }, new[] { traveller.Location.X, traveller.Location.Y, traveller.Location.Z }.Select(v => System.Math.Round(v, 9)));
        }

        [Fact]
        public void A_set_node_step_routing_by_two_constraint_logics_each_with_a_bill_of_materials_row_first_sends_the_entity_on()
        {
            // Two constraint logic elements each ask in their first row for the bill of materials
            // Bom1, which has no components; a Set Node step routes the created entity to a sink's
            // input node under both, so nothing holds the entity and the step after it runs.
            ExperimentRunner model = NewModelWithSinkAndEntity("Routed", out IIntelligentObject entity);
            ModelContext context = model.Model.ay();
            FacilityModel facility = model.GetFacilityModel();
            facility.CreateElement(ElementDefinitionBase.GetDefinition<DorvetecApp::App.Inventory.BillOfMaterialsDefinition>(context), "Bom1", ElementScope.Public);
            string[] logics = { "Logic1", "Logic2" };
            foreach (string name in logics)
            {
                var logic = (DorvetecApp::App.Inventory.ConstraintElement)facility.CreateElement(ElementDefinitionBase.GetDefinition<DorvetecApp::App.Inventory.ConstraintLogicDefinition>(context), name, ElementScope.Public);
                TableRow row = logic.Constraints().AddRow();
                row["MaterialConsumptionType"].StringValue = "BillOfMaterials";
                row["BOMName"].StringValue = "Bom1";
            }
            RunCreating(model, entity.ObjectName, 1, created => created.Step<DorvetecApp::Steps.SetNodeInstance, DorvetecApp::Steps.SetNodeStep>(setNode =>
            {
                setNode.NodeNameProperty.StringValue = "Input@Sink1";
                foreach (string name in logics)
                    setNode.RouteConstraintLogicProperty.AddRow()["ConstraintLogicName"].StringValue = name;
            }).Assign("Routed", "1").GoTo("End"));

            Assert.Equal(1.0, System.Convert.ToDouble(model.ActiveModel.GetRootRunSpace().StateRunSpaces.Single(state => state.Name == "Routed").ExportTableValue()));
        }

        /// <summary>
        /// New's project with the standard library and its first model as New makes it, holding a
        /// sink at (30, 0, 40), an entity of the project's entity class at the origin and a state of
        /// the name given.
        /// </summary>
        static ExperimentRunner NewModelWithSinkAndEntity(string state, out IIntelligentObject entity)
        {
            var controller = NewController();
            controller.RunCommand(DorvetecCommand.NewProject);
            AddInDataSource project = controller.GetProjectContext().A();
            project.GetExternalLibraries().LoadFromFile(BuiltOutput.App("Libraries", "StandardLibrary.spfx"), null);
            project.CreateFirstModel(null);
            ExperimentRunner model = project.Models.Single(m => m.Name == "Model1");
            FacilityModel facility = model.GetFacilityModel();
            ((IIntelligentObjects)facility).CreateObject("Sink", new FacilityLocation(30, 0, 40));
            entity = ((IIntelligentObjects)facility).CreateObject("ModelEntity1", new FacilityLocation(0, 0, 0));
            facility.GetStates().Add(new StateVariable2(state, false, false));
            return model;
        }

        /// <summary>
        /// As the run starts the model creates an entity of the class given and sends it by the steps
        /// given (ending at "End"); the run lasts the hours given.
        /// </summary>
        static void RunCreating(ExperimentRunner model, string entity, double hours, System.Action<SubProcessBuilder> send)
        {
            FlowBuilder.StartBuilder(model.GetFacilityModel(), DorvetecApp::Dorvetec.ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Create(entity)
                .BranchTo(send)
                .Label("End")
                .Delay("0")
                .End();
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = hours;
            model.RunFast(null);
        }

        /// <summary>
        /// The window's New (its project given its first model and default entity class as New
        /// gives them past its licence check) and two node classes: node A (at the origin) sends an
        /// entity entering it into free space, nodes M (7, 0, sqrt 51) and B (14 m from A) keep the
        /// time they were entered. As the run starts the model creates an entity of the default
        /// entity class, with the steering given, sets its destination node B (unless asked not to)
        /// and transfers it into A, from where its OnEnteredFreeSpace process takes it on; with
        /// links A to M to B when asked. The time B was entered, in seconds.
        /// </summary>
        static double EnteredDestinationAfterFreeSpace(string steering, bool linked, bool destination = true)
        {
            var controller = NewController();
            ModelContext context = controller.GetServices();
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.GetProjectContext().A().CreateFirstModel(null);
            controller.RunCommand(DorvetecCommand.AddNewNodeModel);
            controller.RunCommand(DorvetecCommand.AddNewNodeModel);
            ExperimentRunner model = controller.GetProjectContext().A().Models.Single(m => m.Name == "Model1");
            var classes = controller.GetProjectContext().A().Models.Select(m => m.GetFacilityModel()).ToList();
            FacilityModel facility = model.GetFacilityModel(), sender = classes.OfType<NodeObject>().First(), arrival = classes.OfType<NodeObject>().Last();
            FlowBuilder.StartBuilder(sender, DorvetecApp::Dorvetec.ObjectClass.Node, (int)DorvetecApp::Dorvetec.Containers.NodeInterfaceProcess.OnEntered, ElementScope.Private, null).Begin
                .Transfer(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, Dorvetec.DorvetecEnums.TransferToType.FreeSpace).End();
            arrival.GetStates().Add(new StateVariable2("EnteredAt", false, false));
            FlowBuilder.StartBuilder(arrival, DorvetecApp::Dorvetec.ObjectClass.Node, (int)DorvetecApp::Dorvetec.Containers.NodeInterfaceProcess.OnEntered, ElementScope.Private, null).Begin
                .Assign("EnteredAt", "Run.TimeNow").End();
            var objects = (IIntelligentObjects)facility;
            string a = objects.CreateObject(sender.Name, new FacilityLocation(0, 0, 0)).ObjectName;
            string m = objects.CreateObject(arrival.Name, new FacilityLocation(7, 0, System.Math.Sqrt(51))).ObjectName;
            string b = objects.CreateObject(arrival.Name, new FacilityLocation(14, 0, 0)).ObjectName;
            FacilityNode Node(string name) => facility.Connectors.Single(node => node.Name == name);
            if (linked)
            {
                facility.AddConnector(LinkElement.GetFromContext(context), Node(a), Node(m), ElementScope.Public);
                facility.AddConnector(LinkElement.GetFromContext(context), Node(m), Node(b), ElementScope.Public);
            }
            IIntelligentObject entity = objects.CreateObject(classes.OfType<EntityDefinition>().Single().Name, new FacilityLocation(0, 0, 0));
            entity.Properties["FreeSpaceSteeringBehavior"].Value = steering;
            RunCreating(model, entity.ObjectName, 1, created => (destination ? created.SetNode(b) : created).Transfer(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.Node, a).GoTo("End"));
            return 3600 * System.Convert.ToDouble(((ObjectRunSpace)facility.FindElements2(b).Single().GetRunSpace(model.ActiveModel.GetRootRunSpace())).StateRunSpaces.Single(state => state.Name == "EnteredAt").ExportTableValue());
        }

        [Fact]
        public void The_default_entity_sent_into_free_space_at_a_node_travels_direct_to_its_destination_node_at_its_desired_speed()
        {
            // 14 m at 1.4 m/s.
            Assert.Equal(10.0, EnteredDestinationAfterFreeSpace("Direct To Destination", false), 6);
        }

        [Fact]
        public void The_default_entity_sent_into_free_space_at_a_node_follows_the_network_path_to_its_destination_node_when_there_is_one()
        {
            // Along A to M to B, 10 m each, at 1.4 m/s; with no links, straight on.
            Assert.Equal(20 / 1.4, EnteredDestinationAfterFreeSpace("Follow Network Path If Possible", true), 6);
            Assert.Equal(10.0, EnteredDestinationAfterFreeSpace("Follow Network Path If Possible", false), 6);
        }

        [Fact]
        public void The_default_entity_sent_into_free_space_with_no_destination_walks_to_the_nearest_node_and_crosses_its_next_link_in_full()
        {
            // 10 m in free space to M, then the 10 m link to B, at 1.4 m/s.
            Assert.Equal(20 / 1.4, EnteredDestinationAfterFreeSpace("Direct To Destination", true, false), 6);
        }

        [Fact]
        public void An_entity_crossing_two_links_keeps_its_state_size_and_distance_travelled_at_each_links_end()
        {
            // New's project and a node class: nodes A, M and B 10 m apart, linked A to M to B. The
            // entity class's OnCreated process sets its state to the hour it runs plus 1. The entity
            // created at 0 and sent from A to B is not created again at a link's end, keeps its
            // size (1 m high), and its distance travelled counts both links.
            var controller = NewController();
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.GetProjectContext().A().CreateFirstModel(null);
            controller.RunCommand(DorvetecCommand.AddNewNodeModel);
            ExperimentRunner model = controller.GetProjectContext().A().Models.Single(m => m.Name == "Model1");
            var classes = controller.GetProjectContext().A().Models.Select(m => m.GetFacilityModel()).ToList();
            FacilityModel facility = model.GetFacilityModel(), entityClass = classes.OfType<EntityDefinition>().Single();
            entityClass.GetStates().Add(new StateVariable2("CreatedAt", false, false));
            FlowBuilder.StartBuilder(entityClass, DorvetecApp::Dorvetec.ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnCreated, ElementScope.Private, null).Begin
                .Assign("CreatedAt", "Run.TimeNow + 1").End();
            var objects = (IIntelligentObjects)facility;
            string[] nodes = new[] { 0, 10, 20 }.Select(x => objects.CreateObject(classes.OfType<NodeObject>().Single().Name, new FacilityLocation(x, 0, 0)).ObjectName).ToArray();
            for (int i = 1; i < nodes.Length; i++)
                facility.AddConnector(LinkElement.GetFromContext(controller.GetServices()), facility.Connectors.Single(n => n.Name == nodes[i - 1]), facility.Connectors.Single(n => n.Name == nodes[i]), ElementScope.Public);
            IIntelligentObject entity = objects.CreateObject(entityClass.Name, new FacilityLocation(0, 0, 0));
            RunCreating(model, entity.ObjectName, 1, created => created.SetNode(nodes[2]).Transfer(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.Node, nodes[0]).GoTo("End"));

            var traveller = (TravelingEntity)((DorvetecApp::AgentModel.Agent2)model.ActiveModel.GetRootRunSpace().ChildRunSpaces.Single(o => o.Name == entity.ObjectName)).GetHierarchicalDisplayName().Members.Single();
            Assert.Equal(1.0, System.Convert.ToDouble(traveller.StateRunSpaces.Single(state => state.Name == "CreatedAt").ExportTableValue()));
            Assert.Equal(20.0, traveller.GetTraveledDistance(), 6);
            Assert.Equal(1.0, ((ObjectRunSpace)traveller).GetMinimumSize());
        }

        [Fact]
        public void A_newcomer_ranked_above_the_head_of_a_two_way_links_entry_queue_enters_ahead_of_it_under_largest_value_first()
        {
            // Nodes A and B 1400 m apart (1000 s at 1.4 m/s) joined by a two-way link whose entry
            // queue ranks by the time of entry, largest first; one-way links of 14 m lead on from B
            // to C and from A to Y. An entity sent A to C at 0 holds the two-way link forward; one
            // sent B to Y at 0.05 waits in its entry queue; one sent A to C at 0.1 ranks above it,
            // so it follows the first onto the link and reaches C 1010 s after 0.1.
            var controller = NewController();
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.GetProjectContext().A().CreateFirstModel(null);
            controller.RunCommand(DorvetecCommand.AddNewNodeModel);
            ExperimentRunner model = controller.GetProjectContext().A().Models.Single(m => m.Name == "Model1");
            var classes = controller.GetProjectContext().A().Models.Select(m => m.GetFacilityModel()).ToList();
            FacilityModel facility = model.GetFacilityModel(), nodeClass = classes.OfType<NodeObject>().Single();
            nodeClass.GetStates().Add(new StateVariable2("EnteredAt", false, false));
            FlowBuilder.StartBuilder(nodeClass, DorvetecApp::Dorvetec.ObjectClass.Node, (int)DorvetecApp::Dorvetec.Containers.NodeInterfaceProcess.OnEntered, ElementScope.Private, null).Begin
                .Assign("EnteredAt", "Run.TimeNow").End();
            var objects = (IIntelligentObjects)facility;
            string[] nodes = new[] { -14, 0, 1400, 1414 }.Select(x => objects.CreateObject(nodeClass.Name, new FacilityLocation(x, 0, 0)).ObjectName).ToArray();
            string y = nodes[0], a = nodes[1], b = nodes[2], c = nodes[3];
            NetworkLink Link(string from, string to) => facility.AddConnector(LinkElement.GetFromContext(controller.GetServices()), facility.Connectors.Single(n => n.Name == from), facility.Connectors.Single(n => n.Name == to), ElementScope.Public);
            var twoWay = (IPropertyObject)Link(a, b);
            Link(b, c);
            Link(a, y);
            twoWay.Properties["Type"].Value = "Bidirectional";
            twoWay.Properties["EntryRankingRule"].Value = "LargestValueFirst";
            twoWay.Properties["EntryRankingExpression"].Value = "Run.TimeNow";
            string entity = objects.CreateObject(classes.OfType<EntityDefinition>().Single().Name, new FacilityLocation(0, 0, 0)).ObjectName;
            FlowBuilder.StartBuilder(facility, DorvetecApp::Dorvetec.ObjectClass.Object, (int)DorvetecApp::Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                .Create(entity).BranchTo(created => created.SetNode(c).Transfer(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.Node, a).GoTo("End"))
                .Delay("0.05")
                .Create(entity).BranchTo(created => created.SetNode(y).Transfer(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.Node, b).GoTo("End"))
                .Delay("0.05")
                .Create(entity).BranchTo(created => created.SetNode(c).Transfer(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.Node, a).GoTo("End"))
                .Label("End")
                .Delay("0")
                .End();
            model.GetSettings().RunEndType = RunEndType.RunLength;
            model.GetSettings().EndTimeHours = 2;
            model.RunFast(null);

            Assert.Equal(0.1 + 1010 / 3600.0, System.Convert.ToDouble(((ObjectRunSpace)facility.FindElements2(c).Single().GetRunSpace(model.ActiveModel.GetRootRunSpace())).StateRunSpaces.Single(state => state.Name == "EnteredAt").ExportTableValue()), 6);
        }

        [Fact]
        public void A_link_longer_than_the_gap_between_arrivals_holds_several_entities_at_once()
        {
            // Each entity takes two hours along the 14,400 metres, one entering every hour once the
            // one before it is wholly on the link: all eleven of 0 to 10 hours have entered it, and
            // those of 0 to 8 hours have left it and been destroyed in the sink.
            ExperimentRunner model = RunLinked(10, ("Source", 0), ("Sink", 14400));
            var link = model.ActiveModel.GetRootRunSpace().ChildRunSpaces.OfType<LinkRuntime>().Single();
            Assert.Equal(11, link.RunInitializationSequence());
            Assert.Equal(9, link.RaiseInitialized());
            Assert.Equal(9.0, Destroyed(model));
        }

        [Fact]
        public void The_new_node_class_command_adds_a_node_class_to_the_project()
        {
            var controller = NewController();
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewNodeModel);
            Assert.Contains(controller.GetProjectContext().A().Models, model => model.GetFacilityModel() is NodeObject);
        }

        [Fact]
        public void Stop_ends_the_run_and_keeps_its_results_until_they_are_cleared()
        {
            // The main window's controller (the licence gate refuses here) with a new project.
            var controller = NewController();
            ModelContext context = controller.GetServices();
            ExperimentRunner model = Build(ProjectFileTests.NewProject(controller).Models[0]);
            Assert.Same(model, controller.ActiveRun);
            var statistic = (StateStatisticElement)model.GetFacilityModel().CreateElement(ElementDefinitionBase.GetDefinition<StateStatisticDefinition>(context), "ServedCount", ElementScope.Public);
            statistic.GetStateVariableName().HXJ = "Served";
            model.RunFast(null);

            controller.RunCommand(DorvetecCommand.Stop);
            Assert.False(model.IsRunning());
            Assert.Null(model.ActiveModel);
            var results = model.GetPrimaryDispatcher().GetReturnValues();
            Assert.Contains(results, result => result.Value == 10.0);

            controller.RunCommand(DorvetecCommand.ClearInteractiveResults);
            Assert.Empty(results);
        }

        [Fact]
        public void Clear_interactive_results_leaves_a_tables_target_with_no_interactive_value()
        {
            // A table whose target Enough is Served, at least 5: the run sets its interactive value, Clear Interactive Results takes it away.
            var controller = NewController();
            ExperimentRunner model = Build(ProjectFileTests.NewProject(controller).Models[0]);
            var goals = model.GetFacilityModel().AddNewTable();
            goals.Name = "Goals";
            var enough = goals.GetScopeContext().CreateTarget("Enough");
            ((ITarget)enough).ValueExpression = "Served";
            ((ITarget)enough).LowerBoundExpression = "5";
            goals.GetNameStore().GetRows().AddNew();
            model.RunFast(null);
            controller.RunCommand(DorvetecCommand.Stop);
            Assert.True(goals.GetExportTracker().GetResult(0, enough).HasInteractive());

            controller.RunCommand(DorvetecCommand.ClearInteractiveResults);
            Assert.False(goals.GetExportTracker().GetResult(0, enough).HasInteractive());
        }

        [Fact]
        public void A_state_statistics_stopping_condition_that_holds_later_in_the_run_stops_the_run_then()
        {
            ExperimentRunner model = NewModel();
            var statistic = (StateStatisticElement)model.GetFacilityModel().CreateElement(ElementDefinitionBase.GetDefinition<StateStatisticDefinition>(model.Model.ay()), "ServedCount", ElementScope.Public);
            statistic.GetStateVariableName().HXJ = "Served";
            statistic.GetStoppingCondition().StringValue = "Served >= 3";
            model.RunFast(null);

            // False when the run starts; the third entity leaves at 2.5 hours.
            Assert.Equal(2.5, Clock(model).CurrentTime(), 9);
            Assert.Equal(3.0, Served(model));
        }

        [Fact]
        public void A_tally_statistics_minimum_maximum_and_average_in_an_expression_are_those_of_its_observations()
        {
            ExperimentRunner model = NewModel();
            FacilityModel facility = model.GetFacilityModel();
            facility.CreateElement(ElementDefinitionBase.GetDefinition<TallyStatisticDefinition>(model.Model.ay()), "Counts", ElementScope.Public);
            foreach (string name in new[] { "Low", "High", "Mean" })
                facility.GetStates().Add(new StateVariable2(name, false, false));
            FlowBuilder.StartBuilder(facility, "Count", ElementScope.Public, "Arrivals.Event", null).Begin
                .Tally("Counts", "Served")
                .Assign("Low", "Counts.Minimum").Assign("High", "Counts.Maximum").Assign("Mean", "Counts.Average")
                .End();
            model.RunFast(null);

            // Each arrival, at 0 to 10 hours, counts the 0 to 10 entities served before it.
            double State(string name) => System.Convert.ToDouble(model.ActiveModel.GetRootRunSpace().StateRunSpaces.Single(state => state.Name == name).ExportTableValue());
            Assert.Equal((0.0, 10.0, 5.0), (State("Low"), State("High"), State("Mean")));
        }

        [Fact]
        public void A_run_of_a_process_whose_triggering_event_names_nothing_is_refused_with_the_run_error()
        {
            ExperimentRunner model = NewModel("Missing.Event");
            Assert.Throws<DorvetecRuntimeException>(() => model.RunFast(null));
        }

        [Fact]
        public void A_repeating_table_schedule_whose_interval_rounds_to_more_digits_than_it_takes_reports_the_error_and_keeps_the_interval_unrounded()
        {
            ExperimentRunner model = NewModel();
            var schedule = new DorvetecApp::App.Experimentation.TableSchedule(model.GetFacilityModel());
            schedule.SetRepeating(true);
            schedule.RepeatingIntervalSize = "Math.Round(2.5, 16)";
            var errors = new System.Collections.Generic.List<string>();
            model.Dtf = (time, context, instance, property, message, element) => errors.Add(message);
            model.RunFast(null);

            Assert.Equal(System.TimeSpan.FromHours(2.5), schedule.GetCycleLength(null, model.ActiveModel.GetRootRunSpace()));
            Assert.Single(errors);
        }

        [Fact]
        public void The_windows_Run_button_runs_a_model_with_no_end_while_the_window_takes_its_messages_so_Pause_Run_and_Stop_work()
        {
            Views.ViewFactoryTests.InWindow(window =>
            {
                // The window's new model: Source, Server and Sink linked, an entity every 0.2 hours served 0.15 hours, no end.
                var controller = MainWindow.MainWindowTests.Field<ProjectController>(window, "sessionManager");
                ExperimentRunner model = Line(controller);

                // Run as its button runs it, from the window's message loop, until a timer of the window presses
                // the button again (Pause) or Stop.
                var timer = new System.Windows.Forms.Timer { Interval = 500 };
                DorvetecCommand pressed = DorvetecCommand.RunPause;
                int ticks = 0;
                timer.Tick += (sender, e) => { timer.Stop(); ticks++; controller.RunCommand(pressed); };
                double RunUntilTick()
                {
                    window.BeginInvoke((System.Action)(() => controller.RunCommand(DorvetecCommand.RunPause)));
                    timer.Start();
                    for (int before = ticks; ticks == before;)
                        System.Windows.Forms.Application.DoEvents();
                    return model.ActiveModel?.GetRunClock().CurrentTime() ?? -1;
                }
                double paused = RunUntilTick();
                SimulationRun run = model.ActiveModel;
                double served = Destroyed(model);
                Assert.True(paused > 0 && served > 0 && !model.IsRunEnding());
                // Run again goes on in the same run from there; Stop ends it and the window takes New.
                Assert.True(RunUntilTick() > paused && Destroyed(model) >= served);
                Assert.Same(run, model.ActiveModel);
                pressed = DorvetecCommand.Stop;
                RunUntilTick();
                Assert.Null(model.ActiveModel);
                controller.RunCommand(DorvetecCommand.NewProject);
                Assert.NotSame(model.Model, controller.GetProjectContext().A());

                // A model with nothing in it, no end either: its run ends, its calendar holding only the animation frame.
                controller.RunCommand(DorvetecCommand.AddNewFixedModel);
                controller.RunCommand(DorvetecCommand.RunPause);
                Assert.True(controller.ActiveRun.ActiveModel.GetRunClock().r());
            });
        }
    }
}
