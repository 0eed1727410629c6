namespace App.Collections {
	/// <summary>
	/// The two links that a path search keeps for a node's best route: the first link taken
	/// from the source (A) and the link by which the route arrives at the node (a). Both are
	/// null at the source itself.
	/// </summary>
	internal readonly struct LinkPair {
		readonly App.Containers.LinkRuntime first;
		readonly App.Containers.LinkRuntime second;

		public LinkPair(App.Containers.LinkRuntime first, App.Containers.LinkRuntime second) {
			this.first = first;
			this.second = second;
		}

		/// <summary>
		/// The first link of the route from the source.
		/// </summary>
		public App.Containers.LinkRuntime A() {
			return first;
		}

		/// <summary>
		/// The link by which the route arrives at the node.
		/// </summary>
		public App.Containers.LinkRuntime a() {
			return second;
		}
	}
}
