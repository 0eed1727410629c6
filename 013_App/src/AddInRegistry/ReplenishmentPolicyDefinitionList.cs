/*
 * Offers the loaded replenishment policy definitions by index and by unique ID over loadedItems;
 * new hides the base Count and indexer.
 */
using System;
using AddInLoader;
using GalteZa.Extensions;
using Resources;

namespace AddInRegistry;

#region ReplenishmentPolicyDefinitionList
internal class ReplenishmentPolicyDefinitionList : AddInLoaderBase<IReplenishmentPolicyDefinition>, IReplenishmentPolicyList
{
	#region .ctors
	public ReplenishmentPolicyDefinitionList(string[] paths, ILogSink log, AgentStatistics.ModelContext model) : base(paths, log, model)
	{
	}
	#endregion .ctors

	#region properties

	public new int Count => this.loadedItems.Count;
	public new IReplenishmentPolicyDefinition this[int index] => this.loadedItems[index].Value;
	#endregion properties
	#region methods
	/// <summary>
	/// Scans in load order and returns the first definition with the ID; duplicates after it stay
	/// unreachable.
	/// </summary>
	public IReplenishmentPolicyDefinition GetDefinitionFor(Guid uniqueId)
	{
		return this.loadedItems.Find(match => match.Value.UniqueID == uniqueId).Value;
	}
	#endregion methods
}
#endregion ReplenishmentPolicyDefinitionList
