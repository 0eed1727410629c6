/*
 * Record of an item, the ICollectionTracker holding it and its index there, all set in the
 * constructor and exposed only through getters.
 */
namespace App.Model2;

internal class ItemLocation<T>
{
	private ICollectionTracker<T> source;

	private T item;

	private int index;

	internal ItemLocation(ICollectionTracker<T> source, T item, int index)
	{
		this.source = source;
		this.item = item;
		this.index = index;
	}

	internal ICollectionTracker<T> GetSource()
	{
		return source;
	}

	internal T GetItem()
	{
		return item;
	}

	internal int GetIndex()
	{
		return index;
	}
}
