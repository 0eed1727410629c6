/*
 * Holds the run-time state of one token moving through a process flow, along with the links that
 * state needs: handlers on its parent token and on subscribed tokens, scheduled items, a lot
 * allocation, an entity, and the object queue it sits in. Enter binds the token to a parent, flow,
 * objects, entity and allocation and copies the parent's state; Reset undoes each of those links
 * so the instance can be entered again. Acquire and Release keep a nesting count, and only the
 * first Acquire and the last Release cancel or reschedule the scheduled items and suspend or
 * resume the entity. Completion is raised through the completed delegate, which OnParentCompleted
 * and OnSubscriptionCompleted listen to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Tables;
using Constraints;
using Containers;
using Logs;
using Resources;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using StepDefinitions;

namespace App.Tokens
{
    /// <summary>
    /// Per-token runtime state: flags, subscriptions to other tokens, scheduled items, the held lot
    /// allocation and links to the objects it runs in. Instances are cleared by Reset
    /// and set up again by Enter, so every field set in Enter must be cleared there.
    /// </summary>
    internal class TokenRunSpace : ElementRunSpace, ITokenContext
    {
        /// <summary>
        /// Stored in one field. Each value is a separate power of two, so SetFlag can turn one flag
        /// on or off without touching the others.
        /// </summary>
        [Flags]
        private enum TokenFlags
        {
            None = 0x0,
            Paused = 0x1,
            Traced = 0x2,
            Cancelled = 0x4,
            Deferred = 0x8,
            Locked = 0x10,
            Restarted = 0x20,
            Complete = 0x40,
            Debugging = 0x80,
            Held = 0x100
        }
        /// <summary>
        /// Taken once from the run's process id sequence in the constructor. It stays with the
        /// instance through Reset and Enter and forms the suffix of Name.
        /// </summary>
        private readonly int runSpaceIndex;

        private double clockTime;

        private TokenRunSpace parentTokenRunSpace;

        /// <summary>
        /// Built once in the constructor, so the same delegate instance that Enter adds to the
        /// parent is the one Reset removes.
        /// </summary>
        private readonly EventHandler<ElementEventArgs> parentCompletedHandler;

        /// <summary>
        /// The step the token is at. Reset sets it to null; GetExitHandler, OnSubscriptionCompleted
        /// and TraceFlag read it.
        /// </summary>
        public StepBase simulationHost;
        public StepBase daS { get => simulationHost; set => simulationHost = value; }
        public StepBase dSI => simulationHost;

        private Entity2 entity;
        /// <summary>
        /// Changed only through the ActiveResource setter, which pairs a Release on the old
        /// allocation with an Acquire on the new one.
        /// </summary>
        private LotAllocation activeResource;
        public readonly ReadOnlyList<ScheduledItem> Listeners;

        /// <summary>
        /// Starts at -1, the stopped value, and Reset sets it back to -1.
        /// </summary>
        public int Phase = -1;
        // Index of the step the token runs at; below 0 the token has stopped.
        public int das { get => Phase; set => Phase = value; }

        // State id of the entity when it was assigned. >= 0 if valid.
        private int entityStateId = -1;
        /// <summary>
        /// Exposed read-only through Listeners. Acquire cancels these items and Release schedules
        /// them again. Reset passes each one to the time source and to the model record before it
        /// empties the list.
        /// </summary>
        private readonly List<ScheduledItem> scheduledItems = new List<ScheduledItem>(1);

        private ProcessFlow processFlow;

        /// <summary>
        /// Number of Acquire calls not yet matched by a Release. It never goes below 0, because
        /// Release ignores calls made at 0.
        /// </summary>
        private int activeCount;
        public readonly ReadOnlyList<Subscription> Subscriptions;
        private readonly EventHandler<ElementEventArgs> subscriptionCompletedHandler;
        public int Rank;

        /// <summary>
        /// Cached predicate that GetSeizedResources uses to filter the associated object's seize
        /// records.
        /// </summary>
        private readonly Func<ResourceSeizure, bool> isSeizedByThis;
        /// <summary>
        /// Multicast delegate behind AddCompletedHandler and RemoveCompletedHandler. Reset drops
        /// every handler at once by setting it to null.
        /// </summary>
        private EventHandler<ElementEventArgs> completed;
        private TokenRunSpace previousToken;
        private TokenFlags flags;
        /// <summary>
        /// Raw field behind AssociatedObjectRunSpace. The property getter hides the object while it
        /// is on the agent population free list, and the setter keeps the object's entity queue in
        /// step with this field.
        /// </summary>
        private ObjectRunSpace associatedObjectRunSpace;
        private ObjectRunSpace contextObjectRunSpace;
        private List<Subscription> subscriptions = new List<Subscription>(1);
        /// <summary>
        /// The value of contextObjectRunSpace.IsReportable() taken at Enter, or -1 when there is no
        /// context. The ContextObjectRunSpace getter compares against it to notice that an agent
        /// context has changed since then.
        /// </summary>
        private int contextObjectRank = -1;
        TokenRunSpace ITokenContext.TokenRunSpace => this;
        /// <summary>
        /// Resolves to ParentLink, not to the AssociatedObjectRunSpace property of this class.
        /// </summary>
        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace => ParentLink;

        private TokenRunSpace nextToken;
        /// <summary>
        /// Sets up only the fixtures that last as long as the instance. Run data arrives later
        /// through Enter.
        /// </summary>
        public TokenRunSpace(ObjectRunSpace objectRunSpace, SimulationRun run, TokenInstance instance) : base(objectRunSpace, run, instance)
        {
            runSpaceIndex = base.GetRunSpaceContext().GetProcessIdSequence().Next();
            parentCompletedHandler = OnParentCompleted;
            subscriptionCompletedHandler = OnSubscriptionCompleted;
            isSeizedByThis = IsSeizedByThis;
            Listeners = ItemSetFactory.A(scheduledItems);
            Subscriptions = ItemSetFactory.A(subscriptions);
        }

        /// <summary>
        /// State slot 0 holds the statistics value; CopyFrom skips it in its loop and
        /// Reset keeps it across Clear.
        /// </summary>
        public DoubleState GetStatistics() => (DoubleState)StateRunSpaces[0];
        // Callers reach these run space members under short names as well.
        public RefSetCache csu => TableRows;
        public ObjectRunSpace dxS => ParentObjectRunSpace2;
        public ReadOnlyList<ScheduledItem> dau => Listeners;
        public ReadOnlyList<Subscription> daW => Subscriptions;
        public int GetRunSpaceIndex() => runSpaceIndex;
        /// <summary>
        /// Matches by reference: a seizure belongs to this token only when its Queue() returns this
        /// same instance.
        /// </summary>
        private bool IsSeizedByThis(ResourceSeizure seizure) => seizure.Queue() == this;

        /// <summary>
        /// Example: a token definition named Part with run space index 7 gives the name Part.7.
        /// </summary>
        public override string Name => $"{Definition.definition.Name}.{GetRunSpaceIndex()}";

        /// <summary>
        /// Initialize non-static members.
        /// </summary>
        internal void Enter(TokenRunSpace parentTokenRunSpace, ProcessFlow flow, ObjectRunSpace parentLink, ObjectRunSpace context, Entity2 tokenEntity, LotAllocation allocation, RefSetCache tableRows)
        {
            // Stores the value read from the parent object's time source as the token's clock
            // time, which GetClockTime returns.
            SetClockTime(ParentObjectRunSpace2.GetTimeSource().d());
            ParentTokenRunSpace = parentTokenRunSpace;

            // The handler sets ParentTokenRunSpace to null when the parent completes, so the token
            // stops referring to a finished parent. Reset removes the handler again.
            if (ParentTokenRunSpace != null)
            {
                ParentTokenRunSpace.AddCompletedHandler(parentCompletedHandler);
            }

            SetProcessFlow(flow);

            ParentLink = parentLink;
            contextObjectRunSpace = context;
            // Kept for later comparison in ContextObjectRunSpace.
            contextObjectRank = contextObjectRunSpace?.IsReportable() ?? -1;
            entity = tokenEntity;
            // Stores the entity's state id so GetEntity returns the entity only while that
            // id is unchanged; -1 when there is no entity.
            entityStateId = tokenEntity?.C() ?? -1;
            // Goes through the setter: a previous allocation is released before the new one is
            // acquired, and assigning the same allocation does nothing.
            ActiveResource = allocation;

            // States are reinitialized before the parent's values are copied in below, so the
            // copied values are not overwritten.
            foreach (var stateRunSpace in StateRunSpaces)
            {
                stateRunSpace.Reinitialize();
            }

            // Slot 0 starts from the flow's wait state value. CopyFrom then replaces it with the
            // parent's statistics when there is a parent. This line needs SetProcessFlow above to
            // have been given a flow.
            GetStatistics().SetValue(GetProcessFlow().WaitStateValue.GetValue());

            if (ParentTokenRunSpace != null) CopyFrom(ParentTokenRunSpace);
            // Clearing before copying leaves no rows from an earlier use of this instance.
            TableRows.Clear();
            TableRows.CopyFrom(tableRows);
        }

        public double GetClockTime() => clockTime;
        private void SetClockTime(double value) => clockTime = value;
        public TokenRunSpace ParentTokenRunSpace
        {
            get => parentTokenRunSpace;
            private set => parentTokenRunSpace = value;
        }

        /// <summary>
        /// This only clears the reference. Once it runs, Reset no longer removes the handler from
        /// the parent, because ParentTokenRunSpace is null. The parent's own Reset sets its
        /// completed delegate to null.
        /// </summary>
        private void OnParentCompleted(object sender, ElementEventArgs e) => ParentTokenRunSpace = null;

        public ProcessFlow GetProcessFlow() => processFlow;
        public ProcessFlow GetProcess() => GetProcessFlow();

        /// <summary>The process flow that runs the token's current step again when the token is resumed where it stands.</summary>
        public ProcessFlow GetResumeTarget() => GetProcessFlow();

        /// <summary>
        /// The exit a token leaves its current step by when the step's requests all end without
        /// resuming it: the step's primary exit, which queues the token to go on.
        /// </summary>
        public Connector GetExitHandler() => simulationHost.PrimaryExit;
        private void SetProcessFlow(ProcessFlow value) => processFlow = value;

        /// <summary>
        /// Example: if entity.C() gave 4 at Enter and gives 5 now, the result is null even though
        /// the entity field is still set.
        /// </summary>
        public Entity2 GetEntity() => entity != null && entity.C() == entityStateId
          ? entity
          : null;
        public Entity2 GetTask() => GetEntity();

        public LotAllocation ActiveResource
        {
            get => activeResource;
            private set
            {
                // Without this check, assigning the current allocation would release it and then
                // acquire it again.
                if (ReferenceEquals(value, activeResource)) return;

                activeResource?.Release();
                activeResource = value;
                activeResource?.Acquire();
            }
        }
        public void AddScheduledItem(ScheduledItem item) => scheduledItems.Add(item);
        public void RemoveScheduledItem(ScheduledItem item) => scheduledItems.Remove(item);
        // Callers reach the scheduled-item list under these names as well.
        public void AttachScheduledItem(ScheduledItem item) => AddScheduledItem(item);
        public void DetachScheduledItem(ScheduledItem item) => RemoveScheduledItem(item);
        public void SetPendingItem(ScheduledItem item) => AddScheduledItem(item);
        public void Schedule(ScheduledItem item) => AddScheduledItem(item);
        public void UnScheduleExecutingCalendarEvent(ScheduledItem item) => RemoveScheduledItem(item);
        /// <summary>
        /// Only the first nested call acts. Two calls raise the count from 0 to 1 to 2, and only
        /// the first cancels the scheduled items and suspends the entity. In a root flow only the
        /// count changes. A process flow must be set, as it is after Enter.
        /// </summary>
        public void Acquire()
        {
            int count = GetActiveCount();
            SetActiveCount(count + 1);

            if (GetActiveCount() == 1 && !GetProcessFlow().IsRoot())
            {
                foreach (ScheduledItem item in scheduledItems)
                {
                    item.Cancel();
                }

                entity?.Suspend();
            }
        }

        /// <summary>
        /// Mirrors Acquire. Going from 2 to 1 has no effect; going from 1 to 0 schedules the items
        /// again and resumes the entity outside a root flow. At 0 the call does nothing.
        /// </summary>
        public void Release()
        {
            if (GetActiveCount() > 0)
            {
                int count = GetActiveCount();
                SetActiveCount(count - 1);

                if (GetActiveCount() == 0 && !GetProcessFlow().IsRoot())
                {
                    foreach (ScheduledItem item in scheduledItems)
                    {
                        item.Schedule();
                    }

                    entity?.Resume();
                }
            }
        }

        public int GetActiveCount() => activeCount;
        private void SetActiveCount(int value) => activeCount = value;
        public bool IsActive() => GetActiveCount() > 0;
        /// <summary>
        /// Records the token with an optional handler and listens for its completion. Subscribing
        /// twice to the same token adds two entries and two listeners, so one completion runs the
        /// listener twice and removes both entries.
        /// </summary>
        public void Subscribe(TokenRunSpace token, EventHandler<ElementEventArgs> handler = null)
        {
            subscriptions.Add(new Subscription(token, handler));
            token.AddCompletedHandler(subscriptionCompletedHandler);
        }

        /// <summary>
        /// Removes the first subscription for e.Token and invokes its handler. When no entry
        /// matches, RemoveSubscription returns Subscription.bsj. A token marked Complete whose last
        /// subscription has just ended clears Complete and leaves through its step's primary exit.
        /// </summary>
        private void OnSubscriptionCompleted(object sender, ElementEventArgs e)
        {
            RemoveSubscription(e.Token).bsJ?.Invoke(sender, e);

            if (IsComplete() && subscriptions.Count == 0)
            {
                SetComplete(false);

                // Inside an active batch scope, the exit is called with false and the flow then
                // steps the token directly. Otherwise the exit's one-argument overload is used.
                if (base.GetRunSpaceContext().IsBatchScopeActive())
                {
                    simulationHost.PrimaryExit.A(this, false);
                    GetProcessFlow()?.StepToken(this, false);
                }
                else
                {
                    simulationHost.PrimaryExit.A(this);
                }
            }
        }

        /// <summary>
        /// Linear search by reference that removes only the first matching entry.
        /// </summary>
        private Subscription RemoveSubscription(TokenRunSpace token)
        {
            for (int index = 0; index < subscriptions.Count; index++)
            {
                Subscription subscription = subscriptions[index];

                if (ReferenceEquals(subscription.bsi, token))
                {
                    subscriptions.RemoveAt(index);
                    return subscription;
                }
            }

            return Subscription.bsj;
        }

        /// <summary>
        /// True when any subscribed token is active, runs in a root flow, or is itself reportable,
        /// following subscriptions recursively. False when there are no subscriptions.
        /// </summary>
        public bool IsReportable()
        {
            foreach (Subscription subscription in subscriptions)
            {
                TokenRunSpace token = subscription.bsi;

                if (token.IsActive() || token.GetProcessFlow().IsRoot() || token.IsReportable())
                {
                    return true;
                }
            }

            return false;
        }

        public List<ResourceSeizure> GetSeizedResources()
        {
            // Returns an empty list when no object is associated. It reads the raw field, so the
            // free-list check in AssociatedObjectRunSpace does not apply here.
            return associatedObjectRunSpace is { } ? associatedObjectRunSpace.SeizeRecordsView.Where(isSeizedByThis).ToList() : [];
        }

        public bool CanSkipWaitingFor(ElementEvent elementEvent) => elementEvent.GetRunSpace().CanSkipWaitingForEvent(this, elementEvent);

        /// <summary>
        /// ParentLink is cleared only at the end, because the debugging report reads its
        /// hierarchical name.
        /// </summary>
        internal void Leave(TokenRunSpace token)
        {
            if (IsDebugging())
            {
                ErrorReporter.Report(this, string.Format(ResourceStrings.kM(), GetProcessFlow().HierarchicalName, ParentLink.HierarchicalName));
            }

            // Another token leaving with an EndProcess entry action defers this one.
            if (!ReferenceEquals(this, token) && GetProcessFlow().EntryTokenAction == TokenProcessingAction.EndProcess) SetDeferred(true);

            ParentLink = null;
        }

        /// <summary>
        /// When the token is another token, this one is deferred if its flow's exit action is
        /// EndProcess. When the token is this one, it becomes Locked and stops being Restarted.
        /// </summary>
        internal void HandleContextChange(TokenRunSpace token)
        {
            if (!ReferenceEquals(this, token))
            {
                if (GetProcessFlow().ExitTokenAction == TokenProcessingAction.EndProcess) SetDeferred(true);
            }
            else
            {
                SetLocked(true);
                SetRestarted(false);
            }
        }

        #region Event accessors
        /// <summary>
        /// Synchronized takes a lock on the instance, so a concurrent add and remove cannot lose a
        /// handler in the read-combine-write of the field.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddCompletedHandler(EventHandler<ElementEventArgs> handler)
        {
            completed = (EventHandler<ElementEventArgs>)Delegate.Combine(completed, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveCompletedHandler(EventHandler<ElementEventArgs> handler)
        {
            completed = (EventHandler<ElementEventArgs>)Delegate.Remove(completed, handler);
        }
        #endregion

        /// <summary>
        /// Raises completed with this token as both the sender and the event's token.
        /// OnSubscriptionCompleted in the subscribers reads that token from e.Token.
        /// </summary>
        internal void GetHierarchicalDisplayName() => completed?.Invoke(this, new ElementEventArgs(this));
        internal void @as() => GetHierarchicalDisplayName();

        internal void Reset()
        {
            // Remove ourself as an event subscriber.
            if (ParentTokenRunSpace != null)
            {
                ParentTokenRunSpace.RemoveCompletedHandler(parentCompletedHandler);
                ParentTokenRunSpace = null;
            }

            entity = null;
            entityStateId = -1;

            foreach (ScheduledItem item in scheduledItems)
            {
                // Each pending item is passed to the time source and then to the model record. The
                // list is emptied only after the loop.
                GetTimeSource().F(item);
                base.GetRunSpaceContext().GetModelRecord().A(item);
            }

            scheduledItems.Clear();

            // Remove us as an event subscriber from other tokens.
            foreach (Subscription subscription in subscriptions)
            {
                subscription.bsi.RemoveCompletedHandler(subscriptionCompletedHandler);
            }

            subscriptions.Clear();

            SetProcessFlow(null);
            // Goes through the setter, so the held allocation is released.
            ActiveResource = null;

            simulationHost = null;
            Phase = -1;
            ParentLink = null;
            contextObjectRunSpace = null;
            contextObjectRank = -1;

            SetActiveCount(0);

            completed = null;

            SetNextToken(null);

            // Resets every flag to None.
            GetElementData();

            // The statistics value is read before Clear and written back after it. Reversing that
            // order would restore a cleared value.
            double value = GetStatistics().GetValue();
            Clear(ResultKind.Member2); // do not remove
            GetStatistics().SetValue(value);
        }
        #region Token Transfer State

        internal TokenRunSpace GetPreviousLink() => previousToken;
        internal void SetPreviousToken(TokenRunSpace token) => previousToken = token;
        internal TokenRunSpace GetNextLink() => nextToken;
        internal void SetNextToken(TokenRunSpace token) => nextToken = token;
        // ProcessFlow's list runs from the head toward the tail through previousToken and back
        // through nextToken (see ProcessFlow.AppendToken); GetNextToken and GetPreviousToken step by
        // index, GetPreviousLink and GetNextLink reach the same two links, SetPreviousToken and
        // SetNextToken set them.
        internal TokenRunSpace GetNextToken() => GetPreviousLink();
        internal TokenRunSpace GetPreviousToken() => GetNextLink();
        /// <summary>
        /// Restarted is copied only when both tokens share ParentLink. Paused and slot 0 are always
        /// copied. The other slots are copied index by index from 1, and only when both tokens have
        /// the same definition.
        /// </summary>
        public void CopyFrom(TokenRunSpace other)
        {
            if (ParentLink == other.ParentLink)
            {
                SetRestarted(other.IsRestarted());
            }

            SetPaused(other.IsPaused());
            GetStatistics().CopyFrom(other.GetStatistics());

            if (ReferenceEquals(Definition.definition, other.Definition.definition)) // avoid clearing native props if we don't need to
            {
                for (int i = 1; i < StateRunSpaces.Length; i++)
                {
                    StateRunSpaces[i].CopyFrom(other.StateRunSpaces[i]);
                }
            }
        }

        protected void GetElementData() => flags = TokenFlags.None;

        /// <summary>
        /// True only when every bit of flag is set.
        /// </summary>
        private bool HasFlag(TokenFlags flag) => (flags & flag) == flag;

        private void SetFlag(TokenFlags flag, bool value)
        {
            if (value) flags |= flag;
            else flags &= ~flag;
        }

        public bool IsPaused() => HasFlag(TokenFlags.Paused);
        public void SetPaused(bool value) => SetFlag(TokenFlags.Paused, value);

        public bool IsTraced() => HasFlag(TokenFlags.Traced);
        public void SetTraced(bool value) => SetFlag(TokenFlags.Traced, value);

        public bool IsCancelled() => HasFlag(TokenFlags.Cancelled);
        public void SetCancelled(bool value) => SetFlag(TokenFlags.Cancelled, value);

        public bool IsDeferred() => HasFlag(TokenFlags.Deferred);
        public void SetDeferred(bool value) => SetFlag(TokenFlags.Deferred, value);
        public bool aw() => IsDeferred();

        public bool IsLocked() => HasFlag(TokenFlags.Locked);
        public void SetLocked(bool value) => SetFlag(TokenFlags.Locked, value);

        public bool IsRestarted() => HasFlag(TokenFlags.Restarted);
        public void SetRestarted(bool value) => SetFlag(TokenFlags.Restarted, value);

        public bool IsComplete() => HasFlag(TokenFlags.Complete);
        public void SetComplete(bool value) => SetFlag(TokenFlags.Complete, value);

        public bool IsDebugging() => HasFlag(TokenFlags.Debugging);
        public void SetDebugging(bool value) => SetFlag(TokenFlags.Debugging, value);
        public void f(bool value) => SetDebugging(value);

        public bool IsHeld() => HasFlag(TokenFlags.Held);
        public void SetHeld(bool value) => SetFlag(TokenFlags.Held, value);
        #endregion

        public override ObjectRunSpace AssociatedObjectRunSpace
        {
            get
            {
                // Returns null for an object that has gone back to the agent population free list,
                // while the field still holds it.
                return associatedObjectRunSpace is { }
                    && !associatedObjectRunSpace.IsAgentPopulationMemberOnFreeList
                  ? associatedObjectRunSpace
                  : null;
            }
            set
            {
                // Without this check, reassigning the same object would dequeue the token and
                // enqueue it again.
                if (ReferenceEquals(value, associatedObjectRunSpace)) return;

                // The token leaves the old object's entity queue before it joins the new one, so
                // it does not stay queued at the old object.
                associatedObjectRunSpace?.DequeueEntity(this);
                associatedObjectRunSpace = value;
                associatedObjectRunSpace?.EnqueueEntity(this);
            }
        }

        /// <summary>
        /// Called for each token associated with an object that is being destroyed; the token leaves
        /// the object's entity queue.
        /// </summary>
        internal void Dissociate(TokenRunSpace destroyingToken) => AssociatedObjectRunSpace = null;

        public ObjectRunSpace GetAssociatedObject() => AssociatedObjectRunSpace;

        /// <summary>The object whose process started the token (ParentObjectRunSpace).</summary>
        public ObjectRunSpace GetStartingObject() => ParentObjectRunSpace;

        public override ObjectRunSpace ContextObjectRunSpace
        {
            get
            {
                // An agent context is hidden when its IsReportable value differs from the one
                // taken at Enter, or when it is on the free list. Any other context is returned as
                // stored. Example: a value of 3 at Enter and 4 now gives null.
                if (contextObjectRunSpace is Agent2 && (contextObjectRunSpace.IsReportable() != contextObjectRank || (contextObjectRunSpace as Agent2).IsAgentPopulationMemberOnFreeList))
                {
                    return null;
                }

                return contextObjectRunSpace;
            }
        }

        public override Element MyElementInstance => Definition;
        /// <summary>
        /// Return the object runspace that created this context. 
        /// It's not necessarily the same as the parent runspace of this object.
        /// </summary>
        public override ObjectRunSpace ParentObjectRunSpace => GetProcessFlow() == null ? ParentObjectRunSpace2 : GetProcessFlow().ParentObjectRunSpace2;

        /// <summary>
        /// The object the token's steps act for: the object of the process it runs in (tokens are
        /// pooled under the run's root), the root while it is in no process.
        /// </summary>
        public override ObjectRunSpace ParentObjectRunSpace2 => GetProcessFlow() == null ? base.ParentObjectRunSpace2 : GetProcessFlow().ParentObjectRunSpace2;

        public override RefSetCache GetTableRowReferences() => TableRows;

        /// <summary>
        /// When outside the end agent scope, or at a step whose trace level is Default, a token
        /// whose flow is not yet entered gives false when GetModelAgentCount() is true. Inside the
        /// scope, a step level of Always gives true and Never gives false. Every other case falls
        /// back to the base flag.
        /// </summary>
        public override bool TraceFlag
        {
            get
            {
                if (!base.GetRunSpaceContext().EndAgentScope() || simulationHost?.TraceLevel == StepTraceLevel.Default)
                {
                    if (base.GetRunSpaceContext().GetModelAgentCount() && GetProcessFlow()?.IsEntered == false) { return false; }
                }
                else if (base.GetRunSpaceContext().EndAgentScope())
                {
                    if (simulationHost?.TraceLevel == StepTraceLevel.Always) return true;
                    if (simulationHost?.TraceLevel == StepTraceLevel.Never) { return false; }
                }

                return base.TraceFlag;
            }
        }
    }
}
