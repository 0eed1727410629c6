/*
 * Gives the loaded selection rule definitions by index and unique ID from loadedItems, with new
 * hiding the base Count and indexer.
 */
using System;
using AddInLoader;

namespace AddInRegistry;

using GalteZa.Extensions;
using Resources;

#region SelectionRuleDefinitionList
internal class SelectionRuleDefinitionList : AddInLoaderBase<ISelectionRuleDefinition>, ISelectionRuleList
{
	#region .ctors
	public SelectionRuleDefinitionList(string[] paths, ILogSink log, AgentStatistics.ModelContext model) : base(paths, log, model)
	{
	}
	#endregion .ctors

	#region properties

	public new int Count => this.loadedItems.Count;
	public new ISelectionRuleDefinition this[int index] => this.loadedItems[index].Value;
	#endregion properties

	#region methods

	/// <summary>
	/// The first loaded definition carrying the ID is returned, so any duplicate after it is
	/// unreachable here.
	/// </summary>
	public ISelectionRuleDefinition GetDefinitionFor(Guid uniqueId)
	{
		return this.loadedItems.Find(match => match.Value.UniqueID == uniqueId).Value;
	}
	#endregion methods
}
#endregion SelectionRuleDefinitionList
