/*
 * Lists, as grid rows, the tables that have at least one export binding, and keeps the order of
 * those rows as the run's table export sequence. Rows can only be reordered. Adding, inserting and
 * removing throw NotSupportedException, and the Deleted, RowInserted, RowRemoved and
 * CollectionNameChanged events drop every handler given to them. Each Swap writes the whole name
 * order back through the controller's active run and then raises RowsSwapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Support2;
using App.Tables;
using Commands;
using PropertyGrid;

namespace App.Caching;

internal class TableExportCollection : IObjectCollection, IEnumerable<IGridObject>, IEnumerable
{
	private readonly ProjectController controller;

	private List<TableExportItem> items;

	public event EventHandler<RowsSwappedArgs> RowsSwapped;

	public TableExportCollection(ProjectController controller, IEnumerable<Table2> tables)
	{
		// Tables whose GetExportBindings yields nothing get no row; each row keeps only the table
		// name, in the order the tables arrive.
		items = tables.Where(table => table.GetExportBindings().Count() > 0).Select(table =>
		{
			TableExportItem item = new TableExportItem();
			item.SetName(table.Name);
			return item;
		}).ToList();
		this.controller = controller;
	}

	/// <summary>
	/// Sends every name in current row order, and reads controller.ActiveRun on each call.
	/// </summary>
	public void SaveSequenceNames()
	{
		controller.ActiveRun.GetFacilityModel().GetTables().SetExportSequence(GetItems().Select(item => item.GetName()));
	}

	protected List<TableExportItem> GetItems()
	{
		return items;
	}

	protected void SetItems(List<TableExportItem> value)
	{
		items = value;
	}

	public string CollectionNameFormat => LocalizedStrings.TableExportSequenceCollectionName() + " {0}";

	public event EventHandler CollectionNameChanged
	{
		add
		{
		}
		remove
		{
		}
	}

	public bool CanAdd => false;

	public bool CanRemove => false;

	public IGridObject AddNew()
	{
		throw new NotSupportedException();
	}

	public GalteZa.IStatePropertyDefaultIndex GetDefaultIndex()
	{
		throw new NotSupportedException();
	}

	public void FinishEdits()
	{
		throw new NotSupportedException();
	}

	public object Insert(int index, IGridObject item, object context)
	{
		throw new NotSupportedException();
	}

	public object Remove(IGridObject item, object context)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Exchanges two rows in place; for example, Swap(0, 2) on [A, B, C] gives [C, B, A]. The order
	/// is saved before RowsSwapped is raised, and an index out of range throws from the list
	/// indexer before anything is saved.
	/// </summary>
	public void Swap(int first, int second)
	{
		TableExportItem item = GetItems()[first];
		GetItems()[first] = GetItems()[second];
		GetItems()[second] = item;
		SaveSequenceNames();
		RowsSwapped?.Invoke(this, new RowsSwappedArgs(first, second));
	}

	public object KeyObject => this;

	public event EventHandler Deleted
	{
		add
		{
		}
		remove
		{
		}
	}

	public event EventHandler<RowInsertedArgs> RowInserted
	{
		add
		{
		}
		remove
		{
		}
	}

	public event EventHandler<RowRemovedArgs> RowRemoved
	{
		add
		{
		}
		remove
		{
		}
	}

	public int Count => GetItems().Count;

	public IGridObject this[int index] => GetItems()[index];

	public IEnumerator<IGridObject> GetEnumerator()
	{
		// The cast relies on IEnumerable<T> covariance, because TableExportItem implements
		// IGridObject.
		return ((IEnumerable<IGridObject>)GetItems()).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetItems().GetEnumerator();
	}
}
