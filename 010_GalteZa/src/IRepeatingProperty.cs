/*
 * Property holding rows; AddRow returns an IProperties and RemoveRow drops a row by its index.
 */
using System;

namespace GalteZa
{
	public interface IRepeatingProperty : IProperty
	{
		IRows Rows { get; }
		IProperties AddRow();
		void RemoveRow(Int32 index);
	}
}
