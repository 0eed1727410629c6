using System;

namespace App.Model2;

/// <summary>
/// Event data holding one value.
/// </summary>
internal class ValueEventArgs<T> : EventArgs
{
	private T value;

	public ValueEventArgs(T value)
	{
		this.value = value;
	}

	public T GetValue()
	{
		return value;
	}
}
