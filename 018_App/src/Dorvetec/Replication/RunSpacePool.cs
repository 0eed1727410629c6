using AddInDefinitions;
using Allocation;
using App.Processing;
using Grids;
using Statistics;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;
using fw = Logs.LotAllocation;

namespace Dorvetec.Replication;

/// <summary>
/// Creator for pooling <see cref="Token"/>.
/// </summary>
internal class RunSpacePool(TokenReferenceType definition, AllocationHost container)
{
	#region Private Members

	/// <summary>
	/// Creator instance.
	/// </summary>
	private readonly Uj? creator = definition.CreateInstance("CreatorInstance") as Uj;
	/// <summary>
	/// Head of a linked list of released run spaces, chained through each run space's own link.
	/// </summary>
	private Token? freeRunSpaces = null;

	/// <summary>
	/// Host passed to created instances.
	/// </summary>
	private readonly AllocationHost host = container;

	#endregion

	/// <summary>
	/// Retrieve available instance or create new instance of <see cref="Token"/>.
	/// </summary>
	/// <returns>Instance of <see cref="Token"/>.</returns>
	public Token Acquire(Token? parentTokenRunSpace, ProcessBlock fromStateRunSpace, AssociatedObject fromObject, AssociatedObject toObject, ObjectReference ownerExecution, fw symbol, TableRowReferences arguments)
	{
		Token runSpace;
		// A new run space is only created when the free list is empty; otherwise the head is taken
		// off the list and its link is cleared.
		if (this.freeRunSpaces == null)
		{
			runSpace = (this.creator!.CreateElementRunSpace(this.host.O(), this.host) as Token)!;
		}
		else
		{
			runSpace = this.freeRunSpaces;
			this.freeRunSpaces = runSpace.at();
			runSpace.C(null);
		}
		// Pooled and new run spaces are set up the same way on every acquire.
		runSpace.A(parentTokenRunSpace, fromStateRunSpace, fromObject, toObject, ownerExecution, symbol, arguments);
		return runSpace;
	}

	/// <summary>
	/// Return instance to pool for later reuse.
	/// </summary>
	/// <param name="v">Instance to pool.</param>
	public void Release(Token v)
	{
		// The run space is pushed onto the head of the free list, so the last one released is the
		// first one reused.
		v.aT();
		v.C(this.freeRunSpaces);
		this.freeRunSpaces = v;
	}
}
