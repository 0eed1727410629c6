/*
 * Runs one early-release trigger row for a batch stage. Configure evaluates the trigger kind, then
 * either sets up a timed wait item or subscribes to a resolved event, and stores the decision kind
 * and the condition-or-probability slot. When the wait elapses or the event fires, Decide
 * evaluates the decision, and SetReleasing records the outcome, asking the stage's run space for
 * reevaluation when releasing turns on. BatchStage reads IsReleasing to let a batch go before
 * every level is full. It calls Suspend and Resume through its StartReleaseRules and
 * StopReleaseRules, and calls Reset before the stage returns to its pool.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Storage;
using Constraints;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace AgentStatistics
{
    /// <summary>
    /// Class for handling Batch Release Early options (e.g, time-based
    /// or event-based).
    /// </summary>
    internal class ReleaseRule
    {
        private readonly SimulationRun simulationRun;
        private readonly BatchStage stage;

        /// <summary>
        /// Only TimeBased and EventBased are acted on. Any other value leaves the rule with no wait
        /// item or subscription, so Suspend, Resume and DescribeTrigger add nothing for it.
        /// </summary>
        private ReleaseBatchEarlyTriggerType triggerType;
        private double waitDuration;
        private ReleaseBatchEarlyDecisionType decisionType;

        private ResolvedSlot<ExpressionProperty> conditionOrProbability;
        private int level;

        /// <summary>
        /// Stays true until a Conditional or Probabilistic decision turns it off or Reset clears
        /// it. An Always decision never turns it off.
        /// </summary>
        private bool releasing;

        /// <summary>
        /// Null before a time trigger is configured, after it elapses and after Reset, so Suspend
        /// and Resume skip it at those times.
        /// </summary>
        private ScheduledItem waitItem;
        /// <summary>
        /// Both handlers are built once in the constructor and reused each time a pooled rule is
        /// configured again.
        /// </summary>
        private readonly BreakpointHandler elapsedHandler;
        private readonly System.EventHandler<EventFiredArgs> eventHandler;

        private ElementEvent triggerEvent;
        /// <summary>
        /// Null means not subscribed. Suspend clears it, and Resume subscribes again only when it
        /// is null.
        /// </summary>
        private EventTrigger subscription;

        internal ReleaseRule(SimulationRun simulationRun, BatchStage stage)
        {
            this.simulationRun = simulationRun;
            this.stage = stage;
            this.elapsedHandler = new(this.OnWaitElapsed);
            this.eventHandler = new System.EventHandler<EventFiredArgs>(this.OnEventFired);
        }

        /// <summary>
        /// Gets the values for the event and time-based release triggers and
        /// the decisions to make when release is triggered
        /// </summary>
        internal void Configure(ResolvedSlot<EnumPropertyItem> triggerTypePropertyInstance, ResolvedSlot<ExpressionProperty> waitDurationPropertyInstance, ResolvedSlot<EventNameProperty> triggeringEventNamePropertyInstance, ResolvedSlot<EnumPropertyItem> releaseDecisionTypePropertyInstance, ResolvedSlot<ExpressionProperty> releaseConditionOrProbabilityPropertyInstance, int level)
        {
            using (var proxy = this.simulationRun.GetRunSpacePool().A(this.stage.LocationObject, this.stage.LocationObject.CurrentLocationParent, this.stage.GetRunSpace().ParentObjectRunSpace2, this.stage.GetToken().GetTableRowReferences()))
            {
                this.triggerType = (ReleaseBatchEarlyTriggerType)triggerTypePropertyInstance.EvaluateEnum(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, level);
                switch (this.triggerType)
                {
                    case ReleaseBatchEarlyTriggerType.TimeBased:
                        this.waitDuration = waitDurationPropertyInstance.Evaluate(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, level).A();
                        // A negative duration is reported but not rejected. It then takes the
                        // no-delay branch below, just like a zero duration.
                        if (this.waitDuration < 0.0)
                        {
                            ErrorReporter.Report(this.stage.GetRunSpace(), waitDurationPropertyInstance.GetValue(), string.Format(ResourceStrings.ln(), this.simulationRun.ConvertUnits(this.waitDuration, UnitType.Time).ToString(), this.simulationRun.GetUnitLabel(UnitType.Time) + " ", waitDurationPropertyInstance.GetValue().bD()));
                        }
                        this.waitItem = this.simulationRun.GetModelRecord().A();
                        this.waitItem.Handler(this.elapsedHandler);
                        // Durations above double.Epsilon get a due time waitDuration past the run
                        // clock's d() and go to the clock's A. Zero, double.Epsilon itself and
                        // negative durations go to its D instead.
                        if (this.waitDuration > double.Epsilon)
                        {
                            this.waitItem.DueTime(this.simulationRun.GetRunClock().d() + this.waitDuration);
                            this.simulationRun.GetRunClock().A(this.waitItem);
                        }
                        else
                        {
                            this.simulationRun.GetRunClock().D(this.waitItem);
                        }
                        break;
                    case ReleaseBatchEarlyTriggerType.EventBased:
                        // When no event resolves, the rule has no subscription, so this trigger
                        // never reaches Decide.
                        this.triggerEvent = ElementResolver.ResolveChangeoverMatrixByProperty(proxy, triggeringEventNamePropertyInstance, level);
                        this.subscription = (this.triggerEvent == null) ? null : this.triggerEvent.Subscribe(null, this.eventHandler, false);
                        break;
                }
                // The decision kind is read whatever the trigger type.
                this.decisionType = (ReleaseBatchEarlyDecisionType)releaseDecisionTypePropertyInstance.EvaluateEnum(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, level);

                // Only the slot is kept. The condition or probability is evaluated when the
                // trigger fires, so it reflects the state at that moment.
                this.conditionOrProbability = releaseConditionOrProbabilityPropertyInstance;
                this.level = level;
            }
        }

        /// <summary>
        /// Cancels the wait or unsubscribes from the event
        /// </summary>
        internal void Suspend()
        {
            switch (this.triggerType)
            {
                case ReleaseBatchEarlyTriggerType.TimeBased:
                    {
                        // After the wait has elapsed, waitItem is null, so a fired time trigger is
                        // not cancelled or rescheduled.
                        this.waitItem?.Cancel();
                        return;
                    }
                case ReleaseBatchEarlyTriggerType.EventBased:
                    {
                        if
                        (
                            this.triggerEvent != null && this.subscription != null
                        )
                        {
                            this.triggerEvent.Unsubscribe(this.subscription);
                            // Clearing the handle lets Resume subscribe again.
                            this.subscription = null;
                        }
                        return;
                    }
            }
        }

        /// <summary>
        /// Reschedules the wait or resubscribes for the event
        /// </summary>
        internal void Resume()
        {
            switch (this.triggerType)
            {
                case ReleaseBatchEarlyTriggerType.TimeBased:
                    {
                        this.waitItem?.Schedule();
                        return;
                    }
                case ReleaseBatchEarlyTriggerType.EventBased:
                    {
                        if
                        (
                            this.triggerEvent != null && this.subscription == null
                        )
                        {
                            this.subscription = this.triggerEvent.Subscribe(null, this.eventHandler, false);
                        }
                        return;
                    }
            }
        }

        /// <summary>
        /// Whether the batch may be released early
        /// </summary>
        /// <returns></returns>
        internal bool IsReleasing()
        {
            return this.releasing;
        }

        private void SetReleasing
        (
            bool value
        )
        {
            // Only a change acts, so repeated decisions with the same outcome neither trace again
            // nor request another reevaluation.
            if (this.releasing != value)
            {
                this.releasing = value;
                if (this.releasing)
                {
                    if (this.stage.GetToken().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.asm(), this.DescribeTrigger(), this.stage.LocationObject.HierarchicalName, this.stage.GetRunSpace().HierarchicalName);
                        this.stage.GetToken().traceMethod(this.stage.GetToken(), ExperimentPhase.Member0, message);
                    }
                    // Turning on asks the stage's run space for reevaluation; turning off only
                    // traces.
                    this.stage.GetRunSpace().RequestReevaluation();
                    return;
                }
                if (this.stage.GetToken().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.asN(), this.DescribeTrigger(), this.stage.LocationObject.HierarchicalName, this.stage.GetRunSpace().HierarchicalName);
                    this.stage.GetToken().traceMethod(this.stage.GetToken(), ExperimentPhase.Member0, message);
                }
            }
        }

        /// <summary>
        /// Clean up to release to pool
        /// </summary>
        internal void Reset()
        {
            // Any remaining wait item is passed to the run clock's F and the model record's A
            // before the reference is dropped. An active subscription is removed, so the pooled
            // rule keeps no reference to the item or the event.
            if (this.waitItem != null)
            {
                this.simulationRun.GetRunClock().F(this.waitItem);
                this.simulationRun.GetModelRecord().A(this.waitItem);
            }
            if ( this.triggerEvent != null && this.subscription != null)
            {
                this.triggerEvent.Unsubscribe(this.subscription);
            }

            this.waitItem = null;
            this.triggerEvent = null;
            this.subscription = null;

            // A reused rule starts out not releasing.
            this.releasing = false;
        }

        /// <summary>
        /// Check whether or not to release batch
        /// </summary>
        private void Decide()
        {
            // An unknown decision type leaves releasing unchanged.
            switch (this.decisionType)
            {
                case ReleaseBatchEarlyDecisionType.Always:
                    {
                        this.SetReleasing(true);
                        return;
                    }
                case ReleaseBatchEarlyDecisionType.Conditional:
                    {
                        this.SetReleasing(this.EvaluateCondition());
                        return;
                    }
                case ReleaseBatchEarlyDecisionType.Probabilistic:
                    {
                        double prob = this.EvaluateProbability();
                        double num = this.simulationRun.GetRandomStreams().A(0).A(0.0, 1.0, this.simulationRun.GetRandomnessDisabled());
                        // Releases when the probability is positive and num does not exceed it.
                        // With prob 0.3, num 0.25 releases and num 0.31 sets releasing to false;
                        // prob 0 never releases, even when num is 0.
                        this.SetReleasing(prob > 0.0 && num <= prob);
                        return;
                    }
                default:
                    return;
            }
        }

        private bool EvaluateCondition()
        {
            using (var proxy = this.simulationRun.GetRunSpacePool().A(this.stage.LocationObject, this.stage.LocationObject.CurrentLocationParent, this.stage.GetRunSpace().ParentObjectRunSpace2, this.stage.GetToken().GetTableRowReferences()))
            {
                var value = this.conditionOrProbability.Evaluate(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, this.level);
                // Any positive value counts as true; 0 and negative values are false.
                return value.A() > 0.0;
            }
        }

        private double EvaluateProbability()
        {
            using (var proxy = this.simulationRun.GetRunSpacePool().A(this.stage.LocationObject, this.stage.LocationObject.CurrentLocationParent, this.stage.GetRunSpace().ParentObjectRunSpace2, this.stage.GetToken().GetTableRowReferences()))
            {
                double num = this.conditionOrProbability.Evaluate(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, this.level).A();
                // Values outside 0 to 1 are reported but still returned and used by Decide.
                if (num < 0.0 || num > 1.0)
                {
                    ErrorReporter.Report(this.stage.GetRunSpace(), this.conditionOrProbability.GetValue(), string.Format(ResourceStrings.MB(), num.ToString()));
                }
                return num;
            }
        }

        private void OnWaitElapsed(ScheduledItem item)
        {
            // The item has fired, so it is dropped before deciding, and Suspend, Resume and Reset
            // no longer see it.
            this.waitItem = null;
            this.Decide();
        }

        private void OnEventFired(object sender, EventFiredArgs args)
        {
            this.Decide();
        }

        private string DescribeTrigger()
        {
            // Trace text starts with the trigger type in brackets. It is followed by the converted
            // duration and the time unit label, or by the event's hierarchical name, which is
            // empty when no event resolved.
            string description = "[" + this.triggerType.ToString() + "]";
            switch (this.triggerType)
            {
                case ReleaseBatchEarlyTriggerType.TimeBased:
                    description = description + this.simulationRun.ConvertUnits(this.waitDuration, UnitType.Time).ToString() + " " + this.simulationRun.GetUnitLabel(UnitType.Time);
                    break;
                case ReleaseBatchEarlyTriggerType.EventBased:
                    description += this.triggerEvent?.GetHierarchicalName();
                    break;
            }
            return description;
        }
    }
}
