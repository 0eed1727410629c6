/*
 * Maps key and modifier flags to a character and reports the modifiers currently held.
 */
using App.ListViews;

namespace Commands
{
	internal interface IInputHelper
	{
		char CharFromVirtualKey(ColumnFlags v, ColumnFlags m);
		ColumnFlags CurrentModifierKeys { get; }
	}
}
