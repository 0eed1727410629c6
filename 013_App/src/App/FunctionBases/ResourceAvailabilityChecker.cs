/*
 * Tracks one seize requirement for an object: it finds which candidate resources can supply the
 * required units, asks for or seizes those units, and decides when the requirement has finished or
 * been cancelled. Activate resets the per-requirement state, opens a usage interval and gathers
 * the candidates. TryAllocate and IsResourceAvailable filter and rank the candidates, and Seize
 * consumes units while updating seizedCount and consumedAmounts. While units are still owed,
 * ReleaseResources registers wait-state observers on each candidate's resource state, and those
 * observers later drive TryProceed and Proceed. When nothing more is owed or a release is forced,
 * ReleaseResources removes the observers, the forced-schedule subscription and any scheduled
 * evaluation, then reports OnFinished or OnCancelled to the context.
 */
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Tokens;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using AutoCompleteProviders;
using Constraints;
using Containers;

using System;
using System.Collections.Generic;

using Dorvetec.DorvetecEnums;
using ResourceSeizing;

namespace App.FunctionBases
{
    /// <summary>
    /// Implements ITokenContext by passing the token and associated object through from the request
    /// context.
    /// </summary>
    internal class ResourceAvailabilityChecker : ITokenContext
    {
        #region FIELDS

        /// <summary>
        /// Counts successful Seize calls, one per seizure rather than per unit; RemainingAmount
        /// subtracts it from the requirement's resource count.
        /// </summary>
        private int seizedCount;
        /// <summary>
        /// Set only by ForceRelease and reset by Activate; while true, ReleaseResources ends the
        /// requirement even if units are still owed or the context waits for state changes.
        /// </summary>
        private bool forceRelease;
        /// <summary>
        /// The request this checker serves, fixed for the checker's lifetime, while requestState is
        /// replaced on each Activate.
        /// </summary>
        private readonly IResourceRequestContext context;
        private SeizeResourceRequirement requestState;
        private SimulationRun run;
        /// <summary>
        /// Opened in Activate only when the run keeps a usage log, then closed and set to null when
        /// the requirement ends.
        /// </summary>
        private ConstraintRecord availabilityInterval;
        /// <summary>
        /// Created once in the constructor so the same delegate is used to subscribe to and
        /// unsubscribe from the forced schedule's StatusChanged event.
        /// </summary>
        private readonly EventHandler<ConstraintEventArgs> constraintChangedHandler;
        /// <summary>
        /// Handler attached to each rented evaluation item by ScheduleConstraintEvaluation.
        /// </summary>
        private readonly BreakpointHandler evaluationHandler;
        /// <summary>
        /// Set by ReleaseResources when the requirement ends with something seized or nothing owed;
        /// HasEnded turns true and most entry points return early.
        /// </summary>
        private bool finished;
        /// <summary>
        /// Set by ReleaseResources when the requirement ends with nothing seized and units still
        /// owed; mutually exclusive with finished after that call.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// Filled by CollectAllocations through a ref argument; Seize removes entries as they are
        /// seized, and checkedIndices refers to positions in this list.
        /// </summary>
        private List<ConstraintCandidate> resourceCandidates = new List<ConstraintCandidate>();
        /// <summary>
        /// Scratch list rebuilt by TryAllocate; IsResourceAvailable also reads it to count units
        /// already earmarked for the same resource in the current pass.
        /// </summary>
        private readonly List<ConstraintCandidate> availableCandidates = new List<ConstraintCandidate>();
        /// <summary>
        /// One ranked selection per resource, built lazily by GetOrCreateAllocation and dropped
        /// when that resource is seized or the requirement ends.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, RankedSelection<ResourceAvailabilityChecker>> selections = new Dictionary<ObjectRunSpace, RankedSelection<ResourceAvailabilityChecker>>();
        /// <summary>
        /// Units seized from each resource, summed over all Seize calls since the last Activate.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, int> consumedAmounts = new Dictionary<ObjectRunSpace, int>();
        /// <summary>
        /// One observer per candidate resource, also registered with that resource's state so a
        /// change there can wake this checker through TryProceed and Proceed.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, QueueItem<ResourceAvailabilityChecker>> waitStates = new Dictionary<ObjectRunSpace, QueueItem<ResourceAvailabilityChecker>>();
        /// <summary>
        /// At most one pending forced-schedule evaluation on the run clock; null when none is
        /// scheduled.
        /// </summary>
        private ScheduledItem evaluationItem = null;
        /// <summary>
        /// Candidate positions already checked against the forced schedule; CheckAvailability
        /// records -1 here because it has no candidate position.
        /// </summary>
        private readonly HashSet<int> checkedIndices = new HashSet<int>();
        
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Only wires the handlers; run and requestState stay unset until Activate, so members that
        /// read them need Activate first.
        /// </summary>
        public ResourceAvailabilityChecker(IResourceRequestContext requestContext)
        {
            context = requestContext;
            constraintChangedHandler = this.OnConstraintChanged;
            evaluationHandler = this.OnEvaluationStarting;
        }

        #endregion

        #region PROPERTIES

        [System.Runtime.CompilerServices.SpecialName]
        public IResourceRequestContext Context()
        {
            return context;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public SeizeResourceRequirement RequestState()
        {
            return requestState;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetRequestState(SeizeResourceRequirement value)
        {
            requestState = value;
        }
        /// <summary>
        /// Starts a new requirement and must run before TryAllocate, Seize or ReleaseResources,
        /// which read run and requestState.
        /// </summary>
        internal void Activate(SeizeResourceRequirement requirement)
        {
            this.SetRequestState(requirement);
            // The associated object is cast to ElementRunSpace to reach the run context that
            // supplies the clock, usage log and seize rules.
            run = ((ElementRunSpace)this.Context().AssociatedObject()).GetRunSpaceContext();
            forceRelease = false;
            this.SetSeizedCount(0);
            this.consumedAmounts.Clear();
            this.SetFinished(false);
            this.SetCancelled(false);
            // Marks the entity as waiting on constraints; ReleaseResources calls EndConstraintWait
            // when the requirement ends.
            this.Context().Token().GetEntity()?.BeginConstraintWait();
            if (run.HasUsageLog())
            {
                // Records the interval against the entity's C() value, or 0 when the token has no
                // entity.
                availabilityInterval = run.OpenInterval(this.Context().AssociatedObject(), this.Context().Token().GetEntity()?.C()??0, "Resource Availability", requirement.GetHierarchicalName(), requirement.GetPopulationName(), requirement.GetDisplayName());
                // Subscribes to forced-schedule changes only when there is a usage log, reports
                // are enabled and the schedule has constraints, then queues an initial evaluation.
                if (this.Context().ForcedSchedule()?.AllConstraints.Count > 0 && run.GetReportsEnabled())
                {
                    //subscribe to forced schedule availability changed
                    this.Context().ForcedSchedule().StatusChanged += constraintChangedHandler;
                    ScheduleConstraintEvaluation();
                }
            }
            // Passed by ref so the requirement can fill or replace the candidate list.
            this.RequestState().CollectAllocations(ref this.resourceCandidates);
            // Runs each candidate resource's OnNewSeizeProcess, when one is set, once per
            // candidate with the seizing object as context.
            for (int i = 0; i < this.resourceCandidates.Count; i++)
            {
                this.resourceCandidates[i].Resource().GetResourceState().OnNewSeizeProcess?.ExecuteProcess(this.Context().AssociatedObject(), null, null, null, null, default, false, false);
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int SeizedCount()
        {
            return seizedCount;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeizedCount(int value)
        {
            seizedCount = value;
        }
        /// <summary>
        /// Example: a requirement for 3 resources with 2 seizures done gives 3 - 2 = 1; Seize stops
        /// counting once this reaches 0.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int RemainingAmount()
        {
            return this.RequestState().GetResourceCount() - this.SeizedCount();
        }
        /// <summary>
        /// Resets the requirement's cache, traces what is still owed, and hands over to
        /// ReleaseResources, which either keeps waiting or ends the requirement.
        /// </summary>
        internal void Complete()
        {
            this.RequestState().ResetCache();
            if (this.Context().Token().TraceFlag)
            {
                string format = ResourceStrings.TraceRequirementCompleting();
                object[] args = { this.Context().AssociatedObject().HierarchicalName, this.RequestState().SeizeType().ToString(), this.RequestState().ResourceLabel(), this.RemainingAmount().ToString() };
                string message = String.Format(format, args);
                this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
            }
            this.ReleaseResources();
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Returns 0 for resources this requirement has not seized since the last Activate.
        /// </summary>
        public int GetConsumedAmount(ObjectRunSpace resource)
        {
            int amount;
            if (consumedAmounts.TryGetValue(resource, out amount))
            {
                return amount;
            }
            return 0;
        }

        /// <summary>
        /// Does nothing once the requirement has ended; otherwise gives each candidate resource an
        /// observer if it lacks one.
        /// </summary>
        internal void RegisterWaitStates()
        {
            if (HasEnded())
                return;

            //wrapped in a trace only condition to save computation
            if (this.Context().Token().TraceFlag)
            {
                string format = ResourceStrings.TraceRegisteringWaitStates();
                object[] args = { this.Context().AssociatedObject().HierarchicalName, this.RemainingAmount().ToString(), this.RequestState().SeizeType().ToString(), this.RequestState().ResourceLabel() };
                string message = String.Format(format, args);
                this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
            }
            //ensure each resource state has an observer to track session beginning and/or ending
            if (this.waitStates.Count < this.resourceCandidates.Count)
            {
                // Skipped when there are already at least as many observers as candidates.
                for (int i = 0; i < this.resourceCandidates.Count; i++)
                {
                    QueueItem<ResourceAvailabilityChecker> existing;
                    // Keyed by resource, so several candidates on the same resource share a single
                    // observer.
                    if (!this.waitStates.TryGetValue(this.resourceCandidates[i].Resource(), out existing))
                    {
                        // The observer is stored both here and on the resource state so Seize and
                        // ReleaseResources can remove it from both places.
                        QueueItem<ResourceAvailabilityChecker> waitState = this.run.ActorSet.Create(this);
                        this.waitStates.Add(this.resourceCandidates[i].Resource(), waitState);
                        this.resourceCandidates[i].Resource().GetResourceState().AddWaitState(waitState);
                    }
                }
            }
        }
        internal bool HasWaitState(ObjectRunSpace resource)
        {
            return this.waitStates.ContainsKey(resource);
        }
        /// <summary>
        /// Returns true when the requirement has ended, nothing more is owed, or enough resources
        /// are available to cover what remains; units are requested from the best candidates either
        /// way.
        /// </summary>
        internal bool TryAllocate()
        {
            if (this.HasEnded())
                return true;
            // The profiler scope, when a profiler exists, is disposed at method exit.
            using var anonymous = run?.GetRunClock().Profiler?.Start("Checking availability of all necessary resources to complete resource requirement");
            //wrapped in a trace only condition to save computation
            if (this.Context().Token().TraceFlag)
            {
                string format = ResourceStrings.TraceCheckingAllResources();
                object[] args = { this.Context().AssociatedObject().HierarchicalName, this.RemainingAmount().ToString(), this.RequestState().SeizeType().ToString(), this.RequestState().ResourceLabel() };
                string message = String.Format(format, args);
                this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
            }

            //add ability to block state change request
            if (this.RemainingAmount() <= 0)
            {
                // Nothing is owed, so no candidate is checked or requested.
                return true;
            }
            // Both lists restart each pass; candidates added below raise the pending count that
            // later IsResourceAvailable calls see for the same resource.
            this.availableCandidates.Clear();
            this.checkedIndices.Clear();
            for (int i = 0; i < this.resourceCandidates.Count; i++)
            {
                ObjectRunSpace resource = this.resourceCandidates[i].Resource();
                ConstraintFilter filter = this.resourceCandidates[i].Filter();
                if (this.IsResourceAvailable(resource, filter, i))
                {
                    // The selection value -1 is a placeholder until ranking; i keeps the
                    // candidate's position in resourceCandidates.
                    this.availableCandidates.Add(new ConstraintCandidate(resource, filter, -1d, false, false, i, 0));
                }
            }
            //if the state change request has been consumed by having an object state change event
            //prior to this execution of the constraint system, we don't want to seize any resources
            if (this.HasEnded())
                return true;
            if (this.Context().Token().TraceFlag)
            {
                object[] args = { this.Context().AssociatedObject().HierarchicalName, this.availableCandidates.Count.ToString(), this.RequestState().SeizeType().ToString(), this.RequestState().ResourceLabel() };
                string message = String.Format(ResourceStrings.TraceAvailableResourceCount(), args);
                this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
            }
            // Ranking runs only when more than one candidate is available, since a single
            // candidate needs no order.
            if(this.availableCandidates.Count > 1)
            {
                for (int i = 0; i < this.availableCandidates.Count; i++)
                {
                    ObjectRunSpace resource = this.availableCandidates[i].Resource();
                    ConstraintFilter filter = this.availableCandidates[i].Filter();
                    // True when the seizing object already holds some amount of this resource.
                    bool allocated = resource.GetResourceState().GetAllocatedAmount(this.Context().AssociatedObject()) > 0d;
                    bool sameMode = false;
                    if (allocated)
                    {
                        TravelRequest request;
                        resource.GetResourceState().TryGetRequest(this.Context().AssociatedObject(), out request);
                        sameMode = request.MoveMode.Equals(this.RequestState().ResourceList());
                    }
                    // Rebuilds the candidate with its selection value and the two flags so the
                    // comparer can sort on them, keeping its original index.
                    this.availableCandidates[i] = new ConstraintCandidate(resource, filter, this.RequestState().GetSelectionValue(resource, filter), allocated, sameMode, this.availableCandidates[i].Index(), 0);
                }
                this.availableCandidates.Sort(ConstraintCandidate.GetComparer());
            }
            //try to seize resources - stop when we run out of the total amount of state change request
            for (int i = 0; i < this.availableCandidates.Count && i < this.RemainingAmount(); i++)
            {
                // Requests units from at most RemainingAmount candidates in ranked order; example:
                // 3 available and 2 remaining asks only the first two.
                ObjectRunSpace resource = this.availableCandidates[i].Resource();
                ConstraintFilter filter = this.availableCandidates[i].Filter();
                this.Context().RequestUnits(resource, this.RequestState().GetUnitsPerResource(resource, filter));
            }
            // Example: 1 available with 2 remaining returns false even though that one candidate
            // was still asked for its units.
            return this.availableCandidates.Count >= this.RemainingAmount();
        }
        /// <summary>
        /// Checks a single resource outside a TryAllocate pass, as TryProceed does for the resource
        /// that woke an observer.
        /// </summary>
        private bool CheckAvailability(ObjectRunSpace resource)
        {
            ConstraintFilter filter;
            this.RequestState().TryGetResourceItem(resource, out filter);
            // Passes -1 so a forced-schedule check here marks no candidate position as checked.
            return this.IsResourceAvailable(resource, filter, -1);
        }
        /// <summary>
        /// Determines resource availability for a particular resource pool per the requirements defined in an object type's DR state.
        /// This method must account for other potential resource consumption that is expected to occur prior to the current simulation date/time.
        /// </summary>
        private bool IsResourceAvailable(ObjectRunSpace resource, ConstraintFilter filter, int candidateIndex)
        {
            // The profiler scope, when one exists, is disposed at method exit.
            using var anonymous = resource?.GetTimeSource().Profiler?.StartFor("Checking resource availability (" + resource.HierarchicalName + ")", resource.Definition);
            //point to resource, expression to resource-associated UDI, or to object's associated user data resource
            int units = this.RequestState().GetUnitsPerResource(resource, filter);
            if (this.Context().Token().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceUnitsRequired(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
            }
            //only process if needed - enough resources per quantity defined in DR across all DR's being processed
            if (this.RemainingAmount() <= 0)
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceNoUnitsRemaining(), this.Context().AssociatedObject().HierarchicalName, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return false;
            }
            //only process if there is some non-zero quantity desired
            if (units <= 0)
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceNonPositiveUnits(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return false;
            }
            // Starts from units already asked of the resource and adds units for each entry
            // already in availableCandidates for it; example: pending 1, one earlier entry, units
            // 2 gives 3, so 4 available leaves 1, below 2, and the check fails.
            double pending = this.Context().GetPendingAmount(resource);
            for (int index = 0; index < this.availableCandidates.Count; index++)
            {
                if ((object)this.availableCandidates[index].Resource() == (object)resource)
                {
                    pending += (double)units;
                }
            }
            bool passesCondition = this.RequestState().PassesSelectionCondition(resource, filter);
            // When the resource is the seizing object itself and its idle units cover the need, a
            // passing selection condition returns true at once, skipping the changeover,
            // forced-schedule and availability checks below.
            if ((object)resource == (object)this.Context().AssociatedObject() && resource.GetResourceState().GetIdleUnits() - pending >= units)
            {
                if (passesCondition)
                {
                    return true;
                }
            }
            // Available amount is asked for this particular seizing object, less what is already
            // pending.
            double available = resource.GetResourceState().GetAvailableAmount(this.Context().AssociatedObject()) - pending;
            if (available < (double)units)
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceInsufficientUnits(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return false;
            }
            if (this.Context().Token().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceAvailableUnits(), this.Context().AssociatedObject().HierarchicalName, available.ToString(), resource.HierarchicalName);
                this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
            }
            // The selection condition is tested only after the amount test, so a resource short on
            // units traces as insufficient rather than failing the condition.
            if (!passesCondition)
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceSelectionConditionFailed(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return false;
            }
            // The seize rule is keyed on the resource list's name when one is specified, otherwise
            // on the resource's display name; the location parent may be null.
            if (this.run.HasChangeoverContext() && !this.run.CanSeize(((ElementRunSpace)this.Context().AssociatedObject()).GetHierarchicalDisplayName(), !this.RequestState().ResourceList().IsUnspecified() ? this.RequestState().ResourceList().GetName() : ((ElementRunSpace)resource).GetHierarchicalDisplayName(), this.Context().AssociatedObject().CurrentLocationParent?.HierarchicalName))
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceSeizeRuleFailed(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return false;
            }
            // The release rule is checked only when a resource list is specified.
            if (this.run.HasNodeChangeoverContext() && (!this.RequestState().ResourceList().IsUnspecified() && !this.run.CanRelease(((ElementRunSpace)this.Context().AssociatedObject()).GetHierarchicalDisplayName(), this.RequestState().ResourceList().GetName(), ((ElementRunSpace)resource).GetHierarchicalDisplayName(), this.Context().AssociatedObject().CurrentLocationParent?.HierarchicalName)))
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceReleaseRuleFailed(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return false;
            }
            //helps ensure that we don't probe pools, which are not currently available, when we have forced schedule availability
            if (this.Context().ForcedSchedule()?.AllConstraints.Count > 0)
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceCheckingForcedSchedule(), this.Context().AssociatedObject().HierarchicalName, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                // The candidate position is recorded whether or not the schedule is satisfied, so
                // OnEvaluationStarting does not check it again until a constraint change clears
                // the set.
                bool scheduleAvailable = this.Context().ForcedSchedule().AreConstraintsSatisfied(resource, filter);
                //Track resources already checked against the forced schedule to the extent we won't check it again.
                this.checkedIndices.Add(candidateIndex);
                if (!scheduleAvailable)
                {
                    if (this.Context().Token().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceForcedScheduleUnavailable(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                        this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                    }
                    return false;
                }
            }
            // The resource's own availability check runs last, after all cheaper tests have
            // passed.
            if (resource.GetResourceState().HasAvailabilityCheck())
            {
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceCheckingResourceAvailability(), this.Context().AssociatedObject().HierarchicalName, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                if (!resource.GetResourceState().CheckAvailable(this.Context().AssociatedObject(), filter))
                {
                    if (this.Context().Token().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceResourceUnavailable(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                        this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the cached selection for the resource or builds one, passing the resource's
        /// observer, or the default value when none is registered.
        /// </summary>
        internal RankedSelection<ResourceAvailabilityChecker> GetOrCreateAllocation(ObjectRunSpace resource, SelectionRuleEntry rule, IRunSpaceContext runSpaceContext)
        {
            if (!selections.TryGetValue(resource, out RankedSelection<ResourceAvailabilityChecker>  selection))
            {
                waitStates.TryGetValue(resource, out QueueItem<ResourceAvailabilityChecker> waitState);
                selection = new RankedSelection<ResourceAvailabilityChecker>(runSpaceContext, (ElementRunSpace)resource, this.Context().AssociatedObject(), rule.GetRunSpace(), waitState);
                selections.Add(resource, selection);
            }
            return selection;
        }
        /// <summary>
        /// Seizes available candidates in ranked order unless the context waits for state changes,
        /// then empties the scratch list and lets ReleaseResources decide whether to keep waiting;
        /// returns whether the requirement ended.
        /// </summary>
        internal bool ResolveCandidates()
        {
            if (HasEnded())
                return true;
            if (this.availableCandidates.Count > 0 && !this.Context().WaitsForStateChanges())
            {
                for (int i = 0; i < this.availableCandidates.Count; i++)
                {
                    // Stops only after a successful seize leaves nothing owed; a failed seize
                    // moves on to the next candidate.
                    if (this.Seize(this.availableCandidates[i].Resource(), this.availableCandidates[i].Filter()) && this.RemainingAmount() <= 0)
                    {
                        break;
                    }
                }
            }
            // Cleared so earmarked units stop counting as pending in later availability checks.
            this.availableCandidates.Clear();
            this.ReleaseResources();
            return HasEnded();
        }
        /// <summary>
        /// Seizes using the filter the requirement holds for this resource.
        /// </summary>
        internal bool SeizeFor(ObjectRunSpace resource)
        {
            ConstraintFilter filter;
            this.RequestState().TryGetResourceItem(resource, out filter);
            return this.Seize(resource, filter);
        }
        /// <summary>
        /// Seizes units of this resource for the requirement and updates the amounts consumed so far.
        /// </summary>
        internal bool Seize(ObjectRunSpace resource, ConstraintFilter filter)
        {
            if (this.HasEnded())
            {
                return false;
            }
            // Units to take from this resource for its filter; zero or fewer means nothing is
            // seized.
            int units = this.RequestState().GetUnitsPerResource(resource, filter);
            //check to ensure requested units has not been consumed with an object state change event or preceding
            //DR processing, saves computation associated with consuming resources and state calculation
            if (this.RemainingAmount() > 0 && units > 0 && units <= resource.GetResourceState().GetIdleUnits())
            {
                //update cumulative amount seized
                int existing;
                // Counts one seizure whatever the unit count; example: units 2 from seizedCount 0
                // gives seizedCount 1 and adds 2 to consumedAmounts.
                int count = this.SeizedCount();
                this.SetSeizedCount(count + 1);
                // Adds to the total when the resource was seized before, otherwise starts it at
                // units.
                if (this.consumedAmounts.TryGetValue(resource, out existing))
                {
                    this.consumedAmounts[resource] = (existing + units);
                }
                else
                {
                    this.consumedAmounts.Add(resource, units);
                }
                //If there are multiple units seized, and processor has already observed a resource transition
                //reset the observation system
                if (this.waitStates.TryGetValue(resource, out QueueItem<ResourceAvailabilityChecker> waitState))
                {
                    // Removes the observer and selection so this resource no longer wakes the
                    // checker; without an observer the root is told that availability changed
                    // instead.
                    this.waitStates.Remove(resource);
                    this.selections.Remove(resource);
                    resource.GetResourceState().RemoveWaitState(waitState);
                }
                else
                {
                    resource.IsRoot().NotifyAvailabilityChanged();
                }
                //remove the usage of this resource from the collection of resources to offer to the object
                for (int i = 0; i < this.resourceCandidates.Count; i++)
                {
                    // Removes only the first candidate with this resource and an equal filter;
                    // later entries shift down one position.
                    if ((object)this.resourceCandidates[i].Resource() == (object)resource)
                    {
                        if (this.resourceCandidates[i].Filter().Equals(filter))
                        {
                            this.resourceCandidates.RemoveAt(i);
                            break;
                        }
                    }
                }
                //now consume it
                this.Context().AssociatedObject().SeizeUnits(this.Context().Token(), resource, units, this.RequestState().GetResourceEfficiency(resource, filter), this.Context().OwnerToken(), this.Context().Entity(), this.RequestState().OnSeizedProcess(), this.RequestState().RecordResourceCost(), this.RequestState().PerUseCostAccrualMethod(), this.RequestState().ResourceList(), this.RequestState().DestinationNode(), this.RequestState().OnCapacityChangedProcess());
                // Unlike the availability checks, this runs whenever a forced schedule exists,
                // even one with no constraints.
                if (this.Context().ForcedSchedule() != null)
                {
                    if (this.Context().Token().TraceFlag)
                    {
                        string msg = string.Format(ResourceStrings.TraceUpdatingForcedSchedule(), this.Context().AssociatedObject().HierarchicalName, resource.HierarchicalName);
                        this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, msg);
                    }
                    //update forced availability state on operating resources
                    this.Context().ForcedSchedule().ApplyConstraints(resource, filter);
                }
                // Reported after the units are seized and the forced schedule is updated.
                this.Context().OnResourceSeized(resource, filter, this.RequestState());
                return true;
            }
            // Traces the failure reason in the same order the seize condition tests it: nothing
            // owed, no units, then too few idle units.
            if (this.Context().Token().TraceFlag)
            {
                if (this.RemainingAmount() <= 0)
                {
                    string message = string.Format(ResourceStrings.TraceNoUnitsRemaining(), this.Context().AssociatedObject().HierarchicalName, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                else if (units <= 0)
                {
                    string message = string.Format(ResourceStrings.TraceNonPositiveUnits(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                else
                {
                    string message = string.Format(ResourceStrings.TraceInsufficientUnits(), this.Context().AssociatedObject().HierarchicalName, units, resource.HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
            }
            // Nothing was seized and the counters are unchanged.
            return false;
        }

        #region Asynchronous Event Processing

        /// <summary>
        /// Called for an observer when its resource state changes; returns true when the
        /// requirement ended or can proceed, and false when the context cannot process a release
        /// yet.
        /// </summary>
        internal bool TryProceed(QueueItem<ResourceAvailabilityChecker> item)
        {
            //If we know object is reneging, no need to process further
            if (this.HasEnded())
            {
                return true;
            }

            if (!this.Context().CanProcessRelease())
            {
                return false;
            }

            // Begins the release before either branch, so a combined request and a single one both
            // go through it.
            this.Context().BeginRelease();
            if (this.Context().IsCombined())
            {
                // A combined request resets every checker's cache and completes them together
                // instead of evaluating this one alone.
                for (int i = 0; i < this.Context().CheckerCount(); i++)
                {
                    this.Context().Checkers()[i].RequestState().ResetCache();
                }
                if (this.Context().Token().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceAllRequirementsProcessed(), this.Context().AssociatedObject().HierarchicalName);
                    this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                }
                return this.Context().CompleteAll();
            }

            this.RequestState().ResetCache();
            // Runs a full allocation pass when the seize goal is always used or resource states
            // are not tracked; otherwise only the resource that woke the observer is checked.
            if (this.run.IsSeizeGoalAlwaysUsed() || !this.Context().TracksResourceStates())
            {
                //Waiting for a resource state change triggers an observation event, 
                //but might simply result in a queued object waiting for resources 
                //to be released again
                return (this.TryAllocate()) || (this.availableCandidates.Count > 0);
            }
            else
            {
                //local variable points to calling state object for alignment with public methods
                ObjectRunSpace resource = item.ParentQueueStateRunSpace.GetOwner() as ObjectRunSpace;
                // The observer's parent queue state is owned by the resource whose change
                // triggered it.
                return this.CheckAvailability(resource);
            }
        }

        /// <summary>
        /// Ends the requirement now: finished if anything was seized, otherwise cancelled; the flag
        /// stays set until the next Activate.
        /// </summary>
        internal void ForceRelease()
        {
            forceRelease = true;
            this.ReleaseResources();
        }
        /// <summary>
        /// Does nothing once ended; otherwise keeps waiting or ends the requirement and removes
        /// every observer and subscription.
        /// </summary>
        internal void ReleaseResources()
        {
            if (HasEnded())
                return;

            // Example: waits false, 1 still owed and not forced registers observers and keeps
            // waiting; with nothing owed it ends.
            if ((this.Context().WaitsForStateChanges() || this.RemainingAmount() > 0) && !forceRelease)
            {
                this.RegisterWaitStates();
            }
            else
            {
                // A forced release after a partial seizure counts as finished, not cancelled.
                if (this.SeizedCount() > 0 || this.RemainingAmount() <= 0)
                {
                    this.SetFinished(true);
                }
                else
                {
                    this.SetCancelled(true);
                }
                if (this.Context().Token().TraceFlag)
                {
                    if (this.IsFinished())
                    {
                        string message = string.Format(ResourceStrings.TraceRequirementSatisfied(), this.Context().AssociatedObject().HierarchicalName, this.SeizedCount(), this.RequestState().SeizeType(), this.RequestState().ResourceLabel());
                        this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                    }
                    else
                    {
                        string message = string.Format(ResourceStrings.TraceRequirementCancelled(), this.Context().AssociatedObject().HierarchicalName, this.RemainingAmount(), this.RequestState().SeizeType(), this.RequestState().ResourceLabel());
                        this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                    }
                }
                // Matches BeginConstraintWait from Activate and closes the usage interval opened
                // there.
                this.Context().Token().GetEntity()?.EndConstraintWait();
                this.run.CloseInterval(this.availabilityInterval);
                this.availabilityInterval = null;
                //remove observers alignment between resource state and session
                foreach (var entry in waitStates)
                {
                    // Detaches each observer from its resource state before the dictionaries are
                    // cleared.
                    entry.Key.GetResourceState().RemoveWaitState(entry.Value);
                }
                waitStates.Clear();
                selections.Clear();
                this.resourceCandidates.Clear();
                this.availableCandidates.Clear();
                //remove observers for forced schedule availability changes
                if (this.Context().ForcedSchedule()?.AllConstraints.Count > 0)
                {
                    // Unsubscribes, forgets checked positions and cancels any pending evaluation,
                    // returning its item to the pool.
                    this.Context().ForcedSchedule().StatusChanged -= constraintChangedHandler;
                    this.checkedIndices.Clear();
                    if (this.evaluationItem != null)
                    {
                        run.GetRunClock().Cancel(evaluationItem);
                        run.GetModelRecord().Return(evaluationItem);
                        evaluationItem = null;
                    }
                }
                // The context is told last, after all observers and scheduled work are gone.
                if (this.IsFinished())
                {
                    this.Context().OnFinished();
                }
                else
                {
                    this.Context().OnCancelled();
                }
            }
        }

        /// <summary>
        /// Clears checked positions so every candidate is checked against the forced schedule
        /// again, since a change can turn a resource's availability either way.
        /// </summary>
        private void OnConstraintChanged(object sender, ConstraintEventArgs e)
        {
            //clear constraint evaluation logic tracking status in case observer changes offering to not be able to offer resource on restrictions when it could before and vice versa
            this.checkedIndices.Clear();
            // Changes to constraints of type ACTIVE_POSITION clear the checks but schedule no
            // evaluation.
            if (e.Constraint().GetConstraintType() != ConstraintType.ACTIVE_POSITION)
            {
                this.ScheduleConstraintEvaluation();
            }
        }

        /// <summary>
        /// Keeps at most one evaluation pending: an item is rented and scheduled only when none is
        /// outstanding.
        /// </summary>
        private void ScheduleConstraintEvaluation()
        {
            if (evaluationItem == null)
            {
                this.evaluationItem = this.run.GetRunClock().GetItemPool().Rent();
                this.evaluationItem.Handler(evaluationHandler);
                this.run.GetRunClock().Schedule(evaluationItem);
            }
        }

        /// <summary>
        /// An event observer for process availability
        /// </summary>
        private void OnEvaluationStarting(ScheduledItem item)
        {
            // Cleared first so a later constraint change can schedule another evaluation.
            evaluationItem = null;
            //start with those resources added by forced schedules not yet checked
            if (this.Context().ForcedSchedule().AllConstraints.Count > 0 && this.checkedIndices.Count < this.resourceCandidates.Count)
            {
                // Only runs while some candidate positions remain unchecked.
                for (int i = 0; i < this.resourceCandidates.Count; i++)
                {
                    if (!this.checkedIndices.Contains(i))
                    {
                        if (this.Context().Token().TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.TraceCheckingForcedSchedule(), this.Context().AssociatedObject().HierarchicalName, this.resourceCandidates[i].Resource().HierarchicalName);
                            this.Context().Token().traceMethod(this.Context().Token(), ExperimentPhase.Member0, message);
                        }
                        //update forced availability state on operating resources
                        this.Context().ForcedSchedule().AreConstraintsSatisfied(this.resourceCandidates[i].Resource(), this.resourceCandidates[i].Filter());
                        // Marked so later evaluations skip it until OnConstraintChanged clears the
                        // set.
                        this.checkedIndices.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Follows TryProceed for the same observer: a combined request processes all releases,
        /// otherwise candidates are resolved or the waking resource is seized.
        /// </summary>
        internal void Proceed(QueueItem<ResourceAvailabilityChecker> item)
        {
            if (this.Context().IsCombined())
            {
                this.Context().ProcessAllReleased();
                return;
            }

            if (this.run.IsSeizeGoalAlwaysUsed() || !this.Context().TracksResourceStates())
            {
                //Waiting for a resource state change triggers an observation event, 
                //but might simply result in a queued object waiting for resources 
                //to be released again
                this.ResolveCandidates();
            }
            else
            {
                //local variable points to calling state object for alignment with public methods
                ObjectRunSpace resource = item.ParentQueueStateRunSpace.GetOwner() as ObjectRunSpace;

                //indicate resource availability status
                this.SeizeFor(resource);
                // Decides afterwards whether the requirement keeps waiting or ends.
                this.ReleaseResources();
            }
        }

        #endregion

        #region Support

        /// <summary>
        /// Indicates that no further processing is needed because the requirement has finished or was cancelled.
        /// </summary>
        /// <returns>true if the requirement has finished or was cancelled</returns>
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasEnded()
        {
            return this.IsFinished() || this.IsCancelled();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsFinished()
        {
            return finished;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetFinished(bool value)
        {
            finished = value;
        }

        /// <summary>
        /// Determines whether the requirement was cancelled before it could be satisfied.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsCancelled()
        {
            return cancelled;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCancelled(bool value)
        {
            cancelled = value;
        }

        #endregion

        #region Interface support

        /// <summary>
        /// Explicit interface member forwarding to the context's token.
        /// </summary>
        TokenRunSpace ITokenContext.TokenRunSpace
        {
            [System.Runtime.CompilerServices.SpecialName]
            get
            {
                return this.Context().Token();
            }
        }

        /// <summary>
        /// Explicit interface member forwarding to the context's associated object.
        /// </summary>
        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace
        {
            [System.Runtime.CompilerServices.SpecialName]
            get
            {
                return this.Context().AssociatedObject();
            }
        }

        #endregion

        #endregion
    }
}

namespace App.FunctionBases
{
    /// <summary>
    /// The request a ResourceAvailabilityChecker serves: the object that seizes and its token,
    /// the forced schedule (the constraint manager) resources are checked against, and the
    /// calls the checker makes as units are seized and the requirement ends. A combined request
    /// holds several checkers and completes them together.
    /// </summary>
    internal interface IResourceRequestContext
    {
        /// <summary>
        /// The seizing object; the checker casts it to ElementRunSpace to reach the run and display
        /// names.
        /// </summary>
        ObjectRunSpace AssociatedObject();

        /// <summary>
        /// Supplies the trace flag, trace method and entity used throughout the checker.
        /// </summary>
        TokenRunSpace Token();

        /// <summary>The token the seize is recorded against, when another than Token.</summary>
        TokenRunSpace OwnerToken();

        /// <summary>
        /// Passed to SeizeUnits together with the token and owner token.
        /// </summary>
        StepDefinitions.Entity2 Entity();

        /// <summary>The constraints the resources must satisfy; null when there are none.</summary>
        ConstraintManager ForcedSchedule();

        /// <summary>
        /// Called once for each successful seize, after the forced schedule has been updated.
        /// </summary>
        void OnResourceSeized(ObjectRunSpace resource, ConstraintFilter filter, SeizeResourceRequirement requirement);

        /// <summary>Asks the resource for the units the checker means to seize from it.</summary>
        void RequestUnits(ObjectRunSpace resource, int units);

        /// <summary>The units already asked of the resource and not yet seized.</summary>
        double GetPendingAmount(ObjectRunSpace resource);

        /// <summary>
        /// When false, TryProceed returns false without starting a release.
        /// </summary>
        bool CanProcessRelease();

        /// <summary>
        /// Called by TryProceed before a combined or single evaluation.
        /// </summary>
        void BeginRelease();

        /// <summary>
        /// When true, TryProceed and Proceed act on all checkers together instead of this one.
        /// </summary>
        bool IsCombined();

        /// <summary>
        /// Bounds the loop over Checkers that resets each requirement's cache.
        /// </summary>
        int CheckerCount();

        IList<ResourceAvailabilityChecker> Checkers();

        /// <summary>
        /// Its result is what TryProceed returns for a combined request.
        /// </summary>
        bool CompleteAll();

        /// <summary>
        /// Proceed calls this instead of seizing anything itself for a combined request.
        /// </summary>
        void ProcessAllReleased();

        /// <summary>
        /// When false, observers trigger a full allocation pass instead of a single-resource check.
        /// </summary>
        bool TracksResourceStates();

        /// <summary>
        /// When true, the requirement keeps waiting after seizing and ResolveCandidates seizes
        /// nothing.
        /// </summary>
        bool WaitsForStateChanges();

        /// <summary>
        /// Called once when the requirement ends as finished.
        /// </summary>
        void OnFinished();

        /// <summary>
        /// Called once when the requirement ends as cancelled.
        /// </summary>
        void OnCancelled();
    }
}

namespace App.FunctionBases
{
    /// <summary>
    /// The request context's members under the short names the capacity tracker reads them by.
    /// </summary>
    internal static class ResourceRequestContextNames
    {
        /// <summary>The forced schedule (ForcedSchedule).</summary>
        public static ConstraintManager G(this IResourceRequestContext context) => context.ForcedSchedule();

        /// <summary>The request's token, the context a candidate's allocation is made in (Token).</summary>
        public static TokenRunSpace A(this IResourceRequestContext context) => context.Token();
    }
}
