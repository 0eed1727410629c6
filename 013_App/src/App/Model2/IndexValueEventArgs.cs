/*
 * Event data carrying an index and a value, both fixed at construction.
 */
using System;

namespace App.Model2;

internal class IndexValueEventArgs<T> : EventArgs
{
	private int index;

	private T value;

	public IndexValueEventArgs(int index, T value)
	{
		this.index = index;
		this.value = value;
	}

	public int GetIndex()
	{
		return index;
	}

	public T GetValue()
	{
		return value;
	}
}
