/*
 * Recycles LinkTransfer objects through a free list linked by their NextInPool field, so released
 * transfers are reused instead of reallocated. Acquire takes the list head, or builds a new
 * transfer for the run when the list is empty, then starts it with Enter. Release resets a
 * transfer before pushing it back.
 */
namespace App.Collections;

internal class LinkTransferPool {
	readonly AddInRegistry.SimulationRun simulationRun;
	App.FunctionBases.LinkTransfer freeList;

	public LinkTransferPool(AddInRegistry.SimulationRun run) {
		simulationRun = run;
	}

	public App.FunctionBases.LinkTransfer Acquire(App.Storage.PathPlannerRunSpace facilityContext, App.Tokens.TokenRunSpace tokenContext, App.Containers.TravelingEntity entity) {
		App.FunctionBases.LinkTransfer transfer;
		if (freeList is null) {
			transfer = new App.FunctionBases.LinkTransfer(simulationRun);
		} else {
			transfer = freeList;
			freeList = transfer.NextInPool;
			transfer.NextInPool = null;
		}
		transfer.Enter(facilityContext, tokenContext, entity);
		return transfer;
	}

	public App.FunctionBases.LinkTransfer A(App.Storage.PathPlannerRunSpace facilityContext, App.Tokens.TokenRunSpace tokenContext, App.Containers.TravelingEntity entity) => Acquire(facilityContext, tokenContext, entity);

	public void Release(App.FunctionBases.LinkTransfer transfer) {
		// Reset runs first, so a pooled transfer keeps no entity, route or blocking-link
		// subscriptions while it waits.
		transfer.Reset();
		transfer.NextInPool = freeList;
		freeList = transfer;
	}

	public void A(App.FunctionBases.LinkTransfer transfer) => Release(transfer);
}
