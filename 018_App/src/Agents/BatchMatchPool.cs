/*
 * Recycles BatchMatch objects through a singly linked free list threaded via NextInPool: Rent pops
 * the head or builds a new object, and Return resets it and pushes it back.
 */
using App.FileTransport;
using App.Providers;
using Grids;
using U;
using Token = App.Tokens.TokenRunSpace;
using u;
using AgentMember = App.Containers.TravelingEntity;
using AllocationHost = AddInRegistry.SimulationRun;

namespace Agents;

public class BatchMatchPool
{
	private readonly AllocationHost host;

	private BatchMatch firstFree;

	internal BatchMatchPool(AllocationHost host)
	{
		this.host = host;
	}

	public BatchMatch Rent(Token token, AgentMember entity, sq space)
	{
		BatchMatch match;
		if (firstFree == null)
		{
			match = new BatchMatch(host);
		}
		else
		{
			match = firstFree;
			firstFree = match.NextInPool;
			match.NextInPool = null;
		}
		// Start runs the same way on new and recycled objects alike.
		match.Start(token, entity, space);
		return match;
	}

	public void Return(BatchMatch match)
	{
		match.Reset();
		match.NextInPool = firstFree;
		firstFree = match;
	}
}
