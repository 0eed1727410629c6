using System;
using System.Collections.Generic;

namespace PropertyGrid
{
	internal interface IObjectCollection : IEnumerable<IGridObject>
	{
		IGridObject AddNew();
		object Insert(int index, IGridObject item, object restoreHandle);
		object Remove(IGridObject item, object restoreHandle);
		void Swap(int first, int second);
		int Count { get; }
		string CollectionNameFormat { get; }
		event EventHandler CollectionNameChanged;
		IGridObject this[int index] { get; }
		void FinishEdits();
		bool CanAdd { get; }
		bool CanRemove { get; }
		object KeyObject { get; }
		event EventHandler Deleted;
		event EventHandler<RowInsertedArgs> RowInserted;
		event EventHandler<RowRemovedArgs> RowRemoved;
		event EventHandler<RowsSwappedArgs> RowsSwapped;
	}
}
