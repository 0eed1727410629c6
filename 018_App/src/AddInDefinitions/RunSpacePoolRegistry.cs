using System;
using System.Collections.Generic;
using Grids;
using Dorvetec.Replication;
using U;
using AllocationHost = AddInRegistry.SimulationRun;

namespace AddInDefinitions;

/// <summary>
/// Manages the <see cref="RunSpacePool"/> instances.
/// </summary>
internal class RunSpacePoolRegistry(AllocationHost container)
{

	#region Private Members

	private readonly Dictionary<Guid, RunSpacePool> pools = [];
	private readonly AllocationHost host = container;

	#endregion

	/// <summary>
	/// Gets instance of <see cref="RunSpacePool"/> that is associated with given element type.
	/// </summary>
	/// <param name="definition">Element type.</param>
	/// <returns>Instance of <see cref="RunSpacePool"/> that is associated with given element type.</returns>
	public RunSpacePool GetPool(TokenReferenceType definition)
	{
		// There is one pool per element type key, created on first request and reused afterwards.
		RunSpacePool pool = null!;
		if (!this.pools.TryGetValue(definition.Bz(), out pool!))
			pool = this.pools[definition.Bz()] = new(definition, host);
		return pool;
	}
}
