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
        private global::App.Expressions2.ProcessingSegment processingSegment;
        private global::App.Transporters.TransporterRunSpace reservedTransporter;
        private global::App.Storage.RouterRunSpace currentRouter;
        private readonly global::App.FunctionBases.QueueItem<EdgeNode> leadingEdgeItem = new global::App.FunctionBases.QueueItem<EdgeNode>();
        private readonly global::App.FunctionBases.QueueItem<EdgeNode> trailingEdgeItem = new global::App.FunctionBases.QueueItem<EdgeNode>();

        public TravelingEntity(ObjectRunSpace parentObject, SimulationRun run, AttachedObjectType instance, RunSpaceManager manager)
            : base(parentObject, run, instance, manager)
        {
            leadingEdgeItem.A(new EdgeNode(this, TravelerEdgeType.LeadingEdge));
            trailingEdgeItem.A(new EdgeNode(this, TravelerEdgeType.TrailingEdge));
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

        public override void SetNewLocation(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location)
        {
            currentLocationType = newLocationType;
            base.SetNewLocation(parent, newLocationType, location);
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
        public QueueState<TravelingEntity> au() => (QueueState<TravelingEntity>)StateRunSpaces[10];

        /// <summary>The traveler's batch members queue (au), under the name the unbatch step reads it by.</summary>
        new public QueueState<TravelingEntity> GetElementData() => au();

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

        public double br() => GetDensity();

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
        public void A(Action<TravelingEntity> handler)
        {
            destinationChanged += handler;
        }

        public void a(Action<TravelingEntity> handler)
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
                linkList.Insert(0, link);
            }
            linkChanged?.Invoke(this, new LinkEventArgs(this, link));
        }

        /// <summary>
        /// The traveler's tail has left the link: it no longer lies on it, and when its head was on
        /// it too, it is on no link now (the link is its previous one).
        /// </summary>
        public void a(LinkRuntime link)
        {
            linkList.Remove(link);
            if (currentLink == link)
            {
                previousLink = link;
                currentLink = null;
            }
        }

        /// <summary>Adds a handler that hears when the traveler moves onto another link.</summary>
        public void A(EventHandler<LinkEventArgs> handler)
        {
            linkChanged += handler;
        }

        public void a(EventHandler<LinkEventArgs> handler)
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
        public TransferNode bJ() => previousNode;

        /// <summary>The tracer that follows this traveler along its planned path.</summary>
        public LinkDirectionTracer TraversalHandler { get; set; }

        /// <summary>The station the traveler is in; null when it is in none.</summary>
        public Station2 CurrentStation()
        {
            return currentStation;
        }

        public void SetCurrentStation(Station2 station)
        {
            currentStation = station;
        }

        public Station2 bH() => CurrentStation();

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
        public void A(global::App.Transporters.TransporterRunSpace transporter)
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

        public void A(global::App.Storage.RouterRunSpace router)
        {
            currentRouter = router;
        }

        /// <summary>A station turned the traveler away: it is the last station the traveler balked at entering.</summary>
        public void OnBalked(Station2 station)
        {
            lastStationBalked = station;
        }

        public Station2 bh() => lastStationBalked;

        /// <summary>The traveler left a station's queue before its turn: it is the last station it reneged from.</summary>
        public void OnReneged(Station2 station)
        {
            lastStationReneged = station;
        }

        public Station2 bI() => lastStationReneged;

        /// <summary>The container the traveler is in; null when it is in none.</summary>
        public global::App.Storage.ContainerRunSpace bg() => currentContainer;

        public void A(global::App.Storage.ContainerRunSpace container)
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
        public bool bb() => loadingOntoTransporter;

        public void i(bool value)
        {
            loadingOntoTransporter = value;
        }

        /// <summary>True from the start of unloading from a transporter until the traveler has left its ride station.</summary>
        public bool bC() => unloadingFromTransporter;

        /// <summary>True while the rider is already unloading (bC), so a drop-off choice passes it over, as the drop-off step and the riders-to-drop-off count do.</summary>
        public bool IsSkipped() => bC();

        public void J(bool value)
        {
            unloadingFromTransporter = value;
        }

        /// <summary>
        /// True while the traveler, routed into a node's input logic, counts among those routed in to
        /// enter; the node sets it on the traveler's input entry and clears it on its exit.
        /// </summary>
        public bool bA() => routingInToEnter;

        public void H(bool value)
        {
            routingInToEnter = value;
        }

        /// <summary>
        /// Marks that a node admits the traveler whatever its capacity (the node's forward-distance
        /// expression was above zero for it); the node keeps such a traveler among its uncounted occupants.
        /// </summary>
        public void g(bool value)
        {
            admittedRegardlessOfCapacity = value;
        }

        /// <summary>True when the node the traveler enters admits it whatever its capacity (see g).</summary>
        public bool Bz() => admittedRegardlessOfCapacity;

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

        public EntityLocationTransitionState bG() => LocationState();

        public void A(EntityLocationTransitionState state) => SetLocationState(state);

        /// <summary>The link the traveler was on before its current one; null while it has been on one link at most.</summary>
        public LinkRuntime PreviousLink() => previousLink;

        public LinkRuntime bL() => PreviousLink();

        /// <summary>
        /// The link the traveler's tail is on: the last of the links it lies on; null when it lies
        /// on none (its head link then holds all of it).
        /// </summary>
        public LinkRuntime GetTailLink()
        {
            return linkList.Count > 0 ? linkList[linkList.Count - 1] : null;
        }

        /// <summary>The traveler's trailing link (TrailingLink): its tail link.</summary>
        public LinkRuntime bK() => GetTailLink();

        /// <summary>True while the traveler is in the parking station of a node.</summary>
        public bool IsParked()
        {
            return currentStation != null && currentStation.ParentObjectRunSpace2 is TransferNode node && ReferenceEquals(node.IsReportable(), currentStation);
        }

        public bool bm() => IsParked();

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

        /// <summary>True once the traveler has been destroyed, until it is initialized again.</summary>
        public bool IsDestroyed() => destroyed;

        internal override void Destroy()
        {
            destroyed = true;
            base.Destroy();
        }

        public override void Initialize(bool addToDrawnSystem, bool initializeMembersOfAgentPopulation)
        {
            destroyed = false;
            currentJobStep = -1;
            base.Initialize(addToDrawnSystem, initializeMembersOfAgentPopulation);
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

        public void A(LinkRuntime link, TransferNode node) => PlaceOnLink(link, node);

        /// <summary>Marks that the traveler turned around to go back the way it came.</summary>
        public void SetTurnedAround(bool value)
        {
            turnedAround = value;
        }

        public void f(bool value) => SetTurnedAround(value);

        /// <summary>True while the traveler is turned around to go back the way it came.</summary>
        public bool By() => turnedAround;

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
