using System.Collections.Generic;
using System.Linq;

namespace Allocation
{
  /// <summary>
  /// Manages and caches instances of <see cref="AllocationBatch"/>.
  /// </summary>
  internal sealed class AllocationBatchPool
  {
    private readonly global::AddInRegistry.SimulationRun host;
    private readonly Stack<AllocationBatch> pool;

    /// <summary>
    /// Creates a new instance of the <see cref="AllocationBatchPool"/> class.
    /// </summary>
    /// <param name="runner">
    /// The allocation host.
    /// </param>
    public AllocationBatchPool(global::AddInRegistry.SimulationRun runner)
    {
      host = runner;
      pool = new Stack<AllocationBatch>();
    }

    /// <summary>
    /// Creates or retrieves from cache an <see cref="AllocationBatch"/> instance.
    /// </summary>
    /// <param name="entity">The source token.</param>
    /// <param name="materialNeed">The target object.</param>
    /// <param name="billOfMaterialsGroupRunSpace">The group run-space that identifies the active bill of materials group.</param>
    /// <param name="logisticsRequestName">The request key.</param>
    internal AllocationBatch Rent(App.Tokens.TokenRunSpace entity, App.Facility.ObjectRunSpace materialNeed, App.Inventory.BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string logisticsRequestName)
    {
      AllocationBatch result;
      // Builds a new batch only when the stack is empty; otherwise it reuses the batch that was
      // returned most recently.
      if (pool.Count == 0)
      {
        result = new AllocationBatch(host);
      }
      else
      {
        result = pool.Pop();
      }

      // A reused batch keeps no lines from before, because Return released them; this sets only
      // its four references.
      result.Assign(entity, materialNeed, billOfMaterialsGroupRunSpace, logisticsRequestName);

      return result;
    }

    internal AllocationBatch Acquire(App.Tokens.TokenRunSpace entity, App.Facility.ObjectRunSpace materialNeed, App.Inventory.BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string logisticsRequestName) => Rent(entity, materialNeed, billOfMaterialsGroupRunSpace, logisticsRequestName);

    /// <summary>
    /// Clears the <see cref="AllocationBatch"/> object and returns it to the object pool.
    /// </summary>
    /// <param name="instance">
    /// The instance to clear and return to the object pool.
    /// </param>
    internal void Return(AllocationBatch instance)
    {
      // The batch is cleared before it is pushed, so a later Rent never sees the old lines, source
      // or target.
      instance.Release();
      pool.Push(instance);
    }

    internal void Release(AllocationBatch instance) => Return(instance);
  }
}
