/*
 * Hands out one RunSpacePool per token definition, keyed by the definition's id. Each pool is
 * created on its first request and shares the registry's simulation run.
 */
using System;
using System.Collections.Generic;
namespace DataStorage;

internal class PoolRegistry
{
  private readonly Dictionary<Guid, RunSpacePool> clileRunSpaceForModel = new();
  private global::AddInRegistry.SimulationRun context;

  public PoolRegistry(global::AddInRegistry.SimulationRun context)
  {
    this.context = context;
  }

  internal RunSpacePool GetPool(global::App.Tokens.TokenDefinition clileTableCreator)
  {
    RunSpacePool? result = null;
    // Later requests with the same id get the same pool, so run spaces released to it are reused
    // rather than rebuilt.
    if (!clileRunSpaceForModel.TryGetValue(clileTableCreator.GetId(), out result))
    {
      result = new RunSpacePool(clileTableCreator, context);
      clileRunSpaceForModel[clileTableCreator.GetId()] = result;
    }
    return result;
  }
}
