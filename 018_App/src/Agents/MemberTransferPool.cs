/*
 * Recycles MemberTransfer objects through a singly linked free list threaded via NextInPool: Rent
 * pops the head or constructs one, and Return resets the object before pushing it back as the new
 * head.
 */
using App.FileTransport;
using App.Providers;
using Grids;
using U;
using Token = App.Tokens.TokenRunSpace;
using u;
using AgentMember = App.Containers.TravelingEntity;
using AllocationHost = AddInRegistry.SimulationRun;
using sq = App.Inventory.BatchLogicRunSpace;

namespace Agents;

public class MemberTransferPool
{
	private readonly AllocationHost host;

	private MemberTransfer firstFree;

	internal MemberTransferPool(AllocationHost host)
	{
		this.host = host;
	}

	internal MemberTransfer Rent(Token token, AgentMember member, sq space)
	{
		MemberTransfer transfer;
		if (firstFree == null)
		{
			transfer = new MemberTransfer(host);
		}
		else
		{
			transfer = firstFree;
			firstFree = transfer.NextInPool;
			// Unlinking keeps a rented object from still pointing into the free list.
			transfer.NextInPool = null;
		}
		transfer.Start(token, member, space);
		return transfer;
	}

	public void Return(MemberTransfer transfer)
	{
		transfer.Reset();
		transfer.NextInPool = firstFree;
		firstFree = transfer;
	}
}
