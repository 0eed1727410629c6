/*
 * Object with a settable name and the collection of its properties.
 */
using System;

namespace GalteZa
{
	public interface IPropertyObject
	{
		System.String ObjectName { get; set; }
		IProperties Properties { get; }
	}
}
