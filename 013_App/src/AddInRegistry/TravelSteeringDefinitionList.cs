/*
 * Exposes the travel steering definitions held by the base loader through Count and an indexer,
 * the members TravelSteeringType.CreateTypes reads. GetDefinitionFor looks up the first loaded
 * definition by UniqueID.
 */
using System;
using GalteZa.Extensions;

namespace AddInRegistry;

internal class TravelSteeringDefinitionList(string[] paths, global::Resources.ILogSink log, global::AgentStatistics.ModelContext context) : global::AddInLoader.AddInLoaderBase<ITravelSteeringBehaviorDefinition>(paths, log, context), global::AddInLoader.IProcessDefinitionList
{
    public int Count => loadedItems.Count;

    public ITravelSteeringBehaviorDefinition this[int i]
    {
        get { return loadedItems[i].Value; }
    }

    public ITravelSteeringBehaviorDefinition GetDefinitionFor(Guid uniqueId)
    {
        return loadedItems.Find(match => match.Value.UniqueID == uniqueId).Value;
    }
}
