/*
 * Moves one traveling entity from its current node onto a link of its network, waiting while the
 * path toward its destination is blocked. Enter binds the entity, route and nodes, subscribes to
 * their events and queues the request with the path planner. TryComplete and OnRetry call
 * TryAcquireRoute, which fetches the path once and walks it with CanTraversePath and CanEnterLink.
 * Network-state, destination, path-update, direction and capacity events invalidate the cached
 * path or availability and schedule a single retry. Each way out (completion, Abandon, reaching
 * the destination, the entity's initialized event) sets isFinished, which most handlers check
 * first, and schedules one release.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Collections;
using App.Containers;
using App.Diagnostics;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Storage;
using App.Tokens;
using Resources;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Steps;

namespace App.FunctionBases {
	internal class LinkTransfer : ITokenContext {
		PathPlannerRunSpace facilityContext;
		TransferNode currentNode;
		TransferNode exitNode;
		ReadOnlyList<LinkRuntime> links;
		TransferNode blockingNode;
		/// <summary>
		/// Handle in the planner's request queue; every finishing path removes it from there.
		/// </summary>
		internal QueueItem<LinkTransfer> transferCallback;
		bool isFinished;
		LinkTransfer nextInPool;
		readonly SimulationRun simulationRun;
		readonly ContextAction entityStateHandler;
		readonly ContextAction networkStateHandler;
		readonly Action<TravelingEntity> destinationChangedHandler;
		readonly EventHandler shortestPathsUpdatedHandler;
		readonly EventHandler entityInitializedHandler;
		readonly Action<LinkRuntime> trafficDirectionChangedHandler;
		readonly Action<LinkRuntime> capacityChangedHandler;
		readonly BreakpointHandler retryHandler;
		readonly BreakpointHandler releaseHandler;
		TokenRunSpace tokenContext;
		TravelingEntity travelingEntity;
		NetworkRunSpace route;
		LinkRuntime blockingLink;
		bool pathComputed;
		/// <summary>
		/// Three states: null means unknown and must be rechecked, false means the last walk hit a
		/// block and TryAcquireRoute refuses without rechecking, and true means the last walk
		/// passed.
		/// </summary>
		bool? routeAvailable;
		/// <summary>
		/// Non-null while a retry or a release is pending; ScheduleRetry and ScheduleRelease skip
		/// scheduling in that case, so a burst of events queues at most one of each.
		/// </summary>
		ScheduledItem retryItem;
		ScheduledItem releaseItem;
		/// <summary>
		/// Reused buffer filled by Route.GetPathLinks and passed to ItemSetFactory.A in the
		/// constructor to build the value that GetLinks returns.
		/// </summary>
		readonly List<LinkRuntime> pathLinks = new List<LinkRuntime>();

		/// <summary>
		/// Each handler delegate is created once per object and reused across pooled uses, so the
		/// same instance is subscribed and later unsubscribed.
		/// </summary>
		internal LinkTransfer(SimulationRun run) {
			simulationRun = run;
			entityStateHandler = OnEntityStateChanged;
			networkStateHandler = OnNetworkStateChanged;
			destinationChangedHandler = OnDestinationChanged;
			shortestPathsUpdatedHandler = OnShortestPathsUpdated;
			entityInitializedHandler = OnEntityInitialized;
			trafficDirectionChangedHandler = OnTrafficDirectionChanged;
			capacityChangedHandler = OnAvailableCapacityChanged;
			retryHandler = OnRetry;
			releaseHandler = OnRelease;
			SetLinks(ItemSetFactory.A<LinkRuntime>(pathLinks));
		}

		/// <summary>
		/// Order matters. The contexts and Entity are set first because Abandon and the trace read
		/// them, and setting Entity also subscribes the state, destination and initialization
		/// handlers before any early return.
		/// </summary>
		internal void Enter(PathPlannerRunSpace context, TokenRunSpace token, TravelingEntity entity) {
			SetFacilityContext(context);
			SetTokenContext(token);
			Entity = entity;
			Entity.TraversalHandler?.D();
			Entity.SetLocationState(EntityLocationTransitionState.WaitingToTransferToLink);
			Route = Entity.RaiseInitialized();
			SetCurrentNode(Entity.OutgoingNode);
			ExitNode = Entity.DestinationNode;
			// With no path in the facility between the two nodes, the request is dropped at once
			// and never enqueued.
			if (!Entity.CurrentFacilityRunSpace.@as().HasPath(GetCurrentNode(), ExitNode)) {
				Abandon();
				return;
			}
			if (GetTokenContext().TraceFlag) {
				var message = string.Format(ResourceStrings.aSU(), Entity.HierarchicalName, Route.HierarchicalName, GetCurrentNode().HierarchicalName, ExitNode.HierarchicalName);
				GetTokenContext().traceMethod(GetTokenContext(), ExperimentPhase.Member0, message);
			}
			GetFacilityContext().EnqueueRequest(this);
		}

		internal PathPlannerRunSpace GetFacilityContext() {
			return facilityContext;
		}

		void SetFacilityContext(PathPlannerRunSpace value) {
			facilityContext = value;
		}

		internal TokenRunSpace GetTokenContext() {
			return tokenContext;
		}

		/// <summary>
		/// The constraint wait moves with the context: the old entity's wait ends and the new one's
		/// begins, and passing null from Reset only ends it.
		/// </summary>
		void SetTokenContext(TokenRunSpace value) {
			if (value != tokenContext) {
				tokenContext?.GetEntity()?.EndConstraintWait();
				tokenContext = value;
				tokenContext?.GetEntity()?.BeginConstraintWait();
			}
		}

		internal TravelingEntity Entity {
			get {
				return travelingEntity;
			}
			// Detaches all four handlers from the previous entity before attaching them to the new
			// one, so events from an entity this transfer no longer serves never reach it. Route
			// and BlockingLink use the same swap pattern.
			private set {
				if (value != travelingEntity) {
					if (travelingEntity != null) {
						travelingEntity.ReleaseChildrenOnRun().UnsubscribeStateChange(entityStateHandler, default(StateRunSpace.ArrayIndex?));
						travelingEntity.ResetStateFlags().UnsubscribeStateChange(networkStateHandler, default(StateRunSpace.ArrayIndex?));
						travelingEntity.RemoveDestinationChangedHandler(destinationChangedHandler);
						((Agent2)travelingEntity).RemoveInitializedHandler(entityInitializedHandler);
					}
					travelingEntity = value;
					if (travelingEntity != null) {
						travelingEntity.ReleaseChildrenOnRun().SubscribeStateChange(entityStateHandler, default(StateRunSpace.ArrayIndex?));
						travelingEntity.ResetStateFlags().A(networkStateHandler, default(StateRunSpace.ArrayIndex?));
						travelingEntity.AddDestinationChangedHandler(destinationChangedHandler);
						((Agent2)travelingEntity).AddInitializedHandler(entityInitializedHandler);
					}
				}
			}
		}

		internal NetworkRunSpace Route {
			get {
				return route;
			}
			private set {
				if (value != route) {
					if (route != null) {
						route.RemoveShortestPathsUpdated(shortestPathsUpdatedHandler);
					}
					route = value;
					if (route != null) {
						route.AddShortestPathsUpdated(shortestPathsUpdatedHandler);
					}
				}
			}
		}

		internal TransferNode GetCurrentNode() {
			return currentNode;
		}

		void SetCurrentNode(TransferNode value) {
			currentNode = value;
		}

		internal TransferNode ExitNode {
			get {
				return exitNode;
			}
			private set {
				exitNode = value;
			}
		}

		internal ReadOnlyList<LinkRuntime> GetLinks() {
			return links;
		}

		void SetLinks(ReadOnlyList<LinkRuntime> value) {
			links = value;
		}

		internal LinkRuntime BlockingLink {
			get {
				return blockingLink;
			}
			private set {
				if (value != blockingLink) {
					if (blockingLink != null) {
						blockingLink.RemoveTrafficDirectionChanged(trafficDirectionChangedHandler);
						blockingLink.RemoveAvailableCapacityChanged(capacityChangedHandler);
					}
					blockingLink = value;
					if (blockingLink != null) {
						blockingLink.AddTrafficDirectionChanged(trafficDirectionChangedHandler);
						blockingLink.AddAvailableCapacityChanged(capacityChangedHandler);
					}
				}
			}
		}

		internal TransferNode BlockingNode {
			get {
				return blockingNode;
			}
			private set {
				blockingNode = value;
			}
		}

		/// <summary>
		/// Only false is cached: a known block returns at once, while null or true walks the path
		/// again. The path itself is fetched once, until an event clears pathComputed.
		/// </summary>
		internal bool TryAcquireRoute(bool quiet = false) {
			if (IsFinished()) {
				return false;
			}
			if (routeAvailable == false) {
				return false;
			}
			if (!pathComputed) {
				Route.GetPathLinks(GetCurrentNode(), ExitNode, Entity.bj(), pathLinks);
				pathComputed = true;
			}
			// The blocking link and node are stored even on success, where both come back null,
			// which detaches the direction and capacity handlers.
			routeAvailable = CanTraversePath(this, pathLinks, out var foundBlockingLink, out var foundBlockingNode, quiet);
			BlockingLink = foundBlockingLink;
			BlockingNode = foundBlockingNode;
			return routeAvailable.Value;
		}

		/// <summary>
		/// Marks the transfer finished before the hand-off, so any handler fired during
		/// TransferToLink or later sees IsFinished and returns.
		/// </summary>
		internal bool TryComplete() {
			if (TryAcquireRoute(false)) {
				SetFinished(true);
				GetFacilityContext().GetRequestQueue().RemoveItem(transferCallback);
				if (Entity != null) {
					simulationRun.GetLinkDirectionTracerPool().A(this);
					if (GetTokenContext().TraceFlag) {
						var message = string.Format(ResourceStrings.aSS(), Entity.HierarchicalName, Route.HierarchicalName, GetCurrentNode().HierarchicalName, ExitNode.HierarchicalName);
						GetTokenContext().traceMethod(GetTokenContext(), ExperimentPhase.Member0, message);
					}
					((TransferStep2)GetTokenContext().simulationHost).TransferToLink(GetTokenContext(), Entity, Entity.TraversalHandler.c());
				}
				ScheduleRelease();
				return true;
			}
			return false;
		}

		internal bool IsFinished() {
			return isFinished;
		}

		void SetFinished(bool value) {
			isFinished = value;
		}

		internal LinkTransfer NextInPool {
			get {
				return nextInPool;
			}
			set {
				nextInPool = value;
			}
		}

		/// <summary>
		/// Clearing Entity, Route and BlockingLink through their setters removes every subscription
		/// this object made. Setting pathComputed to false makes the next TryAcquireRoute fetch the
		/// path again.
		/// </summary>
		internal void Reset() {
			SetFacilityContext(null);
			SetTokenContext(null);
			Entity = null;
			Route = null;
			SetCurrentNode(null);
			ExitNode = null;
			BlockingLink = null;
			BlockingNode = null;
			transferCallback = null;
			routeAvailable = null;
			pathComputed = false;
			SetFinished(false);
		}

		TokenRunSpace ITokenContext.TokenRunSpace {
			get {
				return GetTokenContext();
			}
		}

		ObjectRunSpace ITokenContext.AssociatedObjectRunSpace {
			get {
				return Entity;
			}
		}

		void OnEntityStateChanged(StateRunSpace state) {
			if (IsFinished()) {
				return;
			}
			if (Entity.ReleaseChildrenOnRun().GetIntegerValue() == 0) {
				Abandon();
			}
		}

		void OnNetworkStateChanged(StateRunSpace state) {
			if (IsFinished()) {
				return;
			}
			// The route is read again from the entity. Losing it abandons the transfer; otherwise
			// path and availability are both invalidated and one retry is scheduled.
			Route = Entity.RaiseInitialized();
			if (Route == null) {
				Abandon();
				return;
			}
			pathComputed = false;
			routeAvailable = null;
			ScheduleRetry();
		}

		void OnDestinationChanged(TravelingEntity changedEntity) {
			if (IsFinished()) {
				return;
			}
			ExitNode = Entity.DestinationNode;
			// With the destination gone or already at the current node, no link is needed. The
			// entity is dispatched from where it stands, and the transfer ends without Abandon's
			// alternate exit.
			if (ExitNode == null || ExitNode == GetCurrentNode()) {
				SetFinished(true);
				Entity.SetLocationState(EntityLocationTransitionState.None);
				GetFacilityContext().GetRequestQueue().RemoveItem(transferCallback);
				((TransferStep2)GetTokenContext().simulationHost).DispatchFromNode(TransferFromType.CurrentNode, GetTokenContext(), Entity);
				ScheduleRelease();
				return;
			}
			if (!Entity.CurrentFacilityRunSpace.@as().HasPath(GetCurrentNode(), ExitNode)) {
				Abandon();
				return;
			}
			pathComputed = false;
			routeAvailable = null;
			ScheduleRetry();
		}

		void OnShortestPathsUpdated(object sender, EventArgs e) {
			if (IsFinished()) {
				return;
			}
			pathComputed = false;
			routeAvailable = null;
			ScheduleRetry();
		}

		/// <summary>
		/// This runs even when the transfer is already finished. It clears Entity first, so the
		/// entity's handlers are detached before the token leaves by the alternate exit.
		/// </summary>
		void OnEntityInitialized(object sender, EventArgs e) {
			SetFinished(true);
			Entity = null;
			GetTokenContext().simulationHost.AlternateExit.A(GetTokenContext());
			ScheduleRelease();
		}

		void OnTrafficDirectionChanged(LinkRuntime link) {
			if (IsFinished()) {
				return;
			}
			// Only the cached blocking link is rechecked, quietly, from its blocking node. The
			// path stays cached, so a clear link resets just routeAvailable, and the full walk
			// happens on retry.
			if (CanEnterLink(this, BlockingLink, BlockingNode, true)) {
				routeAvailable = null;
				ScheduleRetry();
			}
		}

		void OnAvailableCapacityChanged(LinkRuntime link) {
			if (IsFinished()) {
				return;
			}
			if (CanEnterLink(this, BlockingLink, BlockingNode, true)) {
				routeAvailable = null;
				ScheduleRetry();
			}
		}

		static bool CanEnterLink(LinkTransfer transfer, LinkRuntime link, TransferNode fromNode, bool quiet = false) {
			if (transfer.GetTokenContext().TraceFlag && !quiet) {
				var message = string.Format(ResourceStrings.aSR(), transfer.Entity.HierarchicalName, link.HierarchicalName, transfer.Route.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.ExitNode.HierarchicalName);
				transfer.GetTokenContext().traceMethod(transfer.GetTokenContext(), ExperimentPhase.Member0, message);
			}
			// Checks run in order and the first match decides. IsInTransfer allows entry, and so
			// does a link with no pending count whose tracked queue holds exactly one item whose
			// E() is this entity.
			if (link.IsInTransfer()) {
				return true;
			}
			if (link.PendingCount() == 0 && link.IsTracked().NumberInQueue == 1 && ReferenceEquals(link.IsTracked().GetItemList().First().E(), transfer.Entity)) {
				return true;
			}
			// && binds tighter than ||, so entry is refused when entering at the start node
			// against Reverse traffic or at the end node against Forward traffic.
			if (fromNode == link.StartNode() && link.CurrentTrafficDirection() == TrafficDirection.Reverse || fromNode == link.EndNode() && link.CurrentTrafficDirection() == TrafficDirection.Forward) {
				if (transfer.GetTokenContext().TraceFlag && !quiet) {
					var message = string.Format(ResourceStrings.aSt(), transfer.Entity.HierarchicalName, link.HierarchicalName, transfer.Route.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.ExitNode.HierarchicalName);
					transfer.GetTokenContext().traceMethod(transfer.GetTokenContext(), ExperimentPhase.Member0, message);
				}
				return false;
			}
			// A non-positive ExecuteOnDestroying result also refuses entry; any other link passes.
			if (link.ExecuteOnDestroying() <= 0) {
				if (transfer.GetTokenContext().TraceFlag && !quiet) {
					var message = string.Format(ResourceStrings.aST(), transfer.Entity.HierarchicalName, link.HierarchicalName, transfer.Route.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.ExitNode.HierarchicalName);
					transfer.GetTokenContext().traceMethod(transfer.GetTokenContext(), ExperimentPhase.Member0, message);
				}
				return false;
			}
			return true;
		}

		static bool CanTraversePath(LinkTransfer transfer, List<LinkRuntime> path, out LinkRuntime foundBlockingLink, out TransferNode foundBlockingNode, bool quiet) {
			TransferNode node;
			if (transfer.GetTokenContext().TraceFlag && !quiet) {
				var message = string.Format(ResourceStrings.aSr(), transfer.Entity.HierarchicalName, transfer.Route.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.ExitNode.HierarchicalName);
				transfer.GetTokenContext().traceMethod(transfer.GetTokenContext(), ExperimentPhase.Member0, message);
			}
			foundBlockingLink = null;
			foundBlockingNode = null;
			node = transfer.GetCurrentNode();
			// An empty path counts as blocked, with no blocking link to watch.
			if (path.Count == 0) {
				if (transfer.GetTokenContext().TraceFlag && !quiet) {
					var message = string.Format(ResourceStrings.aSV(), transfer.Entity.HierarchicalName, transfer.Route.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.ExitNode.HierarchicalName);
					transfer.GetTokenContext().traceMethod(transfer.GetTokenContext(), ExperimentPhase.Member0, message);
				}
				return false;
			}
			// Walks from the current node, stepping to whichever end of each link it did not enter
			// from. Example: from A over L1 (start A, end B) the node becomes B; over L2 (start C,
			// end B), B is not the start, so it becomes C. A refusal records that link and the
			// node it would be entered from.
			foreach (var link in path) {
				if (!CanEnterLink(transfer, link, node, quiet)) {
					if (transfer.GetTokenContext().TraceFlag && !quiet) {
						var message = string.Format(ResourceStrings.aSu(), transfer.Entity.HierarchicalName, transfer.Route.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.ExitNode.HierarchicalName, link.HierarchicalName);
						transfer.GetTokenContext().traceMethod(transfer.GetTokenContext(), ExperimentPhase.Member0, message);
					}
					foundBlockingLink = link;
					foundBlockingNode = node;
					return false;
				}
				node = node == link.StartNode() ? link.EndNode() : link.StartNode();
			}
			return true;
		}

		/// <summary>
		/// Unlike completion, the token leaves by the alternate exit with a true argument, and the
		/// entity's location state goes back to None first.
		/// </summary>
		void Abandon() {
			if (GetTokenContext().TraceFlag) {
				var message = string.Format(ResourceStrings.aSs(), Entity.HierarchicalName, Route?.HierarchicalName ?? "Nothing", GetCurrentNode().HierarchicalName, ExitNode?.HierarchicalName ?? "Nothing");
				GetTokenContext().traceMethod(GetTokenContext(), ExperimentPhase.Member0, message);
			}
			SetFinished(true);
			Entity.SetLocationState(EntityLocationTransitionState.None);
			GetFacilityContext().GetRequestQueue().RemoveItem(transferCallback);
			GetTokenContext().simulationHost.AlternateExit.A(GetTokenContext(), true);
			ScheduleRelease();
		}

		/// <summary>
		/// retryItem is cleared first so that later events can schedule a new retry. When the
		/// request queue is blocked, this retry is skipped and not rescheduled.
		/// </summary>
		void OnRetry(ScheduledItem item) {
			retryItem = null;
			if (GetFacilityContext().IsRequestQueueBlocked()) {
				return;
			}
			if (TryAcquireRoute(true)) {
				GetFacilityContext().OnRequestRemoved(this);
			}
		}

		void ScheduleRetry() {
			if (retryItem == null) {
				retryItem = simulationRun.GetModelRecord().A();
				retryItem.Handler(retryHandler);
				simulationRun.GetRunClock().C(retryItem);
			}
		}

		/// <summary>
		/// Both slots are cleared because the schedule methods only act when their slot is null,
		/// and a reused transfer must be able to schedule again.
		/// </summary>
		void OnRelease(ScheduledItem item) {
			if (retryItem != null) {
				simulationRun.GetRunClock().F(retryItem);
				retryItem = null;
			}
			releaseItem = null;
			simulationRun.GetLinkTransferPool().A(this);
		}

		void ScheduleRelease() {
			if (releaseItem == null) {
				releaseItem = simulationRun.GetModelRecord().A();
				releaseItem.Handler(releaseHandler);
				simulationRun.GetRunClock().C(releaseItem);
			}
		}
	}
}
