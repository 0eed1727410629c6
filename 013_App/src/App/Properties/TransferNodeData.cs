/*
 * Exposes a transfer node as runtime data and answers shortest-path queries between two nodes. It
 * walks next-hop links across the shortest-path nodes that each node keeps per network and
 * collects each link together with the node it leads to.
 */
namespace App.Properties;

using System;
using System.Collections.Generic;

using GalteZa;

using App.Collections;
using App.Containers;
using ValueProviders;
using X;
using NetworkRuntimeData = global::App.FunctionBases.NetworkRuntimeData;

/// <summary>
/// Provides access to runtime data for the NodeDefinition element definition.
/// </summary>
internal class TransferNodeData(TransferNode node) : FacilityRuntimeData(node), INodeRuntimeData
{
    private readonly TransferNode _node = node;

    public TransferNode GetElement() => _node;

    private static ShortestPathNode? FindPathNode(TransferNode node, NetworkRuntimeData? network)
    {
        // With no network given, the node's shortest-path node on its current facility network is
        // used.
        if (network is not null) { return node.GetShortestPathNode(network.GetElement()); }
        return node.GetHierarchicalNameWithDisplay();
    }

    /// <inheritdoc />
    public IEnumerable<IShortestPathInformation>? GetShortestPathTo(INodeRuntimeData otherNode, INetworkRuntimeData network)
    {
        // Both arguments must be this assembly's runtime-data types; any other type, including
        // null, throws.
        if (otherNode is not TransferNodeData other) { throw new ArgumentNullException(nameof(otherNode)); }
        var target = other.GetElement();
        if (network is not NetworkRuntimeData networkData) { throw new ArgumentNullException(nameof(network)); }
        var start = FindPathNode(_node, networkData);
        var end = FindPathNode(target, networkData);

        if (start is null || end is null) { throw new InvalidOperationException("One or both nodes are not on the network."); }
        var steps = new List<IShortestPathInformation>();
        // Walks hop by hop from start to end; when both are the same node, the returned list is
        // empty.
        var current = start;
        while (!ReferenceEquals(current, end))
        {
            var link = current.FindNextLink(end, null, false, null);
            // A missing next link means the end cannot be reached from the current node, and the
            // whole result is null.
            if (link is null) { return null; }
            var nextNode = link.EndNode();
            // A link can be crossed either way: if its end is the current node, the hop runs
            // backwards and the far node is the link's start.
            if (ReferenceEquals(current.GetNode(), nextNode)) { nextNode = link.StartNode(); }
            steps.Add(new ShortestPathStep(link, nextNode));
            current = FindPathNode(nextNode, networkData);
            // A next node with no shortest-path node on this network also ends the walk with null.
            if (current is null) { return null; }
        }

        return steps;
    }

    private class ShortestPathStep : IShortestPathInformation
    {
        private readonly ILinkRuntimeData _link;

        private readonly INodeRuntimeData _endingNode;

        public ShortestPathStep(LinkRuntime link, TransferNode endingNode)
        {
            _link = link.RuntimeData();
            // Each step stores the link's runtime data and the ending node's runtime data.
            _endingNode = endingNode.EvaluateSizeIndex()!;
        }

        public ILinkRuntimeData Link => _link;

        public INodeRuntimeData EndingNode => _endingNode;
    }
}
