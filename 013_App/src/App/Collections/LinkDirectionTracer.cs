/*
 * Follows one traveling entity across a fixed run of links taken from a LinkTransfer. Initialize
 * copies the links, admits the entity on each in the direction that walking from the current node
 * implies, and installs the tracer as the entity's TraversalHandler. It subscribes to state,
 * destination and initialization changes on the entity and to network changes. Any of these calls
 * ProcessLinks, which releases the entity from the links the enumerator has not yet passed,
 * detaches the handler and hands the tracer back to the run's pool, whose Return clears it and
 * drops every subscription.
 */
namespace App.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using AddInContexts;
    using AddInRegistry;
    using AgentModel;
    using App.Containers;
    using App.Diagnostics;
    using App.Expressions3;
    using App.FunctionBases;
    using App.Inventory;
    using App.Model;
    using global::Resources;
    using Dorvetec.DorvetecEnums;

    internal class LinkDirectionTracer
    {
        /// <summary>
        /// The list is cleared on Clear, never replaced, so the read-only Links view built once in
        /// the constructor stays valid across pooled reuse.
        /// </summary>
        private readonly List<LinkRuntime> links = [];
        private readonly SimulationRun run;
        /// <summary>
        /// The five handlers are bound once per tracer so that the very same delegate instances
        /// reach both the add calls and the matching remove calls in the setters.
        /// </summary>
        private readonly ContextAction onUpdateDelNodesHandler;
        private readonly ContextAction onUpdateInsNodesHandler;
        private readonly EventHandler onUpdateIfnHandler;
        private readonly Action<TravelingEntity> onUpdateLoadHand;
        private readonly EventHandler onUpdateRepCntHandler;
        private TravelingEntity loadNode;
        private NetworkRunSpace inodeNode;
        /// <summary>
        /// Created at the end of Initialize. ProcessLinks continues from the same position, so
        /// links already returned by NextLink are skipped there.
        /// </summary>
        private List<LinkRuntime>.Enumerator linksTraversing;
        private TransferNode nodeFrom;
        private TransferNode nodeTo;
        private ReadOnlyList<LinkRuntime> linksTraversingTy;
        /// <summary>
        /// Points to the next free tracer in the pool's stack and is null while the tracer is in
        /// use.
        /// </summary>
        private LinkDirectionTracer nextPooled;

        internal LinkDirectionTracer(SimulationRun network)
        {
            this.run = network;

            this.onUpdateDelNodesHandler = this.OnChildrenReleased;
            this.onUpdateInsNodesHandler = this.OnStateFlagsReset;
            this.onUpdateIfnHandler = this.OnNetworkChanged;
            this.onUpdateLoadHand = this.OnTravelerChanged;
            this.onUpdateRepCntHandler = this.OnTravelerInitialized;

            this.Links = ItemSetFactory.A(this.links);
        }

        internal void Initialize(LinkTransfer lNode)
        {
            this.SetTrackedElement(lNode.Entity);
            this.SetLinkNetwork(lNode.Route);
            this.SetFromNode(lNode.GetCurrentNode());
            this.SetToNode(lNode.ExitNode);

            var tNode = this.GetFromNode();
            foreach (var l in lNode.GetLinks())
            {
                this.links.Add(l);

                // Tracing here goes through the transfer's token context, while ProcessLinks
                // traces through the run.
                if (lNode.GetTokenContext().TraceFlag)
                {
                    lNode.GetTokenContext().traceMethod(lNode.GetTokenContext(), ExperimentPhase.Member0,
                    string.Format(ResourceStrings.aSQ(), this.GetTrackedElement().HierarchicalName, l.HierarchicalName, this.GetLinkNetwork().HierarchicalName, this.GetFromNode().HierarchicalName, this.GetToNode().HierarchicalName));
                }

                // Each link's direction comes from walking the chain: a link that starts at tNode
                // goes Forward, and any other goes Reverse. Example: from N1 with L1 (N1 to N2)
                // and then L2 (N3 to N2), L1 is admitted Forward and tNode becomes N2. L2 does not
                // start at N2, so it is admitted Reverse and tNode becomes N3.
                if (tNode == l.StartNode())
                {
                    l.AdmitTraveler(TrafficDirection.Forward);
                    tNode = l.EndNode();
                }
                else
                {
                    l.AdmitTraveler(TrafficDirection.Reverse);
                    tNode = l.StartNode();
                }
            }

            this.linksTraversing = this.links.GetEnumerator();
            // The entity gets this tracer as its handler only after every link has admitted it.
            this.GetTrackedElement().TraversalHandler = this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal TravelingEntity GetTrackedElement() => this.loadNode;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetTrackedElement(TravelingEntity nw)
        {
            if (nw != this.loadNode)
            {
                if (this.loadNode != null)
                {
                    this.loadNode.ReleaseChildrenOnRun().UnsubscribeStateChange(this.onUpdateDelNodesHandler);
                    this.loadNode.ResetStateFlags().UnsubscribeStateChange(this.onUpdateInsNodesHandler);
                    this.loadNode.RemoveDestinationChangedHandler(this.onUpdateLoadHand);
                    ((Agent2)this.loadNode).RemoveInitializedHandler(this.onUpdateRepCntHandler);
                }

                this.loadNode = nw;

                if (this.loadNode != null)
                {
                    this.loadNode.ReleaseChildrenOnRun().A(this.onUpdateDelNodesHandler);
                    this.loadNode.ResetStateFlags().A(this.onUpdateInsNodesHandler);
                    this.loadNode.AddDestinationChangedHandler(this.onUpdateLoadHand);
                    ((Agent2)this.loadNode).AddInitializedHandler(this.onUpdateRepCntHandler);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal NetworkRunSpace GetLinkNetwork() => this.inodeNode;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetLinkNetwork(NetworkRunSpace if_node)
        {
            if (if_node != this.inodeNode)
            {
                if (this.inodeNode != null)
                {
                    this.inodeNode.RemoveNetworkChanged(this.onUpdateIfnHandler);
                }

                this.inodeNode = if_node;

                if (this.inodeNode != null)
                {
                    this.inodeNode.AddNetworkChanged(this.onUpdateIfnHandler);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal TransferNode GetFromNode() => this.nodeFrom;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetFromNode(TransferNode aect) => this.nodeFrom = aect;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal TransferNode GetToNode() => this.nodeTo;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetToNode(TransferNode lect) => this.nodeTo = lect;

        internal ReadOnlyList<LinkRuntime> Links { get => this.linksTraversingTy; private set => this.linksTraversingTy = value; }

        internal ReadOnlyList<LinkRuntime> Hsr => this.Links;

        /// <summary>
        /// Returns each link once, in order, then null once the list is exhausted. ProcessLinks
        /// resumes from wherever this left the enumerator.
        /// </summary>
        internal LinkRuntime NextLink()
        {
            if (this.linksTraversing.MoveNext())
            {
                return this.linksTraversing.Current;
            }

            return null;
        }

        internal LinkRuntime c() => this.NextLink();

        /// <summary>
        /// Releases the entity from every link after the enumerator's position. The handler is
        /// cleared before NotifyUpdated because returning to the pool runs Clear, after which
        /// GetTrackedElement is null and every subscription is gone, so a later event cannot reach
        /// this tracer.
        /// </summary>
        internal void ProcessLinks()
        {
            while (this.linksTraversing.MoveNext())
            {
                if (this.run.TraceFlag)
                {
                    this.run.traceMethod(null, ExperimentPhase.Member0, string.Format(ResourceStrings.aSq(), this.GetTrackedElement().HierarchicalName, this.linksTraversing.Current.HierarchicalName, this.GetLinkNetwork().HierarchicalName, this.GetFromNode().HierarchicalName, this.GetToNode().HierarchicalName));
                }

                this.linksTraversing.Current.ReleaseTraveler();
            }

            this.GetTrackedElement().TraversalHandler = null;

            this.NotifyUpdated();
        }

        internal void D() => this.ProcessLinks();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal LinkDirectionTracer GetNextPooled() => this.nextPooled;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetNextPooled(LinkDirectionTracer nnet) => this.nextPooled = nnet;

        internal void Clear()
        {
            this.SetTrackedElement(null);
            this.SetLinkNetwork(null);
            this.SetFromNode(null);
            this.SetToNode(null);
            this.links.Clear();
        }

        private void OnChildrenReleased(StateRunSpace source)
        {
            this.ProcessLinks();
        }

        private void OnStateFlagsReset(StateRunSpace source)
        {
            this.ProcessLinks();
        }

        private void OnNetworkChanged(object sender, EventArgs e)
        {
            this.ProcessLinks();
        }

        private void OnTravelerChanged(TravelingEntity lnode)
        {
            this.ProcessLinks();
        }

        private void OnTravelerInitialized(object sender, EventArgs e)
        {
            this.ProcessLinks();
        }

        /// <summary>
        /// After this call the tracer belongs to the pool and may be handed to another transfer.
        /// </summary>
        private void NotifyUpdated()
        {
            this.run.GetLinkDirectionTracerPool().A(this);
        }
    }
}
