/*
 * Reads a named property's value as a string or a double within a given execution context.
 */
using System;

namespace GalteZa
{
	public interface IPropertyReader
	{
		System.String Name { get; }
		System.String GetStringValue(IExecutionContext context);
		System.Double GetDoubleValue(IExecutionContext context);
	}
}
