using System.Collections.Generic;
using System.Linq;
using Logs;

namespace Allocation
{
  /// <summary>
  /// Manages and caches instances of <see cref="AllocationLine"/>.
  /// </summary>
  internal sealed class AllocationLinePool
  {
    private readonly global::AddInRegistry.SimulationRun host;
    private readonly Stack<AllocationLine> pool;

    /// <summary>
    /// Creates a new instance of the <see cref="AllocationLinePool"/> class.
    /// </summary>
    /// <param name="runner">The allocation host.</param>
    public AllocationLinePool(global::AddInRegistry.SimulationRun runner)
    {
      host = runner;
      pool = new Stack<AllocationLine>();
    }

    /// <summary>
    /// Creates or retrieves from cache an <see cref="AllocationLine"/> instance.
    /// </summary>
    /// <param name="parent">The parent batch.</param>
    /// <param name="material">The requirement of the line.</param>
    internal AllocationLine Rent(AllocationBatch parent, QuantityRangeRequirement material)
    {
      AllocationLine result;
      // Creates a new line only when the stack is empty; a returned line was reset before it was
      // pushed.
      if (pool.Count == 0)
      {
        result = new AllocationLine(host);
      }
      else
      {
        result = pool.Pop();
      }

      // Binding sets the parent and the request; groups are added afterwards through AddPiece.
      result.Bind(parent, material);

      return result;
    }

    /// <summary>
    /// Clears the <see cref="AllocationLine" /> object and returns it to the object pool.
    /// </summary>
    /// <param name="instance">
    /// The instance to clear and return to the object pool.
    /// </param>
    internal void Return(AllocationLine instance)
    {
      // Reset returns the groups to their pool and clears the parent reference before the line is
      // stored for reuse.
      instance.Reset();
      pool.Push(instance);
    }
  }
}
