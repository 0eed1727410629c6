/*
 * Exposes the loaded model helper add-ins by position and by unique ID, reading the base
 * loadedItems list directly; Count and the indexer hide the base members.
 */
using System;
using AddInLoader;
using App.ModelHelper;
using GalteZa.Extensions;
using Resources;

namespace AddInRegistry;

#region ModelHelperAddInList
internal class ModelHelperAddInList : AddInLoaderBase<IModelHelperAddIn>, IModelHelperCollection
{
    #region .ctors
    public ModelHelperAddInList(string[] paths, ILogSink log, AgentStatistics.ModelContext model) : base(paths, log, model)
    {
    }

    #endregion .ctors

    #region properties

    public new int Count => this.loadedItems.Count;
    public new IModelHelperAddIn this[int index] => this.loadedItems[index].Value;

    #endregion properties

    #region methods

    /// <summary>
    /// Linear search where the first item with the ID wins, so a later duplicate is never returned.
    /// </summary>
    public IModelHelperAddIn GetModelHelperFor(Guid uniqueId)
    {
        return this.loadedItems.Find(match => match.Value.UniqueID == uniqueId).Value;
    }

    #endregion methods
}

#endregion ModelHelperAddInList
