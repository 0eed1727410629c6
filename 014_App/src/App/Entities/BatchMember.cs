/*
 * Tracks one entity that waits in a batch members queue for the token that brought it there.
 * EnterBatch stores the token, entity and queue, sets the entity's location state and hands a list
 * node to the queue. The wait ends through TryJoinMatchingBatch, CancelWait (also reached by
 * CompleteWithoutMatch) or OnEntityRemoved. Each of these leaves IsQueued true and, when it takes
 * the member off the queue, schedules a single release event. That event's handler passes the
 * object to owner.GetBatchMemberPool().Return, whose Reset prepares it for the next EnterBatch.
 */
using System;
using App.Batching;
using ModelDefinitions;
using ElementOwner = AddInRegistry.SimulationRun;
using Packaging2;
using ProcessSteps;
using ReplenishmentPolicies;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Collections;
using App.FunctionBases;
using App.Containers;
using App.Diagnostics;
using BatchLogicRunSpace = App.Inventory.BatchLogicRunSpace;
using Dorvetec;
using TokenRunSpace = App.Tokens.TokenRunSpace;

namespace ValueProviders
{
    /// <summary>
    /// Enables an entity (or sublot) to join a queue.
    /// </summary>
    public class MemberEntity : ITokenContext
    {
        #region Fields and Properties

        /// <summary>
        /// Null between Reset and the next EnterBatch. The trace checks and the exit paths
        /// dereference it without a null test, so they assume a member that is in use.
        /// </summary>
        private TokenRunSpace runSpaceToken;

        private BatchLogicRunSpace location;

        /// <summary>
        /// Removed from the queue through Location().aB().RemoveItem by each path that ends the
        /// wait.
        /// </summary>
        private QueueItem<MemberEntity> listNode;

        // TRUE if the queuing logic has executed.
        private bool isQueued;

        /// <summary>
        /// Link to the next free object while this one sits in the pool; null while it is rented.
        /// </summary>
        private MemberEntity nextPooled;

        private readonly ElementOwner owner;
        /// <summary>
        /// Kept as one delegate instance because the Entity setter must remove exactly the instance
        /// it added earlier.
        /// </summary>
        private readonly EventHandler entityRemovedHandler;

        private readonly BreakpointHandler releaseHandler;

        private TravelingEntity entity;

        /// <summary>
        /// A non-null value means a release is already pending, which ScheduleRelease checks. Reset
        /// leaves this field alone; OnReleaseEvent clears it.
        /// </summary>
        private ScheduledItem releaseEvent;
        #endregion

        #region Constructors

        internal MemberEntity(ElementOwner olR)
            : base()
        {
            owner = olR;
            entityRemovedHandler = new EventHandler(this.OnEntityRemoved); // Cache the event handler.
            releaseHandler = new BreakpointHandler(this.OnReleaseEvent); // Cache the event handler.
        }
        #endregion

        /// <summary>
        /// Places an entity in the batch members queue of a batch step and adds
        /// this member to the queue's list.
        /// </summary>
        /// <param name="tokenRunSpace">The token that executes the step.</param>
        /// <param name="entity">The entity that waits to be batched.</param>
        /// <param name="queue">The queue that the entity joins.</param>
        internal void EnterBatch(TokenRunSpace tokenRunSpace, TravelingEntity entity, BatchLogicRunSpace queue)
        {
            // Token and entity must be set before the trace block, which reads both through
            // RunSpaceToken() and Entity.
            SetRunSpaceToken(tokenRunSpace);
            Entity = entity;
            Entity.SetLocationState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToBatchMembersQueue);
            SetLocation(queue);
            if (RunSpaceToken().TraceFlag)
            {
                string message = string.Format(ResourceStrings.aqH(), Entity
                  .HierarchicalName, Location()
                  .HierarchicalName);
                RunSpaceToken().traceMethod(RunSpaceToken(), ExperimentPhase.Member0, message);
            }
            // The list node is obtained and passed to the queue last, after every field of the
            // member has been set.
            SetListNode(owner.RuleSet.A(this));
            Location().A(ListNode());
        }

        #region Internal methods

        [System.Runtime.CompilerServices.SpecialName]
        internal TokenRunSpace RunSpaceToken() { return runSpaceToken; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetRunSpaceToken(TokenRunSpace value) { runSpaceToken = value; }

        internal TravelingEntity Entity
        {
            get { return entity; }
            private set
            {
                // Comparing as object avoids any overloaded equality, and assigning the same
                // entity again leaves the handler registration untouched.
                if ((object)value != (object)entity)
                {
                    // Detaching from the previous entity stops a reused member from reacting to
                    // events of an entity it no longer holds.
                    if (entity != null)
                    {
                        ((Agent2)entity).RemoveInitializedHandler(entityRemovedHandler);
                    }
                    entity = value;
                    if (entity != null)
                    {
                        ((Agent2)entity).AddInitializedHandler(entityRemovedHandler);
                    }
                }
            }
        }

        internal TravelingEntity HwJ => Entity;

        [System.Runtime.CompilerServices.SpecialName]
        internal BatchLogicRunSpace Location() { return location; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetLocation(BatchLogicRunSpace value) { location = value; }

        [System.Runtime.CompilerServices.SpecialName]
        internal QueueItem<MemberEntity> ListNode() { return listNode; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetListNode(QueueItem<MemberEntity> value) { listNode = value; }

        /// <summary>
        /// MatchRule.JoinMatchedEntities calls this for each candidate and counts every true result
        /// toward its quantity.
        /// </summary>
        internal bool TryJoinMatchingBatch(BatchStage batchMembersQueue)
        {
            // A member can leave the wait only once; after it has joined, been cancelled or lost
            // its entity, every later attempt returns false.
            if (IsQueued())
            {
                return false;
            }

            if (RunSpaceToken().TraceFlag)
            {
                string message = string.Format(ResourceStrings.aqg(), Entity
                  .HierarchicalName, batchMembersQueue
                  .LocationObject.HierarchicalName);
                RunSpaceToken().traceMethod(RunSpaceToken(), ExperimentPhase.Member0, message);
            }
            // The member is marked queued, taken off the queue list and given a release before the
            // entity is placed in the batch's queue.
            SetIsQueued(true);
            Location().aB().RemoveItem(ListNode());

            // The null-conditional calls skip these steps when Entity is null.
            Entity?.aS().LogObjectExit((global::App.Facility.ObjectRunSpace)Entity);
            Entity?.LeaveNetwork();
            Entity?.CurrentStation()?.a(Entity);
            Entity?.CurrentContainer()?.A(Entity);
            RunSpaceToken().dSI.DOV.A(RunSpaceToken());
            ScheduleRelease();

            // When the entity or the batch's location object is missing, the method returns false,
            // although the member has already left the queue and scheduled its release above.
            if (Entity != null && batchMembersQueue.LocationObject != null)
            {
                batchMembersQueue.LocationObject.GetBatchQueue().InsertItem(owner.EntitySet.A(Entity), Location().r().d());
                Entity?.SetNewLocation(batchMembersQueue.LocationObject, Dorvetec.EntityLocationType.BatchMembersQueue,
                  global::Engine.Location2.Zero);
                Entity?.GetHierarchicalDisplayName().A((global::App.Facility.ObjectRunSpace)Entity);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ends the wait without a batch. The entity's location state returns to None, the member
        /// leaves the queue list, and the token is disposed through its process flow before the
        /// release is scheduled.
        /// </summary>
        internal void CancelWait()
        {
            if (RunSpaceToken().TraceFlag)
            {
                string message = string.Format(ResourceStrings.aqG(), Entity
                  .HierarchicalName, Location()
                  .HierarchicalName);
                RunSpaceToken().traceMethod(RunSpaceToken(), ExperimentPhase.Member0, message);
            }
            SetIsQueued(true);

            Entity.SetLocationState(Dorvetec.EntityLocationTransitionState.None);
            Location().aB().RemoveItem(ListNode());

            RunSpaceToken().GetProcessFlow().DisposeToken(RunSpaceToken());
            ScheduleRelease();
        }

        internal void CompleteWithoutMatch() => CancelWait();

        // Is always true after the queuing logic has executed.
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsQueued() { return isQueued; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetIsQueued(bool value) { isQueued = value; }

        internal MemberEntity NextPooled
        {
            get { return nextPooled; }
            set { nextPooled = value; }
        }

        /// <summary>
        /// Clears per-use state before the object goes back on the free chain. Setting Entity to
        /// null also removes the handler from the old entity. NextPooled and releaseEvent are
        /// managed by the pool and by OnReleaseEvent.
        /// </summary>
        internal void Reset()
        {
            SetRunSpaceToken(null);
            Entity = null;
            SetLocation(null);
            SetListNode(null);
            SetIsQueued(false);
        }

        #endregion

        #region Explicit interface implementations

        TokenRunSpace ITokenContext.TokenRunSpace { get { return RunSpaceToken(); } }

        global::App.Facility.ObjectRunSpace ITokenContext.AssociatedObjectRunSpace { get { return Entity; } }
        #endregion

        #region Events

        /// <summary>
        /// Raised when the held entity is removed elsewhere. The member is marked handled so no
        /// batch tries to join it; a member still waiting also leaves the queue and its token
        /// resumes.
        /// </summary>
        private void OnEntityRemoved(object sender, EventArgs e)
        {
            // A member still waiting is taken off the queue below, so no later scan reaches it.
            bool wasQueued = IsQueued();
            // wasQueued is read before this line overwrites it. Every path that set IsQueued
            // earlier also removed the list node, so only a member that is still waiting is
            // removed below.
            SetIsQueued(true);
            // Clearing Entity detaches the handler, so the removed entity makes no further calls
            // into this member.
            Entity = null;
            if (wasQueued)
            {
                return;
            }
            Location().aB().RemoveItem(ListNode());

            RunSpaceToken().dSI.DOV.A(RunSpaceToken());
            ScheduleRelease();
        }
        #endregion

        private void OnReleaseEvent(ScheduledItem eventRecord)
        {
            // Cleared first because Reset does not touch releaseEvent; otherwise ScheduleRelease
            // would do nothing on the object's next use.
            releaseEvent = null;

            owner.GetBatchMemberPool().Return(this);
        }

        private void ScheduleRelease()
        {
            // The null check means repeated calls before the event fires schedule only one
            // release, so the object is handed back to the pool once.
            if (releaseEvent == null)
            {
                releaseEvent = owner.GetModelRecord().A();
                releaseEvent.Handler(releaseHandler);

                owner.GetRunClock().C(releaseEvent);
            }
        }
    }
}
