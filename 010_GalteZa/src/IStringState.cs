/*
 * String-valued state that adds a settable text Value next to the inherited numeric StateValue.
 */
using System;

namespace GalteZa
{
	public interface IStringState : IState
	{
		System.String Value
		{
			get;
			set;
		}
	}
}
