using System.Collections.Generic;

using AddInRegistry;
using App.Facility;
using App.Tokens;

namespace Logs
{
    /// <summary>
    /// An object pool for instances of ProjectedStockAllocationRequest.
    /// </summary>
    internal sealed class AllocationBatchPool
    {
        /// <summary>
        /// Creates a new instance of ProjectedStockAllocationRequestPool.
        /// </summary>
        /// <param name="events">The IMaterialRuntimeEvents object that owns this ProjectedStockAllocationRequestPool.</param>
        public AllocationBatchPool(SimulationRun events)
        {
            simulationRun = events;

            pool = new System.Collections.Generic.Stack<AllocationBatch>();
        }

        /// <summary>
        /// Gets an instance of a ProjectedStockAllocationRequest.
        /// </summary>
        /// <param name="logic">The current executing logic.</param>
        /// <param name="runSpace">The current executing run space.</param>
        /// <param name="allowPartial">True if one of the MR allocations of the request may fail
        /// without the whole request failing; false otherwise.</param>
        /// <returns>The ProjectedStockAllocationRequest instance.</returns>
        internal AllocationBatch Acquire(TokenRunSpace logic, ObjectRunSpace runSpace, bool allowPartial)
        {
            AllocationBatch batch;

            // Batches are created only when the pool is empty. A popped batch has already been
            // reset by Release before Begin prepares it again.
            if (pool.Count == 0)
            {
                batch = new AllocationBatch(simulationRun);
            }
            else
            {
                batch = pool.Pop();
            }

            batch.Begin(logic, runSpace, allowPartial);

            return batch;
        }

        /// <summary>
        /// Releases the instance of a ProjectedStockAllocationRequest object.
        /// </summary>
        internal void Release(AllocationBatch batch)
        {
            // Reset runs before the batch is pushed, so a pooled batch holds no scheduled item, no
            // handlers and no group allocations. Releasing the same batch twice would push it onto
            // the stack twice.
            batch.Reset();
            pool.Push(batch);
        }

        /// <summary>
        /// The stack of ProjectedStockAllocationRequest objects.
        /// </summary>
        private readonly System.Collections.Generic.Stack<AllocationBatch> pool;

        /// <summary>
        /// The IMaterialRuntimeEvents object that owns this ProjectedStockAllocationRequestPool.
        /// </summary>
        private readonly SimulationRun simulationRun;
    }
}
