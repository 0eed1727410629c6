namespace AddInContexts {
    using System;

    /// <summary>
    /// Carries the traveling entity whose node occupancy changed and the kind of change.
    /// </summary>
    internal class NodeOccupancyChangedEventArgs : System.EventArgs {

        public readonly global::App.Containers.TravelingEntity  Node;

        public readonly global::Dorvetec.Nodes.NodeOccupancyChangeType ChangeType;

        public NodeOccupancyChangedEventArgs(global::App.Containers.TravelingEntity node, global::Dorvetec.Nodes.NodeOccupancyChangeType changeType) {
			Node = node;
			ChangeType = changeType;
		}
    }
}
