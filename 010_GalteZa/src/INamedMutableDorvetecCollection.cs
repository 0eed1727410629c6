/*
 * Adds a Create overload that takes a name to the mutation contract.
 */
using System;

namespace GalteZa
{
	public interface INamedMutableDorvetecCollection<T> : IMutableDorvetecCollection<T>
	{
		T Create(String name);
	}
}
