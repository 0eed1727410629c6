using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using App.Facility;
using AddInContexts;
using App.FunctionBases;

namespace App.Collections
{
	/// <summary>
	/// Infrastructures for Queue element in Dorvetec.
	/// </summary>
	/// <typeparam name="T0">The entity type.</typeparam>
	internal class LinkedQueue<T0> : IEnumerable<QueueItem<T0>> where T0 : class
	{
		#region Member data and constructors
		public readonly QueueState<T0> Context;

		internal readonly NodePool<T0> Pool;

		private QueueRanking ranking;
		private int count;
		private QueueItem<T0> head;
		private QueueItem<T0> tail;

		public LinkedQueue(NodePool<T0> listPool)
		{
			this.Pool = listPool;
		}

		public LinkedQueue(QueueState<T0> queueState)
		{
			this.Context = queueState;
			// The pool is looked up by entity type; if the lookup yields another type, the cast
			// gives null and Drain then drops items without recycling them.
			this.Pool = this.Context.GetRunSpace().GetRunSpaceContext().FindComponent(typeof(T0)) as NodePool<T0>;
		}
		#endregion

		#region Queue and ranking related
		/// <summary>
		/// Set queue ranking rule and return all elements to the pool.
		/// </summary>
		/// <param name="ranking">Ranking new value.</param>
		public void Drain(QueueRanking ranking)
		{
			this.SetRanking(ranking);
			// Empties the queue node by node so each item comes back unlinked before it is
			// returned to the pool.
			while (this.head != null)
			{
				var element = this.Dequeue();
				Pool?.Return(element);
			}
		}

		/// <summary>
		/// Queue ranking rule.
		/// </summary>
		public QueueRanking Ranking()
		{
			return this.ranking;
		}

		private void SetRanking(QueueRanking value)
		{
			this.ranking = value;
		}

		/// <summary>
		/// The number of elements in queue.
		/// </summary>
		public int Count()
		{
			return count;
		}

		private void SetCount(int value)
		{
			count = value;
		}

		/// <summary>
		/// Head of queue, the first element.
		/// </summary>
		public QueueItem<T0> First()
		{
			return head;
		}

		/// <summary>
		/// Tail of queue, the last element.
		/// </summary>
		public QueueItem<T0> Last()
		{
			return tail;
		}

		/// <summary>
		/// Find a queue element for associated object.
		/// </summary>
		/// <param name="runSpace">The associated object.</param>
		public QueueItem<T0> FindByRunSpace(ObjectRunSpace runSpace)
		{
			if (this.head == null)
				return null;
			using (var enumerator = this.Enumerate())
			{
				while (enumerator.MoveNext())
				{
					var element = enumerator.Current;
					if (element.AssociatedObjectRunSpace == runSpace)
						return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Get queue element by index.
		/// </summary>
		/// <param name="index">Zero-based index.</param>
		/// <returns>Queue element if found, null otherwise.</returns>
		public QueueItem<T0> GetAt(int index)
		{
			// An empty queue or an out-of-range index gives null rather than throwing.
			if (index < 0 || index > this.Count() - 1)
				return null;
			QueueItem<T0> nd;
			// Walks from whichever end is nearer. With 10 items, index 7 takes 2 steps back from
			// the tail instead of 7 from the head.
			if (index > this.Count() / 2)
			{
				nd = this.tail;
				for (var i = this.Count() - 1; i > index; i--)
					nd = nd.GetPrevious();
			}
			else
			{
				nd = this.head;
				for (var i = 0; i < index; i++)
					nd = nd.g();
			}
			return nd;
		}

		/// <summary>
		/// Gets the element after which an element with ranking value k belongs, as directed by the queue ranking rule.
		/// </summary>
		/// <param name="k">Ranking value.</param>
		/// <returns>Queue element if found, null otherwise.</returns>
		public QueueItem<T0> FindByKey(double k)
		{
			if (this.head == null)
				return null;

			// Multiplier of 1 or -1 lets one comparison serve both ranked orders.
			var flag = 1.0;
			switch (this.Ranking())
			{
				case QueueRanking.FirstInFirstOut:
					// FIFO always appends after the tail, and LIFO always reports no element so
					// the new item goes to the head.
					return this.tail;
				case QueueRanking.LastInFirstOut:
					return null;
				case QueueRanking.LargestValueFirst:
					flag = -1.0;
					break;
			}

			// Scans from the tail toward the head, so equal ranks land behind existing ones and
			// keep their arrival order.
			for (var nd = this.tail; nd != null; nd = nd.GetPrevious())
			{
				// Ascending order stops at the first item with rank <= k. With flag -1
				// (descending) it stops at the first item with rank >= k.
				if ((k - nd.GetOrderingRank()) * flag >= 0.0)
					return nd;
			}
			return null;
		}

		/// <summary>
		/// Insert the element to the queue with rank.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="rank">The rank.</param>
		public void Enqueue(QueueItem<T0> element, double rank)
		{
			// The count rises before linking, so FindByKey below sees the new total; the head
			// check does not use it.
			var i = this.Count() + 1;
			this.SetCount(i);
			element.SetQueue(this);
			element.SetEntryTime(rank);
			if (head == null)
			{
				head = element;
				tail = element;
				return;
			}
			var insertPlaceElement = this.FindByKey(element.GetOrderingRank());
			if (insertPlaceElement != null)
			{
				element.SetPrevious(insertPlaceElement);
				// Splices the element between the found item and that item's successor, then
				// repairs the successor's back link.
				element.SetNext(insertPlaceElement.g());
				insertPlaceElement.SetNext(element);
				if (element.g() != null)
					element.g().SetPrevious(element);
				if (insertPlaceElement == tail)
					tail = element;
			}
			else
			{
				// A null position means the element ranks ahead of every item, so it becomes the
				// new head.
				element.SetNext(head);
				if (head != null)
					head.SetPrevious(element);
				head = element;
			}
		}

		/// <summary>
		/// Insert the element by an ascending position index.
		/// </summary>
		/// <param name="element">The element to insert.</param>
		/// <param name="index">Ascending index, zero-based.</param>
		/// <param name="rank">The queue ranking value.</param>
		public void InsertAt(QueueItem<T0> element, int index, double rank)
		{
			// Index 0 is handled here because GetAt(index - 1) has no node in front of the head to
			// attach to.
			if (index == 0)
			{
				if (head == null)
				{
					head = element;
					tail = element;
				}
				else
				{
					element.SetNext(head);
					head.SetPrevious(element);
					head = element;
				}
				var i = this.Count() + 1;
				this.SetCount(i);
				element.SetQueue(this);
				element.SetEntryTime(rank);
				return;
			}
			// The element goes right behind the item at index - 1, so it ends up at position
			// index.
			var nd = this.GetAt(index - 1);
			this.InsertBefore(element, nd, rank);
		}

		/// <summary>
		/// Insert the element directly behind an element, towards the tail.
		/// </summary>
		/// <param name="element">The element to insert.</param>
		/// <param name="target">The element that the inserted element follows.</param>
		/// <param name="rank">The queue ranking.</param>
		public void InsertBefore(QueueItem<T0> element, QueueItem<T0> target, double rank)
		{
			// A missing target throws instead of returning quietly.
			if (target == null)
				throw new SystemException(ResourceStrings.mp());
			// Link order matters: the element takes the target's old successor before the target
			// is pointed at the element.
			element.SetNext(target.g());
			if (element.g() != null)
				element.g().SetPrevious(element);
			element.SetPrevious(target);
			target.SetNext(element);
			if (this.tail == target)
				this.tail = element;
			var i = this.Count() + 1;
			this.SetCount(i);
			element.SetQueue(this);
			element.SetEntryTime(rank);
		}

		/// <summary>
		/// Insert the element directly ahead of an element, towards the head.
		/// </summary>
		/// <param name="element">The element to insert.</param>
		/// <param name="target">The element that the inserted element precedes.</param>
		/// <param name="rank">The queue ranking.</param>
		public void InsertAfter(QueueItem<T0> element, QueueItem<T0> target, double rank)
		{
			if (target == null)
				throw new SystemException(ResourceStrings.mp());
			// This is the mirror of InsertBefore: the element takes the target's old predecessor
			// and becomes the head if the target was the head.
			element.SetPrevious(target.GetPrevious());
			if (element.GetPrevious() != null)
				element.GetPrevious().SetNext(element);
			element.SetNext(target);
			target.SetPrevious(element);
			if (this.head == target)
				this.head = element;
			var i = this.Count() + 1;
			this.SetCount(i);
			element.SetQueue(this);
			element.SetEntryTime(rank);
		}

		/// <summary>
		/// Remove the mostly front element (Queue.Head) from queue.
		/// </summary>
		/// <returns>The mostly front queue element.</returns>
		public QueueItem<T0> Dequeue()
		{
			if (this.head == null)
				return null;
			var item = this.head;
			// Once the last item leaves, tail is cleared too, so head and tail are always null
			// together.
			this.head = this.head.g();
			if (this.head == null)
				this.tail = null;
			else
				this.head.SetPrevious((QueueItem<T0>)null);
			var i = this.Count() - 1;
			this.SetCount(i);
			// The removed item is fully detached from links and owner so it can be pooled or
			// enqueued again.
			item.SetPrevious((QueueItem<T0>)null);
			item.SetNext((QueueItem<T0>)null);
			item.SetQueue((LinkedQueue<T0>)null);
			return item;
		}

		/// <summary>
		/// Remove the mostly rear element (Queue.Tail) from queue.
		/// </summary>
		/// <returns>The mostly rear queue element.</returns>
		public QueueItem<T0> DequeueLast()
		{
			// Same as Dequeue but from the rear; an empty queue gives null.
			if (this.tail == null)
				return null;
			var item = this.tail;
			this.tail = this.tail.GetPrevious();
			if (this.tail == null)
				this.head = null;
			else
				this.tail.SetNext((QueueItem<T0>)null);
			var i = this.Count() - 1;
			this.SetCount(i);
			item.SetPrevious((QueueItem<T0>)null);
			item.SetNext((QueueItem<T0>)null);
			item.SetQueue((LinkedQueue<T0>)null);
			return item;
		}

		/// <summary>
		/// Remove an element from the queue.
		/// </summary>
		public void Remove(QueueItem<T0> element)
		{
			// Head and tail removals are delegated, so the middle case below can assume both
			// neighbours exist.
			if (element == this.head)
			{
				this.Dequeue();
				return;
			}
			if (element == this.tail)
			{
				this.DequeueLast();
				return;
			}
			// The element is unlinked from its neighbours. It must belong to this queue, since no
			// ownership check is made.
			element.GetPrevious().SetNext(element.g());
			element.g().SetPrevious(element.GetPrevious());
			var i = this.Count() - 1;
			this.SetCount(i);
			element.SetPrevious((QueueItem<T0>)null);
			element.SetNext((QueueItem<T0>)null);
			element.SetQueue((LinkedQueue<T0>)null);
		}

		/// <summary>
		/// Re-rank the queue.
		/// </summary>
		/// <returns>Flag of whether elements been re-ranked.</returns>
		public bool Reorder()
		{
			// Only the ranked orders are rebuilt; FIFO and LIFO depend on arrival order, not on a
			// key.
			if (this.Ranking() == QueueRanking.LargestValueFirst || this.Ranking() == QueueRanking.SmallestValueFirst)
			{
				// The queue is emptied into an array, then refilled with each item's rank from
				// e(), so changed ranks take effect.
				var items = new QueueItem<T0>[this.Count()];
				for (var i = 0; i < items.Length; i++)
					items[i] = this.Dequeue();
				for (var i = 0; i < items.Length; i++)
				{
					var nd = items[i];
					this.Enqueue(nd, nd.GetEntryTime());
				}
				// Reports true when the rebuilt order differs from the old head-to-tail order.
				return !this.SequenceEqual(items);
			}
			return false;
		}
		#endregion

		#region IEnumerable implement
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new QueueEnumerator(this);
		}

		IEnumerator<QueueItem<T0>> IEnumerable<QueueItem<T0>>.GetEnumerator()
		{
			return new QueueEnumerator(this);
		}

		#endregion

		#region Enumerator struct
		public QueueEnumerator Enumerate()
		{
			return new QueueEnumerator(this);
		}

		public struct QueueEnumerator : IEnumerator<QueueItem<T0>>, IDisposable, IEnumerator
		{
			readonly LinkedQueue<T0> queue;
			private QueueItem<T0> current;
			public QueueEnumerator(LinkedQueue<T0> queue)
			{
				this.queue = queue;
				this.SetCurrent(null);
			}

			public readonly QueueItem<T0> Current => current;

			/// <summary>The enumerator itself, so a queue's Enumerate() can be walked with foreach.</summary>
			public QueueEnumerator GetEnumerator() => this;

			private void SetCurrent(QueueItem<T0> nd)
			{
				current = nd;
			}

			/// <summary>
			/// 获取集合中的当前元素。
			/// </summary>
			object IEnumerator.Current => Current;

			/// <summary>
			/// 将枚举数推进到集合的下一个元素。
			/// </summary>
			public bool MoveNext()
			{
				// Stops once the tail has been yielded; on an empty queue both are null, so
				// nothing is returned.
				if (this.Current == queue.tail)
					return false;
				// A null current means not started, so the first step lands on the head.
				if (this.Current == null)
					this.SetCurrent(queue.head);
				else
					this.SetCurrent(this.Current.g());
				return true;
			}

			/// <summary>
			/// 将枚举数设置为其初始位置，该位置位于集合中第一个元素之前。
			/// </summary>
			public void Reset()
			{
				this.SetCurrent(null);
			}

			public void Dispose()
			{
			}
		}

		#endregion
	}
}
