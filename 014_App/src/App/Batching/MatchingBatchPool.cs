/*
 * Keeps a free chain of MatchingBatch objects linked through NextPooled. Rent reuses the head, or
 * builds a new instance when the chain is empty, and then calls Enter. Return resets the batch and
 * pushes it back as the new head.
 */
using App.Entities;
using ObjectRuntime;
using ReplenishmentPolicies;
using Shapes;
using Origin = App.Tokens.TokenRunSpace;

namespace App.Batching
{
    public class MatchingBatchPool
    {
        private readonly ElementOwner owner;

        private MatchingBatch firstFree = null;

        internal MatchingBatchPool(ElementOwner model)
        {
            owner = model;
        }

        public MatchingBatch Rent(Origin documentInterface, x.xF entity, Vt joinerQueue)
        {
            MatchingBatch batch;
            if (firstFree == null)
            {
                batch = new MatchingBatch(owner);
            }
            else
            {
                batch = firstFree;
                firstFree = batch.NextPooled;
                // Unlinking stops a rented batch from still pointing into the free chain.
                batch.NextPooled = null;
            }

            batch.Enter(documentInterface, entity, joinerQueue);
            return batch;
        }

        public void Return(MatchingBatch batch)
        {
            // Reset runs first, so a pooled batch keeps no token, entity, queue or live rule
            // count.
            batch.Reset();

            batch.NextPooled = firstFree;
            firstFree = batch;
        }
    }
}
