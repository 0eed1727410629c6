/*
 * List change event of type ItemChanged at an index, also carrying a ConstructionKind.
 */
using System.ComponentModel;

namespace App.Model2;

internal class ItemChangedEventArgs : ListChangedEventArgs
{
	private ConstructionKind item;

	public ItemChangedEventArgs(ConstructionKind item, int index)
		: base(ListChangedType.ItemChanged, index)
	{
		this.item = item;
	}

	public ConstructionKind GetItem()
	{
		return item;
	}
}
