/*
 * Holds the runtime side of a network element: the links that belong to it, one shortest-path node
 * per transfer node those links touch, the settings used for routing, and the event subscriptions
 * that trigger updates. AddLink and RemoveLink keep links and path nodes in step. Path nodes are
 * acquired from and released to a pool in the run-space context. Route, distance and cost queries
 * map each TransferNode to its path node through A(this) and hand the work to that node.
 * Initialize reads the definition's settings first, then adds the links, then subscribes the
 * update triggers, because ApplyNetworkSPQueries reads autoUpdate. Update either recomputes every
 * node or advances a version number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using AddInRegistry;
using AgentModel;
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
using App.Inventory;
using App.Model;
using App.Storage;
using AutoCompleteProviders;
using Constraints;
using Resources;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace App.Inventory
{
    /// <summary>
    /// Per-run state of one network element; the visit queue is the first state run space, and
    /// Clear releases the trigger subscriptions before the base class clears.
    /// </summary>
    internal class NetworkRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Read-only view over the links list, built once in the constructor; it reads the same
        /// list that AddLink and RemoveLink change.
        /// </summary>
        internal ReadOnlyList<LinkRuntime> LinksView;
        /// <summary>
        /// Read-only view over the nodes list; each node's GetIndex() equals its position, which
        /// AddNode and RemoveNode keep true.
        /// </summary>
        internal ReadOnlyList<ShortestPathNode> NodesView;
        event EventHandler networkChanged;
        event EventHandler shortestPathsUpdated;
        NetworkTurnaroundMethod turnaroundMethod;
        NetworkShortestPathsGraphType graphType;
        /// <summary>
        /// Set in Initialize, and true only when the tie-breaker rule is
        /// Max_Link_Index_Checked_First.
        /// </summary>
        bool isReady;
        bool isDirty;
        bool useExclusionCondition;
        /// <summary>
        /// Holds a number only when the weight multiplier's expression text parses as a plain
        /// double; GetLinkCost then uses it for every link and does not evaluate the expression.
        /// </summary>
        double? constantWeightMultiplier;
        /// <summary>
        /// Created on first use in ApplyNetworkSPQueries, then set back to null by
        /// DestroyShortestPaths after each entry goes back to the pool.
        /// </summary>
        List<TriggerSubscription> subscriptions;
        bool autoUpdate;
        List<LinkRuntime> extraLinks;
        readonly List<LinkRuntime> links = new List<LinkRuntime>();
        readonly List<ShortestPathNode> nodes = new List<ShortestPathNode>();
        /// <summary>
        /// Starts at 1 and goes up by exactly 1 each time a non-immediate Update finds the network
        /// dirty.
        /// </summary>
        double version = 1d;

        public NetworkRunSpace( ObjectRunSpace parent, SimulationRun run, Element element ) : base( parent, run, element )
        {
            LinksView = ItemSetFactory.A<LinkRuntime>( links );
            NodesView = ItemSetFactory.A<ShortestPathNode>( nodes );
        }

        /// <summary>
        /// Registers a link with the path nodes at both of its ends. For an end that has no path
        /// node in this network yet, one is acquired from the context's pool. The link is added to
        /// each end node, this network listens to the link, and networkChanged is raised only after
        /// all of that is done.
        /// </summary>
        internal void AddLink( LinkRuntime link )
        {
            TransferNode startNode = link.StartNode();
            ShortestPathNode startPathNode = startNode.A( this );
            if ( startPathNode == null )
            {
                startPathNode = GetRunSpaceContext().GetShortestPathNodePool().Acquire( this, startNode );
            }

            TransferNode endNode = link.EndNode();
            ShortestPathNode endPathNode = endNode.A( this );
            if ( endPathNode == null )
            {
                endPathNode = GetRunSpaceContext().GetShortestPathNodePool().Acquire( this, endNode );
            }

            startPathNode.AddLink( link );
            endPathNode.AddLink( link );
            link.AddListener( this );
            links.Add( link );
            networkChanged?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Undoes AddLink. If either end has no path node in this network, nothing changes. Each
        /// end node that has no inbound or outbound links left goes back to the pool, and this
        /// happens after networkChanged has been raised.
        /// </summary>
        internal void RemoveLink( LinkRuntime link )
        {
            ShortestPathNode startPathNode = link.StartNode().A( this );
            ShortestPathNode endPathNode = link.EndNode().A( this );
            if ( startPathNode == null || endPathNode == null )
            {
                return;
            }

            startPathNode.RemoveLink( link );
            endPathNode.RemoveLink( link );
            link.RemoveListener( this );
            links.Remove( link );
            networkChanged?.Invoke( this, EventArgs.Empty );
            if ( startPathNode.GetInboundLinks().Count + startPathNode.GetOutboundLinks().Count == 0 )
            {
                GetRunSpaceContext().GetShortestPathNodePool().Release( startPathNode );
            }

            if ( endPathNode.GetInboundLinks().Count + endPathNode.GetOutboundLinks().Count == 0 )
            {
                GetRunSpaceContext().GetShortestPathNodePool().Release( endPathNode );
            }
        }

        public void AddNetworkChanged( EventHandler handler )
        {
            networkChanged += handler;
        }

        public void RemoveNetworkChanged( EventHandler handler )
        {
            networkChanged -= handler;
        }

        /// <summary>
        /// Only a map-length graph with auto update reacts when a link is added. It asks for a
        /// deferred, signalled update, which advances the version only if the network is dirty.
        /// </summary>
        public void HandleLinkAdded( LinkRuntime link )
        {
            if ( autoUpdate && GraphType() == NetworkShortestPathsGraphType.SP_Map_Length )
            {
                Update( NetworkShortestPathsUpdateType.Deferred, true );
            }
        }

        /// <summary>
        /// Only links whose connection type is connection matter here, and only under a
        /// queue-weighted graph with auto update on.
        /// </summary>
        public void HandleLinkRemoved( LinkRuntime link )
        {
            if ( link.ConnectionType() == LinkType.connection && autoUpdate
                && GraphType() == NetworkShortestPathsGraphType.SP_Queue_Weighted )
            {
                Update( NetworkShortestPathsUpdateType.Deferred, true );
            }
        }

        /// <summary>
        /// Fires when a tracked link's queue count is exactly 1, whether it rose from 0 or fell
        /// from 2. It does not raise shortestPathsUpdated.
        /// </summary>
        public void HandleQueueChanged( LinkRuntime link )
        {
            if ( link.ConnectionType() == LinkType.connection && autoUpdate
                && GraphType() == NetworkShortestPathsGraphType.SP_Queue_Weighted 
                && link.IsTracked().NumberInQueue == 1 )
            {
                Update( NetworkShortestPathsUpdateType.Deferred, false );
            }
        }

        #region Network Methods

        #region Routing

        public NetworkTurnaroundMethod TurnaroundMethod()
        {
            return turnaroundMethod;
        }

        // Apply link definitions for this network. 
        void ApplyNetworkLinks()
        {
            // Without a parent run space there is no context to evaluate the link settings in, so
            // no links are added.
            if ( ParentObjectRunSpace2 == null )
            {
                return;
            }

            NetworkElementInstance definition = (NetworkElementInstance)Definition;
            List<LinkRuntime> netLinks;
            // All mode takes every link from the parent context; otherwise each row of the
            // member-links table is evaluated and rows that do not resolve to a link are skipped.
            if ( (NetworkLinksType)definition.GetLinksType().A( this, ParentObjectRunSpace2 ) == NetworkLinksType.All )
            {
                // ToList takes a snapshot, so later changes to the parent's link collection do not
                // affect this loop.
                netLinks = ParentObjectRunSpace2.GetLinks().ToList();
            }
            else
            {
                netLinks = new List<LinkRuntime>();
                int numLinks = definition.GetMemberLinks().A( this, ParentObjectRunSpace2, this );
                for ( int i = 0; i < numLinks; i++ )
                {
                    using TableCellCursor cursor =
                        definition.GetMemberLinks().GetRow( i, this, ParentObjectRunSpace2, this, DefinitionKind.CRg );

                    LinkRuntime link = cursor.GetSlot<LinkNameProperty>( 0 ).EvaluateObject( this, ParentObjectRunSpace2, i ) as LinkRuntime;
                    if ( link != null )
                    {
                        netLinks.Add( link );
                    }
                }
            }

            foreach ( LinkRuntime linkAdd in netLinks )
            {
                // Each link's connection type is read from its own definition before AddLink. The
                // handlers check ConnectionType() against LinkType.connection.
                linkAdd.SetConnectionType( (LinkType)( (NetworkLink)( (BreakpointRunSpace)linkAdd ).IsReportable() )
                    .GetInputConstraintSource().A( linkAdd, linkAdd.ParentObjectRunSpace2 ) );
                AddLink( linkAdd );
            }
        }

        /// <summary>
        /// Appends the node and gives it the next index. For example, adding to a list of 3 nodes
        /// gives the new node index 3.
        /// </summary>
        internal void AddNode( ShortestPathNode node )
        {
            node.SetIndex( nodes.Count );
            nodes.Add( node );
        }

        /// <summary>
        /// Swap-remove, which keeps indices dense without shifting the list. For example, removing
        /// b from [a,b,c,d] moves d into index 1 and gives [a,d,c]. Node order is not kept, and the
        /// removed node's own index is left unchanged.
        /// </summary>
        internal void RemoveNode( ShortestPathNode node )
        {
            // If the node is in index position len-1
            if ( node.GetIndex() == nodes.Count - 1 )
            {
                // Simple remove from index postion
                nodes.RemoveAt( node.GetIndex() );
                return;
            }

            // It's not in the end of the list, so we need to swap with the node at the end
            ShortestPathNode lastNode = nodes[nodes.Count - 1];  // Get the node from the end of list

            nodes[node.GetIndex()] = lastNode;  // set ref to this node, to the end node
            lastNode.SetIndex( node.GetIndex() );  // move the end node to the index position of the old node

            nodes.RemoveAt( nodes.Count - 1 );  // remove the end node from the list
        }

        /// <summary>
        /// Returns the next link to take from fromNode toward toNode. The result is null for a null
        /// node, for the same node, or for a node that is not in this network.
        /// </summary>
        public LinkRuntime GetRouteLink( TransferNode fromNode, TransferNode toNode )
        {
            if ( fromNode == null || toNode == null || fromNode == toNode )
            {
                return null;
            }

            ShortestPathNode fromPathNode = fromNode.A( this );
            ShortestPathNode toPathNode = toNode.A( this );
            return fromPathNode == null || toPathNode == null ? null : fromPathNode.FindNextLink( toPathNode, null, false, null );
        }

        /// <summary>
        /// Same guards as GetRouteLink, but the answer comes from the from-node's GetPathLink.
        /// </summary>
        public LinkRuntime GetDirectLink( TransferNode fromNode, TransferNode toNode )
        {
            if ( fromNode == null || toNode == null || fromNode == toNode )
            {
                return null;
            }

            ShortestPathNode fromPathNode = fromNode.A( this );
            ShortestPathNode toPathNode = toNode.A( this );
            return fromPathNode == null || toPathNode == null ? null : fromPathNode.GetPathLink( toPathNode );
        }

        /// <summary>
        /// Returns 0 for the same node. It returns NaN for a null node, a node outside this
        /// network, or an unreachable target.
        /// </summary>
        public double GetDistance( TransferNode inNode, TransferNode outNode )
        {
            if ( inNode == null || outNode == null )
            {
                return Double.NaN;
            }

            if ( inNode == outNode )
            {
                return 0.0;
            }

            ShortestPathNode fromPathNode = inNode.A( this );
            ShortestPathNode toPathNode = outNode.A( this );
            if ( fromPathNode == null || toPathNode == null )
            {
                return Double.NaN;
            }

            double result = fromPathNode.GetDistance( toPathNode );
            // The path node reports no route as positive infinity. Turning that into NaN lets
            // callers, including HasPath, test only for NaN.
            return Double.IsPositiveInfinity( result ) ? Double.NaN : result;
        }

        /// <summary>
        /// Same guards and conversion to NaN as GetDistance; the value comes from the path node's
        /// GetTime.
        /// </summary>
        public double GetCost( TransferNode inNode, TransferNode outNode )
        {
            if ( inNode == null || outNode == null )
            {
                return Double.NaN;
            }

            if ( inNode == outNode )
            {
                return 0.0;
            }

            ShortestPathNode fromPathNode = inNode.A( this );
            ShortestPathNode toPathNode = outNode.A( this );
            if ( fromPathNode == null || toPathNode == null )
            {
                return Double.NaN;
            }

            double result = fromPathNode.GetTime( toPathNode );
            return Double.IsPositiveInfinity( result ) ? Double.NaN : result;
        }


        /// <summary>
        /// Same guards and conversion to NaN as GetDistance; the value comes from the path node's
        /// GetPenalty.
        /// </summary>
        public double GetTravelTime( TransferNode inNode, TransferNode outNode )
        {
            if ( inNode == null || outNode == null )
            {
                return Double.NaN;
            }

            if ( inNode == outNode )
            {
                return 0.0;
            }

            ShortestPathNode fromPathNode = inNode.A( this );
            ShortestPathNode toPathNode = outNode.A( this );
            if ( fromPathNode == null || toPathNode == null )
            {
                return Double.NaN;
            }

            double result = fromPathNode.GetPenalty( toPathNode );
            return Double.IsPositiveInfinity( result ) ? Double.NaN : result;
        }

        /// <summary>
        /// Fills the caller's list. The list is cleared when there is no route to collect;
        /// otherwise CollectPath writes into it, starting from connectFirst.
        /// </summary>
        public void GetPathLinks( TransferNode inNode, TransferNode outNode, LinkRuntime connectFirst, List<LinkRuntime> links )
        {
            if ( inNode == null || outNode == null || inNode == outNode )
            {
                links.Clear();
                return;
            }

            ShortestPathNode fromPathNode = inNode.A( this );
            ShortestPathNode toPathNode = outNode.A( this );
            if ( fromPathNode == null || toPathNode == null )
            {
                links.Clear();
                return;
            }

            fromPathNode.CollectPath( toPathNode, connectFirst, links );
        }

        /// <summary>
        /// Always false when the exclusion condition was not positive at Initialize. Otherwise the
        /// condition is evaluated for the given link, and any value above 0 counts as true.
        /// </summary>
        public bool IsCostApplicable( LinkRuntime link ) =>
            useExclusionCondition &&
            (double)( (NetworkElementInstance)Definition ).GetShortestPathsExclusionCondition().A( link, ParentObjectRunSpace2, null, this ) > 0.0;

        /// <summary>
        /// For example, a multiplier text of "2" parses, so every link costs 2 with no evaluation.
        /// A negative, NaN or positive-infinite cost is reported as an error but is still returned.
        /// </summary>
        public double GetLinkCost( LinkRuntime link )
        {
            double linkCost = constantWeightMultiplier ??
                (double)( (NetworkElementInstance)Definition ).GetShortestPathsWeightMultiplier().A( link, ParentObjectRunSpace2, null, this );
            if ( linkCost < 0 || Double.IsNaN( linkCost ) ||
                 Double.IsPositiveInfinity( linkCost ) )
            {
                ErrorReporter.Report( this,
                    string.Format( ResourceStrings.lO(), linkCost, link.HierarchicalName ) );
            }

            return linkCost;
        }

        /// <summary>
        /// True for the same node, since its distance is 0. False for a null node, a node outside
        /// the network, or an unreachable node.
        /// </summary>
        public bool HasPath( TransferNode inNode, TransferNode outNode ) => !Double.IsNaN( GetDistance( inNode, outNode ) );
        #endregion

        internal NetworkShortestPathsGraphType GraphType() =>
            graphType;

        public void Update( NetworkShortestPathsUpdateType updateType, bool signalNetworkChanged = true )
        {
            // Immediate recomputes every node; other update types only advance the version, and
            // only when the network is marked dirty.
            if ( updateType == NetworkShortestPathsUpdateType.Immediate )
            {
                // Full recompute on all nodes
                foreach ( ShortestPathNode node in nodes )
                {
                    // Every node recomputes on an immediate update; the version and the dirty flag
                    // are left alone.
                    node.UpdateShortestPaths();
                }

                if ( signalNetworkChanged )
                {
                    shortestPathsUpdated?.Invoke( this, EventArgs.Empty );
                }
            }
            else if ( IsDirty() )
            {
                double currentVersion = Version();
                // For example, a version of 1 becomes 2. Clearing the dirty flag stops repeated
                // deferred requests from advancing the version again until something marks it
                // dirty.
                version = currentVersion + 1.0;
                SetIsDirty( false );
                if ( signalNetworkChanged )
                {
                    shortestPathsUpdated?.Invoke( this, EventArgs.Empty );
                }
            }
        }

        public void AddShortestPathsUpdated( EventHandler handler )
        {
            shortestPathsUpdated += handler;
        }

        public void RemoveShortestPathsUpdated( EventHandler handler )
        {
            shortestPathsUpdated -= handler;
        }

        internal bool IsReady()
        {
            return isReady;
        }

        internal List<LinkRuntime> ExtraLinks()
        {
            // Created on first call, so callers never receive null.
            return extraLinks ?? (extraLinks = new List<LinkRuntime>());
        }

        public double Version()
        {
            return version;
        }

        internal bool IsDirty()
        {
            return isDirty;
        }

        internal void SetIsDirty( bool isDirty )
        {
            this.isDirty = isDirty;
        }

        // Apply network shortest paths update triggers for this network
        void ApplyNetworkSPQueries()
        {
            if ( ParentObjectRunSpace2 == null )
            {
                return;
            }

            NetworkElementInstance definition = (NetworkElementInstance)Definition;
            // Number of rows in the trigger table; with 0 rows no trigger source is resolved.
            int count = definition.GetUpdateShortestPathsTriggers().A( this, ParentObjectRunSpace2, this );
            if ( count > 0 )
            {
                // Resolved once and shared by every subscription, each of which also keeps its row
                // index.
                TableSource source = ElementResolver.ResolvePathFromElement( this, definition.GetUpdateShortestPathsTriggers(), this );
                for ( int i = 0; i < count; i++ )
                {
                    using TableCellCursor cursor =
                        definition.GetUpdateShortestPathsTriggers().GetRow( i, this, ParentObjectRunSpace2, this, DefinitionKind.CRg );

                    ElementEvent triggerEvent =
                        ElementResolver.ResolveChangeoverMatrixByProperty( this, cursor.GetSlot<EventNameProperty>( 0 ), i );
                    // Rows whose event name does not resolve to an event are skipped without
                    // error.
                    if ( triggerEvent != null )
                    {
                        ResolvedSlot<ExpressionProperty> condition = cursor.GetSlot<ExpressionProperty>( 1 );
                        NetworkShortestPathsUpdateType updateType = (NetworkShortestPathsUpdateType)cursor
                            .GetSlot<EnumPropertyItem>( 2 ).EvaluateEnum( this, ParentObjectRunSpace2, i );
                        if ( subscriptions == null )
                        {
                            subscriptions = new List<TriggerSubscription>();
                        }

                        subscriptions.Add( GetRunSpaceContext().GetTriggerSubscriptionPool().Acquire( this, triggerEvent, condition, updateType, source, i ) );
                    }
                }
            }

            // With auto update off, the definition's update event, if it resolves, triggers an
            // immediate update. It has no condition, an empty source and row -1.
            if ( !autoUpdate )
            {
                ElementEvent updateEvent = ElementResolver.ResolveEvent( this, definition.GetUpdateShortestPathsEvent() );
                if ( updateEvent != null )
                {
                    if ( subscriptions == null )
                    {
                        subscriptions = new List<TriggerSubscription>();
                    }

                    subscriptions.Add( GetRunSpaceContext().GetTriggerSubscriptionPool().Acquire( this, updateEvent,
                        ResolvedSlot<ExpressionProperty>.Empty, NetworkShortestPathsUpdateType.Immediate, TableSource.Empty, -1 ) );
                }
            }
        }

        // Remove the shortest paths update trigger subscriptions
        void DestroyShortestPaths()
        {
            // Setting the list to null makes a second call do nothing, so no subscription is
            // released twice.
            if ( subscriptions != null )
            {
                foreach ( TriggerSubscription subscription in subscriptions )
                {
                    GetRunSpaceContext().GetTriggerSubscriptionPool().Release( subscription );
                }

                subscriptions = null;
            }
        }

        /// <summary>
        /// The visit queue is the first state run space, and the cast assumes it holds
        /// IVisitRequest items.
        /// </summary>
        public QueueState<IVisitRequest> VisitQueue()
        {
            return (QueueState<IVisitRequest>)StateRunSpaces[0];
        }

        // Callers reach the root's visit queue under these names too.
        internal QueueState<IVisitRequest> aF() => VisitQueue();
        internal QueueState<IVisitRequest> GetLinkHelper() => VisitQueue();

        /// <summary>
        /// The cancel callback that SetRanking installs. The item leaves its queue before the
        /// request is told it was cancelled.
        /// </summary>
        static void CancelVisitRequest( IRunSpaceContext context, QueueItem<IVisitRequest> item )
        {
            IVisitRequest request = item.E();
            item.RemoveFromParentQueueState( false );
            request.NotifyVisitRequestCancelled();
        }

        public override bool ReportStateStatistics( StateRunSpace state )
        {
            // The visit queue is never reported by state statistics; every other state goes to the
            // base rule.
            if ( state == VisitQueue() )
            {
                return false;
            }
            return base.ReportStateStatistics( state );
        }

        /// <summary>
        /// Definition settings are read only when userAccessible is true. Statistics for the visit
        /// queue are switched on whenever requestRepInit is true, even without user access.
        /// </summary>
        public override void Initialize( bool userAccessible, bool requestRepInit )
        {
            base.Initialize( userAccessible, requestRepInit );
            if ( userAccessible )
            {
                NetworkElementInstance definition = (NetworkElementInstance)Definition;
                graphType = (NetworkShortestPathsGraphType)definition.GetShortestPathsGraphType()
                    .A( this, ParentObjectRunSpace2 );

                if ( GraphType() != NetworkShortestPathsGraphType.SP_None )
                {
                    // Read only when a graph type is set; under SP_None, autoUpdate keeps its
                    // default of false, so no handler requests an update.
                    autoUpdate = definition.GetAutoUpdateShortestPaths().A( this, ParentObjectRunSpace2 );
                }

                isReady =
                    (NetworkShortestPathsTieBreakerRule)definition.GetShortestPathsTieBreakerRule().A( this, ParentObjectRunSpace2 ) ==
                    NetworkShortestPathsTieBreakerRule.Max_Link_Index_Checked_First;
                useExclusionCondition = definition.GetShortestPathsExclusionCondition()
                    .A( this, ParentObjectRunSpace2 ) > 0d;

                // Parses the raw expression text. A constant value skips evaluating the expression
                // for each link in GetLinkCost.
                constantWeightMultiplier = double.TryParse( definition.GetShortestPathsWeightMultiplier().HXJ, out double multiplier )
                    ? multiplier
                    : (double?)null;

                // The turnaround method is taken from the definition's update-shortest-paths
                // trigger update-type property.
                turnaroundMethod = (NetworkTurnaroundMethod)definition.GetUpdateShortestPathsTriggerUpdateType()
                    .A( this, ParentObjectRunSpace2 );

                VisitQueue().SetRanking( QueueRanking.FirstInFirstOut, null, CancelVisitRequest );

                // Apply user network model definition
                ApplyNetworkLinks();
                // Runs after the links are added and after autoUpdate is set, since it uses
                // autoUpdate to decide whether to subscribe the manual update event.
                ApplyNetworkSPQueries();
            }

            if ( requestRepInit )
            {
                VisitQueue().EnableStatistics();
            }
        }

        public override void Clear( ResultKind clearType )
        {
            // Subscriptions go back to the pool before the base class clears its state.
            DestroyShortestPaths();
            base.Clear( clearType );
        }

        protected override IElementData CreateElementData() => new NetworkRuntimeData( this );

        /// <summary>
        /// Casts the element data created by CreateElementData, so it returns a NetworkRuntimeData.
        /// </summary>
        internal INetworkRuntimeData RuntimeData() => (INetworkRuntimeData)GetElementData();
        internal INetworkRuntimeData af() => RuntimeData();

        #endregion
    }
}

namespace App.FunctionBases
{
    /// <summary>
    /// Element data for a network that keeps a typed reference to its run space; GetElement hides
    /// the base version to return the NetworkRunSpace directly.
    /// </summary>
    internal class NetworkRuntimeData : ElementDataAdapter, INetworkRuntimeData, IElementData
    {
        readonly NetworkRunSpace network;

        public NetworkRuntimeData( NetworkRunSpace network ) : base( network )
        {
            this.network = network;
        }

        #region Properties

        public new NetworkRunSpace GetElement() => network;

        #endregion
    }
}
