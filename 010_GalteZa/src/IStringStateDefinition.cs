/*
 * String state definition with a settable initial string value.
 */
using System;

namespace GalteZa
{
	public interface IStringStateDefinition : IStateDefinition
	{
		System.String InitialValue { get; set; }
	}
}
