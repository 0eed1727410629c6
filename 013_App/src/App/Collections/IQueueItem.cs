using App.Properties;

namespace App.Collections
{
	/// <summary>
	/// An item waiting in a queue state at run time. The object it belongs to keeps it in its own
	/// item list too: ListIndex is its slot there (swap-removed on dequeue), and CostValue holds the
	/// object's cost when it was enqueued, then the cost accrued while it waited.
	/// </summary>
	internal interface IQueueItem
	{
		int AssociatedObjectQueueItemListIndex { get; set; }

		double CostValue { get; set; }

		/// <summary>
		/// The kind of queue the item waits in (station entry, resource allocation, ...).
		/// </summary>
		global::Dorvetec.Containers.QueueStateType ParentQueueStateType { get; }

		/// <summary>
		/// The queue state the item waits in.
		/// </summary>
		Entity2 ParentQueueStateRunSpace { get; }

		/// <summary>
		/// Takes the item out of its queue state; raiseEvents tells whether the queue reports the
		/// removal.
		/// </summary>
		void RemoveFromParentQueueState(bool raiseEvents);

		/// <summary>
		/// The token the queued value belongs to, if any.
		/// </summary>
		global::App.Tokens.TokenRunSpace TokenRunSpace { get; }

		/// <summary>
		/// The object the item waits for; null once that object is being destroyed.
		/// </summary>
		global::App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get; }

		/// <summary>
		/// The associated object is being destroyed and clears its own item list itself.
		/// </summary>
		void NotifyAssociatedObjectDestroying();
	}
}
