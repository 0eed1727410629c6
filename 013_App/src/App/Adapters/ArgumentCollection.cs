/*
 * Adapts a chart's data source rows to the property grid's editable-collection interface. It edits
 * the same `List` that `GridElementCollection.Cyw` exposes, so every add, insert, remove or swap
 * lands directly in the chart's rows. After each edit it sends an `EfD` change notice for the
 * owner and then raises the matching row event. Deletion of the owner, reported by
 * `changeNotifier`, is forwarded as `Deleted`. Enumeration and indexing hand out the rows as
 * `IGridObject`.
 */
using ChangeKind = AgentPopulations.ChangeKind;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using AgentPopulations;
using Displays;
using Presentation;
using PropertyGrid;

namespace App.Adapters;

internal class ArgumentCollection : IObjectCollection, IEnumerable<IGridObject>, IEnumerable
{
	/// <summary>
	/// Supplies the owner for new rows and change notices, and the row list.
	/// </summary>
	private readonly GridElementCollection elements;

	/// <summary>
	/// The same list instance that `elements.Cyw` returns, not a copy, so edits here are the
	/// chart's edits.
	/// </summary>
	private readonly List<DataSourceExpressions> arguments;

	/// <summary>
	/// Receives a change notice after every edit and supplies the deletion events behind `Deleted`.
	/// </summary>
	private readonly ChangeKind changeNotifier;

	private EventHandler deleted;

	private EventHandler<RowInsertedArgs> rowInserted;

	private EventHandler<RowRemovedArgs> rowRemoved;

	private EventHandler<RowsSwappedArgs> rowsSwapped;

	public int Count => arguments.Count;

	/// <summary>
	/// Returns the shared row list itself.
	/// </summary>
	public object KeyObject => arguments;

	/// <summary>
	/// Appends a " {0}" placeholder to the `BitmapFactory.T()` text for the grid to fill in.
	/// </summary>
	public string CollectionNameFormat => BitmapFactory.T() + " {0}";

	public bool CanAdd => true;

	public bool CanRemove => true;

	public ArgumentCollection(GridElementCollection elements, ChangeKind changeNotifier)
	{
		this.elements = elements;
		arguments = this.elements.Cyw;
		this.changeNotifier = changeNotifier;
	}

	/// <summary>
	/// Creates a row for the same owner and gives it a quoted string literal as its argument
	/// expression, using the count before the add, which is also the new index: with 2 rows the
	/// text is "\"Argument2\"" and `RowInserted` reports index 2.
	/// </summary>
	public IGridObject AddNew()
	{
		DataSourceExpressions argument = new DataSourceExpressions(elements.GetOwner());
		argument.GetArgumentExpression().SetExpression($"\"Argument{arguments.Count}\"");
		arguments.Add(argument);
		// The notice goes out before `RowInserted`, so grid listeners see a chart that already
		// holds the row.
		changeNotifier.NotifyChanged(elements.GetOwner() as IDisplayContainer, ChangeKind.ObjectChangeKind.EfD, true);
		rowInserted?.Invoke(this, new RowInsertedArgs(argument, arguments.Count - 1));
		return argument;
	}

	/// <summary>
	/// Rows that are not `DataSourceExpressions` are ignored with no notice or event. The index
	/// must lie in 0..Count or `List.Insert` throws. The result is null in every case.
	/// </summary>
	public object Insert(int index, IGridObject row, object context)
	{
		if (row is DataSourceExpressions item)
		{
			arguments.Insert(index, item);
			changeNotifier.NotifyChanged(elements.GetOwner() as IDisplayContainer, ChangeKind.ObjectChangeKind.EfD, true);
			rowInserted?.Invoke(this, new RowInsertedArgs(row, index));
		}
		return null;
	}

	/// <summary>
	/// `List.Remove` drops only the first occurrence. For a row not in the list nothing is removed,
	/// yet the notice and `RowRemoved` still follow. The result is always null.
	/// </summary>
	public object Remove(IGridObject row, object context)
	{
		if (row is DataSourceExpressions item)
		{
			arguments.Remove(item);
			changeNotifier.NotifyChanged(elements.GetOwner() as IDisplayContainer, ChangeKind.ObjectChangeKind.EfD, true);
			rowRemoved?.Invoke(this, new RowRemovedArgs(row));
		}
		return null;
	}

	/// <summary>
	/// Both indices must be valid list positions or the indexer throws. Equal indices leave the
	/// list as it was but still notify and raise `RowsSwapped`.
	/// </summary>
	public void Swap(int first, int second)
	{
		DataSourceExpressions value = arguments[first];
		arguments[first] = arguments[second];
		arguments[second] = value;
		changeNotifier.NotifyChanged(elements.GetOwner() as IDisplayContainer, ChangeKind.ObjectChangeKind.EfD, true);
		rowsSwapped?.Invoke(this, new RowsSwappedArgs(first, second));
	}

	/// <summary>
	/// Lock-free combine: if another thread replaced `deleted` between the read and
	/// `CompareExchange`, the loop retries with the newer value, so no subscription is lost.
	/// </summary>
	private void AddDeletedHandler(EventHandler handler)
	{
		EventHandler eventHandler = deleted;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref deleted, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	/// <summary>
	/// Mirrors `AddDeletedHandler` with `Delegate.Remove` under the same retry loop.
	/// </summary>
	private void RemoveDeletedHandler(EventHandler handler)
	{
		EventHandler eventHandler = deleted;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref deleted, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	/// <summary>
	/// Each subscription also registers `OnElementDeleted` with `changeNotifier`. Removal passes a
	/// fresh delegate, which matches the registered one because delegate equality compares target
	/// and method, so each unsubscribe undoes one registration.
	/// </summary>
	public event EventHandler Deleted
	{
		add
		{
			changeNotifier.AddDeletedHandler(new EventHandler<IDisplayContainer>(OnElementDeleted));
			AddDeletedHandler(value);
		}
		remove
		{
			changeNotifier.RemoveDeletedHandler(new EventHandler<IDisplayContainer>(OnElementDeleted));
			RemoveDeletedHandler(value);
		}
	}

	/// <summary>
	/// `changeNotifier` reports deletions of any container, so only a reference match with this
	/// collection's owner raises `Deleted`, with this collection as sender.
	/// </summary>
	private void OnElementDeleted(object sender, IDisplayContainer container)
	{
		if ((object)container == (object)(elements.GetOwner() as IDisplayContainer))
		{
			deleted?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Same compare-and-swap retry as `AddDeletedHandler`, applied to `rowInserted`.
	/// </summary>
	public event EventHandler<RowInsertedArgs> RowInserted
	{
		add
		{
			EventHandler<RowInsertedArgs> eventHandler = rowInserted;
			EventHandler<RowInsertedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<RowInsertedArgs> value2 = (EventHandler<RowInsertedArgs>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref rowInserted, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<RowInsertedArgs> eventHandler = rowInserted;
			EventHandler<RowInsertedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<RowInsertedArgs> value2 = (EventHandler<RowInsertedArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref rowInserted, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}

	public event EventHandler<RowRemovedArgs> RowRemoved
	{
		add
		{
			EventHandler<RowRemovedArgs> eventHandler = rowRemoved;
			EventHandler<RowRemovedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<RowRemovedArgs> value2 = (EventHandler<RowRemovedArgs>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref rowRemoved, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<RowRemovedArgs> eventHandler = rowRemoved;
			EventHandler<RowRemovedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<RowRemovedArgs> value2 = (EventHandler<RowRemovedArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref rowRemoved, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}

	public event EventHandler<RowsSwappedArgs> RowsSwapped
	{
		add
		{
			EventHandler<RowsSwappedArgs> eventHandler = rowsSwapped;
			EventHandler<RowsSwappedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<RowsSwappedArgs> value2 = (EventHandler<RowsSwappedArgs>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref rowsSwapped, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<RowsSwappedArgs> eventHandler = rowsSwapped;
			EventHandler<RowsSwappedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<RowsSwappedArgs> value2 = (EventHandler<RowsSwappedArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref rowsSwapped, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}

	/// <summary>
	/// The name never changes here, so handlers given to these accessors are dropped.
	/// </summary>
	public event EventHandler CollectionNameChanged
	{
		add
		{
		}
		remove
		{
		}
	}

	/// <summary>
	/// Returns the row at that position, and throws for an index outside the list.
	/// </summary>
	[IndexerName("Item")]
	public IGridObject this[int index] => arguments[index];

	/// <summary>
	/// Every edit is applied to the list at once, so nothing is pending here.
	/// </summary>
	public void FinishEdits()
	{
	}

	public IEnumerator<IGridObject> GetEnumerator()
	{
		return new ArgumentEnumerator(arguments.GetEnumerator());
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return new ArgumentEnumerator(arguments.GetEnumerator());
	}

	/// <summary>
	/// Forwards each call to the row list's enumerator, exposing the rows as `IGridObject`.
	/// Changing the list while enumerating makes `MoveNext` throw.
	/// </summary>
	private class ArgumentEnumerator : IEnumerator<IGridObject>, IEnumerator, IDisposable
	{
		private IEnumerator<DataSourceExpressions> inner;

		public ArgumentEnumerator(IEnumerator<DataSourceExpressions> inner)
		{
			this.inner = inner;
		}

		public IGridObject Current => inner.Current;

		object IEnumerator.Current => inner.Current;

		public void Dispose()
		{
			inner.Dispose();
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}
	}
}
