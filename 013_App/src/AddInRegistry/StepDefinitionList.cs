/*
 * Exposes the step definitions held by the base loader as a counted, indexed collection.
 * GetDefinitionFor returns the Value of the first loaded item whose UniqueID matches.
 */
using System;
using GalteZa.Extensions;

namespace AddInRegistry;

internal class StepDefinitionList(string[] paths, global::Resources.ILogSink log, global::AgentStatistics.ModelContext context) : global::AddInLoader.AddInLoaderBase<IStepDefinition>(paths, log, context), global::App.ModelHelper.IStepDefinitionCollection
{
    public int Count => loadedItems.Count;

    public IStepDefinition this[int i]
    {
        get { return loadedItems[i].Value; }
    }

    public IStepDefinition GetDefinitionFor(Guid uniqueId)
    {
        return loadedItems.Find(match => match.Value.UniqueID == uniqueId).Value;
    }
}
