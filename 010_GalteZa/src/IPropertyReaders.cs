/*
 * Disposable lookup of property readers by name; IRepeatingPropertyReader.GetRow returns one per
 * row.
 */
using System;

namespace GalteZa
{
	public interface IPropertyReaders : IDisposable
	{
		IPropertyReader GetProperty(String Name);
	}
}
