using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Buffering;
using Interop;
using Packaging;
using s;
using GalteZa;
using EvaluationResult = App.Elements.ElementRunSpace;

namespace CollectionWrappers;

/// <summary>
/// Exposes the events of one evaluation result. Unlike StateCollection, it runs no check for rows
/// that are no longer attached to a table.
/// </summary>
internal class EventCollection : IEvents, INamedDorvetecCollection<IEvent>, IDorvetecCollection<IEvent>, IEnumerable<IEvent>, IEnumerable
{
	private sealed class EventEnumerator : IEnumerator<IEvent>, IEnumerator, IDisposable
	{
		private EvaluationResult model;

		private IEnumerator<EventBinding> items;

		/// <summary>
		/// Each read of Current produces the event through the binding for this model. Nothing is
		/// cached.
		/// </summary>
		public IEvent Current => items.Current.A(model);

		//
		// 摘要:
		//     Performs application-defined tasks associated with freeing, releasing, or resetting
		//     unmanaged resources.
		public void Dispose()
		{
			items.Dispose();
		}

		//
		// 摘要:
		//     Gets the current element in the collection.
		object IEnumerator.Current => items.Current.A(model);

		//
		// 摘要:
		//     Advances the enumerator to the next element of the collection.
		//
		// 返回结果:
		//     true if the enumerator was successfully advanced to the next element; false if
		//     the enumerator has passed the end of the collection.
		public bool MoveNext()
		{
			return items.MoveNext();
		}

		//
		// 摘要:
		//     Sets the enumerator to its initial position, which is before the first element
		//     in the collection.
		public void Reset()
		{
			items.Reset();
		}

		internal EventEnumerator(EvaluationResult A_1)
		{
			model = A_1;
			items = model.DFj.DFC.GetEnumerator();
		}
	}

	private EvaluationResult model;

	public EventCollection(EvaluationResult model)
	{
		this.model = model;
	}
	//
	// 摘要:
	//     Gets an event with the specified name.
	//
	// 参数:
	//   name:
	//     The name of the event.
	//
	// 返回结果:
	//     An IEvent. If no event with the specified name is found, then null is returned.
	//
	// 异常:
	//   T:System.ArgumentException:
	//     Name length is zero
	//
	//   T:System.ArgumentNullException:
	//     Name is null
	[IndexerName("Item")]
	public IEvent this[string name]
	{
		get
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(Messages.apS, "name");
			}
			// Returns the first event in list order whose name matches according to
			// ExtensionMatcher. It returns null when none matches.
			foreach (EventBinding @event in model.DFj.DFC)
			{
				if (ExtensionMatcher.a(@event.BML.Name, name))
				{
					return @event.A(model);
				}
			}
			return null;
		}
	}
	//
	// 摘要:
	//     Returns the number of events
	public int Count
	{
		get
		{
			return model.DFj.DFC.Count;
		}
	}
	//
	// 摘要:
	//     Gets the event at the specified index (there are Count events).
	//
	// 参数:
	//   index:
	//     Index into collection.
	//
	// 返回结果:
	//     An IEvent.
	//
	// 异常:
	//   T:System.ArgumentOutOfRangeException:
	//     Index is not within [0, Count - 1].
	[IndexerName("Item")]
	public IEvent this[int index]
	{
		get
		{
			// An out-of-range index throws from the underlying list.
			return model.DFj.DFC[index].A(model);
		}
	}
	//
	// 摘要:
	//     Gets an enumerator used for enumeration.
	//
	// 返回结果:
	//     An IEnumerator(IEvent).
	public IEnumerator<IEvent> GetEnumerator()
	{
		return new EventEnumerator(model);
	}
	//
	// 摘要:
	//     Gets an enumerator used for enumeration.
	//
	// 返回结果:
	//     An IEnumerator.
	IEnumerator IEnumerable.GetEnumerator()
	{
		return new EventEnumerator(model);
	}
}
