using System;
using System.Collections.Generic;
namespace DataStorage;

/// <summary>
/// Keeps one pool per definition, keyed by the Guid the definition returns from CB. It is not
/// synchronized.
/// </summary>
public class PoolRegistry
{
  private readonly Dictionary<Guid, RunSpacePool> clileRunSpaceForModel = new();
  private ObjectRuntime.ElementOwner context;

  public PoolRegistry(ObjectRuntime.ElementOwner context)
  {
    this.context = context;
  }

  internal RunSpacePool GetPool(Shapes.RunSpaceDefinition clileTableCreator)
  {
    RunSpacePool? result = null;
    if (!clileRunSpaceForModel.TryGetValue(clileTableCreator.CB(), out result))
    {
      result = new RunSpacePool(clileTableCreator, context);
      clileRunSpaceForModel[clileTableCreator.CB()] = result;
    }
    return result;
  }
}
