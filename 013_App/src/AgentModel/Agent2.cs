/*
 * Runs one agent in a simulation, and the agent takes one of three roles. The role comes from the
 * population manager: the agent is a static parent when the manager's owner is itself, and a
 * population member when the owner is some other element. A static parent passes the lifecycle
 * calls (initialize, created, run-initialized, warm-up and run ending) on to its members and
 * reports population-wide statistics taken from the manager. Members run their own processes.
 * Movement goes through the element at state index 5 and uses a nested suspension counter that
 * remembers the speed to restore. Teardown runs NotifyDestroying first and then Destroy.
 */
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Memory;
using App.Model;
using App.Tokens;
using Constraints;
using Engine;
using Parsing;
using Steps;

using System;
using System.Collections.Generic;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using RunSpaceManager = AgentStatistics.RunSpaceManager;

namespace AgentModel
{
    internal class Agent2 : ObjectRunSpace
    {
        private readonly RunSpaceManager agentPopulationData; // Regardless of whether this agent is a population member or not, keep a data object describing the population.
        /// <summary>
        /// A value of -1 is the marker that IsAgentPopulationMemberOnFreeList tests for, and
        /// SetRank overwrites it.
        /// </summary>
        private int populationMemberIndex = -1; // When this agent is a population member, this gives its distinct integer index within the agent population.


        #region Constructor



        /// <summary>
        /// Every later change to DesiredSpeed is pushed into the movement element's velocity, and
        /// every change of movement state goes to OnMovementStateChanged. The readonly manager
        /// field is assigned only here and null is replaced first, so after construction it always
        /// holds a manager.
        /// </summary>
        public Agent2(ObjectRunSpace owner, SimulationRun run, AttachedObjectType objectType, RunSpaceManager agentPopulationData)
            : base(owner, run, objectType)
        {
            DesiredSpeed.SubscribeStateChange(OnDesiredVelocityChanged, null);
            IsReportable().SubscribeStateChange(OnMovementStateChanged, null);

            // Agent Populations: Handle null agentPopulationData by creating a new one.

            if (agentPopulationData == null)
            {
                // The new manager is built with this agent. The role properties below decide
                // whether this agent is a member or a static parent by comparing the manager's
                // GetOwner() with this agent.
                agentPopulationData = new RunSpaceManager(this);
            }
            this.agentPopulationData = agentPopulationData;
        }



        #endregion


        #region Public Properties


        /// <summary>
        /// Returns the event at index 1. Destroy fires it with this agent as the argument before
        /// the object is cleared.
        /// </summary>
        public ElementEvent GetScheduler()
        {
            return EventRunSpaces[1];
        }


        /// <summary>
        /// Hides the base IsReportable and returns the movement element at state index 5. Velocity,
        /// orientation, location and distance travelled for this class are all read from or written
        /// to this element.
        /// </summary>
        public new ScalarElement IsReportable()
        {
            return (ScalarElement)StateRunSpaces[5];
        }


        /// <summary>
        /// Changes to this state are copied into the movement element's velocity by
        /// OnDesiredVelocityChanged. Initialize sets its starting value from the definition.
        /// </summary>
        public DoubleState DesiredSpeed => (DoubleState)StateRunSpaces[6];


        /// <summary>
        /// Population members get a name derived from the definition's instance name, and every
        /// other agent uses the base name. When the manager shows the facility view, the name is
        /// the instance name joined by a dot to base.IsReportable(). Otherwise it is the instance
        /// name followed by a 1-based index in brackets.
        /// </summary>
        public override string Name
        {
            get
            {
                if (IsAgentPopulationMember)
                {
                    if (GetHierarchicalDisplayName().GetShowsFacilityView())
                    {
                        return string.Format("{0}.{1}", Definition.InstanceName, base.IsReportable());
                    }
                    // The stored rank starts at 0, so it is shown plus one. For example, rank 0 of
                    // instance "Cart" is named "Cart[1]".
                    return string.Format("{0}[{1}]", Definition.InstanceName, GetNameWithDisplay() + 1);
                }
                return base.Name;
            }
        }


        /// <summary>
        /// Gets the agent population data object. Regardless of whether this agent is a population member or not, this data object describes the population.
        /// </summary>
        public new RunSpaceManager GetHierarchicalDisplayName()
        {
            return agentPopulationData;
        }


        /// <summary>
        /// Gets this agent's distinct integer index within the agent population. This value must only be used when this agent is an agent population member.
        /// </summary>
        internal new int GetNameWithDisplay()
        {
            return this.populationMemberIndex;
        }


        /// <summary>
        /// Stores the member's rank. Setting it to -1 makes IsAgentPopulationMemberOnFreeList true
        /// again for a member.
        /// </summary>
        internal new void SetRank(int index)
        {
            this.populationMemberIndex = index;
        }

        
        #endregion


        #region IElementValueAccessor Members

        public override bool IsAgentPopulationMember
        {
            // The agent is a member when its manager is owned by some other element.
            get { return (GetHierarchicalDisplayName() != null && GetHierarchicalDisplayName().GetOwner() != this); }
        }

        public override bool IsAgentPopulationMemberOnFreeList
        {
            // A member that has no rank assigned (index -1) counts as being on the free list.
            get { return (IsAgentPopulationMember && this.populationMemberIndex == -1) ; }
        }

        public override bool IsAgentPopulationStaticParent
        {
            // The agent is the static parent when it owns its own manager.
            get { return (GetHierarchicalDisplayName() != null && GetHierarchicalDisplayName().GetOwner() == this) ; }
        }


        /// <summary>
        /// Returns true when the given element owns this agent's manager, and false for a null
        /// element. A static parent passed itself also returns true.
        /// </summary>
        public override bool IsAgentPopulationMemberOfStaticParent(ElementRunSpace element)
        {
            if (element == null) return false;
            return (GetHierarchicalDisplayName()?.GetOwner() == element);
        }


        /// <summary>
        /// Returns the agent population static parent that this agent is a member of.
        /// </summary>
        public override ElementRunSpace AgentParent
        {
            // For a member this is the owning static parent. For a static parent it is the agent
            // itself.
            get { return GetHierarchicalDisplayName()?.GetOwner(); }
        }

        #endregion

        #region ICreatable Members

        /// <summary>
        /// The stored creation reason controls several later steps. Only RunInitialization agents
        /// get their run-initialized and created processes from the static parent, only they are
        /// placed at the definition location in Initialize, and only they send their initial
        /// capacity to AddAccumulatedValue.
        /// </summary>
        internal virtual void NotifyCreated(ObjectCreationReason creationReason, ObjectRunSpace parentObject, RefSetCache tableRows)
        {
            this.creationReason = creationReason;
            TableRows.CopyFrom(tableRows);
        }

            #endregion

        #region IDestroyable Members

        /// <summary>
        /// Only members can be destroyed, only while no destroy is pending, and only when the
        /// manager shows the facility view. Because NotifyDestroying sets the pending flag first, a
        /// second destroy request on the same agent is refused.
        /// </summary>
        public override bool IsDestroyable => (IsAgentPopulationMember && !IsSizeBindingPending() && GetHierarchicalDisplayName().GetShowsFacilityView());

        internal virtual void NotifyDestroying(TokenRunSpace token)
        {
            // The pending flag is set before any teardown, so IsDestroyable is already false for
            // the rest of this method.
            SetSizeBindingPending(true);

            ExecuteOnDestroying();

            // The loop always reads entry 0 and ends only when each Dissociate call removes that
            // entry from EntityQueueView.
            while (EntityQueueView.Count > 0)
            {
                EntityQueueView[0].Dissociate(token);
            }

            // Each associated item is notified while the list is unchanged, and the list is then
            // emptied in one Clear after the loop.
            for (int i = 0; i < ItemQueue.Count; i++)
            {
                ItemQueue[i].NotifyAssociatedObjectDestroying();
            }

            ItemQueue.Clear();

            // Release any seized capacity that we own, from the top down.

            if (SeizeRecordsView != null)
            {
                if (SeizeRecordsView.Count > 0)
                {
                    // A single warning naming the agent's hierarchical name is raised before any
                    // units are released, however many seize records there are.
                    runtimeWarningHandler(ParentObjectRunSpace2, new RuntimeWarning("OnDestroyingAgent_AutomaticallyReleasingResources"), null, ResourceStrings.DestroyingAgentReleaseWarningHeading(), string.Format(ResourceStrings.DestroyingAgentReleaseWarningBody(), HierarchicalName), null);

                    // Like the loop above, this one ends only when each ReleaseUnits call removes
                    // the first seize record.
                    while (SeizeRecordsView.Count > 0)
                    {
                        ReleaseUnits(SeizeRecordsView[0].TargetResource(), SeizeRecordsView[0].Units(), SeizeRecordsView[0].State());
                    }
                }
            }

            Observer?.Cleanup();

            // Fix up any cost state

            double costRate = this.Cost.GetHourlyRate();

            // A positive hourly rate is taken back out of each cost center yielded for this agent.
            // For example, a rate of 12 sends a rate change of -12 to every center. A rate of zero
            // or less skips this step.
            if (costRate > 0)
            {
                // The using block disposes the iterator even if an update throws.
                using (CostUpdateIterator costCenters = CostCenterEnumeration.For(this).GetIterator())
                {
                    while (costCenters.MoveNext())
                    {
                        costCenters.GetCurrent().UpdateCostStateAndRate(0, -costRate);
                    }
                }
            }

            // The destroying handlers run last, after associations, seized units and cost rates
            // have been released.
            if (objectDestroying != null)
            {
                objectDestroying(this, EventArgs.Empty);
                objectDestroying = null; // Remove the event handlers so that this object doesn't reference objects that have been destroyed
            }
        }



        /// <summary>
        /// Handlers are added and removed through AddInitializedHandler and
        /// RemoveInitializedHandler. The event is raised once, at the end of NotifyDestroying.
        /// </summary>
        private event EventHandler objectDestroying;


        public new void AddInitializedHandler(EventHandler handler)
        {
            objectDestroying += handler;
        }


        public new void RemoveInitializedHandler(EventHandler handler)
        {
            objectDestroying -= handler;
        }



        #endregion

        #region Additional Destroy Notification and restore support




        /// <summary>
        /// Fires the scheduler event, then clears at stage Member2. At that stage Clear also
        /// removes the agent from its current facility.
        /// </summary>
        internal virtual void Destroy()
        {
            GetScheduler().Fire(this);
            Clear(ResultKind.Member2);
        }

        /// <summary>
        /// Raised once and then dropped by GetHierarchicalNameWithDisplay. Subscribe through
        /// AddSizeIndexChangedHandler.
        /// </summary>
        private event EventHandler statisticsReportingEndedEvent;

        /// <summary>
        /// Raises the plain event handlers once and drops them. Then it calls each registered
        /// Subscription with its target and this agent, and empties both subscription lists, so
        /// each registration fires at most once. The raisingStatisticsReportEnded flag tells a
        /// nested call apart from the outermost one.
        /// </summary>
        internal new void GetHierarchicalNameWithDisplay()
        {
            if (this.statisticsReportingEndedEvent != null)
            {
                this.statisticsReportingEndedEvent(this, EventArgs.Empty);
                this.statisticsReportingEndedEvent = null;
            }

            try
            {
                // On a re-entrant call the outer call is still walking the backup list, so this
                // call walks its own array snapshot instead. It also clears both lists, which
                // does not disturb the array the outer call is walking.
                if (this.raisingStatisticsReportEnded)
                {
                    // Process a re-entrant call. Copy all the delegates to an array and call them.

                    foreach (Subscription container in statisticsReportEndedDelegateList.ToArray())
                    {
                        container.GetHandler()(container.GetTarget(), this);
                    }
                }
                else
                {
                    // Set the flag so that we know if re-entrancy has happened.

                    this.raisingStatisticsReportEnded = true;

                    // Copy the delegate list into temporary list first in case users do RemoveHandler inside of the delegates queued to fire.

                    foreach (Subscription container in statisticsReportEndedDelegateList)
                    {
                        this.statisticsReportEndedDelegateBackup.Add(container);
                    }

                    // Snapshotting the backup list to an array lets a nested call clear the backup
                    // while this loop keeps walking.
                    foreach (Subscription container in this.statisticsReportEndedDelegateBackup.ToArray())
                    {
                        container.GetHandler()(container.GetTarget(), this);
                    }
                }

                // The lists are cleared after the callbacks have run. A callback registered by
                // RegisterCallback during firing is therefore discarded without being called. If a
                // callback throws, these Clear calls are skipped and the lists keep their entries.
                statisticsReportEndedDelegateList.Clear();
                statisticsReportEndedDelegateBackup.Clear();
            }
            finally
            {
                // The flag is reset even when a callback throws, so the next outermost call takes
                // the normal branch.
                this.raisingStatisticsReportEnded = false;
            }
        }


        public new void AddSizeIndexChangedHandler(EventHandler handler)
        {
            statisticsReportingEndedEvent += handler;
        }


        public new void RemoveSizeIndexChangedHandler(EventHandler handler)
        {
            statisticsReportingEndedEvent -= handler;
        }


        /// <summary>
        /// Duplicates are not checked. The same sender registered twice gets two entries and is
        /// called twice.
        /// </summary>
        public void RegisterCallback(object sender, Action<object, Agent2> action)
        {
            statisticsReportEndedDelegateList.Add(new Subscription(sender, action));
        }



        /// <summary>
        /// Removes only the first entry whose target is the same object reference as sender, and
        /// returns at once, so the list is never changed while the foreach continues. With no match
        /// nothing happens. A sender registered twice needs two calls.
        /// </summary>
        public void UnregisterCallback(object sender)
        {
            int index = 0;
            foreach (Subscription existingContainer in statisticsReportEndedDelegateList)
            {
                if (existingContainer.GetTarget() == sender)
                {
                    statisticsReportEndedDelegateList.RemoveAt(index);
                    return;
                }
                index++;
            }

        }



        /// <summary>
        /// Pairs a callback with the target it is invoked with. Both fields are readonly, and the
        /// lists store the pairs by value.
        /// </summary>
        private struct Subscription
        {
            private readonly object sender;
            private readonly Action<object, Agent2> del;

            public readonly object GetTarget()
            {
                return sender;
            }

            public readonly Action<object, Agent2> GetHandler()
            {
                return del;
            }

            public Subscription(object sender, Action<object, Agent2> del)
            {
                this.sender = sender;
                this.del = del;
            }
        }

        private readonly List<Subscription> statisticsReportEndedDelegateList = new List<Subscription>(4);
        private readonly List<Subscription> statisticsReportEndedDelegateBackup = new List<Subscription>(4);
        /// <summary>
        /// True only while the outermost GetHierarchicalNameWithDisplay call is running its
        /// callbacks.
        /// </summary>
        private bool raisingStatisticsReportEnded;

        #endregion


        #region ICreatable Members


        /// <summary>
        /// Holds the enum's default value until NotifyCreated stores a reason.
        /// </summary>
        public override ObjectCreationReason CreationReason
        { 
            get { return this.creationReason; }
        }
        #endregion

        #region IClearable Members and Dependents

        /// <summary>
        /// Stage Member2 also removes the agent from its current facility. A static parent also
        /// clears the population's run spaces at the same stage. Every stage except Member3 resets
        /// the table rows, the suspension count, the logging flags and the saved suspension speed.
        /// The base class is cleared last.
        /// </summary>
        public override void Clear(ResultKind forceClearStage)
        {
            if (forceClearStage == ResultKind.Member2 && CurrentFacilityRunSpace != null)
            {
                CurrentFacilityRunSpace.RemoveObject(this);
            }

            if (IsAgentPopulationStaticParent)
            {
                GetHierarchicalDisplayName().ClearRunSpaces(forceClearStage);
            }

            // The Member3 stage keeps the table rows, the suspension count, the saved suspension
            // speed and the logging flags.
            if (forceClearStage != ResultKind.Member3)
            {
                TableRows.Clear();
                movementSuspensions = 0;
                // Resets loggingStatus to None, which clears the flag read by GetStartingCost.
                GetRunSpaceOwner();
                // NaN marks that no speed has been saved yet.
                movementSuspensionSpeed = double.NaN;
            }

            base.Clear(forceClearStage);
        }


        /// <summary>
        /// Returns false while CopyFrom is copying a state, so size-index changes caused by the
        /// copy are not handled.
        /// </summary>
        protected override bool HandleCurrentSizeIndexChanged()
        {
            return(!this.copyingData); 
        }


        #endregion

        #region ICopyFrom Implementation
        /// <summary>
        /// Copies the table rows, then the states and the collections, index by index. When the two
        /// agents come from different models, only the states and object processes defined by their
        /// common ancestor are copied. For example, if this agent has 10 states and the ancestor
        /// defines 7, indices 0 to 6 are considered. CanCopyStateAtIndex can still skip an index.
        /// </summary>
        public virtual void CopyFrom(Agent2 sourceAgent)
        {
            TableRows.CopyFrom(sourceAgent.TableRows);

            int copyStateDefinedStateCount = this.StateRunSpaces.Length;

            int copyCollectionsCollectionCount = 0;
            if (ObjectProcesses != null) 
                copyCollectionsCollectionCount = ObjectProcesses.Length; 

            // If the element type are different, then we need to only copy the number of state variables that both have in common
            if (Definition.DefiningModel != sourceAgent.Definition.DefiningModel)  
            {
                // Both defining models are expected to be FacilityModel instances with a common
                // ancestor, because the results are used without null checks.
                FacilityModel currentType = this.Definition.DefiningModel as FacilityModel;
                FacilityModel inType = sourceAgent.Definition.DefiningModel as FacilityModel;
                FacilityModel intersectType = currentType.FindCommonAncestor(inType);                
                copyStateDefinedStateCount = ((GalteZa.IDorvetecCollection<GalteZa.IStateDefinition>)intersectType.StateDefinitions).Count;
                copyCollectionsCollectionCount = intersectType.GetObjectProcesses().Count;
            }

            // Copy the state variables
            for (int i = 0; i < copyStateDefinedStateCount; i++)
            {
                // The flag is raised only around each single copy, so
                // HandleCurrentSizeIndexChanged returns false just for the duration of that copy.
                copyingData = true; 
                if (CanCopyStateAtIndex(i, sourceAgent))
                    this.StateRunSpaces[i].CopyFrom(sourceAgent.StateRunSpaces[i]);
                copyingData = false;
            }

            // Copy over collections
            if (ObjectProcesses != null && sourceAgent.ObjectProcesses != null)
                for (int i = 0; i < copyCollectionsCollectionCount; i++)
                    this.ObjectProcesses[i].CopyFrom(sourceAgent.ObjectProcesses[i]);
        }

        protected virtual bool CanCopyStateAtIndex(int stateDefinedStateIndex, Agent2 sourceAgent)
        {
            // Index 1 is copied only between agents with the same definition, indices 2 and 4 are
            // never copied, and every other index is copied.
            switch (stateDefinedStateIndex)
            {
                case 1:
                    return (this.Definition == sourceAgent.Definition);

                case 2:
                    return (false);

                case 4:
                    return (false);

                default:
                    return (true);
            }
        }
        #endregion

        #region Intelligent Object Support
        #region UpNode and DownNode

        /// <summary>
        /// A plain stored reference that this class never sets itself.
        /// </summary>
        public Agent2 ParentAgent
        {
            get { return parentAgent; }
            set { parentAgent = value; }
        }

        public override bool HasMovementCharacteristics
        {
            get { return true; }
        }


        /// <summary>
        /// A subclass that returns false turns SuspendMovement into a no-op, while ResumeMovement
        /// keeps working.
        /// </summary>
        public virtual bool CanSuspendMovement => true;


        public override int CurrentNumberMovementSuspensions
        {
            get { return movementSuspensions; }
        }


        /// <summary>
        /// Suspensions nest. Only the change from 0 to 1 stops the element and saves the speed, and
        /// later calls only raise the count. For example, suspending twice and resuming once leaves
        /// the agent stopped.
        /// </summary>
        public override void SuspendMovement()
        {
            if (CanSuspendMovement)
            {
                movementSuspensions++;
                if (movementSuspensions  == 1)
                {
                    // The velocity is read before SetMovingState sets it to zero, because reading
                    // it afterwards would save 0 as the speed to restore.
                    double suspendSpeed = IsReportable().GetVelocity();
                    IsReportable().SetMovingState(0, 0, 0);
                    movementSuspensionSpeed = suspendSpeed;
                    Observer?.OnSuspended();
                }
            }
        }


        /// <summary>
        /// A resume with no open suspension is ignored. The resume that brings the count to 0
        /// restores the saved speed and notifies the observer.
        /// </summary>
        public override void ResumeMovement()
        {
            if (movementSuspensions > 0)
            {
                movementSuspensions --;
                if (movementSuspensions == 0)
                {
                    IsReportable().SetVelocity(movementSuspensionSpeed);
                    Observer?.OnResumed();
                }
            }
        }


        private void OnDesiredVelocityChanged(StateRunSpace state)
        {
            // The desired speed is pushed into the element whatever the suspension count is.
            IsReportable().SetVelocity(DesiredSpeed.GetValue());
        }


        /// <summary>
        /// While suspended, a nonzero velocity reaching the element replaces the saved speed, so
        /// the agent resumes at that speed. A zero velocity, such as the stop applied by
        /// SuspendMovement, leaves the saved speed unchanged.
        /// </summary>
        protected virtual void OnMovementStateChanged(StateRunSpace state)
        {
            if (CurrentNumberMovementSuspensions>0 && IsReportable().GetVelocity()!=0.0)
            {
                movementSuspensionSpeed = IsReportable().GetVelocity();
            }
            ValidateMovementRate();
            Observer?.OnMovementChanged();
        }


        /// <summary>
        /// A NaN velocity is reported as an error that includes the value converted to travel-rate
        /// units, the unit label, the agent's name and its location. The report does not change the
        /// velocity. Independently, an agent that cannot move has its unconstrained velocity forced
        /// to 0.
        /// </summary>
        protected virtual void ValidateMovementRate()
        {
            if (Double.IsNaN(IsReportable().GetVelocity()))
            {
                // An agent object must provide a valid default Speed setting for its movement

                ErrorReporter.Report(this, string.Format(ResourceStrings.MovementRateInvalid(), ((ElementRunSpace)this).GetRunSpaceContext().ConvertUnits(IsReportable().GetVelocity(), UnitType.TravelRate).ToString(), ((ElementRunSpace)this).GetRunSpaceContext().GetUnitLabel(UnitType.TravelRate), this.HierarchicalName, this.CurrentLocationDescriptionString));
            }

            if (!CanMove())
            {
                IsReportable().SetUnconstrainedVelocity(0);
            }

        }


        protected virtual bool CanMove()
        {
            // Movement is blocked while any suspension is open.
            if (CurrentNumberMovementSuspensions > 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        public new AldaLix.Quaternion GetElementData()
        {
            // Reads the orientation at the time given by the agent's time source.
            return IsReportable().GetOrientation(this.GetTimeSource().GetTime());
        }

        #endregion

        #region DataSharing
        public override void OnResourceInitialCapacityAssigned(double initialCapacity)
        {
            // Initial capacity from an agent created at run initialization goes to the accumulated
            // value. For any other creation reason it is added to the accumulated count, the same
            // as OnResourceCapacityChanged does.
            if (creationReason == ObjectCreationReason.RunInitialization)
            {
                this.GetHierarchicalDisplayName().AddAccumulatedValue(initialCapacity);
                return;
            }

            this.GetHierarchicalDisplayName().AddAccumulatedCount(initialCapacity);
        }


        public override void OnResourceCapacityChanged(double totalCapacity)
        {
            // Each of these handlers passes the new figure straight into the manager's
            // accumulators. The static parent later reports them as capacity statistics.
            this.GetHierarchicalDisplayName().AddAccumulatedCount(totalCapacity);
        }


        public override void OnResourceCapacityAllocatedChanged(double capacityAllocated)
        {
            this.GetHierarchicalDisplayName().AddSecondaryTotal(capacityAllocated);
        }


        public override void OnResourceCapacityUtilizedChanged(double capacityAllocated)
        {
            this.GetHierarchicalDisplayName().AddTertiaryTotal(capacityAllocated);
        }

        #endregion

        #region Statistics/Logging
        public override bool GetLogResourceUsageSetting()
        {
            // A member uses the tracking setting of its static parent instead of its own.
            if (IsAgentPopulationMember)
            {
                return GetHierarchicalDisplayName().GetOwner().IsTracked();
            }

            return base.GetLogResourceUsageSetting();
        }


        /// <summary>
        /// Nothing is reported unless the agent is reportable. A static parent reports capacity
        /// statistics when it has a resource state. It then either asks each member to report for
        /// itself or reports population totals. Any other agent reports its travel distance. The
        /// base statistics follow in every reportable case.
        /// </summary>
        public override void GetReportedStatistics(IStatisticsArchive reporter)
        {
            if (((ElementRunSpace)this).IsReportable())
            {
                if (IsAgentPopulationStaticParent)
                {
                    if (GetResourceState() != null)
                    {
                        StatisticFlag type = StatisticFlag.Member1;
                        string category = StatisticSubject.Capacity;
                        string formatString = StatisticsLabels.IntegerFormat;
                        string formattedOrder = QueueStatisticNames.Capacity;

                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Average, category, this, GetHierarchicalDisplayName().GetAverageCapacity(), formatString, type, UnitType.Unspecified);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Minimum, category, this, GetHierarchicalDisplayName().GetMinimumCapacity(), formatString, type, UnitType.Unspecified);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Maximum, category, this, GetHierarchicalDisplayName().GetMaximumCapacity(), formatString, type, UnitType.Unspecified);

                        formattedOrder = QueueStatisticNames.CapacityScheduled;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Scheduled, category, this, GetHierarchicalDisplayName().GetScheduledCapacity(), formatString, type, UnitType.Unspecified);

                        formattedOrder = QueueStatisticNames.CapacityUtilized;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Total, category, this, GetHierarchicalDisplayName().GetSecondaryDuration(), formatString, type, UnitType.Unspecified);

                        formattedOrder = QueueStatisticNames.CapacityAllocated;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Average, category, this, GetHierarchicalDisplayName().GetAverageLevel(), formatString, type, UnitType.Unspecified);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Minimum, category, this, GetHierarchicalDisplayName().GetMinimumLevel(), formatString, type, UnitType.Unspecified);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Maximum, category, this, GetHierarchicalDisplayName().GetMaximumLevel(), formatString, type, UnitType.Unspecified);
                    }

                    // Without the facility view, the members report one by one. With it,
                    // population-wide figures are reported instead, unless the manager has seen a
                    // regulator element.
                    if (!GetHierarchicalDisplayName().GetShowsFacilityView())
                    {
                        // Report stats for each member of the population.
                        foreach (Agent2 popMember in GetHierarchicalDisplayName().RunSpaces)
                        {
                            popMember.GetReportedStatistics(reporter);
                        }
                    }
                    else if (!GetHierarchicalDisplayName().GetRegulatorElementSeen())
                    {
                        string formatString = StatisticsLabels.IntegerFormat;

                        // Flagged Member1 only if anything entered, exited or was present on
                        // average. When all three are 0, the default flag is used.
                        StatisticFlag type = (GetHierarchicalDisplayName().GetEntryCount() > 0 || GetHierarchicalDisplayName().GetExitCount() > 0 || GetHierarchicalDisplayName().GetAverageCount() > 0)
                            ? StatisticFlag.Member1
                            : default(StatisticFlag);

                        string category = StatisticSubject.Throughput;
                        string formattedOrder = QueueStatisticNames.NumberEntered;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Total, category, this, GetHierarchicalDisplayName().GetEntryCount(), formatString, type, UnitType.Unspecified);
                        formattedOrder = QueueStatisticNames.NumberExited;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Total, category, this, GetHierarchicalDisplayName().GetExitCount(), formatString, type, UnitType.Unspecified);

                        category = StatisticSubject.Population;
                        formattedOrder = QueueStatisticNames.NumberInSystem;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Average, category, this, GetHierarchicalDisplayName().GetAverageCount(), formatString, type, UnitType.Unspecified);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Minimum, category, this, GetHierarchicalDisplayName().GetMinimumCount(), formatString, type, UnitType.Unspecified);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Maximum, category, this, GetHierarchicalDisplayName().GetMaximumCount(), formatString, type, UnitType.Unspecified);

                        // Time-in-system values are flagged only once at least one timed entry
                        // exists. The number of observations is that timed entry count.
                        type = GetHierarchicalDisplayName().GetTimedEntryCount() > 0 ? StatisticFlag.Member1 : default(StatisticFlag);
                        category = StatisticSubject.FlowTime;
                        formattedOrder = QueueStatisticNames.TimeInSystem;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Average, category, this, GetHierarchicalDisplayName().GetAverageTime(), formatString, type, UnitType.Time);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Minimum, category, this, GetHierarchicalDisplayName().GetMinimumTime(), formatString, type, UnitType.Time);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Maximum, category, this, GetHierarchicalDisplayName().GetMaximumTime(), formatString, type, UnitType.Time);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Observations, category, this, GetHierarchicalDisplayName().GetTimedEntryCount(), formatString, type, UnitType.Unspecified);

                        // Cost values are flagged only when the average cost is positive. Their
                        // number of observations is the timed exit count.
                        type = GetHierarchicalDisplayName().GetAverageCost() > 0 ? StatisticFlag.Member1 : default(StatisticFlag);
                        category = StatisticSubject.Costing;
                        formattedOrder = QueueStatisticNames.CostPerItem;
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Average, category, this, GetHierarchicalDisplayName().GetAverageCost(), formatString, type, UnitType.Currency);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Minimum, category, this, GetHierarchicalDisplayName().GetMinimumCost(), formatString, type, UnitType.Currency);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Maximum, category, this, GetHierarchicalDisplayName().GetMaximumCost(), formatString, type, UnitType.Currency);
                        reporter.ReportStatistic(formattedOrder, StatisticGroup.Observations, category, this, GetHierarchicalDisplayName().GetTimedExitCount(), formatString, type, UnitType.Unspecified);
                    }
                }
                else
                {
                    // The only statistic added for a non-parent agent is the total distance
                    // travelled by the movement element.
                    reporter.ReportStatistic(QueueStatisticNames.TravelDistance, StatisticGroup.Total, StatisticSubject.Travel, this, IsReportable().GetDistanceTraveled(), StatisticsLabels.DecimalFormat, StatisticFlag.Member1, UnitType.Length);
                }

                base.GetReportedStatistics(reporter);
            }
        }



        #endregion




        protected new void GetRunSpaceOwner()
        {
            loggingStatus = AgentFlags.None;
        }

        /// <summary>
        /// True only when every bit of flag is set.
        /// </summary>
        private bool GetFlag(AgentFlags flag)
        {
            return ((loggingStatus & flag) == flag);
        }

        /// <summary>
        /// Sets the bit when value is true and clears it otherwise, leaving the other bits
        /// unchanged.
        /// </summary>
        private void SetFlag(AgentFlags flag, bool value)
        {
            if (value == true)
                this.loggingStatus = loggingStatus | flag;
            else
                this.loggingStatus = loggingStatus & ~flag;
        }


        /// <summary>
        /// Reads the Active bit, which is written by SetTracked and cleared by Clear.
        /// </summary>
        public new bool GetStartingCost()
        {
            return this.GetFlag(AgentFlags.Active);
        }


        public new void SetTracked(bool value)
        {
            this.SetFlag(AgentFlags.Active, value);
        }


        /// <summary>
        /// A static parent forwards this only to members created at run initialization. Members
        /// created later do not receive it from here.
        /// </summary>
        internal override void InitiateAllOnRunInitializedProcesses()
        {
            if (IsAgentPopulationStaticParent)
            {
                for (int i = 0, n = GetHierarchicalDisplayName().RunSpaces.Count; i < n; i++)
                {
                    if (GetHierarchicalDisplayName().RunSpaces[i].CreationReason == ObjectCreationReason.RunInitialization)
                    {
                        GetHierarchicalDisplayName().RunSpaces[i].InitiateAllOnRunInitializedProcesses();
                    }
                }
            }
            else
            {
                base.InitiateAllOnRunInitializedProcesses();                
            }
        }

        /// <summary>
        /// The parent uses the same creation-reason filter. A non-parent returns early when the run
        /// context cannot continue. Otherwise it writes a trace line if its population owner has
        /// TraceFlag set, runs its own created logic, and then calls the base processes.
        /// </summary>
        internal override void InitiateAllOnCreatedProcesses()
        {
            if (IsAgentPopulationStaticParent)
            {
                for (int i = 0, n = GetHierarchicalDisplayName().RunSpaces.Count; i < n; i++)
                {
                    if (GetHierarchicalDisplayName().RunSpaces[i].CreationReason == ObjectCreationReason.RunInitialization)
                    {
                        GetHierarchicalDisplayName().RunSpaces[i].InitiateAllOnCreatedProcesses();
                    }
                }
            }
            else
            {
                if (!((ElementRunSpace)this).GetRunSpaceContext().CanContinue())
                    return;
                if (this.GetHierarchicalDisplayName().GetOwner().TraceFlag)
                {
                    string formattedMessage = string.Format(ResourceStrings.AgentCreatedTrace(), this.HierarchicalName);
                    traceMethod(null, ExperimentPhase.Member0, formattedMessage);
                }

                ExecuteOnCreated();
                base.InitiateAllOnCreatedProcesses();
            }

        }

        /// <summary>
        /// Unlike the run-initialized and created cases, warm-up ending and run ending reach every
        /// member, whatever its creation reason.
        /// </summary>
        internal override void InitiateAllOnRunWarmUpEndingProcesses()
        {
            if (IsAgentPopulationStaticParent)
            {
                for (int i = 0, n = GetHierarchicalDisplayName().RunSpaces.Count; i < n; i++)
                {
                    GetHierarchicalDisplayName().RunSpaces[i].InitiateAllOnRunWarmUpEndingProcesses();
                }
            }
            else
            {
                base.InitiateAllOnRunWarmUpEndingProcesses();
            }
        }

        internal override void InitiateAllOnRunEndingProcesses()
        {
            if (IsAgentPopulationStaticParent)
            {
                for (int i = 0, n = GetHierarchicalDisplayName().RunSpaces.Count; i < n; i++)
                {
                    GetHierarchicalDisplayName().RunSpaces[i].InitiateAllOnRunEndingProcesses();
                }
            }
            else
            {
                base.InitiateAllOnRunEndingProcesses();
            }
        }


        /// <summary>
        /// A static parent evaluates its size index when it is added to the drawn system, resets
        /// the population statistics when asked, logs an object event when it is tracked, has a
        /// resource state and does not show the facility view, and then initializes each member
        /// with the same arguments. Any other agent initializes its base first and then sets its
        /// desired speed and, if needed, its location.
        /// </summary>
        public override void Initialize(bool addToDrawnSystem, bool initializeMembersOfAgentPopulation)
        {
            if (IsAgentPopulationStaticParent)
            {
                if (addToDrawnSystem)
                {
                    EvaluateSizeIndex();
                }

                if (initializeMembersOfAgentPopulation)
                {
                    GetHierarchicalDisplayName().ResetStatistics();
                }

                if (GetResourceState() != null && IsTracked() && !GetHierarchicalDisplayName().GetShowsFacilityView())
                {
                    ((ElementRunSpace)this).GetRunSpaceContext().LogObjectEvent(this);
                }

                // Initialize members of the population list.
                foreach (Agent2 member in GetHierarchicalDisplayName().RunSpaces)
                {
                    member.Initialize(addToDrawnSystem, initializeMembersOfAgentPopulation);
                }
            }
            else
            {
                base.Initialize(addToDrawnSystem, initializeMembersOfAgentPopulation);
                if (addToDrawnSystem)
                {
                    AgentInstance agentType = Definition as AgentInstance;
                    // Definition must be an AgentInstance, and the evaluated property must be a
                    // boxed double for this cast to succeed.
                    DesiredSpeed.SetInitialValue((double)agentType.ParentCostCenterProperty().Evaluate(this, ParentObjectRunSpace2));
                    if (this.creationReason == ObjectCreationReason.RunInitialization)
                    {
                        // Agents created at run initialization start in free space at the
                        // definition's X, Y and Z, registered under the parent object of their
                        // population owner.
                        SetNewLocation(GetHierarchicalDisplayName().GetOwner().ParentObjectRunSpace2, EntityLocationType.FreeSpace, new Location2(agentType.Location.X, agentType.Location.Y, agentType.Location.Z));
                    }
                }
            }
        }


        public override void AfterInitialize()
        {
            // A static parent skips the base AfterInitialize.
            if (IsAgentPopulationStaticParent)
            {
                return;
            }
            
            base.AfterInitialize();
        }

        /// <summary>
        /// Gets the CurrentLocationType, which for an agent is FreeSpace.
        /// </summary>
        public virtual EntityLocationType CurrentLocationType
        {
            get
            {
                return EntityLocationType.FreeSpace;
            }
        }


        /// <summary>
        /// Places the movement element at the location, then registers this agent as a token of the
        /// parent.
        /// </summary>
        public virtual void SetNewLocation(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location)
        {
            IsReportable().PlaceAt(location);
            parent.RegisterToken(this);
        }



        public override Location2 Location
        {
            get
            {
                // An agent that is its own logical location reports the front edge of its movement
                // element.
                if( this.ObjectUsedAsMyLogicalLocation == this )
                    return IsReportable().GetFrontEdgeLocation();
                else
                    // We were created at/placed onto a node -> our logical location is the node.
                    return this.ObjectUsedAsMyLogicalLocation.Location;
            }
        }

        
        public override void SetLocation(Location2 newLocation, ObjectRunSpace.LocationAssignmentMode flag)
        {
            this.IsReportable().SetLocation(newLocation);
        }



        public virtual Location2 FrontEdgeLocation
        {
            get { return IsReportable().GetFrontEdgeLocation(); }
        }


        /// <summary>
        /// The front edge moved back along the facing direction by the maximum size. For example, a
        /// front of (10,0,0), a direction of (1,0,0) and a size of 2 give (8,0,0).
        /// </summary>
        public virtual Location2 BackEdgeLocation
        {
            get
            {
                return FrontEdgeLocation - FrontEdgeDirection * GetMaximumSize();
            }
        }


        public virtual DoubleVector3 FrontEdgeDirection => IsReportable().GetDirectionVector();


        public virtual DoubleVector3 BackEdgeDirection => -IsReportable().GetDirectionVector();


        public virtual string CurrentLocationDescriptionString
        {
            get
            {
                // Produces "[FreeSpace] " followed by the current facility's hierarchical name.
                // CurrentFacilityRunSpace must not be null here.
                return "[" + EntityLocationType.FreeSpace.ToString() + "] " + CurrentFacilityRunSpace.HierarchicalName;
            }
        }


        public override double OrientationYaw => IsReportable().GetYaw();


        public override double OrientationRoll => IsReportable().GetRoll();


        public override DoubleVector3 OrientationDirection => IsReportable().GetDirectionVector();


        /// <summary>
        /// Gives the element data an AgentRuntimeData wrapper that reads movement values live from
        /// this agent.
        /// </summary>
        protected override GalteZa.IElementData CreateElementData()
        {
            return new AgentRuntimeData(this);
        }

        public new GalteZa.IAgentRuntimeData ReleaseChildrenOnRun()
        {
            // Returns null when the element data does not implement IAgentRuntimeData.
            return ((ElementRunSpace)this).GetElementData() as GalteZa.IAgentRuntimeData;
        }


        #region Private fields

        private event EventHandler placeholderUnused
        {
            add { }
            remove { }
        }

        private ObjectCreationReason creationReason;
        private bool copyingData;
        private Agent2 parentAgent;
        private int movementSuspensions;
        /// <summary>
        /// May be null. Every call on it in this class goes through ?.
        /// </summary>
        public TravelWaitState Observer;
        private AgentFlags loggingStatus;
        private double movementSuspensionSpeed = double.NaN;

        /// <summary>
        /// Active is the only bit, and it is the one read by GetStartingCost and written by
        /// SetTracked.
        /// </summary>
        [Flags]
        private enum AgentFlags
        {
            None = 0,
            Active = 1,
        }
        #endregion
    }
}
