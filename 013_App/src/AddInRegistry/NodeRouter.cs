/*
 * Routes one traveling entity to a destination node. A pooled NodeRouter is started with a pooled
 * RoutingRequest; the request gathers the candidate nodes and knows how to weigh and filter them,
 * and Start sets up the constraint manager, the usage interval and the completion item.
 * EvaluateCandidates filters the request's candidates through IsCandidateValid and sorts the ones
 * that pass. Acquire commits to the first candidate the routing group confirms, or else queues the
 * router with the group so that a later RetryRoute or AcquireFor can try again. A successful
 * Acquire and Cancel both end by passing the completion item to the run clock, and its handler
 * hands the router back to its pool, whose Reset returns the request to its factory.
 */
using System;
using System.Collections.Generic;
using App.Properties;
using App.Storage;
using App.Tokens;
using App.Facility;
using App.Containers;
using App.Diagnostics;
using App.Collections;
using App.Expressions2;
using App.FunctionBases;
using App.Bindings;
using AddInContexts;
using AddInLoader;
using AgentStatistics;
using AutoCompleteProviders;
using Constraints;
using Containers;
using Dorvetec.DorvetecEnums;
using ResourceSeizing;

namespace AddInRegistry
{
    /// <summary>
    /// IsBusy and IsFinished together make up IsStopped, which Acquire and EvaluateCandidates check
    /// before doing any work; next links free routers in RouterPool's list.
    /// </summary>
    internal class NodeRouter : ITokenContext, IDisposable
    {
        /// <summary>
        /// Owned by this router from Start until Reset, which disposes it; Token, AssociatedObject,
        /// Policy and RoutingRule all read through it.
        /// </summary>
        private RoutingRequest request;
        private SimulationRun simulation;
        /// <summary>
        /// Opened in Start only when the run has a usage log and left null otherwise; Acquire and
        /// Cancel pass it to CloseInterval either way.
        /// </summary>
        private ConstraintRecord availabilityInterval;
        private ConstraintManager blocking;
        /// <summary>
        /// Null until the first failed Acquire puts this router in the group's queue; later
        /// failures reuse the same item, and its presence decides whether a successful Acquire
        /// calls ReinsertRequest or refreshes RouteQueue.
        /// </summary>
        private QueueItem<NodeRouter> queueItem;
        /// <summary>
        /// Holds the candidates that passed the last EvaluateCandidates, in rank order; Acquire
        /// tries them in this order and CompareRoute ranks nodes by their position here.
        /// </summary>
        private readonly List<RoutingCandidate> candidates = new List<RoutingCandidate>();
        /// <summary>
        /// This delegate and the two handler delegates below are built once in the constructor and
        /// kept across every pooled reuse of the router.
        /// </summary>
        private readonly EventHandler<ConstraintEventArgs> constraintStatusHandler;
        /// <summary>
        /// Non-null while a retry item is pending: ScheduleRetry creates it only when null, OnRetry
        /// clears it when it runs, and Reset hands it back.
        /// </summary>
        private ScheduledItem retryItem;
        private readonly BreakpointHandler retryHandler;
        private readonly BreakpointHandler completionHandler;
        /// <summary>
        /// One RankedSelection per node, built on first use by GetOrAddRoute and kept until Reset.
        /// </summary>
        private readonly Dictionary<TransferNode, RankedSelection<NodeRouter>> routes = new Dictionary<TransferNode, RankedSelection<NodeRouter>>();
        /// <summary>
        /// True once the primary constraints have been checked since the last status change, so
        /// OnRetry does not check them again.
        /// </summary>
        private bool primaryConstraintsEvaluated;
        private bool isBusy;
        private bool isFinished;
        /// <summary>
        /// Indices into the request's candidate list whose secondary constraints were checked since
        /// the last evaluation or status change; OnRetry checks only the others.
        /// </summary>
        private readonly HashSet<int> evaluatedSecondaryIndices = new HashSet<int>();
        /// <summary>
        /// Taken from the model record on each Start and cleared by OnCompleted once it has run.
        /// </summary>
        private ScheduledItem completionItem;
        /// <summary>
        /// Link used only by RouterPool's free list; Reset clears it.
        /// </summary>
        private NodeRouter next;

        internal NodeRouter()
        {
            constraintStatusHandler = OnConstraintStatusChanged;
            retryHandler = OnRetry;
            completionHandler = OnCompleted;
        }

        /// <summary>
        /// Request must be stored first, because every accessor below reads through it. Setup runs
        /// in a fixed order: the completion item and cleared flags, the entity's current router,
        /// the constraint manager, the constraint wait, then the usage interval and the retry
        /// machinery when reporting is on, then the destination exit; candidates are evaluated at
        /// once only when the run allows bypassing the route queue.
        /// </summary>
        internal void Start(RoutingRequest originalMaster, RepeatGroup backgroundRunSpaceVariable, RepeatGroup governingRunSpaceVariable)
        {
            request = originalMaster;
            simulation = ((App.Elements.ElementRunSpace)AssociatedObject()).GetRunSpaceContext();
            // A fresh completion item each time, with OnCompleted as its handler; Reset hands it
            // back if the routing never completes.
            completionItem = simulation.GetModelRecord().A();
            completionItem.Handler(completionHandler);
            // A router reused from the pool may still carry true from its last routing, so both
            // flags are cleared before any other call can consult IsStopped.
            SetBusy(false);
            SetFinished(false);

            // When ExecuteOnRunEnding already returns an object, an error is reported and the
            // entity's current router is left as it was, but the rest of setup still runs.
            if (AssociatedObject().ExecuteOnRunEnding() != null)
            {
                ErrorReporter.Report(Token(), string.Format(ResourceStrings.MR(), AssociatedObject().HierarchicalName, AssociatedObject().ExecuteOnRunEnding().HierarchicalName));
            }
            else
            {
                AssociatedObject().SetCurrentRouter(Policy());
            }
            SetBlocking(ConstraintManager.Create(Token(), AssociatedObject(), governingRunSpaceVariable, backgroundRunSpaceVariable));
            // The wait begun here is ended by EndConstraintWait in a successful Acquire or in
            // Cancel.
            Token().GetEntity()?.BeginConstraintWait();

            if (simulation.HasUsageLog())
            {
                availabilityInterval = simulation.OpenInterval(AssociatedObject(), Token().GetEntity()?.C() ?? 0, "Destination Availability", originalMaster.GetNodeList().b(), request.GetNodeList().DisplayName(), string.IsNullOrWhiteSpace(request.GetNodeList().Description()) ? request.GetNodeList().DisplayName() : request.GetNodeList().Description());
                // The status subscription and a first retry exist only when the manager has
                // constraints and reports are enabled; Reset removes the subscription again.
                if ((Blocking()?.AllConstraints.Count ?? 0) > 0 &&
                    simulation.GetReportsEnabled())
                {
                    Blocking().StatusChanged += constraintStatusHandler;
                    ScheduleRetry();
                }
            }

            if (simulation.IsDestinationClearedBeforeRoute())
            {
                AssociatedObject().DestinationNode = null;
            }
            // Runs after the optional clearing above, so a cleared destination gets no exit
            // notice.
            AssociatedObject().DestinationNode?.OnInputExited(AssociatedObject());

            // The result is not used here; the destination is only taken when Acquire is called.
            if (simulation.IsRouteQueueBypassAllowed())
            {
                EvaluateCandidates();
            }
        }

        public TokenRunSpace Token()
        {
            return request.GetToken();
        }

        public TravelingEntity AssociatedObject()
        {
            return request.GetEntity();
        }

        public RouterRunSpace Policy()
        {
            return request.GetRoutingGroup();
        }

        public Dorvetec.DorvetecEnums.BlockedRoutingRule RoutingRule()
        {
            return request.GetBlockedRule();
        }

        public ConstraintManager Blocking()
        {
            return blocking;
        }

        private void SetBlocking(ConstraintManager value)
        {
            blocking = value;
        }

        /// <summary>
        /// Rebuilds the ranked candidate list from scratch. It returns false, leaving the list
        /// untouched, when the router is stopped, and false with an empty list when the primary
        /// constraints fail; otherwise it returns whether any candidate passed IsCandidateValid.
        /// For example, three candidates with the second rejected leave two entries carrying
        /// indices 0 and 2, which are then weighted and sorted.
        /// </summary>
        private bool EvaluateCandidates()
        {
            if (IsStopped())
            {
                return false;
            }

            candidates.Clear();
            // Cleared so that only the secondary checks made during this pass count as done for
            // OnRetry.
            evaluatedSecondaryIndices.Clear();

            if (Blocking()?.PrimaryConstraints.Count > 0)
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.ata(), AssociatedObject().HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }
                bool flag1 = Blocking().ArePrimaryConstraintsSatisfied();
                // Marked as evaluated whether or not the check passed, so OnRetry skips it until a
                // status change clears the mark.
                primaryConstraintsEvaluated = true;
                if (!flag1)
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.atC(), AssociatedObject().HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }

                    return false;
                }
            }

            if (Token().TraceFlag)
            {
                string trace = string.Format(ResourceStrings.aTz(), AssociatedObject().HierarchicalName, request.GetCandidates().Count.ToString(), request.GetNodeList().b());
                Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
            }

            for (int i = 0; i < request.GetCandidates().Count; i++)
            {
                ConstraintFilter ld1 = request.GetCandidates()[i];
                if (IsCandidateValid(ld1, i, out bool flag1))
                {
                    // Weight -1 is a placeholder; real weights are computed below only when more
                    // than one candidate passes. Each passing candidate also has queueItem removed
                    // from that node's route by the group.
                    candidates.Add(new RoutingCandidate(ld1, -1, flag1, i));
                    Policy().RemoveRequestFromRoute(ld1.a(), queueItem);
                }
            }

            // Once the router became busy or finished during the checks, this returns true
            // whatever the count and the ranking is skipped.
            if (IsStopped())
            {
                return true;
            }

            if (Token().TraceFlag)
            {
                string trace = string.Format(ResourceStrings.atb(), AssociatedObject().HierarchicalName, candidates.Count.ToString(), request.GetNodeList().b());
                Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
            }

            // A single passing candidate needs no ranking and keeps weight -1.
            if (candidates.Count > 1)
            {
                // Only the Cyclic goal passes the request's last-used index to scoring; every
                // other goal passes -1.
                int minimize = (request.GetSelectionGoal() == NodeSelectionGoal.Cyclic) ? request.GetLastAssignedIndex() : -1;
                for (int i = 0; i < candidates.Count; i++)
                {
                    // The index passed is the candidate's position in the request's list, not its
                    // position in candidates, so Cyclic weights stay tied to the list order.
                    double weight = request.GetWeight(candidates[i].GetCandidate(), candidates[i].GetIndex(), minimize);
                    // RoutingCandidate is a readonly struct, so the weighted entry replaces the
                    // old one instead of being changed in place.
                    candidates[i] = new RoutingCandidate(candidates[i].GetCandidate(), weight, candidates[i].IsAvailable(), candidates[i].GetIndex());
                }

                // PreferAvailable puts the candidates flagged by CanRouteTo first; every other
                // rule sorts by weight alone. Example: weights 5, 2 and 2 at indices 0, 1 and 2
                // sort by weight to 1, 2, 0.
                if (request.GetBlockedRule() == Dorvetec.DorvetecEnums.BlockedRoutingRule.PreferAvailable)
                {
                    candidates.Sort(RoutingCandidate.GetAvailableFirstComparer());
                }
                else
                {
                    candidates.Sort(RoutingCandidate.GetByWeightComparer());
                }
            }

            return candidates.Count > 0;
        }

        /// <summary>
        /// Runs the checks in a fixed order (blocked route, capacity flag, selection condition, run
        /// routing context, node routing context, secondary constraints, then reachability once the
        /// destination search is done) and returns false at the first failure. The out flag is set
        /// only by the capacity check, so a candidate rejected as blocked reports false.
        /// </summary>
        private bool IsCandidateValid(ConstraintFilter destinationCandidate, int destinationIndex, out bool isCandidateAvailable)
        {
            TransferNode destinationNode = destinationCandidate.a();
            isCandidateAvailable = false;
            if (Token().TraceFlag)
            {
                string trace = string.Format(ResourceStrings.aTu(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
            }

            // First see if the candidate's blocked by predecessor
            if (Policy().IsRouteBlocked(AssociatedObject(), destinationNode))
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.aTw(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }
                return false;
            }

            // check candidate node capacity
            isCandidateAvailable = Policy().CanRouteTo(AssociatedObject(), destinationNode);

            // Under SelectAvailableOnly a candidate this check flags is dropped; under the other
            // rules it stays and carries the flag into sorting.
            if (request.GetBlockedRule() == Dorvetec.DorvetecEnums.BlockedRoutingRule.SelectAvailableOnly)
            {
                if (isCandidateAvailable)
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.aTX(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    return false;
                }
            }

            if (!request.MeetsCondition(destinationCandidate))
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.aTv(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }
                return false;
            }

            if (simulation.HasRoutingContext())
            {
                if (!simulation.CanRoute(((App.Elements.ElementRunSpace)AssociatedObject()).GetHierarchicalDisplayName(), request.GetNodeList().b(), request.GetRoutingGroup().HierarchicalName))
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.aTZ(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    return false;
                }
            }

            if (simulation.HasNodeRoutingContext())
            {
                if (!simulation.CanUseNode(((App.Elements.ElementRunSpace)AssociatedObject()).GetHierarchicalDisplayName(), request.GetNodeList().b(), ((App.Elements.ElementRunSpace)destinationNode).GetHierarchicalDisplayName(), request.GetRoutingGroup().HierarchicalName))
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.aTy(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    return false;
                }
            }

            if (Blocking()?.SecondaryConstraints.Count > 0)
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.aTV(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }

                bool flag1 = Blocking().AreConstraintsSatisfied(destinationNode, destinationCandidate);
                // Recorded whether or not the candidate passes, so OnRetry does not check this
                // index again until a status change.
                evaluatedSecondaryIndices.Add(destinationIndex);
                if (!flag1)
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.aTY(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }

                    return false;
                }
            }

            // Reachability is checked only once the group reports its destination search done;
            // before that this step passes every candidate.
            if (Policy().IsDestinationSearchDone())
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.aTW(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }
                if (!Policy().CanReachDestination(AssociatedObject(), destinationCandidate))
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.aTx(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    return false;
                }
            }

            if (Token().TraceFlag)
            {
                string trace = string.Format(ResourceStrings.atB(), AssociatedObject().HierarchicalName, destinationNode.HierarchicalName, request.GetNodeList().b());
                Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
            }
            return true;
        }

        /// <summary>
        /// Returns the node's RankedSelection, building it on the first call with the current
        /// queueItem; later calls for the same node return that first instance even when token or
        /// servingTransporter differ.
        /// </summary>
        internal RankedSelection<NodeRouter> GetOrAddRoute(TransferNode qNode, SelectionRuleEntry token, IRunSpaceContext servingTransporter)
        {
            RankedSelection<NodeRouter> queueManager;
            if (!routes.TryGetValue(qNode, out queueManager))
            {
                queueManager = new RankedSelection<NodeRouter>(servingTransporter, Policy(), AssociatedObject(), token.GetRunSpace(), queueItem);
                routes.Add(qNode, queueManager);
            }

            return queueManager;
        }

        /// <summary>
        /// Ranks two nodes by which one comes first in the candidate list: -1 when node_one does, 1
        /// when node_two does, 0 when neither is a candidate. When both arguments are the same
        /// candidate node the result is -1.
        /// </summary>
        internal int CompareRoute(TransferNode node_one, TransferNode node_two)
        {
            foreach (RoutingCandidate potentialDestination in candidates)
            {
                if (ReferenceEquals(potentialDestination.GetCandidate().a(), node_one))
                {
                    return -1;
                }
                if (ReferenceEquals(potentialDestination.GetCandidate().a(), node_two))
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// With no node given, takes the first ranked candidate the group confirms, or simply the
        /// first one when the group has no confirming process. With a node given, only that node is
        /// tried, and without a confirming process it is used even if it is not a candidate. On
        /// success the router turns busy and commits; otherwise it is queued with the group once
        /// and false is returned.
        /// </summary>
        public bool Acquire(TransferNode desinationNode = null)
        {
            if (IsStopped())
            {
                return false;
            }

            if (desinationNode == null)
            {
                int i = 0;
                // i advances only when a confirmation is refused; a confirmed candidate, or any
                // candidate when nothing is confirmed, ends the loop with desinationNode set.
                while ((desinationNode == null) && (i < candidates.Count))
                {
                    desinationNode = candidates[i].GetCandidate().a();

                    if (Policy().HasConfirmingDestinationProcess)
                    {
                        if (Token().TraceFlag)
                        {
                            string trace = string.Format(ResourceStrings.atc(), AssociatedObject().HierarchicalName, desinationNode.HierarchicalName, request.GetNodeList().b());
                            Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                        }
                        if (!Policy().TryConfirmDestination(AssociatedObject(), candidates[i].GetCandidate()))
                        {
                            if (Token().TraceFlag)
                            {
                                string trace = string.Format(ResourceStrings.atD(), AssociatedObject().HierarchicalName, desinationNode.HierarchicalName, request.GetNodeList().b());
                                Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                            }

                            desinationNode = null;
                            i++;
                        }
                    }
                }
            }
            else if (Policy().HasConfirmingDestinationProcess)
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.atc(), AssociatedObject().HierarchicalName, desinationNode.HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }
                // A node outside the candidates is confirmed with a filter holding only that node;
                // the boolean result of the lookup is not used.
                request.TryGetCandidate(desinationNode, out ConstraintFilter balanceCandidate);
                if (!Policy().TryConfirmDestination(AssociatedObject(), balanceCandidate))
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.atD(), AssociatedObject().HierarchicalName, desinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    desinationNode = null;
                }
            }

            // Checked again after confirmation, so a router that became busy or finished in the
            // meantime commits nothing.
            if (IsStopped())
            {
                return false;
            }

            if (desinationNode != null)
            {
                // From here IsStopped returns true, so EvaluateCandidates and Acquire return early
                // if they are reached again for this routing.
                SetBusy(true);
                AssociatedObject().SetCurrentRouter((RouterRunSpace)null);
                AssociatedObject().DestinationNode?.OnInputEntered(AssociatedObject());
                // A router already in the group's queue has its entry handed back through
                // ReinsertRequest; a router never queued only refreshes the group's route queue.
                if (queueItem != null)
                {
                    Policy().ReinsertRequest(queueItem);
                }
                else
                {
                    Policy().RouteQueue.Refresh();
                }

                Policy().AssignDestination(Token(), AssociatedObject(), desinationNode, request.GetNodeList());

                if (Blocking() != null)
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.atA(), AssociatedObject().HierarchicalName, desinationNode.HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    // The candidate entry, or a filter of the node alone, tells ApplyConstraints
                    // which destination term to apply.
                    request.TryGetCandidate(desinationNode, out ConstraintFilter receivingTerm);
                    Blocking()?.ApplyConstraints(desinationNode, receivingTerm);
                }

                // Ends the wait begun in Start and closes the interval opened there, then passes
                // the completion item to the run clock, whose handler OnCompleted finishes this
                // routing.
                Token().GetEntity()?.EndConstraintWait();
                simulation.CloseInterval(availabilityInterval);
                simulation.GetRunClock().c(completionItem);
                return true;
            }

            // Queued only on the first failure; later failures keep the same queueItem, which
            // EvaluateCandidates and GetOrAddRoute also pass to the group.
            if (queueItem is null)
            {
                if (Token().TraceFlag)
                {
                    string trace = string.Format(ResourceStrings.atd(), AssociatedObject().HierarchicalName, request.GetNodeList().b());
                    Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                }

                queueItem = simulation.ScheduleSet.A(this);
                Policy().AddRequestToQueue(queueItem);
            }
            return false;
        }

        /// <summary>
        /// Re-evaluates and re-ranks the candidates only; taking a destination still needs Acquire
        /// or AcquireFor.
        /// </summary>
        internal bool RetryRoute()
        {
            return EvaluateCandidates();
        }

        /// <summary>
        /// Acquire's result is dropped; a failure leaves the router queued as Acquire describes.
        /// </summary>
        internal void AcquireFor(TransferNode node)
        {
            Acquire(node);
        }

        /// <summary>
        /// Marks the router finished, then undoes what Start set up: it ends the wait, closes the
        /// interval, detaches the entity from the group, hands queueItem back to the group,
        /// releases every constraint and passes the completion item to the run clock. Because
        /// finished is set, OnCompleted then disposes the token instead of passing it on.
        /// </summary>
        internal void Cancel()
        {
            SetFinished(true);

            if (Token().TraceFlag)
            {
                string trace = string.Format(ResourceStrings.aTU(), AssociatedObject().HierarchicalName, request.GetNodeList().b());
                Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
            }

            Token().GetEntity()?.EndConstraintWait();
            simulation.CloseInterval(availabilityInterval);

            AssociatedObject().SetCurrentRouter((RouterRunSpace)null);
            AssociatedObject().DestinationNode?.OnInputEntered(AssociatedObject());

            Policy().ReinsertRequest(queueItem);

            Blocking()?.ReleaseAllConstraints();
            simulation.GetRunClock().c(completionItem);
        }

        /// <summary>
        /// Any status change drops both evaluation marks, so the next OnRetry rechecks every
        /// constraint; a change in a Count type constraint does not schedule a retry by itself.
        /// </summary>
        private void OnConstraintStatusChanged(object sender, ConstraintEventArgs e)
        {
            primaryConstraintsEvaluated = false;
            evaluatedSecondaryIndices.Clear();
            if (e.Constraint().GetConstraintType() != ConstraintType.Count)
            {
                ScheduleRetry();
            }
        }

        /// <summary>
        /// At most one retry item is pending at a time: a second call before OnRetry has cleared
        /// retryItem does nothing.
        /// </summary>
        private void ScheduleRetry()
        {
            if (retryItem == null)
            {
                retryItem = simulation.GetRunClock().a().A();
                retryItem.Handler(retryHandler);
                simulation.GetRunClock().E(retryItem);
            }
        }

        /// <summary>
        /// Clears retryItem first, so a later status change can schedule another retry. It then
        /// checks the primary constraints if they are not yet marked and the secondary constraints
        /// of every candidate index not yet checked, ignoring the results and neither re-ranking
        /// nor acquiring. Example: with four candidates and indices 0 and 2 already checked, only 1
        /// and 3 are checked.
        /// </summary>
        private void OnRetry(ScheduledItem value)
        {
            retryItem = null;

            if (Blocking().PrimaryConstraints.Count > 0)
            {
                if (!primaryConstraintsEvaluated)
                {
                    if (Token().TraceFlag)
                    {
                        string trace = string.Format(ResourceStrings.ata(), AssociatedObject().HierarchicalName, request.GetNodeList().b());
                        Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                    }
                    Blocking().ArePrimaryConstraintsSatisfied();
                    primaryConstraintsEvaluated = true;
                }
            }

            // The count test skips the loop when every index has already been checked.
            if (Blocking().SecondaryConstraints.Count > 0 && evaluatedSecondaryIndices.Count < request.GetCandidates().Count)
            {
                for (int i = 0; i < request.GetCandidates().Count; i++)
                {
                    if (!evaluatedSecondaryIndices.Contains(i))
                    {
                        if (Token().TraceFlag)
                        {
                            string trace = string.Format(ResourceStrings.aTV(), AssociatedObject().HierarchicalName, request.GetCandidates()[i].a().HierarchicalName, request.GetNodeList().b());
                            Token().traceMethod(Token(), ExperimentPhase.Member0, trace);
                        }
                        Blocking().AreConstraintsSatisfied(request.GetCandidates()[i].a(), request.GetCandidates()[i]);
                        evaluatedSecondaryIndices.Add(i);
                    }
                }
            }
        }

        public bool IsBusy()
        {
            return isBusy;
        }

        private void SetBusy(bool value)
        {
            isBusy = value;
        }

        public bool IsFinished()
        {
            return isFinished;
        }

        private void SetFinished(bool value)
        {
            isFinished = value;
        }

        /// <summary>
        /// Busy is set by a successful Acquire and finished by Cancel; Start clears both.
        /// </summary>
        public bool IsStopped()
        {
            return (IsBusy() || IsFinished());
        }

        /// <summary>
        /// Clears completionItem so Reset skips its cleanup of that item. After Cancel the token is
        /// disposed through its process flow; otherwise it is passed with true to the host's ffS.A.
        /// In both cases the router then returns to its pool.
        /// </summary>
        private void OnCompleted(ScheduledItem value)
        {
            completionItem = null;
            if (IsFinished())
            {
                Token().GetProcessFlow().DisposeToken(Token());
            }
            else
            {
                Token().simulationHost.ffS.A(Token(), true);
            }
            Dispose();
        }

        /// <summary>
        /// Link read and written only by RouterPool's free list.
        /// </summary>
        public NodeRouter Next()
        {
            return next;
        }

        public void Next(NodeRouter value)
        {
            next = value;
        }

        /// <summary>
        /// Called by RouterPool.Return. It unsubscribes from the constraint manager, passes a
        /// pending retry item to the run clock and model record, returns the manager to its
        /// context's reservation pool, does the same for a completion item still held, disposes the
        /// request and clears all per-routing state. Blocking() and simulation are used before they
        /// are set to null, so the order of these steps matters.
        /// </summary>
        internal void Reset()
        {
            if (Blocking() != null)
            {
                Blocking().StatusChanged -= constraintStatusHandler;
                primaryConstraintsEvaluated = false;
                evaluatedSecondaryIndices.Clear();
                if (retryItem != null)
                {
                    simulation.GetRunClock().F(retryItem);
                    simulation.GetModelRecord().A(retryItem);
                    retryItem = null;
                }
                Blocking().Context.GetReservationPool().Return(Blocking());
                SetBlocking(null);
            }
            if (completionItem != null)
            {
                simulation.GetRunClock().F(completionItem);
                simulation.GetModelRecord().A(completionItem);
                completionItem = null;
            }

            // Dispose hands the request back to its factory, so this router must not touch it
            // afterwards.
            request.Dispose();
            request = null;
            availabilityInterval = null;
            candidates.Clear();
            routes.Clear();
            queueItem = null;

            simulation = null;
            Next(null);
        }

        TokenRunSpace ITokenContext.TokenRunSpace => Token();

        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace => AssociatedObject();

        /// <summary>
        /// Returns the router to the run's pool, which calls Reset; the router must not be used
        /// after this call until the pool hands it out again.
        /// </summary>
        public void Dispose()
        {
            simulation.GetRouterPool().Return(this);
        }
    }

    /// <summary>
    /// A destination candidate of a routing attempt: the candidate, its ranking weight (lower
    /// ranks first; -1 until ranked), whether its node can take the item now, and its index in the
    /// request's candidate list.
    /// </summary>
    internal readonly struct RoutingCandidate
    {
        /// <summary>
        /// Both comparers are built once and shared by every sort.
        /// </summary>
        private static readonly IComparer<RoutingCandidate> ByWeight = Comparer<RoutingCandidate>.Create(CompareWeight);
        private static readonly IComparer<RoutingCandidate> AvailableFirst = Comparer<RoutingCandidate>.Create(CompareAvailableFirst);

        private readonly ConstraintFilter candidate;
        private readonly double weight;
        private readonly bool available;
        private readonly int index;

        public RoutingCandidate(ConstraintFilter candidate, double weight, bool available, int index)
        {
            this.candidate = candidate;
            this.weight = weight;
            this.available = available;
            this.index = index;
        }

        public ConstraintFilter GetCandidate() => candidate;

        public double GetWeight() => weight;

        public bool IsAvailable() => available;

        public int GetIndex() => index;

        /// <summary>Orders by weight; equal weights keep the candidate list's order.</summary>
        public static IComparer<RoutingCandidate> GetByWeightComparer() => ByWeight;

        /// <summary>Orders the candidates that can take the item now first, each part by weight.</summary>
        public static IComparer<RoutingCandidate> GetAvailableFirstComparer() => AvailableFirst;

        /// <summary>
        /// Ties fall back to the index because List.Sort is not stable. Example: weight 2 at index
        /// 3 and weight 2 at index 1 put index 1 first.
        /// </summary>
        private static int CompareWeight(RoutingCandidate x, RoutingCandidate y)
        {
            int result = x.weight.CompareTo(y.weight);
            return result != 0 ? result : x.index.CompareTo(y.index);
        }

        private static int CompareAvailableFirst(RoutingCandidate x, RoutingCandidate y)
        {
            if (x.available != y.available)
            {
                // Example: an available candidate with weight 9 sorts before an unavailable one
                // with weight 1.
                return x.available ? -1 : 1;
            }
            return CompareWeight(x, y);
        }
    }

    /// <summary>
    /// What one Route step asks of a routing group for one entity: the token, the entity, the
    /// group, the node list the group resolves for the entity and its candidate destinations, how
    /// they are ranked (the selection goal, value expression, source node and random stream), the
    /// condition a candidate must meet and the rule for destinations that cannot take the entity.
    /// Requests are pooled by the run's factory; Dispose hands one back.
    /// </summary>
    internal class RoutingRequest : IDisposable
    {
        /// <summary>
        /// Dispose hands this request back to the factory that built it.
        /// </summary>
        private readonly RoutingRequestFactory factory;
        private readonly List<ConstraintFilter> candidates = new List<ConstraintFilter>();
        private TokenRunSpace token;
        private TravelingEntity entity;
        private RouterRunSpace routingGroup;
        private ListReference2 list;
        private NodeSelectionGoal goal;
        private App.Storage.ExpressionProperty selectionValue;
        private TransferNode sourceNode;
        private int randomStream;
        private App.Storage.ExpressionProperty selectionCondition;
        private BlockedRoutingRule blockedRule;

        internal RoutingRequest(RoutingRequestFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Link used only by RoutingRequestFactory's free list.
        /// </summary>
        internal RoutingRequest NextPooled { get; set; }

        /// <summary>
        /// Resolves everything once per routing. The goal defaults to SmallestDistance and the
        /// blocked rule to the enum's default value; the source node and random stream are
        /// evaluated with the token and its parent, and a stream of 2.7 becomes 2, or 0 when none
        /// is given. Candidates are appended to the existing list, which Dispose leaves empty for
        /// the next use.
        /// </summary>
        internal void Initialize(TokenRunSpace token, TravelingEntity entity, RouterRunSpace routingGroup, EnumPropertyItem selectionGoal, App.Storage.ExpressionProperty selectionValue, NodeNameProperty sourceNode, App.Storage.ExpressionProperty randomNumberStream, App.Storage.ExpressionProperty selectionCondition, EnumPropertyItem blockedDestinationRule)
        {
            this.token = token;
            this.entity = entity;
            this.routingGroup = routingGroup;
            this.selectionValue = selectionValue;
            this.selectionCondition = selectionCondition;
            ObjectRunSpace parent = token.ParentObjectRunSpace2;
            goal = selectionGoal != null ? (NodeSelectionGoal)selectionGoal.GetEnumValue(token, parent) : NodeSelectionGoal.SmallestDistance;
            blockedRule = blockedDestinationRule != null ? (BlockedRoutingRule)blockedDestinationRule.GetEnumValue(token, parent) : default(BlockedRoutingRule);
            this.sourceNode = sourceNode != null ? new ResolvedSlot<NodeNameProperty>(sourceNode).EvaluateReference(token, parent, 0) : null;
            randomStream = randomNumberStream != null && new ResolvedSlot<App.Storage.ExpressionProperty>(randomNumberStream).HasValue() ? (int)Math.Floor((double)new ResolvedSlot<App.Storage.ExpressionProperty>(randomNumberStream).Evaluate(token, parent, 0)) : 0;

            // The candidates are the nodes of the list the group resolves for the entity.
            list = routingGroup.ResolveEntity(entity);
            // An unbound list yields no candidates; entries whose node is null are skipped as
            // well.
            if (!list.IsUnbound())
            {
                using (ListReference2.ColumnEnumerator enumerator = list.EnumerateColumns(token, list.Scope()).A())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.a() != null)
                        {
                            candidates.Add(enumerator.Current);
                        }
                    }
                }
            }
        }

        public TokenRunSpace GetToken() => token;

        public TravelingEntity GetEntity() => entity;

        public RouterRunSpace GetRoutingGroup() => routingGroup;

        /// <summary>The node list the routing group resolved for the entity.</summary>
        public ListReference2 GetNodeList() => list;

        public List<ConstraintFilter> GetCandidates() => candidates;

        public List<ConstraintFilter> GetCandidateNodes() => candidates;

        public NodeSelectionGoal GetSelectionGoal() => goal;

        public BlockedRoutingRule GetBlockedRule() => blockedRule;

        /// <summary>
        /// The index among the candidates of the node the routing group last assigned from this
        /// list, or -1; the cyclic goal goes on after it.
        /// </summary>
        public int GetLastAssignedIndex()
        {
            // FindIndex also gives -1 when the last assigned node is no longer among the
            // candidates.
            TransferNode last = routingGroup.GetRouteForEntity(list);
            return last == null ? -1 : candidates.FindIndex(candidate => ReferenceEquals(candidate.a(), last));
        }

        /// <summary>
        /// The candidate's ranking weight: a lower weight ranks first. The largest goals are
        /// negated, the cyclic goal ranks the candidates after the last assigned one first, and a
        /// weight that is not a number ranks last.
        /// </summary>
        public double GetWeight(ConstraintFilter candidate, int index, int lastIndex)
        {
            double weight;
            switch (goal)
            {
                case NodeSelectionGoal.SmallestDistance:
                case NodeSelectionGoal.LargestDistance:
                    weight = sourceNode != null ? sourceNode.GetShortestPathDistanceToNode(candidate.a()) : entity.GetShortestPathDistanceToNode(candidate.a());
                    if (goal == NodeSelectionGoal.LargestDistance)
                    {
                        weight = -weight;
                    }
                    break;
                case NodeSelectionGoal.Cyclic:
                    // Example with 4 candidates and lastIndex 1: index 2 weighs 0, 3 weighs 1, 0
                    // weighs 2 and 1 weighs 3, so the search resumes just after the last used
                    // node.
                    weight = lastIndex < 0 ? index : (index - lastIndex - 1 + candidates.Count) % candidates.Count;
                    break;
                case NodeSelectionGoal.Random:
                    SimulationRun run = ((App.Elements.ElementRunSpace)token).GetRunSpaceContext();
                    weight = run.GetRandomStreams().A(randomStream).A(0.0, 1.0, run.GetRandomnessDisabled());
                    break;
                case NodeSelectionGoal.SmallestValue:
                case NodeSelectionGoal.LargestValue:
                    ResolvedSlot<App.Storage.ExpressionProperty> value = new ResolvedSlot<App.Storage.ExpressionProperty>(selectionValue);
                    // Without a value expression every candidate weighs 0, so the ranking falls
                    // back to index order.
                    weight = value.HasValue() ? (double)value.Evaluate(token, token.ParentObjectRunSpace2, candidate.A(), candidate, 0) : 0.0;
                    if (goal == NodeSelectionGoal.LargestValue)
                    {
                        weight = -weight;
                    }
                    break;
                default:
                    // The preferred order is the list's order.
                    weight = index;
                    break;
            }
            return double.IsNaN(weight) ? double.PositiveInfinity : weight;
        }

        /// <summary>
        /// Whether the candidate meets the selection condition (a positive value); without a
        /// condition every candidate does. The condition is evaluated with the executing token as
        /// its context when the run says so, otherwise with the entity.
        /// </summary>
        public bool MeetsCondition(ConstraintFilter candidate)
        {
            ResolvedSlot<App.Storage.ExpressionProperty> condition = new ResolvedSlot<App.Storage.ExpressionProperty>(selectionCondition);
            if (!condition.HasValue())
            {
                return true;
            }
            SimulationRun run = ((App.Elements.ElementRunSpace)token).GetRunSpaceContext();
            IRunSpaceContext context = run.IsExecutingTokenUsed() ? (IRunSpaceContext)token : (IRunSpaceContext)entity;
            // Only a positive value passes: 0.5 meets the condition, while 0 and negative values
            // do not.
            return (double)condition.Evaluate(context, token.ParentObjectRunSpace2, candidate.A(), candidate, 0) > 0.0;
        }

        /// <summary>
        /// The candidate entry of the node; false, with a filter of the node alone, when the node
        /// is none of the candidates.
        /// </summary>
        public bool TryGetCandidate(TransferNode node, out ConstraintFilter candidate)
        {
            // Matches the node by reference and takes the first matching entry.
            int index = candidates.FindIndex(entry => ReferenceEquals(entry.a(), node));
            candidate = index >= 0 ? candidates[index] : new ConstraintFilter(node, null, -1);
            return index >= 0;
        }

        /// <summary>
        /// Clears the candidates so the next Initialize starts from an empty list; goal,
        /// blockedRule and randomStream are left as they are, since Initialize sets them again.
        /// </summary>
        public void Dispose()
        {
            candidates.Clear();
            token = null;
            entity = null;
            routingGroup = null;
            list = ListReference2.Empty;
            selectionValue = null;
            sourceNode = null;
            selectionCondition = null;
            factory.Return(this);
        }
    }

    /// <summary>
    /// Makes the routing requests of a run, reusing the disposed ones.
    /// </summary>
    internal class RoutingRequestFactory
    {
        /// <summary>
        /// Head of the free list, threaded through each request's NextPooled.
        /// </summary>
        private RoutingRequest firstFree;

        /// <summary>
        /// Pops the free list's head, or builds a new request when the list is empty, detaches it
        /// from the list, and fills it through Initialize before returning it.
        /// </summary>
        public RoutingRequest CreateRequest(TokenRunSpace token, TravelingEntity entity, RouterRunSpace routingGroup, EnumPropertyItem selectionGoal, App.Storage.ExpressionProperty selectionValue, NodeNameProperty sourceNode, App.Storage.ExpressionProperty randomNumberStream, App.Storage.ExpressionProperty selectionCondition, EnumPropertyItem blockedDestinationRule)
        {
            RoutingRequest request;
            if (firstFree == null)
            {
                request = new RoutingRequest(this);
            }
            else
            {
                request = firstFree;
                firstFree = request.NextPooled;
                request.NextPooled = null;
            }
            request.Initialize(token, entity, routingGroup, selectionGoal, selectionValue, sourceNode, randomNumberStream, selectionCondition, blockedDestinationRule);
            return request;
        }

        /// <summary>
        /// Pushes the request onto the head of the free list.
        /// </summary>
        internal void Return(RoutingRequest request)
        {
            request.NextPooled = firstFree;
            firstFree = request;
        }
    }
}
