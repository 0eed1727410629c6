/*
 * Reads repeated rows at runtime: a count, then the property readers for one row index, both
 * within a given context; the returned readers are IDisposable.
 */
using System;

namespace GalteZa
{
	public interface IRepeatingPropertyReader
	{
		Int32 GetCount(IExecutionContext context);
		IPropertyReaders GetRow(Int32 index, IExecutionContext context);
	}
}
