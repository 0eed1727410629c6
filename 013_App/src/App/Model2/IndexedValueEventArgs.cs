/*
 * Event data pairing a value with its index, passed value first and set once.
 */
using System;

namespace App.Model2;

internal class IndexedValueEventArgs<T> : EventArgs
{
	private T value;

	private int index;

	public IndexedValueEventArgs(T value, int index)
	{
		this.value = value;
		this.index = index;
	}

	public T GetValue()
	{
		return value;
	}

	public int GetIndex()
	{
		return index;
	}
}
