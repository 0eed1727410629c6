using App.Collections;

namespace App.FunctionBases
{
	/// <summary>
	/// Recycles queue items so that they need not be allocated again.
	/// </summary>
	/// <typeparam name="T0">The entity type.</typeparam>
	internal class NodePool<T0> : PoolBase where T0 : class
	{
		/// <summary>
		/// Singly linked stack of returned items, chained through the same link that Rent reads
		/// with g().
		/// </summary>
		private QueueItem<T0> freeList;

		public NodePool()
		{
		}

		/// <summary>
		/// Takes an item from the pool, or creates one, and associates it with a value.
		/// </summary>
		/// <param name="value">The value held by the item.</param>
		public QueueItem<T0> Rent(T0 value)
		{
			QueueItem<T0> item;
			// An empty free list makes a fresh item; nothing is ever preallocated.
			if (freeList == null)
			{
				item = new QueueItem<T0>();
			}
			else
			{
				item = freeList;
				freeList = item.g();
				// Clears both links so a recycled item comes out detached from its old neighbours.
				item.SetPrevious((QueueItem<T0>)null);
				item.SetNext((QueueItem<T0>)null);
			}
			// The value is set on every rent, fresh or recycled.
			item.SetValue(value);
			return item;
		}

		public QueueItem<T0> A(T0 value) => Rent(value);

		public QueueItem<T0> Acquire(T0 value) => Rent(value);

		public QueueItem<T0> Add(T0 value) => Rent(value);

		public QueueItem<T0> Create(T0 value) => Rent(value);

		public QueueItem<T0> CreateItem(T0 value) => Rent(value);

		public QueueItem<T0> CreateQueueItem(T0 value) => Rent(value);

		/// <summary>
		/// Returns an item to the pool.
		/// </summary>
		/// <param name="item">The item to recycle.</param>
		public void Return(QueueItem<T0> item)
		{
			// Resets the item before its link is reused to chain it into the free list.
			item.Reset();
			item.SetNext(freeList);
			freeList = item;
		}

		public void A(QueueItem<T0> item) => Return(item);

		public void Release(QueueItem<T0> item) => Return(item);

		public void ReleaseItem(QueueItem<T0> item) => Return(item);
	}
}
