/*
 * Extends the indexed collection with lookup of an item by its string name.
 */
using System;

namespace GalteZa
{
	public interface INamedDorvetecCollection<T> : IDorvetecCollection<T>
	{
		T this[System.String name] { get; }
	}
}
