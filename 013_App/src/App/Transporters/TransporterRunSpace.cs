/*
 * Holds the run-time state of one transporter in a simulation. It counts riders being loaded and
 * unloaded, keeps a reserved-rider count, and runs the transporter's interface processes for each
 * rider. StartLoading and StartUnloading flag the rider, raise a counter, and fire the loading or
 * unloading process. They then either transfer the rider at once or schedule the transfer after
 * its delay. The scheduled handler goes ahead only while the TransferToken is still scheduled.
 * Loading ends when the rider enters the ride station, unloading when it exits, and a rider
 * transferred back into the station undoes whichever was in progress.
 */
using System;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Dorvetec;
using Targets;

namespace App.Transporters
{
    internal class TransporterRunSpace : TravelingEntity
    {
        /// <summary>
        /// Riders started by StartLoading that have not yet entered the ride station. Also lowered
        /// through GetHierarchicalDisplayName, which TransferToken calls for a changed rider on a
        /// pending load.
        /// </summary>
        private int numberRidersLoading;
        private readonly BreakpointHandler loadingHandler;
        /// <summary>
        /// Riders started by StartUnloading that have not yet left the ride station. Lowered in
        /// NotifyEntityExitedStation or when a rider is transferred back.
        /// </summary>
        private int numberRidersUnloading;
        private readonly BreakpointHandler unloadingHandler;
        private readonly EventHandler<EventFiredArgs> riderUnloadedHandler;
        /// <summary>
        /// Read by the RideStationLoad and RideStationOverload functions, and reset to zero in
        /// Initialize.
        /// </summary>
        public int ReservedRiders;
        private ProcessFlow reservationAcceptedProcess;
        private ProcessFlow evaluatingReservationProcess;
        private ProcessFlow evaluatingPickupProcess;
        private ProcessFlow riderLoadingProcess;
        private ProcessFlow riderUnloadingProcess;
        private ProcessFlow riderLoadedProcess;
        private ProcessFlow riderUnloadedProcess;

        // Instance Constructor
        public TransporterRunSpace (ObjectRunSpace parentObject, SimulationRun run, TransporterInstance instance, RunSpaceManager manager) : base(parentObject, run, instance, manager)
        {
            this.loadingHandler = new BreakpointHandler(this.OnLoadingDelayElapsed);
            // OnRiderLoaded is attached to the ride station's entry tracker unless the
            // OnRiderLoaded process's EntryLink().A already returns that same tracker for this run
            // space.
            if (!ReferenceEquals((Definition.definition as FacilityModel).GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderLoaded).EntryLink().A((IRunSpaceContext)null, this), this.IsReportable().EntryTracker()))
                this.IsReportable().EntryTracker().A(new EventHandler<EventFiredArgs>(this.OnRiderLoaded));
            this.unloadingHandler = new BreakpointHandler(this.OnUnloadingDelayElapsed);
            // One delegate is reused for every rider. BeginUnloading attaches it to the rider and
            // OnRiderUnloaded detaches it.
            this.riderUnloadedHandler = this.OnRiderUnloaded;
        }

        /// <summary>
        /// Index 1 is the ride station, the same position TransporterDefinition.QualifiedName reads
        /// its StationElement from.
        /// </summary>
        public new Station2 IsReportable() => (Station2)ElementRunSpaces[1];

        /// <summary>The ride station's capacity and its riders: the free seats are the one less the other.</summary>
        public App.Expressions3.IntegerCell GetRideCapacity() => IsReportable().CapacityCounter();

        /// <summary>
        /// Riders currently in the ride station's entry queue.
        /// </summary>
        public int GetRiderCount() => IsReportable().EntryQueue().NumberInQueue;

        // =================================================================================================
        public new int GetRunSpaceContext() => numberRidersLoading;
        // ---
        public void StartLoading (TokenRunSpace token, TransferToken transfer)
        {
            // Before the count rises, the rider is marked waiting to enter the station, flagged as
            // loading, and tied to this transporter. NotifyEntityEnteredStation or
            // NotifyEntityTransferredBackIntoCurrentStation clears these again.
            transfer.GetAssociatedRunSpace().SetLocationState(EntityLocationTransitionState.WaitingToTransferToStation);
            transfer.GetAssociatedRunSpace().SetLoadingOntoTransporter(true);
            transfer.GetAssociatedRunSpace().ReserveTransporter(this);
            numberRidersLoading++;
            ((ElementRunSpace)this.ParentObjectRunSpace2).GetRunSpaceContext().LogResourceAllocation(this, transfer.GetAssociatedRunSpace(), token.GetEntity()?.C() ?? 0);
            this.FireRiderLoading(transfer.GetAssociatedRunSpace());
            // A delay of zero or less loads at once. A positive delay no larger than
            // double.Epsilon is queued through D with no due time. A larger delay falls due at
            // GetTimeSource().d() plus the delay, for example 10 + 2.5 = 12.5. The item is also
            // registered with the token, which removes it again when it fires.
            if (transfer.GetDelay() > 0d)
            {
                ScheduledItem item = ((ElementRunSpace)this).GetRunSpaceContext().GetModelRecord().A();
                item.Handler(this.loadingHandler);
                item.State(transfer);
                transfer.GetTokenRunSpace().AddScheduledItem(item);
                if (transfer.GetDelay() > double.Epsilon)
                {
                    item.DueTime(this.GetTimeSource().d() + transfer.GetDelay());
                    this.GetTimeSource().A(item);
                }
                else this.GetTimeSource().D(item);
            }
            else this.BeginLoading(transfer);
        }
        /// <summary>
        /// When isScheduled has been cleared, as TransferToken.OnRiderChanged does, the load is
        /// dropped and only the token is pooled.
        /// </summary>
        private void OnLoadingDelayElapsed (ScheduledItem item)
        {
            var transfer = item.State() as TransferToken;
            transfer.GetTokenRunSpace().RemoveScheduledItem(item);
            if (transfer.IsScheduled())
            {
                this.BeginLoading(transfer);
                return;
            }
            transfer.ReturnToPool();
        }
        /// <summary>
        /// The rider is handed to the ride station. The loading counter falls later, when the
        /// station reports the entry through NotifyEntityEnteredStation.
        /// </summary>
        private void BeginLoading (TransferToken transfer)
        {
            this.IsReportable().AcceptEntity(transfer.GetAssociatedRunSpace(), transfer.GetTokenRunSpace());
            transfer.ReturnToPool();
        }
        /// <summary>
        /// Runs the OnRiderLoaded process for the rider the entry tracker reports.
        /// </summary>
        private void OnRiderLoaded (object sender, EventFiredArgs args)
        {
            var rider = args.AssociatedRunSpace() as TravelingEntity;
            this.FireRiderLoaded(rider);
        }
        internal override void NotifyEntityEnteredStation (TravelingEntity entity, Station2 station)
        {
            // Only the ride station matters here. Every rider entering it loses its reservation
            // and has its release logged, but the loading counter falls only for riders still
            // flagged as loading.
            if (ReferenceEquals(station, IsReportable()))
            {
                entity.ReserveTransporter((TransporterRunSpace)null);
                if (entity.IsLoadingOntoTransporter())
                {
                    entity.SetLoadingOntoTransporter(false);
                    numberRidersLoading--;
                }
                ((ElementRunSpace)ParentObjectRunSpace2).GetRunSpaceContext().LogResourceRelease(this, entity);
            }
        }

        // =================================================================================================
        public new void GetHierarchicalDisplayName () => numberRidersLoading--;
        /// <summary>
        /// Riders between StartUnloading and leaving the ride station.
        /// </summary>
        public new int GetNameWithDisplay() => numberRidersUnloading;
        // ---
        public void StartUnloading (TransferToken transfer)
        {
            // The destination is set before the unloading flag, and the node-side transfer state
            // is used here rather than the station-side one used in StartLoading.
            transfer.GetAssociatedRunSpace().DestinationNode = transfer.GetDestination();
            transfer.GetAssociatedRunSpace().SetLocationState(EntityLocationTransitionState.WaitingToTransferToNode);
            transfer.GetAssociatedRunSpace().SetUnloadingFromTransporter(true);
            numberRidersUnloading++;
            ((ElementRunSpace)this.ParentObjectRunSpace2).GetRunSpaceContext().LogTokenStart(this, transfer.GetAssociatedRunSpace());
            this.FireRiderUnloading(transfer.GetAssociatedRunSpace());
            // Handles the delay in the same three ways as StartLoading.
            if (transfer.GetDelay() > 0d)
            {
                ScheduledItem item = ((ElementRunSpace)this).GetRunSpaceContext().GetModelRecord().A();
                item.Handler(this.unloadingHandler);
                item.State(transfer);
                transfer.GetTokenRunSpace().AddScheduledItem(item);
                if (transfer.GetDelay() > double.Epsilon)
                {
                    item.DueTime(this.GetTimeSource().d() + transfer.GetDelay());
                    this.GetTimeSource().A(item);
                }
                else this.GetTimeSource().D(item);
            }
            else this.BeginUnloading(transfer);
        }
        /// <summary>
        /// When isScheduled was cleared before the delay ended, the unload is dropped and only the
        /// token is pooled.
        /// </summary>
        private void OnUnloadingDelayElapsed (ScheduledItem item)
        {
            var transfer = item.State() as TransferToken;
            transfer.GetTokenRunSpace().RemoveScheduledItem(item);
            if (transfer.IsScheduled())
            {
                this.BeginUnloading(transfer);
                return;
            }
            transfer.ReturnToPool();
        }
        private void BeginUnloading (TransferToken transfer)
        {
            ((ElementRunSpace)this.ParentObjectRunSpace2).GetRunSpaceContext().LogTokenAllocation(this, transfer.GetAssociatedRunSpace());
            // Watches the rider until OnRiderUnloaded removes the handler, so the unloaded process
            // fires once per unload.
            transfer.GetAssociatedRunSpace().GetHierarchicalDisplayName().A(riderUnloadedHandler);
            // When the destination reports NeedsDefaultCostCenter and the rider may enter the
            // object from IsTracked().A(), the rider leaves through that node and is routed on
            // from it. Otherwise the node accepts the rider directly.
            if (transfer.GetDestination().NeedsDefaultCostCenter() && transfer.GetAssociatedRunSpace().CanEnterObject(transfer.GetDestination().IsTracked().A()))
            {
                transfer.GetAssociatedRunSpace().OutgoingNode = transfer.GetDestination();
                transfer.GetAssociatedRunSpace().SetRoutedOnFromNode(true);
                transfer.GetDestination().RouteEntity(transfer.GetTokenRunSpace(), transfer.GetAssociatedRunSpace(), null);
            }
            else
            {
                transfer.GetDestination().AcceptEntity(transfer.GetAssociatedRunSpace(), transfer.GetTokenRunSpace());
            }
            transfer.ReturnToPool();
        }
        private void OnRiderUnloaded (object sender, EventFiredArgs args)
        {
            var rider = args.AssociatedRunSpace() as TravelingEntity;
            rider.GetHierarchicalDisplayName().a(this.riderUnloadedHandler);
            this.FireRiderUnloaded(rider);
        }
        internal override void NotifyEntityExitedStation (TravelingEntity entity, Station2 station)
        {
            // Only riders leaving the ride station with the unloading flag set end an unload. Each
            // of them lowers the counter once and logs the token stop.
            if (ReferenceEquals(station, this.IsReportable()) && entity.IsUnloadingFromTransporter())
            {
                entity.SetUnloadingFromTransporter(false);
                numberRidersUnloading--;
                ((ElementRunSpace)this.ParentObjectRunSpace2).GetRunSpaceContext().LogTokenStop(this, entity);
            }
        }
        /// <summary>
        /// A target naming an entity matches this transporter itself. If that entity is an
        /// agent-population static parent, it matches instead the object returned by
        /// ((Agent2)this).GetHierarchicalDisplayName().A(). A target with group members is
        /// enumerated for the rider through a pooled proxy, and it matches when any transporter in
        /// the group is that same object. Any other target returns false.
        /// </summary>
        public bool ReservationMatches (VisitTarget target, TravelingEntity rider)
        {
            if (target.HasEntity())
            {
                if (target.Entity.IsAgentPopulationStaticParent)
                    return ReferenceEquals(((Agent2)this).GetHierarchicalDisplayName().A(), target.Entity);
                return ReferenceEquals(this, target.Entity);
            }
            if (target.HasGroupMembers())
            {
                // The proxy is disposed by the using block and the enumerator in the finally
                // block, even when a match returns early.
                using (ElementRunSpaceProxy proxy = ((ElementRunSpace)this).GetRunSpaceContext().GetRunSpacePool().A(rider, (ElementRunSpace)rider.CurrentParentObjectRunSpace, this.ParentObjectRunSpace2, null))
                {
                    ListReference2 group = target.GetGroup();
                    var enumerator = group.EnumerateColumns(proxy, target.GetGroup().Scope()).A();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            TransporterRunSpace candidate = enumerator.Current.A() as TransporterRunSpace;
                            if (candidate != null)
                                if (ReferenceEquals(((Agent2)this).GetHierarchicalDisplayName().A(), candidate))
                                    return true;
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }
                }
            }
            return false;
        }
        internal override void NotifyEntityTransferredBackIntoCurrentStation (TravelingEntity entity, Station2 station)
        {
            // A rider pushed back into the ride station loses its reservation. Any loading or
            // unloading it had in progress is undone, and a release is logged for a loading rider.
            if (ReferenceEquals(station, this.IsReportable()))
            {
                entity.ReserveTransporter((TransporterRunSpace)null);
                if (entity.IsLoadingOntoTransporter())
                {
                    entity.SetLoadingOntoTransporter(false);
                    numberRidersLoading--;
                    ((ElementRunSpace)this.ParentObjectRunSpace2).GetRunSpaceContext().LogResourceRelease(this, entity);
                }
                if (entity.IsUnloadingFromTransporter())
                {
                    entity.SetUnloadingFromTransporter(false);
                    numberRidersUnloading--;
                }
            }
        }

        // =================================================================================================
        protected override void CacheInterfaceProcessRunSpaces ()
        {
            // Each flow is null when the interface process is absent or its run space is not a
            // ProcessFlow. The Fire methods below then do nothing.
            base.CacheInterfaceProcessRunSpaces();
            FacilityModel facility = Definition.definition as FacilityModel;
            ProcessElement process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderReservationAccepted);
            this.reservationAcceptedProcess = process?.GetRunSpace(this) as ProcessFlow;
            process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnEvaluatingRiderReservation);
            this.evaluatingReservationProcess = process?.GetRunSpace(this) as ProcessFlow;
            process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnEvaluatingRiderAtPickup);
            this.evaluatingPickupProcess = process?.GetRunSpace(this) as ProcessFlow;
            process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderLoading);
            this.riderLoadingProcess = process?.GetRunSpace(this) as ProcessFlow;
            process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderUnloading);
            this.riderUnloadingProcess = process?.GetRunSpace(this) as ProcessFlow;
            process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderLoaded);
            this.riderLoadedProcess = process?.GetRunSpace(this) as ProcessFlow;
            process = facility.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderUnloaded);
            this.riderUnloadedProcess = process?.GetRunSpace(this) as ProcessFlow;
        }
        internal void FireReservationAccepted (TravelingEntity rider)
        {
            // Every Fire method runs its process only when the flow exists and has routable exits.
            if (reservationAcceptedProcess != null && reservationAcceptedProcess.HasRoutableExits)
                reservationAcceptedProcess.ExecuteProcess(rider, null, null, null, null, default, false, false);
        }
        internal bool EvaluateReservation (TravelingEntity rider)
        {
            // The cached flow is passed to ProcessFlow.ExecuteAndTrace even when it is null, with
            // the rider and this transporter.
            return ProcessFlow.ExecuteAndTrace(evaluatingReservationProcess, rider, this, null, default);
        }
        internal bool EvaluatePickup (TravelingEntity rider)
        {
            return ProcessFlow.ExecuteAndTrace(evaluatingPickupProcess, rider, this, null, default);
        }
        internal void FireRiderLoading (TravelingEntity rider)
        {
            if (riderLoadingProcess != null && riderLoadingProcess.HasRoutableExits)
                riderLoadingProcess.ExecuteProcess(rider, null, null, null, null, default, false, false);
        }
        internal void FireRiderUnloading (TravelingEntity rider)
        {
            if (riderUnloadingProcess != null && riderUnloadingProcess.HasRoutableExits)
                riderUnloadingProcess.ExecuteProcess(rider, null, null, null, null, default, false, false);
        }
        internal void FireRiderLoaded (TravelingEntity rider)
        {
            if (riderLoadedProcess != null && riderLoadedProcess.HasRoutableExits)
                riderLoadedProcess.ExecuteProcess(rider, null, null, null, null, default, false, false);
        }
        internal void FireRiderUnloaded (TravelingEntity rider)
        {
            if (riderUnloadedProcess != null && riderUnloadedProcess.HasRoutableExits)
                riderUnloadedProcess.ExecuteProcess(rider, null, null, null, null, default, false, false);
        }
        public override void Initialize (bool createInitialStartingTokens, bool isPopulatingPlaceholders)
        {
            base.Initialize(createInitialStartingTokens, isPopulatingPlaceholders);
            // The counters are reset only for an agent population member, and only when starting
            // tokens are being created.
            if (IsAgentPopulationMember)
            {
                if (createInitialStartingTokens)
                {
                    numberRidersLoading = 0;
                    numberRidersUnloading = 0;
                    this.ReservedRiders = 0;
                }
            }
        }
    }
}
