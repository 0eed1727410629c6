using AddInRegistry;
using App.Containers;
using App.Inventory;
using App.Tokens;
using ValueProviders;

namespace AgentStatistics
{
    /// <summary>
    /// A pool of batch stage objects that are re-used.
    /// </summary>
    internal class StagePool
    {
        /// <summary>
        /// The pool is a singly linked, last-in-first-out list threaded through NextInPool. No
        /// separate collection is kept.
        /// </summary>
        private BatchStage pooled;
        private readonly SimulationRun simulationRun;

        internal
            StagePool
        (
            SimulationRun simulationRun
        )
        {
            this.simulationRun = simulationRun;
        }

        /// <summary>
        /// A new or re-used batching object
        /// </summary>
        /// <param name="token"></param>
        /// <param name="location"></param>
        /// <param name="runSpace"></param>
        /// <returns></returns>
        public BatchStage Acquire
        (
            TokenRunSpace token,
            TravelingEntity location,
            BatchLogicRunSpace runSpace
        )
        {
            BatchStage stage;
            if (this.pooled == null)
            {
                stage = new(this.simulationRun);
            }
            else
            {
                stage = this.pooled;
                // The stage is unlinked before activation so a live stage never points back into
                // the pool.
                this.pooled = stage.NextInPool;
                stage.NextInPool = null;
            }
            stage.Activate(token, location, runSpace);
            return stage;
        }

        public BatchStage A(TokenRunSpace token, TravelingEntity location, BatchLogicRunSpace runSpace) => Acquire(token, location, runSpace);

        /// <summary>
        /// Returns a stage to this pool for future re-use
        /// </summary>
        /// <param name="stage"></param>
        public void Release
        (
            BatchStage stage
        )
        {
            // Reset runs before the stage is pushed, so a pooled stage holds no token, location or
            // subscriptions.
            stage.Reset();
            stage.NextInPool = this.pooled;
            this.pooled = stage;
        }
    }
}
