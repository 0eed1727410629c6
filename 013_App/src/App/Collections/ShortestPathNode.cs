/*
 * Holds single-source route results for one transfer node inside one network. Links are kept in
 * two lists by direction. UpdateShortestPaths runs a search outward from this node over each
 * node's outbound links and stores, per target, a PathPriority with length, cost and turn count,
 * plus equal-ranked alternates. Results are lazy: each query compares updateDataAt with the
 * network's Version and recomputes once the network has moved on. FindNextLink and CollectPath
 * read these results and use turn counts to prefer straighter routes when the network is ready.
 */
namespace App.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AddInContexts;
    using App.Containers;
    using App.Facility;
    using App.Inventory;
    using Csv;
    using global::Resources;
    using Dorvetec.DorvetecEnums;

    internal class ShortestPathNode
    {
        /// <summary>
        /// Position of this node in the network's NodesView; every data and paths array is indexed
        /// by these positions.
        /// </summary>
        private int index;
        private PathPriority[] data = Array.Empty<PathPriority>();
        /// <summary>
        /// Network Version at the last computation. Initialize resets it to 0, so the first query
        /// recomputes whenever Version is above 0.
        /// </summary>
        private double updateDataAt;
        private NetworkRunSpace node;
        private TransferNode nextNode;
        private ShortestPathNode next;
        private readonly List<LinkRuntime> traversingOutMT = new List<LinkRuntime>();
        private readonly ReadOnlyList<LinkRuntime> traversingOut;
        private readonly List<LinkRuntime> traversingInMT = new List<LinkRuntime>();
        private readonly ReadOnlyList<LinkRuntime> traversingIn;
        /// <summary>
        /// For each target, the endpoint pairs of routes that compared equal to the best one. These
        /// are kept only when the network is ready and are reused across resets while the node
        /// count stays the same.
        /// </summary>
        private List<LinkPair>[] paths = Array.Empty<List<LinkPair>>();
        /// <summary>
        /// Links refused by CanTraverse in the latest search; the unique branch of FindNextLink
        /// skips them.
        /// </summary>
        private readonly HashSet<LinkRuntime> traverseBlocked = new HashSet<LinkRuntime>();

        internal ShortestPathNode()
        {
            this.traversingOut = ItemSetFactory.A(this.traversingOutMT);
            this.traversingIn = ItemSetFactory.A(this.traversingInMT);
        }

        internal void Initialize(NetworkRunSpace aa, TransferNode ab)
        {
            this.SetNetwork(aa);
            this.SetNode(ab);
            this.updateDataAt = 0;
        }

        internal int GetIndex() => this.index;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void SetIndex(int index) => this.index = index;

        internal NetworkRunSpace GetNetwork() => this.node;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void SetNetwork(NetworkRunSpace node) => this.node = node;

        internal TransferNode GetNode() => this.nextNode;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void SetNode(TransferNode nextNode) => this.nextNode = nextNode;

        internal ShortestPathNode NextFree
        {
            get => this.next;
            set => this.next = value;
        }

        /// <summary>
        /// Index and paths survive a reset; data drops to an empty array and is resized on the next
        /// search.
        /// </summary>
        internal void Reset()
        {
            this.SetNetwork(null);
            this.SetNode(null);
            this.traversingOutMT.Clear();
            this.traversingInMT.Clear();
            this.data = Array.Empty<PathPriority>();
            this.traverseBlocked.Clear();
        }

        /// <summary>
        /// GetInboundLinks exposes links that end here and GetOutboundLinks exposes links that
        /// start here, each list also holding every bidirectional link.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal ReadOnlyList<LinkRuntime> GetInboundLinks() => this.traversingOut;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal ReadOnlyList<LinkRuntime> GetOutboundLinks() => this.traversingIn;

        internal ReadOnlyList<LinkRuntime> InboundLinks() => this.GetInboundLinks();

        internal ReadOnlyList<LinkRuntime> c() => this.GetInboundLinks();

        internal ReadOnlyList<LinkRuntime> D() => this.GetOutboundLinks();

        /// <summary>
        /// A Bidirectional link is listed both ways whatever its ends; a link from this node to itself
        /// also lands in both lists.
        /// </summary>
        internal void AddLink(LinkRuntime link)
        {
            if ((link.ConnectionType() == LinkType.Bidirectional) || (link.EndNode() == this.GetNode()))
            {
                this.traversingOutMT.Add(link);
            }

            if ((link.ConnectionType() == LinkType.Bidirectional) || (link.StartNode() == this.GetNode()))
            {
                this.traversingInMT.Add(link);
            }
        }

        /// <summary>
        /// Uses the same tests as AddLink, so a link is taken out of a list only if its ends and
        /// connection type still pass the test that placed it there.
        /// </summary>
        internal void RemoveLink(LinkRuntime link)
        {
            if ((link.ConnectionType() == LinkType.Bidirectional) || (link.EndNode() == this.GetNode()))
            {
                this.traversingOutMT.Remove(link);
            }

            if ((link.ConnectionType() == LinkType.Bidirectional) || (link.StartNode() == this.GetNode()))
            {
                this.traversingInMT.Remove(link);
            }
        }

#pragma warning disable CA1502, CA1506
#pragma warning disable IDE0059
        internal void UpdateShortestPaths()
        {
            // iprof is null when the time source offers no profiler; using accepts null, so no
            // scopes are opened then.
            var iprof = this.GetNetwork().GetTimeSource().HTx;
            using var __PROFILE_SCOPE__ = iprof?.A("Update Shortest Paths On Network");
            using var __PROFILE_SCOPE2__ = iprof?.A($"Update Shortest Paths On Network '{this.GetNetwork().HierarchicalName}'");
            using var __PROFILE_SCOPE3__ = iprof?.a($"Update Shortest Paths On Network '{this.GetNetwork().HierarchicalName}' From Node '{this.GetNode().HierarchicalName}'", this);

            // Without outbound links nothing is reachable. The version is still recorded so the
            // lazy check does not rerun, and data is left untouched, which is why every query
            // rejects a node with no outbound links before indexing it.
            if (this.traversingInMT.Count <= 0)
            {
                this.updateDataAt = this.GetNetwork().Version();
                this.GetNetwork().SetIsDirty(true);
                return;
            }

            var wNetwork = this.GetNetwork().GetRunSpaceContext();
            var numBlockingNodes = this.GetNetwork().NodesView.Count;
            // Visited flags, queue and per-node entries come from a pool sized to the node count
            // and go back at the end of the search.
            var nNetwork = wNetwork.GetNodeSearchStatePool().A(numBlockingNodes);
            var processedNodes = nNetwork.GetVisited();
            var traversalNodes = nNetwork.GetQueue();
            var traversalVertexes = nNetwork.GetEntries();
            var iNetwork = wNetwork.GetHeapEntryPool();
            ArrayGrowth.ResizeAndClear(ref this.data, numBlockingNodes);

            if (!this.GetNetwork().IsReady())
            {
                for (var ii = 0; ii < numBlockingNodes; ii++)
                {
                    this.data[ii] = PathPriority.Infinity();
                }
            }
            else
            {
                // The alternates array is rebuilt only when the node count has changed; otherwise
                // its lists are cleared and reused.
                if (this.paths.Length != numBlockingNodes)
                {
                    this.paths = [.. Enumerable.Range(0, numBlockingNodes).Select(static _ => new List<LinkPair>(0))];
                }

                for (var ii = 0; ii < numBlockingNodes; ii++)
                {
                    this.data[ii] = PathPriority.Infinity();
                    this.paths[ii].Clear();
                }
            }

            this.traverseBlocked.Clear();

            // The source starts at zero length, zero cost and zero turns, and it is the only entry
            // seeded.
            this.data[this.GetIndex()] = new PathPriority(null, null, 0, 0, 0);
            traversalVertexes[this.GetIndex()] = iNetwork.Rent(this.GetIndex(), this.data[this.GetIndex()]);
            traversalNodes.A(traversalVertexes[this.GetIndex()]);

            while (traversalNodes.a() > 0)
            {
                var assignment = traversalNodes.C();
                var nNode = this.GetNetwork().NodesView[assignment.GetNodeId()];
                var enode = nNode.GetIndex();

                // The taken entry goes back to the heap-entry pool at once because only its node
                // id is used. Marking the node processed stops any later link from relaxing it
                // again.
                iNetwork.Return(assignment);
                processedNodes[enode] = true;

                foreach (var link in nNode.GetOutboundLinks())
                {
                    var enext = nNode.GetOtherEnd(link).GetIndex();

                    // check if we can munch on the assignment
                    if (processedNodes[enext] || !this.CanTraverse(nNode, link))
                    {
                        continue;
                    }

                    // visa carries the route's first link forward from the parent's entry, falling
                    // back to the current link when the parent's entry yields null.
                    var visa = this.data[enode].Endpoints.A() ?? link;

                    var vLink = link;
                    // Length adds the link's maximum size, and cost adds that size times the
                    // network's link cost. Example: a parent at length 10 and cost 12, reached
                    // over a link of size 5 with cost factor 2, gives 15 and 22.
                    var cost = this.data[enode].Distance + ((ObjectRunSpace)link).GetMaximumSize();
                    var dist = this.data[enode].Estimate + ((ObjectRunSpace)link).GetMaximumSize() * this.GetNetwork().GetLinkCost(link);
                    var depth = 0d;

                    if (this.GetNetwork().IsReady())
                    {
                        // If the main route turns into this link, the parent's alternates are
                        // tried and the first with no turn supplies visa. When none qualifies,
                        // paramCT keeps the value from the last alternate checked.
                        var paramCT = CountTurn(nNode, this.data[enode].Endpoints.a(), link);

                        if (paramCT > 0)
                        {
                            foreach (var path in this.paths[enode])
                            {
                                paramCT = CountTurn(nNode, path.a(), link);

                                if (paramCT == 0)
                                {
                                    visa = path.A();
                                    break;
                                }
                            }
                        }

                        // depth accumulates turns; for example, a parent with 2 turns plus a turn
                        // here gives 3.
                        depth = this.data[enode].Tiebreaker + paramCT;
                    }

                    var candidate = new PathPriority(visa, vLink, cost, dist, depth);

                    // PathPriority.CompareTo decides the ranking. A strictly better candidate
                    // replaces the target's entry, and its queue entry is then added or updated.
                    var cmp = candidate.CompareTo(this.data[enext]);

                    if (cmp < 0)
                    {
                        this.data[enext] = candidate;

                        if (traversalVertexes[enext] == null)
                        {
                            traversalVertexes[enext] = iNetwork.Rent(enext, this.data[enext]);
                            traversalNodes.A(traversalVertexes[enext]);
                        }
                        else
                        {
                            traversalVertexes[enext].priority = this.data[enext];
                            traversalNodes.a(traversalVertexes[enext]);
                        }
                    }

                    // A strictly better route drops the stored alternates. An equal one adds its
                    // endpoint pair as an alternate, while the entry in data stays the first one
                    // found.
                    if (this.GetNetwork().IsReady())
                    {
                        if (cmp < 0)
                        {
                            this.paths[enext].Clear();
                        }
                        else if (cmp == 0)
                        {
                            this.paths[enext].Add(candidate.Endpoints);
                        }
                    }
                }
            }

            wNetwork.GetNodeSearchStatePool().A(nNetwork);
            // Recording the version marks these results current for the lazy checks in the query
            // methods.
            this.updateDataAt = this.GetNetwork().Version();
            this.GetNetwork().SetIsDirty(true);
        }

        /// <summary>
        /// Returns the link to take from this node toward nNode. It returns null when this node has
        /// no outbound links, when the target is this node, is null, or lies in another network.
        /// unique only applies when a station is given. lastNode is taken as a link touching this
        /// node and is used to score the turn made here.
        /// </summary>
        internal LinkRuntime FindNextLink(ShortestPathNode nNode, LinkRuntime lastNode = null, bool unique = false, TravelingEntity station = null)
        {
            if ((this.traversingInMT.Count == 0) || (this == nNode) || (nNode is null) || (nNode.GetNetwork() != this.GetNetwork()))
            {
                return null;
            }

            if (this.updateDataAt < this.GetNetwork().Version())
            {
                this.UpdateShortestPaths();
            }

            if (station is null)
            {
                unique = false;
            }

            // With one outbound link, an unreachable target, or a non-unique query on a network
            // that is not ready, the stored entry answers without rebuilding a path.
            if ((this.traversingInMT.Count == 1)
                || double.IsPositiveInfinity(this.data[nNode.GetIndex()].Distance)
                || (!unique && !this.GetNetwork().IsReady()))
            {
                return this.data[nNode.GetIndex()].Endpoints.A();
            }

            // Otherwise the turn-aware path is collected and its first link is returned.
            if (!unique)
            {
                var links = this.GetNetwork().ExtraLinks();
                this.CollectPath(nNode, lastNode, links);

                return links.Count > 0 ? links[0] : null;
            }
            else
            {
                // Unique mode ranks each usable outbound link by crossing it and then following
                // the neighbour's own best route.
                PathPriority candidate = PathPriority.Infinity();

                foreach (var bl in this.traversingInMT)
                {
                    if (this.traverseBlocked.Contains(bl))
                    {
                        continue;
                    }

                    // LinkSelector decides whether station may use bl; links refused in the last
                    // search are skipped before that check.
                    if (!LinkSelector.IsLinkAvailable(station, bl))
                    {
                        continue;
                    }

                    var trav = this.GetOtherEnd(bl);

                    // Neighbours that cannot reach nNode are left out.
                    if (!double.IsPositiveInfinity(trav.GetDistance(nNode)))
                    {
                        LinkRuntime blFrom;
                        List<LinkRuntime> links = null;
                        var blCT = 0d;

                        if (!this.GetNetwork().IsReady())
                        {
                            blFrom = trav.GetPathLink(nNode) ?? bl;
                        }
                        else
                        {
                            links = this.GetNetwork().ExtraLinks();
                            // The neighbour's path is collected with bl as its arriving link. blCT
                            // adds the turn at this node from lastNode into bl, then each turn
                            // along that path. Example: one turn into bl and one at the neighbour
                            // gives 2.
                            trav.CollectPath(nNode, bl, links);

                            // blFrom takes the path's last link, or bl itself when the neighbour's
                            // path is empty.
                            blFrom = links.Count > 0 ? links[^1] : bl;
                            blCT += CountTurn(this, lastNode, bl);

                            var cNode = trav;
                            LinkRuntime nLink = bl;

                            for (var ii = 0; ii < links.Count; ii++)
                            {
                                blCT += CountTurn(cNode, nLink, links[ii]);
                                cNode = cNode.GetOtherEnd(links[ii]);
                                nLink = links[ii];
                            }
                        }

                        // Length and cost are bl's share plus the neighbour's remaining distance
                        // and time. The turn count is blCT, which stays 0 when the network is not
                        // ready.
                        var blCandidate = new PathPriority
                        (
                            bl
                            , blFrom
                            , ((ObjectRunSpace)bl).GetMaximumSize() + trav.GetDistance(nNode)
                            , ((ObjectRunSpace)bl).GetMaximumSize() * this.GetNetwork().GetLinkCost(bl) + trav.GetTime(nNode)
                            , blCT
                        );

                        if (blCandidate.CompareTo(candidate) < 0)
                        {
                            candidate = blCandidate;
                        }
                    }
                }

                // When no outbound link qualifies, the search repeats without unique. That call
                // has no station, so it cannot reach this branch again.
                return candidate.Endpoints.A() ?? this.FindNextLink(nNode, lastNode);
            }
        }

        /// <summary>
        /// Reads the same per-target entry that CollectPath starts from, without walking a route,
        /// after refreshing stale results.
        /// </summary>
        internal LinkRuntime GetPathLink(ShortestPathNode nNode)
        {
            if ((this.traversingInMT.Count == 0) || (this == nNode) || (nNode is null) || (nNode.GetNetwork() != this.GetNetwork()))
            {
                return null;
            }

            if (this.updateDataAt < this.GetNetwork().Version())
            {
                this.UpdateShortestPaths();
            }

            return this.data[nNode.GetIndex()].Endpoints.a();
        }

        /// <summary>
        /// GetDistance, GetTime and GetPenalty read length, cost and turn count from the same
        /// entry. The same node gives 0 even without outbound links, and any other rejected case
        /// gives positive infinity.
        /// </summary>
        internal double GetDistance(ShortestPathNode nNode)
        {
            if (this == nNode)
            {
                return 0;
            }

            if ((this.traversingInMT.Count == 0) || (nNode is null) || (nNode.GetNetwork() != this.GetNetwork()))
            {
                return double.PositiveInfinity;
            }

            if (this.updateDataAt < this.GetNetwork().Version())
            {
                this.UpdateShortestPaths();
            }

            return this.data[nNode.GetIndex()].Distance;
        }

        internal double GetTime(ShortestPathNode nNode)
        {
            if (this == nNode)
            {
                return 0;
            }

            if ((this.traversingInMT.Count == 0) || (nNode is null) || (nNode.GetNetwork() != this.GetNetwork()))
            {
                return double.PositiveInfinity;
            }

            if (this.updateDataAt < this.GetNetwork().Version())
            {
                this.UpdateShortestPaths();
            }

            return this.data[nNode.GetIndex()].Estimate;
        }

        internal double GetPenalty(ShortestPathNode nNode)
        {
            if (this == nNode)
            {
                return 0;
            }

            if ((this.traversingInMT.Count == 0) || (nNode is null) || (nNode.GetNetwork() != this.GetNetwork()))
            {
                return double.PositiveInfinity;
            }

            if (this.updateDataAt < this.GetNetwork().Version())
            {
                this.UpdateShortestPaths();
            }

            return this.data[nNode.GetIndex()].Tiebreaker;
        }

        /// <summary>
        /// Fills links with the route from this node to nNode in travel order, leaving the list
        /// empty when the target is rejected or unreachable.
        /// </summary>
        internal void CollectPath(ShortestPathNode nNode, LinkRuntime lastNode, List<LinkRuntime> links)
        {
            links.Clear();

            if ((this.traversingInMT.Count == 0) || (this == nNode) || (nNode is null) || (nNode.GetNetwork() != this.GetNetwork()))
            {
                return;
            }

            if (this.updateDataAt < this.GetNetwork().Version())
            {
                this.UpdateShortestPaths();
            }

            if (double.IsPositiveInfinity(this.data[nNode.GetIndex()].Distance))
            {
                return;
            }

            var iNode = nNode;

            // The walk runs backwards from the target. Each step adds the link recorded for iNode
            // and moves to its other end until this node is reached.
            while (this != iNode)
            {
                LinkRuntime visa;

                // A node entered by a single link, or any node on a network that is not ready,
                // takes the stored link without scoring.
                if ((iNode.traversingOutMT.Count == 1) || !this.GetNetwork().IsReady())
                {
                    visa = this.data[iNode.GetIndex()].Endpoints.a();
                }
                else
                {
                    // iPrev is the link already chosen out of iNode toward the target, since links
                    // are collected backwards. The score is the turn at this node from lastNode
                    // into the route's first link plus the turn at iNode. An alternate with a
                    // lower score wins, and a score of 0 ends the search.
                    var iPrev = links.Count > 0 ? links[^1] : null;
                    visa = this.data[iNode.GetIndex()].Endpoints.a();
                    var vCT = CountTurn(this, lastNode, this.data[iNode.GetIndex()].Endpoints.A()) + CountTurn(iNode, this.data[iNode.GetIndex()].Endpoints.a(), iPrev);

                    if (vCT > 0)
                    {
                        foreach (var path in this.paths[iNode.GetIndex()])
                        {
                            var pCT = CountTurn(this, lastNode, path.A()) + CountTurn(iNode, path.a(), iPrev);

                            if (pCT < vCT)
                            {
                                visa = path.a();
                                vCT = pCT;

                                if (vCT == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                links.Add(visa);
                iNode = iNode.GetOtherEnd(visa);
            }

            // Reversing puts the route in travel order, with the first link at index 0.
            links.Reverse();
        }

        private bool CanTraverse(ShortestPathNode nNode, LinkRuntime link)
        {
            // A link is also refused when the network reports IsCostApplicable for it.
            if (!this.IsTraversalAllowed(nNode, link) || this.GetNetwork().IsCostApplicable(link))
            {
                this.traverseBlocked.Add(link);
                return false;
            }
            else
            {
                return true;
            }
        }
#pragma warning restore IDE0059
#pragma warning restore CA1502 // Avoid excessive complexity
#pragma warning restore CA1506

        /// <summary>
        /// LinkTypes allows every link. LinkDesiredDirections reads the link's root setting: 1 only
        /// forward, 2 only backward, 0 both. LinkCurrentDirections allows Dynamic links, a link whose
        /// single tracked entry passes its own check, or travel that matches the current traffic
        /// direction. Any other graph type allows nothing.
        /// </summary>
        private bool IsTraversalAllowed(ShortestPathNode nNode, LinkRuntime link)
        {
            if (this.GetNetwork().GraphType() == NetworkShortestPathsGraphType.LinkTypes)
            {
                return true;
            }

            if (this.GetNetwork().GraphType() == NetworkShortestPathsGraphType.LinkDesiredDirections)
            {
                if (link.StartNode() == nNode.GetNode())
                {
                    if ((link.IsRoot().GetIntegerValue() == 1) || (link.IsRoot().GetIntegerValue() == 0))
                    {
                        return true;
                    }
                }
                else if (link.EndNode() == nNode.GetNode())
                {
                    if ((link.IsRoot().GetIntegerValue() == 2) || (link.IsRoot().GetIntegerValue() == 0))
                    {
                        return true;
                    }
                }
            }

            if (this.GetNetwork().GraphType() == NetworkShortestPathsGraphType.LinkCurrentDirections)
            {
                // Bidirectional links pass whatever their traffic direction.
                if (link.ConnectionType() == LinkType.Bidirectional)
                {
                    return true;
                }

                if (link.PendingCount() == 0)
                {
                    // With nothing pending and exactly one entry in IsTracked() whose E() reports
                    // IsAtEndOfLink, the link is usable either way.
                    if (link.IsTracked().NumberInQueue == 1 && link.IsTracked().GetItemList().First().E().IsAtEndOfLink())
                    {
                        return true;
                    }
                }

                if (link.StartNode() == nNode.GetNode())
                {
                    if ((link.CurrentTrafficDirection() == TrafficDirection.Forward) || (link.CurrentTrafficDirection() == TrafficDirection.Either))
                    {
                        return true;
                    }
                }
                else if (link.EndNode() == nNode.GetNode())
                {
                    if ((link.CurrentTrafficDirection() == TrafficDirection.Reverse) || (link.CurrentTrafficDirection() == TrafficDirection.Either))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private ShortestPathNode GetOtherEnd(LinkRuntime link)
        {
            // Returns this network's node at the opposite end of link, or null when link is null
            // or does not touch this node.
            if (link?.StartNode() == this.GetNode())
            {
                return link.EndNode().A(this.GetNetwork());
            }
            else if (link?.EndNode() == this.GetNode())
            {
                return link.StartNode().A(this.GetNetwork());
            }
            else
            {
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static int CountTurn(ShortestPathNode node, LinkRuntime linkO, LinkRuntime linkN)
        {
            // Missing links, the same link twice, or a link with IsInTransfer set never count as a
            // turn.
            if ((linkO is null) || (linkN is null) || (linkO == linkN) || linkO.IsInTransfer() || linkN.IsInTransfer())
            {
                return 0;
            }

            // Each link's segment vector at this node is its first one when the link starts here,
            // otherwise its last. A dot product within 1e-8 of 1 or -1 counts as straight, so a
            // dot product of 0.5 or 0 counts as a turn.
            var vO = linkO.StartNode() == node.GetNode() ? linkO.SegmentVectors()[0] : linkO.SegmentVectors()[^1];
            var vN = linkN.StartNode() == node.GetNode() ? linkN.SegmentVectors()[0] : linkN.SegmentVectors()[^1];
            var dot = (vO.bGL * vN.bGL) + (vO.bGl * vN.bGl) + (vO.bGM * vN.bGM);

            if (System.Math.Abs(1 - System.Math.Abs(dot)) > 0.00000001)
            {
                return 1;
            }

            return 0;
        }
    }
}
