using System;
using System.Collections.Generic;

using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Tokens;
using Dorvetec.Engine.Materials.Inventory;
using Dorvetec.DorvetecEnums;
using BomGroupAllocation = Allocation.AllocationBatch;

namespace Logs
{
    /// <summary>
    /// Manages the allocations for a projected allocation request.
    /// This class is not threadsafe.
    /// </summary>
    internal sealed class AllocationBatch
    {
        /// <summary>
        /// Creates a new instance of ProjectedStockAllocationRequest.
        /// </summary>
        /// <param name="events">The IMaterialRuntimeEvents instance that owns this ProjectedStockAllocationRequest object.</param>
        internal AllocationBatch(SimulationRun events)
        {
            simulationRun = events;

            // The delegates are created once here and reused, so adding and removing the handlers
            // always uses the same delegate instances. This is what lets the removal in
            // SetParentObjectRunSpace succeed.
            scheduledCallback = this.OnScheduledUpdate;
            finishedHandler = this.OnRunSpaceFinished;
            changedHandler = this.OnRunSpaceChanged;
        }

        /// <summary>
        /// Starts the projected allocation request.
        /// </summary>
        internal void Begin(TokenRunSpace token, ObjectRunSpace runSpace, bool allowPartial)
        {
            this.SetTracer(token);
            this.SetParentObjectRunSpace(runSpace);
            this.SetAllowPartial(allowPartial);
        }

        /// <summary>
        /// The IModelingLogic object executing the projected allocation.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public TokenRunSpace Tracer()
        {
            return tracer;
        }

        /// <summary>
        /// The IModelingLogic object executing the projected allocation.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetTracer(TokenRunSpace token)
        {
            tracer = token;
        }

        /// <summary>
        /// The IRunSpace object executing the projected allocation.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectRunSpace ParentObjectRunSpace()
        {
            return parentObjectRunSpace;
        }

        /// <summary>
        /// The IRunSpace object executing the projected allocation.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetParentObjectRunSpace(ObjectRunSpace runSpace)
        {
            // The handlers are moved only when the run space actually changes. This keeps them
            // from being attached twice to the same agent. Passing null (from Reset) detaches them
            // from the previous agent.
            if (!object.ReferenceEquals(runSpace, parentObjectRunSpace))
            {
                var previousAgent = parentObjectRunSpace as Agent2;
                if (previousAgent != null)
                {
                    previousAgent.RemoveInitializedHandler(finishedHandler);
                    previousAgent.RemoveSizeIndexChangedHandler(changedHandler);
                }
                parentObjectRunSpace = runSpace;
                var currentAgent = parentObjectRunSpace as Agent2;
                if (currentAgent != null)
                {
                    currentAgent.AddInitializedHandler(finishedHandler);
                    currentAgent.AddSizeIndexChangedHandler(changedHandler);
                }
            }
        }

        /// <summary>
        /// True if the run space signalled a change since the request was last reset.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsDirty()
        {
            return isDirty;
        }

        /// <summary>
        /// True if the run space signalled a change since the request was last reset.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetIsDirty(bool value)
        {
            isDirty = value;
        }

        /// <summary>
        /// True if the projected allocation is currently executing and allows one of the
        /// MR allocations to not be able to be reallocated.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool AllowPartial()
        {
            return allowPartial;
        }

        /// <summary>
        /// True if the projected allocation is currently executing and allows one of the
        /// MR allocations to not be able to be reallocated.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetAllowPartial(bool value)
        {
            allowPartial = value;
        }

        /// <summary>
        /// Adds an allocation for a MR that is part of the projected allocation request.
        /// </summary>
        /// <returns>The MR allocation.</returns>
        internal StockRequirement AddAllocation(StockBuffer inventoryData, QuantityRangeRequirement rangeRequirement, ComponentRequirement componentRequirement, string lotID, double quantity, bool flag, ObjectReferenceProperty referenceProperty, ProcessFlow processFlow, int index)
        {
            StockRequirement requirement;

            // If we can reuse an existing MR allocation object that was used in the past, do that.
            if (itemCount < allocations.Count)
            {
                requirement = allocations[itemCount];
            }
            else
            {
                requirement = new StockRequirement(simulationRun, this);
                allocations.Add(requirement);
            }

            requirement.Initialize(inventoryData, rangeRequirement, componentRequirement, lotID, quantity, flag, referenceProperty, processFlow, index);

            // This is a set, so several requirements on the same buffer register it only once, and
            // ResetChecks clears each buffer a single time.
            stockBuffers.Add(inventoryData);

            int count = this.ItemCount();
            this.SetItemCount(count + 1);

            return requirement;
        }

        /// <summary>
        /// The number of MR allocations in this projected allocation request.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int ItemCount()
        {
            return itemCount;
        }

        /// <summary>
        /// The number of MR allocations in this projected allocation request.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetItemCount(int value)
        {
            itemCount = value;
        }

        /// <summary>
        /// Performs any fix up work after the MR allocations are made.
        /// </summary>
        internal void ReleaseAllocations()
        {
            for (int i = 0; i < this.ItemCount(); ++i)
            {
                allocations[i].RegisterInQueue();
            }
        }

        /// <summary>
        /// Informs the projected allcoation that a MR was allocated.
        /// </summary>
        internal void MarkFulfilled()
        {
            int count = this.FulfilledCount();
            this.SetFulfilledCount(count + 1);

            this.ScheduleUpdate();
        }

        /// <summary>
        /// The number of MR allocations that successfully completed.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int FulfilledCount()
        {
            return fulfilledCount;
        }

        /// <summary>
        /// The number of MR allocations that successfully completed.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetFulfilledCount(int value)
        {
            fulfilledCount = value;
        }

        /// <summary>
        /// Informs the projected allcoation that a MR was abandoned.
        /// </summary>
        internal void MarkFailed()
        {
            int count = this.FailedCount();
            this.SetFailedCount(count + 1);

            this.ScheduleUpdate();
        }

        /// <summary>
        /// The number of MR allocations that were abandoned.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int FailedCount()
        {
            return failedCount;
        }

        /// <summary>
        /// The number of MR allocations that were abandoned.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetFailedCount(int value)
        {
            failedCount = value;
        }

        /// <summary>
        /// Performs a partial allocation test based on the AllowPartialAllocationType.
        /// </summary>
        /// <param name="allowPartialAllocationType">The type of partial allocation to perform.</param>
        /// <returns>True if all of the allocations would succeed with the provided conditions,
        /// or false if at least one would not be successful.</returns>
        internal bool AllAllocationsSucceed(AllowPartialAllocationType allowPartialAllocationType)
        {
            bool succeeded = true;

            // The projected allocations and Request-scope constraints are cleared first, so each
            // test starts from nothing and earlier runs do not reduce the availability seen here.
            this.ResetChecks();

            for (int i = 0; i < this.ItemCount(); ++i)
            {
                if (!allocations[i].TryAllocate(allowPartialAllocationType))
                {
                    succeeded = false;
                    // If only one has to fail, we can short circuit the rest.
                    if (this.AllowPartial())
                    {
                        // The loop stops at the first failure only when partial is allowed.
                        // Otherwise every requirement is still tried, so each one gets its
                        // projected allocation for this pass.
                        break;
                    }
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Performs any exit work and concludes the projected allocation.
        /// </summary>
        internal bool TryComplete(bool checkAllocations = false)
        {
            // Stock is consumed when no check is requested, when the check passes, or when partial
            // is not allowed. A failed check skips consumption only when partial is allowed. The
            // return value reports whether every requirement has been either fulfilled or failed.
            if (!checkAllocations || (this.AllAllocationsSucceed(this.AllowPartial() ? AllowPartialAllocationType.Never : AllowPartialAllocationType.Conditional) || !this.AllowPartial()))
            {
                for (int i = 0; i < this.ItemCount(); ++i)
                {
                    allocations[i].ConsumeStock();
                }
            }
            return this.FulfilledCount() + this.FailedCount() == this.ItemCount();
        }

        /// <summary>
        /// Performs an immediate, non predictive evaluation of the MR allocations.
        /// </summary>
        internal void ClearScheduledEvent()
        {
            // Passing null marks this call as not coming from the schedule, so any pending
            // scheduledItem is left in place.
            this.OnScheduledUpdate(null);
        }

        /// <summary>
        /// Clears the check results and projected allocations of the MR allocations and the
        /// constraints tracked on the StockEntry objects.
        /// </summary>
        internal void ResetChecks()
        {
            for (int i = 0; i < this.ItemCount(); ++i)
            {
                allocations[i].StockAvailabilityCheckResult = null;

                allocations[i].ProjectedStockAllocation.Reset();
            }
            foreach (StockBuffer stockBuffer in stockBuffers)
            {
                stockBuffer.ClearConstraints(ConstraintScope.Request);
            }
        }

        /// <summary>
        /// Gets a ProjectedStockAvailabilityTracker instance for an associated stock request.
        /// </summary>
        /// <param name="hash">The hash for the ProjectedStockAvailabilityTracker to get the
        /// instance for.</param>
        /// <param name="token">The executing logic instance.</param>
        /// <param name="runSpace">The executing run space instance.</param>
        /// <param name="billOfMaterialsGroupRunSpace">The bill of materials group run space.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>The ProjectedStockAvailabilityTracker instance.</returns>
        internal BomGroupAllocation CreateGroupAllocation(int hash, TokenRunSpace token, ObjectRunSpace runSpace, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string groupName)
        {
            BomGroupAllocation groupAllocation = simulationRun.GetLocationTracker().Acquire(token, runSpace, billOfMaterialsGroupRunSpace, groupName);

            // Dictionary.Add throws if the hash is already present. Callers are expected to call
            // GetGroupAllocation first.
            groupAllocations.Add(hash, groupAllocation);

            return groupAllocation;
        }

        /// <summary>
        /// Tries to get a ProjectedStockAvailabilityTracker given a hash code.
        /// </summary>
        /// <param name="hash">The hash value.</param>
        /// <returns>The stock availability tracker attached with the hash value, or
        /// or null if the hash does not yet exist.</returns>
        internal BomGroupAllocation GetGroupAllocation(int hash)
        {
            BomGroupAllocation groupAllocation;
            groupAllocations.TryGetValue(hash, out groupAllocation); // return null if not found
            return groupAllocation;
        }

        /// <summary>
        /// Cleans up any resources the projected allocation request is using.
        /// </summary>
        internal void Reset()
        {
            if (scheduledItem != null)
            {
                // A pending update is removed from the clock before its item is released, so a
                // recycled item cannot fire into a batch that has already been reset.
                simulationRun.GetRunClock().Remove(scheduledItem);
                simulationRun.GetModelRecord().Release(scheduledItem);
                scheduledItem = null;
            }
            for (int i = 0; i < this.ItemCount(); ++i)
            {
                allocations[i].Reset();
            }
            this.SetTracer(null);
            // Setting the run space to null detaches the agent handlers, so a batch sitting in the
            // pool receives no events.
            this.SetParentObjectRunSpace(null);
            this.SetIsDirty(false);
            this.SetItemCount(0);
            this.SetFulfilledCount(0);
            this.SetFailedCount(0);

            stockBuffers.Clear();

            // Release all the StockAvailabilityTracker objects back to the pool.
            foreach (BomGroupAllocation groupAllocation in groupAllocations.Values)
            {
                simulationRun.GetLocationTracker().Release(groupAllocation);
            }
            groupAllocations.Clear();
        }

        /// <summary>
        /// Causes the projected allocation to continue processing, either immediately or on a delta
        /// basis.  This only occurs if there is at least one MR allocation that is predicted to
        /// disburse.
        /// </summary>
        private void OnScheduledUpdate(ScheduledItem item)
        {
            bool fromSchedule = item != null;

            // If this was called by the global delta, then null the action
            // so that another one will be queued up on the next cycle as needed.
            if (fromSchedule)
            {
                // The field is cleared first so that MarkFulfilled or MarkFailed can schedule a
                // new update during this same pass.
                scheduledItem = null;
            }

            // Nothing happens until every requirement has been counted as either fulfilled or
            // failed. Only then is the token resumed and the batch returned to the pool, which
            // resets it.
            if (this.FulfilledCount() + this.FailedCount() == this.ItemCount())
            {
                // If we are finished, try to resume before disbanding the projected allocation.
                // The resume will try to put the MR back in line ahead of any StockLevelMonitors and
                // SinkObjects
                if (this.FulfilledCount() > 0 && this.Tracer().simulationHost != null)
                {
                    this.Tracer().simulationHost.TokenResumer.Resume(this.Tracer(), fromSchedule);
                }
                else
                {
                    this.Tracer().GetResumeTarget().ResumeToken(this.Tracer());
                }

                simulationRun.GetProcessController().Release(this);
            }
        }

        /// <summary>
        /// If not already queued up, queues up the next delta update action in
        /// response to the situation that an MR allocation succeeded or failed.
        /// Adding a new delta is the only way to trigger the delta processing
        /// loop back up.
        /// </summary>
        private void ScheduleUpdate()
        {
            // Several outcomes in the same step share one queued update, because a new one is only
            // acquired when none is pending.
            if (scheduledItem == null)
            {
                scheduledItem = simulationRun.GetModelRecord().Acquire();
                scheduledItem.Handler(scheduledCallback);
                // Queue up the action as high as possible.
                simulationRun.GetRunClock().EnqueueFirst(scheduledItem);
            }
        }

        /// <summary>
        /// Called when the run space raises the event that completes the MR allocations.
        /// </summary>
        private void OnRunSpaceFinished(object sender, System.EventArgs e)
        {
            for (int i = 0; i < this.ItemCount(); ++i)
            {
                allocations[i].CompleteWithPolicy();
            }
        }

        /// <summary>
        /// Called when the run space raises the event that marks the request as changed.
        /// </summary>
        private void OnRunSpaceChanged(object sender, System.EventArgs e)
        {
            this.SetIsDirty(true);
        }

        /// <summary>
        /// True if the run space signalled a change since the request was last reset.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// True if the projected allocation is currently executing and
        /// allows one of the MR allocations to not succeed.
        /// </summary>
        private bool allowPartial;

        /// <summary>
        /// The MR allocations.
        /// </summary>
        private readonly System.Collections.Generic.List<StockRequirement> allocations = new System.Collections.Generic.List<StockRequirement>();

        /// <summary>
        /// The number of MR allocations in this projected allocation request.
        /// </summary>
        private int itemCount;

        /// <summary>
        /// The number of MR allocations that successfully completed.
        /// </summary>
        private int fulfilledCount;

        /// <summary>
        /// The number of MR allocations that were abandoned.
        /// </summary>
        private int failedCount;

        /// <summary>
        /// The IMaterialRuntimeEvents object that this ProjectedStockAllocationRequest object belongs to.
        /// </summary>
        private readonly SimulationRun simulationRun;

        /// <summary>
        /// The IModelingLogic object executing the projected allocation.
        /// </summary>
        private TokenRunSpace tracer;

        /// <summary>
        /// The IRunSpace object executing the projected allocation.
        /// </summary>
        private ObjectRunSpace parentObjectRunSpace;

        /// <summary>
        /// The global delta action that starts up the projected allocation.
        /// </summary>
        private ScheduledItem scheduledItem;

        /// <summary>
        /// Tracks the StockEntry objects that have projected allocation.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<StockBuffer> stockBuffers = new System.Collections.Generic.HashSet<StockBuffer>();

        /// <summary>
        /// Saves the ProjectedStockAvailabilityTracker objects that were generated in the context of this projected allocation.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, BomGroupAllocation> groupAllocations = new System.Collections.Generic.Dictionary<int, BomGroupAllocation>();

        /// <summary>
        /// Cached delegate used for creating new global updates.
        /// </summary>
        private readonly BreakpointHandler scheduledCallback;

        /// <summary>
        /// Cached delegate used for ending the projected allocation.
        /// </summary>
        private readonly System.EventHandler finishedHandler;

        /// <summary>
        /// Cached event handler.
        /// </summary>
        private readonly System.EventHandler changedHandler;
    }
}
