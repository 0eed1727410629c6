/*
 * A fixed pairing of a run-space token with an optional change handler; Empty leaves both null.
 */
using AddInDefinitions;
using U;
using Token = App.Tokens.TokenRunSpace;

namespace Dorvetec.Replication;

internal struct RunSpaceSlot(Token? instance, EventHandler<RunSpaceEventArgs>? callback)
{
	public static readonly RunSpaceSlot Empty = new(null, null);

	public readonly Token? RunSpace = instance;

	public readonly EventHandler<RunSpaceEventArgs>? Changed = callback;
}
