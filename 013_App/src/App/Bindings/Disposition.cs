/*
 * Tracks flow-rate limits on the links between moving entities and regulator blocks, and pushes
 * the resulting rates to both sides. FlowConstraint keeps two kinds of limit, constraining and
 * starving, each in a volume and a weight form. It converts between the forms through the
 * subclass's density and stores the smaller of the two kinds as the current rate. When that rate
 * changes, it calls a subclass hook. DonorLink writes the rate to the entity's outflow and
 * notifies the regulator's allocation, while ReceiverLink feeds the entity's inflow and releases
 * itself on entity events. FlowTransfer2 carries one transfer's parameters and its DonorLink, and
 * FlowTransferPool reuses those objects through a queue.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentModel;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.ResourceLocations;
using App.Storage;
using App.Support;
using App.Tokens;
using Constraints;
using Dorvetec.DorvetecEnums;

namespace App.Bindings
{
    /// <summary>
    /// Base for both link kinds. A null limit means it was never set. A cleared limit is stored as
    /// positive infinity rather than null, so it still counts in HasConstraint and leaves every
    /// Math.Min unaffected. Setters and clears act only on a real change, and they do nothing once
    /// ResetConstraints has run.
    /// </summary>
    internal abstract class FlowConstraint
    {
        /// <summary>
        /// Set only by ResetConstraints and never set back to false in this class, so a reset link
        /// ignores every later setter and clear.
        /// </summary>
        bool isReset;
        /// <summary>
        /// Null means the limit was never set and +infinity means it was cleared; the effective
        /// getters treat the two differently.
        /// </summary>
        double? constrainingVolumeFlow;
        double? constrainingWeightFlow;
        UpdateLock updateLock;
        /// <summary>
        /// Starving limits follow the same null/infinity rules as the constraining ones, but their
        /// changes can be deferred through the update lock.
        /// </summary>
        double? starvingVolumeFlow;
        double? starvingWeightFlow;
        /// <summary>
        /// Cached output of UpdateCurrentRates; comparing against it lets
        /// UpdateDonorAndReceiverRates fire only when a rate really moves.
        /// </summary>
        double currentWeightRate;
        double currentVolumeRate;
        /// <summary>
        /// Divisor for weight to volume and multiplier for volume to weight in every effective
        /// getter; it is read on each call, not cached.
        /// </summary>
        protected abstract double EntityDensity { get; }
        protected abstract void UpdateDonorAndReceiverRates();
        protected abstract void OnConstraintChanged();
        protected abstract void OnStarvationChanged();
        protected abstract void OnConstrainingVolumeFlow(double? oldFlow, double newFlow);
        protected abstract void OnConstrainingWeightFlow(double? oldFlow, double newFlow);
        protected abstract void OnStarvingVolumeFlow(double? oldFlow, double newFlow);
        protected abstract void OnStarvingWeightFlow(double? oldFlow, double newFlow);
        /// <summary>
        /// Tries bj, then bl, then CurrentContainer, and uses the first non-null element. It falls back to a
        /// resource string when the entity is null or all three are null, so trace formatting never
        /// receives null here.
        /// </summary>
        protected static string DescribeEntity(TravelingEntity entity)
        {
            ElementRunSpace element = entity?.bj();
            if (element == null)
            {
                element = entity?.bl();
                if (element == null)
                {
                    element = entity?.CurrentContainer();
                }
            }
            return element?.HierarchicalName ?? ResourceStrings.ash();
        }
        /// <summary>
        /// The order is: store the value, call the trace hook with the old value, recompute the
        /// rates, then call OnConstraintChanged, so that OnConstraintChanged already sees the new
        /// rates. A null field compares unequal to any double, so the first set always fires.
        /// </summary>
        public void SetConstrainingVolumeFlow(double flow)
        {
            if (isReset)
            {
                return;
            }
            if (constrainingVolumeFlow != flow)
            {
                double? oldFlow = constrainingVolumeFlow;
                constrainingVolumeFlow = flow;
                OnConstrainingVolumeFlow(oldFlow, flow);
                UpdateCurrentRates();
                OnConstraintChanged();
            }
        }
        public void ClearConstrainingVolumeFlow()
        {
            if (isReset)
            {
                return;
            }
            // Runs when the field is null or finite; a value that is already infinite (either
            // sign, since IsInfinity matches both) counts as cleared and is left alone.
            if (!constrainingVolumeFlow.HasValue || !double.IsInfinity(constrainingVolumeFlow.Value))
            {
                double? oldFlow = constrainingVolumeFlow;
                constrainingVolumeFlow = double.PositiveInfinity;
                OnConstrainingVolumeFlow(oldFlow, double.PositiveInfinity);
                UpdateCurrentRates();
                OnConstraintChanged();
            }
        }
        /// <summary>
        /// Takes the tighter of the volume limit and the weight limit converted to volume. Example:
        /// volume 10, weight 50, density 2 gives min(10, 50/2 = 25) = 10. With no limit set it
        /// returns 0.0, not infinity.
        /// </summary>
        public double GetEffectiveVolumeFlow()
        {
            if (constrainingVolumeFlow.HasValue && constrainingWeightFlow.HasValue)
            {
                return Math.Min(constrainingVolumeFlow.Value, constrainingWeightFlow.Value / EntityDensity);
            }
            if (constrainingVolumeFlow.HasValue)
            {
                return constrainingVolumeFlow.Value;
            }
            if (constrainingWeightFlow.HasValue)
            {
                return constrainingWeightFlow.Value / EntityDensity;
            }
            return 0.0;
        }
        public void SetConstrainingWeightFlow(double flow)
        {
            if (isReset)
            {
                return;
            }
            if (constrainingWeightFlow != flow)
            {
                double? oldFlow = constrainingWeightFlow;
                constrainingWeightFlow = flow;
                OnConstrainingWeightFlow(oldFlow, flow);
                UpdateCurrentRates();
                OnConstraintChanged();
            }
        }
        public void ClearConstrainingWeightFlow()
        {
            if (isReset)
            {
                return;
            }
            if (!constrainingWeightFlow.HasValue || !double.IsInfinity(constrainingWeightFlow.Value))
            {
                double? oldFlow = constrainingWeightFlow;
                constrainingWeightFlow = double.PositiveInfinity;
                OnConstrainingWeightFlow(oldFlow, double.PositiveInfinity);
                UpdateCurrentRates();
                OnConstraintChanged();
            }
        }
        /// <summary>
        /// Mirror of GetEffectiveVolumeFlow in weight units. Example: weight 50, volume 10, density
        /// 2 gives min(50, 10*2 = 20) = 20.
        /// </summary>
        public double GetEffectiveWeightFlow()
        {
            if (constrainingWeightFlow.HasValue && constrainingVolumeFlow.HasValue)
            {
                return Math.Min(constrainingWeightFlow.Value, constrainingVolumeFlow.Value * EntityDensity);
            }
            if (constrainingWeightFlow.HasValue)
            {
                return constrainingWeightFlow.Value;
            }
            if (constrainingVolumeFlow.HasValue)
            {
                return constrainingVolumeFlow.Value * EntityDensity;
            }
            return 0.0;
        }
        /// <summary>
        /// Still true after a clear, because clearing stores infinity; only ResetConstraints brings
        /// both fields back to null.
        /// </summary>
        public bool HasConstraint()
        {
            return constrainingVolumeFlow.HasValue || constrainingWeightFlow.HasValue;
        }
        /// <summary>
        /// Created on first use, with OnUpdateLockReleased bound as its callback, so a link that
        /// never opens a scope never allocates a lock.
        /// </summary>
        UpdateLock GetUpdateLock()
        {
            if (updateLock == null)
            {
                updateLock = new UpdateLock(OnUpdateLockReleased);
            }
            return updateLock;
        }
        /// <summary>
        /// Returns the lock's b() result as an IDisposable; the lock carries OnUpdateLockReleased,
        /// which reapplies the starvation change.
        /// </summary>
        public IDisposable BeginScope()
        {
            return (IDisposable)GetUpdateLock().b();
        }
        /// <summary>
        /// With no lock yet (updateLock null) the change is applied at once; when the lock exists
        /// and its A() is true, the change is skipped here and left to OnUpdateLockReleased.
        /// </summary>
        void NotifyStarvationChanged()
        {
            if (updateLock != null && updateLock.A())
            {
                return;
            }
            ApplyStarvationChange();
        }
        /// <summary>
        /// Rates are recomputed before OnStarvationChanged so the hook observes the updated current
        /// rates.
        /// </summary>
        void ApplyStarvationChange()
        {
            UpdateCurrentRates();
            OnStarvationChanged();
        }
        /// <summary>
        /// Unlike the constraining setters, this does not call OnConstraintChanged, and it routes
        /// the rate update through NotifyStarvationChanged so that an open scope can defer it.
        /// </summary>
        public void SetStarvingVolumeFlow(double flow)
        {
            if (isReset)
            {
                return;
            }
            if (starvingVolumeFlow != flow)
            {
                double? oldFlow = starvingVolumeFlow;
                starvingVolumeFlow = flow;
                OnStarvingVolumeFlow(oldFlow, flow);
                NotifyStarvationChanged();
            }
        }
        public void ClearStarvingVolumeFlow()
        {
            if (isReset)
            {
                return;
            }
            if (!starvingVolumeFlow.HasValue || !double.IsInfinity(starvingVolumeFlow.Value))
            {
                double? oldFlow = starvingVolumeFlow;
                starvingVolumeFlow = double.PositiveInfinity;
                OnStarvingVolumeFlow(oldFlow, double.PositiveInfinity);
                NotifyStarvationChanged();
            }
        }
        /// <summary>
        /// Same min-of-converted-limits rule as GetEffectiveVolumeFlow, applied to the starving
        /// limits; 0.0 when neither is set.
        /// </summary>
        public double GetEffectiveStarvingVolume()
        {
            if (starvingVolumeFlow.HasValue && starvingWeightFlow.HasValue)
            {
                return Math.Min(starvingVolumeFlow.Value, starvingWeightFlow.Value / EntityDensity);
            }
            if (starvingVolumeFlow.HasValue)
            {
                return starvingVolumeFlow.Value;
            }
            if (starvingWeightFlow.HasValue)
            {
                return starvingWeightFlow.Value / EntityDensity;
            }
            return 0.0;
        }
        public void SetStarvingWeightFlow(double flow)
        {
            if (isReset)
            {
                return;
            }
            if (starvingWeightFlow != flow)
            {
                double? oldFlow = starvingWeightFlow;
                starvingWeightFlow = flow;
                OnStarvingWeightFlow(oldFlow, flow);
                NotifyStarvationChanged();
            }
        }
        public void ClearStarvingWeightFlow()
        {
            if (isReset)
            {
                return;
            }
            if (!starvingWeightFlow.HasValue || !double.IsInfinity(starvingWeightFlow.Value))
            {
                double? oldFlow = starvingWeightFlow;
                starvingWeightFlow = double.PositiveInfinity;
                OnStarvingWeightFlow(oldFlow, double.PositiveInfinity);
                NotifyStarvationChanged();
            }
        }
        public double GetEffectiveStarvingWeight()
        {
            if (starvingWeightFlow.HasValue && starvingVolumeFlow.HasValue)
            {
                return Math.Min(starvingWeightFlow.Value, starvingVolumeFlow.Value * EntityDensity);
            }
            if (starvingWeightFlow.HasValue)
            {
                return starvingWeightFlow.Value;
            }
            if (starvingVolumeFlow.HasValue)
            {
                return starvingVolumeFlow.Value * EntityDensity;
            }
            return 0.0;
        }
        protected bool HasStarvationLimit()
        {
            return starvingVolumeFlow.HasValue || starvingWeightFlow.HasValue;
        }
        /// <summary>
        /// isReset is set first so nothing re-enters a setter, then all four limits go to null,
        /// which makes every effective getter 0.0. The final UpdateCurrentRates drives both rates
        /// to 0 and pushes them out if they were non-zero; the per-limit trace hooks are not
        /// called.
        /// </summary>
        protected void ResetConstraints()
        {
            isReset = true;
            constrainingWeightFlow = null;
            constrainingVolumeFlow = null;
            starvingWeightFlow = null;
            starvingVolumeFlow = null;
            UpdateCurrentRates();
        }
        public double GetCurrentVolumeRate()
        {
            return currentWeightRate;
        }
        public double GetCurrentWeightRate()
        {
            return currentVolumeRate;
        }
        /// <summary>
        /// Subclasses return false to skip recomputation entirely, which leaves the cached rates
        /// and the donor/receiver untouched.
        /// </summary>
        protected virtual bool DoUpdateCurrentRates => true;
        /// <summary>
        /// Each current rate is min(starving, constraining). Example: starving weight 30 and
        /// constraining weight 20 gives 20. With no starving limit the starving side is 0.0, so the
        /// rate is 0 whatever the constraining limit. With both limits cleared the rate is
        /// infinity.
        /// </summary>
        void UpdateCurrentRates()
        {
            if (!DoUpdateCurrentRates)
            {
                return;
            }
            bool changed = false;
            double weightRate = Math.Min(GetEffectiveStarvingWeight(), GetEffectiveWeightFlow());
            if (currentWeightRate != weightRate)
            {
                currentWeightRate = weightRate;
                changed = true;
            }
            double volumeRate = Math.Min(GetEffectiveStarvingVolume(), GetEffectiveVolumeFlow());
            if (currentVolumeRate != volumeRate)
            {
                currentVolumeRate = volumeRate;
                changed = true;
            }
            // One notification covers both rates, even when both changed in the same pass.
            if (changed)
            {
                UpdateDonorAndReceiverRates();
            }
        }
        /// <summary>
        /// Applies the starvation update unconditionally, whether or not any starving limit changed
        /// while the scope was open.
        /// </summary>
        void OnUpdateLockReleased()
        {
            ApplyStarvationChange();
        }
    }
}

namespace App.Model
{
    /// <summary>
    /// Binds one entity as a flow donor to a regulator. ClearConstrainingVolumeFlow,
    /// GetEffectiveVolumeFlow and ClearConstrainingWeightFlow here hide the base members of the
    /// same name without overriding them. Calls through a DonorLink reference reach these versions,
    /// and calls through a FlowConstraint reference reach the base ones.
    /// </summary>
    internal class DonorLink : FlowConstraint
    {
        RegulatorBlock regulator;
        TravelingEntity entity;
        /// <summary>
        /// Returns the bound entity; it is null after Release.
        /// </summary>
        internal TravelingEntity ClearConstrainingVolumeFlow()
        {
            return entity;
        }
        /// <summary>
        /// Returns the bound regulator, which the trace hooks below cast to ElementRunSpace to
        /// reach the run-space context.
        /// </summary>
        internal RegulatorBlock GetEffectiveVolumeFlow()
        {
            return regulator;
        }
        /// <summary>
        /// Leaves the limits untouched. It only asks the regulator to re-evaluate its allocation
        /// when an entity is bound and the entity's owner level is exactly 0.0.
        /// </summary>
        public void ClearConstrainingWeightFlow()
        {
            if (entity != null && entity.GetRunSpaceOwner().GetLevel() == 0.0)
            {
                regulator.OnAllocationChanged(this);
            }
        }
        protected override double EntityDensity => entity.GetDensity();
        /// <summary>
        /// Builds a message only when a regulator is bound and its context's TraceFlag is set; a
        /// null regulator short-circuits to false. The old value prints as ResourceStrings.asI()
        /// when it was never set.
        /// </summary>
        protected override void OnConstrainingVolumeFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)GetEffectiveVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asi(), ClearConstrainingVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(ClearConstrainingVolumeFlow()), GetEffectiveVolumeFlow()?.HierarchicalName, newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)GetEffectiveVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// Same tracing pattern as the volume hook, with the asJ format string.
        /// </summary>
        protected override void OnConstrainingWeightFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)GetEffectiveVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asJ(), ClearConstrainingVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(ClearConstrainingVolumeFlow()), GetEffectiveVolumeFlow()?.HierarchicalName, newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)GetEffectiveVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// Constraint changes go to the entity; starvation changes go to the regulator
        /// (OnStarvationChanged).
        /// </summary>
        protected override void OnConstraintChanged()
        {
            entity?.OnDonorConstraintChanged(this);
        }
        /// <summary>
        /// Same tracing pattern, with the asj format string.
        /// </summary>
        protected override void OnStarvingVolumeFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)GetEffectiveVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asj(), ClearConstrainingVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(ClearConstrainingVolumeFlow()), GetEffectiveVolumeFlow()?.HierarchicalName, newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)GetEffectiveVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// Same tracing pattern, with the asK format string.
        /// </summary>
        protected override void OnStarvingWeightFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)GetEffectiveVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asK(), ClearConstrainingVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(ClearConstrainingVolumeFlow()), GetEffectiveVolumeFlow()?.HierarchicalName, newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)GetEffectiveVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        protected override void OnStarvationChanged()
        {
            if (regulator != null)
            {
                regulator.OnAllocationChanged(this);
            }
        }
        /// <summary>
        /// The outflow rate is written only for a live entity (not on the free list, not destroyed)
        /// and only when it differs from GetCurrentWeightRate(). The regulator is notified whether
        /// or not the entity was updated.
        /// </summary>
        protected override void UpdateDonorAndReceiverRates()
        {
            if (entity != null && !entity.IsAgentPopulationMemberOnFreeList && !entity.IsDestroyed() && entity.GetOutflowRate() != GetCurrentWeightRate())
            {
                entity.SetOutflowRate(GetCurrentWeightRate());
                entity?.OnDonorRateChanged(this);
            }
            if (regulator != null)
            {
                regulator.OnAllocationChanged(this);
            }
        }
        /// <summary>
        /// A single static delegate shared by all donor links, so registering a link allocates no
        /// closure; the link itself is passed as the owner.
        /// </summary>
        static readonly Action<object, Agent2> releasedCallback = OnAgentReleased;
        /// <summary>
        /// The entity, regulator and transfer are dereferenced directly, so none may be null.
        /// OnAllocationAdded runs last, after the entity and the transfer already point at this
        /// link.
        /// </summary>
        public DonorLink(TravelingEntity entity, RegulatorBlock regulator, FlowTransfer2 transfer)
        {
            this.regulator = regulator;
            this.entity = entity;
            this.entity.SetFlowDonor(this);
            this.entity.RegisterCallback(this, releasedCallback);
            transfer.SetDonorLink(this);
            this.regulator.OnAllocationAdded(transfer, this);
        }
        /// <summary>
        /// Registered with the DonorLink as owner, so the cast matches; it releases with
        /// ensureCurrentInput left at true.
        /// </summary>
        static void OnAgentReleased(object owner, Agent2 agent)
        {
            (owner as DonorLink).Release();
        }
        /// <summary>
        /// Calling it again is harmless, since a null entity returns at once. ResetConstraints runs
        /// first so the zeroed rates reach the entity and regulator while both are still bound. The
        /// second null check stops the teardown if those notifications already released the link.
        /// </summary>
        public void Release(bool ensureCurrentInput = true)
        {
            if (entity == null)
            {
                return;
            }
            ResetConstraints();
            if (entity == null)
            {
                return;
            }
            ((Agent2)entity).UnregisterCallback(this);
            entity.ReleaseFlowDonor(this);
            regulator?.OnAllocationRemoved(this);
            if (ensureCurrentInput)
            {
                regulator?.EnsureCurrentInput();
            }
            entity = null;
            regulator = null;
        }
    }
}

namespace App.Model
{
    /// <summary>
    /// Binds a regulator to an entity as the flow receiver. The link releases itself when the agent
    /// is released, when a fired event fails the keep rule in OnTriggerFired, or when the entity's
    /// link changes. Several members hide base members of the same name, and its instance
    /// DescribeEntity is the attach step, separate from the static base method.
    /// </summary>
    internal class ReceiverLink : FlowConstraint
    {
        /// <summary>
        /// A null argument leaves the link unbound, with no subscriptions, and DoUpdateCurrentRates
        /// false. currentLink records bj() as the baseline that OnLinkChanged compares against.
        /// </summary>
        internal void DescribeEntity(TravelingEntity link)
        {
            entity = link;
            if (entity != null)
            {
                entity.RegisterCallback(this, releasedCallback);
                // The handler getters return cached delegates, so Release can remove the same
                // instances it added here.
                entity.GetHierarchicalDisplayName().A(GetFiredHandler());
                entity.AddLinkChangedHandler(GetLinkChangedHandler());
                entity.SetFlowReceiver(this);
                currentLink = entity.bj();
            }
        }
        public RegulatorBlock ClearConstrainingVolumeFlow()
        {
            return regulator;
        }
        public TravelingEntity GetEffectiveVolumeFlow()
        {
            return entity;
        }
        protected override double EntityDensity => entity.GetDensity();
        /// <summary>
        /// Traces only when a regulator is bound with TraceFlag set; the arguments are the
        /// regulator name first, then the entity name and its description.
        /// </summary>
        protected override void OnConstrainingVolumeFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)ClearConstrainingVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.ask(), ClearConstrainingVolumeFlow()?.HierarchicalName, GetEffectiveVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(GetEffectiveVolumeFlow()), newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)ClearConstrainingVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// Same tracing pattern, with the asL format string.
        /// </summary>
        protected override void OnConstrainingWeightFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)ClearConstrainingVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asL(), ClearConstrainingVolumeFlow()?.HierarchicalName, GetEffectiveVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(GetEffectiveVolumeFlow()), newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)ClearConstrainingVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// Constraint changes go to the regulator; starvation changes go to the entity, the reverse
        /// of DonorLink.
        /// </summary>
        protected override void OnConstraintChanged()
        {
            if (regulator != null)
            {
                regulator.OnFlowSourceChanged(this);
            }
        }
        /// <summary>
        /// Same tracing pattern, with the asl format string.
        /// </summary>
        protected override void OnStarvingVolumeFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)ClearConstrainingVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asl(), ClearConstrainingVolumeFlow()?.HierarchicalName, GetEffectiveVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(GetEffectiveVolumeFlow()), newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)ClearConstrainingVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// Same tracing pattern, with the asM format string.
        /// </summary>
        protected override void OnStarvingWeightFlow(double? oldFlow, double newFlow)
        {
            if (((ElementRunSpace)ClearConstrainingVolumeFlow())?.GetRunSpaceContext().TraceFlag ?? false)
            {
                string message = string.Format(ResourceStrings.asM(), ClearConstrainingVolumeFlow()?.HierarchicalName, GetEffectiveVolumeFlow()?.HierarchicalName, FlowConstraint.DescribeEntity(GetEffectiveVolumeFlow()), newFlow, oldFlow?.ToString() ?? ResourceStrings.asI());
                ((ElementRunSpace)ClearConstrainingVolumeFlow()).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, message);
            }
        }
        protected override void OnStarvationChanged()
        {
            if (entity != null)
            {
                entity.OnReceiverStarvationChanged(this);
            }
        }
        /// <summary>
        /// Without an entity the setters still store limits, but no rates are computed or pushed.
        /// </summary>
        protected override bool DoUpdateCurrentRates => entity != null;
        /// <summary>
        /// Runs only when DoUpdateCurrentRates passed, so entity is non-null here; the regulator is
        /// dereferenced without a check. OnReceiverRateChanged fires only when
        /// SetReceiverInflowRate reports true.
        /// </summary>
        protected override void UpdateDonorAndReceiverRates()
        {
            regulator.OnFlowSourceChanged(this);
            if (!entity.IsAgentPopulationMemberOnFreeList && entity.SetReceiverInflowRate(this, GetCurrentWeightRate()) && entity != null)
            {
                entity.OnReceiverRateChanged(this);
            }
        }
        static readonly Action<object, Agent2> releasedCallback = OnAgentReleased;
        /// <summary>
        /// A separate lock from the base class's private one, built without a callback.
        /// CommitTransfer holds its b() scope, and OnTriggerFired checks its A().
        /// </summary>
        readonly UpdateLock updateLock = new UpdateLock(null);
        EventHandler<EventFiredArgs> firedHandler;
        EventHandler<TravelingEntity.LinkEventArgs> linkChangedHandler;
        /// <summary>
        /// Hides the base HasConstraint and reports the active flag, not whether any limit is set.
        /// </summary>
        public bool HasConstraint()
        {
            return active;
        }
        public void SetActive(bool value)
        {
            active = value;
        }
        /// <summary>
        /// The regulator must be non-null; the link may be null, which yields an unbound receiver
        /// that is still registered as a flow source.
        /// </summary>
        public ReceiverLink(RegulatorBlock regulator, TravelingEntity link)
        {
            this.regulator = regulator;
            DescribeEntity(link);
            this.regulator.OnFlowSourceAdded(this);
        }
        /// <summary>
        /// Passes true, so a link released this way stays active, while Release() from the event
        /// handlers defaults to false.
        /// </summary>
        static void OnAgentReleased(object owner, Agent2 agent)
        {
            (owner as ReceiverLink).Release(true);
        }
        /// <summary>
        /// Stops at once if already released. Zeroed rates are pushed while still bound. Then every
        /// subscription made in DescribeEntity is undone, active is set, the regulator is told, and
        /// both references are dropped.
        /// </summary>
        internal void Release(bool active = false)
        {
            if (entity == null)
            {
                return;
            }
            ResetConstraints();
            if (entity != null)
            {
                ((Agent2)entity).UnregisterCallback(this);
                entity.GetHierarchicalDisplayName().a(GetFiredHandler());
                entity.RemoveLinkChangedHandler(GetLinkChangedHandler());
                entity.ReleaseFlowReceiver(this);
            }
            SetActive(active);
            regulator?.OnFlowSourceRemoved(this);
            regulator = null;
            entity = null;
        }
        /// <summary>
        /// Created once and reused, so add and remove see the same delegate instance.
        /// </summary>
        EventHandler<EventFiredArgs> GetFiredHandler()
        {
            if (firedHandler == null)
            {
                firedHandler = OnTriggerFired;
            }
            return firedHandler;
        }
        EventHandler<TravelingEntity.LinkEventArgs> GetLinkChangedHandler()
        {
            if (linkChangedHandler == null)
            {
                linkChangedHandler = OnLinkChanged;
            }
            return linkChangedHandler;
        }
        /// <summary>
        /// The commit runs inside the updateLock scope that OnTriggerFired consults. The local copy
        /// keeps the commit working on the same entity even if a handler raised during
        /// CommitFilling releases this link and nulls the field.
        /// </summary>
        public void CommitTransfer()
        {
            if (entity != null)
            {
                using (updateLock.b())
                {
                    TravelingEntity current = entity;
                    current.CommitFilling();
                    // Only an entity left as an empty flow piece is passed to A() on its
                    // display-name object.
                    if (current.IsEmptyFlowPiece())
                    {
                        current.GetHierarchicalDisplayName().A((ObjectRunSpace)current);
                    }
                }
            }
        }
        /// <summary>
        /// Returned by HasConstraint and written only by SetActive, which Release calls.
        /// </summary>
        bool active;
        /// <summary>
        /// The link is kept only when HasFlowReceiver() is true, owner j() is exactly 0.0, and no commit is in
        /// progress. Any other combination, including a null entity, releases it.
        /// </summary>
        void OnTriggerFired(object sender, EventFiredArgs e)
        {
            if (entity != null && entity.HasFlowReceiver() && entity.GetRunSpaceOwner().GetLevel() == 0.0 && !updateLock.A())
            {
                return;
            }
            Release();
        }
        RegulatorBlock regulator;
        TravelingEntity entity;
        /// <summary>
        /// The first event after binding with no recorded link just records it. A different link
        /// object than the recorded one releases the receiver; the same object simply re-records.
        /// The comparison is by reference, through the object casts.
        /// </summary>
        void OnLinkChanged(object sender, TravelingEntity.LinkEventArgs e)
        {
            if (currentLink != null && (object)currentLink != (object)e.GetLink())
            {
                Release();
                return;
            }
            currentLink = e.GetLink();
        }
        LinkRuntime currentLink;
        /// <summary>
        /// Hides the base BeginScope; it needs a bound regulator and returns its
        /// SoleAllocatedEntity.
        /// </summary>
        public TravelingEntity BeginScope()
        {
            return regulator.SoleAllocatedEntity;
        }
        /// <summary>
        /// True only for a strictly positive total request rate; zero or negative gives false.
        /// </summary>
        public bool HasDonorFlow()
        {
            return regulator.GetTotalRequestRate() > 0.0;
        }
    }
}

namespace App.Model
{
    /// <summary>
    /// Parameter holder for one transfer, reused through FlowTransferPool. Initialize overwrites
    /// the eight construction values. donorLink and volumeRate are set separately, and Clear zeroes
    /// them, so a reused instance never carries an old donor link.
    /// </summary>
    internal class FlowTransfer2 : ITokenContext
    {
        internal void Initialize(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object associatedObject, LinkSelector.SelectionCriteria flowPolicy, NodeOutputFlowStrategy outputFlowStrategy, NodeSplitAllocationRule splitAllocationRule, NodeInput routingPolicy)
        {
            this.token = token;
            this.entity = entity;
            this.transferType = transferType;
            this.associatedObject = associatedObject;
            this.flowPolicy = flowPolicy;
            this.outputFlowStrategy = outputFlowStrategy;
            this.splitAllocationRule = splitAllocationRule;
            this.routingPolicy = routingPolicy;
        }
        public TokenRunSpace GetToken()
        {
            return token;
        }
        public TravelingEntity GetEntity()
        {
            return entity;
        }
        public TransferToType GetTransferType()
        {
            return transferType;
        }
        public object GetAssociatedObject()
        {
            return associatedObject;
        }
        public void SetAssociatedObject(object value)
        {
            associatedObject = value;
        }
        public LinkSelector.SelectionCriteria GetFlowPolicy()
        {
            return flowPolicy;
        }
        public NodeOutputFlowStrategy GetOutputFlowStrategy()
        {
            return outputFlowStrategy;
        }
        public NodeSplitAllocationRule GetSplitAllocationRule()
        {
            return splitAllocationRule;
        }
        public NodeInput GetRoutingPolicy()
        {
            return routingPolicy;
        }
        public DonorLink GetDonorLink()
        {
            return donorLink;
        }
        public void SetDonorLink(DonorLink value)
        {
            donorLink = value;
        }
        public double GetVolumeRate()
        {
            return volumeRate;
        }
        public void SetVolumeRate(double value)
        {
            volumeRate = value;
        }
        /// <summary>
        /// Finds the pool through the entity's run-space context, so it must be called while entity
        /// is still set; the pool then runs Clear.
        /// </summary>
        public void Recycle()
        {
            ((ElementRunSpace)entity).GetRunSpaceContext().GetFlowTransferPool().RecycleTransfer(this);
        }
        /// <summary>
        /// Drops the object references and zeroes the rate. transferType and the three policy
        /// fields keep their old values until the next Initialize overwrites them.
        /// </summary>
        internal void Clear()
        {
            token = null;
            entity = null;
            associatedObject = null;
            donorLink = null;
            volumeRate = 0.0;
        }
        TokenRunSpace token;
        TravelingEntity entity;
        TransferToType transferType;
        object associatedObject;
        LinkSelector.SelectionCriteria flowPolicy;
        NodeOutputFlowStrategy outputFlowStrategy;
        NodeSplitAllocationRule splitAllocationRule;
        NodeInput routingPolicy;
        DonorLink donorLink;
        double volumeRate;
        /// <summary>
        /// Only one case blocks: an associated ContainerRunSpace whose parent reports a pending
        /// size binding. A null or non-container associated object always proceeds.
        /// </summary>
        public bool CanProceed()
        {
            if (GetAssociatedObject() is ContainerRunSpace container && container.ParentObjectRunSpace2.IsSizeBindingPending())
            {
                return false;
            }
            return true;
        }
        TokenRunSpace ITokenContext.TokenRunSpace => GetToken();
        /// <summary>
        /// Through the interface, the entity serves as the associated object, not the
        /// associatedObject field.
        /// </summary>
        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace => entity;
    }
}

namespace App.Bindings
{
    /// <summary>
    /// Unbounded first-in-first-out pool: new instances are created on demand and recycled ones are
    /// reused oldest first.
    /// </summary>
    internal class FlowTransferPool
    {
        /// <summary>
        /// Both the fresh and the reused paths go through Initialize, so callers get the same state
        /// either way.
        /// </summary>
        public FlowTransfer2 CreateTransfer(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object associatedObject, LinkSelector.SelectionCriteria flowPolicy, NodeOutputFlowStrategy outputFlowStrategy, NodeSplitAllocationRule splitAllocationRule, NodeInput routingPolicy)
        {
            FlowTransfer2 transfer = null;
            if (pool.Count == 0)
            {
                transfer = new FlowTransfer2();
            }
            else
            {
                transfer = pool.Dequeue();
            }
            transfer.Initialize(token, entity, transferType, associatedObject, flowPolicy, outputFlowStrategy, splitAllocationRule, routingPolicy);
            return transfer;
        }
        /// <summary>
        /// Alias of CreateTransfer with identical arguments.
        /// </summary>
        public FlowTransfer2 Acquire(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object associatedObject, LinkSelector.SelectionCriteria flowPolicy, NodeOutputFlowStrategy outputFlowStrategy, NodeSplitAllocationRule splitAllocationRule, NodeInput routingPolicy) => CreateTransfer(token, entity, transferType, associatedObject, flowPolicy, outputFlowStrategy, splitAllocationRule, routingPolicy);
        /// <summary>
        /// Each call enqueues the instance, so a transfer should be recycled once per acquisition,
        /// and only after its last use.
        /// </summary>
        public void RecycleTransfer(FlowTransfer2 transfer)
        {
            transfer.Clear();
            pool.Enqueue(transfer);
        }
        readonly Queue<FlowTransfer2> pool = new Queue<FlowTransfer2>();
    }
}
