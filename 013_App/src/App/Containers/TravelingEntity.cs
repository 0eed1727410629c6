namespace App.Containers
{
    using System;
    using System.Collections.Generic;
    using AddInRegistry;
    using AgentModel;
    using AgentStatistics;
    using App.Collections;
    using App.Facility;
    using Dorvetec;
    using Engine;

    /// <summary>
    /// The run-time state of an object that travels through the network (an entity, a worker, a
    /// transporter): an agent, tied to the manager that keeps the run spaces of its kind. A traveler
    /// that carries others (a transporter) hears when riders enter and leave stations.
    /// </summary>
    internal class TravelingEntity : Agent2
    {
        /// <summary>The links this traveler lies on.</summary>
        internal readonly List<LinkRuntime> linkList = new List<LinkRuntime>();

        /// <summary>The segment of its link the traveler has reached.</summary>
        internal int linkIndex;

        /// <summary>The nodes this traveler occupies.</summary>
        internal readonly List<TransferNode> nodeQueue = new List<TransferNode>();

        /// <summary>The stock requirements the traveler carries; null until the first is added.</summary>
        internal global::App.Collections.EntityStockRequirements ElementData { get; set; }

        private TransferNode destinationNode;
        private LinkRuntime currentLink;
        private LinkRuntime previousLink;
        private TransferNode outgoingNode;
        private TransferNode previousNode;
        private LinkRuntime donorLink;
        private Action<TravelingEntity> stateChanged;
        private bool destroyed;
        private int currentJobStep = -1;
        private bool turnedAround;
        private bool readyToTransfer;
        private bool flowPiece;
        private double outflowRate;
        private Action<TravelingEntity> destinationChanged;
        private EventHandler<LinkEventArgs> linkChanged;
        private Station2 currentStation;
        private Station2 lastStationBalked;
        private Station2 lastStationReneged;
        private global::App.Storage.ContainerRunSpace currentContainer;
        private bool reneging;
        private bool loadingOntoTransporter;
        private bool unloadingFromTransporter;
        private bool routingInToEnter;
        private bool regulatorOutput;
        private bool admittedRegardlessOfCapacity;
        private EntityLocationTransitionState locationState;
        private EntityLocationType currentLocationType = EntityLocationType.FreeSpace;
        /// <summary>The holding cost rate of the location the traveler is at, part of its cost rate while it is there.</summary>
        private double locationCostRate;
        private bool waitFlag;
        private global::App.Expressions2.ProcessingSegment processingSegment;
        private global::App.Transporters.TransporterRunSpace reservedTransporter;
        private global::App.Storage.RouterRunSpace currentRouter;
        private readonly global::App.FunctionBases.QueueItem<EdgeNode> leadingEdgeItem = new global::App.FunctionBases.QueueItem<EdgeNode>();
        private readonly global::App.FunctionBases.QueueItem<EdgeNode> trailingEdgeItem = new global::App.FunctionBases.QueueItem<EdgeNode>();

        public TravelingEntity(ObjectRunSpace parentObject, SimulationRun run, AttachedObjectType instance, RunSpaceManager manager)
            : base(parentObject, run, instance, manager)
        {
            leadingEdgeItem.SetValue(new EdgeNode(this, TravelerEdgeType.LeadingEdge));
            trailingEdgeItem.SetValue(new EdgeNode(this, TravelerEdgeType.TrailingEdge));
        }

        /// <summary>The item of the traveler's leading edge in the movement queue of its head link.</summary>
        new public global::App.FunctionBases.QueueItem<EdgeNode> GetIsInitialized() => leadingEdgeItem;

        /// <summary>The item of the traveler's trailing edge in the movement queue of its tail link.</summary>
        new public global::App.FunctionBases.QueueItem<EdgeNode> ApplyPendingCostTransfers() => trailingEdgeItem;

        /// <summary>
        /// Where the traveler is: unlike a plain agent, always in free space, a traveler is at a node,
        /// in a station, on a link or in a batch's members queue, as its last new location said.
        /// </summary>
        public override EntityLocationType CurrentLocationType => currentLocationType;

        /// <summary>Moves the traveler to a location that charges it nothing (the five-value form with no costs).</summary>
        public override void SetNewLocation(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location) => A(parent, newLocationType, location, 0d, 0d);

        /// <summary>
        /// Moves the traveler to its new location and charges it the location's costs: the cost per
        /// use once, and the holding cost rate in place of the last location's while it is there (a
        /// station's; a location with none holds 0). The changes go up its cost-center chain.
        /// </summary>
        public void A(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location, double costPerUse, double holdingCostRate)
        {
            currentLocationType = newLocationType;
            base.SetNewLocation(parent, newLocationType, location);
            double rateChange = holdingCostRate - locationCostRate;
            locationCostRate = holdingCostRate;
            if (costPerUse != 0d || rateChange != 0d)
            {
                Cost.SetLevelSilently(Cost.GetLevel() + costPerUse);
                Cost.SetRateSilently(global::App.Support2.FloatComparer.A(Cost.GetRate() + rateChange, 1e-8));
                using (global::Engine.CostUpdateIterator iterator = global::Engine.CostCenterEnumeration.A(this).A())
                {
                    while (iterator.MoveNext())
                        iterator.GetCurrent().UpdateCostStateAndRate(costPerUse, rateChange);
                }
            }
        }

        public void SetLocation(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location, double costPerUse, double holdingCostRate) => A(parent, newLocationType, location, costPerUse, holdingCostRate);

        /// <summary>
        /// Moves the traveler as the five-value form does, with the cost per use given (0 at every
        /// caller: the link's entry and end, a station's arrival back) and no holding cost rate. The
        /// tracked flag its callers pass is the traveler's own IsTracked(), which it already holds;
        /// the last flag is false at every caller.
        /// </summary>
        public void A(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location, double costPerUse, bool tracked, bool restart = false) => A(parent, newLocationType, location, costPerUse, 0d);

        public void SetLocation(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location, double costPerUse, bool tracked) => A(parent, newLocationType, location, costPerUse, 0d);

        /// <summary>
        /// The traveler leaves its current location for a transfer (the transfer step's
        /// LeaveCurrentLocation): one leaving through a flow regulator is flowing through it, any
        /// other ends the transfer it waited in.
        /// </summary>
        public void LeaveCurrentLocation(global::App.Tokens.TokenRunSpace token, bool throughRegulator, bool waiting) => SetLocationState(throughRegulator ? EntityLocationTransitionState.FlowingThroughRegulator : EntityLocationTransitionState.None);

        /// <summary>Takes the traveler out of its batch parent's members queue to where the parent is: into free space when enterFreeSpace is set, else at the parent's own location type.</summary>
        public void LeaveBatchParent(TravelingEntity parent, bool enterFreeSpace)
        {
            parent.GetBatchQueue().RemoveQueueItem(this);
            SetNewLocation(parent.ParentObjectRunSpace2, enterFreeSpace ? EntityLocationType.FreeSpace : parent.CurrentLocationType, parent.Location);
            if (enterFreeSpace)
                EnterFreeSpace();
        }

        /// <summary>True while the traveler is on a link.</summary>
        public bool IsOnLink()
        {
            return CurrentLocationType == EntityLocationType.Link;
        }

        /// <summary>The link the traveler has engaged with; null when none.</summary>
        public LinkRuntime EngagedObject { get; set; }

        /// <summary>
        /// The traveler's priority state: the first of the states an entity adds to an agent's (the
        /// movement and the desired speed), as its definition registers them.
        /// </summary>
        public global::App.Expressions3.DoubleState GetPriority()
        {
            return (global::App.Expressions3.DoubleState)StateRunSpaces[7];
        }

        /// <summary>The traveler's priority state (GetPriority), under the name its visit requests and the move priority fallback read it by.</summary>
        new public global::App.Expressions3.DoubleState GetNameWithDisplay() => GetPriority();

        /// <summary>Takes on the priority another traveler's state holds.</summary>
        public void SetPriority(global::App.Expressions3.DoubleState priority)
        {
            GetPriority().SetValue(priority.GetValue());
        }

        /// <summary>The traveler's current travel mode state (an EntityTravelMode value), the one before its network state.</summary>
        new public global::App.Expressions3.IntegerCell ReleaseChildrenOnRun() => (global::App.Expressions3.IntegerCell)StateRunSpaces[13];

        /// <summary>The traveler's current network state, the last of the states an entity adds.</summary>
        new public global::App.Model.StateRunSpace ResetStateFlags() => StateRunSpaces[14];

        /// <summary>The traveler's visit request queue (the VisitRequestQueue state), the third of the states an entity adds, under the name its visit requests read it by.</summary>
        new public QueueState<global::App.Expressions2.IVisitRequest> IsRoot() => (QueueState<global::App.Expressions2.IVisitRequest>)StateRunSpaces[9];

        /// <summary>The traveler's batch members queue (the BatchQueue state), the fourth of the states an entity adds, holding the members batched to it.</summary>
        public QueueState<TravelingEntity> GetBatchQueue() => (QueueState<TravelingEntity>)StateRunSpaces[10];

        /// <summary>The traveler's batch members queue (GetBatchQueue), under the name the unbatch step reads it by.</summary>
        new public QueueState<TravelingEntity> GetElementData() => GetBatchQueue();

        /// <summary>The traveler's Engaged event, the first of the events an entity adds after the agent's Destroyed event.</summary>
        new public global::Constraints.ElementEvent IsReportable() => EventRunSpaces[2];

        /// <summary>The traveler's Transferring event, fired as it leaves its location.</summary>
        new public global::Constraints.ElementEvent GetRunSpaceContext() => EventRunSpaces[3];

        /// <summary>The traveler's Transferred event, fired once it is at its new location.</summary>
        new public global::Constraints.ElementEvent GetHierarchicalDisplayName() => EventRunSpaces[4];

        /// <summary>The traveler's volume state, the fifth of the states an entity adds to an agent's.</summary>
        new public global::App.Support.AccumulatedValue GetRunSpaceOwner() => (global::App.Support.AccumulatedValue)StateRunSpaces[11];

        /// <summary>The traveler's weight state, the one after its volume.</summary>
        new public global::App.Support.AccumulatedValue GetStartingCost() => (global::App.Support.AccumulatedValue)StateRunSpaces[12];

        /// <summary>
        /// The traveler's cell range state (CellRange), the second of the states an entity adds: the
        /// distance left to the next cell of the belt it rides, run down at the belt's rate (a link
        /// whose rate changes sets it falling at the new rate and holds it at 0).
        /// </summary>
        new public global::App.Support.AccumulatedValue GetHierarchicalNameWithDisplay() => (global::App.Support.AccumulatedValue)StateRunSpaces[8];

        private global::App.Expressions3.CrossTimeTracker cellRangeTracker;

        /// <summary>
        /// Starts the traveler's cell range at the given distance, run down at the given rate; when
        /// it falls to 0 the traveler's movement event fires (a token held on it goes on), the state
        /// going with the pending crossing, as a link schedules its own movement.
        /// </summary>
        public void StartCellRange(double distance, double rate, object state)
        {
            GetHierarchicalNameWithDisplay().InitializeState(distance, rate);
            cellRangeTracker ??= new global::App.Expressions3.CrossTimeTracker(GetHierarchicalNameWithDisplay());
            cellRangeTracker.Start(0, Dorvetec.DorvetecEnums.CrossDirection.Negative, item => IsReportable().Fire(), state);
        }

        /// <summary>Puts the traveler on the given network, or on none.</summary>
        public void SetCurrentNetwork(global::App.Inventory.NetworkRunSpace network)
        {
            ResetStateFlags().ExpressionValue = network;
        }

        /// <summary>The network the traveler is on, as its network state holds it; null when it is on none.</summary>
        new public global::App.Inventory.NetworkRunSpace RaiseInitialized() => ResetStateFlags().ExpressionValue.GetElement() as global::App.Inventory.NetworkRunSpace;

        /// <summary>The speed the traveler wants to move at, as its desired speed state holds it.</summary>
        public double GetDesiredSpeed()
        {
            return ((Agent2)this).DesiredSpeed.GetValue();
        }

        /// <summary>The density of the traveler's volumetric definition, relating its weight to its volume.</summary>
        public double GetDensity()
        {
            return (Definition as VolumetricEntityElement).GetDensity();
        }

        /// <summary>
        /// The node the traveler is headed for; null when it has none. Those following the traveler
        /// hear when it changes.
        /// </summary>
        public TransferNode DestinationNode
        {
            get => destinationNode;
            set
            {
                if (destinationNode != value)
                {
                    destinationNode = value;
                    destinationChanged?.Invoke(this);
                }
            }
        }

        /// <summary>Adds a handler that hears when the traveler's destination node changes.</summary>
        public void AddDestinationChangedHandler(Action<TravelingEntity> handler)
        {
            destinationChanged += handler;
        }

        public void RemoveDestinationChangedHandler(Action<TravelingEntity> handler)
        {
            destinationChanged -= handler;
        }

        /// <summary>The link the traveler is on; null when it is on none.</summary>
        public LinkRuntime bj() => currentLink;

        public LinkRuntime CurrentLink() => currentLink;

        public LinkRuntime GetLink() => currentLink;

        /// <summary>The link the traveler's head is on: its current link.</summary>
        public LinkRuntime GetHeadLink() => currentLink;

        /// <summary>
        /// The traveler is now on the given link. Those watching its link hear of it first, and may
        /// send it on to another link before this returns.
        /// </summary>
        public void A(LinkRuntime link)
        {
            if (currentLink != null && currentLink != link)
            {
                previousLink = currentLink;
            }
            currentLink = link;
            // The head's link joins the links the traveler lies on, at the head end (the tail's is the last).
            if (link != null && !linkList.Contains(link))
            {
                // Its head starts at the link's start, whatever distance it moved before (on a link or in free space).
                ((Agent2)this).IsReportable().d(0d);
                linkList.Insert(0, link);
                link.ComputeForwardDistance(this);
                link.FireOnEntered(this);
            }
            // On the link it moves at the link's rate while engaged to it, else at its desired speed.
            if (link != null)
            {
                ((Agent2)this).IsReportable().SetVelocity(BW() ? link.GetHierarchicalDisplayName().GetRate() : GetDesiredSpeed());
            }
            linkChanged?.Invoke(this, new LinkEventArgs(this, link));
        }

        /// <summary>
        /// The traveler's tail has left the link: it no longer lies on it, and when its head was on
        /// it too, it is on no link now (the link is its previous one).
        /// </summary>
        public void a(LinkRuntime link)
        {
            if (linkList.Remove(link))
            {
                link.ComputeReverseDistance(this);
                link.FireOnExited(this);
            }
            if (currentLink == link)
            {
                previousLink = link;
                currentLink = null;
            }
        }

        /// <summary>Adds a handler that hears when the traveler moves onto another link.</summary>
        public void AddLinkChangedHandler(EventHandler<LinkEventArgs> handler)
        {
            linkChanged += handler;
        }

        public void RemoveLinkChangedHandler(EventHandler<LinkEventArgs> handler)
        {
            linkChanged -= handler;
        }

        /// <summary>The node the traveler is leaving by; the one it had before is kept as its previous node.</summary>
        public TransferNode OutgoingNode
        {
            get => outgoingNode;
            set
            {
                if (outgoingNode != null && outgoingNode != value)
                {
                    previousNode = outgoingNode;
                }
                outgoingNode = value;
            }
        }

        /// <summary>The node the traveler was at before its current node (PreviousNode); null while it has been at one node at most.</summary>
        public TransferNode PreviousNode() => previousNode;

        /// <summary>The tracer that follows this traveler along its planned path.</summary>
        public LinkDirectionTracer TraversalHandler { get; set; }

        /// <summary>The token that sent the traveler onto its link; it goes on into the node at the link's end under it.</summary>
        internal global::App.Tokens.TokenRunSpace LinkToken { get; set; }

        /// <summary>The station the traveler is in; null when it is in none.</summary>
        public Station2 CurrentStation()
        {
            return currentStation;
        }

        public void SetCurrentStation(Station2 station)
        {
            currentStation = station;
        }

        public Station2 GetCurrentElement() => CurrentStation();

        /// <summary>The transporter the traveler rides: the owner of the ride station it is in; null when it rides none.</summary>
        public global::App.Transporters.TransporterRunSpace GetTransporter()
        {
            return currentStation?.ParentObjectRunSpace2 as global::App.Transporters.TransporterRunSpace;
        }

        public bool IsRiding()
        {
            return GetTransporter() != null;
        }

        /// <summary>The transporter the traveler rides (CurrentTransporter); null when it rides none.</summary>
        new public global::App.Transporters.TransporterRunSpace IsSizeBindingPending() => GetTransporter();

        /// <summary>The transporter reserved to pick the traveler up (ReservedTransporter); null when none is.</summary>
        new public global::App.Transporters.TransporterRunSpace IsParentCostCenterStale() => reservedTransporter;

        public global::App.Transporters.TransporterRunSpace GetAssignedTransporter() => IsParentCostCenterStale();

        /// <summary>Reserves the given transporter to pick the traveler up.</summary>
        public void ReserveTransporter(global::App.Transporters.TransporterRunSpace transporter)
        {
            reservedTransporter = transporter;
        }

        /// <summary>The processing segment the traveler is in; null when it is in none.</summary>
        new public global::App.Expressions2.ProcessingSegment NeedsDefaultCostCenter() => processingSegment;

        public void A(global::App.Expressions2.ProcessingSegment segment)
        {
            processingSegment = segment;
        }

        public void SetProcessingSegment(global::App.Expressions2.ProcessingSegment segment) => A(segment);

        /// <summary>The router of the routing group that holds the traveler (CurrentRoutingGroup); null when none does.</summary>
        new public global::App.Storage.RouterRunSpace ExecuteOnRunEnding() => currentRouter;

        public void SetCurrentRouter(global::App.Storage.RouterRunSpace router)
        {
            currentRouter = router;
        }

        /// <summary>A station turned the traveler away: it is the last station the traveler balked at entering.</summary>
        public void OnBalked(Station2 station)
        {
            lastStationBalked = station;
        }

        public Station2 LastStationBalked() => lastStationBalked;

        /// <summary>The traveler left a station's queue before its turn: it is the last station it reneged from.</summary>
        public void OnReneged(Station2 station)
        {
            lastStationReneged = station;
        }

        public Station2 LastStationReneged() => lastStationReneged;

        /// <summary>The container the traveler is in; null when it is in none.</summary>
        public global::App.Storage.ContainerRunSpace CurrentContainer() => currentContainer;

        public void SetCurrentContainer(global::App.Storage.ContainerRunSpace container)
        {
            currentContainer = container;
        }

        /// <summary>True while the traveler is leaving a station's queue before its turn.</summary>
        public bool IsReneging()
        {
            return reneging;
        }

        public void SetReneging(bool value)
        {
            reneging = value;
        }

        /// <summary>True from the start of loading onto a transporter until the traveler is in its ride station.</summary>
        public bool IsLoadingOntoTransporter() => loadingOntoTransporter;

        public void SetLoadingOntoTransporter(bool value)
        {
            loadingOntoTransporter = value;
        }

        /// <summary>True from the start of unloading from a transporter until the traveler has left its ride station.</summary>
        public bool IsUnloadingFromTransporter() => unloadingFromTransporter;

        /// <summary>True while the rider is already unloading (IsUnloadingFromTransporter), so a drop-off choice passes it over, as the drop-off step and the riders-to-drop-off count do.</summary>
        public bool IsSkipped() => IsUnloadingFromTransporter();

        public void SetUnloadingFromTransporter(bool value)
        {
            unloadingFromTransporter = value;
        }

        /// <summary>
        /// True while the traveler, routed into a node's input logic, counts among those routed in to
        /// enter; the node sets it on the traveler's input entry and clears it on its exit.
        /// </summary>
        public bool IsRoutingInToEnter() => routingInToEnter;

        public void SetRoutingInToEnter(bool value)
        {
            routingInToEnter = value;
        }

        /// <summary>
        /// Marks that a node admits the traveler whatever its capacity (the node's forward-distance
        /// expression was above zero for it); the node keeps such a traveler among its uncounted occupants.
        /// </summary>
        public void SetAdmittedRegardlessOfCapacity(bool value)
        {
            admittedRegardlessOfCapacity = value;
        }

        /// <summary>True when the node the traveler enters admits it whatever its capacity (see SetAdmittedRegardlessOfCapacity).</summary>
        public bool IsAdmittedRegardlessOfCapacity() => admittedRegardlessOfCapacity;

        /// <summary>True when the traveler is the output a flow regulator made.</summary>
        public bool IsRegulatorOutput()
        {
            return regulatorOutput;
        }

        public void SetRegulatorOutput(bool value)
        {
            regulatorOutput = value;
        }

        /// <summary>The transfer the traveler is in or waits for between locations.</summary>
        public EntityLocationTransitionState LocationState()
        {
            return locationState;
        }

        public void SetLocationState(EntityLocationTransitionState state)
        {
            locationState = state;
        }

        public void SetTransitionState(EntityLocationTransitionState state) => SetLocationState(state);

        /// <summary>The link the traveler was on before its current one; null while it has been on one link at most.</summary>
        public LinkRuntime PreviousLink() => previousLink;

        /// <summary>
        /// The link the traveler's tail is on: the last of the links it lies on; null when it lies
        /// on none (its head link then holds all of it).
        /// </summary>
        public LinkRuntime GetTailLink()
        {
            return linkList.Count > 0 ? linkList[linkList.Count - 1] : null;
        }

        /// <summary>
        /// The run space of the traveler's OnVisitingNode process (the one a visit node step runs);
        /// null when its definition has none, as the object's other interface processes are found.
        /// </summary>
        public ProcessFlow GetVisitProcess() => GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess.OnVisitingNode);

        /// <summary>The run space of the traveler's interface process given; null when its definition has none.</summary>
        private ProcessFlow GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess which)
        {
            ProcessElement process = (this.Definition.definition as FacilityModel)?.GetInterfaceProcess(which);
            return ((global::App.Elements.Element)process)?.GetRunSpace(this) as ProcessFlow;
        }

        /// <summary>
        /// The traveler has entered free space (a Transfer step to free space, also from a node whose
        /// outbound travel mode sends it there, or an unbatched member detached into it): it is at no
        /// node now, the node it left becoming its previous node, and its OnEnteredFreeSpace process
        /// runs, found as its OnVisitingNode process is.
        /// </summary>
        public void EnterFreeSpace()
        {
            OutgoingNode = null;
            ProcessFlow flow = GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess.OnEnteredFreeSpace);
            if (flow != null && flow.HasRoutableExits)
                flow.ExecuteProcess(this, null, null, null, null, default(global::App.Expressions2.ConstraintFilter), false, false);
        }

        /// <summary>True while the traveler is in the parking station of a node.</summary>
        public bool IsParked()
        {
            return currentStation != null && currentStation.ParentObjectRunSpace2 is TransferNode node && ReferenceEquals(node.IsReportable(), currentStation);
        }

        /// <summary>True while the traveler's head is on a link and moving.</summary>
        public bool IsHeadMoving()
        {
            return GetHeadLink() != null && ((Agent2)this).IsReportable().GetVelocity() != 0d;
        }

        /// <summary>True while the traveler's tail is on a link and moving.</summary>
        public bool IsTailMoving()
        {
            return GetTailLink() != null && ((Agent2)this).IsReportable().GetVelocity() != 0d;
        }

        /// <summary>The length of one segment of the head link's pattern: its nominal size times its minimum size; 0 off links.</summary>
        public double GetHeadSegmentLength()
        {
            LinkRuntime head = GetHeadLink();
            return head != null ? head.GetNominalSize() * head.GetMinimumSize() : 0d;
        }

        /// <summary>The distance the traveler has moved, as its movement state holds it.</summary>
        public double GetTraveledDistance()
        {
            return ((Agent2)this).IsReportable().GetDistanceTraveled();
        }

        /// <summary>Sets the speed the traveler moves at now (its desired speed stays as it is).</summary>
        public void SetSpeed(double speed)
        {
            ((Agent2)this).IsReportable().SetVelocity(speed);
        }

        /// <summary>True while the traveler is on the network: at a node or on a link.</summary>
        public bool IsOnNetwork()
        {
            switch (CurrentLocationType)
            {
                case EntityLocationType.Node:
                case EntityLocationType.Link:
                case EntityLocationType.EndOfLink:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the traveler can get to the node from where it is: its shortest-path distance
        /// to the node is a number (NaN means no path, as the network's HasPath reads it).
        /// </summary>
        public bool CanReach(TransferNode node)
        {
            return !double.IsNaN(GetShortestPathDistanceToNode(node));
        }

        /// <summary>The traveler that made this one (its parent object, when that is a traveler); null otherwise.</summary>
        public TravelingEntity GetParentEntity()
        {
            return ParentObjectRunSpace2 as TravelingEntity;
        }

        /// <summary>
        /// True once the traveler's destroy has begun: the pending flag NotifyDestroying sets first
        /// (see Agent2.NotifyDestroying).
        /// </summary>
        public bool IsDestroyPending() => base.IsSizeBindingPending();

        /// <summary>
        /// The traveler's current job step: the zero-based row of its sequence table it is at, -1
        /// before its first (Sequence.CurrentJobStep reports it one-based).
        /// </summary>
        new public int ExecuteOnRunInitialized() => currentJobStep;

        /// <summary>Sets the traveler's current job step, the sequence row a transfer by sequence or a set-row step chose.</summary>
        internal new void SetRank(int row) => currentJobStep = row;

        private double? dueDate;

        /// <summary>
        /// The traveler's due date (Sequence.DueDate): its instance's DueDateExpression, evaluated
        /// for it the first time it is asked after it was initialized.
        /// </summary>
        new public double ExecuteOnWarmUpEnding()
        {
            if (dueDate == null)
            {
                VolumetricEntityElement instance = Definition as VolumetricEntityElement;
                dueDate = instance?.GetStartNodeRef() != null ? instance.GetStartNodeRef().Evaluate(this, ParentObjectRunSpace2).GetNumber() : double.NaN;
            }
            return dueDate.Value;
        }

        /// <summary>The next traveler behind on the traveler's links (NextEntityBehindOnLink); null when none is.</summary>
        new public TravelingEntity GetHasSizeExpression() => NextEntityBehind();

        /// <summary>
        /// The node of the given (zero-based) row of the traveler's sequence table: the row's
        /// sequence destination (the column a SequenceDestinationDefinition holds), found among
        /// the nodes beside the traveler; null past the rows, with no table, or when the row names
        /// no node.
        /// </summary>
        public TransferNode GetSequenceNode(int row)
        {
            global::App.Tables.Table2 table = TableRows.PrimaryTable;
            ObjectRunSpace owner = TableRows.PrimaryRunSpace;
            if (table == null || row < 0 || row >= TableRows.CountRowsOf(table, owner))
                return null;
            // The rows the traveler references, when it references some of the table's; else the table's own.
            int[] indices = TableRows.GetRowIndices(table, owner);
            int index = indices != null && row < indices.Length ? indices[row] : row;
            global::App.Model.RowCollection rows = table.GetNameStore().Rows;
            if (index < 0 || index >= rows.Count)
                return null;
            global::App.Model.TableRow tableRow = rows[index];
            foreach (global::App.Model.PropertyInstance value in tableRow)
            {
                if (value is global::App.Tables.NodeProperty node && node.GetDefinition() is global::App.Tables.SequenceDestinationDefinition)
                {
                    global::App.Elements.Element element = node.bK();
                    return element?.GetRunSpace(ParentObjectRunSpace2) as TransferNode;
                }
            }
            return null;
        }

        /// <summary>
        /// The traveler's expected operation time remaining (Sequence.ExpectedOperationTimeRemaining):
        /// the expected operation times (SequenceExpectedOperationTime) of the nodes of its sequence
        /// rows from its current job step to the last, each as the node gives it for the traveler;
        /// a row that names no node adds nothing.
        /// </summary>
        new public global::Engine.ExpressionValue ExecuteOnCreated()
        {
            double total = 0.0;
            global::App.Tables.Table2 table = TableRows.PrimaryTable;
            if (table != null)
            {
                int count = TableRows.CountRowsOf(table, TableRows.PrimaryRunSpace);
                for (int row = System.Math.Max(ExecuteOnRunInitialized(), 0); row < count; row++)
                {
                    TransferNode node = GetSequenceNode(row);
                    if (node != null)
                        total += node.MeasureLevel(this);
                }
            }
            return total;
        }

        /// <summary>True once the traveler has been destroyed, until it is initialized again.</summary>
        public bool IsDestroyed() => destroyed;

        internal override void Destroy()
        {
            destroyed = true;
            // The traveler leaves the station it is in, which admits the next one waiting to enter.
            CurrentStation()?.a(this);
            base.Destroy();
        }

        public override void Initialize(bool addToDrawnSystem, bool initializeMembersOfAgentPopulation)
        {
            destroyed = false;
            currentJobStep = -1;
            locationCostRate = 0d;
            dueDate = null;
            base.Initialize(addToDrawnSystem, initializeMembersOfAgentPopulation);
            // The traveler starts on the network and in the travel mode its definition's
            // InitialNetwork and InitialTravelMode give.
            if (Definition is VolumetricEntityElement entity)
            {
                SetCurrentNetwork(global::App.Bindings.ElementResolver.ResolveSpecificElement<global::App.Inventory.NetworkRunSpace>(this, entity.InitialCostProperty()));
                ReleaseChildrenOnRun().SetIntegerValue((int)entity.ParentCostCenterProperty().A(this, ParentObjectRunSpace2));
            }
        }

        /// <summary>Ends the transfer the traveler is in or waits for between locations.</summary>
        public void InterruptTransfer()
        {
            SetLocationState(EntityLocationTransitionState.None);
        }

        /// <summary>Puts the traveler on the link, at the given node's end of it.</summary>
        public void PlaceOnLink(LinkRuntime link, TransferNode node)
        {
            SetNewLocation(link, EntityLocationType.Link, node.Location);
            A(link);
        }

        /// <summary>Marks that the traveler turned around to go back the way it came.</summary>
        public void SetTurnedAround(bool value)
        {
            turnedAround = value;
        }

        /// <summary>True while the traveler is turned around to go back the way it came.</summary>
        public bool IsTurnedAround() => turnedAround;

        /// <summary>
        /// The traveler's network turnaround method, as the population of its kind read it from its
        /// definition (the transfer onto a link and the link choice compare it, the deadlock warning
        /// names it); its size under this name is ObjectRunSpace's, reached by a cast.
        /// </summary>
        new public Dorvetec.DorvetecEnums.NetworkTurnaroundMethod GetMinimumSize() => ((Agent2)this).GetHierarchicalDisplayName().GetTurnaroundMethod();

        /// <summary>Marks that the traveler may be transferred on (the flow leading to it is not blocked).</summary>
        public void SetReadyToTransfer(bool value)
        {
            readyToTransfer = value;
        }

        /// <summary>
        /// True once the traveler may be transferred on (SetReadyToTransfer): a traveler turned
        /// around outside its link is judged by this rather than by the link's room (the link's
        /// transfer and the transfer step's blocked check read it).
        /// </summary>
        new public bool GetNominalSize() => readyToTransfer;

        /// <summary>Marks the traveler as a piece of a flow (made by a regulator from the flow of another traveler).</summary>
        public void SetFlowPiece(bool value)
        {
            flowPiece = value;
        }

        /// <summary>The rate at which the traveler draws its flow from its donor link.</summary>
        public void SetOutflowRate(double rate)
        {
            outflowRate = rate;
        }

        /// <summary>The link whose flow fills the traveler; null when none does.</summary>
        public void AssignDonorLink(LinkRuntime link)
        {
            donorLink = link;
        }

        /// <summary>Adds a handler that hears when the traveler's volume or weight changes.</summary>
        public void AddStateChangedHandler(Action<TravelingEntity> handler)
        {
            stateChanged += handler;
        }

        public void RemoveStateChangedHandler(Action<TravelingEntity> handler)
        {
            stateChanged -= handler;
        }

        /// <summary>A parameter of the traveler's volume state changed: those listening hear that the traveler changed.</summary>
        public void FluidValueChanged(global::App.Model.StateRunSpace state, int parameterIndex)
        {
            stateChanged?.Invoke(this);
        }

        /// <summary>A parameter of the traveler's weight state changed: those listening hear that the traveler changed.</summary>
        public void WeightValueChanged(global::App.Model.StateRunSpace state, int parameterIndex)
        {
            stateChanged?.Invoke(this);
        }

        /// <summary>The traveler's volume state (a volumetric traveler has one); null when it has none.</summary>
        private global::App.Support.AccumulatedValue VolumeState()
        {
            foreach (global::App.Model.StateRunSpace state in StateRunSpaces)
            {
                if (state is global::Targets.VolumeStateRunSpace volume)
                    return volume;
            }
            return null;
        }

        /// <summary>The traveler's weight state; null when it has none.</summary>
        private global::App.Support.AccumulatedValue WeightState()
        {
            foreach (global::App.Model.StateRunSpace state in StateRunSpaces)
            {
                if (state is global::Targets.WeightStateRunSpace weight)
                    return weight;
            }
            return null;
        }

        /// <summary>The volume the traveler holds now; 0 when it has no volume.</summary>
        public double GetCurrentVolume()
        {
            global::App.Support.AccumulatedValue volume = VolumeState();
            return volume != null ? volume.ExpressionValue.GetNumber() : 0d;
        }

        /// <summary>The weight the traveler holds now; 0 when it has no weight.</summary>
        public double GetCurrentWeight()
        {
            global::App.Support.AccumulatedValue weight = WeightState();
            return weight != null ? weight.ExpressionValue.GetNumber() : 0d;
        }

        /// <summary>The rate at which volume flows into the traveler: its volume's rate while it rises, else 0.</summary>
        public double GetInflowVolumeRate()
        {
            global::App.Support.AccumulatedValue volume = VolumeState();
            return volume != null ? Math.Max(0d, volume.GetCurrentRate()) : 0d;
        }

        /// <summary>The rate at which weight flows into the traveler: its weight's rate while it rises, else 0.</summary>
        public double GetInflowWeightRate()
        {
            global::App.Support.AccumulatedValue weight = WeightState();
            return weight != null ? Math.Max(0d, weight.GetCurrentRate()) : 0d;
        }

        /// <summary>
        /// Takes up to the given volume out of the traveler (no more than it holds), its weight
        /// going with it at the traveler's density; gives the volume taken.
        /// </summary>
        public void TransferVolume(double amount, out double moved)
        {
            moved = Math.Max(0d, Math.Min(amount, GetCurrentVolume()));
            global::App.Support.AccumulatedValue volume = VolumeState();
            if (volume != null && moved > 0d)
            {
                volume.SetTotal(GetCurrentVolume() - moved);
            }
            global::App.Support.AccumulatedValue weight = WeightState();
            if (weight != null && moved > 0d)
            {
                weight.SetTotal(Math.Max(0d, GetCurrentWeight() - moved * GetDensity()));
            }
        }

        /// <summary>Takes up to the given weight out of the traveler, as the volume that weighs that much; gives the weight taken.</summary>
        public void TransferWeight(double amount, out double moved)
        {
            double density = GetDensity();
            TransferVolume(amount / density, out double movedVolume);
            moved = movedVolume * density;
        }

        #region Movement on links

        private bool atEndOfLink;
        private bool collided;
        private double collisionTime;
        private bool disengaged;
        private bool autoClearDestination;
        private bool routedOnFromNode;
        private LinkRuntime heldOnLink;

        /// <summary>Marks whether the traveler's leading edge has reached the end of its link (its movement item then waits there, unscheduled).</summary>
        public void SetAtEndOfLink(bool value)
        {
            atEndOfLink = value;
        }

        /// <summary>True while the traveler's leading edge is at the end of its link.</summary>
        public bool IsAtEndOfLink() => atEndOfLink;

        /// <summary>The traveler's wait flag, which the transporter load step passes to its primary exit.</summary>
        public bool GetWaitFlag() => waitFlag;

        /// <summary>True while the traveler is engaged to its link and moves at the link's rate (the engaged flag a conveyor's entry sets and a disengage clears).</summary>
        public bool BW() => ((ObjectRunSpace)this).IsParentCostCenterStale();

        /// <summary>True while the traveler is engaged to its link (BW).</summary>
        public bool IsEngaged => BW();

        /// <summary>True while the traveler, still on the link it was engaged to, moves on its own.</summary>
        public bool Bw() => disengaged;

        /// <summary>True while the traveler, still on the link it was engaged to, moves on its own (Bw).</summary>
        public bool IsDisengaged => Bw();

        /// <summary>The traveler has been let go by the object it was engaged to: it no longer counts as disengaged from it.</summary>
        public void OnDisengageFromObject()
        {
            disengaged = false;
        }

        /// <summary>True while the traveler has stopped against the one ahead of it or against the end of its link.</summary>
        public bool HasCollided() => collided;

        /// <summary>The time the traveler last stopped or went on again (see HasCollided).</summary>
        public double CollisionTime() => collisionTime;

        /// <summary>The traveler stops on the link: against the one ahead of it, or against its end.</summary>
        public void StopOnLink(LinkRuntime link)
        {
            collided = true;
            collisionTime = this.GetTimeSource().d();
            ((Agent2)this).IsReportable().SetVelocity(0d);
            (link ?? bj())?.FireOnCollided(this);
        }

        /// <summary>The traveler goes on after a stop: at its link's rate while engaged to it, else at its desired speed.</summary>
        public void ResumeOnLink(LinkRuntime link)
        {
            collided = false;
            collisionTime = this.GetTimeSource().d();
            LinkRuntime current = link ?? bj();
            ((Agent2)this).IsReportable().SetVelocity(BW() && current != null ? current.GetHierarchicalDisplayName().GetRate() : GetDesiredSpeed());
            current?.FireOnCollisionCleared(this);
        }

        /// <summary>The link's rate stayed as it was: a traveler stopped on the way (not at the link's end) may go on.</summary>
        public void OnLinkRateUnchanged()
        {
            if (HasCollided() && !IsAtEndOfLink())
            {
                ResumeOnLink(bj());
            }
        }

        /// <summary>The traveler waits at the end of the link until it is sent on (see ReleaseFromLinkEnd).</summary>
        public void HoldAtLinkEnd(LinkRuntime link)
        {
            heldOnLink = link;
            ((Agent2)this).IsReportable().SetVelocity(0d);
        }

        /// <summary>The way ahead on the link has cleared: a traveler waiting on it (see HoldAtLinkEnd) goes on.</summary>
        public void ReleaseFromLinkEnd(LinkRuntime link)
        {
            if (heldOnLink == link)
            {
                heldOnLink = null;
                ((Agent2)this).IsReportable().SetVelocity(BW() ? link.GetHierarchicalDisplayName().GetRate() : GetDesiredSpeed());
                RescheduleHeadCrossing();
            }
        }

        /// <summary>Takes the traveler off the link it has reached the end of (the end-of-link transfer unhooks it first).</summary>
        public void TakeOffLink(LinkRuntime link)
        {
            link?.FinishLinkExit(this);
        }

        /// <summary>The traveler's movement changed: its leading edge's crossing on its head link is scheduled again.</summary>
        public void RescheduleHeadCrossing()
        {
            bj()?.AdvanceHead();
        }

        /// <summary>The traveler's movement changed: its trailing edge's crossing on its tail link (when another than the head's) is scheduled again.</summary>
        public void RescheduleTailCrossing()
        {
            LinkRuntime tail = GetTailLink();
            if (tail != null && tail != bj())
            {
                tail.AdvanceHead();
            }
        }

        /// <summary>The traveler's tail has moved onto the next link it lies on: its crossing there is scheduled.</summary>
        public void ScheduleTailCrossing()
        {
            GetTailLink()?.AdvanceHead();
        }

        /// <summary>The traveler's movement state takes up the changed link rate or position.</summary>
        public void TouchMovement()
        {
            ((Agent2)this).IsReportable().Touch();
        }

        /// <summary>True while the traveler moves (its velocity is not zero): only then is a crossing scheduled for it.</summary>
        public bool IsMoving() => ((Agent2)this).IsReportable().GetVelocity() != 0d;

        /// <summary>The traveler turns around at its node to go back the way it came, as its turnaround method asks.</summary>
        public void TurnAround()
        {
            SetTurnedAround(true);
        }

        /// <summary>The distance the given edge of the traveler still has to go on its link before it crosses the link's end.</summary>
        public double GetDistanceToLinkEnd(TravelerEdgeType edge)
        {
            double position = ((Agent2)this).IsReportable().Level();
            if (edge == TravelerEdgeType.LeadingEdge)
            {
                return ((ObjectRunSpace)bj()).GetMaximumSize() - position;
            }
            LinkRuntime tail = GetTailLink();
            if (tail == null || tail == bj())
            {
                return ((ObjectRunSpace)bj()).GetMaximumSize() - position + ((ObjectRunSpace)this).GetMaximumSize();
            }
            return ((ObjectRunSpace)this).GetMaximumSize() - position;
        }

        /// <summary>The length of the traveler that lies on links behind its head link: its length less the distance its head is into the head link; 0 when it all lies on the head link.</summary>
        public double GetLengthBehindHeadLink()
        {
            return Math.Max(0d, ((ObjectRunSpace)this).GetMaximumSize() - ((Agent2)this).IsReportable().Level());
        }

        /// <summary>The next traveler ahead on the traveler's links; null when none is.</summary>
        public TravelingEntity NextEntityAhead()
        {
            for (global::App.FunctionBases.QueueItem<EdgeNode> item = GetIsInitialized().g(); item != null; item = item.g())
            {
                EdgeNode edge = item.E();
                if (edge != null && edge.GetEntity() != this && edge.GetEdgeType() == TravelerEdgeType.LeadingEdge)
                    return edge.GetEntity();
            }
            return null;
        }

        /// <summary>The next traveler behind on the traveler's links; null when none is.</summary>
        private TravelingEntity NextEntityBehind()
        {
            for (global::App.FunctionBases.QueueItem<EdgeNode> item = ApplyPendingCostTransfers().GetPrevious(); item != null; item = item.GetPrevious())
            {
                EdgeNode edge = item.E();
                if (edge != null && edge.GetEntity() != this && edge.GetEdgeType() == TravelerEdgeType.LeadingEdge)
                    return edge.GetEntity();
            }
            return null;
        }

        /// <summary>The gap between the traveler's leading edge and the trailing edge of the next traveler ahead on the same link; NaN when none is.</summary>
        public double GetGapAhead()
        {
            TravelingEntity ahead = NextEntityAhead();
            if (ahead == null || ahead.bj() != bj())
                return double.NaN;
            return ((Agent2)ahead).IsReportable().Level() - ((ObjectRunSpace)ahead).GetMaximumSize() - ((Agent2)this).IsReportable().Level();
        }

        /// <summary>The gap between the traveler's trailing edge and the leading edge of the next traveler behind on the same link; NaN when none is.</summary>
        public double GetGapBehind()
        {
            TravelingEntity behind = NextEntityBehind();
            if (behind == null || behind.bj() != bj())
                return double.NaN;
            return ((Agent2)this).IsReportable().Level() - ((ObjectRunSpace)this).GetMaximumSize() - ((Agent2)behind).IsReportable().Level();
        }

        /// <summary>Sets whether the traveler's destination is cleared when it visits another node than it (the set-destination step's auto-clear).</summary>
        public void SetAutoClearDestination(bool value)
        {
            autoClearDestination = value;
        }

        /// <summary>True when the traveler's destination is cleared as it visits another node (see SetAutoClearDestination).</summary>
        public bool GetAutoClearDestination() => autoClearDestination;

        /// <summary>Marks that a transporter's rider, unloaded at a node that routes it, is routed on from there.</summary>
        public void SetRoutedOnFromNode(bool value)
        {
            routedOnFromNode = value;
        }

        /// <summary>The traveler is at the node: it occupies it.</summary>
        public void OccupyNode(TransferNode node)
        {
            if (!nodeQueue.Contains(node))
            {
                nodeQueue.Add(node);
                node.ComputeReverseDistance(this);
            }
        }

        /// <summary>The traveler's tail has left the node: it no longer occupies it.</summary>
        public void LeaveNode(TransferNode node)
        {
            if (nodeQueue.Remove(node))
            {
                node.RecordExit(this, IsAdmittedRegardlessOfCapacity());
                node.FireOnExited(this);
            }
        }

        /// <summary>The traveler leaves its location on the network: off every link it lies on, out of the nodes it occupies.</summary>
        public void LeaveNetwork()
        {
            while (linkList.Count > 0)
            {
                LinkRuntime link = linkList[linkList.Count - 1];
                link.FinishLinkExit(this);
                linkList.Remove(link);
            }
            nodeQueue.Clear();
        }

        /// <summary>The traveler is now in free space: its link movement flags are cleared.</summary>
        public void ClearLinkMovementFlags()
        {
            atEndOfLink = false;
            collided = false;
            heldOnLink = null;
            turnedAround = false;
            routedOnFromNode = false;
        }

        /// <summary>True while the traveler is a volumetric one (its definition gives it volume, weight and a density): a flow entity whose volume counts on links.</summary>
        public bool IsVolumetric() => Definition is VolumetricEntityElement;

        /// <summary>True when the traveler's flow is held back by a link's cross-section (a volumetric traveler, see IsVolumetric).</summary>
        public bool IsHeldByLinkCrossSection() => IsVolumetric();

        /// <summary>The rate at which the traveler's flow leaves it.</summary>
        public double GetOutflowRate() => outflowRate;

        /// <summary>The share of the link's cross-section the traveler's flow fills: all of it.</summary>
        public double GetCrossSectionShare() => 1d;

        /// <summary>True while the traveler is a piece of a flow (SetFlowPiece): it keeps its link's transfer blocked and waits for the piece ahead at the link's end.</summary>
        public bool IsFlowPiece() => flowPiece;

        /// <summary>True once the traveler may be transferred on (SetReadyToTransfer).</summary>
        public bool IsReadyToTransfer() => readyToTransfer;

        /// <summary>The link whose flow fills the traveler (AssignDonorLink); null when none does.</summary>
        public LinkRuntime bM() => donorLink;

        /// <summary>The connector link the traveler's flow comes by (its donor link, bM); null when none.</summary>
        public LinkRuntime bl() => donorLink;

        /// <summary>
        /// True when the traveler may enter the given object (the object a node's input belongs to,
        /// a transporter to ride, a touchpoint): as its population read the entity's
        /// CanTransferInAndOutOfObjects ("CanEnterObjects") setting; always when there is no object.
        /// </summary>
        public bool CanEnterObject(ObjectRunSpace target)
        {
            return target == null || ((Agent2)this).GetHierarchicalDisplayName().GetNetworkEnabled();
        }

        /// <summary>True when the traveler is not drawn while it holds nothing off the links: a volumetric (flow) traveler.</summary>
        public bool IsHidden() => IsVolumetric();

        /// <summary>The traveler's runtime data, as the API's entity data.</summary>
        public GalteZa.IEntityRuntimeData GetEntityRuntimeData() => ((global::App.Elements.ElementRunSpace)this).GetElementData() as GalteZa.IEntityRuntimeData;

        protected override GalteZa.IElementData CreateElementData()
        {
            return new global::App.Elements.EntityRuntimeData(this);
        }

        /// <summary>
        /// Adds the points of the traveler's body along the links it lies on: its front edge, each
        /// node between two of its links, its back edge. Adds none while it lies on one link at most.
        /// </summary>
        public void AddSegmentLocations(List<Location2> locations)
        {
            if (linkList.Count < 2)
                return;
            locations.Add(FrontEdgeLocation);
            for (int i = 0; i < linkList.Count - 1; i++)
            {
                LinkRuntime ahead = linkList[i];
                LinkRuntime behind = linkList[i + 1];
                TransferNode joint = ahead.StartNode() == behind.EndNode() || ahead.StartNode() == behind.StartNode() ? ahead.StartNode() : ahead.EndNode();
                locations.Add(joint.Location);
            }
            locations.Add(BackEdgeLocation);
        }

        /// <summary>The points of the traveler's body along its links (AddSegmentLocations), each moved by the offset; none while it lies on one link at most.</summary>
        public Location2[] GetSegmentLocations(global::App.Memory.DoubleVector3 offset)
        {
            List<Location2> points = new List<Location2>();
            AddSegmentLocations(points);
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = points[i] + offset;
            }
            return points.ToArray();
        }

        /// <summary>The container the traveler is in (CurrentContainer), the location object it leaves when it enters a station; null when it is in none.</summary>
        public global::App.Storage.ContainerRunSpace CurrentLocationObject() => CurrentContainer();

        #endregion

        #region Flow into and out of the traveler

        private global::App.Model.DonorLink flowDonor;
        private global::App.Model.ReceiverLink flowReceiver;
        private double inflowRate;

        /// <summary>The volume inflow rate the container holding the traveler lets it take (g); infinity when it sets none.</summary>
        private double primaryInflowLimit = double.PositiveInfinity;

        /// <summary>The weight inflow rate the container holding the traveler lets it take (H); infinity when it sets none.</summary>
        private double secondaryInflowLimit = double.PositiveInfinity;

        /// <summary>The volume flowing in per unit of time, as the containers' limits let it.</summary>
        private double EffectiveInflowRate()
        {
            return Math.Min(inflowRate, Math.Min(primaryInflowLimit, secondaryInflowLimit / GetDensity()));
        }

        /// <summary>The traveler's volume, and its weight with it, change at the rate flowing in less the rate flowing out.</summary>
        private void UpdateFlowRates()
        {
            double rate = EffectiveInflowRate() - outflowRate;
            global::App.Support.AccumulatedValue volume = VolumeState();
            if (volume != null)
                volume.SetRate(rate);
            global::App.Support.AccumulatedValue weight = WeightState();
            if (weight != null)
                weight.SetRate(rate * GetDensity());
        }

        /// <summary>The traveler's flow leaves it through the given donor link.</summary>
        public void SetFlowDonor(global::App.Model.DonorLink donor)
        {
            flowDonor = donor;
        }

        /// <summary>The donor link's rate changed: the traveler's volume follows it.</summary>
        public void OnDonorRateChanged(global::App.Model.DonorLink donor)
        {
            UpdateFlowRates();
        }

        /// <summary>The donor link's constraint changed: the traveler's volume follows it.</summary>
        public void OnDonorConstraintChanged(global::App.Model.DonorLink donor)
        {
            UpdateFlowRates();
        }

        /// <summary>The donor link is released: no flow leaves the traveler through it.</summary>
        public void ReleaseFlowDonor(global::App.Model.DonorLink donor)
        {
            if (flowDonor == donor)
            {
                flowDonor = null;
                outflowRate = 0d;
                UpdateFlowRates();
            }
        }

        /// <summary>The traveler is filled through the given receiver link.</summary>
        public void SetFlowReceiver(global::App.Model.ReceiverLink receiver)
        {
            flowReceiver = receiver;
        }

        /// <summary>Sets the rate flowing into the traveler through the receiver link; true when it changed.</summary>
        public bool SetReceiverInflowRate(global::App.Model.ReceiverLink receiver, double rate)
        {
            if (inflowRate == rate)
                return false;
            inflowRate = rate;
            return true;
        }

        /// <summary>The receiver link's rate changed: the traveler's volume follows it.</summary>
        public void OnReceiverRateChanged(global::App.Model.ReceiverLink receiver)
        {
            UpdateFlowRates();
        }

        /// <summary>The receiver link's starvation changed: the traveler's volume follows it.</summary>
        public void OnReceiverStarvationChanged(global::App.Model.ReceiverLink receiver)
        {
            UpdateFlowRates();
        }

        /// <summary>The receiver link is released: nothing flows into the traveler through it.</summary>
        public void ReleaseFlowReceiver(global::App.Model.ReceiverLink receiver)
        {
            if (flowReceiver == receiver)
            {
                flowReceiver = null;
                inflowRate = 0d;
                UpdateFlowRates();
            }
        }

        /// <summary>The receiver link filling the traveler; null when none does.</summary>
        public global::App.Model.ReceiverLink GetFlowReceiver() => flowReceiver;

        /// <summary>True while a receiver link fills the traveler.</summary>
        public bool HasFlowReceiver() => flowReceiver != null;

        /// <summary>True while the receiver link filling the traveler is active.</summary>
        public bool IsFlowReceiverActive() => flowReceiver != null && flowReceiver.HasConstraint();

        /// <summary>The volume still to flow into the traveler per unit of time (its inflow rate).</summary>
        public double GetPendingVolume() => GetInflowVolumeRate();

        /// <summary>The volume inflow rate the traveler asks for (a container shares its room out by it).</summary>
        public double GetInflowRate() => inflowRate;

        /// <summary>The weight inflow rate the traveler asks for.</summary>
        public double GetRequestedWeightInflowRate() => inflowRate * GetDensity();

        /// <summary>The container lets the traveler take volume at no more than the given rate.</summary>
        public void SetVolumeInflowLimit(double rate)
        {
            primaryInflowLimit = rate;
            UpdateFlowRates();
        }

        /// <summary>The container lets the traveler take weight at no more than the given rate.</summary>
        public void SetWeightInflowLimit(double rate)
        {
            secondaryInflowLimit = rate;
            UpdateFlowRates();
        }

        /// <summary>The container no longer limits the traveler's volume inflow.</summary>
        public void ClearVolumeInflowLimit()
        {
            primaryInflowLimit = double.PositiveInfinity;
            UpdateFlowRates();
        }

        /// <summary>The container no longer limits the traveler's weight inflow.</summary>
        public void ClearWeightInflowLimit()
        {
            secondaryInflowLimit = double.PositiveInfinity;
            UpdateFlowRates();
        }

        /// <summary>The volume inflow rate the traveler takes, as the container's limits let it.</summary>
        public double GetEffectiveVolumeInflowRate() => EffectiveInflowRate();

        /// <summary>The weight inflow rate the traveler takes, as the container's limits let it.</summary>
        public double GetEffectiveWeightInflowRate() => EffectiveInflowRate() * GetDensity();

        /// <summary>The rate at which volume flows out of the traveler: its volume's rate while it falls, else 0.</summary>
        public double GetVolumeOutflowRate()
        {
            global::App.Support.AccumulatedValue volume = VolumeState();
            return volume != null ? Math.Max(0d, -volume.GetCurrentRate()) : 0d;
        }

        /// <summary>The rate at which weight flows out of the traveler: its weight's rate while it falls, else 0.</summary>
        public double GetWeightOutflowRate()
        {
            global::App.Support.AccumulatedValue weight = WeightState();
            return weight != null ? Math.Max(0d, -weight.GetCurrentRate()) : 0d;
        }

        /// <summary>The traveler's filling is committed: its volume and weight start a new segment from where they stand.</summary>
        public void CommitFilling()
        {
            VolumeState()?.RebaseState();
            WeightState()?.RebaseState();
        }

        /// <summary>True when, its filling committed, the traveler is a flow piece left empty (to be destroyed).</summary>
        public bool IsEmptyFlowPiece() => flowPiece && GetCurrentVolume() <= 0d;

        #endregion

        /// <summary>Tells which link a traveler entered or left.</summary>
        public sealed class LinkEventArgs : EventArgs
        {
            public LinkEventArgs(TravelingEntity entity, LinkRuntime link)
            {
                Entity = entity;
                Link = link;
            }

            public TravelingEntity Entity { get; }

            public LinkRuntime Link { get; }

            public LinkRuntime GetLink() => Link;
        }

        /// <summary>A rider of this traveler entered a station; a plain traveler carries no riders and does nothing.</summary>
        internal virtual void NotifyEntityEnteredStation(TravelingEntity entity, Station2 station)
        {
        }

        internal virtual void NotifyEntityExitedStation(TravelingEntity entity, Station2 station)
        {
        }

        internal virtual void NotifyEntityTransferredBackIntoCurrentStation(TravelingEntity entity, Station2 station)
        {
        }
    }
}

namespace App.Elements
{
    using App.Containers;
    using GalteZa;

    /// <summary>
    /// The runtime data of a traveling entity: an agent's, and the network the entity is on.
    /// </summary>
    internal class EntityRuntimeData : AgentRuntimeData, IEntityRuntimeData
    {
        private readonly TravelingEntity entity;

        public EntityRuntimeData(TravelingEntity entity) : base(entity)
        {
            this.entity = entity;
        }

        public INetworkRuntimeData CurrentNetwork => entity.RaiseInitialized()?.af();
    }
}
