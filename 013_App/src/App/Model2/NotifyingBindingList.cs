/*
 * Binding list that announces each removal with an ItemChanged event while the item is still
 * present.
 */
using System.ComponentModel;

namespace App.Model2;

internal class NotifyingBindingList<T> : BindingList<T>
{
	protected override void RemoveItem(int index)
	{
		OnListChanged(new ItemChangedEventArgs(ConstructionKind.Option0, index));
		base.RemoveItem(index);
	}
}
