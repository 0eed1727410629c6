/*
 * A source of the current UTC time; code that depends on it can be given a fixed clock.
 */
using System;

namespace Engine
{
	interface IClock
	{
		DateTime RightNowUTC { get; }
	}
}
