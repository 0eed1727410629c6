/*
 * Event arguments that carry the run-space token an event is about.
 */
using System;
using U;
using Token = App.Tokens.TokenRunSpace;

namespace AddInDefinitions;

internal class RunSpaceEventArgs(Token element) : EventArgs
{
	public readonly Token? RunSpace = element;
}
