/*
 * Exposes loaded add-ins through the collection interfaces the application consumes: grid data
 * providers, importers and exporters, experimentation add-ins and element definitions. Each list
 * is filled by the AddInLoaderBase constructor. Each one offers a count, positional indexing and a
 * lookup by UniqueID. Element definitions can also be looked up by name, and each one is returned
 * wrapped together with its permission flag.
 */
using GalteZa.Extensions;
using System;
using Csv;
using Resources;

namespace AddInRegistry
{
  class GridDataProviderList : AddInLoader.AddInLoaderBase<IGridDataProvider>, App.Support.IGridProviderCollection
  {
    public GridDataProviderList(string[] directories, ILogSink modelMonitor, AgentStatistics.ModelContext kernel) : base(directories, modelMonitor, kernel)
    {
    }

    public int Count => loadedItems.Count;
    /// <summary>
    /// The index must lie between 0 and Count-1; any other index makes List throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public IGridDataProvider this[int index] => loadedItems[index].Value;

    public IGridDataProvider GetGridDataProviderFor(Guid providerId)
    {
      // List.Find over structs returns default(LoadedItem) when nothing matches, so an unknown id
      // gives null instead of throwing. If ids repeat, the first match wins.
      return loadedItems.Find(match => match.Value.UniqueID == providerId).Value;
    }
  }


  class GridDataImporterList : AddInLoader.AddInLoaderBase<IGridDataImporterDefinition>, App.Support.IGridImporterCollection
  {
    public GridDataImporterList(string[] directories, ILogSink modelMonitor, AgentStatistics.ModelContext kernel) : base(directories, modelMonitor, kernel)
    {
    }

    public int Count => loadedItems.Count;
    public IGridDataImporterDefinition this[int index] => loadedItems[index].Value;

    public IGridDataImporterDefinition GetGridDataImporterFor(Guid importerId)
    {
      return loadedItems.Find(match => match.Value.UniqueID == importerId).Value;
    }
  }


  class GridDataExporterList : AddInLoader.AddInLoaderBase<IGridDataExporterDefinition>, App.Support.IGridExporterCollection
  {
    public GridDataExporterList(string[] directories, ILogSink modelMonitor, AgentStatistics.ModelContext kernel) : base(directories, modelMonitor, kernel)
    {
    }

    public int Count => loadedItems.Count;
    public IGridDataExporterDefinition this[int index] => loadedItems[index].Value;

    public IGridDataExporterDefinition GetGridDataExporterFor(Guid exporterId)
    {
      return loadedItems.Find(match => match.Value.UniqueID == exporterId).Value;
    }
  }


  class ExperimentationAddInList : AddInLoader.AddInLoaderBase<IExperimentationAddInDefinition>, App.Diagnostics.IExperimentAddInCollection, System.IDisposable
  {
    /// <summary>
    /// The base constructor has already run, so addIn is appended after every scanned item. It is
    /// marked permitted with no IsTrustedAssembly check.
    /// </summary>
    public ExperimentationAddInList(string[] directories, ILogSink modelMonitor, AgentStatistics.ModelContext kernel, IExperimentationAddInDefinition addIn) : base(directories, modelMonitor, kernel)
    {
      if (addIn != null)
      {
        loadedItems.Add(new AddInLoader.LoadedItem<IExperimentationAddInDefinition>(addIn, true));
      }
    }
    public int Count => loadedItems.Count;
    public IExperimentationAddInDefinition this[int index] => loadedItems[index].Value;

    public IExperimentationAddInDefinition this[Guid providerId]
    {
      get
      {
        return loadedItems.Find(addIn => addIn.Value.UniqueID == providerId).Value;
      }
    }

    /// <summary>
    /// Disposes every item that implements IDisposable, including a supplied addIn. loadedItems is
    /// not cleared, so disposed items can still be reached through the indexers.
    /// </summary>
    public void Dispose()
    {
      foreach (var item in loadedItems)
      {
        if (item.Value is IDisposable disposable)
        {
          disposable.Dispose();
        }
      }
    }
  }


  class ElementDefinitionList : AddInLoader.AddInLoaderBase<IElementDefinition>, App.Definitions.IDefinitionRegistry
  {
    public ElementDefinitionList(string[] directories, ILogSink modelMonitor, AgentStatistics.ModelContext kernel) : base(directories, modelMonitor, kernel)
    {
    }

    public int Count => loadedItems.Count;
    public App.Definitions.ElementDefinitionInfo this[int index]
    {
      get
      {
        AddInLoader.LoadedItem<IElementDefinition> match = loadedItems[index];
        return new App.Definitions.ElementDefinitionInfo(match.Value, match.IsPermitted);
      }
    }

    public App.Definitions.ElementDefinitionInfo GetDefinitionFor(Guid providerId)
    {
      AddInLoader.LoadedItem<IElementDefinition> item = loadedItems.Find(match => match.Value.UniqueID == providerId);
      // When no id matches, the result wraps a null definition with IsPermitted false instead of
      // being null itself.
      return new App.Definitions.ElementDefinitionInfo(item.Value, item.IsPermitted);
    }

    public App.Definitions.ElementDefinitionInfo GetDefinitionFor(string name)
    {
      // Gives the same not-found result as the id overload: a wrapper around null with IsPermitted
      // false.
      AddInLoader.LoadedItem<IElementDefinition> item = loadedItems.Find(match => NameComparer.a(match.Value.Name, name));
      return new App.Definitions.ElementDefinitionInfo(item.Value, item.IsPermitted);
    }
  }
}
