/*
 * Picks destination nodes for traveling entities that wait in a router's request queue.
 * RouterDefinition reads the router's configured properties and creates one RouterRunSpace per
 * run. The run space queues NodeRouter requests and owns a scheduled selection event. When the
 * event fires, TrySelectRouteRequests retries the queued requests, picks a request and node, and
 * hands them to AcquireFor; AssignDestination then records the choice on the entity. RouteMonitor
 * instances and the constraint handler re-arm that event whenever node occupancy or a blocking
 * constraint changes. Initialize must run before selection, because it builds the per-node mode,
 * flags and process references that selection reads; Clear tears them down again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Containers;
using Csv;
using Engine;
using Resources;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using ResourceSeizing;
using TriggerSubscription = Containers.TriggerSubscription;

namespace App.Storage
{
    /// <summary>
    /// Design-time side of a router: holds typed references to its property instances and creates
    /// the run space that does the routing during a simulation run.
    /// </summary>
    internal class RouterDefinition : Element
    {
        /// <summary>
        /// Each field is filled by BindPropertyInstanceReferences from the shared property group,
        /// so each is null until that binding has run.
        /// </summary>
        private DocumentView _listTypeProperty;
        private EnumPropertyItem _queueRankingProperty;
        private ExpressionProperty _queueSortProperty;
        private RuleReferenceProperty _routingModeProperty;
        private ObjectReferenceProperty _onEnteringProcess;
        private ObjectReferenceProperty _onDestinationSearchProcess;
        private ObjectReferenceProperty _onConfirmingDestinationNodeAssignmentProcess;
        private ObjectReferenceProperty _onDestinationNodeAssignedProcess;
        private RepeatGroup _routeCounterProperty;
        private ExpressionProperty _reselectionRuleProperty;

        public DocumentView ListTypeProperty { get { return _listTypeProperty; } private set { _listTypeProperty = value; } }

        public EnumPropertyItem QueueRankingProperty { get { return _queueRankingProperty; } private set { _queueRankingProperty = value; } }

        public ExpressionProperty QueueSortProperty { get { return _queueSortProperty; } private set { _queueSortProperty = value; } }

        public RuleReferenceProperty RoutingModeProperty { get { return _routingModeProperty; } private set { _routingModeProperty = value; } }

        public ObjectReferenceProperty OnEnteringProcess { get { return _onEnteringProcess; } private set { _onEnteringProcess = value; } }

        public ObjectReferenceProperty OnDestinationSearchProcess { get { return _onDestinationSearchProcess; } private set { _onDestinationSearchProcess = value; } }

        //Process to execute when an entity needs its assigned destination node to be confirmed.
        public ObjectReferenceProperty OnConfirmingDestinationNodeAssignmentProcess { get { return _onConfirmingDestinationNodeAssignmentProcess; } private set { _onConfirmingDestinationNodeAssignmentProcess = value; } }

        //Process to execute when an assigned destination node of an entity has been confirmed.
        public ObjectReferenceProperty OnDestinationNodeAssignedProcess { get { return _onDestinationNodeAssignedProcess; } private set { _onDestinationNodeAssignedProcess = value; } }

        public RepeatGroup RouteCounterProperty { get { return _routeCounterProperty; } private set { _routeCounterProperty = value; } }

        public ExpressionProperty ReselectionRuleProperty { get { return _reselectionRuleProperty; } private set { _reselectionRuleProperty = value; } }

        public RouterDefinition(RoutingGroupDefinition definition, string name, ElementScope scope) : base(definition, name, scope) { }

        /// <summary>
        /// Reads this router's properties from propertyGroup, starting after the ones the base
        /// class consumed. The casts and their order must match the group's layout exactly, or a
        /// cast fails or a property lands in the wrong field. The return value is the next unused
        /// index, for any further subclass.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            ListTypeProperty = (DocumentView)propertyGroup[index++];
            QueueRankingProperty = (EnumPropertyItem)propertyGroup[index++];
            QueueSortProperty = (ExpressionProperty)propertyGroup[index++];
            RoutingModeProperty = (RuleReferenceProperty)propertyGroup[index++];
            OnEnteringProcess = (ObjectReferenceProperty)propertyGroup[index++];
            OnDestinationSearchProcess = (ObjectReferenceProperty)propertyGroup[index++];
            OnConfirmingDestinationNodeAssignmentProcess = (ObjectReferenceProperty)propertyGroup[index++];
            OnDestinationNodeAssignedProcess = (ObjectReferenceProperty)propertyGroup[index++];
            RouteCounterProperty = (RepeatGroup)propertyGroup[index++];
            ReselectionRuleProperty = (ExpressionProperty)propertyGroup[index++];
            return index;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            return new RouterRunSpace(parent, run, this);
        }

        public override int IconIndex { get { return 8; } }

        /// <summary>
        /// Lets bindings find the two process properties by name; any other name falls through to
        /// the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForBinding(string name)
        {
            if (NameComparer.AreEqual(name, "OnConfirmingDestinationNodeAssignmentProcess")) { return OnConfirmingDestinationNodeAssignmentProcess; }
            if (NameComparer.AreEqual(name, "OnDestinationNodeAssignedProcess")) { return OnDestinationNodeAssignedProcess; }
            return base.GetPropertyForBinding(name);
        }
    }

    /// <summary>
    /// Run-time state of one router. It holds the request queue and the selection event, plus
    /// per-node monitors, the entity-to-node map and the set of rejected entity/node pairs, all of
    /// which Clear empties.
    /// </summary>
    internal class RouterRunSpace : ElementRunSpace
    {
        private readonly RouterDefinition _definition;
        /// <summary>
        /// Set when the queue's contents changed in a way that calls for the on-entering process to
        /// run again and the rejected routes to be forgotten before the next selection pass.
        /// </summary>
        private bool _queueDirty;
        private ProcessFlow _onEnteringProcess;
        private readonly ScheduledItem _selectionEvent;
        /// <summary>
        /// Null unless the routing mode is 1 at Initialize. When it is non-null, requests are
        /// gathered per destination node and each node's selection rule picks among them.
        /// </summary>
        private Dictionary<TransferNode, RouteEntry> _routeEntries;
        private readonly EventHandler<ConstraintEventArgs> _constraintChangedHandler;
        private ProcessFlow _onDestinationSearchProcess;
        private bool _useDefaultReselection;
        /// <summary>
        /// True while every queued request uses BlockedRoutingRule.SelectAvailableOnly.
        /// AddRequestToQueue clears it, and AssignDestination sets it again once the queue empties.
        /// </summary>
        private bool _onlySelectAvailableRequests;
        /// <summary>
        /// Raised by AddRequestToQueue and ReinsertRequest. The selection loop resets it before
        /// each scan and abandons the scan's result if a retry changed the queue in the meantime.
        /// </summary>
        private bool _queueModified;
        private ProcessFlow _onConfirmingProcess;
        private ProcessFlow _onDestinationAssignedProcess;

        /// <summary>
        /// The queue is the run space's first state run space; the cast assumes that slot holds a
        /// NodeRouter queue.
        /// </summary>
        public QueueState<NodeRouter> RouteQueue
        {
            get { return (QueueState<NodeRouter>)StateRunSpaces[0]; }
        }

        /// <summary>
        /// First event run space, fired with the entity and node on every destination assignment.
        /// </summary>
        public ElementEvent ItemOwner
        {
            get { return EventRunSpaces[0]; }
        }

        private readonly Dictionary<TransferNode, RouteMonitor> _routeMonitors = new Dictionary<TransferNode, RouteMonitor>();
        /// <summary>
        /// Last node assigned to each resolved list, kept by MapEntityToRoute and read by
        /// GetRouteForEntity.
        /// </summary>
        private readonly Dictionary<ListReference2, TransferNode> _assignedNodes = new Dictionary<ListReference2, TransferNode>();
        private readonly List<TriggerSubscription> _triggerSubscriptions = new List<TriggerSubscription>();
        /// <summary>
        /// Entity/node pairs whose confirmation process returned false; it is emptied whenever the
        /// on-entering step of the selection loop runs.
        /// </summary>
        private readonly HashSet<RouteKey> _rejectedRoutes = new HashSet<RouteKey>();

        public RouterRunSpace(ObjectRunSpace parent, SimulationRun run, Element definition) : base(parent, run, definition)
        {
            _definition = Definition as RouterDefinition;
            // The selection event starts inactive. It is scheduled only through ActivateQueueWatch
            // or DeactivateQueueWatch and runs TrySelectRouteRequests when it fires.
            _selectionEvent = run.GetModelRecord().CreateScheduledItem();
            _selectionEvent.IsActive(false);
            _selectionEvent.Handler(new BreakpointHandler(OnSelectionEvent));
            _constraintChangedHandler = new EventHandler<ConstraintEventArgs>(OnConstraintChanged);
        }

        /// <summary>
        /// Resolves the router's list property for an entity, as a Node list in the parent object.
        /// This router is passed as context only inside a routing group context, and the rented
        /// proxy is returned to the pool when the using block ends.
        /// </summary>
        internal ListReference2 ResolveEntity(TravelingEntity entity)
        {
            RouterRunSpace contextRunSpace = GetRunSpaceContext().IsRoutingGroupContext() ? this : null;
            using (ElementRunSpaceProxy proxy = GetRunSpaceContext().GetRunSpacePool().Rent(entity, contextRunSpace, ParentObjectRunSpace2, null))
            {
                return ElementResolver.ResolveListInParent(proxy, _definition.ListTypeProperty, ParentObjectRunSpace2, Dorvetec.ListType.Node);
            }
        }

        /// <summary>
        /// Registers a node once; repeated calls for the same node do nothing. In per-node mode it
        /// also builds the node's selection rule and request list. The proxy rented here stays in
        /// the entry for later rule evaluation instead of being disposed.
        /// </summary>
        internal void EnsureRoute(TransferNode node)
        {
            if (!_routeMonitors.ContainsKey(node))
            {
                _routeMonitors.Add(node, new RouteMonitor(this, node));
                if (_routeEntries != null)
                {
                    ElementRunSpaceProxy proxy = GetRunSpaceContext().GetRunSpacePool().Rent(node, ParentObjectRunSpace2, ParentObjectRunSpace2, TableRows);
                    SelectionRuleEntry rule = SelectionRuleEntry.Create(proxy, _definition.RoutingModeProperty);
                    RequestEnumerable requests = new RequestEnumerable(this, node, proxy, rule);
                    _routeEntries.Add(node, new RouteEntry(proxy, rule, requests));
                }
            }
        }

        /// <summary>
        /// Stores or overwrites the node for a list, so the latest assignment wins.
        /// </summary>
        internal void MapEntityToRoute(ListReference2 list, TransferNode node)
        {
            if (_assignedNodes.ContainsKey(list))
            {
                _assignedNodes[list] = node;
                return;
            }
            _assignedNodes.Add(list, node);
        }

        /// <summary>
        /// Returns null when the list was never mapped, because TryGetValue leaves the out value at
        /// its default.
        /// </summary>
        internal TransferNode GetRouteForEntity(ListReference2 list)
        {
            TransferNode node;
            _assignedNodes.TryGetValue(list, out node);
            return node;
        }

        /// <summary>
        /// Main selection loop: it keeps assigning destinations while requests remain and a
        /// selection succeeds. It returns early when nothing can be chosen, when every node is
        /// blocked for the head entity, or when the search or confirmation process is not in a
        /// state that allows work.
        /// </summary>
        private void TrySelectRouteRequests()
        {
            PerformanceMonitor.ProfilerScope? scope = GetRunSpaceContext().GetProfileTimer()?.Begin(string.Concat(HierarchicalName, " (TrySelectRouteRequests Event)"), Definition);
            try
            {
                // Forces the on-entering process to run and the rejected routes to be cleared on
                // the first pass of the loop.
                _queueDirty = true;
                while (RouteQueue.NumberInQueue > 0)
                {
                    // A pending selection event would be redundant while this pass is running, so
                    // it is removed.
                    GetTimeSource().Unschedule(_selectionEvent);
                    if (TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.RouterTryingSelection, HierarchicalName, RouteQueue.NumberInQueue.ToString());
                        traceMethod(null, ExperimentPhase.Member0, message);
                    }

                    // Only for the default reselection rule with select-available-only requests:
                    // if no monitored node can take the entity at the head of the queue, the whole
                    // pass ends until something reschedules it.
                    if (_onlySelectAvailableRequests && _useDefaultReselection)
                    {
                        TravelingEntity entity = RouteQueue.GetItemList().First().Value.AssociatedObject();
                        bool allBlocked = true;
                        foreach (TransferNode node in _routeMonitors.Keys)
                        {
                            if (CanRouteTo(entity, node))
                            {
                                allBlocked = false;
                                break;
                            }
                        }
                        if (allBlocked)
                        {
                            if (TraceFlag)
                            {
                                string message = string.Format(ResourceStrings.RouterAllNodesBlocked, HierarchicalName);
                                traceMethod(null, ExperimentPhase.Member0, message);
                            }
                            return;
                        }
                    }

                    // The search process blocks selection only when it cannot run (no routable
                    // exits, or its run state is false) and its wait value is zero or less.
                    // Otherwise selection continues.
                    if (_onDestinationSearchProcess != null)
                    {
                        if (!_onDestinationSearchProcess.HasRoutableExits || !_onDestinationSearchProcess.RunStateValue.GetBooleanValue())
                        {
                            if (_onDestinationSearchProcess.WaitStateValue.GetNumericValue() <= 0d)
                            {
                                if (TraceFlag)
                                {
                                    string message = string.Format(ResourceStrings.RouterSearchNotAllowed, HierarchicalName);
                                    traceMethod(null, ExperimentPhase.Member0, message);
                                }
                                return;
                            }
                        }
                    }

                    // Same gate as above, applied to the confirmation process.
                    if (_onConfirmingProcess != null)
                    {
                        if (!_onConfirmingProcess.HasRoutableExits || !_onConfirmingProcess.RunStateValue.GetBooleanValue())
                        {
                            if (_onConfirmingProcess.WaitStateValue.GetNumericValue() <= 0d)
                            {
                                if (TraceFlag)
                                {
                                    string message = string.Format(ResourceStrings.RouterConfirmationNotAllowed, HierarchicalName);
                                    traceMethod(null, ExperimentPhase.Member0, message);
                                }
                                return;
                            }
                        }
                    }

                    // On later passes this runs again only if ReinsertRequest marked the queue
                    // dirty or something rescheduled the selection event during the pass.
                    if (_queueDirty || _selectionEvent.IsLinked())
                    {
                        _onEnteringProcess?.ExecuteProcess(ParentObjectRunSpace2, null, null, null, TableRows, default(ConstraintFilter), false, false);
                        _rejectedRoutes.Clear();
                        _queueDirty = false;
                    }

                    QueueItem<NodeRouter> selected = null;
                    TransferNode selectedNode = null;
                    SelectionRuleEntry selectedRule = SelectionRuleEntry.Empty;

                    // Queue-order mode: requests are retried in queue order and the first whose
                    // RetryRoute returns true is taken. No node is chosen here, so selectedNode
                    // stays null when passed to AcquireFor.
                    if (_routeEntries == null)
                    {
                        _queueModified = false;
                        int position = 0;
                        LinkedQueue<NodeRouter>.QueueEnumerator enumerator = RouteQueue.GetItemList().Enumerate();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                QueueItem<NodeRouter> request = enumerator.Current;
                                // Positions are 1-based and reassigned on every pass, so the head
                                // request is 1. The cross-node comparison below uses them as a
                                // tie-breaker.
                                request.Position = position = position + 1;
                                bool routed = request.Value.RetryRoute();
                                // A retry that added or removed a queue item leaves the
                                // enumeration stale, so the scan stops and the outer loop starts
                                // over.
                                if (_queueModified)
                                {
                                    break;
                                }
                                if (routed)
                                {
                                    selected = request;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }
                    }
                    else
                    {
                        // Per-node mode: every request is retried first. The retries fill the
                        // per-node request lists through RemoveRequestFromRoute, and each node's
                        // rule then picks one candidate.
                        _queueModified = false;
                        int position = 0;
                        LinkedQueue<NodeRouter>.QueueEnumerator enumerator = RouteQueue.GetItemList().Enumerate();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                QueueItem<NodeRouter> request = enumerator.Current;
                                request.Position = position = position + 1;
                                request.Value.RetryRoute();
                                if (_queueModified)
                                {
                                    // The per-node lists were built against a queue that has since
                                    // changed, so they are emptied before the pass restarts.
                                    foreach (RouteEntry entry in _routeEntries.Values)
                                    {
                                        entry.requests.Clear3();
                                    }
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }

                        if (!_queueModified)
                        {
                            foreach (KeyValuePair<TransferNode, RouteEntry> pair in _routeEntries)
                            {
                                TransferNode node = pair.Key;
                                RouteEntry entry = pair.Value;
                                if (entry.requests.Count > 0)
                                {
                                    entry.selectionRule.Initialize(entry.context, this, RouteQueue);
                                    RankedSelection<NodeRouter> candidate = entry.selectionRule.SelectContext(entry.requests) as RankedSelection<NodeRouter>;
                                    if (candidate != null)
                                    {
                                        // The first candidate always wins. After that, a candidate
                                        // replaces the current pick if its rule compares lower,
                                        // when cross-node comparison is on, or on a tie if its
                                        // request sits earlier in the queue. If both nodes picked
                                        // the same request, CompareRoute decides between the two
                                        // nodes. Example: node A picks position 3 and node B picks
                                        // position 1 under equal rules, so B's pick stands.
                                        bool isBetter = false;
                                        if (selected == null)
                                        {
                                            isBetter = true;
                                        }
                                        else if (GetRunSpaceContext().IsCrossNodeComparisonAllowed())
                                        {
                                            int comparison = entry.selectionRule.CompareRules(selectedRule);
                                            if (comparison < 0 || comparison == 0 && (candidate.Item.Position < selected.Position || object.ReferenceEquals(candidate.Item, selected) && candidate.Item.Value.CompareRoute(node, selectedNode) < 0))
                                            {
                                                isBetter = true;
                                            }
                                        }
                                        else if (candidate.Item.Position < selected.Position || object.ReferenceEquals(candidate.Item, selected) && candidate.Item.Value.CompareRoute(node, selectedNode) < 0)
                                        {
                                            isBetter = true;
                                        }
                                        if (isBetter)
                                        {
                                            selected = candidate.Item;
                                            selectedNode = node;
                                            selectedRule = entry.selectionRule;
                                        }
                                    }
                                    // Each node's list is emptied after use, so the next pass
                                    // starts from fresh retries.
                                    entry.requests.Clear3();
                                }
                            }
                        }
                    }

                    if (!_queueModified)
                    {
                        // Nothing routable this pass; the loop ends and waits for the event to be
                        // scheduled again.
                        if (selected == null)
                        {
                            return;
                        }
                        if (TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.RouterRequestSelected, HierarchicalName, selected.AssociatedObjectRunSpace.HierarchicalName, selected.Position.ToString(), RouteQueue.NumberInQueue.ToString());
                            traceMethod(null, ExperimentPhase.Member0, message);
                        }
                        // Hands the request its chosen node. The loop then checks the queue count
                        // again and continues with any remaining requests.
                        selected.Value.AcquireFor(selectedNode);
                    }
                }
            }
            finally
            {
                // The profiler scope exists only when a profile timer is present, and it is closed
                // even if selection throws.
                if (scope.HasValue)
                {
                    scope.Value.Dispose();
                }
            }
        }

        private void OnSelectionEvent(ScheduledItem item)
        {
            TrySelectRouteRequests();
        }

        /// <summary>
        /// Makes sure a selection pass is pending. An event already queued in a phase below 2 is
        /// taken out and scheduled again; an event in a later phase is left where it is.
        /// </summary>
        internal void ActivateQueueWatch()
        {
            if (_selectionEvent.IsLinked() && _selectionEvent.Phase() < 2)
            {
                GetTimeSource().Unschedule(_selectionEvent);
            }
            if (!_selectionEvent.IsLinked())
            {
                GetTimeSource().Schedule(_selectionEvent);
            }
        }

        /// <summary>
        /// Queues a selection pass at the end of the current time's schedule, unless one is already
        /// pending.
        /// </summary>
        internal void DeactivateQueueWatch()
        {
            if (!_selectionEvent.IsLinked())
            {
                GetTimeSource().ScheduleLast(_selectionEvent);
            }
        }

        /// <summary>
        /// A blocking constraint changed status. If the context already has a constraint queue
        /// check scheduled, the pass is put at the end; otherwise it is scheduled normally.
        /// </summary>
        private void OnConstraintChanged(object sender, ConstraintEventArgs e)
        {
            if (e.IsChanged())
            {
                if (GetRunSpaceContext().IsConstraintQueueCheckScheduled())
                {
                    DeactivateQueueWatch();
                    return;
                }
                ActivateQueueWatch();
            }
        }

        /// <summary>
        /// True only when a search process exists and either it can run with routable exits or its
        /// wait value is zero or less; false when there is no search process at all.
        /// </summary>
        internal bool IsDestinationSearchDone()
        {
            return _onDestinationSearchProcess != null && (_onDestinationSearchProcess.HasRoutableExits && _onDestinationSearchProcess.RunStateValue.GetBooleanValue() || _onDestinationSearchProcess.WaitStateValue.GetNumericValue() <= 0d);
        }

        /// <summary>
        /// Asks the search process whether the entity may go to the filter's node. In the
        /// route-request process mode, a missing process means yes and a result above zero means
        /// yes; otherwise ExecuteAndTrace decides.
        /// </summary>
        internal bool CanReachDestination(TravelingEntity entity, ConstraintFilter filter)
        {
            if (GetRunSpaceContext().IsRouteRequestProcessRun())
            {
                if (_onDestinationSearchProcess == null)
                {
                    return true;
                }
                return _onDestinationSearchProcess.ExecuteProcess(entity, filter.Node, null, null, null, filter, false, false) > 0d;
            }
            return ProcessFlow.ExecuteAndTrace(_onDestinationSearchProcess, entity, filter.Node, TableRows, filter);
        }

        /// <summary>
        /// With the default reselection rule, a node qualifies only if it tracks a station and the
        /// expected setup time for this entity is zero or less; any other node is refused. With a
        /// custom rule, the rule is evaluated for the entity and node, and a result above zero
        /// allows the route.
        /// </summary>
        internal bool CanRouteTo(TravelingEntity entity, TransferNode node)
        {
            if (_useDefaultReselection)
            {
                if (node.IsTracked()?.GetStation() != null)
                {
                    ExpressionValue[] arguments = new ExpressionValue[1];
                    arguments[0] = (ExpressionValue)(ElementRunSpace)entity;
                    return NodeObject.ExpectedSetupTimeFor(node, null, arguments) <= 0d;
                }
                return false;
            }
            RouterRunSpace contextRunSpace = GetRunSpaceContext().IsRoutingGroupContext() ? this : null;
            using (ElementRunSpaceProxy proxy = GetRunSpaceContext().GetRunSpacePool().Rent(entity, contextRunSpace, ParentObjectRunSpace2, null))
            {
                return (double)_definition.ReselectionRuleProperty.Evaluate(proxy, ParentObjectRunSpace2, null, node) > 0d;
            }
        }

        /// <summary>
        /// Subscribes to the request's blocking constraint, so that status changes re-arm
        /// selection, then enqueues the request at the current clock time. A single request without
        /// the select-available-only rule turns off the early all-blocked check until the queue
        /// empties.
        /// </summary>
        internal void AddRequestToQueue(QueueItem<NodeRouter> request)
        {
            if (request.Value.Blocking() != null)
            {
                request.Value.Blocking().StatusChanged += _constraintChangedHandler;
            }
            if (request.Value.RoutingRule() != BlockedRoutingRule.SelectAvailableOnly)
            {
                _onlySelectAvailableRequests = false;
            }
            RouteQueue.InsertItem(request, GetRunSpaceContext().GetRunClock().CurrentTime());
            ActivateQueueWatch();
            _queueModified = true;
        }

        /// <summary>
        /// Takes a request out of the queue and unsubscribes its constraint handler. It also marks
        /// the queue dirty and modified, so a scan that is running restarts and the on-entering
        /// step runs again.
        /// </summary>
        internal void ReinsertRequest(QueueItem<NodeRouter> request)
        {
            if (request.Value.Blocking() != null)
            {
                request.Value.Blocking().StatusChanged -= _constraintChangedHandler;
            }
            RouteQueue.RemoveItem(request);
            _queueDirty = true;
            _queueModified = true;
        }

        /// <summary>
        /// Passed to the queue's ranking setup as the callback that cancels a request.
        /// </summary>
        private static void CancelRequest(IRunSpaceContext context, QueueItem<NodeRouter> request)
        {
            request.Value.Cancel();
        }

        /// <summary>
        /// Collects a request under its node for the per-node selection pass. In queue-order mode,
        /// or for a null request, nothing is stored. The indexer throws KeyNotFoundException for a
        /// node that EnsureRoute did not register while per-node mode was on.
        /// </summary>
        internal void RemoveRequestFromRoute(TransferNode node, QueueItem<NodeRouter> request)
        {
            if (_routeEntries != null && request != null)
            {
                _routeEntries[node].requests.AddRequest(request);
            }
        }

        internal bool HasConfirmingDestinationProcess
        {
            get { return _onConfirmingProcess != null; }
        }

        /// <summary>
        /// Runs the confirmation process. On refusal it remembers the entity/node pair, so
        /// IsRouteBlocked reports it until the rejected set is next cleared.
        /// </summary>
        internal bool TryConfirmDestination(TravelingEntity entity, ConstraintFilter filter)
        {
            bool confirmed = ProcessFlow.ExecuteAndTrace(_onConfirmingProcess, entity, filter.Node, TableRows, filter);
            if (!confirmed)
            {
                RouteKey key = new RouteKey(entity, filter.Node);
                _rejectedRoutes.Add(key);
            }
            return confirmed;
        }

        internal bool IsRouteBlocked(TravelingEntity entity, TransferNode node)
        {
            RouteKey key = new RouteKey(entity, node);
            return _rejectedRoutes.Contains(key);
        }

        /// <summary>
        /// Commits a chosen node: fires the owner event, tells the node's selection rule (in
        /// per-node mode), sets the entity's destination and the list-to-node map, and then
        /// notifies the context and runs the assigned process. Destination details are recorded
        /// only when the node needs a default cost center and its tracked object has a resource
        /// state.
        /// </summary>
        internal void AssignDestination(TokenRunSpace token, TravelingEntity entity, TransferNode node, ListReference2 list)
        {
            ItemOwner.Fire(entity, node);
            if (_routeEntries != null)
            {
                RouteEntry entry = _routeEntries[node];
                entry.selectionRule.Notify(entry.context, this, entity, SelectionRuleNotificationReason.CandidateSelected);
            }
            if (TraceFlag)
            {
                string message = string.Format(ResourceStrings.RouterDestinationAssigned, entity.HierarchicalName, node.HierarchicalName, list.Name);
                traceMethod(token, ExperimentPhase.Member0, message);
            }
            entity.DestinationNode = node;
            MapEntityToRoute(list, node);
            if (node.NeedsDefaultCostCenter())
            {
                if (node.IsTracked().GetObject()?.GetResourceState() != null)
                {
                    ObjectRunSpace.DestinationDetails details = new ObjectRunSpace.DestinationDetails();
                    details.SetDestinationKind(list);
                    details.SetRunSpace(node.IsTracked().GetObject());
                    details.SetElement(this);
                    entity.RecentDestinationDetails = details;
                }
            }
            GetRunSpaceContext().SelectRoute(entity, list, this);
            _onDestinationAssignedProcess?.ExecuteProcess(entity, node, null, null, TableRows, default(ConstraintFilter), false, false);
            // An empty queue means no request with another routing rule remains, so the
            // all-blocked check becomes possible again.
            if (RouteQueue.NumberInQueue == 0)
            {
                _onlySelectAvailableRequests = true;
            }
        }

        /// <summary>
        /// State setup follows a fixed order: ranking first, then the routing mode, then the flags,
        /// the trigger subscriptions and the process references, which TrySelectRouteRequests
        /// reads. Statistics are switched on separately and depend only on the second flag.
        /// </summary>
        public override void Initialize(bool initializeState, bool initializeStatistics)
        {
            base.Initialize(initializeState, initializeStatistics);
            if (initializeState)
            {
                RouteQueue.SetRanking((QueueRanking)_definition.QueueRankingProperty.GetEnumValue(this, ParentObjectRunSpace2), _definition.QueueSortProperty, CancelRequest);
                if (((PropertyInstance)_definition.RoutingModeProperty).GetDoubleValue(this, ParentObjectRunSpace2) == 1d)
                {
                    _routeEntries = new Dictionary<TransferNode, RouteEntry>();
                }
                _useDefaultReselection = _definition.ReselectionRuleProperty.IsDefault();
                _onlySelectAvailableRequests = true;
                // Each row of the route counter table whose event resolves gets a trigger
                // subscription with that row's expression. Rows whose event does not resolve are
                // skipped.
                int rowCount = _definition.RouteCounterProperty.GetRowCount(this, ParentObjectRunSpace2, this);
                if (rowCount > 0)
                {
                    TableSource table = ElementResolver.ResolvePathFromElement(this, _definition.RouteCounterProperty, this);
                    for (int row = 0; row < rowCount; row++)
                    {
                        using (TableCellCursor cursor = _definition.RouteCounterProperty.OpenRow(row, this, ParentObjectRunSpace2, this, DefinitionKind.Runtime))
                        {
                            ElementEvent triggerEvent = ElementResolver.ResolveEvent(this, cursor.GetSlot<EventNameProperty>(0), row);
                            if (triggerEvent != null)
                            {
                                _triggerSubscriptions.Add(new TriggerSubscription(this, triggerEvent, cursor.GetSlot<ExpressionProperty>(1), table, row));
                            }
                        }
                    }
                }
                // The four processes are optional; the code checks each for null before use.
                _onEnteringProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, _definition.OnEnteringProcess, false, false);
                _onDestinationSearchProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, _definition.OnDestinationSearchProcess, false, false);
                _onConfirmingProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, _definition.OnConfirmingDestinationNodeAssignmentProcess, false, false);
                _onDestinationAssignedProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, _definition.OnDestinationNodeAssignedProcess, false, false);
            }
            if (initializeStatistics)
            {
                RouteQueue.EnableStatistics();
            }
        }

        /// <summary>
        /// Cancels any pending selection, drops per-node mode and process references, and disposes
        /// monitors and subscriptions so that no node or event keeps calling back. The base class
        /// is cleared last.
        /// </summary>
        public override void Clear(ResultKind kind)
        {
            GetRunSpaceContext().GetRunClock().Unschedule(_selectionEvent);
            _routeEntries = null;
            _assignedNodes.Clear();
            _onEnteringProcess = null;
            _onDestinationSearchProcess = null;
            _onConfirmingProcess = null;
            _onDestinationAssignedProcess = null;
            _rejectedRoutes.Clear();
            foreach (RouteMonitor monitor in _routeMonitors.Values)
            {
                monitor.Dispose();
            }
            _routeMonitors.Clear();
            for (int i = 0; i < _triggerSubscriptions.Count; i++)
            {
                _triggerSubscriptions[i].Dispose();
            }
            _triggerSubscriptions.Clear();
            base.Clear(kind);
        }

        /// <summary>
        /// Per-node bundle used in per-node mode: the rented proxy, that node's selection rule and
        /// the requests collected for it in the current pass.
        /// </summary>
        private struct RouteEntry
        {
            public readonly IRunSpaceContext context;
            public readonly SelectionRuleEntry selectionRule;
            public readonly RequestEnumerable requests;

            public RouteEntry(IRunSpaceContext context, SelectionRuleEntry selectionRule, RequestEnumerable requests)
            {
                this.context = context;
                this.selectionRule = selectionRule;
                this.requests = requests;
            }
        }

        /// <summary>
        /// Presents one node's collected requests to a selection rule as execution contexts.
        /// GetEnumerator resets and returns a single shared enumerator, so two enumerations over
        /// the same list at once would interfere with each other.
        /// </summary>
        private class RequestEnumerable : IEnumerable<IExecutionContext>, IEnumerable
        {
            public readonly RouterRunSpace routerRunSpace;
            public readonly TransferNode route;
            public readonly IRunSpaceContext executionContext;
            public readonly SelectionRuleEntry routeSelectionRule;

            private readonly RequestEnumerator _enumerator;

            private readonly List<QueueItem<NodeRouter>> _requests = new List<QueueItem<NodeRouter>>();

            internal RequestEnumerable(RouterRunSpace routerRunSpace, TransferNode route, IRunSpaceContext executionContext, SelectionRuleEntry routeSelectionRule)
            {
                this.routerRunSpace = routerRunSpace;
                this.route = route;
                this.executionContext = executionContext;
                this.routeSelectionRule = routeSelectionRule;
                _enumerator = new RequestEnumerator(this);
            }

            public void AddRequest(QueueItem<NodeRouter> request)
            {
                _requests.Add(request);
            }

            public int Count
            {
                get { return _requests.Count; }
            }

            public void Clear3()
            {
                _requests.Clear();
            }

            public IEnumerator<IExecutionContext> GetEnumerator()
            {
                _enumerator.Reset();
                return _enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            private class RequestEnumerator : IEnumerator<IExecutionContext>, IEnumerator, IDisposable
            {
                private readonly RequestEnumerable _owner;
                private List<QueueItem<NodeRouter>>.Enumerator _requestEnumerator;
                private IExecutionContext _current;

                internal RequestEnumerator(RequestEnumerable owner)
                {
                    _owner = owner;
                }

                public IExecutionContext Current
                {
                    get
                    {
                        return _current;
                    }
                    private set
                    {
                        _current = value;
                    }
                }

                object IEnumerator.Current
                {
                    get
                    {
                        return Current;
                    }
                }

                public bool MoveNext()
                {
                    if (_requestEnumerator.MoveNext())
                    {
                        // Each request is mapped to its per-route context for this node and rule
                        // through GetOrAddRoute.
                        Current = (IExecutionContext)_requestEnumerator.Current.Value.GetOrAddRoute(_owner.route, _owner.routeSelectionRule, _owner.executionContext);
                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// Clears Current and restarts over the live request list. Adding requests during
                /// an enumeration makes the List enumerator throw on its next MoveNext.
                /// </summary>
                public void Reset()
                {
                    Current = null;
                    _requestEnumerator = _owner._requests.GetEnumerator();
                }

                /// <summary>
                /// Nothing to release; the enumerator is reused, not discarded.
                /// </summary>
                public void Dispose() { }
            }
        }

        /// <summary>
        /// Key for the rejected-routes set: equality is by reference on both the entity and the
        /// node.
        /// </summary>
        private struct RouteKey : IEquatable<RouteKey>
        {
            public readonly TravelingEntity entity;
            public readonly TransferNode routeTarget;

            public RouteKey(TravelingEntity entity, TransferNode routeTarget)
            {
                this.entity = entity;
                this.routeTarget = routeTarget;
            }

            public override bool Equals(object obj)
            {
                if (obj is RouteKey)
                {
                    RouteKey other = (RouteKey)obj;
                    return Equals(other);
                }
                return false;
            }

            /// <summary>
            /// Mixes both hashes with the constants 17 and 23; a null entity or node throws here,
            /// so neither may be null.
            /// </summary>
            public override int GetHashCode()
            {
                return (unchecked(17 * 23) ^ entity.GetHashCode()) * 23 ^ routeTarget.GetHashCode();
            }

            public bool Equals(RouteKey other)
            {
                return object.ReferenceEquals(entity, other.entity) && object.ReferenceEquals(routeTarget, other.routeTarget);
            }
        }
    }

    /// <summary>
    /// Watches one stop of a router: when the number of entities at the stop's node changes, a
    /// stop that was blocked may take a request now, so the router looks at its queue again.
    /// </summary>
    internal sealed class RouteMonitor : IDisposable
    {
        /// <summary>
        /// The router whose queue is re-examined when occupancy changes.
        /// </summary>
        private readonly RouterRunSpace router;

        /// <summary>
        /// Set to null by Dispose, which makes a second Dispose a no-op.
        /// </summary>
        private TransferNode node;

        public RouteMonitor(RouterRunSpace router, TransferNode node)
        {
            this.router = router;
            this.node = node;
            // The subscription holds this monitor alive through the node until Dispose removes it.
            node.Occupy += OnOccupancyChanged;
        }

        private void OnOccupancyChanged(object sender, NodeOccupancyChangedEventArgs e)
        {
            // Occupancy changes only re-arm the selection pass; the router itself decides whether
            // any request can now move.
            router.ActivateQueueWatch();
        }

        public void Dispose()
        {
            if (node != null)
            {
                node.Occupy -= OnOccupancyChanged;
                node = null;
            }
        }
    }
}
