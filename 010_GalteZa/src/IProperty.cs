/*
 * A named property whose string value can be read or written, with an associated unit.
 */
using System;

namespace GalteZa
{
	public interface IProperty
	{
		String Name { get; }
		System.String Value { get; set; }
		IUnitBase Unit { get; }
	}
}
