/*
 * Links a transfer node run space to the input target chosen by its external node: another
 * transfer node, a station or a container. The constructor registers the node with the parent run
 * space, reads the logic type and, when the property allows, resolves and caches the target. When
 * nothing was cached, later lookups resolve the target again on each call. CanAccept and the
 * Resolve methods query that target and follow further node inputs when asked. StartListening
 * subscribes to queue and capacity changes along the station chain, so each change recomputes the
 * queued total and raises the changed event until StopListening undoes it.
 */
namespace App.Support
{
    using AddInContexts;
    using AgentModel;
    using App.Bindings;
    using App.Containers;
    using App.Elements;
    using App.Expressions3;
    using App.Facility;
    using App.Model;
    using App.Storage;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;

    internal class NodeInput
    {
        private TransferNode nodeRunSpace;
        private ExternalNode externalNode;
        private BreakpointRunSpace parentElement;
        /// <summary>
        /// Set only in the constructor, when the property of the chosen logic type evaluates to
        /// exactly 1.0. connected is always its opposite.
        /// </summary>
        private bool ready;
        private bool connected;
        private NodeInputLogicType logicType;
        /// <summary>
        /// Targets cached by the constructor. A null here means each lookup resolves the target
        /// again from the external node's property.
        /// </summary>
        private TransferNode logicNode;
        private Station2 logicStation;
        private ContainerRunSpace logicContainer;
        /// <summary>
        /// Stops a second subscription and tells StopListening and RefreshState whether
        /// subscriptions are in place.
        /// </summary>
        private bool listening;
        /// <summary>
        /// Totals from the last computation, kept so the next change event can report both the
        /// previous and the new values.
        /// </summary>
        private double totalLength;
        private double difference;
        /// <summary>
        /// Backing delegate for the changed event, updated by AddChanged and RemoveChanged without
        /// locks.
        /// </summary>
        private EventHandler<NodeInputChangedEventArgs> changed;

        public NodeInput(TransferNode node, BreakpointRunSpace parent)
        {
            this.nodeRunSpace = node;
            this.externalNode = ((FacilityNode)this.nodeRunSpace.Definition).HIw;
            this.SetParentElement(parent);
            // The parent's array is indexed by the external node's elementIndex and is grown,
            // never shrunk, when too short. With a length of 3 and an index of 5, a new array of 6
            // is made, slots 0 to 2 are copied over, and slot 5 then receives this node.
            if ((this.GetParentElement().ReservedNodeRunSpaces == null) || (this.externalNode.elementIndex >= this.GetParentElement().ReservedNodeRunSpaces.Length))
            {
                TransferNode[] reserved = this.GetParentElement().ReservedNodeRunSpaces;
                this.GetParentElement().ReservedNodeRunSpaces = new TransferNode[this.externalNode.elementIndex + 1];
                if (reserved != null)
                {
                    reserved.CopyTo(this.GetParentElement().ReservedNodeRunSpaces, 0);
                }
            }
            this.GetParentElement().ReservedNodeRunSpaces[this.externalNode.elementIndex] = this.nodeRunSpace;
            // The logic type is evaluated once, against the parent and its parent object run
            // space, and is not changed for the life of this input.
            this.SetLogicType((NodeInputLogicType) this.externalNode.GetInputLogicTypeProperty().A(this.GetParentElement(), this.GetParentElement().ParentObjectRunSpace2));
            switch (this.GetLogicType())
            {
                case NodeInputLogicType.Node:
                    // Only a result of exactly 1.0 marks the input ready. Any other value leaves
                    // it not ready and the target uncached.
                    if (((PropertyInstance) this.externalNode.GetNodeProperty()).A(this.nodeRunSpace, this.GetParentElement()) == 1.0)
                    {
                        this.SetReady(true);
                        if (this.externalNode.GetNodeProperty().bK() != null)
                        {
                            this.logicNode = ElementResolver.ResolveSpecificElementInParent<TransferNode>(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetNodeProperty(), this.GetParentElement(), false, false);
                        }
                    }
                    break;
                    
                    case NodeInputLogicType.Station:
                    if (((PropertyInstance) this.externalNode.GetStationProperty()).A(this.nodeRunSpace, this.GetParentElement()) == 1.0)
                    {
                        this.SetReady(true);
                        if (this.externalNode.GetStationProperty().bh() != null)
                        {
                            this.logicStation = ElementResolver.ResolveSpecificElementInParent<Station2>(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetStationProperty(), this.GetParentElement(), false, false);
                        }
                    }
                    break;
                    
                    case NodeInputLogicType.Container:
                    if (((PropertyInstance) this.externalNode.GetContainerProperty()).A(this.nodeRunSpace, this.GetParentElement()) == 1.0)
                    {
                        this.SetReady(true);
                        if (this.externalNode.GetContainerProperty().bh() != null)
                        {
                            this.logicContainer = ElementResolver.ResolveSpecificElementInParent<ContainerRunSpace>(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetContainerProperty(), this.GetParentElement(), false, false);
                        }
                    }
                    break;
            }
            // Connected is the inverse of ready. An input whose property did not evaluate to 1.0
            // therefore reports connected and, through IsDynamic, dynamic.
            this.SetConnected(!this.IsReady());
        }

        [SpecialName]
        public BreakpointRunSpace GetParentElement() => 
            this.parentElement;

        public BreakpointRunSpace A() => 
            this.GetParentElement();

        public BreakpointRunSpace GetOwner() => 
            this.GetParentElement();

        public BreakpointRunSpace GetObject() => 
            this.GetParentElement();

        [SpecialName]
        private void SetParentElement(BreakpointRunSpace value)
        {
            this.parentElement = value;
        }

        [SpecialName]
        public bool IsReady() => 
            this.ready;

        [SpecialName]
        private void SetReady(bool value)
        {
            this.ready = value;
        }

        [SpecialName]
        public bool IsConnected() => 
            this.connected;

        public bool IsDynamic() => 
            this.IsConnected();

        [SpecialName]
        private void SetConnected(bool value)
        {
            this.connected = value;
        }

        [SpecialName]
        public NodeInputLogicType GetLogicType() => 
            this.logicType;

        public NodeInputLogicType b() => 
            this.GetLogicType();

        [SpecialName]
        private void SetLogicType(NodeInputLogicType value)
        {
            this.logicType = value;
        }

        /// <summary>
        /// Answers by logic type. A node target refuses when it is missing or is this node itself,
        /// and otherwise must report a forward distance. A node that needs a default cost center
        /// must also pass the CanAccept of the object its IsTracked returns. Station and container
        /// targets decide for themselves. A missing target or any other logic type refuses.
        /// </summary>
        public bool CanAccept(TravelingEntity entity)
        {
            switch (this.GetLogicType())
            {
                case NodeInputLogicType.Node:
                {
                    TransferNode targetNode = this.GetLogicNode();
                    if (targetNode == null || targetNode == this.nodeRunSpace)
                    {
                        return false;
                    }
                    if (targetNode.NeedsDefaultCostCenter())
                    {
                        return targetNode.ComputeForwardDistance(entity) && targetNode.IsTracked().CanAccept(entity);
                    }
                    return targetNode.ComputeForwardDistance(entity);
                }
                case NodeInputLogicType.Station:
                {
                    Station2 station = this.GetLogicQueue();
                    if (station != null)
                    {
                        return station.CanAcceptEntity(entity);
                    }
                    return false;
                }
                case NodeInputLogicType.Container:
                {
                    ContainerRunSpace container = this.GetLogicStore();
                    if (container != null)
                    {
                        return container.CanAccept(entity);
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for any logic type other than Node, so callers need not check the type
        /// first.
        /// </summary>
        public TransferNode GetLogicNode()
        {
            if (this.GetLogicType() != NodeInputLogicType.Node)
            {
                return null;
            }
            return this.logicNode ?? ElementResolver.ResolveSpecificElementInParent<TransferNode>(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetNodeProperty(), this.GetParentElement(), false, false);
        }

        public Station2 GetLogicQueue() => 
            this.ResolveLogicQueue(false, true);

        public Station2 c() => 
            this.GetLogicQueue();

        public Station2 A(bool followNode, bool followChain) => 
            this.ResolveLogicQueue(followNode, followChain);

        public bool A(TravelingEntity entity) => 
            this.CanAccept(entity);

        /// <summary>
        /// The Node case follows the target only when followNode is set and that node needs a
        /// default cost center. It then recurses through the object its IsTracked returns, which
        /// can pass through several nodes; in every other case it returns null. The Station case
        /// returns the cached or resolved station, and Container inputs yield null.
        /// </summary>
        public Station2 ResolveLogicQueue(bool followNode, bool followChain)
        {
            switch (this.GetLogicType())
            {
                case NodeInputLogicType.Node:
                {
                    if (followNode)
                    {
                        TransferNode targetNode = this.GetLogicNode();
                        // A node that targets itself is reported as an error. The walk stops
                        // after the report.
                        if ((targetNode != null) && (targetNode == this.nodeRunSpace))
                        {
                            ErrorReporter.Report(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetNodeProperty(), string.Format(ResourceStrings.kZ(), targetNode.HierarchicalName, this.externalNode.Name));
                            return null;
                        }
                        if (targetNode != null && targetNode.NeedsDefaultCostCenter())
                        {
                            return targetNode.IsTracked().ResolveLogicQueue(followNode, followChain);
                        }
                    }
                    return null;
                }
                case NodeInputLogicType.Station:
                {
                    Station2 station = this.logicStation ?? ElementResolver.ResolveSpecificElementInParent<Station2>(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetStationProperty(), this.GetParentElement(), false, false);
                    if (followChain && (station != null))
                    {
                        // Only one step is taken here: if the next station has its own target,
                        // that target is not followed.
                        Station2 next = station.GetHierarchicalNameWithDisplay().StationTarget;
                        if (next != null)
                        {
                            return next;
                        }
                    }
                    return station;
                }
            }
            return null;
        }

        public ContainerRunSpace GetLogicStore() => 
            this.ResolveLogicStore(false);

        /// <summary>
        /// Mirrors ResolveLogicQueue for containers. A Node input recurses only with followNode,
        /// and only into nodes that need a default cost center. A Container input returns its
        /// cached or freshly resolved container, and a Station input yields null.
        /// </summary>
        public ContainerRunSpace ResolveLogicStore(bool followNode)
        {
            switch (this.GetLogicType())
            {
                case NodeInputLogicType.Node:
                {
                    if (followNode)
                    {
                        TransferNode targetNode = this.GetLogicNode();
                        if ((targetNode != null) && targetNode.NeedsDefaultCostCenter())
                        {
                            return targetNode.IsTracked().ResolveLogicStore(followNode);
                        }
                    }
                    return null;
                }
                case NodeInputLogicType.Container:
                {
                    ContainerRunSpace container = this.logicContainer ?? ElementResolver.ResolveSpecificElementInParent<ContainerRunSpace>(this.nodeRunSpace, (PropertyInstance)this.externalNode.GetContainerProperty(), this.GetParentElement(), false, false);

                    if (container == null)
                        return null;
                    else
                        return container;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the target without following nodes. A Node input gives the transfer node itself,
        /// while a Station input gives the station after one StationTarget step.
        /// </summary>
        public object GetLogicTarget()
        {
            switch (this.GetLogicType())
            {
                case NodeInputLogicType.Node:
                    return this.GetLogicNode();

                case NodeInputLogicType.Station:
                    return this.GetLogicQueue();

                case NodeInputLogicType.Container:
                    return this.GetLogicStore();
            }
            return null;
        }

        public object SelectTarget() => 
            this.GetLogicTarget();

        public ContainerRunSpace SelectDestination() => 
            this.GetLogicStore();

        /// <summary>
        /// Follows both node inputs and the station target; this is the station that
        /// ComputeTotalLength measures.
        /// </summary>
        public Station2 GetLastLogicQueue() => 
            this.ResolveLogicQueue(true, true);

        public Station2 E() => 
            this.GetLastLogicQueue();

        public Station2 GetStation() => 
            this.GetLastLogicQueue();

        public double A(out double excess) => 
            this.ComputeTotalLength(out excess);

        /// <summary>
        /// The total starts as the value returned by the node's ResetStateFlags plus the server and
        /// entry queues of the station. It then adds the entry queue and capacity of each station
        /// in GetElementData. For example, node 1, server 2, entry 3 and capacity 4, plus one
        /// further station with entry 1 and capacity 2, give a total of 7, a capacity of 6 and an
        /// excess of 1. Without a station, the total is 0 and the excess is negative infinity.
        /// </summary>
        public double ComputeTotalLength(out double excess)
        {
            Station2 station = this.GetLastLogicQueue();
            if (station != null)
            {
                double total = (((this.nodeRunSpace.ResetStateFlags() + station.ServerQueue().NumberInQueue) + station.EntryQueue().NumberInQueue));
                double capacity = station.CapacityCounter().GetDoubleValue();
                using (IEnumerator<Station2> enumerator = station.GetElementData().GetEnumerator())
                {
                    while (enumerator.MoveNext() == true)
                    {
                        Station2 current = enumerator.Current;

                        total += current.EntryQueue().NumberInQueue;
                        capacity += current.CapacityCounter().GetDoubleValue();
                    }
                }
                // Because excess is total minus capacity, callers that compute total minus excess
                // get the summed capacity back, 6 in the example above.
                excess = total - capacity;
                return total;
            }
            excess = double.NegativeInfinity;
            return 0.0;
        }

        /// <summary>
        /// Does nothing while already listening. When no station is found, listening stays false,
        /// so a later call can try again.
        /// </summary>
        internal void StartListening()
        {
            if (!this.listening)
            {
                // Subscribes without followChain so that the walk starts at the first station and
                // then follows IsRoot().StationTarget to the end of the chain. StopListening has to walk the
                // same chain, or some subscriptions are left behind.
                Station2 station = this.ResolveLogicQueue(true, false);
                if (station != null)
                {
                    double excess;
                    // The totals are taken before subscribing, so the first change event has
                    // previous values to report.
                    this.totalLength = this.ComputeTotalLength(out excess);
                    this.difference = this.totalLength - excess;
                    while (true)
                    {
                        if (station != null)
                        {
                            ((StateRunSpace) station.ServerQueue()).A(new ContextAction(this.OnQueueStateChanged), null);
                            ((StateRunSpace) station.EntryQueue()).A(new ContextAction(this.OnQueueStateChanged), null);
                            station.CapacityCounter().SubscribeStateChange(new ContextAction(this.OnQueueStateChanged), null);
                            station = station.IsRoot().StationTarget;
                            continue;
                        }
                        this.listening = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the chain again from the current target rather than from a stored list. It removes
        /// the handlers from whichever stations that chain reaches now.
        /// </summary>
        internal void StopListening()
        {
            if (this.listening)
            {
                for (Station2 station = this.ResolveLogicQueue(true, false); station != null; station = station.IsRoot().StationTarget)
                {
                    station.ServerQueue().UnsubscribeStateChange(new ContextAction(this.OnQueueStateChanged), null);
                    station.EntryQueue().UnsubscribeStateChange(new ContextAction(this.OnQueueStateChanged), null);
                    station.CapacityCounter().UnsubscribeStateChange(new ContextAction(this.OnQueueStateChanged), null);
                }
                this.listening = false;
            }
        }

        /// <summary>
        /// RefreshState passes null for the state, which works because the totals are recomputed
        /// from the stations alone. Each call stores the new totals and raises the event with the
        /// node run space as sender.
        /// </summary>
        private void OnQueueStateChanged(StateRunSpace state)
        {
            double previousLength = this.totalLength;
            double previousDifference = this.difference;
            double excess;
            this.totalLength = this.ComputeTotalLength(out excess);
            this.difference = this.totalLength - excess;
            // The handler is copied to a local first, so a concurrent RemoveChanged cannot leave
            // the field null between the check and the call.
            EventHandler<NodeInputChangedEventArgs> handler = this.changed;
            if (handler != null)
            {
                handler(this.nodeRunSpace, new NodeInputChangedEventArgs(previousLength, this.totalLength, previousDifference, this.difference));
            }
        }

        /// <summary>
        /// Forces a recompute and a change event even when no queue changed, but only while
        /// subscriptions are in place.
        /// </summary>
        internal void RefreshState()
        {
            if (this.listening)
            {
                this.OnQueueStateChanged(null);
            }
        }

        /// <summary>
        /// Adds the handler without a lock. It combines the handler with the last seen delegate and
        /// swaps the result in only if the field still holds that delegate; otherwise it retries
        /// with the value another thread stored meanwhile.
        /// </summary>
        [SpecialName]
        public void AddChanged(EventHandler<NodeInputChangedEventArgs> value)
        {
            EventHandler<NodeInputChangedEventArgs> current = this.changed;
            while (true)
            {
                EventHandler<NodeInputChangedEventArgs> source = current;
                EventHandler<NodeInputChangedEventArgs> combined = (EventHandler<NodeInputChangedEventArgs>) Delegate.Combine(source, value);
                current = Interlocked.CompareExchange<EventHandler<NodeInputChangedEventArgs>>(ref this.changed, combined, source);
                if ((object)current == (object)source)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as AddChanged. Removing a handler that was never
        /// added leaves the delegate unchanged.
        /// </summary>
        [SpecialName]
        public void RemoveChanged(EventHandler<NodeInputChangedEventArgs> value)
        {
            EventHandler<NodeInputChangedEventArgs> current = this.changed;
            while (true)
            {
                EventHandler<NodeInputChangedEventArgs> source = current;
                EventHandler<NodeInputChangedEventArgs> remaining = (EventHandler<NodeInputChangedEventArgs>) Delegate.Remove(source, value);
                current = Interlocked.CompareExchange<EventHandler<NodeInputChangedEventArgs>>(ref this.changed, remaining, source);
                if ((object)current == (object)source)
                {
                    break;
                }
            }
        }
    }
}
